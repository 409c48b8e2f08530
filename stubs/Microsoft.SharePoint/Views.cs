// Stand-in for SharePoint: list views, their calendar view styles, and CAML queries.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace Microsoft.SharePoint
{
    public enum SPViewScope { Default, Recursive, RecursiveAll, FilesOnly }

    public class SPView
    {
        private readonly SPList list;
        internal readonly ViewData Data;

        internal SPView(SPList list, ViewData data) { this.list = list; Data = data; }

        public Guid ID { get { return Data.Id; } }
        public string Title { get { return Data.Title; } }
        public SPList ParentList { get { return list; } }
        public string Query { get { return Data.Query; } set { Data.Query = value; } }
        public SPViewScope Scope { get { return Data.Scope; } set { Data.Scope = value; } }
        internal string FileName { get { return Data.FileName; } }

        /// <summary>Web-relative URL of the view page.</summary>
        public string Url
        {
            get { return FarmStore.CombinePath(list.Data.IsDocumentLibrary ? list.Data.RootFolderUrl + "/Forms" : list.Data.RootFolderUrl, Data.FileName).TrimStart('/'); }
        }

        public string ServerRelativeUrl { get { return FarmStore.CombinePath(list.ParentWeb.ServerRelativeUrl, Url); } }

        public SPCalendarViewStyleCollection CalendarViewStyles { get { return new SPCalendarViewStyleCollection(this); } }

        /// <summary>
        /// Update does nothing in this stub, since the Query and Scope setters already write into
        /// the view's data. In SharePoint, changes to an SPView are saved only by Update.
        /// </summary>
        public void Update() { }

        // Non-public, reached by reflection (SPHelper.UpdateCalendarViewStyleCollection): the text is the node's escaped inner XML.
        private void SetInnerXmlForNode(string nodeName, string innerXml)
        {
            if (nodeName == "CalendarViewStyles")
                Data.CalendarViewStyles = System.Net.WebUtility.HtmlDecode(innerXml);
        }
    }

    public class SPCalendarViewStyle
    {
        private readonly XmlElement element;
        internal SPCalendarViewStyle(XmlElement element) { this.element = element; }
        public string Title { get { return element.GetAttribute("Title"); } }
        public string Type { get { return element.GetAttribute("Type"); } }
        public string Template { get { return element.GetAttribute("Template"); } }
        public int Sequence { get { int i; int.TryParse(element.GetAttribute("Sequence"), out i); return i; } }
        public bool Default { get { return string.Equals(element.GetAttribute("Default"), "TRUE", StringComparison.OrdinalIgnoreCase); } }
    }

    public class SPCalendarViewStyleCollection : IEnumerable
    {
        private readonly SPView view;
        internal SPCalendarViewStyleCollection(SPView view) { this.view = view; }
        public SPView View { get { return view; } }

        public IEnumerator GetEnumerator()
        {
            if (string.IsNullOrEmpty(view.Data.CalendarViewStyles)) yield break;
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<CalendarViewStyles>" + view.Data.CalendarViewStyles + "</CalendarViewStyles>");
            foreach (XmlElement element in doc.DocumentElement.ChildNodes)
                yield return new SPCalendarViewStyle(element);
        }
    }

    public class SPQuery
    {
        public SPQuery() { }
        public string Query { get; set; }
        public string ViewAttributes { get; set; }
        public SPFolder Folder { get; set; }
    }

    /// <summary>Evaluates the CAML of an SPQuery over a list's items: Where (Eq, Neq, Contains, BeginsWith, Geq, Gt, Leq, Lt, IsNull, IsNotNull, And, Or), OrderBy and the view scope.</summary>
    internal static class Caml
    {
        internal static List<SPListItem> Run(SPList list, SPQuery query)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<Query>" + (query.Query ?? "") + "</Query>");
            XmlElement where = doc.DocumentElement["Where"];
            XmlElement orderBy = doc.DocumentElement["OrderBy"];

            string scope = "Default";
            if (!string.IsNullOrEmpty(query.ViewAttributes))
            {
                XmlDocument attrs = new XmlDocument();
                attrs.LoadXml("<View " + query.ViewAttributes + " />");
                if (attrs.DocumentElement.HasAttribute("Scope")) scope = attrs.DocumentElement.GetAttribute("Scope");
            }
            string folder = query.Folder != null && query.Folder.List == list.Data ? query.Folder.ListRelativePath : "";

            List<SPListItem> result = new List<SPListItem>();
            List<ItemData> items;
            lock (FarmStore.Lock) items = new List<ItemData>(list.Data.Items);
            foreach (ItemData data in items)
            {
                bool direct = string.Equals(data.FolderUrl, folder, StringComparison.OrdinalIgnoreCase);
                bool below = direct || folder.Length == 0 || data.FolderUrl.StartsWith(folder + "/", StringComparison.OrdinalIgnoreCase);
                bool inScope;
                switch (scope)
                {
                    case "Recursive": inScope = below && !data.IsFolder; break;
                    case "RecursiveAll": inScope = below; break;
                    case "FilesOnly": inScope = direct && !data.IsFolder; break;
                    default: inScope = direct; break;
                }
                if (!inScope) continue;
                SPListItem item = new SPListItem(list, data);
                if (where == null || Matches(item, FirstElement(where))) result.Add(item);
            }

            if (orderBy != null)
            {
                List<XmlElement> keys = new List<XmlElement>();
                foreach (XmlNode n in orderBy.ChildNodes) if (n is XmlElement) keys.Add((XmlElement)n);
                keys.Reverse();
                foreach (XmlElement key in keys)
                {
                    string name = key.GetAttribute("Name");
                    bool descending = string.Equals(key.GetAttribute("Ascending"), "FALSE", StringComparison.OrdinalIgnoreCase);
                    List<SPListItem> sorted = new List<SPListItem>(result);
                    // A stable sort keeps the order of the keys that follow.
                    result = new List<SPListItem>(System.Linq.Enumerable.OrderBy(sorted, i => i[name] as IComparable, Comparer<IComparable>.Create(CompareValues)));
                    if (descending) result.Reverse();
                }
            }
            return result;
        }

        private static int CompareValues(IComparable a, IComparable b)
        {
            if (a == null) return b == null ? 0 : -1;
            if (b == null) return 1;
            if (a.GetType() != b.GetType()) return string.Compare(a.ToString(), b.ToString(), StringComparison.OrdinalIgnoreCase);
            return a.CompareTo(b);
        }

        private static XmlElement FirstElement(XmlElement parent)
        {
            foreach (XmlNode n in parent.ChildNodes) if (n is XmlElement) return (XmlElement)n;
            return null;
        }

        private static bool Matches(SPListItem item, XmlElement clause)
        {
            if (clause == null) return true;
            List<XmlElement> children = new List<XmlElement>();
            foreach (XmlNode n in clause.ChildNodes) if (n is XmlElement) children.Add((XmlElement)n);
            switch (clause.Name)
            {
                case "And": return Matches(item, children[0]) && Matches(item, children[1]);
                case "Or": return Matches(item, children[0]) || Matches(item, children[1]);
            }
            XmlElement fieldRef = clause["FieldRef"];
            XmlElement valueElement = clause["Value"];
            string fieldName = fieldRef.HasAttribute("Name") ? fieldRef.GetAttribute("Name") : fieldRef.GetAttribute("ID");
            object raw = fieldRef.HasAttribute("ID") && !fieldRef.HasAttribute("Name") ? item[new Guid(fieldName)] : item[fieldName];
            bool lookupId = string.Equals(fieldRef.GetAttribute("LookupId"), "TRUE", StringComparison.OrdinalIgnoreCase);
            string type = valueElement == null ? "Text" : valueElement.GetAttribute("Type");
            string text = valueElement == null ? null : valueElement.InnerText;

            switch (clause.Name)
            {
                case "IsNull": return raw == null || raw.ToString().Length == 0;
                case "IsNotNull": return raw != null && raw.ToString().Length > 0;
            }
            if (raw == null) return clause.Name == "Neq";
            string value = raw is DateTime ? ((DateTime)raw).ToString("s") : raw is bool ? ((bool)raw ? "1" : "0") : raw.ToString();
            if (type == "Lookup" || type == "User" || value.Contains(";#"))
            {
                string[] parts = value.Split(new[] { ";#" }, StringSplitOptions.None);
                value = lookupId || parts.Length < 2 ? parts[0] : parts[1];
            }
            switch (clause.Name)
            {
                case "Contains": return value.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
                case "BeginsWith": return value.StartsWith(text, StringComparison.OrdinalIgnoreCase);
            }
            int cmp = Compare(value, text, type);
            switch (clause.Name)
            {
                case "Eq": return cmp == 0;
                case "Neq": return cmp != 0;
                case "Gt": return cmp > 0;
                case "Geq": return cmp >= 0;
                case "Lt": return cmp < 0;
                case "Leq": return cmp <= 0;
            }
            // Other elements, such as In, Membership or DateRangesOverlap, which SharePoint's CAML
            // accepts, end here in an SPException, or give false when the field holds no value.
            throw new SPException("Unsupported CAML element " + clause.Name);
        }

        private static int Compare(string value, string text, string type)
        {
            double a, b;
            DateTime da, db;
            if ((type == "Integer" || type == "Number" || type == "Counter" || type == "Lookup" || type == "User") && double.TryParse(value, out a) && double.TryParse(text, out b))
                return a.CompareTo(b);
            if (type == "DateTime" && DateTime.TryParse(value, out da) && DateTime.TryParse(text, out db))
                return da.CompareTo(db);
            if (type == "Boolean")
                return (value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase)).CompareTo(text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase));
            return string.Compare(value, text, StringComparison.OrdinalIgnoreCase);
        }
    }
}
