using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint;
using System.Collections;
using Microsoft.SharePoint.Utilities;
using System.Xml;
using System.Reflection;
using System.Collections.Specialized;
using PelteNix.SharePoint.ListFeatures.Elements;
using PelteNix.SharePoint.Helpers;
using PelteNix.Helpers;
namespace PelteNix.SharePoint.ListFeatures
{
	/// <summary>
	/// This class represents the abstract base instance of a Feature for Lists.
	/// A ListFeature instance is an actual instance because it is tied to a specific List, unlike <see cref="ListFeatureDefinition"/>.<br />
	/// Multiple ListFeature instances may share the same ListFeatureDefinition instance (factory pattern), but each one binds to a specific SPList instance.<br /><br />
	/// 
	/// Note that unlike normal SPFeatures, ListFeatures are NOT activated when their ParentList is activated or anything like that.
	/// It must be explicitly activated.
	/// Please check out the <see cref="ListFeature.IsActive"/> property and <see cref="ListFeature.Activate"/> and <see cref="ListFeature.Deactivate"/> methods for this.<br /><br />
	/// 
	/// In reality, ListFeatures are based on an SPFeature, however because multiple instances may exist for one SPFeature, this SPFeature cannot be activated for each instance all together.
	/// That is because Activating an SPFeature will provision certain elements, which would cause duplication if each Feature instance individually had to provision its own elements and therefore activate the SPFeature.
	/// Therefore, it may be best to activate all ListFeatures on the same SPList with the same SPFeature (because most of the times, they provision the same items or fields).
	/// In other words, the SPFeature must be activated when the FIRST ListFeature is activated, and the SPFeature must deactivate when the LAST Listfeature is deactivated.<br /><br />
	/// 
	/// Note that the term "definition" is used a lot.
	/// This doesn't necessarily mean that ListFeatureDefinition will hold the definitions of ListFeature instances, however, in this way that the ListFeatureDefinition wraps the actual SPFeature and adds
	/// custom logic and information about it, it defines what the ListFeature instances do.
	/// The ListFeature then instantiates the ListFeatureDefinition to know how it is to behave and to execute this logic.
	/// This is necessary because whereas multiple ListFeature instances may exist on one list (and multiple SPFeatures may exist on (and even in) the same list),
	/// one single SPFeature (and thus ListFeatureDefinition) shares the same definition.<br /><br />
	/// For example: Your InfoPath Form Approval feature wants its datasource part in the toolbar, therefore it must modify the Forms in all libraries, thus it must create and Activate ONE ListFeature instance for each.
	/// However, all ListFeature instances'  definition is the same, because they all share the same features and binding and can therefore share the same actions and custom logic to be executed on activation.
	/// In code terms: If the InfoPath Approval feature object has 4 instances for 4 libraries, they each share the same definition.
	/// If all 4 instances (by activation) provision a field, they may do so from one and the same ListFeatureDefinition instance object (factory pattern), however each instance must provision its own field after the other.
	/// In other words, each instance provisions exactly one time, and shares the memory instance from the definition.
	/// <br /><br />
	/// This class has a wide usage context. It can be used to create, delete, activate and deactivate ListFeature instances, but for a more convenient we suggest using <see cref="ListFeatureManager"/>.
	/// ListFeatureManager offers many convenience classes and stores the ListFeatures they create in memory for subsequent faster access.
	/// It certainly allows you to set and retrieve available ListFeatureDefinition instances (also referred to in some overloads as the "Feature Definition Map").
	/// In case you want to work with ListFeatureDefinitions, use <see cref="ListFeatureDefinitionManager"/> for a convenient API which caches previously instantiated definitions for faster data retrieval.
	/// If you're a hard core coder, ignore these convenience classes please, and feel free to dig in in the source code to integrate ListFeature instances straight into your classes :).<br />
	/// Do refer to this class in order to know what exactly these ListFeatureManager and ListFeatureDefinitionManager classes are actually doing with ListFeatures and ListFeatureDefinitions. Happy coding!.<br /><br />
	/// 
	/// Also, because this class represents an actual instance, it also takes care for elements that are provisioned for that specific instance, IF the ListFeatureDefinition allows it.
	/// To set any ListFeature instance specific settings, please inspect the properties and methods of the <see cref="PelteNix.SharePoint.ListFeatures.Elements.ListFeatureCustomActionElement"/> and <see cref="PelteNix.SharePoint.ListFeatures.Elements.ListFeatureDataViewWebPartElement"/> to name a few.
	/// Note: A lot of custom objects of your Feature are instance specific: new ListFeatureCustomActionElement().GetElementNode() is completely different as say, new ListFeatureWorkflowElement().GetElementNode().
	/// To keep track of these instance specific features and settings, this class also offers Tracking, by supplying them with a Tracker that has access to non-static data for that specific ListFeature.
	/// </summary>
	/// <remarks>
	/// This class usually needs a <see cref="ListFeatureDefinition"/> in order to retrieve some settings, because these properties are typed to the ListFeatureDefinition.
	/// </remarks>
	public class ListFeature
	{
		/// <summary>
		/// Represents the keys that this ListFeature has in the AllProperties property of the SPWeb object.
		/// This enumeration is used for getting and setting properties internally.
		/// </summary>
		public enum Keys
		{
			Title,
		}


