using System;
using Microsoft.SharePoint;
using PelteNix.SharePoint.Helpers;

namespace PelteNix.SharePoint.ListFeatures.Elements
{
    public class ListFeatureEventElement : ListFeatureElement, IListFeatureTrackerReferencee
    {
        /// <summary>
        /// Gets the root tag.
        /// </summary>
        /// <value>The root tag.</value>
        public static string RootTag
        {
            get { return "Receiver"; }
        }

        /// <summary>
        /// Gets the full key.
        /// </summary>
        /// <value>The full key.</value>
        public override string FullKey
        {
            get { return ListFeatureKeyManager.GenerateDottedKey("Receivers", Key); }
        }

        /// <summary>
        /// Gets the key.
        /// </summary>
        /// <value>The key.</value>
        public override string Key
        {
            get { return Name; }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="ListFeatureEventElement"/> is customizable.
        /// </summary>
        /// <value><c>true</c> if customizable; otherwise, <c>false</c>.</value>
        public override bool Customizable
        {
            get { return false; }
        }

        /// <summary>
        /// Activates the specified list feature.
        /// </summary>
        /// <param name="listFeature">The list feature.</param>
        public override void Activate(ListFeature listFeature)
        {
            // The new receiver definition is created on the parent list of the feature being
            // activated.
            SPEventReceiverDefinition eventReceiver = listFeature.ParentList.EventReceivers.Add();
            eventReceiver.Assembly = Assembly;
            eventReceiver.Class = Class;
            eventReceiver.Type = Type;
            eventReceiver.Filter = Filter;
            eventReceiver.Name = Name;
            // The declared sequence number is kept, so receivers run in their declared order.
            eventReceiver.SequenceNumber = SequenceNumber;
            // The receiver's Data is replaced by tracker data joined with the declared Data.
            // ListFeatureItemEventReceiver needs this to find its feature.
            UpdateTrackerReference(listFeature, eventReceiver, Data);
            
            // AllowUnsafeUpdates
            SPWeb webForUpdatingDefinitions = listFeature.ParentList.ParentWeb;
            // Unsafe updates are allowed only around Update. An exception there leaves the flag
            // set on the web.
            webForUpdatingDefinitions.AllowUnsafeUpdates = true;
            eventReceiver.Update();
            webForUpdatingDefinitions.AllowUnsafeUpdates = false;
        }

        /// <summary>
        /// Deactivates the specified list feature.
        /// </summary>
        /// <param name="listFeature">The list feature.</param>
        public override void Deactivate(ListFeature listFeature)
        {
            bool matches = false;
            SPEventReceiverDefinitionCollection eventReceivers = listFeature.ParentList.EventReceivers;
            for (int i = eventReceivers.Count - 1; i >= 0; i--)
            {
                SPEventReceiverDefinition eventReceiver = eventReceivers[i];
                // A receiver matches on assembly, class and type, or on name and type. The same
                // filter hits every feature of this definition on the list, not only the one being
                // deactivated.
                matches = eventReceiver.Assembly == Assembly && eventReceiver.Class == Class &&
                    eventReceiver.Type == Type;
                matches |= eventReceiver.Name == Name && eventReceiver.Type == Type;
                if (matches)
                {
                    // The loop walks backwards, so a delete only shifts entries already checked
                    // and none is skipped.
                    eventReceiver.Delete();
                }
            }
        }

        /// <summary>
        /// Gets the assembly.
        /// </summary>
        /// <value>The assembly.</value>
        public string Assembly { get { return XmlDefinition["Assembly"].InnerText; } }

        /// <summary>
        /// Gets the class.
        /// </summary>
        /// <value>The class.</value>
        public string Class { get { return XmlDefinition["Class"].InnerText; } }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get { return XmlDefinition["Name"].InnerText; } }

        /// <summary>
        /// Gets the type string.
        /// </summary>
        /// <value>The type string.</value>
        public string TypeString { get { return XmlDefinition["Type"].InnerText; } }

        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <value>The type.</value>
        public SPEventReceiverType Type { get { return (SPEventReceiverType) Enum.Parse(typeof (SPEventReceiverType), TypeString); } }
        
        /// <summary>
        /// Gets the sequence number string.
        /// </summary>
        /// <value>The sequence number string.</value>
        public string SequenceNumberString { 
            get { return XmlDefinition["SequenceNumber"].InnerText; }
        }

        /// <summary>
        /// Gets the sequence number.
        /// </summary>
        /// <value>The sequence number.</value>
        public int SequenceNumber
        {
            // Throws FormatException when SequenceNumber is not an integer.
            get { return Int32.Parse(SequenceNumberString); }
        }

        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <value>The data.</value>
        public string Data {
            get { return XmlDefinition["Data"].InnerText; }
        }

        /// <summary>
        /// Gets the filter.
        /// </summary>
        /// <value>The filter.</value>
        public string Filter { 
            get { return XmlDefinition["Filter"].InnerText; }
        }

        /// <summary>
        /// Updates the tracker reference.
        /// </summary>
        /// <param name="listFeature">The list feature.</param>
        /// <param name="oldTrackerData">The old tracker data.</param>
        public void UpdateTrackerReference(ListFeature listFeature, string oldTrackerData)
        {
            SPWeb webForUpdatingDefinitions = listFeature.ParentList.ParentWeb;
            webForUpdatingDefinitions.AllowUnsafeUpdates = true;
            for (int i = 0; i < listFeature.ParentList.EventReceivers.Count; i++)
            {
                SPEventReceiverDefinition eventReceiver = listFeature.ParentList.EventReceivers[i];
                // Receivers are matched by a prefix of their stored Data, which starts with the
                // tracker data followed by the separator.
                if (eventReceiver.Data.StartsWith(oldTrackerData))
                {
                    // The receiver's Data is rebuilt from the payload the receiver already stored,
                    // so each receiver of the feature keeps its own.
                    UpdateTrackerReference(listFeature, eventReceiver, new ListFeatureCompiledReceiverData(eventReceiver.Data).Data);
                    eventReceiver.Update();
                }
            }
            webForUpdatingDefinitions.AllowUnsafeUpdates = false;
        }

        private static void UpdateTrackerReference(ListFeature listFeature, SPEventReceiverDefinition eventReceiver, string originalData)
        {
            eventReceiver.Data = new ListFeatureCompiledReceiverData(listFeature.TrackerData, originalData).Compiled;
        }
    }
}
