using PelteNix.SharePoint.ListFeatures;

namespace PelteNix.Example
{
    /// <summary>
    /// The lifecycle receiver of the Stamp list feature, named by the ListFeature.EventReceivers.1
    /// property of its feature.xml: it refuses to activate an instance whose stamp is empty.
    /// </summary>
    public class StampFeatureReceiver : ListFeatureEventReceiver
    {
        /// <summary>
        /// The Id of the Stamp feature, as in its feature.xml.
        /// </summary>
        public const string FeatureId = "9260488b-c9e1-4830-92a5-ddd40848c4a7";

        public override void FeatureActivating(ListFeatureEventReceiverProperties properties)
        {
            if (string.IsNullOrEmpty(properties.Feature.Settings.Get("Stamp").Value))
            {
                properties.Cancel = true;
                properties.CancelMessage = "Give this list a stamp before you activate Stamp.";
            }
        }
    }
}
