using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using PelteNix.Helpers;
using PelteNix.SharePoint.Helpers;
using PelteNix.SharePoint.ListFeatures;
using PelteNix.SharePoint.ListFeatures.Elements;

namespace PelteNix.SharePoint.ListFeatures.Elements
{
    /// <summary>
    /// Represents a custom action in the element manifest
    /// </summary>
    public class ListFeatureCustomActionElement : ListFeatureElement
    {
        /// <summary>
        /// Gets the root tag.
        /// </summary>
        /// <value>The root tag.</value>
        public static string RootTag
        {
            get { return "CustomAction"; }
        }

        /// <summary>
        /// Gets the full key.
        /// </summary>
        /// <value>The full key.</value>
        public override string FullKey
        {
            // The key is prefixed with "CustomAction", so custom actions and receivers that share
            // an Id or Name still get distinct full keys.
            get { return ListFeatureKeyManager.GenerateDottedKey("CustomAction", Key); }
        }

        /// <summary>
        /// Gets the key.
        /// </summary>
        /// <value>The key.</value>
        public override string Key
        {
            get { return Id; }
        }

        /// <summary>
        /// Gets a value indicating whether this <see cref="ListFeatureCustomActionElement"/> is customizable.
        /// </summary>
        /// <value><c>true</c> if customizable; otherwise, <c>false</c>.</value>
        public override bool Customizable
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the default element.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>
        /// Default value for the setting
        /// </returns>
        public override string GetDefaultElement(object name)
        {
            // A null setting name falls back to the "NA" default instead of throwing.
            if (name == null)
                return "NA";

            return GetDefaultAttribute(name.ToString(), "NA");
        }

        /// <summary>
        /// Activates the specified list feature.
        /// </summary>
        /// <param name="listFeature">The list feature.</param>
        public override void Activate(ListFeature listFeature)
        {
            //nothing
        }

        /// <summary>
        /// Deactivates the specified list feature.
        /// </summary>
        /// <param name="listFeature">The list feature.</param>
        public override void Deactivate(ListFeature listFeature)
        {
            //nothing
        }

        /// <summary>
        /// Gets the Id.
        /// </summary>
        /// <value>The id.</value>
        public string Id
        {
            get
            {
                return GetDefaultAttribute("Id");
            }
        }

        /// <summary>
        /// Gets the Location.
        /// </summary>
        /// <value>The location.</value>
        public string Location
        {
            get
            {
                return GetDefaultAttribute("Location");
            }
        }

        /// <summary>
        /// Gets the Group Id.
        /// </summary>
        /// <value>The group id.</value>
        public string GroupId
        {
            get
            {
                return GetDefaultAttribute("GroupId");
            }
        }

        /// <summary>
        /// Gets the registration type.
        /// </summary>
        /// <value>The registration type.</value>
        public string RegistrationType
        {
            get
            {
                return GetDefaultAttribute("RegistrationType");
            }
        }

        /// <summary>
        /// Gets the registration id.
        /// </summary>
        /// <value>The registration id.</value>
        public string RegistrationId
        {
            get
            {
                return GetDefaultAttribute("RegistrationId");
            }
        }

        /// <summary>
        /// Gets the requirement of site administrator..
        /// </summary>
        /// <value>The requirement of site administrator..</value>
        public bool RequireSiteAdministrator
        {
            get
            {
                return Helper.GetBooleanOrDefault(GetDefaultAttribute("RequireSiteAdministrator"), false);
            }
        }

        /// <summary>
        /// Gets the icon url.
        /// </summary>
        /// <value>The icon url.</value>
        public string ImageUrl
        {
            get
            {
                return GetDefaultAttribute("ImageUrl");
            }
        }

        /// <summary>
        /// Gets the url.
        /// </summary>
        /// <value>The url.</value>
        public string Url
        {
            get
            {
                // The URL comes from the Url attribute of the UrlAction child node. A missing node
                // or attribute gives null, and ReplaceUrlTokens then passes that null through.
                var urlActionNode = XmlDefinition["UrlAction"];
                if (urlActionNode != null)
                {
                    var attribute = urlActionNode.Attributes["Url"];
                    if (attribute != null)
                        return attribute.Value;
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the url.
        /// </summary>
        /// <value>The url.</value>
        public string ParsedUrl
        {
            get
            {
                SPWeb web = Feature.ParentList.ParentWeb;
                // SPContext.Current.ListItem is read here, so this property is only meaningful
                // inside a web request. Outside one, SPContext.Current is null and this line
                // throws.
                return Core.ReplaceUrlTokens(Url, web, Feature.ParentList, SPContext.Current.ListItem, Feature);
            }
        }

        /// <summary>
        /// Gets the sequence.
        /// </summary>
        /// <value>The sequence.</value>
        public string Sequence
        {
            get
            {
                return GetDefaultAttribute("Sequence");
            }
        }

        /// <summary>
        /// Names of the settings that can be changed per feature. Title is the only customizable
        /// value, and the other attributes are read-only defaults.
        /// </summary>
        public enum Keys
        {
            Title
        }

        /// <summary>
        /// Gets or sets the Title.
        /// </summary>
        /// <value>The Title.</value>
        public string Title
        {
            get
            {
                return GetElement(Keys.Title);
            }
            set
            {
                SetElement(Keys.Title, value);
            }
        }

        /// <summary>
        /// Gets the parsed title.
        /// </summary>
        /// <value>The title.</value>
        public string ParsedTitle
        {
            get
            {
                // Resolves the title as an HTTP resource, so it may hold a resource reference
                // rather than literal text.
                return Helper.GetHttpResource(Title);
            }
        }

        /// <summary>
        /// Gets the Rights.
        /// </summary>
        /// <value>The Rights.</value>
        public string Rights
        {
            get
            {
                return GetDefaultAttribute("Rights");
            }
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description
        {
            get
            {
                return GetDefaultAttribute("Description");
            }
        }

        /// <summary>
        /// Gets the parsed description.
        /// </summary>
        /// <value>The description.</value>
        public string ParsedDescription
        {
            get
            {
                return Helper.GetHttpResource(Description);
            }
        }
    }
}
