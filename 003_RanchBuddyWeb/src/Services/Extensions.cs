/*
 * Extension helpers for an ASP.NET MVC site. They convert LINQ to SQL row-version values to and
 * from pipe-separated text, and derive controller and action names from types and lambda
 * expressions. They also convert sitemap nodes to the custom MVC node type. The rest build HTML
 * markup as plain strings: navigation links, labelled form fields, jqModal help popups and a
 * themed speech-bubble panel.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.Mvc;
using System.Web.Mvc.Html;
using System.Web.Routing;
using System.Web.UI;
using RanchBuddy.Core.Providers.Impl.MvcSitemapProvider;
using RanchBuddy.Core.Services.Impl;

namespace RanchBuddy.Web.Services
{
	public static class Extensions
	{
		/// <summary>
		/// Writes each byte in decimal followed by "|", then trims the final separator. For
		/// example, bytes {0, 12, 255} become "0|12|255".
		/// </summary>
		public static string ToTimestampString(this System.Data.Linq.Binary binary)
		{
			byte[] b = binary.ToArray();
			string result = "";
        	foreach (byte theByte in b)
        		result += theByte.ToString() + "|";

        	result = result.Substring(0, result.Length-1);
        	return result;
		}

        /// <summary>
        /// Reverses ToTimestampString. Each "|"-separated part must parse as a decimal value from 0
        /// to 255, or Convert.ToByte throws. The byte array is returned through Binary's implicit
        /// conversion from byte[].
        /// </summary>
        public static System.Data.Linq.Binary ToTimestampBinary(this string s)
        {
        	string[] splits = s.Split('|');
        	byte[] bBytes = new byte[splits.Length];
        	for (int i = 0; i < splits.Length; i++)
        	{
        		bBytes[i] = Convert.ToByte(splits[i]);
        	}
        	return bBytes;
        }

		/// <summary>
		/// Replace removes every occurrence of "Controller" in the type name, not just a suffix, so
		/// "HomeController" gives "Home".
		/// </summary>
		public static string GetControllerName(this Type controllerType)
        {
            return controllerType.Name.Replace("Controller", string.Empty);
        }

        /// <summary>
        /// The lambda body must be a method call, such as c =&gt; c.Index(), which gives "Index".
        /// Any other body makes the cast throw InvalidCastException.
        /// </summary>
        public static string GetActionName(this LambdaExpression actionExpression)
        {
            return ((MethodCallExpression)actionExpression.Body).Method.Name;
        }

        /// <summary>
        /// The sitemap root maps to null. Every other node must really be an MvcSiteMapNode, or the
        /// cast throws.
        /// </summary>
        public static MvcSiteMapNode ToMvcNode(this System.Web.SiteMapNode node)
        {
            if (System.Web.SiteMap.RootNode == node)
                return null;

            return (MvcSiteMapNode)node;
        }

        /// <summary>
        /// Keeps the collection's order. If the collection contains the sitemap root, that entry
        /// becomes null in the list.
        /// </summary>
        public static System.Collections.Generic.List<MvcSiteMapNode> ToMvcNodeList(this System.Web.SiteMapNodeCollection nodes)
        {
            System.Collections.Generic.List<MvcSiteMapNode> result = new System.Collections.Generic.List<MvcSiteMapNode>();
            foreach (System.Web.SiteMapNode n in nodes)
            {
                result.Add(n.ToMvcNode());
            }

            return result;
        }

        public static string ActionLinkEx(this HtmlHelper helper, string Action, string Controller, string Label)
        {
            // The URL comes from UrlHelper.Action, using the current request's route data. The
            // class "primarynavlink" is fixed.
            string result = "<a class=\"primarynavlink\" href=\"" + new UrlHelper(helper.ViewContext.RequestContext).Action(Action, Controller) + "\">" + Label + "</a>";

            return result;
        }

        public static string ActionLinkEx(this HtmlHelper helper, string Action, string Controller, string Label, object HtmlAttributes)
        {
            string result = "<a class=\"primarynavlink\" href=\"" + new UrlHelper(helper.ViewContext.RequestContext).Action(Action, Controller) + "\">" + Label + "</a>";

            return result;
        }

        /// <summary>
        /// A string fourth argument binds to this overload rather than the object one, because
        /// string is the more specific type. The label becomes the image's alt text.
        /// </summary>
        public static string ActionLinkEx(this HtmlHelper helper, string Action, string Controller, string Label, string ImagePath)
        {
            string result = "<a class=\"primarynavlink\" href=\"" + new UrlHelper(helper.ViewContext.RequestContext).Action(Action, Controller) + "\"><img src=\"" + ImagePath + "\" alt=\"" + Label + "\" /></a>";

            return result;
        }

        public static string TextBoxEx(this HtmlHelper h, string Label, string ID)
        {
            // The label's "for" uses the same ID passed to TextBox and ValidationMessage, so the
            // label, input and error message share one field name.
            string result = "<p>" +
                "<label for=\"" + ID + "\">" + Label + ":</label>" +
                h.TextBox(ID) +
                h.ValidationMessage(ID) +
                "</p>";

            return result;
        }

        /// <summary>
        /// Same layout as TextBoxEx, with a help icon between the input and the validation message.
        /// RandomNumber is passed to Help as its pairing number.
        /// </summary>
        public static string TextBoxExWithHelp(this HtmlHelper h, string Label, string ID, Page p, int HelpMessageID, int RandomNumber)
        {
            string result = "<p>" +
                "<label for=\"" + ID + "\">" + Label + ":</label>" +
                h.TextBox(ID) +
                " " + h.Help(p, HelpMessageID, RandomNumber) + " " +
                h.ValidationMessage(ID) +
                "</p>";

            return result;
        }

        public static string PasswordEx(this HtmlHelper h, string Label, string ID)
        {
            string result = "<p>" +
                "<label for=\"" + ID + "\">" + Label + ":</label>" +
                h.Password(ID) +
                h.ValidationMessage(ID) +
                "</p>";

            return result;
        }

        /// <summary>
        /// The number n ties the anchor class "jqModal" + n to the div "dialog" + n. Each help
        /// popup on a page therefore needs a distinct n. On the ready event, the script binds the
        /// dialog to load /home/help with the given helpid through jqModal's ajax option.
        /// </summary>
        public static string Help(this HtmlHelper h, Page p, int HelpMessageID, int n)
        {
            string result = "<a href=\"#\" class=\"jqModal" + n + "\"><img border=\"0\" src=\"/app_themes/" + p.Theme + "/images/icon_question.gif\" /></a>" +
            "<script>$().ready(function() {$('#dialog" + n + "').jqm({ ajax: '/home/help?partial=true&helpid=" + HelpMessageID + "', trigger: 'a.jqModal" + n + "' });});</script>" +
            "<div class=\"jqmWindow\" id=\"dialog" + n + "\">Loading...<img src=\"/app_themes/" + p.Theme + "/images/loading.gif\" /></div>";

            return result;
        }
        public static string TalkingHorse(this HtmlHelper h,Page p, string Message)
        {
            // Every image path is built from the configured root plus the page theme's App_Themes
            // folder. The triangle image is shifted up 120px so it overlaps the horse. Message is
            // inserted as-is into the bubble's inner div.
            string result = @"
           <div style=""margin-right:10%;margin-left:10%;"">
                <table>
                    <tr>
                        <td>
                            <img src=""" + ConfigurationService.GetRoot() + "App_Themes/" + p.Theme + @"/images/horse.jpg"" />
                            <img style=""z-index:1;position:relative;top:-120px;left:24px"" src=""" + ConfigurationService.GetRoot() + "App_Themes/" + p.Theme + @"/images/message_triangle.jpg"" />
                        </td>
                        <td>
                            <div><img src=""" + ConfigurationService.GetRoot() + "App_Themes/" + p.Theme + @"/images/message_top.jpg"" /></div>
                            <div style=""background:solid thin #ff0000;display:block;position:relative;background-position:right;width:300px;background-repeat:repeat-y;background-image:url('" + ConfigurationService.GetRoot() + "App_Themes/" + p.Theme + @"/images/message_bg.jpg');""><div style=""margin-left:30px;margin-right:10px;"">" + Message + @"</div></div>
                            <div><img src=""" + ConfigurationService.GetRoot() + "App_Themes/" + p.Theme + @"/images/message_bottom.jpg"" /></div>
                        </td>
                    </tr>
                </table>
           </div>";

            return result;
        }
    }
}
