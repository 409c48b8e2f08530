/*
 * Receives e-mail sent to a list and forwards it, together with the tracked list feature, to a
 * subclass. The receiver data holds tracker data that locates the list feature. The web and site
 * opened to reach the feature are disposed after dispatch. Subclasses override the four-argument
 * EmailReceived, which runs only for an active feature after it has been registered with this
 * receiver.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
namespace PelteNix.SharePoint.ListFeatures
{
    public class ListFeatureEmailEventReceiver : SPEmailEventReceiver
    {
        public override void EmailReceived(SPList list, SPEmailMessage emailMessage, string receiverData)
        {
            SPWeb web; SPSite site;
            // The tracker opens its own site and web to find the feature, and they are handed back
            // here for disposal.
            ListFeature listFeature = ListFeatureTracker.Instantiate(new ListFeatureCompiledReceiverData(receiverData).TrackerData).OpenListFeature(out web, out site);
            try
            {
                // A feature that cannot be found or is inactive ignores the message.
                if (listFeature != null && listFeature.IsActive)
                {
                    listFeature.Register(this);
                    EmailReceived(list, listFeature, emailMessage, receiverData);
                }
            }
            finally
            {
                // The web and site are disposed on every path.
                PelteNix.SharePoint.Helpers.SPHelper.TryDisposeWeb(web);
                PelteNix.SharePoint.Helpers.SPHelper.TryDisposeSite(site);
            }
        }

        public virtual void EmailReceived(SPList list, ListFeature listFeature, SPEmailMessage emailMessage, string receiverData)
        {
            // Only subclasses that override this overload can handle mail; the base version always
            // throws.
            throw new InvalidOperationException();
        }
    }
}
