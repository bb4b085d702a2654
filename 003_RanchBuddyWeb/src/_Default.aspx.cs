using System;
using System.Web;
using System.Web.Mvc;
using System.Web.UI;

namespace RanchBuddy.Web
{
    public class _Default : Page
    {
        /// <summary>
        /// Hands requests that reach this page over to MVC routing, so the site root is served by
        /// Home/Index.
        /// </summary>
        public void Page_Load(object sender, EventArgs e)
        {
            // This is the part that does the rewriting. Without it, you will just get the 404 page instead.
            HttpContext.Current.RewritePath(Request.ApplicationPath, false);

            // This is the part that instantiates the MVC handling of the request.
            IHttpHandler httpHandler = new MvcHttpHandler();

            httpHandler.ProcessRequest(System.Web.HttpContext.Current);
        }
    }
}
