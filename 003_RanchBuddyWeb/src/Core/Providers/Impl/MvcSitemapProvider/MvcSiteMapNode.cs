using System;
using System.Web;

namespace RanchBuddy.Core.Providers.Impl.MvcSitemapProvider
{
    /// <summary>
    /// A site map node that names the controller action it stands for, and the menus it belongs to.
    /// </summary>
    public class MvcSiteMapNode : SiteMapNode
    {
        public MvcSiteMapNode(SiteMapProvider provider, string key, string title)
            : base(provider, key, null, title)
        {
        }

        public string Controller { get; set; }
        public string Action { get; set; }
        public bool IsTopNav { get; set; }
        public bool IsPrimaryNav { get; set; }
        public bool IsSecondaryNav { get; set; }
        public bool IsFooterNav { get; set; }
        public bool IsVisible { get; set; }
    }
}