		/// <summary>
		/// Built from the instance Guid and the parent list, so every stored key is scoped to this
		/// one instance on this one list; it is null until SetGuid runs.
		/// </summary>
		internal ListFeatureKeyManager KeyManager;

		/// <summary>
		/// Created after Definition is set, in both Instantiate and Create, so a new or loaded
		/// instance carries one; TrackerData reads it without a null check.
		/// </summary>
		internal ListFeatureTracker Tracker;

		private SPList parentList;
		private ListFeatureDefinition definition;
		private Guid id;
		private ListFeatureSettings settings;
		private ListFeatureElements listFeatureElements;

		/// <summary>
		/// The ID of this Feature, representing its actual SPFeature counterpart on the parent list.
		/// Each ListFeature instance may have multiple SPFeature counterparts on its ParentList (using Add Feature via InfoPath, for example).
		/// However, each instance has a GUID, which is permanently stored on that think (in its KeyManager actually).
		/// </summary>
		public Guid Id
		{
			get { return id; }
			protected set { id = value; }
		}

		/// <summary>
		/// The list to which this instance is bound.
		/// </summary>
		public SPList ParentList
		{
			get { return parentList; }
			protected set { parentList = value; }
		}

		/// <summary>
		/// The <see cref="ListFeatureDefinition"/> instance to which this instance is bound.
		/// </summary>
		public ListFeatureDefinition Definition
		{
			get { return definition; }
			protected set { definition = value; }
		}

		/// <summary>
		/// RETURNS: The data which this instance currently tracks.
		/// </summary>
		public string TrackerData
		{
			get { return Tracker.Data; }
		}

		/// <summary>
		/// The relative URL to the Settings page for this ListFeature instance.
		/// </summary>
		public string SettingsUrl
		{
			get
			{
				string strSettingsUrl = Definition.SettingsUrl;
				// Only a URL without a query string gets List and Feature appended; a definition
				// URL that already has '?' is returned as is, with no instance identifiers.
				if (strSettingsUrl.IndexOf('?') < 0)
				{
					strSettingsUrl = string.Format("{0}?List={1}&Feature={2}", strSettingsUrl, ParentList.ID, Id);
				}
				return strSettingsUrl;
			}
		}

		/// <summary>
		/// The relative URL of the Settings page, including the path to the site this instance belongs to.
		/// </summary>
		public string SettingsUrlRelative
		{
			// Joined with a single slash, so a SettingsUrl that starts with '/' yields a double
			// slash.
			get { return string.Format("{0}/{1}", ParentList.ParentWeb.Url, SettingsUrl); }
		}

		/// <summary>
		/// The absolute URL of the Settings page, including the root of the website on which this instance resides.
		/// </summary>
		public string SettingsUrlAbsolute
		{
			get { return SPUtility.GetFullUrl(ParentList.ParentWeb.Site,  SettingsUrlRelative); }
		}

