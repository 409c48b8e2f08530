// Stand-in for SharePoint: the in-memory farm state behind the object model (host internals).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Microsoft.SharePoint.Administration;

[assembly: InternalsVisibleTo("SharePointHost")]
[assembly: InternalsVisibleTo("PelteNix.Tests")]

namespace Microsoft.SharePoint
{
    /// <summary>Host settings: everything SharePoint would get from elsewhere points at this machine.</summary>
    internal class FarmSettings
    {
        public string ServerUrl = "http://127.0.0.1:8080";
        public string HiveRoot;
        public string WebRoot;
        public string CurrentUserLogin = "LOCAL\\administrator";
        public string SmtpServer = "127.0.0.1";
        public int SmtpPort = 25;
        public string SenderAddress = "sharepoint@localhost";
        public string MailDropFolder;
        /// <summary>The user directory that principals are resolved against (login, display name, e-mail).</summary>
        public List<string[]> Directory = new List<string[]>();
    }

    internal class SiteData
    {
        public Guid Id = Guid.NewGuid();
        public string ServerRelativeUrl = "/";
        public WebData RootWeb;
        public List<WebData> Webs = new List<WebData>();
        public List<FeatureData> Features = new List<FeatureData>();
        public List<UserData> Users = new List<UserData>();
        public List<GroupData> Groups = new List<GroupData>();
        public List<RoleDefinitionData> RoleDefinitions = new List<RoleDefinitionData>();
        public string OwnerLogin;
        public int NextPrincipalId = 1;
        public ContentDatabaseData Database;
    }

    internal class WebData
    {
        public Guid Id = Guid.NewGuid();
        public SiteData Site;
        public WebData Parent;
        public string ServerRelativeUrl;
        public string Title;
        public uint Language = 1033;
        public Hashtable Properties = new Hashtable();
        public List<ListData> Lists = new List<ListData>();
        public List<FeatureData> Features = new List<FeatureData>();
        public List<RoleAssignmentData> RoleAssignments = new List<RoleAssignmentData>();
        public List<int> AssociatedGroupIds = new List<int>();
        public HashSet<string> LooseFolders = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        public string Name { get { return ServerRelativeUrl.TrimEnd('/').Substring(ServerRelativeUrl.TrimEnd('/').LastIndexOf('/') + 1); } }
    }

    internal class ListData
    {
        public Guid Id = Guid.NewGuid();
        public WebData Web;
        public string Title;
        public string RootFolderUrl; // web-relative, e.g. "Lists/Tasks"
        public SPListTemplateType Template;
        public List<FieldData> Fields = new List<FieldData>();
        public List<ItemData> Items = new List<ItemData>();
        public List<EventReceiverData> EventReceivers = new List<EventReceiverData>();
        public List<ViewData> Views = new List<ViewData>();
        public List<RoleAssignmentData> RoleAssignments = new List<RoleAssignmentData>();
        public bool ForceCheckout;
        public bool EnableModeration;
        public string EmailAlias;
        public int NextId = 1;
        public bool IsDocumentLibrary { get { return Template == SPListTemplateType.DocumentLibrary; } }
    }

    internal class ItemData
    {
        public int Id;
        public Guid UniqueId = Guid.NewGuid();
        public string FolderUrl = ""; // list-relative folder, "" for the root folder
        public string LeafName;
        public bool IsFolder;
        public byte[] Content;
        public SPModerationStatusType ModerationStatus = SPModerationStatusType.Approved;
        public Dictionary<string, object> Values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        public List<RoleAssignmentData> RoleAssignments = new List<RoleAssignmentData>();
    }

    internal class FieldData
    {
        public Guid Id = Guid.NewGuid();
        public string InternalName;
        public string Title;
        public string Type = "Text";
        public string SchemaXml;
        public Hashtable CustomProperties = new Hashtable();
        public string LookupList;
        public string LookupField = "Title";
        public Guid LookupWebId;
    }

    internal class EventReceiverData
    {
        public string Name, Assembly, Class, Data, Filter;
        public int SequenceNumber;
        public SPEventReceiverType Type;
    }

    internal class ViewData
    {
        public Guid Id = Guid.NewGuid();
        public string Title;
        public string FileName;
        public string Query = "";
        public SPViewScope Scope = SPViewScope.Default;
        public string CalendarViewStyles;
        public bool IsDefault;
    }

