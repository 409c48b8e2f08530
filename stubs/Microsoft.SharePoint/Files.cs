// Stand-in for SharePoint: files and folders, kept as list items (documents) or as loose web folders.
using System;
using System.Collections;
using System.IO;

namespace Microsoft.SharePoint
{
    public class SPFile
    {
        private readonly SPListItem item;
        private readonly SPWeb web;
        private readonly string url;

        internal SPFile(SPListItem item) { this.item = item; web = item.Web; }
        internal SPFile(SPWeb web, string serverRelativeUrl) { this.web = web; url = serverRelativeUrl; }

        public bool Exists { get { return item != null; } }
        public SPListItem Item { get { return item; } }
        public bool InDocumentLibrary { get { return item != null && item.ParentList.Data.IsDocumentLibrary; } }
        public string ServerRelativeUrl { get { return item != null ? FarmStore.CombinePath(web.ServerRelativeUrl, item.Url) : url; } }
        public string ProgID { get { return item == null ? null : item.Data.Values.ContainsKey("HTML_x0020_File_x0020_Type") ? Convert.ToString(item.Data.Values["HTML_x0020_File_x0020_Type"]) : null; } }

        public SPFolder ParentFolder
        {
            get
            {
                if (item != null) return new SPFolder(web, item.ParentList.Data, item.Data.FolderUrl);
                return web.GetFolder(url.Substring(0, url.LastIndexOf('/')));
            }
        }

        public byte[] OpenBinary()
        {
            if (item == null || item.Data.Content == null) throw new FileNotFoundException("The file " + ServerRelativeUrl + " does not exist.");
            return (byte[])item.Data.Content.Clone();
        }

        public Stream OpenBinaryStream() { return new MemoryStream(OpenBinary(), false); }

        /// <summary>
        /// The comment argument is ignored in this stub; SharePoint keeps it with the published
        /// version.
        /// </summary>
        public void Publish(string comment)
        {
            if (item.ParentList.EnableModeration) item.ModerationInformation.Status = SPModerationStatusType.Pending;
            item.SystemUpdate(false);
        }

        /// <summary>
        /// The comment argument is ignored in this stub; SharePoint keeps it as the approval
        /// comment.
        /// </summary>
        public void Approve(string comment)
        {
            if (!item.ParentList.EnableModeration) throw new SPException("Content approval is not enabled for the list.");
            item.ModerationInformation.Status = SPModerationStatusType.Approved;
            item.SystemUpdate(false);
        }
    }

    public class SPFolder
    {
        private readonly SPWeb web;
        private readonly ListData list;
        private readonly string path; // relative to the list's root folder, or to the web when there is no list
        private readonly bool looseExists;

        internal SPFolder(SPWeb web, ListData list, string path) : this(web, list, path, true) { }

        internal SPFolder(SPWeb web, ListData list, string path, bool exists)
        {
            this.web = web;
            this.list = list;
            this.path = (path ?? "").Trim('/');
            looseExists = exists || this.path.Length == 0 || web.Data.LooseFolders.Contains(this.path);
        }

        public bool Exists
        {
            get
            {
                if (list == null) return looseExists;
                return path.Length == 0 || Item != null;
            }
        }

        internal ListData List { get { return list; } }
        internal string ListRelativePath { get { return path; } }

        public string Name
        {
            get
            {
                string url = Url;
                return url.Substring(url.LastIndexOf('/') + 1);
            }
        }

        public string Url { get { return list == null ? path : FarmStore.CombinePath(list.RootFolderUrl, path).Trim('/'); } }
        public string ServerRelativeUrl { get { return FarmStore.CombinePath(web.ServerRelativeUrl, Url); } }
        public Guid ParentListId { get { return list == null ? Guid.Empty : list.Id; } }

        public SPListItem Item
        {
            get
            {
                SPListItem item = list == null || path.Length == 0 ? null : SPList.Wrap(web, list).FindItemByPath(path);
                return item != null && item.Data.IsFolder ? item : null;
            }
        }

        public SPFileCollection Files { get { return new SPFileCollection(web, this); } }
        public SPFolderCollection SubFolders { get { return new SPFolderCollection(web, this); } }
    }

    public class SPFileCollection
    {
        private readonly SPWeb web;
        private readonly SPFolder folder;
        internal SPFileCollection(SPWeb web, SPFolder folder) { this.web = web; this.folder = folder; }

        public SPFile this[string urlOfFile]
        {
            get
            {
                SPFile file = web.GetFile(urlOfFile.Contains("/") ? urlOfFile : FarmStore.CombinePath(folder.ServerRelativeUrl, urlOfFile));
                if (!file.Exists) throw new ArgumentException("The file " + urlOfFile + " does not exist.");
                return file;
            }
        }

        public SPFile Add(string urlOfFile, Stream file, bool overwrite)
        {
            // This stub refuses files in folders that belong to no list, whereas SharePoint can
            // also add files to folders of the web outside a document library.
            if (folder.List == null) throw new NotSupportedException("The stand-in keeps files in document libraries only.");
            MemoryStream buffer = new MemoryStream();
            file.CopyTo(buffer);
            string leaf = urlOfFile.Substring(urlOfFile.LastIndexOf('/') + 1);
            SPList list = SPList.Wrap(web, folder.List);
            SPListItem existing = list.FindItemByPath(FarmStore.CombinePath(folder.ListRelativePath, leaf));
            if (existing != null)
            {
                if (!overwrite) throw new SPException("A file with the name " + leaf + " already exists.");
                existing.Data.Content = buffer.ToArray();
                existing.Update();
                return new SPFile(existing);
            }
            return new SPFile(list.AddFile(folder.ListRelativePath, leaf, buffer.ToArray()));
        }
    }

    public class SPFolderCollection
    {
        private readonly SPWeb web;
        private readonly SPFolder folder;
        internal SPFolderCollection(SPWeb web, SPFolder folder) { this.web = web; this.folder = folder; }

        public SPFolder Add(string strUrl)
        {
            string name = strUrl.Trim('/');
            name = name.Substring(name.LastIndexOf('/') + 1);
            if (folder.List == null)
            {
                string path = FarmStore.CombinePath(folder.ListRelativePath, name).Trim('/');
                lock (FarmStore.Lock) web.Data.LooseFolders.Add(path);
                return new SPFolder(web, null, path);
            }
            SPList list = SPList.Wrap(web, folder.List);
            SPListItem item = list.Items.Add(folder.ServerRelativeUrl, SPFileSystemObjectType.Folder, name);
            item.Update();
            return item.Folder;
        }
    }
}
