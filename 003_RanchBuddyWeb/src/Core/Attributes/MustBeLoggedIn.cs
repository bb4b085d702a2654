using System;
using System.Web.Mvc;
using System.Web.Routing;
using RanchBuddy.Core.Services.Impl;

namespace RanchBuddy.Core.Attributes
{
    /// <summary>
    /// Lets only a signed-in visitor (WebContext.Account) reach the action; any other goes to
    /// Account/LogOn, whose returnUrl leads back here.
    /// </summary>
    public class MustBeLoggedIn : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            if (new WebContext().Account == null)
                filterContext.Result = new RedirectToRouteResult(new RouteValueDictionary {
                    { "controller", "Account" }, { "action", "LogOn" }, { "returnUrl", filterContext.HttpContext.Request.RawUrl } });
        }
    }
}
