using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Net;
using Xunit;

namespace BackEnd.Tests.Site
{
    /// <summary>
    /// Requests to the RanchBuddy.Web site that test.sh starts (003_RanchBuddyWeb/start.sh), at the
    /// URL that start.sh writes to run/site/url; its SMTP server writes each mail into run/site/mail.
    /// </summary>
    internal static class SiteClient
    {
        public static readonly string Run = FindRun();
        public static readonly string Url = File.ReadAllText(Path.Combine(Run, "url")).Trim();

        private static string FindRun()
        {
            DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "BackEnd.sln")))
                dir = dir.Parent;
            return Path.Combine(dir.FullName, "run", "site");
        }

        /// <summary>
        /// GETs the path (relative to the site's root), or POSTs the form when one is given;
        /// redirects are not followed.
        /// </summary>
        public static HttpWebResponse Send(string path, string form = null, CookieContainer cookies = null)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url + path);
            request.AllowAutoRedirect = false;
            request.CookieContainer = cookies;
            if (form != null)
            {
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                using (StreamWriter writer = new StreamWriter(request.GetRequestStream()))
                    writer.Write(form);
            }
            try
            {
                return (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e) when (e.Response != null)
            {
                return (HttpWebResponse)e.Response;
            }
        }

        /// <summary>
        /// The page at the path, which must answer 200.
        /// </summary>
        public static string Get(string path, string form = null, CookieContainer cookies = null)
        {
            using (HttpWebResponse response = Send(path, form, cookies))
            {
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                return new StreamReader(response.GetResponseStream()).ReadToEnd();
            }
        }

        /// <summary>
        /// Where the site redirects the request to (it must answer 302).
        /// </summary>
        public static string Location(string path, string form = null, CookieContainer cookies = null)
        {
            using (HttpWebResponse response = Send(path, form, cookies))
            {
                Assert.Equal(HttpStatusCode.Found, response.StatusCode);
                return response.Headers["Location"];
            }
        }

        /// <summary>
        /// The first mail that the site sent holding the text, waited for up to five seconds.
        /// </summary>
        public static string Mail(string text)
        {
            string mail = null;
            for (int i = 0; i < 50 && mail == null; i++, Thread.Sleep(100))
                mail = Directory.GetFiles(Path.Combine(Run, "mail")).Select(File.ReadAllText).FirstOrDefault(m => m.Contains(text));
            Assert.NotNull(mail);
            return mail;
        }
    }
}
