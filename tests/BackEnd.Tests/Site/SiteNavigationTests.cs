/*
 * Checks the site's menus and routes. Live pages are parsed for each menu's link texts. Route
 * matching and node visibility run in-process instead, each in a separate AppDomain, because
 * System.Web's runtime takes over the configuration of the domain it runs in. Values computed
 * there come back through SetData and GetData under fixed names, and the domain is unloaded
 * afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Routing;
using System.Web.SessionState;
using RanchBuddy.Core.Domain;
using RanchBuddy.Core.Providers.Impl.MvcSitemapProvider;
using RanchBuddy.Core.Services.Impl;
using RanchBuddy.Web;
using RanchBuddy.Web.Services;
using Xunit;

namespace BackEnd.Tests.Site
{
    /// <summary>
    /// The menus of Services/Navigation.cs over the site map, as the master page shows them.
    /// </summary>
    public class SiteNavigationTests
    {
        /// <summary>
        /// Singleline lets the lazy match span lines up to the first closing ul; a missing list
        /// gives an empty group and so an empty array, which the secondary-menu test relies on.
        /// </summary>
        private static string[] Menu(string page, string id)
        {
            string menu = Regex.Match(page, "<ul id=\"" + id + "\">(.*?)</ul>", RegexOptions.Singleline).Groups[1].Value;
            return Regex.Matches(menu, ">([^<]+)</a>").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
        }

        [Fact]
        public void HomePageShowsEachMenuOfTheSiteMap()
        {
            string page = SiteClient.Get("");
            // Log In and Register appear because no cookies are sent, so the visitor is signed
            // out.
            Assert.Equal(new[] { "Contact Us", "Log In", "Register" }, Menu(page, "topnav"));
            Assert.Equal(new[] { "About", "Contact Us" }, Menu(page, "primarynav"));
            Assert.Equal(new[] { "Member Agreement", "Privacy Policy" }, Menu(page, "secondarynav"));
            Assert.Equal(new[] { "About", "Contact Us", "Member Agreement", "Privacy Policy" }, Menu(page, "footernav"));
            Assert.Contains("<a class=\"primarynavlink\" href=\"/Home/PrivacyPolicy\">", page);
        }

        [Fact]
        public void CompanyUrlsTakeTheCompanyRouteAndOthersTheDefault()
        {
            // "Acme" is the companyName value; the account URL's route values, joined with spaces,
            // must come out as controller, action and then "key".
            Assert.Equal(new[] { "Acme", "Account VerifyEmailAccount key" },
                RunInADomainOfItsOwn(MatchCompanyAndAccountUrls, "company", "account"));
        }

        /// <summary>
        /// System.Web's runtime, which routing and the session start, takes over the configuration of
        /// the AppDomain it runs in, which the other tests read: pBody runs in a domain of its own and
        /// gives back the values it stored under pNames.
        /// </summary>
        private static object[] RunInADomainOfItsOwn(CrossAppDomainDelegate pBody, params string[] pNames)
        {
            // The domain is named after the callback's method and reuses this domain's setup, so
            // it loads the same assemblies and configuration file.
            AppDomain domain = AppDomain.CreateDomain(pBody.Method.Name, null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.DoCallBack(pBody);
                // The stored values are read before the finally block unloads the domain, since an
                // unloaded domain can no longer be queried.
                return pNames.Select(domain.GetData).ToArray();
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        private static void MatchCompanyAndAccountUrls()
        {
            RouteCollection routes = new RouteCollection();
            MvcApplication.RegisterRoutes(routes);
            // PathContext supplies only the app-relative path and an empty PathInfo, which is what
            // the route match reads.
            AppDomain.CurrentDomain.SetData("company", routes.GetRouteData(new PathContext("~/Company/Index/Acme")).Values["companyName"]);
            AppDomain.CurrentDomain.SetData("account", string.Join(" ", routes.GetRouteData(new PathContext("~/Account/VerifyEmailAccount/key")).Values.Values));
        }

        /// <summary>
        /// Only Request is overridden; any other member falls through to HttpContextBase, which
        /// throws NotImplementedException.
        /// </summary>
        private class PathContext : HttpContextBase
        {
            private readonly HttpRequestBase request;
            public PathContext(string path) { request = new PathRequest(path); }
            public override HttpRequestBase Request { get { return request; } }
        }

        private class PathRequest : HttpRequestBase
        {
            private readonly string path;
            public PathRequest(string path) { this.path = path; }
            public override string AppRelativeCurrentExecutionFilePath { get { return path; } }
            public override string PathInfo { get { return ""; } }
        }

        [Fact]
        public void SecondaryMenuIsThatOfTheCurrentPagesPrimaryNode()
        {
            string agreement = SiteClient.Get("Home/MemberAgreement");
            Assert.Equal(new[] { "Member Agreement", "Privacy Policy" }, Menu(agreement, "secondarynav"));
            Assert.Contains("<li class=\"active\"><a class=\"primarynavlink\" href=\"/Home/About\">", agreement);
            Assert.Empty(Menu(SiteClient.Get("Home/ContactUs"), "secondarynav"));
        }

        [Fact]
        public void SignInStateShowsLogInAndRegisterOrLogOut()
        {
            // The order is Log In, REGISTER, Log Out, About, hidden. Signing in swaps the first
            // three, while About stays shown and the node without IsVisible stays hidden.
            Assert.Equal(new[] { "True True False True False", "False False True True False" },
                RunInADomainOfItsOwn(ShowLogInRegisterLogOutAboutAndHidden, "signed out", "signed in"));
        }

        private static void ShowLogInRegisterLogOutAboutAndHidden()
        {
            // HttpContext.Current gets a real request and an in-process session container before
            // any node is checked.
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(TextWriter.Null));
            SessionStateUtility.AddHttpSessionStateToContext(HttpContext.Current, new HttpSessionStateContainer("test",
                new SessionStateItemCollection(), new HttpStaticObjectsCollection(), 20, true,
                HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            MvcSiteMapProvider provider = new MvcSiteMapProvider();
            // This is a lambda so that it can be evaluated again after sign-in. The four titled
            // nodes have IsVisible set; the fifth, built from "hidden" and "About", is left
            // without it.
            Func<string> visible = () => String.Join(" ",
                new[] { "Log In", "REGISTER", "Log Out", "About" }.Select(title => new MvcSiteMapNode(provider, title, title) { IsVisible = true })
                .Concat(new[] { new MvcSiteMapNode(provider, "hidden", "About") })
                .Select(node => Navigation.IsNodeVisible(node)));
            AppDomain.CurrentDomain.SetData("signed out", visible());
            // This WebContext instance is discarded, yet the second evaluation sees the account,
            // so the sign-in state is held outside the instance.
            new WebContext().Account = new Account();
            AppDomain.CurrentDomain.SetData("signed in", visible());
        }
    }
}
