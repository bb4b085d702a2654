using System;
using System.IO;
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
        public static HttpWebResponse Send(string path, string form = null)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url + path);
            request.AllowAutoRedirect = false;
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
        public static string Get(string path, string form = null)
        {
            using (HttpWebResponse response = Send(path, form))
            {
                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                return new StreamReader(response.GetResponseStream()).ReadToEnd();
            }
        }
    }
}
