// Stand-in for SharePoint: enums, stock strings, elevation, the request context and work items.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using Microsoft.SharePoint.WebControls;

namespace Microsoft.SharePoint
{
    public enum PAGETYPE { PAGE_INVALID = -1, PAGE_DEFAULTVIEW = 0, PAGE_NORMALVIEW = 1, PAGE_DIALOGVIEW = 2, PAGE_VIEW = 3, PAGE_DISPLAYFORM = 4, PAGE_EDITFORM = 6, PAGE_NEWFORM = 8 }
    public enum SPFileSystemObjectType { Invalid = -1, File = 0, Folder = 1, Web = 2 }
    public enum SPModerationStatusType { Approved = 0, Denied = 1, Pending = 2, Draft = 3, Scheduled = 4 }
    public enum SPListTemplateType { InvalidType = -1, GenericList = 100, DocumentLibrary = 101, Survey = 102, Links = 103, Announcements = 104, Contacts = 105, Events = 106, Tasks = 107, DiscussionBoard = 108, PictureLibrary = 109 }

    /// <summary>The stand-in's stock strings.</summary>
    public static class SPResource
    {
        private static readonly Dictionary<string, string> strings = new Dictionary<string, string>
        {
            { "NoFeaturesText", "There are no features to show." },
            { "UntitledFeature", "Untitled feature" },
        };

        public static string GetString(string name)
        {
            string value;
            return strings.TryGetValue(name, out value) ? value : name;
        }
    }

    public static class SPSecurity
    {
        public delegate void CodeToRunElevated();

        /// <summary>The stand-in has one identity: the code simply runs.</summary>
        public static void RunWithElevatedPrivileges(CodeToRunElevated secureCode) { secureCode(); }
    }

    /// <summary>The context of the current HTTP request: the site of its URL, and List, ID and the form mode from the host.</summary>
    public class SPContext
    {
        internal const string ItemKey = "SPContext";
        internal const string FormModeKey = "SPContext.FormMode";
        private readonly HttpContext http;
        private SPSite site;
        private SPWeb web;

        private SPContext(HttpContext http) { this.http = http; }

        public static SPContext Current
        {
            get
            {
                HttpContext http = HttpContext.Current;
                if (http == null) return null;
                SPContext context = http.Items[ItemKey] as SPContext;
                if (context == null) http.Items[ItemKey] = context = new SPContext(http);
                return context;
            }
        }

        public SPSite Site { get { return site ?? (site = new SPSite(http.Request.Url.AbsolutePath)); } }

        public SPWeb Web
        {
            get { return web ?? (web = new SPWeb(FarmStore.FindWebByUrl(Site.Data, http.Request.Url.AbsolutePath))); }
        }

        public Guid ListId
        {
            get
            {
                string id = http.Request.QueryString["List"];
                if (!string.IsNullOrEmpty(id)) return new Guid(id);
                string rest;
                SPList list = Web.FindListByUrl(http.Request.Url.AbsolutePath, out rest);
                return list == null ? Guid.Empty : list.ID;
            }
        }

        public SPList List
        {
            get
            {
                Guid id = ListId;
                return id == Guid.Empty ? null : Web.Lists[id];
            }
        }

        public SPListItem ListItem
        {
            get
            {
                int id;
                SPList list = List;
                return list != null && int.TryParse(http.Request.QueryString["ID"], out id) ? list.GetItemById(id) : null;
            }
        }

        public SPFormContext FormContext
        {
            get
            {
                object mode = http.Items[FormModeKey];
                return new SPFormContext(mode == null ? SPControlMode.Display : (SPControlMode)mode);
            }
        }
    }

    public class SPWorkItem
    {
        internal readonly Guid Type;
        internal readonly DateTime DeliveryDate;
        private readonly Guid siteId, webId, parentId, itemGuid;
        private readonly int itemId;

        internal SPWorkItem(DateTime deliveryDate, Guid type, Guid siteId, Guid webId, Guid parentId, int itemId, Guid itemGuid)
        {
            DeliveryDate = deliveryDate; Type = type; this.siteId = siteId; this.webId = webId; this.parentId = parentId;
            this.itemId = itemId; this.itemGuid = itemGuid;
        }

        public Guid SiteId { get { return siteId; } }
        public Guid WebId { get { return webId; } }
        public Guid ParentId { get { return parentId; } }
        public int ItemId { get { return itemId; } }
        public Guid ItemGuid { get { return itemGuid; } }
    }

    public class SPWorkItemCollection : IEnumerable
    {
        private readonly List<SPWorkItem> items;
        internal SPWorkItemCollection(List<SPWorkItem> items) { this.items = items; }

        public int Count { get { return items.Count; } }
        public SPWorkItem this[int index] { get { return items[index]; } }

        /// <summary>The work items of that site and web whose index lies in [lower, upper).</summary>
        public SPWorkItemCollection SubCollection(SPSite site, SPWeb web, uint nWorkItemIndexLowerBound, uint nWorkItemIndexUpperBound)
        {
            List<SPWorkItem> result = new List<SPWorkItem>();
            for (int i = (int)nWorkItemIndexLowerBound; i < items.Count && i < nWorkItemIndexUpperBound; i++)
                if (items[i].SiteId == site.ID && items[i].WebId == web.ID) result.Add(items[i]);
            return new SPWorkItemCollection(result);
        }

        public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
    }
}
