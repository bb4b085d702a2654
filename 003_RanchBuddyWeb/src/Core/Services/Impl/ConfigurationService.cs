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

        /// <summary>
        /// The fewest characters a password may have (appSettings "MinimumPasswordLength").
        /// </summary>
        public static int GetMinimumPasswordLength()
        {
            return Convert.ToInt32(ConfigurationManager.AppSettings["MinimumPasswordLength"]);
        }

        /// <summary>
        /// The most characters a password may have (appSettings "MaximumPasswordLength").
        /// </summary>
        public static int GetMaximumPasswordLength()
        {
            return Convert.ToInt32(ConfigurationManager.AppSettings["MaximumPasswordLength"]);
        }

        /// <summary>
        /// The secret that passwords are encrypted with (appSettings "Salt").
        /// </summary>
        public static string Salt
        {
            get { return ConfigurationManager.AppSettings["Salt"]; }
        }
    }
}
