using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using PelteNix.SharePoint.ListFeatures;

namespace PelteNix.Example
{
    /// <summary>
    /// The timer job of the StampAddItem element: each run adds an item to the instance's list.
    /// </summary>
    public class StampJobDefinition : ListFeatureJobDefinition
    {
        public StampJobDefinition()
            : base() { }

        public StampJobDefinition(string name, SPWebApplication webApplication, SPServer server, SPJobLockType lockType)
            : base(name, webApplication, server, lockType) { }

        public override void Execute(Guid targetInstanceId, ListFeature listFeature)
        {
            SPListItem item = listFeature.ParentList.Items.Add();
            item["Title"] = "Added by the timer job";
            item.Update();
        }
    }
}
