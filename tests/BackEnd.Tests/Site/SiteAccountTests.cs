/*
 * Tests the site's account pages. Members are registered once per run, by calling
 * AccountController.Register in a separate application domain that reads the site's Web.config and
 * database, because the captcha text stays in the server session. The other tests then work over
 * HTTP through SiteClient: the verification link sent by mail, log-on and log-off, editing the
 * account, changing a password and recovering a forgotten one. Each test takes its own member by
 * index, so one test's changes do not disturb another. The last test calls ValidationService and
 * Cryptography directly.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.SessionState;
using Mono.Data.Sqlite;
using RanchBuddy.Core.Services.Impl;
using RanchBuddy.Web.Controllers;
using Xunit;

namespace BackEnd.Tests.Site
{
    /// <summary>
    /// The account pages of AccountController on the running site, for members that register
    /// through the site's own code.
    /// </summary>
    public class SiteAccountTests
    {
        /// <summary>
        /// Every member registers with this password. It mixes letters and digits, so it passes the
        /// complexity check that the last test covers.
        /// </summary>
        private const string Password = "horse42";

        /// <summary>
        /// Usernames of members registered for this run, one per test that needs one.
        /// </summary>
        private static readonly Lazy<string[]> Members = new Lazy<string[]>(RegisterMembers);

        /// <summary>
        /// Registers the members as the Register page would, in a domain of its own that reads the
        /// site's Web.config and database: CaptchaImageHandler draws the captcha into the visitor's
        /// session and AccountController.Register gets its text, which nobody can read over HTTP.
        /// </summary>
        private static string[] RegisterMembers()
        {
            // The site's source folder is found relative to the folder of SiteClient.Run.
            string web = Path.Combine(Path.GetDirectoryName(SiteClient.Run), "..", "003_RanchBuddyWeb", "src");
            AppDomainSetup setup = AppDomain.CurrentDomain.SetupInformation;
            // The new domain copies this domain's setup and changes only the configuration file,
            // which becomes the site's Web.config.
            setup.ConfigurationFile = Path.Combine(web, "Web.config");
            AppDomain domain = AppDomain.CreateDomain("Register", null, setup);
            try
            {
                // With DataDirectory set, |DataDirectory| in the site's connection strings
                // resolves to its App_Data folder.
                domain.SetData("DataDirectory", Path.Combine(web, "App_Data"));
                // An m followed by the first 8 of the GUID's 32 hex digits gives usernames that
                // differ in each run, so registration never collides with members from an earlier
                // run.
                domain.SetData("prefix", "m" + Guid.NewGuid().ToString("N").Substring(0, 8));
                // RegisterInDomain runs inside the new domain, and results come back only through
                // SetData and GetData because static state is not shared between domains.
                domain.DoCallBack(RegisterInDomain);
                // The registered slot holds the redirect action of the last registration only; the
                // loop's cast would already have thrown if an earlier registration had not
                // redirected.
                Assert.Equal("RegisterSuccess", domain.GetData("registered"));
                Assert.Contains(" is taken. Please choose another.", (string)domain.GetData("taken"));
                return (string[])domain.GetData("members");
            }
            finally
            {
                // The domain is unloaded in finally, so it is removed even when an assertion
                // fails.
                AppDomain.Unload(domain);
            }
        }

        private static void RegisterInDomain()
        {
            // System.Web's runtime puts its own configuration system in place when it starts, which
            // outside a web server reads only machine.config: the domain keeps its own, which reads
            // the site's Web.config.
            FieldInfo system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static);
            // Reading an app setting first makes ConfigurationManager set up its configuration
            // system over the site's Web.config. The field read next therefore holds that system,
            // and Salt confirms the right file was loaded.
            Assert.NotNull(ConfigurationManager.AppSettings["Salt"]);
            object siteConfiguration = system.GetValue(null);
            // This visitor is made only so that System.Web starts before the saved configuration
            // system is put back; its controller is not used.
            NewVisitor();
            system.SetValue(null, siteConfiguration);
            string prefix = (string)AppDomain.CurrentDomain.GetData("prefix");
            // Six members, one for each index from 0 to 5 used by the tests.
            string[] members = new string[6];
            for (int i = 0; i < members.Length; i++)
            {
                members[i] = prefix + i;
                AccountController controller = NewVisitor();
                // A new captcha is drawn into each visitor's new session before its text is read.
                new CaptchaImageHandler().ProcessRequest(HttpContext.Current);
                string captcha = new WebContext().CaptchaImageText;
                Assert.Equal(5, captcha.Length);
                // The username and the email are both built from the member's name, the two
                // password arguments match, and 1 is the terms id that the Register page carries
                // in its hidden termID field.
                object result = controller.Register("Ann", "Lee", "12345", "", "", "", members[i], members[i] + "@example.com", Password, Password,
                    "Horse?", "Dobbin", "1", "terms", "true", captcha, "1990-05-01", "");
                // Register must return a redirect. If it returns a view with errors, the cast
                // throws and the failure surfaces in the calling domain.
                AppDomain.CurrentDomain.SetData("registered", ((RedirectToRouteResult)result).RouteValues["action"]);
            }
            AccountController again = NewVisitor();
            new CaptchaImageHandler().ProcessRequest(HttpContext.Current);
            // Reuses the first member's username with a different email, so that the only expected
            // complaint is the taken username.
            again.Register("Bob", "Lee", "", "", "", "", members[0], "other" + prefix + "@example.com", Password, Password,
                "", "", "1", "terms", "true", new WebContext().CaptchaImageText, "", "");
            // The first error on the userName field is the message that the caller checks.
            AppDomain.CurrentDomain.SetData("taken", again.ModelState["userName"].Errors[0].ErrorMessage);
            AppDomain.CurrentDomain.SetData("members", members);
        }

        private static AccountController NewVisitor()
        {
            // Each visitor gets a new request for Account/Register on the site's URL, and its
            // response is written into a StringWriter.
            HttpContext.Current = new HttpContext(new HttpRequest("", SiteClient.Url + "Account/Register", ""), new HttpResponse(new StringWriter()));
            // Adds a new, empty in-process session to the context, so each visitor starts with no
            // captcha stored.
            SessionStateUtility.AddHttpSessionStateToContext(HttpContext.Current, new HttpSessionStateContainer("test",
                new SessionStateItemCollection(), new HttpStaticObjectsCollection(), 20, true,
                HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            AccountController controller = new AccountController();
            // The controller context wraps the current HttpContext so that the controller's
            // request, session and model state all refer to this visitor.
            controller.ControllerContext = new ControllerContext(new HttpContextWrapper(HttpContext.Current), new RouteData(), controller);
            return controller;
        }

        private static CookieContainer LogOn(string username, string password = Password)
        {
            CookieContainer cookies = new CookieContainer();
            // A successful log-on with no return URL goes to the site root. The cookie container
            // keeps the log-on cookie for the caller's later requests.
            Assert.Equal("/", SiteClient.Location("Account/LogOn", "userName=" + username + "&password=" + password + "&rememberMe=false&returnUrl=", cookies));
            return cookies;
        }

        [Fact]
        public void RegisterStoresTheMemberAndMailsTheVerificationLink()
        {
            string member = Members.Value[0];
            string mail = SiteClient.Mail("To: " + member + "@example.com");
            // Takes the path of the verification link from the mail: Account/VerifyEmailAccount
            // followed by a key of hex digits and dashes.
            string link = Regex.Match(mail, SiteClient.Url + "(Account/VerifyEmailAccount/[0-9a-f-]+)").Groups[1].Value;
            // The member's flag in the database is read before and after the link is followed, so
            // the link is shown to be what sets it.
            Assert.False(EmailVerified(member));
            Assert.Equal("/Account/VerifyEmailAccountSuccess", SiteClient.Location(link));
            Assert.True(EmailVerified(member));
            // Logging on afterwards must still redirect to the root.
            LogOn(member);
        }

        private static bool EmailVerified(string member)
        {
            // Reads the site's SQLite database directly, from the same App_Data folder that the
            // registering domain used.
            string db = Path.Combine(Path.GetDirectoryName(SiteClient.Run), "..", "003_RanchBuddyWeb", "src", "App_Data", "RanchBuddy.db");
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + db))
            using (SqliteCommand command = connection.CreateCommand())
            {
                connection.Open();
                command.CommandText = "SELECT EmailVerified FROM Accounts WHERE Username = @p0";
                command.Parameters.AddWithValue("@p0", member);
                // ExecuteScalar yields null when no account has the username, and
                // Convert.ToBoolean turns null into false.
                return Convert.ToBoolean(command.ExecuteScalar());
            }
        }

        [Fact]
        public void RegisterShowsTheLatestTermsAndCaptchaAndTheFormsErrors()
        {
            CookieContainer cookies = new CookieContainer();
            // The cookie container keeps the visitor's session across requests, so the captcha
            // image fetched below belongs to this visit.
            string page = SiteClient.Get("Account/Register", null, cookies);
            Assert.Contains("<input id=\"termID\" name=\"termID\" type=\"hidden\" value=\"1\" />", page);
            Assert.Contains("By joining RanchBuddy you agree", page);
            // The image path is taken from the page's img tag.
            using (HttpWebResponse image = SiteClient.Send(Regex.Match(page, "<img src=\"/(CaptchaImage[^\"]+)\"").Groups[1].Value, null, cookies))
                Assert.Equal("image/png", image.ContentType);
            // Worked example: the password abc with confirmation abd is mismatched, too short and
            // made only of letters, and AAAAA does not match the captcha, which gives the four
            // messages checked below.
            page = SiteClient.Get("Account/Register", "firstName=Ann&userName=ann&email=ann%40example.com&password=abc&confirmPassword=abd&captcha=AAAAA&termID=1", cookies);
            foreach (string message in new[] { "The passwords you typed do not match.", "Your password is too short or too long.",
                "Your password must mix letters with digits or symbols.", "The text you typed does not match the picture." })
                Assert.Contains("<li>" + message + "</li>", page);
            // The form shows the typed first name again.
            Assert.Contains("value=\"Ann\"", page);
            // With no password at all, the length error still appears.
            Assert.Contains("<li>Your password is too short or too long.</li>", SiteClient.Get("Account/Register", "firstName=Ann&captcha=AAAAA&termID=1", cookies));
        }

        [Fact]
        public void VerifyEmailAccountFailsForAnUnknownKey()
        {
            // A new random GUID matches no account's key.
            Assert.Equal("/Account/VerifyEmailAccountFailed", SiteClient.Location("Account/VerifyEmailAccount/" + Guid.NewGuid()));
            Assert.Contains("<h2>Verification Failed</h2>", SiteClient.Get("Account/VerifyEmailAccountFailed"));
            Assert.Contains("<h2>Email Verified</h2>", SiteClient.Get("Account/VerifyEmailAccountSuccess"));
        }

        [Fact]
        public void LogOnGoesToALocalReturnUrlOnlyAndLogOffSignsOut()
        {
            string member = Members.Value[1];
            // A wrong password shows the error on the page instead of redirecting.
            Assert.Contains("<li>The username or password is incorrect.</li>", SiteClient.Get("Account/LogOn", "userName=" + member + "&password=wrong1&rememberMe=false&returnUrl="));
            CookieContainer cookies = new CookieContainer();
            string form = "userName=" + member + "&password=" + Password + "&rememberMe=true&returnUrl=";
            // An absolute URL and a protocol-relative URL to another host both send the member to
            // the root. Only the local /Account/EditAccount return URL is followed.
            Assert.Equal("/", SiteClient.Location("Account/LogOn", form + "http%3A%2F%2Fexample.com%2F", cookies));
            Assert.Equal("/", SiteClient.Location("Account/LogOn", form + "%2F%2Fexample.com%2F", cookies));
            Assert.Equal("/Account/EditAccount", SiteClient.Location("Account/LogOn", form + "%2FAccount%2FEditAccount", cookies));
            // With the log-on cookie, Account goes to EditAccount; after LogOff the same request
            // goes to LogOn.
            Assert.Equal("/Account/EditAccount", SiteClient.Location("Account", null, cookies));
            Assert.Contains(">Log Out</a>", SiteClient.Get("", null, cookies));
            Assert.Equal("/Account/LogOn", SiteClient.Location("Account/LogOff", null, cookies));
            Assert.Equal("/Account/LogOn", SiteClient.Location("Account", null, cookies));
            Assert.Contains(">Log In</a>", SiteClient.Get("", null, cookies));
        }

        [Fact]
        public void EditAccountIsForMembersAndSavesTheChangedFields()
        {
            // An anonymous GET and an anonymous POST both go to LogOn, with the encoded page as
            // returnUrl.
            Assert.Equal("/Account/LogOn?returnUrl=%2FAccount%2FEditAccount", SiteClient.Location("Account/EditAccount"));
            Assert.Equal("/Account/LogOn?returnUrl=%2FAccount%2FEditAccount", SiteClient.Location("Account/EditAccount", "FirstName=Eve"));
            Assert.Contains("<input id=\"returnUrl\" name=\"returnUrl\" type=\"hidden\" value=\"/Account/EditAccount\" />", SiteClient.Get("Account/LogOn?returnUrl=%2FAccount%2FEditAccount"));
            string member = Members.Value[2];
            CookieContainer cookies = LogOn(member);
            Assert.Contains("<input id=\"FirstName\" name=\"FirstName\" type=\"text\" value=\"Ann\" />", SiteClient.Get("Account/EditAccount", null, cookies));
            // Posts a new first name and zip code together with changed Username and Password
            // fields. The fresh log-on below, with the original name and password, must still
            // succeed, so only the first two are saved.
            SiteClient.Get("Account/EditAccount", "FirstName=Annie&Zipcode=54321&Username=" + member + "x&Password=taken1", cookies);
            string page = SiteClient.Get("Account/EditAccount", null, LogOn(member));
            Assert.Contains("<input id=\"FirstName\" name=\"FirstName\" type=\"text\" value=\"Annie\" />", page);
            Assert.Contains("<input id=\"Zipcode\" name=\"Zipcode\" type=\"text\" value=\"54321\" />", page);
            // The last name, which was not posted, keeps its registered value.
            Assert.Contains("<input id=\"LastName\" name=\"LastName\" type=\"text\" value=\"Lee\" />", page);
        }

        [Fact]
        public void ChangePasswordChecksTheCurrentOne()
        {
            string member = Members.Value[3];
            CookieContainer cookies = LogOn(member);
            // A wrong current password shows the error, and the password stays as it was.
            Assert.Contains("<li>Your password could not be changed.", SiteClient.Get("Account/ChangePassword", "currentPassword=wrong1&newPassword=pony77&confirmPassword=pony77", cookies));
            Assert.Equal("/Account/ChangePasswordSuccess", SiteClient.Location("Account/ChangePassword", "currentPassword=" + Password + "&newPassword=pony77&confirmPassword=pony77", cookies));
            // Logging on with the new password must now redirect to the root.
            LogOn(member, "pony77");
        }

        [Fact]
        public void ForgotPasswordMailsTheOpenPasswordByEmailOrUsername()
        {
            string byEmail = Members.Value[4], byUsername = Members.Value[5];
            // One request looks the member up by email with an empty username, and the other by
            // username with an empty email.
            Assert.Equal("/Account/ForgotPasswordSuccess", SiteClient.Location("Account/ForgotPassword", "Email=" + byEmail + "%40example.com&Username="));
            Assert.Equal("/Account/ForgotPasswordSuccess", SiteClient.Location("Account/ForgotPassword", "Email=&Username=" + byUsername));
            foreach (string member in new[] { byEmail, byUsername })
                Assert.Contains("Your RanchBuddy password is: " + Password, SiteClient.Mail("To: " + member + "@example.com\nSubject: Your RanchBuddy password"));
            // Neither the email nor the username belongs to any member, so the page shows the
            // error instead of redirecting.
            Assert.Contains("<li>A problem occured.", SiteClient.Get("Account/ForgotPassword", "Email=nobody%40example.com&Username=nobody" + byEmail));
        }

        [Fact]
        public void PasswordsNeedLettersWithOtherCharactersAndComeBackOpen()
        {
            // Worked example: a password made only of letters, only of digits or only of symbols
            // fails, while letters with digits or with a symbol pass, whatever their order.
            foreach (string weak in new[] { "horsehorse", "12345678", "!!!!!!" })
                Assert.False(ValidationService.ValidatePasswordComplexity(weak));
            foreach (string strong in new[] { "horse42", "horse!", "9lives" })
                Assert.True(ValidationService.ValidatePasswordComplexity(strong));
            // Encrypting with the salt hides the plain text, and decrypting with the same salt
            // returns it.
            string secret = Cryptography.Encrypt("horse42", "salt of the site");
            Assert.DoesNotContain("horse42", secret);
            Assert.Equal("horse42", Cryptography.Decrypt(secret, "salt of the site"));
        }
    }
}
