/*
 * Reads attributes from a SharePoint field's schema XML and queues attribute writes in a
 * dictionary until Update applies them. Reads always parse the current SchemaXml, so a queued
 * value is not seen until Update has run. Update either stores the queue as custom properties,
 * when the field has no Id, or writes it into the schema root element and saves the field.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Microsoft.SharePoint;
using System.Xml;
using PelteNix.Helpers;

namespace PelteNix.SharePoint.Helpers
{
	public class SPFieldHelper
	{
		SPField field;
		Dictionary<string, string> props;

		public SPFieldHelper(SPField field)
		{
			props = new Dictionary<string, string>();
			this.field = field;
		}

		public string GetAttributeValue(string attrName)
		{
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.LoadXml(field.SchemaXml);
			return XmlHelper.GetAttribute(xmlDoc.FirstChild, attrName);
		}

		public bool GetAttributeValueAsBool(string attrName)
		{
			string val = GetAttributeValue(attrName);
			// "TRUE" in any letter case or "-1" counts as true. A missing attribute or any other
			// value is false.
			if (!string.IsNullOrEmpty(val) && (val.ToUpper() == "TRUE" || val == "-1"))
				return true;
			return false;
		}

		public void SetAttributeValue(string attrName, string attrValue, bool updateNow)
		{
			// Setting the same name again before Update overwrites it, so only the last value is
			// written.
			props[attrName] = attrValue;
			if (updateNow)
				Update();
		}

		public void SetAttributeValueAsBool(string attrName, bool bValue, bool updateNow)
		{
			SetAttributeValue(attrName, bValue ? "TRUE" : "FALSE", updateNow);
		}

		/// <summary>
		/// Updates the field with the pending changes.
		/// </summary>
		public void Update()
		{
			if (props.Count > 0)
			{
				XmlDocument xmlDoc = new XmlDocument();
				xmlDoc.LoadXml(field.SchemaXml);				
				XmlAttributeCollection attributes = xmlDoc.FirstChild.Attributes;
				bool hasGuid = false;
				// A field whose Id cannot be read is handled as one without an Id.
				try { hasGuid = (field.Id != Guid.Empty); }
				catch { }
				if ( ! hasGuid )
				{
					foreach (var prop in props)
						field.SetCustomProperty(prop.Key, prop.Value);
				}
				else
				{
					foreach (var prop in props)
						SetField(prop.Key, prop.Value, xmlDoc, attributes);

					// A schema write failure reaches the caller, and the pending changes are kept.
					field.SchemaXml = xmlDoc.OuterXml;
					field.Update();
				}

				// Only reached when no step above threw.
				props.Clear();
			}
		}

		/// <summary>
		/// Matches the attribute by exact name, changing its value or adding a new attribute to the
		/// root element.
		/// </summary>
		static void SetField(string attrName, string attrValue, XmlDocument xmlDoc, XmlAttributeCollection fieldAttributes)
		{
			XmlNode node = fieldAttributes.GetNamedItem(attrName);
			if (node == null)
			{
				XmlAttribute attr = xmlDoc.CreateAttribute(attrName);
				attr.Value = attrValue;
				fieldAttributes.SetNamedItem(attr);
			}
			else
				node.Value = attrValue;
		}
	}
}
