using System;
using Microsoft.SharePoint.WebPartPages;
using System.Web.UI;
using System.Reflection;
using Microsoft.SharePoint;
using System.Web.UI.WebControls.WebParts;

namespace PelteNix.SharePoint.Helpers
{
    public static class SPListViewWebPartHelper
    {
        /// <summary>
        /// Returns null when zoneId is null or empty, or when no list view web part in that zone
        /// shows the list with id g.
        /// </summary>
        public static ListViewWebPart GetListViewWebPart(SPLimitedWebPartManager manager,
            Guid g,
            string zoneId)
        {
            ListViewWebPart lvwp = null;

            if (!string.IsNullOrEmpty(zoneId))
            {
                for (int i = 0;
                     i < manager.WebParts.Count && lvwp == null;
                     i++)
                {
                    System.Web.UI.WebControls.WebParts.WebPart wp = manager.WebParts[i];
                    if (manager.GetZoneID(wp) == zoneId)
                    {
                        lvwp = wp as ListViewWebPart;
                        if (lvwp != null)
                        {
                            // ListName holds the list id as a Guid string, which is compared
                            // against g.
                            Guid listId = new Guid(lvwp.ListName);
                            if (listId != g)
                            {
                                lvwp = null;
                            }
                        }
                    }
                }
            }


            return lvwp;
        }

        /// <summary>
        /// Applies a toolbar type to the web part's view by reaching the manager's non-public web
        /// part collection through reflection.
        /// </summary>
        public static void SaveListViewWebPart(ListViewWebPart lvwp, SPLimitedWebPartManager limitedWebPartManager, ListViewWebPartToolbarType type)
        {
            // The storage key is passed as an upper-case braced Guid, such as {0A1B...}.
            string storageKey = lvwp.StorageKey.ToString("B").ToUpper();
            string listName = lvwp.ListName;
            string viewGuid = lvwp.ViewGuid;
            uint options = (uint)type;

            PropertyInfo pi = typeof(SPLimitedWebPartManager).GetProperty("WebPartManager", BindingFlags.NonPublic | BindingFlags.Instance);
            SPWebPartManager webPartManager = (SPWebPartManager)pi.GetValue(limitedWebPartManager, null);
            PropertyInfo pi2 = typeof(SPWebPartManager).GetProperty("SPWebParts", BindingFlags.NonPublic | BindingFlags.Instance);
            SPWebPartCollection webParts = (SPWebPartCollection)pi2.GetValue(webPartManager, null);
            

            MethodInfo mi = typeof(SPWebPartCollection).GetMethod("ApplyViewToListWebPart", BindingFlags.NonPublic | BindingFlags.Instance,
                null, new Type[] { typeof(String), typeof(String), typeof(String), typeof(UInt32), typeof(UInt32).MakeByRefType() }, null);
            // The last slot stands for the by-ref UInt32 out value; after the call it is left in
            // parameters[4] and never read.
            object[] parameters = { storageKey, listName, viewGuid, options, null };

            mi.Invoke(webParts, parameters);
        }
    }
}
