// Stand-in for SharePoint: feature definitions read from the hive's feature.xml files, and activated features.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;

namespace Microsoft.SharePoint
{
    public class SPFeatureDefinition
    {
        private readonly XmlDocument document = new XmlDocument();
        private readonly string rootDirectory;
        private readonly SPFeaturePropertyCollection properties = new SPFeaturePropertyCollection();

        internal SPFeatureDefinition(string featureXmlPath)
        {
            document.Load(featureXmlPath);
            rootDirectory = Path.GetDirectoryName(Path.GetFullPath(featureXmlPath));
            XmlNamespaceManager ns = new XmlNamespaceManager(document.NameTable);
            ns.AddNamespace("wss", "http://schemas.microsoft.com/sharepoint/");
            foreach (XmlElement property in document.DocumentElement.SelectNodes("wss:Properties/wss:Property", ns))
                properties.Add(new SPFeatureProperty(property.GetAttribute("Key"), property.GetAttribute("Value")));
        }

        private string Attribute(string name) { return document.DocumentElement.GetAttribute(name); }

        public Guid Id { get { return new Guid(Attribute("Id")); } }
        public Version Version { get { return string.IsNullOrEmpty(Attribute("Version")) ? new Version(0, 0, 0, 0) : new Version(Attribute("Version")); } }
        public string RootDirectory { get { return rootDirectory; } }
        public SPFeaturePropertyCollection Properties { get { return properties; } }
        internal string ReceiverAssembly { get { return Attribute("ReceiverAssembly"); } }
        internal string ReceiverClass { get { return Attribute("ReceiverClass"); } }

        /// <summary>
        /// The culture is ignored and the raw attribute is returned, so a $Resources token is not
        /// resolved as SharePoint would resolve it for that culture.
        /// </summary>
        public string GetTitle(CultureInfo culture) { return Attribute("Title"); }
        public string GetDescription(CultureInfo culture) { return Attribute("Description"); }
        public string GetImageUrl(CultureInfo culture) { return Attribute("ImageUrl"); }
        public string GetImageAltText(CultureInfo culture) { return Attribute("ImageUrlAltText"); }
        public XmlNode GetXmlDefinition(CultureInfo culture) { return document.DocumentElement.CloneNode(true); }

        /// <summary>The feature receiver named by ReceiverAssembly/ReceiverClass, or null.</summary>
        internal SPFeatureReceiver CreateReceiver()
        {
            if (string.IsNullOrEmpty(ReceiverAssembly) || string.IsNullOrEmpty(ReceiverClass)) return null;
            Type type = Assembly.Load(ReceiverAssembly).GetType(ReceiverClass, true);
            return (SPFeatureReceiver)Activator.CreateInstance(type);
        }
    }

    public class SPFeatureProperty
    {
        private readonly string name, value;
        internal SPFeatureProperty(string name, string value) { this.name = name; this.value = value; }
        public string Name { get { return name; } }
        public string Value { get { return value; } }
    }

    public class SPFeaturePropertyCollection : IEnumerable
    {
        private readonly List<SPFeatureProperty> properties = new List<SPFeatureProperty>();

        internal void Add(SPFeatureProperty property) { properties.Add(property); }

        public int Count { get { return properties.Count; } }
        public object this[int index] { get { return properties[index]; } }
        public SPFeatureProperty this[string key] { get { return properties.Find(p => p.Name == key); } }
        public IEnumerator GetEnumerator() { return properties.GetEnumerator(); }
    }

    public class SPFeature
    {
        private readonly FeatureData data;
        internal SPFeature(FeatureData data) { this.data = data; }
        public SPFeatureDefinition Definition { get { return data.Definition; } }
    }

    public class SPFeatureCollection : IEnumerable
    {
        private readonly List<FeatureData> features;

        internal SPFeatureCollection(List<FeatureData> features) { this.features = features; }

        public IEnumerator GetEnumerator()
        {
            List<FeatureData> copy;
            lock (FarmStore.Lock) copy = new List<FeatureData>(features);
            foreach (FeatureData feature in copy) yield return new SPFeature(feature);
        }

        /// <summary>Activates a feature of the hive here, running its receiver.</summary>
        public SPFeature Add(Guid featureId)
        {
            SPFeatureDefinition definition = FarmStore.FindFeatureDefinition(featureId);
            if (definition == null) throw new SPException("Feature " + featureId + " is not installed in this farm.");
            FeatureData data;
            lock (FarmStore.Lock)
            {
                data = features.Find(f => f.Definition.Id == featureId);
                // An already active feature is returned again without running its receiver, where
                // SharePoint's Add throws because the feature is already activated.
                if (data != null) return new SPFeature(data);
                data = new FeatureData { Definition = definition };
                features.Add(data);
            }
            SPFeatureReceiver receiver = definition.CreateReceiver();
            if (receiver != null)
                receiver.FeatureActivated(new SPFeatureReceiverProperties());
            return new SPFeature(data);
        }
    }

    public abstract class SPFeatureReceiver
    {
        public abstract void FeatureActivated(SPFeatureReceiverProperties properties);
        public abstract void FeatureDeactivating(SPFeatureReceiverProperties properties);
        public abstract void FeatureInstalled(SPFeatureReceiverProperties properties);
        public abstract void FeatureUninstalling(SPFeatureReceiverProperties properties);
    }

    public class SPFeatureReceiverProperties
    {
        internal SPFeatureReceiverProperties() { }
    }
}
