using System;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Routing;
using System.Web.Mvc;

namespace RanchBuddy.Web
{
    // Note: For instructions on enabling IIS6 or IIS7 classic mode, 
    // visit http://go.microsoft.com/?LinkId=9394801

    public class MvcApplication : System.Web.HttpApplication
    {
        public static void RegisterRoutes(RouteCollection routes)
        {
            // Keeps .axd handler requests from being matched to a controller.
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");

            // Company comes first, for its URLs have the Default route's shape too.
            routes.MapRoute(
                "Company",
                "{controller}/{action}/{companyName}",
                new { controller = "Company", action = "Index", id = "" },  // Parameter defaults
                new { controller = "Company" }
            );

            // Catches every remaining URL. The id segment is optional and defaults to empty.
            routes.MapRoute(
                "Default",                                              // Route name
                "{controller}/{action}/{id}",                           // URL with parameters
                new { controller = "Home", action = "Index", id = "" }  // Parameter defaults
            );

        }

        protected void Application_Start()
        {
            RegisterRoutes(RouteTable.Routes);
        }
    }
}
