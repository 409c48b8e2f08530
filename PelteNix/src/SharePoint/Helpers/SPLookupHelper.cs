using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.SharePoint;
using System.Web.UI.WebControls;
using PelteNix.Helpers;

namespace PelteNix.SharePoint.Helpers
{
    /// <summary>
    /// Resolves lookup fields to the list and items they point at.
    /// </summary>
    public class SPLookupHelper
    {
        /// <summary>
        /// Gets the lookup list.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="fields">The fields.</param>
        /// <returns></returns>
        public static SPList GetLookupList(string name, SPFieldCollection fields)
        {
            // Any failure, including a missing field, yields null.
            try
            {
                SPField field = fields.GetField(name);
                return GetLookupList(field, fields);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the lookup list by the display name.
        /// </summary>
        /// <param name="displayName">Display name.</param>
        /// <param name="fields">Fields.</param>
        /// <returns></returns>
        public static SPList GetLookupListByDisplayName(string displayName, SPFieldCollection fields)
        {
            try
            {
                SPField field = fields[displayName];
                return GetLookupList(field, fields);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the lookup list by the internal name.
        /// </summary>
        /// <param name="internalName">Internal name.</param>
        /// <param name="fields">Fields.</param>
        /// <returns></returns>
        public static SPList GetLookupListByInternalName(string internalName, SPFieldCollection fields)
        {
            try
            {
                SPField field = fields.GetFieldByInternalName(internalName);
                return GetLookupList(field, fields);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the lookup list related to a particular lookup field.
        /// </summary>
        /// <param name="lookupField">The lookup field.</param>
        /// <param name="web">The web of the list where the field is defined.</param>
        /// <returns></returns>
        public static SPList GetLookupList(SPFieldLookup lookupField, SPWeb web)
        {
            SPList lookupList = null;
            if (lookupField != null)
            {
                Guid guid = Guid.Empty;

                // LookupList holds either a list GUID or a list title or URL; only strings longer
                // than 30 characters are tried as a GUID.
                if (lookupField.LookupList.Length > 30)
                {
                    try
                    {
                        guid = new Guid(lookupField.LookupList);
                    }
                    catch { }
                }

                // A LookupList of "Docs" is not resolved to a list.
                if (lookupField.LookupList == "Docs")
                {
                    return null;
                }
                else if (lookupField.LookupWebId != Guid.Empty && web.ID != lookupField.LookupWebId)
                {
                    SPSite site = web.Site;
                    SPWeb lookupWeb = site.AllWebs[lookupField.LookupWebId];

                    // The web stays open as the returned list's parent web; it is disposed here
                    // only when the list is not found.
                    try
                    {
                        if (guid != Guid.Empty)
                        {
                            lookupList = lookupWeb.Lists[guid];
                        }
                        else
                        {
                            lookupList = lookupWeb.Lists[lookupField.LookupList];
                        }
                    }
                    catch
                    {
                        SPHelper.TryDisposeWeb(lookupWeb);
                        throw;
                    }
                }
                else
                {
                    if (guid != Guid.Empty)
                    {
                        lookupList = web.Lists[guid];
                    }
                    else
                    {
                        lookupList = web.Lists[lookupField.LookupList];
                    }
                }
            }
            return lookupList;
        }

        /// <summary>
        /// Returns the lookup list related to a particular lookupfield. This field needs to be explicitly cast from the collection instance.
        /// </summary>
        /// <param name="field">The field.</param>
        /// <param name="fields">The list of fields</param>
        /// <returns></returns>
        public static SPList GetLookupList(SPField field, SPFieldCollection fields)
        {
            // Non-lookup fields give null.
            if (field is SPFieldLookup)
            {
                return GetLookupList(field as SPFieldLookup, fields.Web);
            }

            return null;
        }

        /// <summary>
        /// Builds a multi-value lookup string such as "3;#Alpha;#7;#Beta", with ";#" only between
        /// items.
        /// </summary>
        public static string GetLookupFieldValueFromLookupItems(SPFieldLookup fieldLookup, SPListItemCollection lookupItems)
        {
            StringBuilder value = new StringBuilder();
            for (int i = 0; i < lookupItems.Count; i++)
            {
                SPListItem lookupItem = lookupItems[i];

                value.AppendFormat("{0};#{1}", lookupItem.ID, lookupItem[fieldLookup.LookupField]);
                
                if (i < lookupItems.Count - 1)
                {
                    value.Append(";#");
                }
            }
            return value.ToString();
        }
        /// <summary>
        /// Returns the value of a lookup field based on the field's display value.
        /// </summary>
        /// <param name="field">The field.</param>
        /// <param name="data">The data to search for.</param>
        /// <param name="web">The current web.</param>
        /// <returns></returns>
        public static string GetLookupFieldValueFromDisplayValue(SPField field, string data, SPWeb web)
        {
            SPFieldLookup fieldLookup = field as SPFieldLookup;
            SPList lookupList = GetLookupList(fieldLookup, web);

            // When the lookup list cannot be resolved, the display value is returned unchanged.
            if (lookupList != null)
            {
                SPQueryBuilder builder = new SPQueryBuilder();
                builder.AndEquals(fieldLookup.LookupField, data);

                SPListItemCollection lookupItems = lookupList.GetItems(builder.ToQuery());
                return GetLookupFieldValueFromLookupItems(fieldLookup, lookupItems);
            }
            else
            {
                return data;
            }
        }

        /// <summary>
        /// Unlike the single-value version, there is no null check, so an unresolved lookup list
        /// throws here.
        /// </summary>
        public static string GetLookupFieldValueFromDisplayValues(SPField field, List<string> data, SPWeb web)
        {
            SPFieldLookup fieldLookup = field as SPFieldLookup;
            SPList lookupList = GetLookupList(fieldLookup, web);

            SPQueryBuilder builder = new SPQueryBuilder();
            foreach (string value in data)
            {
                builder.OrEquals(fieldLookup.LookupField, value);
            }

            SPListItemCollection lookupItems = lookupList.GetItems(builder.ToQuery());
            return GetLookupFieldValueFromLookupItems(fieldLookup, lookupItems);
        }

        public static SPListItem GetLookupItem(SPItem item, SPField field)
        {
            SPList lookupList = GetLookupList(field, item.Fields);

            if (lookupList != null)
            {
                // Throws if the item has no value in this field.
                SPFieldLookupValue lookupValue = new SPFieldLookupValue(item[field.InternalName].ToString());

                return lookupList.GetItemById(lookupValue.LookupId);
            }

            return null;
        }

        /// <summary>
        /// Processes the field definition if it's a lookup field.
        /// </summary>
        /// <param name="field">The field.</param>
        /// <param name="web">The web.</param>
        public static void ProcessLookupField(SPField field, SPWeb web)
        {
            ProcessLookupField(field, web, false);
        }

        /// <summary>
        /// Processes the field definition if it's a lookup field.
        /// </summary>
        /// <param name="field">The field.</param>
        /// <param name="web">The web.</param>
        /// <param name="pushChangesToLists">if set to <c>true</c> [push changes to lists].</param>
        public static void ProcessLookupField(SPField field, SPWeb web, bool pushChangesToLists)
        {
            // Non-lookup fields are left untouched.
            SPFieldLookup lookup = field as SPFieldLookup;
            if (lookup != null)
            {
                try
                {
                    string url = lookup.LookupList;
                    // Expands ~site or ~sitecollection in LookupList so it can be opened as a list
                    // URL.
                    SPParser.ParseUrlPrefixInUrl(web, ref url, SPUrlType.ServerRelativeUrl);

                    SPList list = web.GetList(url);
                    WrapperObject wrapper = new WrapperObject(field);
                    // Replaces the List attribute with the list GUID in braces form, for example
                    // {xxxxxxxx-...}.
                    wrapper.Invoke("SetFieldAttributeValue", "List", list.ID.ToString("B"));

                    field.Update(pushChangesToLists);
                }
                catch
                {
                    
                }
            }
        }
    }
}
