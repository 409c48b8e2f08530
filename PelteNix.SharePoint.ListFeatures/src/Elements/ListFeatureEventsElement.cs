using System;
using System.Collections.Generic;
using System.Xml;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint;

namespace PelteNix.SharePoint.ListFeatures.Elements
{
	/// <summary>
	/// A list feature element that represents a collection of items.
	/// </summary>
	public class ListFeatureEventsElement : ListFeatureElement, IListFeatureTrackerReferencee
	{
		private List<ListFeatureEventElement> eventsElements;
				
		public static string RootTag
		{
			get { return "Receivers"; }
		}

		#region Overrides
		/// <summary>
		/// Returns the full key of this element.
		/// </summary>
		public override string FullKey
		{
			get
			{
				// This container has no key of its own, since each child receiver element is
				// handled separately.
				return null;
			}
		}

		/// <summary>
		/// Returns the key of this element used to store values in the parent container.
		/// </summary>
		public override string Key
		{
			get
			{
				return null;
			}
		}

		public override bool Customizable
		{
			get { return false; }
		}

		/// <summary>
		/// Creates the event receivers for this event element tag collection.
		/// </summary>
		public override void Activate(ListFeature listFeature)
		{
			ConstructEventElements();

			foreach (ListFeatureEventElement element in eventsElements)
			{
				element.Activate(listFeature);
			}
		}

		private void ConstructEventElements()
		{
			// The child elements are built lazily once from the XML and reused by all later calls.
			if (eventsElements == null)
			{
				eventsElements = new List<ListFeatureEventElement>();
				foreach (XmlNode xmlNode in XmlDefinition.ChildNodes)
				{
					if (xmlNode.Name == ListFeatureEventElement.RootTag)
					{
						ListFeatureEventElement eventElement = new ListFeatureEventElement();
						eventElement.ElementsFile = ElementsFile;
						eventElement.XmlDefinition = xmlNode;
						eventElement.FeatureDefinition = FeatureDefinition;

						eventsElements.Add(eventElement);
					}
				}
			}			
		}

		/// <summary>
		/// Cleans up all event receivers for this event element tag collection.
		/// </summary>
		public override void Deactivate(ListFeature listFeature)
		{
			//there can be two instances of the same listfeature away (attached to different lists)
			//if there is still another listfeature attached, don't remove the events. Otherwise do remove.
			List<ListFeature> activeListFeatures = ListFeature.GetActiveListFeatures(listFeature.ParentList, listFeature.Definition);
			// Receivers are removed only when this is the last active instance of the definition
			// on the list; a count of 1 includes the instance being deactivated.
			if (activeListFeatures.Count < 2)
			{
				ConstructEventElements();

				foreach (ListFeatureEventElement element in eventsElements)
				{
					element.Deactivate(listFeature);
				}
			}
		}
		#endregion

		public void UpdateTrackerReference(ListFeature listFeature, string oldTrackerData)
		{
			ConstructEventElements();

			foreach (ListFeatureEventElement element in eventsElements)
			{
				element.UpdateTrackerReference(listFeature, oldTrackerData);
			}
		}
	}
}
