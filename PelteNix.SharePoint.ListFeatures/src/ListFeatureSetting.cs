using System.Linq;
using Microsoft.SharePoint;
using PelteNix.SharePoint.Helpers;

namespace PelteNix.SharePoint.ListFeatures
{
	/// <summary>
	/// A key-specific key-value pair that defines its key, default key, key-value and parsed key-value as to get it from the <see cref="SPList.AllProperties"/> or <see cref="SPFeatureDefinition.Properties"/>.
	/// </summary>
	public class ListFeatureSetting : ListFeatureObject
	{
		/// <summary>
		/// Enumerates the accepted settings.
		/// </summary>
		public enum Keys
		{
			Value,
		}

		/// <summary>
		/// The name of this setting.
		/// </summary>
		public string Name;

		public ListFeatureSetting(string name)
		{
			Name = name;
		}

		/// <summary>
		/// Creates a new instance of a Setting, using the specified feature definition and name.
		/// </summary>
		/// <param name="name">The name of the setting (which is implicitly also the internal name of the setting), that is, without any prefixes as stored in SPWeb.AllProperties.</param>
		/// <param name="featdef">The ListFeatureDefinition object that supplies the default setting.</param>
		/// <returns></returns>
		public static ListFeatureSetting Create(string name, ListFeatureDefinition featdef)
		{
			// Without a ListFeature the setting can only yield the definition's default value.
			return new ListFeatureSetting(name) { FeatureDefinition = featdef };
		}
		/// <summary>
		/// Creates a new instance of a Setting, using the specified feature definition and name.
		/// </summary>
		/// <param name="name">The name of the setting (which is implicitly also the internal name of the setting), that is, without any prefixes as stored in SPWeb.AllProperties.</param>
		/// <param name="feature">The ListFeature object that stores the value of this setting.</param>
		/// <returns></returns>
		public static ListFeatureSetting Create(string name, ListFeature feature)
		{
			ListFeatureSetting lfs = Create(name, feature.Definition);
			if (lfs != null)
				lfs.Feature = feature;
			return lfs;
		}



		/// <summary>
		/// The key used for SPFeature.Properties and SPList.AllProperties.
		/// </summary>
		public override string FullKey
		{
			// Stored under "Settings" joined to the setting name with '.', for example
			// "Settings.Color" for a setting named Color.
			get { return ListFeatureKeyManager.GenerateDottedKey("Settings", Key); }
		}

		/// <summary>
		/// Represents the specific key of this setting; Use this when you want to retrieve a value associated with this setting, but do not know the name, or lack the time to do a GetElement((object)Settings.Keys.valueoraswhatever).
		/// </summary>
		public override string Key
		{
			get { return Name; }
		}

		/// <summary>
		/// RETURNS: Gets or sets the stored string value.
		/// </summary>
		public string Value
		{
			get { return GetElement(ListFeatureSetting.Keys.Value); }
			set { SetElement(ListFeatureSetting.Keys.Value, value); }
		}
		public string DefaultValue
		{
			get { return GetDefaultElement(ListFeatureSetting.Keys.Value); }
		}
	}
}
