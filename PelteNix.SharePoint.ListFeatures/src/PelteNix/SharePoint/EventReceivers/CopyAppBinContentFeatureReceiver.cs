/*
 * Copies application content to the local server when the feature is activated. CopyAppBinContent
 * checks the local content web service and the local administration service separately and applies
 * content only for each instance that exists and is online; the other receiver overrides do
 * nothing.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace PelteNix.SharePoint.EventReceivers
{
    public class CopyAppBinContentFeatureReceiver : SPFeatureReceiver
    {
        /// <summary>
        /// Activation is the only event that copies; deactivation, installation and uninstallation
        /// leave copied content in place.
        /// </summary>
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            CopyAppBinContent();
        }

        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
        }

        public override void FeatureInstalled(SPFeatureReceiverProperties properties)
        {
        }

        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
        }

        #region Logic

        /// <summary>
        /// Copy the application content to the local web-server
        /// </summary>
        public static void CopyAppBinContent()
        {
            // Check whether ContentService is installed locally and it was provisioned before
            SPServiceInstance contentInstance = SPWebServiceInstance.LocalContent;
            // A missing or offline instance is skipped without error, so on a server without the
            // content service only the administration check below can still copy.
            if (contentInstance != null && contentInstance.Status == SPObjectStatus.Online)
            {
                //Copy the application content to the local server
                SPWebService.ContentService.ApplyApplicationContentToLocalServer();
            }

            // Check whether AdministrationService is installed locally and it was provisioned before
            SPServiceInstance administrationInstance = SPWebServiceInstance.LocalAdministration;

            if (administrationInstance != null && administrationInstance.Status == SPObjectStatus.Online)
            {
                //Copy the application content to the local server
                SPWebService.AdministrationService.ApplyApplicationContentToLocalServer();
            }
        }
        #endregion
    }
}
