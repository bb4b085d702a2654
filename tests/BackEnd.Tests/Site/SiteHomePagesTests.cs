/*
 * Checks the running site's home pages over HTTP through SiteClient. Each page must answer 200
 * inside the themed master, which is recognised by its stylesheet and footer menu. The contact
 * form must redirect and then send a mail, which is found by a unique subject. The zip-code form
 * must redirect only for a five-character code, and help fragments must load without the master.
 * No request passes cookies, so every test runs as a signed-out visitor.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace BackEnd.Tests.Site
{
    /// <summary>
    /// The pages of HomeController, served by the running site through its master page.
    /// </summary>
    public class SiteHomePagesTests
    {
        /// <summary>
        /// The stylesheet path and the footer list mark the master page, and the content string
        /// marks the view rendered inside it.
        /// </summary>
        [Theory]
        [InlineData("", "<h2>Welcome to ASP.NET MVC!</h2>")]
        [InlineData("Home/About", "<h2>About RanchBuddy</h2>")]
        [InlineData("Home/MemberAgreement", "<h2>Member Agreement</h2>")]
        [InlineData("Home/PrivacyPolicy", "<h2>Privacy Policy</h2>")]
        [InlineData("Home/ContactUsSuccess", "Thank you for writing to us!")]
        [InlineData("Home/Help?partial=false&HelpID=0", "<h2>Help</h2>")]
        public void PageIsServedInTheThemedMaster(string path, string content)
        {
            string page = SiteClient.Get(path);
            Assert.Contains(content, page);
            Assert.Contains("App_Themes/Default/Site.css", page);
            Assert.Contains("<ul id=\"footernav\">", page);
        }

        [Fact]
        public void ContactUsMailsTheMessageThenThanks()
        {
            Assert.Contains("<label for=\"FirstName\">First name:</label><input id=\"FirstName\"", SiteClient.Get("Home/ContactUs"));
            // The "N" format gives 32 hex digits with no hyphens, so the subject needs no escaping
            // in the form body and picks out this run's message among any earlier mails.
            string subject = Guid.NewGuid().ToString("N");
            // The form body is url-encoded by hand, with %40 standing for the @ in the address.
            using (HttpWebResponse response = SiteClient.Send("Home/ContactUs",
                "Email=ann%40example.com&FirstName=Ann&LastName=Lee&Phone=555-0100&Subject=" + subject + "&Body=Howdy"))
            {
                Assert.Equal(HttpStatusCode.Found, response.StatusCode);
                Assert.Equal("/Home/ContactUsSuccess", response.Headers["Location"]);
            }
            string mail = SiteClient.Mail(subject);
            Assert.Contains("Reply-To: ann@example.com", mail);
            // The expected text uses bare \n breaks between the From line, the Phone line and the
            // body, so the mail must hold them exactly that way.
            Assert.Contains("From: Ann Lee <ann@example.com>\nPhone: 555-0100\n\nHowdy", mail);
        }

        [Fact]
        public void FiveCharacterZipCodeSendsTheVisitorOn()
        {
            // "12345" has five characters, so the site redirects to the posted url, which comes
            // back with a leading slash.
            using (HttpWebResponse response = SiteClient.Send("Home/WhatIsYourZipCode", "Zipcode=12345&url=Home/About"))
            {
                Assert.Equal(HttpStatusCode.Found, response.StatusCode);
                Assert.Equal("/Home/About", response.Headers["Location"]);
            }
        }

        [Fact]
        public void OtherZipCodesGetTheFormAgain()
        {
            // Empty, four and six characters all miss five, so each one re-renders the form with
            // 200, keeping both posted values in its inputs.
            foreach (string zip in new[] { "", "1234", "123456" })
            {
                string page = SiteClient.Get("Home/WhatIsYourZipCode", "Zipcode=" + zip + "&url=Home/About");
                Assert.Contains("<input id=\"url\" name=\"url\" type=\"hidden\" value=\"Home/About\" />", page);
                Assert.Contains("<input id=\"Zipcode\" name=\"Zipcode\" type=\"text\" value=\"" + zip + "\" />", page);
            }
        }

        [Fact]
        public void HelpIconLoadsTheDatabasesMessageIntoItsDialog()
        {
            // The icon and the fragment that jqModal loads are those the Contact Us page names.
            string page = SiteClient.Get("Home/ContactUs");
            // The capture leaves out the leading slash because SiteClient appends the path
            // straight onto Url; Get asserts 200, so the icon and both scripts must be served.
            SiteClient.Get(Regex.Match(page, "<img border=\"0\" src=\"/([^\"]+)\"").Groups[1].Value);
            SiteClient.Get("Scripts/jquery.min.js");
            SiteClient.Get("Scripts/jqModal.js");
            // The fragment is fetched from the same ajax URL the page hands to jqm; having no
            // "<html" shows it is served without the master.
            string help = SiteClient.Get(Regex.Match(page, "jqm\\(\\{ ajax: '/([^']+)'").Groups[1].Value);
            Assert.Contains("<p>Give the email address we should answer you at.", help);
            Assert.DoesNotContain("<html", help);
        }

        [Fact]
        public void HelpWithoutAMessageSaysSo()
        {
            // Lower-case path and parameter names still route, and an id with no stored message
            // still answers 200 with the error text.
            Assert.Contains("<p>There was an error loading the requested help message!</p>", SiteClient.Get("home/help?partial=true&helpid=999"));
        }
    }
}