		/// <summary>
		/// Retrieves the Title of this ListFeature, which may be overridden for this instance.
		/// </summary>
		/// <param name="ci">The culture info to grab the cultured title from. Default is <see cref="SPHelper.CurrentCultureInfo"/></param>
		/// <returns>Returns the title of this ListFeature. This may be overridden for this instance.</returns>
		public string GetTitle(System.Globalization.CultureInfo ci)
		{
			// A stored empty string counts as no custom title, so the definition's localized title
			// is used.
			string strTitle = GetPropertyValue("Title");
			if (string.IsNullOrEmpty(strTitle)) strTitle = Definition.GetTitle(ci);
			return strTitle;
		}

		/// <summary>
		/// Sets the Title of this ListFeature.
		/// This if the assigned title is the same as the default title dictated by the Definition, it is treated as if <see cref="ListFeature.HasCustomTitle"/> was set to false; In other words, when the custom title is nulled or is identical to the default title, the default title is used from then on.
		/// </summary>
		/// <param name="title"></param>
		public void SetTitle(string title)
		{
			// Null leaves the stored title untouched; it does not clear a custom title.
			if (title != null)
			{
				// Compared against the current culture's default only, so a title equal to another
				// culture's default is still stored as custom.
				if (title == Definition.FeatureDefinition.GetTitle(SPHelper.CurrentCultureInfo))
				{
					// If the title is identical to the Definition.Title, we simply delete the custom title.
					DeletePropertyValue("Title");
				}
				else
				{
					SetPropertyValue("Title", title);
				}
			}
		}

		/// <summary>
		/// RETURNS: [bool]true if this instance has a custom (localized) title, disregarding its default (<see cref="ListFeatureDefinition.GetTitle"/> for this instance.<br />
		/// If this returns false, GetTitle will return the default title as if it was executed by its definition.<br />
		/// GetTitle simply returns the custom title as defined by the ListFeature instance object, or otherwise returns the default as returned by GetTitle of its definition.
		/// </summary>
		public bool HasCustomTitle
		{
			get { return !string.IsNullOrEmpty(GetPropertyValue("Title")); }
		}

		/// <summary>
		/// Retrieves the <see cref="ListFeatureSettings"/> instance, which inspects the FeatureProperties and ListProperties of this instance, or ListFeatureDefinition, and grab all settings that are present on either SPFeature or SPList or both.
		/// </summary>
		public ListFeatureSettings Settings
		{
			get
			{
				// Built lazily once and then cached, so settings added to the definition after the
				// first read are not seen by this instance.
				if (settings == null) settings = ListFeatureSettings.Create(this);
				return settings;
			}
		}

		/// <summary>
		/// Iterates the ElementDefinionFile of the Binding to collect all <see cref="ListFeatureElement"/> derivatives.
		/// </summary>
		/// <returns>ListFeature Element Instances</returns>
		protected ListFeatureElements ConstructElementDefinitionCollection()
		{
			// Create ADFElementDefinition Collection container and set definition.

			ListFeatureElements elements = new ListFeatureElements(Definition);



			// Collect all ElementDefinition nodes from all binding.ElementDefinitionFile

			foreach (ListFeatureElementsFile file in Definition.ElementFileList)
				foreach (XmlNode xnElementDefinition in file.GetElementNodes())
					if (xnElementDefinition.NodeType == XmlNodeType.Element)
						elements.AddFromFeature(xnElementDefinition, file, this);

			return elements;
		}



		/// <summary>
		/// RETURNS: A list describing the various elements (for example: the ContentTypes) this ListFeatureDefinition provisions exactly and will attempt to provision on <see cref="Activate">activation</see>.
		/// </summary>
		/// <remarks>
		/// Each element is an individual element which may - in theory - actually be cast to its corresponding class, although such a cast is not advised. Be it ListFeatureCustomActionElement, ListFeatureFieldElement, etc.
		/// </remarks>
		public ListFeatureElements Elements
		{
			get
			{
				if (listFeatureElements == null)
					listFeatureElements = ConstructElementDefinitionCollection();
				return listFeatureElements;
			}
		}

		/// <summary>
		/// Lets elements that key data on the tracker move their stored references from oldData to
		/// the current tracker data.
		/// </summary>
		internal void UpdateTrackerDataReferences(string oldData)
		{
			// Check for all Elements that are IListFeatureTrackerReferencee, ask them to update their Tracker reference.
			List<ListFeatureElement> elements = Elements.Get();
			foreach (ListFeatureElement element in elements)
				if (element is IListFeatureTrackerReferencee)
				{
					IListFeatureTrackerReferencee trackerRef = element as IListFeatureTrackerReferencee;
					trackerRef.UpdateTrackerReference(this, oldData);
				}
			
		}

