using System;
using System.Collections.Specialized;
using System.Web;
using System.Web.Hosting;
using System.Web.Routing;
using System.Xml;

namespace RanchBuddy.Core.Providers.Impl.MvcSitemapProvider
{
    /// <summary>
    /// The site map provider of Web.config: makes an MvcSiteMapNode of each mvcSiteMapNode element
    /// of its siteMapFile (attributes title, controller, action, isTopNav, isPrimaryNav,
    /// isSecondaryNav, isFooterNav and isVisible, which is true unless it says false), and finds
    /// the current node from the request's route.
    /// </summary>
    public class MvcSiteMapProvider : StaticSiteMapProvider
    {
        private string siteMapFile;
        private SiteMapNode root;

        public override void Initialize(string name, NameValueCollection attributes)
        {
            siteMapFile = attributes["siteMapFile"] ?? "~/Web.sitemap";
            attributes.Remove("siteMapFile");
            base.Initialize(name, attributes);
        }

        public override SiteMapNode BuildSiteMap()
        {
            lock (this)
            {
                // AddNode asks for the root and looks nodes up, which calls back here: the root is
                // set before it is added, so these calls return it.
                if (root != null)
                    return root;
                XmlDocument document = new XmlDocument();
                document.Load(HostingEnvironment.MapPath(siteMapFile));
                AddNodes((XmlElement)document.DocumentElement.SelectSingleNode("*"), null);
                return root;
            }
        }

        protected override SiteMapNode GetRootNodeCore()
        {
            return BuildSiteMap();
        }

        /// <summary>
        /// The node of the action that the request's route leads to, or null.
        /// </summary>
        public override SiteMapNode FindSiteMapNode(HttpContext context)
        {
            RouteData route = RouteTable.Routes.GetRouteData(new HttpContextWrapper(context));
            if (route == null)
                return null;
            return FindSiteMapNodeFromKey(route.GetRequiredString("controller") + "/" + route.GetRequiredString("action"));
        }

        public override SiteMapNode FindSiteMapNodeFromKey(string key)
        {
            BuildSiteMap();
            return base.FindSiteMapNodeFromKey(key.ToLowerInvariant());
        }

        private void AddNodes(XmlElement element, SiteMapNode parent)
        {
            string controller = element.GetAttribute("controller"), action = element.GetAttribute("action");
            MvcSiteMapNode node = new MvcSiteMapNode(this, (controller + "/" + action).ToLowerInvariant(), element.GetAttribute("title"));
            node.Controller = controller;
            node.Action = action;
            node.IsTopNav = element.GetAttribute("isTopNav") == "true";
            node.IsPrimaryNav = element.GetAttribute("isPrimaryNav") == "true";
            node.IsSecondaryNav = element.GetAttribute("isSecondaryNav") == "true";
            node.IsFooterNav = element.GetAttribute("isFooterNav") == "true";
            node.IsVisible = element.GetAttribute("isVisible") != "false";
            if (parent == null)
                root = node;
            AddNode(node, parent);
            foreach (XmlNode child in element.ChildNodes)
                if (child is XmlElement)
                    AddNodes((XmlElement)child, node);
        }
    }
}
