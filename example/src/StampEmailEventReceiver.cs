using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using PelteNix.SharePoint.ListFeatures;

namespace PelteNix.Example
{
    /// <summary>
    /// Registered for EmailReceived by the Receivers element: adds an item titled with the mail's
    /// subject.
    /// </summary>
    public class StampEmailEventReceiver : ListFeatureEmailEventReceiver
    {
        public override void EmailReceived(SPList list, ListFeature listFeature, SPEmailMessage emailMessage, string receiverData)
        {
            SPListItem item = list.Items.Add();
            item["Title"] = emailMessage.GetHeaderValue("Subject");
            item.Update();
        }
    }
}