		private bool Instantiate(SPList list, Guid featureGuid)
		{
			SPWeb web = list.ParentWeb;
			bool rtnVal = Instantiate(list, featureGuid, web);
			// Disposes the web taken from list.ParentWeb after loading, so the list should not be
			// used for web access afterwards by this path.
			SPHelper.TryDisposeWeb(web);
			return rtnVal;
		}

		private bool Instantiate(SPList list, Guid featureGuid, SPWeb web)
		{
			ParentList = list;
			// The Guid and KeyManager must be set before any property read, because
			// GetPropertyValue builds keys from KeyManager.
			SetGuid(featureGuid);
			


			string strDefinitionGuid = GetPropertyValue("Definition");
			// An instance without a stored Definition key is treated as not existing, and the
			// public Instantiate overloads return null for it.
			if (string.IsNullOrEmpty(strDefinitionGuid)) return false;
			Definition = ListFeatureDefinition.Instantiate(web, new Guid(strDefinitionGuid));

			Tracker = PelteNix.SharePoint.ListFeatures.ListFeatureTracker.Instantiate(this);

			return true;
		}

		/// <summary>
		/// Sets the Guid of this ListFeature instance and its KeyManager (for SPWeb.AllProperties usage), so that it may retrieve its own properties.
		/// </summary>
		/// <param name="featureGuid"></param>
		protected void SetGuid(Guid featureGuid)
		{
			Id = featureGuid;
			KeyManager = new ListFeatureKeyManager(featureGuid, ParentList);
		}

		/// <summary>
		/// Copies each setting onto a same-named property of target by reflection; target needs a
		/// member for every setting name.
		/// </summary>
		public void Register(Object target)
		{
			WrapperObject targetManager = new WrapperObject(target);
			List<ListFeatureSetting> settings = Settings.Get();

			foreach (ListFeatureSetting setting in settings)
			{
				targetManager.SetProperty(setting.Name, setting.Value);
			}
		}

		protected internal bool Create(SPList list, ListFeatureDefinition definition, InitListFeature initListFeature)
		{
			ListFeatureEventReceiverProperties prop;
			// The adding event runs before any Guid or property exists, so receivers see only the
			// definition and list, and can cancel creation.
			definition.TriggerEvent(ListFeatureEventReceiverType.FeatureAdding, definition, list, out prop);
			if (prop.Cancel == false)
			{
				ParentList = list;
				SetGuid(Guid.NewGuid());


				// A null definition still reaches this point, after the adding event has been
				// raised with it; then nothing is stored and false is returned.
				if (definition != null)
				{
					Definition = definition;
					// Storing the definition Id is what later lets Instantiate and GetListFeatures
					// find this instance again.
					SetPropertyValue("Definition", Definition.Id.ToString());
					this.Tracker = ListFeatureTracker.Instantiate(this);

					if (initListFeature != null)
						initListFeature(this);

					Definition.TriggerEvent(ListFeatureEventReceiverType.FeatureAdded, this);
					return true;
				}
			}

            return false;
		}
		public void Delete()
		{
			ListFeatureEventReceiverProperties prop;
			Definition.TriggerEvent(ListFeatureEventReceiverType.FeatureRemoving, this, out prop);
			if (!prop.Cancel)
			{
				// Deactivate first so provisioned elements are removed while the instance's
				// properties, including Activated, still exist.
				Deactivate();


				// Removes every key under this instance's prefix, so the instance can no longer be
				// found or instantiated.
				DeleteAllPropertyValue(KeyManager);
				// Raised only when the instance is gone, not when removal was cancelled.
				Definition.TriggerEvent(ListFeatureEventReceiverType.FeatureRemoved, this);
			}
		}
		public void Activate()
		{
			if (!IsActive)
			{
				ListFeatureEventReceiverProperties prop;
				Definition.TriggerEvent(ListFeatureEventReceiverType.FeatureActivating, this, out prop);
				if (!prop.Cancel)
				{
					// Elements are provisioned before Activated is written; if provisioning
					// throws, the instance stays inactive.
					Elements.Provision(this);
					SetPropertyValue("Activated", true.ToString());
					Definition.TriggerEvent(ListFeatureEventReceiverType.FeatureActivated, this);
				}
			}
		}
		public void Deactivate()
		{
			if (this.IsActive)
			{
				ListFeatureEventReceiverProperties prop;
				Definition.TriggerEvent(ListFeatureEventReceiverType.FeatureDeactivating, this, out prop);
				if (!prop.Cancel)
				{
					Elements.Unprovision(this);
					SetPropertyValue("Activated", false.ToString());
					Definition.TriggerEvent(ListFeatureEventReceiverType.FeatureDeactivated, this);
				}
			}
		}
		public bool IsActive
		{
			get
			{
				// A missing definition makes every instance report inactive, regardless of the
				// stored flag.
				if (Definition.Exists)
				{
					string strActivated = GetPropertyValue("Activated");
					if(!string.IsNullOrEmpty(strActivated))
					{	
						// A stored value that does not parse as a boolean counts as inactive.
						return PelteNix.Helpers.Helper.GetBooleanOrDefault(strActivated, false);
					}
				}
				return false;
			}
		}

