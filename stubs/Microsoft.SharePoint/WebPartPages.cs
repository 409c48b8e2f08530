// Stand-in for SharePoint: the web part page classes that the list view web part helper reaches.
using System;
using System.Collections.Generic;
using System.Web.UI.WebControls.WebParts;

namespace Microsoft.SharePoint.WebPartPages
{
    public class ListViewWebPart : System.Web.UI.WebControls.WebParts.WebPart
    {
        public string ListName { get; set; }
        public string ViewGuid { get; set; }
        public Guid StorageKey { get; set; }
        /// <summary>The toolbar options last applied to the web part's view.</summary>
        internal uint ToolbarOptions;
    }

    public class SPLimitedWebPartCollection
    {
        internal readonly List<KeyValuePair<string, WebPart>> Parts;
        internal SPLimitedWebPartCollection(List<KeyValuePair<string, WebPart>> parts) { Parts = parts; }
        public int Count { get { return Parts.Count; } }
        public WebPart this[int index] { get { return Parts[index].Value; } }
    }

    public class SPLimitedWebPartManager
    {
        private readonly List<KeyValuePair<string, WebPart>> parts = new List<KeyValuePair<string, WebPart>>();

        internal SPLimitedWebPartManager() { }

        /// <summary>Host: puts a web part in a zone.</summary>
        internal void AddWebPart(WebPart webPart, string zoneId) { parts.Add(new KeyValuePair<string, WebPart>(zoneId, webPart)); }

        public SPLimitedWebPartCollection WebParts { get { return new SPLimitedWebPartCollection(parts); } }

        public string GetZoneID(WebPart webPart)
        {
            foreach (KeyValuePair<string, WebPart> part in parts) if (part.Value == webPart) return part.Key;
            return null;
        }

        // Non-public, reached by reflection (SPListViewWebPartHelper.SaveListViewWebPart).
        private SPWebPartManager WebPartManager { get { return new SPWebPartManager(this); } }
    }

    public class SPWebPartManager
    {
        private readonly SPLimitedWebPartManager limited;
        internal SPWebPartManager(SPLimitedWebPartManager limited) { this.limited = limited; }

        // Non-public, reached by reflection (SPListViewWebPartHelper.SaveListViewWebPart).
        private SPWebPartCollection SPWebParts { get { return new SPWebPartCollection(limited); } }
    }

    public class SPWebPartCollection
    {
        private readonly SPLimitedWebPartManager limited;
        internal SPWebPartCollection(SPLimitedWebPartManager limited) { this.limited = limited; }

        // Non-public, reached by reflection: applies toolbar options to the list view web part with that storage key.
        private void ApplyViewToListWebPart(string storageKey, string listName, string viewGuid, uint options, ref uint result)
        {
            foreach (KeyValuePair<string, WebPart> part in limited.WebParts.Parts)
            {
                ListViewWebPart lvwp = part.Value as ListViewWebPart;
                if (lvwp != null && lvwp.StorageKey.ToString("B").ToUpper() == storageKey)
                {
                    lvwp.ToolbarOptions = options;
                    lvwp.ViewGuid = viewGuid;
                    result = options;
                    return;
                }
            }
            throw new ArgumentException("No list view web part with storage key " + storageKey);
        }
    }
}
