/*
 * Finds a list view web part by zone and list id, and applies a toolbar type to one through
 * SharePoint members that are not public, reached by reflection: the limited manager's internal
 * WebPartManager, its SPWebParts collection, and that collection's ApplyViewToListWebPart method.
 */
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
        /// shows the list with id listId.
        /// </summary>
        public static ListViewWebPart GetListViewWebPart(SPLimitedWebPartManager manager,
            Guid listId,
            string zoneId)
        {
            ListViewWebPart lvwp = null;

            if (!string.IsNullOrEmpty(zoneId))
            {
                // The loop ends at the first part passing both checks; a part in the zone that
                // shows another list is reset to null so the scan goes on. Zone ids are compared
                // case-sensitively.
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
                            // against listId.
                            Guid partListId = new Guid(lvwp.ListName);
                            if (partListId != listId)
                            {
                                lvwp = null;
                            }
                        }
                    }
                }
            }


            return lvwp;
        }

        public static void SaveListViewWebPart(ListViewWebPart lvwp, SPLimitedWebPartManager limitedWebPartManager, ListViewWebPartToolbarType type)
        {
            // The "B" format wraps the Guid in braces, then it is upper-cased:
            // {XXXXXXXX-XXXX-XXXX-XXXX-XXXXXXXXXXXX} in capital hex.
            string storageKey = lvwp.StorageKey.ToString("B").ToUpper();
            string listName = lvwp.ListName;
            string viewGuid = lvwp.ViewGuid;
            // The toolbar enum value is passed as its raw number in the options argument.
            uint options = (uint)type;

            PropertyInfo webPartManagerProperty = typeof(SPLimitedWebPartManager).GetProperty("WebPartManager", BindingFlags.NonPublic | BindingFlags.Instance);
            SPWebPartManager webPartManager = (SPWebPartManager)webPartManagerProperty.GetValue(limitedWebPartManager, null);
            PropertyInfo webPartsProperty = typeof(SPWebPartManager).GetProperty("SPWebParts", BindingFlags.NonPublic | BindingFlags.Instance);
            SPWebPartCollection webParts = (SPWebPartCollection)webPartsProperty.GetValue(webPartManager, null);
            

            // The signature must match exactly, including a by-ref uint as the last parameter, or
            // GetMethod returns null.
            MethodInfo applyViewMethod = typeof(SPWebPartCollection).GetMethod("ApplyViewToListWebPart", BindingFlags.NonPublic | BindingFlags.Instance,
                null, new Type[] { typeof(String), typeof(String), typeof(String), typeof(UInt32), typeof(UInt32).MakeByRefType() }, null);
            // The null in the last slot takes the place of the by-ref uint; Invoke writes the
            // method's value back into that slot.
            object[] parameters = { storageKey, listName, viewGuid, options, null };

            applyViewMethod.Invoke(webParts, parameters);
        }
    }
}
