// Stand-in for SharePoint: SPWeb, a view on one web of the in-memory farm.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.SharePoint
{
    public class SPWeb : IDisposable, ISecurableObject
    {
        internal readonly WebData Data;
        // The property bag is cached per object, as in SharePoint; nulling these fields reloads it.
        private Hashtable m_htProperties;
        private ArrayList m_PropertyArray;

        internal SPWeb(WebData data) { Data = data; }

        public Guid ID { get { return Data.Id; } }
        public string Title { get { return Data.Title; } }
        public string Name { get { return Data.Name; } }
        public uint Language { get { return Data.Language; } }
        public string ServerRelativeUrl { get { return Data.ServerRelativeUrl; } }
        public string Url { get { return FarmStore.Settings.ServerUrl.TrimEnd('/') + (Data.ServerRelativeUrl == "/" ? "" : Data.ServerRelativeUrl); } }
        public SPSite Site { get { return new SPSite(Data.Site); } }
        /// <summary>
        /// The setter ignores its value and there is no getter. In SharePoint this property can be
        /// read, and it decides whether changes are allowed during a GET request.
        /// </summary>
        public bool AllowUnsafeUpdates { set { } }

        public Hashtable AllProperties
        {
            get
            {
                if (m_htProperties == null)
                {
                    lock (FarmStore.Lock) m_htProperties = new Hashtable(Data.Properties);
                    m_PropertyArray = new ArrayList(m_htProperties.Keys);
                }
                return m_htProperties;
            }
        }

        /// <summary>
        /// Only the property bag is written back here, whereas SharePoint's SPWeb.Update also saves
        /// the web's other changed properties, such as its title.
        /// </summary>
        public void Update()
        {
            if (m_htProperties != null)
                lock (FarmStore.Lock) Data.Properties = new Hashtable(m_htProperties);
        }

        public SPListCollection Lists { get { return new SPListCollection(this); } }
        public SPFeatureCollection Features { get { return new SPFeatureCollection(Data.Features); } }
        public SPWebCollection Webs { get { return new SPWebCollection(Data.Site.Webs.FindAll(w => w.Parent == Data)); } }
        public SPFolder RootFolder { get { return new SPFolder(this, null, ""); } }

        public SPUserCollection SiteUsers { get { return new SPUserCollection(this); } }
        /// <summary>
        /// AllUsers returns the same site-wide users as SiteUsers here, whereas in SharePoint the
        /// two collections hold different sets of users.
        /// </summary>
        public SPUserCollection AllUsers { get { return new SPUserCollection(this); } }
        public SPGroupCollection SiteGroups { get { return new SPGroupCollection(this, false); } }
        public SPGroupCollection Groups { get { return new SPGroupCollection(this, true); } }
        public IList<SPGroup> AssociatedGroups { get { return new AssociatedGroupList(this); } }
        public SPRoleDefinitionCollection RoleDefinitions { get { return new SPRoleDefinitionCollection(this); } }
        public SPRoleAssignmentCollection RoleAssignments { get { return new SPRoleAssignmentCollection(this, Data.RoleAssignments); } }

        public SPUser CurrentUser
        {
            get
            {
                string login = FarmStore.Settings.CurrentUserLogin;
                SPUser user = SiteUsers.Find(login);
                if (user == null)
                {
                    string[] entry = FarmStore.Settings.Directory.Find(d => string.Equals(d[0], login, StringComparison.OrdinalIgnoreCase));
                    SiteUsers.Add(login, entry != null ? entry[2] : "", entry != null ? entry[1] : login, "");
                    user = SiteUsers.Find(login);
                }
                return user;
            }
        }

        public SPListTemplateCollection ListTemplates { get { return new SPListTemplateCollection(); } }

        public void Delete()
        {
            if (Data.Parent == null) throw new InvalidOperationException("The root web of a site collection cannot be deleted.");
            lock (FarmStore.Lock)
            {
                if (Data.Site.Webs.Exists(w => w.Parent == Data)) throw new SPException("A web site that has subsites cannot be deleted.");
                Data.Site.Webs.Remove(Data);
            }
        }

        /// <summary>
        /// Dispose does nothing in this stub, whereas SharePoint's SPWeb.Dispose releases the
        /// object's resources.
        /// </summary>
        public void Dispose() { }

        /// <summary>A web-relative or server-relative URL made server-relative.</summary>
        internal string ToServerRelative(string url)
        {
            if (url.StartsWith("http://") || url.StartsWith("https://") || url.StartsWith("/")) return FarmStore.ToServerRelative(url);
            return FarmStore.ToServerRelative(FarmStore.CombinePath(Data.ServerRelativeUrl, url));
        }

        /// <summary>The list whose root folder holds the URL, with the rest of the URL relative to that folder.</summary>
        internal SPList FindListByUrl(string url, out string rest)
        {
            string path = ToServerRelative(url).TrimEnd('/');
            foreach (ListData list in Data.Lists)
            {
                string root = FarmStore.CombinePath(Data.ServerRelativeUrl, list.RootFolderUrl);
                if (FarmStore.IsUnder(path, root))
                {
                    rest = path.Length > root.Length ? path.Substring(root.Length + 1) : "";
                    return SPList.Wrap(this, list);
                }
            }
            rest = null;
            return null;
        }

        public SPList GetList(string strUrl)
        {
            string rest;
            SPList list = FindListByUrl(strUrl, out rest);
            if (list == null) throw new FileNotFoundException("No list at " + strUrl);
            return list;
        }

        public SPList GetListFromUrl(string pageUrl)
        {
            return GetList(pageUrl);
        }

        public SPFolder GetFolder(string strUrl)
        {
            string rest;
            SPList list = FindListByUrl(strUrl, out rest);
            string path = ToServerRelative(strUrl);
            if (list == null) return new SPFolder(this, null, FarmStore.IsUnder(path, Data.ServerRelativeUrl) ? path.Substring(Data.ServerRelativeUrl.TrimEnd('/').Length) : path, false);
            return new SPFolder(this, list.Data, rest);
        }

        public SPFile GetFile(string strUrl)
        {
            string rest;
            SPList list = FindListByUrl(strUrl, out rest);
            if (list != null)
            {
                SPListItem item = list.FindItemByPath(rest);
                if (item != null) return new SPFile(item);
            }
            return new SPFile(this, ToServerRelative(strUrl));
        }

        public SPFile GetFile(Guid uniqueId)
        {
            foreach (ListData list in Data.Lists)
            {
                ItemData item = list.Items.Find(i => i.UniqueId == uniqueId);
                if (item != null) return new SPFile(new SPListItem(new SPList(this, list), item));
            }
            throw new FileNotFoundException("No file " + uniqueId);
        }

        public SPListItem GetListItem(string strUrl)
        {
            string rest;
            SPList list = FindListByUrl(strUrl, out rest);
            SPListItem item = list == null ? null : list.FindItemByPath(rest);
            if (item == null) throw new FileNotFoundException("No item at " + strUrl);
            return item;
        }

        public SPView GetViewFromUrl(string listUrl)
        {
            string rest;
            SPList list = FindListByUrl(listUrl, out rest);
            if (list == null) throw new FileNotFoundException("No view at " + listUrl);
            foreach (SPView view in list.Views)
                if (string.Equals(view.FileName, rest, StringComparison.OrdinalIgnoreCase) || string.Equals("Forms/" + view.FileName, rest, StringComparison.OrdinalIgnoreCase))
                    return view;
            throw new FileNotFoundException("No view at " + listUrl);
        }

        /// <summary>Host: adds a list of the given template with its default view.</summary>
        internal SPList AddList(string title, SPListTemplateType template)
        {
            ListData list = new ListData { Web = Data, Title = title, Template = template };
            list.RootFolderUrl = template == SPListTemplateType.DocumentLibrary ? title.Replace(" ", "") : "Lists/" + title.Replace(" ", "");
            SPList.AddDefaultFields(list);
            list.Views.Add(new ViewData { Title = "All Items", FileName = "AllItems.aspx", IsDefault = true });
            lock (FarmStore.Lock) Data.Lists.Add(list);
            return new SPList(this, list);
        }

        /// <summary>Host: adds a sub web.</summary>
        internal SPWeb AddWeb(string name, string title)
        {
            WebData web = new WebData { Site = Data.Site, Parent = Data, Title = title, ServerRelativeUrl = FarmStore.CombinePath(Data.ServerRelativeUrl, name) };
            lock (FarmStore.Lock) Data.Site.Webs.Add(web);
            return new SPWeb(web);
        }

        public override bool Equals(object obj) { SPWeb other = obj as SPWeb; return other != null && other.Data == Data; }
        public override int GetHashCode() { return Data.Id.GetHashCode(); }

        private class AssociatedGroupList : System.Collections.ObjectModel.Collection<SPGroup>
        {
            private readonly SPWeb web;
            public AssociatedGroupList(SPWeb web)
            {
                this.web = web;
                foreach (int id in web.Data.AssociatedGroupIds)
                {
                    GroupData g = web.Data.Site.Groups.Find(x => x.Id == id);
                    if (g != null) Items.Add(new SPGroup(web, g));
                }
            }
            protected override void InsertItem(int index, SPGroup item)
            {
                base.InsertItem(index, item);
                if (!web.Data.AssociatedGroupIds.Contains(item.ID)) web.Data.AssociatedGroupIds.Add(item.ID);
            }
        }
    }

    public class SPWebCollection : IEnumerable
    {
        private readonly List<WebData> webs;
        internal SPWebCollection(List<WebData> webs) { this.webs = new List<WebData>(webs); }

        public SPWeb this[Guid id]
        {
            get
            {
                WebData web = webs.Find(w => w.Id == id);
                if (web == null) throw new FileNotFoundException("The web " + id + " could not be found.");
                return new SPWeb(web);
            }
        }

        public IEnumerator GetEnumerator()
        {
            foreach (WebData web in webs) yield return new SPWeb(web);
        }
    }
}
