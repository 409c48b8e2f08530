/*
 * Loads one element manifest of a list feature definition from disk on each call, resolving its
 * path through the parent definition, and returns the children of an Elements root.
 */
using System.Web;
using System.Xml;
using PelteNix.SharePoint.Helpers;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint;
using System.Xml.XPath;

namespace PelteNix.SharePoint.ListFeatures.Elements
{
    public class ListFeatureElementsFile
    {
        internal const string m_tagElements = "Elements";

        ListFeatureDefinition featdefParent;
        string pathElementXml;

        internal ListFeatureElementsFile(ListFeatureDefinition featdefParent, string pathElementXml)
        {
            this.pathElementXml = pathElementXml;
            this.featdefParent = featdefParent;
        }

        public XmlNodeList GetElementNodes()
        {
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, external resources such as DTDs referenced by the manifest are not
            // fetched while loading.
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(this.FullPath);
            if (xmlDoc != null)
            {
                XmlNode root = xmlDoc.DocumentElement;
                // A root with any other name yields null. The returned children can include
                // comments and whitespace as well as elements.
                if (root.Name == m_tagElements)
                    return root.ChildNodes;
            }
            return null;
        }

        public string FullPath
        {
            get
            {
                // Resolved again on each read from the relative Location stored at construction.
                return featdefParent.FeatureRelativeToAbsolutePath(pathElementXml);
            }
        }
    }
}
