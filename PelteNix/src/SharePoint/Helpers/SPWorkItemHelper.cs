using Microsoft.SharePoint;

namespace PelteNix.SharePoint.Helpers
{
    using System;
    using System.Linq;
	
    public class SPWorkItemHelper
    {
        public static void CreateWorkItem(SPListItem listItem, Guid workItemType, DateTime scheduledDate)
        {
            CreateWorkItem(listItem, workItemType, scheduledDate, string.Empty);
        }

        /// <summary>
        /// Schedules the work item in UTC as the system account, for the item's web, list and
        /// unique id.
        /// </summary>
        public static void CreateWorkItem(SPListItem listItem, Guid workItemType, DateTime scheduledDate, string textPayLoad)
        {

            string weburl = string.Empty;
            Guid webid = Guid.Empty;

            // Url and id are copied out first because the elevated block opens its own site. The
            // item's web belongs to the caller and stays open.
            SPWeb web = listItem.Web;
            weburl = web.Url;
            webid = web.ID;

            // The site is reopened by url inside the elevated block so that it runs with elevated
            // rights.
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                using (SPSite site = new SPSite(weburl))
                {
                    site.AddWorkItem(Guid.Empty,
                        scheduledDate.ToUniversalTime(),
                        workItemType,
                        webid,
                        listItem.ParentList.ID,
                        listItem.ID,
                        false,
                        listItem.UniqueId,
                        Guid.Empty,
                        site.SystemAccount.ID,
                        null,
                        textPayLoad,
                        Guid.Empty);
                }
             
            });
        }

        /// <summary>
        /// The site and web opened here stay open with the returned item, which uses them; the
        /// caller disposes them through the item's web.
        /// </summary>
        public static SPListItem GetListItem(SPWorkItem workitem)
        {
            SPSite site = new SPSite(
           workitem.SiteId);
            SPWeb web = site.OpenWeb(workitem.WebId);
            // The item is found through its file, so this works only for items that have
            // one, such as document library items.
            SPFile file = web.GetFile(workitem.ItemGuid);
            return web.GetListItem(file.ServerRelativeUrl);
        }

        public static SPWorkItemCollection GetSubCollectionFor(SPWorkItemCollection workItems, SPListItem listItem)
        {
            // The item's web and site belong to the caller and stay open with the collection.
            SPWeb web = listItem.Web;
            SPSite site = web.Site;
            // Takes the whole collection, from 0 up to Count, limited to the given site
            // and web.
            return workItems.SubCollection(site, web, 0, (uint)workItems.Count);
        }

    }
}
