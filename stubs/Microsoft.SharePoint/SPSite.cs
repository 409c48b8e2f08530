// Stand-in for SharePoint: SPSite, a view on one site collection of the in-memory farm.
using System;
using System.Collections.Generic;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    public class SPSite : IDisposable
    {
        internal readonly SiteData Data;

        internal SPSite(SiteData data) { Data = data; }

        public SPSite(Guid id) : this(FarmStore.FindSite(id)) { }

        public SPSite(string requestUrl) : this(FarmStore.FindSiteByUrl(requestUrl)) { }

        public Guid ID { get { return Data.Id; } }

        public string ServerRelativeUrl { get { return Data.ServerRelativeUrl; } }

        public string Url { get { return FarmStore.Settings.ServerUrl.TrimEnd('/') + (Data.ServerRelativeUrl == "/" ? "" : Data.ServerRelativeUrl); } }

        public SPWebApplication WebApplication { get { return SPWebApplication.Local; } }

        public SPFeatureCollection Features { get { return new SPFeatureCollection(Data.Features); } }

        public SPWebCollection AllWebs { get { return new SPWebCollection(Data.Webs); } }

        public SPUser Owner { get { return new SPWeb(Data.RootWeb).SiteUsers[Data.OwnerLogin]; } }

        public SPUser SystemAccount { get { return new SPWeb(Data.RootWeb).SiteUsers["SHAREPOINT\\system"]; } }

        public SPWeb OpenWeb() { return new SPWeb(Data.RootWeb); }

        public SPWeb OpenWeb(Guid gWebId)
        {
            WebData web = Data.Webs.Find(w => w.Id == gWebId);
            if (web == null) throw new System.IO.FileNotFoundException("The web " + gWebId + " could not be found.");
            return new SPWeb(web);
        }

        public string MakeFullUrl(string strUrl)
        {
            if (strUrl.StartsWith("http://") || strUrl.StartsWith("https://")) return strUrl;
            return FarmStore.Settings.ServerUrl.TrimEnd('/') + (strUrl.StartsWith("/") ? strUrl : FarmStore.CombinePath(Data.ServerRelativeUrl, strUrl));
        }

        /// <summary>
        /// The stub keeps only the schedule time, work item type, web, parent, item id and item
        /// guid. It drops the payloads, user, batch and processing ids and fSetWebId, and it does
        /// not store the returned id on the work item. SharePoint records all of these with the
        /// work item.
        /// </summary>
        public Guid AddWorkItem(Guid gWorkItemId, DateTime schdDateTime, Guid gWorkItemType, Guid gWebId, Guid gParentId, int nItemId, bool fSetWebId, Guid gItemGuid, Guid gBatchId, int nUserId, byte[] rgbBinaryPayload, string strTextPayload, Guid gProcessingId)
        {
            if (gWorkItemId == Guid.Empty) gWorkItemId = Guid.NewGuid();
            SPWorkItem item = new SPWorkItem(schdDateTime, gWorkItemType, Data.Id, gWebId, gParentId, nItemId, gItemGuid);
            lock (FarmStore.Lock) Data.Database.WorkItems.Add(item);
            return gWorkItemId;
        }

        /// <summary>
        /// Dispose does nothing in this stub, whereas SharePoint's SPSite.Dispose releases the
        /// object's resources.
        /// </summary>
        public void Dispose() { }

        /// <summary>Host: creates a site collection with its root web, its owner and the system account.</summary>
        internal static SPSite Create(string serverRelativeUrl, string title, string ownerLogin, string ownerName, string ownerEmail)
        {
            SiteData site = new SiteData { ServerRelativeUrl = serverRelativeUrl, OwnerLogin = ownerLogin, Database = SPWebApplication.Local.ContentDatabase };
            WebData root = new WebData { Site = site, ServerRelativeUrl = serverRelativeUrl, Title = title };
            site.RootWeb = root;
            site.Webs.Add(root);
            SPBasePermissions read = SPBasePermissions.ViewListItems | SPBasePermissions.OpenItems | SPBasePermissions.ViewPages | SPBasePermissions.Open;
            string[] names = { "Full Control", "Contribute", "Read" };
            SPBasePermissions[] permissions = { SPBasePermissions.FullMask, read | SPBasePermissions.AddListItems | SPBasePermissions.EditListItems | SPBasePermissions.DeleteListItems, read };
            for (int i = 0; i < names.Length; i++)
                site.RoleDefinitions.Add(new RoleDefinitionData { Id = 1073741825 + i, Name = names[i], Permissions = permissions[i] });
            lock (FarmStore.Lock) FarmStore.Sites.Add(site);
            SPSite result = new SPSite(site);
            SPWeb web = result.OpenWeb();
            web.SiteUsers.Add("SHAREPOINT\\system", "", "System Account", "");
            web.SiteUsers.Add(ownerLogin, ownerEmail, ownerName, "");
            RoleAssignmentData owner = new RoleAssignmentData { PrincipalId = web.SiteUsers[ownerLogin].ID };
            owner.RoleDefinitionNames.Add("Full Control");
            root.RoleAssignments.Add(owner);
            return result;
        }
    }
}
