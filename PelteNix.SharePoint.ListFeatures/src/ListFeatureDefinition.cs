/*
 * Wraps a SharePoint feature definition that carries the list feature marker property. When no
 * definition was found, it holds only a GUID; Exists is then false and most members return
 * defaults. Static Instantiate methods search the features activated on the site collection and
 * the web. Instance members read feature properties through keys produced by the KeyManager,
 * including the settings URL, the multiple-instance flag and the event receiver type names.
 * Element files, elements, settings and the namespace manager are each built on first use and then
 * cached. TriggerEvent runs every configured receiver against one shared properties object and
 * turns a cancel that has a message into an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.SharePoint;
using PelteNix.Helpers;
using System.Globalization;
using Microsoft.SharePoint.Administration;
using PelteNix.SharePoint.Helpers;
using PelteNix.SharePoint.ListFeatures.Elements;
using System.Xml;
using System.IO;

namespace PelteNix.SharePoint.ListFeatures
{
    /// <summary>
    /// Provides a class for dealing with feature definitions that have certain list feature properties.
    /// </summary>
    public class ListFeatureDefinition
    {
        #region Variables
        /// <summary>
        /// Kept apart from featureDefinition so that Id works even when no definition was found.
        /// </summary>
        private Guid featureDefinitionId;
        private SPFeatureDefinition featureDefinition;
        /// <summary>
        /// Turns short property names used here, such as "SettingsUrl", into the full property keys
        /// looked up on the definition.
        /// </summary>
        internal LFDKeyManager KeyManager;
        /// <summary>
        /// Null until ElementFileList is first read; afterwards it holds only manifests inside the
        /// feature folder.
        /// </summary>
        private List<ListFeatureElementsFile> elementFileList;
        private ListFeatureSettings settings;
        /// <summary>
        /// Built once by the Elements property. Later changes to the manifest files are not seen by
        /// this object.
        /// </summary>
        private ListFeatureElements listFeatureElements;
        private XmlNamespaceManager m_nsmgr;
        #endregion

        /// <summary>
        /// Object can't be initialized directly, but before returned it first looks if the Feature Definition is activated. And that it's a list feature definition.
        /// </summary>
        /// <param name="featureDefinitionId"></param>
        protected ListFeatureDefinition(Guid featureDefinitionId)
        {
            // Used by Instantiate(SPWeb, Guid) when no matching definition is active, so
            // FeatureDefinition stays null and Exists is false.
            this.featureDefinitionId = featureDefinitionId;
            this.KeyManager = new LFDKeyManager();
        }

        /// <summary>
        /// Object can't be initialized directly, but before returned it first looks if the Feature Definition is activated. And that it's a list feature definition.
        /// </summary>
        protected ListFeatureDefinition(SPFeatureDefinition featureDefinition)
        {
            // Callers in this class pass only definitions that IsListFeatureDefinition accepted.
            this.FeatureDefinition = featureDefinition;
            this.featureDefinitionId = featureDefinition.Id;
            this.KeyManager = new LFDKeyManager();
        }
        #region Elements
        public List<ListFeatureElementsFile> ElementFileList
        {
            get
            {
                EnsureElementFileList();
                return this.elementFileList;
            }
        }

        protected void EnsureElementFileList()
        {
            if (this.elementFileList == null)
            {
                List<ListFeatureElementsFile> elementFileList = new List<ListFeatureElementsFile>();
                // Without a definition the list stays empty, and that empty list is cached as
                // well.
                if (this.Exists)
                {
                    //Get the ElementManifests
                    string ns = "wss:";
                    // Selects the ElementFile children of ElementManifests under the definition
                    // root. NamespaceManager maps the "wss" prefix to the SharePoint namespace, so
                    // entries in any other namespace are not found.
                    string xpath = ns + "ElementManifests/" + ns + "ElementFile";

                    XmlElement root = (XmlElement)FeatureDefinition.GetXmlDefinition(SPHelper.CurrentCultureInfo);
                    XmlNodeList elementManifestNodes = root.SelectNodes(xpath, NamespaceManager);
                    ListFeatureElementsFile file;
                    foreach (XmlNode elementFileNode in elementManifestNodes)
                    {
                        // Entries without a Location attribute are skipped.
                        string fileLocation = XmlHelper.GetAttribute(elementFileNode, "Location");
                        if (!string.IsNullOrEmpty(fileLocation))
                        {
                            string absolutefileLocation = FeatureRelativeToAbsolutePath(fileLocation);
                            string featurePath = FeatureRelativeToAbsolutePath(null);
                            // Only files whose absolute path lies under the feature root folder
                            // are kept, as judged by UrlPath.IsPathSubsumed. The root is the path
                            // returned for a null relative path.
                            if (PelteNix.Helpers.UrlPath.IsPathSubsumed(absolutefileLocation, featurePath))
                            {
                                // The relative Location is stored; ListFeatureElementsFile
                                // resolves it again when loading.
                                file = new ListFeatureElementsFile(this, fileLocation);
                                elementFileList.Add(file);
                            }
                        }
                    }
                }
                this.elementFileList = elementFileList;
            }
        }
        #endregion

        #region Properties
        public SPFeatureDefinition FeatureDefinition
        {
            get
            {
                return featureDefinition;
            }
            protected set
            {
                featureDefinition = value;
            }
        }

        public bool Exists
        {
            get
            {
                return FeatureDefinition != null;
            }
        }

        /// <summary>
        /// Returns the settings URL, which you can set in the FeatureProperty named SettingsUrl. The default value is "_layouts/ManageListFeatureSettings.aspx"
        /// </summary>
        public string SettingsUrl
        {
            get
            {
                if (Exists)
                {
                    // An empty property value counts as unset, so the default below is used.
                    string settingsUrl = GetPropertyValue("SettingsUrl");
                    if (!string.IsNullOrEmpty(settingsUrl))
                        return settingsUrl;
                }
                // Also returned when no definition exists.
                return "_layouts/ManageListFeatureSettings.aspx";
            }
        }

        /// <summary>
        /// Returns a boolean indicating whether or not the ListFeatureDefinition allows multiple instances using the FeatureProperty AllowMultipleInstances. Default value is true.
        /// </summary>
        public bool AllowMultipleInstances
        {
            get
            {
                // GetPropertyValue gives null when the property or the definition is missing; true
                // is passed as the default for that case.
                return Helper.GetBooleanOrDefault(GetPropertyValue("AllowMultipleInstances"), true);
            }
        }

        /// <summary>
        /// Returns the manage URL that will be used when defining the Manage Action for the ListFeatures Manager.
        /// </summary>
        public string ManageUrl
        {
            get
            {
                return "_layouts/ManageListFeatures.aspx";
            }
        }
        #endregion

        protected internal void TriggerEvent(ListFeatureEventReceiverType eventReceiverType, ListFeature feature)
        {
            TriggerEvent(eventReceiverType, new ListFeatureEventReceiverProperties(feature));
        }
        /// <summary>
        /// The overloads with an out parameter hand the properties object to the caller. This lets
        /// the caller read values set by receivers, such as Cancel without a message, which does
        /// not throw.
        /// </summary>
        protected internal void TriggerEvent(ListFeatureEventReceiverType eventReceiverType, ListFeature feature, out ListFeatureEventReceiverProperties properties)
        {
            properties = new ListFeatureEventReceiverProperties(feature);
            TriggerEvent(eventReceiverType, properties);
        }

        protected internal void TriggerEvent(ListFeatureEventReceiverType eventReceiverType, ListFeatureDefinition definition, SPList list)
        {
            TriggerEvent(eventReceiverType, new ListFeatureEventReceiverProperties(definition, list));
        }
        protected internal void TriggerEvent(ListFeatureEventReceiverType eventReceiverType, ListFeatureDefinition definition, SPList list, out ListFeatureEventReceiverProperties properties)
        {
            properties = new ListFeatureEventReceiverProperties(definition, list);
            TriggerEvent(eventReceiverType, properties);
        }

        private void TriggerEvent(ListFeatureEventReceiverType eventReceiverType, ListFeatureEventReceiverProperties properties)
        {
            // Every property whose name starts with the generated "EventReceivers" key counts, so
            // one definition can list several receivers. Each value is a type string given to
            // WrapperObject.InstantiateObject.
            List<string> eventReceivers = GetPropertyValues("EventReceivers");
            foreach (string eventReceiverStr in eventReceivers)
            {
                // Any exception from creating or running a receiver is caught and ignored. Later
                // receivers still run, and a failure does not cancel the event.
                try
                {
                    // A new receiver object is created for every call.
                    ListFeatureEventReceiver eventReceiver = WrapperObject.InstantiateObject<ListFeatureEventReceiver>(eventReceiverStr);
                    switch (eventReceiverType)
                    {
                        case ListFeatureEventReceiverType.FeatureAdded:
                            eventReceiver.FeatureAdded(properties);
                            break;
                        case ListFeatureEventReceiverType.FeatureAdding:
                            eventReceiver.FeatureAdding(properties);
                            break;
                        case ListFeatureEventReceiverType.FeatureRemoving:
                            eventReceiver.FeatureRemoving(properties);
                            break;
                        case ListFeatureEventReceiverType.FeatureRemoved:
                            eventReceiver.FeatureRemoved(properties);
                            break;
                        case ListFeatureEventReceiverType.FeatureActivated:
                            eventReceiver.FeatureActivated(properties);
                            break;
                        case ListFeatureEventReceiverType.FeatureActivating:
                            eventReceiver.FeatureActivating(properties);
                            break;
                        case ListFeatureEventReceiverType.FeatureDeactivated:
                            eventReceiver.FeatureDeactivated(properties);
                            break;
                        case ListFeatureEventReceiverType.FeatureDeactivating:
                            eventReceiver.FeatureDeactivating(properties);
                            break;
                    }
                }
                catch { }
            }

            // Checked once, after all receivers have run on the shared properties object, so only
            // the final Cancel state counts. Cancel with an empty message does not throw.
            if (properties.Cancel && !string.IsNullOrEmpty(properties.CancelMessage))
                throw new Exception(properties.CancelMessage);
        }

        #region Properties
        public Guid Id
        {
            get
            {
                return featureDefinitionId;
            }
        }

        public string Version
        {
            get
            {
                if (Exists)
                {
                    // An empty string stands for a missing definition.
                    return this.featureDefinition.Version.ToString();
                }
                else
                {
                    return string.Empty;
                }
            }
        }
        #endregion

        public string GetTitle(CultureInfo ci)
        {
            if (Exists)
            {
                // Falls back to the SharePoint resource "UntitledFeature" when there is no
                // definition or the title is empty.
                string returnValue = featureDefinition.GetTitle(ci);
                if (!string.IsNullOrEmpty(returnValue))
                    return returnValue;
            }
            return SPResource.GetString("UntitledFeature");
        }

        public string GetDescription(CultureInfo ci)
        {
            // For a missing definition, returns the "ListFeaturesErrorNotInstalled" text from the
            // global resource file "lf", formatted with the GUID as {0}.
            if (Exists)
                return featureDefinition.GetDescription(ci);
            else
                return string.Format(System.Web.HttpContext.GetGlobalResourceObject("lf", "ListFeaturesErrorNotInstalled").ToString(), featureDefinitionId);
        }

        public string GetImageAltText(CultureInfo ci)
        {
            if (Exists)
                return featureDefinition.GetImageAltText(ci);
            else
                return string.Empty;
        }

        public string GetImageUrl(CultureInfo ci)
        {
            if (Exists)
            {
                string returnValue = featureDefinition.GetImageUrl(ci);
                if (!string.IsNullOrEmpty(returnValue))
                    return returnValue;
            }
            // Also used when the definition returns an empty image URL.
            return "GenericFeature.gif";
        }

        /// <summary>
        /// Returns the settings of the feature.
        /// </summary>
        public ListFeatureSettings Settings
        {
            get
            {
                if (settings == null)
                {
                    // Created once per object and reused on later reads.
                    settings = ListFeatureSettings.Create(this);
                }
                return this.settings;
            }
        }

        protected ListFeatureElements BuildElements()
        {
            // Reads every manifest from disk; the Elements property calls this once per object.
            ListFeatureElements returnValue = new ListFeatureElements(this);
            foreach (ListFeatureElementsFile elementFile in this.ElementFileList)
            {
                foreach (XmlNode node in elementFile.GetElementNodes())
                {
                    // Skips non-element children, such as comments, whitespace and text, that
                    // ChildNodes also returns.
                    if (node.NodeType == XmlNodeType.Element)
                    {
                        // Each element node is passed together with the manifest it came from.
                        returnValue.AddFromXml(node, elementFile);
                    }
                }
            }
            return returnValue;
        }

        public ListFeatureElements Elements
        {
            get
            {
                if (listFeatureElements == null)
                {
                    listFeatureElements = BuildElements();
                }
                return listFeatureElements;
            }
        }

        public bool HasCustomizableElements
        {
            get
            {
                bool customizable = false;
                List<ListFeatureElement> elements = this.Elements.Get();
                // The loop body is empty. The third clause ORs element i into customizable before
                // advancing, and the condition stops once it is true. Example: flags false, true,
                // false stop after index 1, so the third is never read. An empty list gives false.
                for (int i = 0; i < elements.Count && !customizable; customizable |= elements[i].Customizable, i++) ;

                return customizable;
            }
        }

        public ListFeature AddTo(SPList list)
        {
            ListFeature returnValue = new ListFeature();
            // Null when Create reports failure.
            if (returnValue.Create(list, this, null))
                return returnValue;
            else
                return null;
        }

        /// <summary>
        /// This method should only be called from InstallListFeature.aspx. Please use the AddTo method.
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public ListFeature AddTo(SPList list, InitListFeature initListFeature)
        {
            ListFeature returnValue = new ListFeature();
            // Same as AddTo(SPList), but the initListFeature value is passed to Create.
            if (returnValue.Create(list, this, initListFeature))
                return returnValue;
            else
                return null;
        }

        public bool CanBeAddedTo(SPList list)
        {
            // The list's existing instances are counted only when multiple instances are not
            // allowed; the result is then true only when the count is 0.
            return AllowMultipleInstances || ListFeature.GetListFeatures(list, this).Count == 0;
        }

        /// <summary>
        /// Returns the ListFeatureDefinition where this page lives in.
        /// </summary>
        public static ListFeatureDefinition Current
        {
            get
            {
                // Precondition: the request carries a "Feature" value that Guid can parse.
                // Otherwise the ToString call on null or the Guid constructor throws. The result
                // is never null.
                return Instantiate(SPContext.Current.Web, new Guid(System.Web.HttpContext.Current.Request["Feature"].ToString()));
            }
        }

        /// <summary>
        /// Returns a ListFeatureDefinition based on the corresponding SPFeatureDefinition.
        /// </summary>
        public static ListFeatureDefinition Instantiate(SPFeatureDefinition feature)
        {
            // Returns null for a null definition or one without the marker property.
            if (feature != null && IsListFeatureDefinition(feature))
            {
                return new ListFeatureDefinition(feature);
            }
            return null;
        }

        /// <summary>
        /// Returns a ListFeatureDefinition based on the Guid of a Feature installed at site level.
        /// </summary>
        public static ListFeatureDefinition Instantiate(Guid guid)
        {
            return Instantiate(SPContext.Current.Web, guid);
        }

        /// <summary>
        /// Returns a ListFeatureDefinition based on the Guid of a Feature installed at site level.
        /// </summary>
        public static ListFeatureDefinition Instantiate(SPWeb web, Guid guid)
        {
            // The first active feature with this id that carries the marker wins. Site collection
            // features are searched before web features.
            List<SPFeatureDefinition> featureDefinitions = GetFeatureDefinitions(web);
            foreach (SPFeatureDefinition feature in featureDefinitions)
            {
                if (feature.Id == guid && IsListFeatureDefinition(feature))
                {
                    return new ListFeatureDefinition(feature);
                }
            }
            // Reached when nothing matched. The result has Exists false, so this method never
            // returns null.
            return new ListFeatureDefinition(guid);
        }

        /// <summary>
        /// Returns a list of all ListFeatureDefinitions
        /// </summary>
        /// <returns></returns>
        public static List<ListFeatureDefinition> GetListFeaturesDefinitions(SPWeb web)
        {
            List<SPFeatureDefinition> featureDefinitions = GetFeatureDefinitions(web);
            List<ListFeatureDefinition> listFeatureDefinitions = new List<ListFeatureDefinition>();
            foreach (SPFeatureDefinition featureDefinition in featureDefinitions)
            {
                // Instantiate drops definitions without the marker property.
                ListFeatureDefinition instance = ListFeatureDefinition.Instantiate(featureDefinition);
                if (instance != null)
                {
                    listFeatureDefinitions.Add(instance);
                }
            }
            return listFeatureDefinitions;
        }

        /// <summary>
        /// Get a list related to all Features installed at site level.
        /// </summary>
        public static List<SPFeatureDefinition> GetFeatureDefinitions(SPWeb web)
        {
            List<SPFeatureDefinition> returnValue = new List<SPFeatureDefinition>();
            // Only features activated on this site collection and this web are listed, not every
            // installed definition. Entries whose Definition is null are skipped, and site
            // collection features come first.
            foreach (SPFeature feature in web.Site.Features)
            {
                if (feature.Definition != null)
                {
                    returnValue.Add(feature.Definition);
                }
            }
            foreach (SPFeature feature in web.Features)
            {
                if (feature.Definition != null)
                {
                    returnValue.Add(feature.Definition);
                }
            }
            return returnValue;
        }

        public static bool IsListFeatureDefinition(SPFeatureDefinition feature)
        {
            // The marker is the presence of the property named KEY_FEATURE, whatever its value.
            // The feature must not be null.
            return feature.Properties[LFDKeyManager.KEY_FEATURE] != null;
        }

        /// <summary>
        /// Gets the property value from the Feature Definition
        /// </summary>
        public string GetPropertyValue(string key)
        {
            return GetPropertyValue(KeyManager, key);
        }

        /// <summary>
        /// Gets the property value from the Feature Definition
        /// </summary>
        protected internal string GetPropertyValue(PelteNix.Helpers.KeyManager keyManager, string key)
        {
            // The short key passes through keyManager.GenerateKey before the lookup.
            return ListFeatureDefinition.GetPropertyValue(keyManager.GenerateKey(key), this.FeatureDefinition);
        }


        /// <summary>
        /// Gets the property value from the SPFeatureDefinition
        /// </summary>
        protected internal static string GetPropertyValue(string key, SPFeatureDefinition featureDefinition)
        {
            // A definition that does not exist has no properties, as in GetPropertyValues.
            SPFeatureProperty property = featureDefinition == null ? null : featureDefinition.Properties[key];
            // A present property may still hold an empty value. SettingsUrl treats that the same
            // as missing.
            if (property == null)
                return null;
            else
                return property.Value;
        }

        /// <summary>
        /// Gets all property values from the Feature Definitions whose keys start with the startKey
        /// </summary>
        public List<string> GetPropertyValues(string startKey)
        {
            return GetPropertyValues(KeyManager, startKey);
        }

        /// <summary>
        /// Gets all property values from the Feature Definitions whose keys start with the startKey
        /// </summary>
        protected internal List<string> GetPropertyValues(PelteNix.Helpers.KeyManager keyManager, string startKey)
        {
            // The start key also passes through keyManager.GenerateKey, so it is a prefix of full
            // property names.
            return ListFeatureDefinition.GetPropertyValues(keyManager.GenerateKey(startKey), this.FeatureDefinition);
        }

        /// <summary>
        /// Gets all property values from the SPFeatureDefinition whose keys start with the startKey
        /// </summary>
        protected internal static List<string> GetPropertyValues(string startKey, SPFeatureDefinition featureDefinition)
        {
            List<string> values = new List<string>();
            if (featureDefinition != null)
            {
                // Properties are walked by index, so values come back in collection order.
                for (int i = 0; i < featureDefinition.Properties.Count; i++)
                {
                    SPFeatureProperty property = featureDefinition.Properties[i] as SPFeatureProperty;
                    // Prefix match: names that begin with the start key and differ only in a
                    // suffix, such as 1 and 2, give two values.
                    if (property.Name.StartsWith(startKey))
                        values.Add(property.Value);
                }
            }
            return values;
        }

        /// <summary>
        /// Needs an existing definition, since RootDirectory is read first. A null or empty path
        /// returns the root itself. Otherwise "Elements.xml" becomes the root, the platform
        /// separator, then "Elements.xml".
        /// </summary>
        public string FeatureRelativeToAbsolutePath(string pathRelative)
        {
            string root = FeatureDefinition.RootDirectory;
            if (string.IsNullOrEmpty(pathRelative))
                return root;
            else
                return root + Path.DirectorySeparatorChar + pathRelative;
        }

        #region Namespace Management
        protected XmlNamespaceManager NamespaceManager
        {
            get
            {
                // Built once; the "wss" prefix registered here must match the prefix used in the
                // XPath in EnsureElementFileList.
                if (this.m_nsmgr == null)
                {
                    XmlNameTable nameTable = new NameTable();
                    XmlNamespaceManager nsmgr = new XmlNamespaceManager(nameTable);
                    nsmgr.AddNamespace("wss", "http://schemas.microsoft.com/sharepoint/");
                    this.m_nsmgr = nsmgr;
                }
                return this.m_nsmgr;
            }
        }
        #endregion
    }
}