    internal class FeatureData
    {
        public SPFeatureDefinition Definition;
    }

    internal class UserData
    {
        public int Id;
        public string LoginName, Name, Email;
    }

    internal class GroupData
    {
        public int Id;
        public string Name;
        public List<int> MemberIds = new List<int>();
    }

    internal class RoleDefinitionData
    {
        public int Id;
        public string Name;
        public SPBasePermissions Permissions;
    }

    internal class RoleAssignmentData
    {
        public int PrincipalId;
        public List<string> RoleDefinitionNames = new List<string>();
    }

    internal class ContentDatabaseData
    {
        public List<SPWorkItem> WorkItems = new List<SPWorkItem>();
    }

    /// <summary>Where site collections live: one farm per process.</summary>
    internal static class FarmStore
    {
        /// <summary>
        /// All farm state lives only in these in-memory fields, so nothing survives the process,
        /// unlike SharePoint, which keeps it in its configuration and content databases.
        /// </summary>
        internal static FarmSettings Settings = new FarmSettings();
        internal static List<SiteData> Sites = new List<SiteData>();
        internal static List<SPFeatureDefinition> FeatureDefinitions = new List<SPFeatureDefinition>();
        internal static readonly object Lock = new object();

        internal static SiteData FindSite(Guid id)
        {
            SiteData site = Sites.Find(s => s.Id == id);
            if (site == null) throw new FileNotFoundException("The site " + id + " could not be found.");
            return site;
        }

        /// <summary>The site collection whose URL is the longest prefix of the given server-relative URL.</summary>
        internal static SiteData FindSiteByUrl(string url)
        {
            string path = ToServerRelative(url);
            SiteData best = null;
            foreach (SiteData site in Sites)
                if (IsUnder(path, site.ServerRelativeUrl) && (best == null || site.ServerRelativeUrl.Length > best.ServerRelativeUrl.Length))
                    best = site;
            if (best == null) throw new FileNotFoundException("No site collection at " + url);
            return best;
        }

        internal static WebData FindWebByUrl(SiteData site, string url)
        {
            string path = ToServerRelative(url);
            WebData best = null;
            foreach (WebData web in site.Webs)
                if (IsUnder(path, web.ServerRelativeUrl) && (best == null || web.ServerRelativeUrl.Length > best.ServerRelativeUrl.Length))
                    best = web;
            return best ?? site.RootWeb;
        }

        internal static bool IsUnder(string path, string root)
        {
            if (root == "/") return path.StartsWith("/");
            return string.Equals(path, root, StringComparison.OrdinalIgnoreCase) || path.StartsWith(root + "/", StringComparison.OrdinalIgnoreCase);
        }

        internal static string ToServerRelative(string url)
        {
            if (string.IsNullOrEmpty(url)) return "/";
            Uri uri;
            if (Uri.TryCreate(url, UriKind.Absolute, out uri) && (uri.Scheme == "http" || uri.Scheme == "https"))
                url = Uri.UnescapeDataString(uri.AbsolutePath);
            int q = url.IndexOf('?');
            if (q >= 0) url = url.Substring(0, q);
            if (!url.StartsWith("/")) url = "/" + url;
            return url;
        }

        internal static string CombinePath(string a, string b)
        {
            return Utilities.SPUrlUtility.CombineUrl(a, b);
        }

        /// <summary>Reads every TEMPLATE/FEATURES/*/feature.xml of the hive.</summary>
        internal static void LoadFeatureDefinitions()
        {
            // Every feature folder with a feature.xml counts as installed, whereas SharePoint only
            // knows features that have been installed into the farm explicitly.
            FeatureDefinitions.Clear();
            string dir = Path.Combine(Path.Combine(Settings.HiveRoot, "TEMPLATE"), "FEATURES");
            if (!System.IO.Directory.Exists(dir)) return;
            foreach (string featureDir in System.IO.Directory.GetDirectories(dir))
            {
                string file = Path.Combine(featureDir, "feature.xml");
                if (File.Exists(file))
                    FeatureDefinitions.Add(new SPFeatureDefinition(file));
            }
        }

        internal static SPFeatureDefinition FindFeatureDefinition(Guid id)
        {
            return FeatureDefinitions.Find(d => d.Id == id);
        }
    }
}
