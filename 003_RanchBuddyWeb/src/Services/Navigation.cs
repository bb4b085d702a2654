using System;
using System.Web;
using System.Collections.Generic;
using RanchBuddy.Core.Providers.Impl.MvcSitemapProvider;

namespace RanchBuddy.Web.Services
{
    /// <summary>
    /// Builds the top, primary, secondary and footer menus from the site map, and reports whether a
    /// top menu item belongs to the current page.
    /// </summary>
    public class Navigation
    {

        /// <summary>
        /// Get a list of all MvcSiteMapNodes
        /// </summary>
        public static List<MvcSiteMapNode> GetAllNodes()
        {
            // The root is added first, so every menu built from this list can include it when its
            // flags match.
            List<MvcSiteMapNode> Nodes = new List<MvcSiteMapNode>();
            Nodes.Add(SiteMap.RootNode.ToMvcNode());

            // GetAllNodes on the root returns its descendants but not the root itself, so the root
            // is added separately above.
            for (int i = 0; i < SiteMap.RootNode.GetAllNodes().Count; i++)
            {

                Nodes.Add(SiteMap.RootNode.GetAllNodes()[i].ToMvcNode());

            }

            return Nodes;
        }

        /// <summary>
        /// Get a list of top nav nodes
        /// </summary>
        public static List<MvcSiteMapNode> GetTopNavNodes()
        {
            List<MvcSiteMapNode> Nodes = new List<MvcSiteMapNode>();

            foreach (MvcSiteMapNode item in GetAllNodes())
            {
                // Visibility is checked before the flag, so sign-in rules apply to every menu
                // built from this list.
                if (IsNodeVisible(item))
                    if (item.IsTopNav == true)
                    {
                        Nodes.Add(item);
                    }

            }

            return Nodes;
        }

        /// <summary>
        /// Gets a list of primary nav nodes
        /// </summary>
        public static List<MvcSiteMapNode> GetPrimaryNavNodes()
        {
            List<MvcSiteMapNode> Nodes = new List<MvcSiteMapNode>();

            foreach (MvcSiteMapNode item in GetAllNodes())
            {
                if (IsNodeVisible(item))
                    if (item.IsPrimaryNav)
                    {
                        Nodes.Add(item);
                    }

            }


            return Nodes;
        }

        /// <summary>
        /// Checks if a node is visible
        /// </summary>
        /// <param name="Node">The node in question</param>
        public static bool IsNodeVisible(MvcSiteMapNode Node)
        {

            // A null node, or one whose IsVisible is false, is never shown.
            if (Node != null)
            {

                if (Node.IsVisible)
                {
                    // Only these three titles are gated on sign-in state, compared
                    // case-insensitively through ToLower. Any other visible node is shown
                    // regardless of who is signed in.
                    if (Node.Title.ToLower() == "log out" || Node.Title.ToLower() == "log in" || Node.Title.ToLower() == "register")
                    {
                        // Log out is shown only when WebContext has an Account, while log in and
                        // register are shown only when it has none. A gated title whose check
                        // fails falls through to return false.
                        if (Node.Title.ToLower() == "log out" && new RanchBuddy.Core.Services.Impl.WebContext().Account != null)
                        {
                            return true;
                        }
                        else if (Node.Title.ToLower() == "log in" && new RanchBuddy.Core.Services.Impl.WebContext().Account == null)
                        {
                            return true;
                        }
                        else if (Node.Title.ToLower() == "register" && new RanchBuddy.Core.Services.Impl.WebContext().Account == null)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        return true;
                    }

                }
            }


            return false;
        }

        /// <summary>
        /// Checks if a node is a top nav node
        /// </summary>
        /// <param name="Node">The node in question</param>
        public static bool IsNodeTopNav(MvcSiteMapNode Node)
        {

            return Node.IsTopNav;
        }


        /// <summary>
        /// Checks if a node is currently accessible
        /// </summary>
        /// <param name="Node">The node to check</param>
        public static bool IsNodeAccessible(MvcSiteMapNode Node)
        {
            // Every node is reported accessible.
            return true;
        }

