using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using PelteNix.SharePoint.Helpers;
using PelteNix.SharePoint.ListFeatures;

namespace PelteNix.Example
{
    /// <summary>
    /// The work-item job of the StampCheckItems element: marks each item of the instance's list
    /// whose work item is due as checked.
    /// </summary>
    public class StampWorkItemJobDefinition : ListFeatureWorkItemJobDefinition
    {
        /// <summary>
        /// The type of the work items this job processes.
        /// </summary>
        public static readonly Guid WorkItemTypeId = new Guid("30b31739-8d9d-484d-9880-fb57e6771494");

        public StampWorkItemJobDefinition()
            : base() { }

        public StampWorkItemJobDefinition(string name, SPWebApplication webApplication, SPServer server, SPJobLockType lockType)
            : base(name, null, webApplication, null) { }

        public override Guid WorkItemType()
        {
            return WorkItemTypeId;
        }

        public override void ProcessWorkItems(SPContentDatabase db, SPWorkItemCollection workItems, ListFeature listFeature, ref bool continueProcessing)
        {
            foreach (SPWorkItem workItem in workItems)
            {
                if (workItem.ParentId == listFeature.ParentList.ID)
                {
                    SPListItem item = listFeature.ParentList.GetItemById(workItem.ItemId);
                    SPListItemHelper.Set(item, "Title", item.Title + " (checked)");
                }
            }
        }
    }
}
