// Stand-in for SharePoint: fields, field collections and field values.
using System;
using System.Collections.Generic;
using System.Xml;

namespace Microsoft.SharePoint
{
    public class SPField
    {
        internal readonly FieldData Data;
        internal readonly SPList List;

        internal SPField(SPList list, FieldData data) { List = list; Data = data; }

        internal static SPField Wrap(SPList list, FieldData data)
        {
            return data.Type == "Lookup" && data.LookupList != null ? new SPFieldLookup(list, data) : new SPField(list, data);
        }

        public Guid Id { get { return Data.Id; } }
        public string InternalName { get { return Data.InternalName; } }
        public string Title { get { return Data.Title; } }
        public string TypeAsString { get { return Data.Type; } }

        public string SchemaXml
        {
            get { return Data.SchemaXml; }
            set
            {
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(value);
                XmlElement root = doc.DocumentElement;
                Data.SchemaXml = value;
                if (root.HasAttribute("DisplayName")) Data.Title = root.GetAttribute("DisplayName");
                if (root.HasAttribute("Type")) Data.Type = root.GetAttribute("Type");
                if (root.HasAttribute("List")) Data.LookupList = root.GetAttribute("List");
                if (root.HasAttribute("ShowField")) Data.LookupField = root.GetAttribute("ShowField");
                if (root.HasAttribute("WebId")) Data.LookupWebId = new Guid(root.GetAttribute("WebId"));
            }
        }

        public void SetCustomProperty(string propertyName, object propertyValue) { Data.CustomProperties[propertyName] = propertyValue; }

        public string GetFieldValueAsText(object value)
        {
            if (value == null) return string.Empty;
            if (value is bool) return (bool)value ? "Yes" : "No";
            string text = value.ToString();
            if (Data.Type == "Lookup" || Data.Type == "User" || Data.Type == "LookupMulti" || Data.Type == "UserMulti")
            {
                string[] parts = text.Split(new[] { ";#" }, StringSplitOptions.None);
                List<string> values = new List<string>();
                for (int i = 1; i < parts.Length; i += 2) values.Add(parts[i]);
                return parts.Length > 1 ? string.Join("; ", values.ToArray()) : text;
            }
            return text;
        }

        /// <summary>
        /// Both Update overloads are empty in this stub, because SetCustomProperty and the
        /// SchemaXml setter already write to the shared field data; in SharePoint, changes such as
        /// custom properties are saved only when Update is called.
        /// </summary>
        public void Update() { }

        public void Update(bool pushChangesToLists) { }

        // Non-public, reached by reflection on the field's own type (SPLookupHelper.ProcessLookupField), so not private.
        internal void SetFieldAttributeValue(string attribute, string value)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(Data.SchemaXml);
            doc.DocumentElement.SetAttribute(attribute, value);
            SchemaXml = doc.OuterXml;
        }
    }

    public class SPFieldLookup : SPField
    {
        internal SPFieldLookup(SPList list, FieldData data) : base(list, data) { }
        public string LookupList { get { return Data.LookupList; } }
        public string LookupField { get { return Data.LookupField; } }
        public Guid LookupWebId { get { return Data.LookupWebId == Guid.Empty && List != null ? List.ParentWeb.ID : Data.LookupWebId; } }
    }

    public class SPFieldCollection
    {
        private readonly SPList list;
        internal SPFieldCollection(SPList list) { this.list = list; }

        public SPWeb Web { get { return list.ParentWeb; } }

        public SPField this[Guid id] { get { return Found(list.Data.Fields.Find(x => x.Id == id)); } }

        public SPField this[string strDisplayName] { get { return Found(list.Data.Fields.Find(x => string.Equals(x.Title, strDisplayName, StringComparison.OrdinalIgnoreCase))); } }

        public SPField GetField(string strName)
        {
            return Found(list.Data.Fields.Find(x => string.Equals(x.Title, strName, StringComparison.OrdinalIgnoreCase))
                ?? list.Data.Fields.Find(x => string.Equals(x.InternalName, strName, StringComparison.OrdinalIgnoreCase)));
        }

        public SPField GetFieldByInternalName(string strName) { return Found(list.Data.Fields.Find(x => string.Equals(x.InternalName, strName, StringComparison.OrdinalIgnoreCase))); }

        /// <summary>The field found, or the error SharePoint gives for a field that is not there.</summary>
        private SPField Found(FieldData f)
        {
            if (f == null) throw new ArgumentException("Value does not fall within the expected range.");
            return SPField.Wrap(list, f);
        }
    }

    public class SPFieldLookupValue
    {
        private readonly int id;
        private readonly string value;

        public SPFieldLookupValue(string fieldValue)
        {
            string[] parts = (fieldValue ?? "").Split(new[] { ";#" }, StringSplitOptions.None);
            int.TryParse(parts[0], out id);
            value = parts.Length > 1 ? parts[1] : null;
        }

        public int LookupId { get { return id; } }
        public string LookupValue { get { return value; } }
    }

    public class SPFieldLookupValueCollection : List<SPFieldLookupValue>
    {
        public SPFieldLookupValueCollection(string fieldValue)
        {
            string[] parts = (fieldValue ?? "").Split(new[] { ";#" }, StringSplitOptions.None);
            for (int i = 0; i + 1 < parts.Length; i += 2)
                Add(new SPFieldLookupValue(parts[i] + ";#" + parts[i + 1]));
        }
    }

    public class SPFieldUserValue : SPFieldLookupValue
    {
        private readonly SPWeb web;

        public SPFieldUserValue(SPWeb web, string fieldValue) : base(fieldValue) { this.web = web; }

        public SPUser User
        {
            get
            {
                try { return web.AllUsers.GetByID(LookupId); }
                catch (SPException) { return null; }
            }
        }
    }

    public class SPFieldUserValueCollection : List<SPFieldUserValue>
    {
        public SPFieldUserValueCollection(SPWeb web, string fieldValue)
        {
            string[] parts = (fieldValue ?? "").Split(new[] { ";#" }, StringSplitOptions.None);
            for (int i = 0; i + 1 < parts.Length; i += 2)
                Add(new SPFieldUserValue(web, parts[i] + ";#" + parts[i + 1]));
        }
    }
}
