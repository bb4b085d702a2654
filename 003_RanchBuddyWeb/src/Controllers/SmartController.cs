using System;
using System.Linq.Expressions;
using System.Web.Mvc;
using RanchBuddy.Web.Services;

namespace RanchBuddy.Web.Controllers
{
    /// <summary>
    /// A controller that redirects to actions named by lambdas, such as c =&gt; c.Index(), checked
    /// by the compiler. TController is the controller whose actions the unqualified
    /// RedirectToAction(c =&gt; ...) names.
    /// </summary>
    public abstract class SmartController<TController> : Controller where TController : Controller
    {
        /// <summary>
        /// Redirects to the action of this controller that the lambda calls.
        /// </summary>
        protected RedirectToRouteResult RedirectToAction(Expression<Action<TController>> action)
        {
            return RedirectToAction<TController>(action);
        }

        /// <summary>
        /// Redirects to the action of controller T that the lambda calls.
        /// </summary>
        public RedirectToRouteResult RedirectToAction<T>(Expression<Action<T>> action) where T : Controller
        {
            return RedirectToAction(action.GetActionName(), typeof(T).GetControllerName());
        }
    }

    /// <summary>
    /// The base of AccountController, whose RedirectToAction(c =&gt; ...) names its own actions.
    /// </summary>
    public abstract class SmartController : SmartController<AccountController>
    {
    }
}