		public bool IsInstalled
		{
			get
			{

				if (KeyManager != null)
				{
					// True once SetGuid has run with a non-empty Guid; it does not read the
					// property store.
					return (Id != Guid.Empty);
				}
				return false;
			}
		}

		public static ListFeature Current
		{
			// Needs an HTTP request with a "Feature" query or form value and a list in SPContext;
			// it throws if either is missing or the value is not a Guid.
			get { return ListFeature.Instantiate(new Guid(System.Web.HttpContext.Current.Request["Feature"].ToString()), SPContext.Current.List); }
		}

		/// <summary>
		/// Instantiates a new <see cref="ListFeature"/> instance for the specified list, using the specified feature guid, which contains a definition (see <see cref="ListFeatureDefinition"/>.Id), which points to a <see cref="ListFeatureDefinitionFile"/> which defines how to instantiate a <see cref="ListFeatureDefinition"/>.
		/// </summary>
		/// <param name="guid">The ListFeature Guid which can identify this instance across sessions.</param>
		/// <param name="list">The List on which this instance resides.</param>
		/// <returns></returns>
		public static ListFeature Instantiate(Guid guid, SPList list)
		{
			ListFeature retVal = new ListFeature();
			if (retVal.Instantiate(list, guid))
				return retVal;
			return null;
		}

		/// <summary>
		/// Instantiates a new <see cref="ListFeature"/> instance for the specified list, using the specified feature guid, which contains a definition (see <see cref="ListFeatureDefinition"/>.Id), which points to a <see cref="ListFeatureDefinitionFile"/> which defines how to instantiate a <see cref="ListFeatureDefinition"/>.
		/// </summary>
		/// <param name="guid">The ListFeature Guid which can identify this instance across sessions.</param>
		/// <param name="list">The List on which this instance resides.</param>
		/// <param name="web">The web from which it was requested.</param>
		/// <returns></returns>
		public static ListFeature Instantiate(Guid guid, SPList list, SPWeb web)
		{
			ListFeature rtnVal = new ListFeature();
			if (rtnVal.Instantiate(list, guid, web))
				return rtnVal;
			return null;
		}

		/// <summary>
		/// Constructs a <see cref="ListFeature"/> instance from the specified SPWeb instance. Note that you should NEVER dispose of the SPWeb instance yourself, you may only Reinstantiate it, and let the Reinstantiate method handle the disposal.
		/// </summary>
		/// <param name="listFeature">The ListFeature from which to take the properties</param>
		/// <param name="web">The web to take the properties from, (or rather, for which to Reinstantiate).</param>
		/// <returns></returns>
		public static ListFeature Reinstantiate(ListFeature listFeature, SPWeb web)
		{
			if (listFeature != null)
				return ListFeature.Instantiate(listFeature.Id, web.Lists[listFeature.ParentList.ID], web);
			return null;
		}

