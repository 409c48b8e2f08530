using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using PelteNix.Helpers;

namespace PelteNix.SharePoint.Controls
{
    /// <summary>
    /// The FixedLayoutsPageBase provides a solution for the bit-rot that occurs when XmlSiteMapProvider is not rebuild when the configuration file has changed.
    /// </summary>
    public class FixedLayoutsPageBase : LayoutsPageBase
    {
        #region Properties

        private SiteMapNode currentNode;
        /// <summary>
        /// Gets or sets the current node of your custom sitemap.
        /// </summary>
        /// <value>The current node.</value>
        public SiteMapNode CurrentNode
        {
            get
            {
                return currentNode;
            }
            set
            {
                currentNode = value;
            }
        }

        /// <summary>
        /// Gets the provider that is corresponding with the top-level switch-node of SharePoint.
        /// </summary>
        /// <value>The provider.</value>
        protected SiteMapProvider Provider
        {
            // Resolves through the current node, so once AddNode or FindNode has run, the provider
            // of that node is used.
            get
            {
                if (this.CurrentNode != null)
                {
                    return this.CurrentNode.Provider;
                }
                // if no current node is set then the XmlSiteMapProvider (SPXmlContentMapProvider) that is used by SharePoint is returned
                return SiteMap.Providers["SPXmlContentMapProvider"];
            }
        }
        #endregion

        private string processedUri = string.Empty;
		/// <summary>
		/// Set up the custom provider and node so the sitemap providers gets synchronized with the web.config file.
		/// </summary>
		protected override void CreateChildControls()
		{
            // The handler is attached under elevated privileges and only for this request's
            // RawUrl, so other requests' resolves return null and fall back to the provider's
            // default.
            SPSecurity.RunWithElevatedPrivileges(delegate() 
            { 
                // set unique url. each url request has to call sitemapresolve only once! (SharePoint bug)
                processedUri = HttpContext.Current.Request.RawUrl;
                Provider.SiteMapResolve += new SiteMapResolveEventHandler(GenerateSiteMapPath);
            });
			// Runs after the handler is attached so child controls such as a breadcrumb already
			// resolve through it.
			base.CreateChildControls();
        }

        /// <summary>
        /// Generates dynamically the SiteMapPath.
        /// </summary>
        /// <param name="sender">The provider.</param>
        /// <param name="e">The <see cref="System.Web.SiteMapResolveEventArgs"/> for the associated event.</param>
        /// <returns></returns>
        private SiteMapNode GenerateSiteMapPath(object sender, SiteMapResolveEventArgs e)
        {
            // this line is neccesary to create a unique SiteMapCollection for all unique URL's.
            // sometimes the first request does not pass HttpContext.Current.Request.RawUrl, for pages like ManageFeature and ActivateFeature
            string rawUrl = e.Context.Request.RawUrl;
            // Only the request that registered the handler gets the custom node; any other URL
            // returns null.
            if (rawUrl == processedUri)
            {
                return this.CurrentNode;
            }
            return null;
        }

        /// <summary>
        /// To fix the bit-rot that is neccesary to rebuild the SiteMapCollection each time the XmlSiteMap is unloaded.
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> for the unloaded event.</param>
        protected override void OnUnload(EventArgs e)
        {
            // The handler is unhooked here, after rendering, so the shared provider does not keep
            // serving this page's node to later requests.
            base.OnUnload(e);
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                if (this.Provider is XmlSiteMapProvider)
                {
                    // this line solves the bit-rot by rebuilding everything inside the provider
                    XmlSiteMapProvider xmlProvider = this.Provider as XmlSiteMapProvider;
                    // Calls the provider's Clear through WrapperObject before BuildSiteMap, so the
                    // map is rebuilt from the configuration file instead of returning the cached
                    // tree.
                    WrapperObject wrapper = new WrapperObject(xmlProvider);
                    wrapper.Invoke("Clear");
                    xmlProvider.BuildSiteMap();
                }
                // Removing a new delegate instance works because delegate equality compares target
                // and method, not instance.
                this.Provider.SiteMapResolve -= new SiteMapResolveEventHandler(GenerateSiteMapPath);
            });
        }

        /// <summary>
        /// Finds a node of the existing sitemap (the original custom configuration) that can be used as root for your custom node.
        /// </summary>
        /// <param name="key">The key of the node.</param>
        protected void FindNode(string key)
        {
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                AddNode(this.Provider.FindSiteMapNode(key));
            });
        }

        /// <summary>
        /// A writable copy of the found node and its parents takes the Url, so the provider's shared
        /// node stays as it is; if no node matches the key, CurrentNode is null and this throws.
        /// </summary>
        protected void FindNode(string key, string url)
        {
            this.FindNode(key);
            this.CurrentNode = this.CurrentNode.Clone(true);
            this.CurrentNode.ReadOnly = false;
            this.CurrentNode.Url = url;
        }

        /// <summary>
        /// Adds a new sitemap node based on the title and url.
        /// </summary>
        /// <param name="title">The title of the node.</param>
        /// <param name="url">The URL of the node.</param>
        protected void AddNode(string title, string url)
        {
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                // A node can be added directly by creating a SiteMapNode object and pass the current provider.
                // The url of the node is used as its key, followed by the url and its title.
                AddNode(new SiteMapNode(Provider, url, url, title));
            });
        }

        /// <summary>
        /// Adds the node to the tree.
        /// </summary>
        /// <param name="node">The new node to be added.</param>
        private void AddNode(SiteMapNode node)
        {
            // if we have a current node set, set parent of the newly added node to that instance.
            if (CurrentNode != null)
            {
                // Chains the new node under the previous one, so repeated calls build a breadcrumb
                // path from root to leaf.
                node.ParentNode = CurrentNode;
            }

            // the new node always becomes the current node. so if you add another node AFTER this operation, the node CHILD gets another node.
            CurrentNode = node;
        }
    }
}
