using System;
using Microsoft.SharePoint;
using PelteNix.SharePoint.Helpers;
using PelteNix.SharePoint.ListFeatures;

namespace PelteNix.Example
{
    /// <summary>
    /// Registered for ItemAdded by the Receivers element: puts the instance's stamp in front of the
    /// new item's title and queues a work item for StampWorkItemJobDefinition.
    /// </summary>
    public class StampItemEventReceiver : ListFeatureItemEventReceiver
    {
        /// <summary>
        /// The instance's Stamp setting, set by ListFeature.Register.
        /// </summary>
        public string Stamp { get; set; }

        public override void ItemAdded(SPItemEventProperties properties, ListFeature listFeature)
        {
            SPListItem item = properties.ListItem;
            SetWithoutEventFiring(item, "Title", Stamp + ": " + item.Title);
            SPWorkItemHelper.CreateWorkItem(item, StampWorkItemJobDefinition.WorkItemTypeId, DateTime.Now);
        }
    }
}