		/// <summary>
		/// RETURNS: A list of ListFeature instances on the speicifed List.
		/// </summary>
		/// <param name="list">Only return ListFeatures on the specified List.</param>
		/// <returns>A list of ListFeature instances.</returns>
		public static List<ListFeature> GetListFeatures(SPList list)
		{
			List<ListFeature> newList = new List<ListFeature>();
			if (list != null)
			{
				SPWeb web = list.ParentWeb;
				List<string> guidStrings = new List<string>();

				List<string> keys = ListFeature.GetProperties(new ListFeatureKeyManager(list), web);
				keys.ForEach(delegate(string key)
				{
					// Stored keys begin with the 36-character Guid string, for example
					// "xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx_Title"; several keys per instance
					// collapse to one Guid here.
					string guid = key.Substring(0, 36);  // key is [Guid]_[something else].
					if (!guidStrings.Contains(guid))
						guidStrings.Add(guid);
					
				});


				guidStrings.ForEach(delegate(string guid)
				{
					// Guids whose Definition property is missing produce null and are dropped.
					ListFeature found = ListFeature.Instantiate(new Guid(guid), list, web);
					if(found != null)
						newList.Add(found);
					
				});
			}
			return newList;

		}

		/// <summary>
		/// RETURNS: A list of ListFeature instances for the specified ListFeatureDefinition on the speicifed List.
		/// </summary>
		/// <param name="definition">Only return ListFeatures that bind to this definition.</param>
		/// <param name="list">Only return ListFeatures on the specified List.</param>
		/// <returns>A list of ListFeature instances.</returns>
		public static List<ListFeature> GetListFeatures(SPList list, ListFeatureDefinition definition)
		{
			List<ListFeature> newList = new List<ListFeature>();
			if (list != null)
			{
				SPWeb web = list.ParentWeb;

				List<string> guidStrings = new List<string>();
				List<string> keys = ListFeature.GetProperties(new ListFeatureKeyManager(list), web);
				keys.ForEach(delegate(string key)
				{
					string guid = key.Substring(0, 36);
					if (!guidStrings.Contains(guid))
						guidStrings.Add(guid);
				});

				
				guidStrings.ForEach(delegate(string guid)
				{
					ListFeature found = Instantiate(new Guid(guid), list, web);
					if (found != null)
						if (found.Definition.Id == definition.Id)
							newList.Add(found);
						
				});
			}
			return newList;

		}

		/// <summary>
		/// RETURNS: A list of active ListFeature instances on the speicifed List.
		/// </summary>
		/// <param name="list">Only return ListFeatures on the specified List.</param>
		/// <returns>A list of ListFeature instances.</returns>
		public static List<ListFeature> GetActiveListFeatures(SPList list)
		{
			List<ListFeature> availableListFeatures = ListFeature.GetListFeatures(list);
			List<ListFeature> features = new List<ListFeature>();
			availableListFeatures.ForEach(delegate(ListFeature listFeature)
			{
				if (listFeature.IsActive)
				{
					features.Add(listFeature);
				}
			});
			return features;
		}
		/// <summary>
		/// RETURNS: A list of active ListFeature instances for the specified ListFeatureDefinition on the speicifed List.
		/// </summary>
		/// <param name="definition">Only return ListFeatures that bind to this definition.</param>
		/// <param name="list">Only return ListFeatures on the specified List.</param>
		/// <returns>A list of ListFeature instances.</returns>
		public static List<ListFeature> GetActiveListFeatures(SPList list, ListFeatureDefinition definition)
		{
			List<ListFeature> availableListFeatures = ListFeature.GetListFeatures(list, definition);
			List<ListFeature> features = new List<ListFeature>();
			availableListFeatures.ForEach(delegate(ListFeature listFeature)
			{
				if (listFeature.IsActive)
				{
					features.Add(listFeature);
				}
			});
			return features;
		}

		/// <summary>
		/// RETURNS: A list of inactive ListFeature instances.
		/// </summary>
		/// <param name="list">Only return ListFeatures on the specified List.</param>
		/// <returns>A list of ListFeature instances.</returns>
		public static List<ListFeature> GetInactiveListFeatures(SPList list)
		{
			List<ListFeature> availableListFeatures = ListFeature.GetListFeatures(list);
			List<ListFeature> features = new List<ListFeature>();
			availableListFeatures.ForEach(delegate(ListFeature listFeature)
			{
				if (!listFeature.IsActive)
				{
					features.Add(listFeature);
				}
			});
			return features;
		}
		/// <summary>
		/// RETURNS: A list of inactive ListFeature instances for the specified ListFeatureDefinition on the speicifed List.
		/// </summary>
		/// <param name="definition">Only return ListFeatures that bind to this definition.</param>
		/// <param name="list">Only return ListFeatures on the specified List.</param>
		/// <returns>A list of ListFeature instances.</returns>
		public static List<ListFeature> GetInactiveListFeatures(SPList list, ListFeatureDefinition definition)
		{
			List<ListFeature> availableListFeatures = ListFeature.GetListFeatures(list, definition);
			List<ListFeature> features = new List<ListFeature>();
			availableListFeatures.ForEach(delegate(ListFeature listFeature)
			{
				if (!listFeature.IsActive)
				{
					features.Add(listFeature);
				}
			});
			return features;
		}

