/*
 * Base for the parts of a list feature that are declared in XML, such as timer jobs, event
 * receivers and custom actions, each with its own Activate and Deactivate.
 * CreateAppropriateElementType picks the concrete class by the XML node's name from a shared,
 * lazily built table. It then wires in the XML definition, the feature definition and the elements
 * file, and optionally the feature instance. Defaults come from that XML, either from a child
 * element's text or from an attribute, rather than from the feature definition's stored
 * properties.
 */
namespace PelteNix.SharePoint.ListFeatures.Elements {
  using System;
  using System.Collections.Generic;
  using System.Diagnostics.CodeAnalysis;
  using System.Xml;
  using System.Threading;
  using Microsoft.SharePoint;

  public abstract class ListFeatureElement : ListFeatureObject {
    private ListFeatureElementsFile elementsFile;
    private XmlNode xmlDefinition;

    public ListFeatureElementsFile ElementsFile {
      get { return elementsFile; }
      set { elementsFile = value; }
    }

    public XmlNode XmlDefinition {
      get { return xmlDefinition; }
      internal set { this.xmlDefinition = value; }
    }

    public abstract void Activate(ListFeature listFeature);
    public abstract void Deactivate(ListFeature listFeature);
    public abstract bool Customizable { get; }

    static Dictionary<string, Type> s_dictElementTypes = null;
    public static Dictionary<string, Type> ElementTypesDict {
      get {
        EnsureElementTypeDict();
        return s_dictElementTypes;
      }
    }

    /// <summary>
    /// The XmlNode indexer returns the first child element with this name, so the default is that
    /// child's text; null means no such child, and GetElement then also returns null when nothing
    /// is stored.
    /// </summary>
    public override string GetDefaultElement(object name) {
      XmlElement el = this.XmlDefinition[name.ToString()];
      if (el != null) {
        return el.InnerText;
      }
      return null;
    }

    public string GetDefaultAttribute(object name) {
      return GetDefaultAttribute(name.ToString());
    }

    public string GetDefaultAttribute(string name) {
      var at = this.XmlDefinition.Attributes[name];
      if (at == null) {
        return null;
      } else {
        return at.Value;
      }
    }

    public string GetDefaultAttribute(object name, string defaultString) {
      return GetDefaultAttribute(name.ToString(), defaultString);
    }

    /// <summary>
    /// Only a missing attribute falls back to defaultString; an attribute that is present but empty
    /// returns the empty string.
    /// </summary>
    public string GetDefaultAttribute(string name, string defaultString) {
      var result = GetDefaultAttribute(name);
      if (result == null) {
        result = defaultString;
      }
      return result;
    }

    /// <summary>
    /// An unknown node name returns null instead of throwing. Each mapped type needs a public
    /// parameterless constructor for Activator.CreateInstance. XmlDefinition is assigned before
    /// FeatureDefinition, whose setter reads FullKey to build the identity key manager.
    /// </summary>
    public static ListFeatureElement CreateAppropriateElementType(XmlNode xnElementDefinition, ListFeatureDefinition featdef, ListFeatureElementsFile elementsFile) {
      ListFeatureElement result = null;
      var dict = ElementTypesDict;
      if (dict.ContainsKey(xnElementDefinition.Name)) {
        var type = dict[xnElementDefinition.Name];
        result = (ListFeatureElement)Activator.CreateInstance(type);
        result.XmlDefinition = xnElementDefinition;
        result.FeatureDefinition = featdef;
        result.ElementsFile = elementsFile;
      }
      return result;
    }

    /// <summary>
    /// Feature is set only on a non-null result, because its setter builds the unique key manager
    /// from feature.KeyManager.
    /// </summary>
    public static ListFeatureElement CreateAppropriateElementType(XmlNode xnElementDefinition, ListFeatureDefinition featureDefinition, ListFeatureElementsFile elementsFile, ListFeature feature) {
      ListFeatureElement result = CreateAppropriateElementType(xnElementDefinition, featureDefinition, elementsFile);
      if (result != null) {
        result.Feature = feature;
      }
      return result;
    }

    /// <summary>
    /// Adding two types with the same RootTag would make Add throw.
    /// </summary>
    static void EnsureElementTypeDict()
    {
      if (s_dictElementTypes == null) {

        var typeDict = new Dictionary<string, Type>();
        typeDict.Add(ListFeatureTimerJobElement.RootTag, typeof(ListFeatureTimerJobElement));
        typeDict.Add(ListFeatureEventsElement.RootTag, typeof(ListFeatureEventsElement));
        typeDict.Add(ListFeatureCustomActionElement.RootTag, typeof(ListFeatureCustomActionElement));

        // Threads racing here may each build a table, but CompareExchange stores only the first
        // one while the field is still null; the others are discarded, so every caller reads the
        // same dictionary.
        Interlocked.CompareExchange(ref s_dictElementTypes, typeDict, null);
      }
    }
  }
}
