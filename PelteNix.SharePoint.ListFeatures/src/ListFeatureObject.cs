/*
 * Gives each list feature part values that fall back from a per-feature stored override to a
 * default from its definition. Setting FeatureDefinition builds an identity key manager, and
 * setting Feature builds a unique key manager. Both are scoped by FullKey, so a derived class's
 * FullKey must already work when either setter runs. ConvertKey turns a plain key name into the
 * identity or unique key, and GetFromCollection reads posted values under that key.
 */
namespace PelteNix.SharePoint.ListFeatures {
  using System.Diagnostics.CodeAnalysis;
  using Microsoft.SharePoint;
  using System.Collections.Specialized;
  using PelteNix.Helpers;

  public abstract class ListFeatureObject {
    ListFeatureDefinition featureDefinition;
    ListFeature feature;
    KeyManager uniqueKeyManager;
    KeyManager identityKeyManager;

    public abstract string FullKey { get; }
    public abstract string Key { get; }

    internal KeyManager UniqueKeyManager {
      get { return uniqueKeyManager; }
    }

    internal KeyManager IdentityKeyManager {
      get { return identityKeyManager; }
    }

    public ListFeature Feature {
      protected internal get {
        return feature;
      }
      set {
        feature = value;
        // Assigning null throws here, because feature.KeyManager is read at once.
        uniqueKeyManager = new SectionKeyManager(feature.KeyManager, this.FullKey);
      }
    }

    public ListFeatureDefinition FeatureDefinition {
      get {
        return featureDefinition;
      }
      set {
        featureDefinition = value;
        identityKeyManager = new SectionKeyManager(featureDefinition.KeyManager, this.FullKey);
      }
    }

    public virtual string GetDefaultElement(object name) {
      return FeatureDefinition.GetPropertyValue(this.IdentityKeyManager, name.ToString());
    }

    /// <summary>
    /// Stores only what differs from the default. A value equal to the default deletes the stored
    /// override, so a later GetElement falls back to the default, for example setting "Daily" when
    /// the default is "Daily". Without a Feature, nothing is stored.
    /// </summary>
    public void SetElement(object objName, string value) {
      var name = objName.ToString();
      if (feature != null) {
        string defaultValue = this.GetDefaultElement(name);
        if (value != defaultValue) {
          feature.SetPropertyValue(this.uniqueKeyManager, name, value);
        } else {
          feature.DeletePropertyValue(this.uniqueKeyManager, name);
        }
      }
    }

    /// <summary>
    /// Per-feature stored value first; a null there, or no Feature at all, falls through to the
    /// default.
    /// </summary>
    public string GetElement(object objName) {
      var name = objName.ToString();
      if (feature != null) {
        string result = feature.GetPropertyValue(this.uniqueKeyManager, name);
        if (result != null) {
          return result;
        }
      }
      return GetDefaultElement(name);
    }

    public void SetAttribute() {
    }

    public string GetAttribute() {
      return string.Empty;
    }

    public string GetFromCollection(object obj, NameValueCollection collection, RetrievalMethod retrievalMethod) {
      return collection[ConvertKey(obj, retrievalMethod)];
    }

    /// <summary>
    /// Identity keys come from the definition's key manager and unique keys from the feature's, so
    /// the same name yields a different key for each.
    /// </summary>
    public string ConvertKey(object obj, RetrievalMethod retrievalMethod) {
      KeyManager manager = null;
      if (retrievalMethod == RetrievalMethod.Unique) {
        manager = this.UniqueKeyManager;
      } else if (retrievalMethod == RetrievalMethod.Identity) {
        manager = this.IdentityKeyManager;
      }

      // Any retrieval method other than Unique or Identity leaves manager null, and this
      // call then throws.
      return manager.GenerateKey(obj.ToString());
    }
  }
}
