// Stand-in for SharePoint: lists, list items and their collections over the in-memory farm.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.SharePoint
{
    public class SPList : ISecurableObject
    {
        internal readonly ListData Data;
        internal readonly SPWeb Web;

        internal SPList(SPWeb web, ListData data) { Web = web; Data = data; }

        internal static SPList Wrap(SPWeb web, ListData data)
        {
            return data.IsDocumentLibrary ? new SPDocumentLibrary(web, data) : new SPList(web, data);
        }

        public Guid ID { get { return Data.Id; } }
        public string Title { get { return Data.Title; } }
        public SPWeb ParentWeb { get { return Web; } }
        public SPListTemplateType BaseTemplate { get { return Data.Template; } }
        public Guid TemplateFeatureId { get { return SPListTemplate.FeatureIdOf(Data.Template); } }
        /// <summary>
        /// The setter is internal in this stub, unlike SharePoint, where it is public.
        /// </summary>
        public bool EnableModeration { get { return Data.EnableModeration; } internal set { Data.EnableModeration = value; } }
        public bool ForceCheckout { get { return Data.ForceCheckout; } set { Data.ForceCheckout = value; } }
        /// <summary>
        /// Internal in this stub, unlike SharePoint, where EmailAlias is public.
        /// </summary>
        internal string EmailAlias { get { return Data.EmailAlias; } set { Data.EmailAlias = value; } }
        public SPFieldCollection Fields { get { return new SPFieldCollection(this); } }
        public SPFolder RootFolder { get { return new SPFolder(Web, Data, ""); } }
        public SPEventReceiverDefinitionCollection EventReceivers { get { return new SPEventReceiverDefinitionCollection(this); } }
        public SPFormCollection Forms { get { return new SPFormCollection(this); } }
        public SPRoleAssignmentCollection RoleAssignments { get { return new SPRoleAssignmentCollection(Web, Data.RoleAssignments); } }
        /// <summary>The current user's permissions on the list: its own role assignments, or else its web's.</summary>
        public SPBasePermissions EffectiveBasePermissions { get { return (RoleAssignments.Count > 0 ? RoleAssignments : Web.RoleAssignments).PermissionsOf(Web.CurrentUser); } }
        internal string ServerRelativeUrl { get { return FarmStore.CombinePath(Web.ServerRelativeUrl, Data.RootFolderUrl); } }

        /// <summary>
        /// Internal here, as a plain list, unlike SharePoint, whose SPList exposes a public Views
        /// collection.
        /// </summary>
        internal List<SPView> Views
        {
            get { return Data.Views.ConvertAll(v => new SPView(this, v)); }
        }

        public SPView DefaultView
        {
            get { ViewData v = Data.Views.Find(x => x.IsDefault) ?? Data.Views[0]; return new SPView(this, v); }
        }

        public string DefaultViewUrl { get { return DefaultView.ServerRelativeUrl; } }

        /// <summary>Every item in every folder, folders left out, as SharePoint's Items does.</summary>
        public SPListItemCollection Items
        {
            get
            {
                List<SPListItem> items = new List<SPListItem>();
                lock (FarmStore.Lock)
                    foreach (ItemData item in Data.Items)
                        if (!item.IsFolder) items.Add(new SPListItem(this, item));
                return new SPListItemCollection(this, items);
            }
        }

        public SPListItem GetItemById(int id)
        {
            ItemData item;
            lock (FarmStore.Lock) item = Data.Items.Find(i => i.Id == id);
            if (item == null) throw new ArgumentException("Item does not exist. It may have been deleted by another user.");
            return new SPListItem(this, item);
        }

        public SPListItemCollection GetItems(SPQuery query)
        {
            return new SPListItemCollection(this, Caml.Run(this, query));
        }

        /// <summary>
        /// Empty in this stub, because the ForceCheckout, EnableModeration and EmailAlias setters
        /// already write to the shared list data; in SharePoint those changes are saved only by
        /// Update.
        /// </summary>
        public void Update() { }

        internal SPListItem FindItemByPath(string path)
        {
            path = path.Trim('/');
            int slash = path.LastIndexOf('/');
            string folder = slash < 0 ? "" : path.Substring(0, slash), leaf = path.Substring(slash + 1);
            ItemData item;
            lock (FarmStore.Lock) item = Data.Items.Find(i => string.Equals(i.FolderUrl, folder, StringComparison.OrdinalIgnoreCase) && string.Equals(i.LeafName, leaf, StringComparison.OrdinalIgnoreCase));
            return item == null ? null : new SPListItem(this, item);
        }

        /// <summary>Host: adds a field.</summary>
        internal SPField AddField(string internalName, string title, string type)
        {
            FieldData field = new FieldData { InternalName = internalName, Title = title, Type = type };
            field.SchemaXml = string.Format("<Field ID=\"{{{0}}}\" Name=\"{1}\" StaticName=\"{1}\" DisplayName=\"{2}\" Type=\"{3}\" />", field.Id, internalName, System.Security.SecurityElement.Escape(title), type);
            Data.Fields.Add(field);
            return SPField.Wrap(this, field);
        }

        internal static void AddDefaultFields(ListData list)
        {
            SPList view = new SPList(null, list);
            view.AddField("ID", "ID", "Counter");
            view.AddField("Title", "Title", "Text");
            view.AddField("Created", "Created", "DateTime");
            view.AddField("Modified", "Modified", "DateTime");
            view.AddField("Author", "Created By", "User");
            view.AddField("Editor", "Modified By", "User");
            view.AddField("ContentType", "Content Type", "Text");
            view.AddField("FileLeafRef", "Name", "File");
            view.AddField("FileRef", "URL Path", "Lookup");
            view.AddField("FSObjType", "Item Type", "Lookup");
            view.AddField("_ModerationStatus", "Approval Status", "ModStat");
        }

        /// <summary>Host: adds a document to a library.</summary>
        internal SPListItem AddFile(string folderUrl, string leafName, byte[] content)
        {
            SPListItem item = new SPListItem(this, new ItemData { FolderUrl = folderUrl ?? "", LeafName = leafName, Content = content }, true);
            item["Title"] = Path.GetFileNameWithoutExtension(leafName);
            item.Update();
            return item;
        }
    }

    public class SPDocumentLibrary : SPList
    {
        internal SPDocumentLibrary(SPWeb web, ListData data) : base(web, data) { }
    }

    public class SPListCollection : IEnumerable
    {
        private readonly SPWeb web;
        internal SPListCollection(SPWeb web) { this.web = web; }

        public SPList this[Guid uniqueID]
        {
            get
            {
                ListData list;
                lock (FarmStore.Lock) list = web.Data.Lists.Find(l => l.Id == uniqueID);
                if (list == null) throw new ArgumentException("List does not exist: " + uniqueID);
                return SPList.Wrap(web, list);
            }
        }

        public SPList this[string strListName]
        {
            get
            {
                ListData list;
                lock (FarmStore.Lock) list = web.Data.Lists.Find(l => string.Equals(l.Title, strListName, StringComparison.OrdinalIgnoreCase));
                if (list == null) throw new ArgumentException("List does not exist: " + strListName);
                return SPList.Wrap(web, list);
            }
        }

        public IEnumerator GetEnumerator()
        {
            List<ListData> lists;
            lock (FarmStore.Lock) lists = new List<ListData>(web.Data.Lists);
            foreach (ListData list in lists) yield return SPList.Wrap(web, list);
        }
    }

    public abstract class SPItem
    {
        public abstract SPFieldCollection Fields { get; }
        public abstract object this[string fieldName] { get; set; }
    }

    public class SPListItem : SPItem, ISecurableObject
    {
        private readonly SPList list;
        internal readonly ItemData Data;
        private readonly Dictionary<string, object> pending = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private bool isNew;

        internal SPListItem(SPList list, ItemData data) : this(list, data, false) { }

        internal SPListItem(SPList list, ItemData data, bool isNew)
        {
            this.list = list;
            Data = data;
            this.isNew = isNew;
        }

        public SPList ParentList { get { return list; } }
        public SPWeb Web { get { return list.ParentWeb; } }
        public int ID { get { return Data.Id; } }
        public Guid UniqueId { get { return Data.UniqueId; } }
        public override SPFieldCollection Fields { get { return list.Fields; } }
        public SPRoleAssignmentCollection RoleAssignments { get { return new SPRoleAssignmentCollection(list.ParentWeb, Data.RoleAssignments); } }

        public string Title { get { object v = this["Title"]; return v == null ? null : v.ToString(); } }

        public string Name { get { return list.Data.IsDocumentLibrary || Data.IsFolder ? Data.LeafName : Data.Id + "_.000"; } }

        /// <summary>Web-relative URL of the item.</summary>
        public string Url
        {
            get { return FarmStore.CombinePath(FarmStore.CombinePath(list.Data.RootFolderUrl, Data.FolderUrl), Name).TrimStart('/'); }
        }

        public string RecurrenceID { get { return Data.Id.ToString(); } }

        public SPFile File { get { return list.Data.IsDocumentLibrary && !Data.IsFolder ? new SPFile(this) : null; } }

        public SPFolder Folder { get { return Data.IsFolder ? new SPFolder(list.ParentWeb, list.Data, FarmStore.CombinePath(Data.FolderUrl, Data.LeafName).Trim('/')) : null; } }

        public SPContentType ContentType { get { return new SPContentType(Data.IsFolder ? "0x0120" : list.Data.IsDocumentLibrary ? "0x0101" : "0x01"); } }

        /// <summary>Null where the list has no content approval, as in SharePoint.</summary>
        public SPModerationInformation ModerationInformation { get { return list.Data.EnableModeration ? new SPModerationInformation(this) : null; } }

        public object this[Guid fieldId]
        {
            get { return this[list.Fields[fieldId].InternalName]; }
            set { this[list.Fields[fieldId].InternalName] = value; }
        }

        public override object this[string fieldName]
        {
            get
            {
                string name = Resolve(fieldName);
                object value;
                if (pending.TryGetValue(name, out value)) return value;
                switch (name)
                {
                    case "ID": return Data.Id;
                    case "FileLeafRef": return Data.LeafName;
                    case "FileRef": return FarmStore.CombinePath(list.ParentWeb.ServerRelativeUrl, Url);
                    case "FSObjType": return Data.IsFolder ? "1" : "0";
                    case "ContentType": return Data.IsFolder ? "Folder" : list.Data.IsDocumentLibrary ? "Document" : "Item";
                    case "_ModerationStatus": return (int)Data.ModerationStatus;
                }
                lock (FarmStore.Lock)
                    return Data.Values.TryGetValue(name, out value) ? value : null;
            }
            set
            {
                string name = Resolve(fieldName);
                pending[name] = ToStored(list.Data.Fields.Find(f => f.InternalName == name).Type, value);
            }
        }

        /// <summary>Text given for a Boolean, Number, Integer or DateTime field is kept as that type, as SharePoint does.</summary>
        private static object ToStored(string type, object value)
        {
            string text = value as string;
            if (string.IsNullOrEmpty(text)) return value;
            switch (type)
            {
                case "Boolean": return text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
                case "Number": return double.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
                case "Integer": return int.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
                case "DateTime": return DateTime.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
            }
            return value;
        }

        private string Resolve(string fieldName)
        {
            FieldData field = list.Data.Fields.Find(f => string.Equals(f.InternalName, fieldName, StringComparison.OrdinalIgnoreCase))
                ?? list.Data.Fields.Find(f => string.Equals(f.Title, fieldName, StringComparison.OrdinalIgnoreCase));
            if (field == null) throw new ArgumentException("Value does not fall within the expected range. No field " + fieldName);
            return field.InternalName;
        }

        public void Update() { Save(true); }

        /// <summary>
        /// The incrementListItemVersion argument is ignored, since this stub keeps no versions; in
        /// SharePoint, true adds a new version of the item.
        /// </summary>
        public void SystemUpdate(bool incrementListItemVersion) { Save(false); }

        private void Save(bool touch)
        {
            bool adding = isNew;
            SPEventReceiverType before = adding ? SPEventReceiverType.ItemAdding : SPEventReceiverType.ItemUpdating;
            SPEventReceiverType after = adding ? SPEventReceiverType.ItemAdded : SPEventReceiverType.ItemUpdated;
            EventDispatcher.FireItem(this, before);
            lock (FarmStore.Lock)
            {
                if (adding)
                {
                    Data.Id = list.Data.NextId++;
                    if (Data.LeafName == null) Data.LeafName = Data.Id + "_.000";
                    Data.Values["Created"] = DateTime.Now;
                    Data.Values["Author"] = list.ParentWeb.CurrentUser.ID + ";#" + list.ParentWeb.CurrentUser.Name;
                    if (list.Data.EnableModeration) Data.ModerationStatus = SPModerationStatusType.Pending;
                    list.Data.Items.Add(Data);
                    isNew = false;
                }
                foreach (KeyValuePair<string, object> pair in pending)
                {
                    if (pair.Key == "FileLeafRef" && pair.Value != null) Data.LeafName = pair.Value.ToString();
                    else if (pair.Key == "_ModerationStatus" && pair.Value != null) Data.ModerationStatus = (SPModerationStatusType)Convert.ToInt32(pair.Value);
                    else Data.Values[pair.Key] = pair.Value;
                }
                pending.Clear();
                if (touch)
                {
                    Data.Values["Modified"] = DateTime.Now;
                    Data.Values["Editor"] = list.ParentWeb.CurrentUser.ID + ";#" + list.ParentWeb.CurrentUser.Name;
                }
            }
            // The after-event is fired synchronously here, once the change is stored; in
            // SharePoint, ItemAdded and ItemUpdated run asynchronously unless their receiver is
            // registered as synchronous.
            EventDispatcher.FireItem(this, after);
        }

        /// <summary>Deletes the item (and, for a folder, what it holds), firing ItemDeleting and ItemDeleted.</summary>
        public void Delete()
        {
            EventDispatcher.FireItem(this, SPEventReceiverType.ItemDeleting);
            lock (FarmStore.Lock)
            {
                string path = FarmStore.CombinePath(Data.FolderUrl, Data.LeafName).Trim('/');
                list.Data.Items.Remove(Data);
                if (Data.IsFolder)
                    list.Data.Items.RemoveAll(i => i.FolderUrl == path || i.FolderUrl.StartsWith(path + "/"));
            }
            EventDispatcher.FireItem(this, SPEventReceiverType.ItemDeleted);
        }
    }

    public class SPListItemCollection : IEnumerable
    {
        private readonly SPList list;
        private readonly List<SPListItem> items;

        internal SPListItemCollection(SPList list, List<SPListItem> items) { this.list = list; this.items = items; }

        public int Count { get { return items.Count; } }
        public SPListItem this[int index] { get { return items[index]; } }

        public SPListItem Add() { return Add("", SPFileSystemObjectType.File, null); }

        public SPListItem Add(string folderUrl, SPFileSystemObjectType underlyingObjectType, string leafName)
        {
            string folder = folderUrl ?? "";
            if (folder.StartsWith("/") || folder.StartsWith("http"))
            {
                string root = list.ServerRelativeUrl;
                folder = FarmStore.ToServerRelative(folder);
                folder = folder.Length > root.Length ? folder.Substring(root.Length) : "";
            }
            ItemData data = new ItemData { FolderUrl = folder.Trim('/'), LeafName = leafName, IsFolder = underlyingObjectType == SPFileSystemObjectType.Folder };
            return new SPListItem(list, data, true);
        }

        public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
    }

    public class SPException : Exception
    {
        public SPException(string message) : base(message) { }
    }

    public class SPContentType
    {
        private readonly SPContentTypeId id;
        internal SPContentType(string id) { this.id = new SPContentTypeId(id); }
        public SPContentTypeId Id { get { return id; } }
    }

    public struct SPContentTypeId
    {
        private readonly string hex;
        internal SPContentTypeId(string hex) { this.hex = hex; }
        public override string ToString() { return hex; }
    }

    public class SPModerationInformation
    {
        private readonly SPListItem item;
        internal SPModerationInformation(SPListItem item) { this.item = item; }
        public SPModerationStatusType Status { get { return (SPModerationStatusType)Convert.ToInt32(item["_ModerationStatus"]); } set { item["_ModerationStatus"] = (int)value; } }
    }

    public class SPListTemplate
    {
        private readonly SPListTemplateType type;
        internal SPListTemplate(SPListTemplateType type) { this.type = type; }
        public SPListTemplateType Type { get { return type; } }
        public Guid FeatureId { get { return FeatureIdOf(type); } }

        /// <summary>The stand-in's id for the feature that provides a list template.</summary>
        internal static Guid FeatureIdOf(SPListTemplateType type)
        {
            return new Guid(string.Format("00000000-0000-0000-0000-{0:D12}", (int)type));
        }
    }

    public class SPListTemplateCollection : IEnumerable
    {
        /// <summary>
        /// A fixed set of seven templates, whatever the web; SharePoint lists the templates that
        /// are available to the web.
        /// </summary>
        private static readonly SPListTemplateType[] types = { SPListTemplateType.GenericList, SPListTemplateType.DocumentLibrary, SPListTemplateType.Links, SPListTemplateType.Announcements, SPListTemplateType.Contacts, SPListTemplateType.Events, SPListTemplateType.Tasks };
        public int Count { get { return types.Length; } }
        public SPListTemplate this[int index] { get { return new SPListTemplate(types[index]); } }
        public IEnumerator GetEnumerator() { foreach (SPListTemplateType t in types) yield return new SPListTemplate(t); }
    }

    public class SPForm
    {
        private readonly string url;
        internal SPForm(string url) { this.url = url; }
        public string ServerRelativeUrl { get { return url; } }
    }

    public class SPFormCollection
    {
        private readonly SPList list;
        internal SPFormCollection(SPList list) { this.list = list; }
        public SPForm this[PAGETYPE type]
        {
            get
            {
                string page = type == PAGETYPE.PAGE_DISPLAYFORM ? "DispForm.aspx" : type == PAGETYPE.PAGE_EDITFORM ? "EditForm.aspx" : "NewForm.aspx";
                string folder = list.Data.IsDocumentLibrary ? FarmStore.CombinePath(list.ServerRelativeUrl, "Forms") : list.ServerRelativeUrl;
                return new SPForm(FarmStore.CombinePath(folder, page));
            }
        }
    }

    public class SPFormContext
    {
        private readonly WebControls.SPControlMode mode;
        internal SPFormContext(WebControls.SPControlMode mode) { this.mode = mode; }
        public WebControls.SPControlMode FormMode { get { return mode; } }
    }
}
