using System;
using System.Configuration;

namespace RanchBuddy.Core.Services.Impl
{
    /// <summary>
    /// The site's settings, from the appSettings of Web.config.
    /// </summary>
    public static class ConfigurationService
    {
        /// <summary>
        /// The URL of the site's root, ending in "/" (appSettings "Root").
        /// </summary>
        public static string GetRoot()
        {
            return ConfigurationManager.AppSettings["Root"];
        }
    }
}
