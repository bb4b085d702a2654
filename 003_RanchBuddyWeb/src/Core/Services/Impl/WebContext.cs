using System;
using System.Web;
using RanchBuddy.Core.Domain;

namespace RanchBuddy.Core.Services.Impl
{
    /// <summary>
    /// The visitor's state, kept in the ASP.NET session. A WebContext is made anew at each use and
    /// holds nothing itself.
    /// </summary>
    public class WebContext
    {
        /// <summary>
        /// The zip code the visitor gave on WhatIsYourZipCode.
        /// </summary>
        public string Zipcode
        {
            get { return (string)Get("Zipcode"); }
            set { Set("Zipcode", value); }
        }

        /// <summary>
        /// The signed-in account, or null when nobody is signed in.
        /// </summary>
        public Account Account
        {
            get { return (Account)Get("Account"); }
            set { Set("Account", value); }
        }

        /// <summary>
        /// The text of the last captcha image that CaptchaImageHandler drew for the visitor, or ""
        /// when it drew none, which no typed text matches.
        /// </summary>
        public string CaptchaImageText
        {
            get { return (string)Get("CaptchaImageText") ?? String.Empty; }
            set { Set("CaptchaImageText", value); }
        }

        private static object Get(string key)
        {
            return HttpContext.Current.Session[key];
        }

        private static void Set(string key, object value)
        {
            HttpContext.Current.Session[key] = value;
        }
    }
}