        /// <summary>
        /// Checks if a node is the active node
        /// </summary>
        /// <param name="Node">The node in question</param>
        public static bool IsTopNavNodeActive(MvcSiteMapNode Node)
        {

            MvcSiteMapNode curNode = SiteMap.CurrentNode.ToMvcNode();
            MvcSiteMapNode comparisonNode = null;

            //Check to see if the current node and the passed in node are the same
            if (Node == curNode)
            {
                return true;
            }
            else
            {
                //Check to see if the passed in node is the parent node of the current node
                if (curNode != null && curNode.ParentNode != null)
                {
                    comparisonNode = curNode.ParentNode.ToMvcNode();
                    if (comparisonNode == Node) return true;
                }

                //There should really only be max 3 levels
                //Do some looping to grab the furthest node and compare it.
                for (int i = 0; i < 10; i++)
                {
                    if (comparisonNode != null && comparisonNode.ParentNode != null)
                    {
                        comparisonNode = comparisonNode.ParentNode.ToMvcNode();
                        if (comparisonNode != null && comparisonNode == Node) return true;
                    }
                }
            }

            //The node is not active
            return false;
        }


        /// <summary>
        /// Gets a list of secondary navigation items based on the node we are currently in
        /// </summary>
        public static List<MvcSiteMapNode> GetSecondaryNavNodesForCurrentNode()
        {
            List<MvcSiteMapNode> Nodes = new List<MvcSiteMapNode>();
            MvcSiteMapNode Node, CurNode = null;

            // When the request has no site map node, the result is an empty list.
            if (SiteMap.CurrentNode != null)
            {
                CurNode = SiteMap.CurrentNode.ToMvcNode();

                //If the current node is the root node, grab some root level nodes and go no further
                //These are the node that should live at the root level
                if (CurNode == SiteMap.RootNode.ToMvcNode())
                {
                    Nodes = GetRootSecondaryNodes();
                    return Nodes;
                }

                //Some node like to hang off the root level nodes, but still be secondary nav
                //We want to be able to catch these.
                if (CurNode.IsPrimaryNav)
                {
                    Node = CurNode;

                    foreach (SiteMapNode item in Node.ChildNodes)
                    {
                        bool isVisible = IsNodeVisible(item.ToMvcNode());
                        bool isSecondaryNav = IsNodeSecondaryNav(item.ToMvcNode());

                        if (isVisible && isSecondaryNav)
                            Nodes.Add(item.ToMvcNode());
                    }
                }
                else
                {




                    //We need to find the parent node that is primary nav
                    Node = CurNode.ParentNode.ToMvcNode();

                    //Stem to the root check
                    if (Node == SiteMap.RootNode.ToMvcNode()) return GetRootSecondaryNodes();


                    //Loop until we find the primary nav parent
                    for (int i = 0; i < 10; i++)
                    {
                        if (Node == null || Node.IsPrimaryNav || Node.ParentNode == null) break;
                        Node = Node.ParentNode.ToMvcNode();
                    }

                    if (Node != null)
                    {
                        //At this point we have the primary nav parent of our current node
                        //We can loop through its children to find all nodes with secondary nav
                        foreach (SiteMapNode item in Node.ChildNodes)
                        {
                            if (IsNodeVisible(item.ToMvcNode()))
                                if (IsNodeSecondaryNav(item.ToMvcNode())) Nodes.Add(item.ToMvcNode());

                        }
                    }
                }
            }


            return Nodes;
        }

        /// <summary>
        /// Checks if a node is secondary nav or not
        /// </summary>
        /// <param name="Node">The node in question</param>
        private static bool IsNodeSecondaryNav(MvcSiteMapNode Node)
        {
            if (Node.IsSecondaryNav) return true;

            return false;
        }

        /// <summary>
        /// Gets a list of the default starting secondary nav nodes
        /// </summary>
        private static List<MvcSiteMapNode> GetRootSecondaryNodes()
        {
            List<MvcSiteMapNode> Nodes = new List<MvcSiteMapNode>();

            // Any visible secondary nav node anywhere in the site map qualifies, whatever its
            // depth.
            foreach (MvcSiteMapNode item in GetAllNodes())
            {
                if (item != null)
                    if (item.ToMvcNode().IsSecondaryNav && IsNodeVisible(item.ToMvcNode()))
                        Nodes.Add(item.ToMvcNode());

            }

            return Nodes;
        }

        /// <summary>
        /// Gets a list of nodes that are Footer Nav Nodes
        /// </summary>
        public static List<MvcSiteMapNode> GetFooterNodes()
        {
            List<MvcSiteMapNode> Nodes = new List<MvcSiteMapNode>();

            // Footer nodes come from the whole site map, in the same order as GetAllNodes, with
            // the root first.
            foreach (MvcSiteMapNode item in GetAllNodes())
            {
                if (item != null)
                    if (item.ToMvcNode().IsFooterNav && IsNodeVisible(item.ToMvcNode()))
                        Nodes.Add(item.ToMvcNode());

            }

            return Nodes;
        }

    }
}
