/*
 * Reads child element text and attributes from XML nodes, returning null or a default when
 * missing, and merges XML by overlaying the update root's attributes onto a copy of the base
 * document's root. Overloads taking object use its ToString, so enum values can serve as names.
 */
using System.Xml;

namespace PelteNix.Helpers
{
    public class XmlHelper
    {
        public static string GetElementText(XmlNode node, object name)
        {
            // The indexer returns the first child element with that name.
            XmlElement el = node[name.ToString()];
            if (el != null)
            {
                return el.InnerText;
            }
            return null;
        }

        public static string GetAttribute(XmlNode node, object name)
        {
            return GetAttribute(node, name.ToString());
        }
        public static string GetAttribute(XmlNode node, string name)
        {
            XmlAttribute attribute = node.Attributes[name];

            if (attribute == null)
            {
                return null;
            }
            return attribute.Value;
        }

        public static string GetAttribute(XmlNode node, object name, string defaultString)
        {
            return GetAttribute(node, name.ToString(), defaultString);
        }

        public static string GetAttribute(XmlNode node, string name, string defaultString)
        {
            string attribute = GetAttribute(node, name);
            if (attribute == null)
            {
                attribute = defaultString;
            }
            return attribute;
        }

        public static string Merge(string baseXml, string updateXml)
        {
            XmlDocument xdBase = new XmlDocument();
            xdBase.LoadXml(baseXml);
            XmlDocument xdUpdate = new XmlDocument();
            xdUpdate.LoadXml(updateXml);

            return Merge(xdBase, xdUpdate.DocumentElement).OuterXml;
        }
        
        public static XmlNode Merge(XmlDocument xmlBaseDoc, XmlNode xmlUpdate)
        {
            return Merge(xmlBaseDoc.DocumentElement, xmlBaseDoc, xmlUpdate);
        }

        private static XmlNode Merge(XmlNode xmlBase, XmlDocument xmlBaseDoc, XmlNode xmlUpdate)
        {
            // The deep clone leaves xmlBaseDoc unchanged but still belongs to it, which is why
            // update attributes are imported into that document before appending.
            XmlNode xmlNewNode = xmlBase.CloneNode(true);
            // Only root attributes are merged; the update's children and element name are ignored.
            // Base <a x="1" y="2"/> with update <b y="9" z="3"/> gives <a x="1" y="9" z="3"/>.
            foreach (XmlAttribute xmlAtt in xmlUpdate.Attributes)
            {
                XmlAttribute xmlAttribute = xmlNewNode.Attributes[xmlAtt.Name];
                if (xmlAttribute == null)
                {
                    xmlNewNode.Attributes.Append(xmlBaseDoc.ImportNode(xmlAtt, false) as XmlAttribute);
                }
                else
                {
                    xmlAttribute.Value = xmlAtt.Value;
                }
            }
            return xmlNewNode;
        }
    }
}