		// Property store methods
		
		/// <summary>
		/// Overloads SetPropertyValue(string, string, SPWeb) way. key WILL always start with, and end with a dot because of the SPList ID and GUID ID. This dot is added by this function.
		/// </summary>
		/// <param name="key"></param>
		/// <param name="value"></param>
		public void SetPropertyValue(string key, string value)
		{
			// Each call writes to the database through Update, so setting several values costs one
			// web update each.
			SPWeb web = ParentList.ParentWeb;
			SetPropertyValue(KeyManager.GenerateKey(key), value, web);
		}
		/// <summary>
		/// Overloads GetPropertyValue(string, SPWeb) way. key WILL always start with, and end with a dot because of the SPList ID and GUID ID. This dot is added by this function.
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		public string GetPropertyValue(string key)
		{
			SPWeb web = ParentList.ParentWeb;
			return GetPropertyValue(KeyManager.GenerateKey(key), web);
		}
		/// <summary>
		/// Overloads DeletePropertyValue(string, SPWeb) way. key WILL always start with, and end with a dot because of the SPList ID and GUID ID. This dot is added by this function.
		/// </summary>
		/// <param name="key"></param>
		public void DeletePropertyValue(string key)
		{
			SPWeb web = ParentList.ParentWeb;
			DeletePropertyValue(KeyManager.GenerateKey(key), web);
		}

		/// <summary>
		/// Overloads SetPropertyValue(string, string, SPWeb) way. key WILL always start with, and end with a dot because of the SPList ID and GUID ID. This dot is added by this function.
		/// </summary>
		/// <param name="key"></param>
		/// <param name="value"></param>
		protected internal void SetPropertyValue(PelteNix.Helpers.KeyManager keyManager, string key, string value)
		{
			SPWeb web = ParentList.ParentWeb;
			SetPropertyValue(keyManager.GenerateKey(key), value, web);
		}
		/// <summary>
		/// Overloads GetPropertyValue(string, SPWeb) way. key WILL always start with, and end with a dot because of the SPList ID and GUID ID. This dot is added by this function.
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		protected internal string GetPropertyValue(PelteNix.Helpers.KeyManager keyManager, string key)
		{
			SPWeb web = ParentList.ParentWeb;
			return GetPropertyValue(keyManager.GenerateKey(key), web);
		}
		/// <summary>
		/// Overloads DeletePropertyValue(string, SPWeb) way. key WILL always start with, and end with a dot because of the SPList ID and GUID ID. This dot is added by this function.
		/// </summary>
		/// <param name="key"></param>
		protected internal void DeletePropertyValue(PelteNix.Helpers.KeyManager keyManager, string key)
		{
			SPWeb web = ParentList.ParentWeb;
			DeletePropertyValue(keyManager.GenerateKey(key), web);
		}

		protected internal void DeleteAllPropertyValue(PelteNix.Helpers.KeyManager keyManager)
		{
			SPWeb web = ParentList.ParentWeb;
			DeleteProperties(keyManager, web);
		}

		/// <summary>
		/// Forcefully reloads the properties by setting the private fields manually to null, making them reload from the database on next call.
		/// </summary>
		/// <param name="web"></param>
		protected internal static void Invalidate(SPWeb web)
		{
			WrapperObject wrapper = new WrapperObject(web);
			// Clears the web's cached property table through private fields, so the next
			// AllProperties read reloads from the database; this depends on those SharePoint field
			// names.
			wrapper.SetField("m_htProperties", null);
			wrapper.SetField("m_PropertyArray", null);
		}

		


