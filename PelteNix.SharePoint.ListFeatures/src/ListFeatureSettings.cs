using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint;
namespace PelteNix.SharePoint.ListFeatures
{
	/// <summary>
	/// Defines a set of settings, applicable to either a ListFeature or a ListFeatureDefinition
	/// </summary>
	public class ListFeatureSettings : ListFeatureObject
	{
		private Dictionary<string, ListFeatureSetting> settings;

		public ListFeatureSettings()
		{
			settings = new Dictionary<string, ListFeatureSetting>();
		}

		/// <summary>
		/// Creates a list of default values, using the specified SPFeatureDefinition. If any SPFeature can be found with the Properties, but one of those properties does not exist in the SPList.AllProperties collection (which is the whole purpose), they will still be returned and added to this collection upon creation.
		/// Hence each setting's Value (<see cref="ListFeatureSetting.Value"/>) property still points to <see cref="ListFeatureSetting.DefaultValue"/>, which is what the SPFeatureDefinition suggests.
		/// </summary>
		/// <returns></returns>
		public static ListFeatureSettings Create(ListFeatureDefinition definition)
		{
			ListFeatureSettings lfs = new ListFeatureSettings();
			lfs.FeatureDefinition = definition;

			if (definition.Exists)
			{
				SPFeaturePropertyCollection listFeaturePropertyCollection = definition.FeatureDefinition.Properties;
				foreach (SPFeatureProperty property in listFeaturePropertyCollection)
				{
					string key = property.Name;
					// Only feature properties under the identity prefix are settings; other
					// feature properties are ignored.
					if (lfs.IdentityKeyManager.IsValidKey(key))
					{
						// Remove prefix with dot
						string strippedKey = lfs.IdentityKeyManager.ExtractInternalName(key);

						// Add if not exists
						if (!lfs.Contains(strippedKey))
							lfs.Add(strippedKey, definition);
					}
				}
			}

			return lfs;
		}

		/// <summary>
		/// Creates a list of settings stored on the database, using the SPList.AllProperties indication. It will return all settings, but each value will only point to the value stored, or to the default value as dictated by SPFeatureDefinition.
		/// </summary>
		/// <returns></returns>
		public static ListFeatureSettings Create(ListFeature feature)
		{

			ListFeatureSettings lfs = new ListFeatureSettings();
			lfs.FeatureDefinition = feature.Definition;
			lfs.Feature = feature;

			if (feature.Definition.Exists)
			{
				// Setting names come from the definition's feature properties, so a value stored
				// on the list without a matching feature property never appears here.
				SPFeaturePropertyCollection listFeaturePropertyCollection = feature.Definition.FeatureDefinition.Properties;
				foreach (SPFeatureProperty property in listFeaturePropertyCollection)
				{
					string key = property.Name;
					if (lfs.IdentityKeyManager.IsValidKey(key))
					{
						// Remove prefix with dot
						string strippedKey = lfs.IdentityKeyManager.ExtractInternalName(key);

						// Add if not exists
						if (!lfs.Contains(strippedKey))
							lfs.Add(strippedKey, feature);
					}
				}
			}

			return lfs;
		}


		/// <summary>
		/// Adds a setting object locally, associated with the specified featureDef and name.
		/// </summary>
		/// <param name="name">The key of the SPFeatureProperty and the SPList.AllProperties</param>
		/// <param name="definition">The SPFeatureProperty which can implicitly contain a value</param>
		/// <returns></returns>
		public ListFeatureSetting Add(string name, ListFeatureDefinition definition)
		{
			ListFeatureSetting setting = ListFeatureSetting.Create(name, definition);
			if (setting != null)
			{
				settings.Add(name, setting);
			}
			return setting;
		}
		/// <summary>
		/// Adds a setting object locally, associated with the specified feature and name.
		/// </summary>
		/// <param name="name">The key of the SPFeatureProperty and the SPList.AllProperties</param>
		/// <param name="feature">The ListFeature which stores the value of the setting</param>
		/// <returns></returns>
		public ListFeatureSetting Add(string name, ListFeature feature)
		{
			ListFeatureSetting setting = ListFeatureSetting.Create(name, feature);
			if (setting != null)
			{
				settings.Add(name, setting);
			}
			return setting;
		}

		public List<ListFeatureSetting> Get()
		{
			return new List<ListFeatureSetting>(settings.Values);
		}
		/// <summary>
		/// Matches by Key, which for ListFeatureSetting is its Name.
		/// </summary>
		public ListFeatureSetting Get(ListFeatureSetting toLookFor)
		{
			foreach (ListFeatureSetting setting in settings.Values)
			{
				if (setting.Key == toLookFor.Key)
					return setting;
			}

			return null;
		}
		public ListFeatureSetting Get(string name)
		{
			// Throws KeyNotFoundException for an unknown name; use Contains first.
			return settings[name];
		}

		public bool Contains(string name)
		{
			return settings.ContainsKey(name);
		}


		public override string FullKey
		{
			get { return "Settings"; }
		}

		public override string Key
		{
			get { return string.Empty; }
		}
	}
}
