using System;
using System.Collections.Generic;
using System.Xml;
using PelteNix.SharePoint.ListFeatures;

namespace PelteNix.SharePoint.ListFeatures.Elements
{
	/// <summary>
	/// A Collection Class of ListFeatureElements.
	/// </summary>
	/// <remarks>
	/// <b>NOTE:</b><br />We could not subclass the List Type for compatibility/compilation conflict, so we create a wrapper class for it.
	/// This also grants us the opportunity to create methods for the same reason.
	/// </remarks>
	public class ListFeatureElements
	
	{/// <summary>
		/// The constructor indirectly determines that a supplied value may NOT be null.
		/// </summary>
		/// <param name="featureDefinition">The Context in which this class its functions will be executed.</param>
		public ListFeatureElements(ListFeatureDefinition featureDefinition)
		{
			elements = new List<ListFeatureElement>();
			this.featureDefinition = featureDefinition;
			
		}

		private List<ListFeatureElement> elements;
		private ListFeatureDefinition featureDefinition;

		

		public ListFeatureElement AddFromXml(XmlNode xnElementDefinition, ListFeatureElementsFile file)
		{
			ListFeatureElement listElement = ListFeatureElement.CreateAppropriateElementType(xnElementDefinition, featureDefinition, file);

			if (listElement != null)
				elements.Add(listElement);

			return listElement;
		}

		public ListFeatureElement AddFromFeature(XmlNode node, ListFeatureElementsFile file, ListFeature listFeature)
		{
			ListFeatureElement listElement = ListFeatureElement.CreateAppropriateElementType(node, featureDefinition, file, listFeature);
			if (listElement != null)
				elements.Add(listElement);

			return listElement;
		}

		public void Provision(ListFeature listFeature)
		{
			foreach (ListFeatureElement element in elements)
				element.Activate(listFeature);
		}
		public void Unprovision(ListFeature listFeature)
		{
			foreach (ListFeatureElement element in elements)
				element.Deactivate(listFeature);
		}



		

		/// <summary>
		/// RETURNS: A list of all currently available elements.
		/// </summary>
		/// <returns>The list of items in this collection as if typed to ListFeatureElement</returns>
		public List<ListFeatureElement> Get()
		{
			// Returns the internal list itself, so changes by callers alter this collection.
			return elements;
		}

		/// <summary>
		/// RETURNS: A list of all currently available elements of the specified type T
		/// </summary>
		/// <typeparam name="T">Any type of ListFeatureElement (sub)type.</typeparam>
		/// <returns>The list of items in this collection as if typed to T</returns>
		public List<T> Get<T>() where T : ListFeatureElement
		{
			List<T> typedElements = new List<T>();
			foreach (ListFeatureElement element in elements)
				if (element is T)
					typedElements.Add(element as T);

			return typedElements;
		}

		public T Get<T>(T toLookFor) where T : ListFeatureElement
		{
			foreach (ListFeatureElement element in elements)
				if (element is T && element.Key == toLookFor.Key)
					return (element as T);
			
			return default (T);
		}
	}
}
