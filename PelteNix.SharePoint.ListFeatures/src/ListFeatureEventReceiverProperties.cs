/*
 * Carries the feature, definition and list given to list feature event receivers. It also carries
 * Cancel and CancelMessage, which receivers can set and ListFeatureDefinition.TriggerEvent reads
 * after all receivers have run.
 */
using Microsoft.SharePoint;
namespace PelteNix.SharePoint.ListFeatures
{
    public class ListFeatureEventReceiverProperties
    {
        ListFeature feature;
        ListFeatureDefinition definition;
        SPList list;
        bool cancel;
        string cancelMessage;

        protected internal ListFeatureEventReceiverProperties(ListFeature feature) 
        {
            Feature = feature;
        }

        /// <summary>
        /// Used when there is no ListFeature to pass; Feature then stays null.
        /// </summary>
        protected internal ListFeatureEventReceiverProperties(ListFeatureDefinition definition, SPList list)
        {
            Definition = definition;
            List = list;
        }

        public ListFeature Feature
        {
            get
            {
                return feature;
            }
            protected internal set
            {
                // The value must not be null. Definition and list are taken from it, so the three
                // stay consistent.
                feature = value;
                definition = value.Definition;
                list = value.ParentList;
            }
        }

        public ListFeatureDefinition Definition
        {
            get
            {
                return definition;
            }
            protected internal set
            {
                definition = value;
            }
        }

        public SPList List
        {
            get
            {
                return list;
            }
            protected internal set
            {
                list = value;
            }
        }

        public bool Cancel
        {
            get
            {
                return cancel;
            }
            set
            {
                cancel = value;
            }
        }

        public string CancelMessage
        {
            get
            {
                return cancelMessage;
            }
            set
            {
                cancelMessage = value;
            }
        }
    }
}