		/// <summary>
		/// Stores a value associated with the specified key. This key WILL always start with, and end with a dot because of the SPList ID and GUID ID. This dot is added by this function.
		/// </summary>
		/// <param name="key"></param>
		/// <param name="value"></param>
		/// <param name="web"></param>
		protected internal static void SetPropertyValue(string key, string value, SPWeb web)
		{
			// Reload first so this write goes onto the current stored state rather than a stale
			// cached copy.
			Invalidate(web);
			web.AllProperties[key] = value;
			ListFeature.Update(web);
		}
		/// <summary>
		/// Retrieves the value associated with the specified key. This key WILL always start with, and end with a dot because of the SPList ID and GUID ID. This dot is added by this function.
		/// </summary>
		/// <param name="key"></param>
		/// <param name="web"></param>
		protected internal static string GetPropertyValue(string key, SPWeb web)
		{
			// Unlike the write path this does not invalidate, so it may return a cached value.
			object val = web.AllProperties[key];
			if (val == null)
				return null;
			else
				return val.ToString();
		}
		/// <summary>
		/// Removes a property from the collection. This key WILL always start with, and end with a dot because of the SPList ID and GUID ID. This dot is added by this function.
		/// </summary>
		/// <param name="key"></param>
		/// <param name="web"></param>
		protected internal static void DeletePropertyValue(string key, SPWeb web)
		{
			DeletePropertyValue(key, web, true);
		}
		/// <summary>
		/// Removes a property from the collection, immediately or not. This key WILL always start with, and end with a dot because of the SPList ID and GUID ID. This dot is added by this function.
		/// </summary>
		/// <param name="key"></param>
		/// <param name="web"></param>
		/// <param name="immediateUpdate"></param>
		protected internal static void DeletePropertyValue(string key, SPWeb web, bool immediateUpdate)
		{
			Invalidate(web);
			web.AllProperties.Remove(key);
			if (immediateUpdate) ListFeature.Update(web);
		}

		protected internal static List<string> GetProperties(PelteNix.Helpers.KeyManager manager, SPWeb web)
		{
			List<string> keys = new List<string>();

			foreach (DictionaryEntry entry in web.AllProperties)
			{
				string key = entry.Key.ToString();
				if (manager.IsValidKey(key))
				{
					// Returns the key with the manager's prefix removed, not the full stored key.
					keys.Add(manager.ExtractInternalName(key));
				}
			}
			return keys;
		}
		protected internal static void DeleteProperties(PelteNix.Helpers.KeyManager manager, SPWeb web)
		{

			// Matching keys are collected first because removing from AllProperties while
			// enumerating it would break the enumeration.
			List<string> keys = new List<string>();
			Invalidate(web);
			foreach (DictionaryEntry entry in web.AllProperties)
			{
				string key = entry.Key.ToString();
				if (manager.IsValidKey(key))
				{
					keys.Add(key);
				}
			}

			foreach (string key in keys)
				web.AllProperties.Remove(key);


			ListFeature.Update(web);
		}

		/// <summary>
		/// Updates the SPWeb instance in such a manner that all AllProperties work.
		/// This method does not make any use of the Invalidate method, which reloads the AllProperties using internal reflection. 
		/// This One Really Updates its properties to the database.
		/// </summary>
		/// <param name="web"></param>
		protected internal static void Update(SPWeb web)
		{
			// Unsafe updates are allowed only around this one Update call; if Update throws, the
			// flag stays true.
			web.AllowUnsafeUpdates = true;
			web.Update();					 
			web.AllowUnsafeUpdates = false;							   
		}


		public string GetFromCollection(object obj, NameValueCollection collection, RetrievalMethod retrievalMethod)
		{
			return collection[ConvertKey(obj, retrievalMethod)];
		}
		public string ConvertKey(object obj, RetrievalMethod retrievalMethod)
		{
			PelteNix.Helpers.KeyManager keyManager = null;

			if (retrievalMethod == RetrievalMethod.Unique)
				keyManager = KeyManager;
			else if (retrievalMethod == RetrievalMethod.Identity)
				keyManager = Definition.KeyManager;

			// Any other RetrievalMethod leaves keyManager null, and this line throws.
			return keyManager.GenerateKey(obj.ToString());
		} 
	}
}
