/*
 * Extends TextParser so a token's prefix can read from a SharePoint item, list, folder, web or
 * site before the dictionary is asked. A parser is bound to a list item, taking its parent list
 * too, or to a list alone. Without an item, item tokens find nothing and folder tokens use the
 * list's root folder. Tokens without a prefix are tried as item tokens first.
 */
using Microsoft.SharePoint;
using System.Collections.Generic;

namespace PelteNix.SharePoint.Helpers
{
    public class SPTextParser : PelteNix.Helpers.TextParser
    {
        private SPListItem ListItem;
        private SPList List;

        /// <summary>
        /// Gets the parser.
        /// </summary>
        /// <param name="listItem">The list item.</param>
        /// <returns></returns>
        public static SPTextParser GetParser(SPListItem listItem)
        {
            return new SPTextParser(listItem);
        }

        public static SPTextParser GetParser(SPList list)
        {
            return new SPTextParser(list);
        }

        protected SPTextParser(SPListItem listItem)
        {
			this.ListItem = listItem;
            this.List = this.ListItem.ParentList;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SPTextParser"/> class.
        /// Used to create a ContextParser that is not a SPListItem such as Site or web level.
        /// </summary>
        /// <param name="list">The list.</param>
        protected SPTextParser(SPList list)
        {
            this.List = list;
        }

        protected override string GetString(PelteNix.Helpers.IStringDictionary dictionary, string key, string whole, List<string> attributes, string prefix)
        {
            string value = null;
            // Each prefix first asks WrapperObject.GetPropertyAsString for a property; item,
            // folder and web then fall back to a field or property bag entry when that gives null.
            if (prefix == "item")
            {
				if(this.ListItem != null)
				{
					value = PelteNix.Helpers.WrapperObject.GetPropertyAsString(this.ListItem, key);
                    if (value == null)
                    {
                        value = SPListItemHelper.GetString(ListItem, key);
                    }
				}
            }
            else if (prefix == "list")
            {
                if (this.List != null)
				{
					value = PelteNix.Helpers.WrapperObject.GetPropertyAsString(this.List, key);
				}
            }
            else if (prefix == "folder") 
            {
                SPFolder folder = null;
                if (this.ListItem != null)
				{
					// Cutting the item URL at its last slash gives the containing folder, e.g.
					// "Shared Documents/Sub/a.docx" becomes "Shared Documents/Sub".
					string folderUrl = ListItem.Url;
					int last = folderUrl.LastIndexOf('/');
					folderUrl = folderUrl.Remove(last);
					SPWeb web = List.ParentWeb;
					folder = web.GetFolder(folderUrl);
                }
				else if (this.List != null)
				{
                    folder = this.List.RootFolder;
                }
				if (folder != null)
				{
                    value = PelteNix.Helpers.WrapperObject.GetPropertyAsString(folder, key);
                    if (value == null)
                    {
                        // If folder.Item is null, the failing indexer call is caught inside
                        // SPListItemHelper.Get and this gives null.
                        value = SPListItemHelper.GetString(folder.Item, key);
                    }
				}
            }
            else if (prefix == "web")
            {
				if (this.List != null)
				{
                    SPWeb web = this.List.ParentWeb;
                    value = PelteNix.Helpers.WrapperObject.GetPropertyAsString(web, key);
                    if (value == null)
                    {
                        
						object objValue = web.AllProperties[key];
						if(objValue != null)
						{
							// A property bag hit returns at once; the other branches go through
							// the shared null check below.
							return objValue.ToString();
						}

                    }
                }
            }
			else if(prefix == "site")
			{
				if(List != null)
				{
					SPWeb web = List.ParentWeb;
					SPSite site = web.Site;
					value = PelteNix.Helpers.WrapperObject.GetPropertyAsString(site, key);
				}
			}
            if (value == null)
            {
                // When nothing is found, the base handles the token: "d" formats the date, and any
                // other prefix goes to the dictionary with that prefix.
                return base.GetString(dictionary, key, whole, attributes, prefix);
            }
            else
            {
                return value;
            }
        }

        protected override string GetString(PelteNix.Helpers.IStringDictionary dictionary, string key, string whole, List<string> attributes)
        {
            // An unprefixed token runs the "item" branch first; if that gives null, the dictionary
            // has already been asked with prefix "item", and the base then asks it again without a
            // prefix.
            string value = GetString(dictionary, key, whole, attributes, "item");
            if (value == null)
            {
                return base.GetString(dictionary, key, whole, attributes);
            }
            else
            {
                return value;
            }
        }
    }
}
