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
        private static string[] Menu(string page, string id)
        {
            string menu = Regex.Match(page, "<ul id=\"" + id + "\">(.*?)</ul>", RegexOptions.Singleline).Groups[1].Value;
            return Regex.Matches(menu, ">([^<]+)</a>").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
        }

        [Fact]
        public void HomePageShowsEachMenuOfTheSiteMap()
        {
            string page = SiteClient.Get("");
            Assert.Equal(new[] { "Contact Us", "Log In", "Register" }, Menu(page, "topnav"));
            Assert.Equal(new[] { "About", "Contact Us" }, Menu(page, "primarynav"));
            Assert.Equal(new[] { "Member Agreement", "Privacy Policy" }, Menu(page, "secondarynav"));
            Assert.Equal(new[] { "About", "Contact Us", "Member Agreement", "Privacy Policy" }, Menu(page, "footernav"));
            Assert.Contains("<a class=\"primarynavlink\" href=\"/Home/PrivacyPolicy\">", page);
        }

        [Fact]
        public void CompanyUrlsTakeTheCompanyRouteAndOthersTheDefault()
        {
            // Routing starts System.Web too, so it runs in a domain of its own (see below).
            AppDomain domain = AppDomain.CreateDomain("Routes", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.DoCallBack(MatchCompanyAndAccountUrls);
                Assert.Equal("Acme", domain.GetData("company"));
                Assert.Equal("Account VerifyEmailAccount key", domain.GetData("account"));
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
            AppDomain.CurrentDomain.SetData("company", routes.GetRouteData(new PathContext("~/Company/Index/Acme")).Values["companyName"]);
            AppDomain.CurrentDomain.SetData("account", string.Join(" ", routes.GetRouteData(new PathContext("~/Account/VerifyEmailAccount/key")).Values.Values));
        }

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
            // System.Web's runtime takes over the configuration of the AppDomain that starts it, which
            // the other tests read: the session and the menus run in a domain of their own.
            AppDomain domain = AppDomain.CreateDomain("SignInState", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.DoCallBack(ShowLogInRegisterLogOutAboutAndHidden);
                Assert.Equal("True True False True False", domain.GetData("signed out"));
                Assert.Equal("False False True True False", domain.GetData("signed in"));
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        private static void ShowLogInRegisterLogOutAboutAndHidden()
        {
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(TextWriter.Null));
            SessionStateUtility.AddHttpSessionStateToContext(HttpContext.Current, new HttpSessionStateContainer("test",
                new SessionStateItemCollection(), new HttpStaticObjectsCollection(), 20, true,
                HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            MvcSiteMapProvider provider = new MvcSiteMapProvider();
            Func<string> visible = () => String.Join(" ",
                new[] { "Log In", "REGISTER", "Log Out", "About" }.Select(title => new MvcSiteMapNode(provider, title, title) { IsVisible = true })
                .Concat(new[] { new MvcSiteMapNode(provider, "hidden", "About") })
                .Select(node => Navigation.IsNodeVisible(node)));
            AppDomain.CurrentDomain.SetData("signed out", visible());
            new WebContext().Account = new Account();
            AppDomain.CurrentDomain.SetData("signed in", visible());
        }
    }
}
