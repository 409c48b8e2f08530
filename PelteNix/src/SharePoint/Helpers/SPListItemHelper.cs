/*
 * Typed reads, writes and field lookups for SharePoint list items, keyed by field name or Guid.
 * Reads go through the private Get overloads, which turn a missing field or any indexer failure
 * into null. The typed getters then map null to their default and parse the ToString form with the
 * Helper conversion methods. The Set overloads save with SystemUpdate, and SetBoolean writes
 * through them.
 */
using Microsoft.SharePoint;
using System;
using PelteNix.Helpers;

namespace PelteNix.SharePoint.Helpers
{
    public class SPListItemHelper
    {
        /// <summary>
        /// Any exception from the indexer, such as an unknown field name, is swallowed, so a
        /// missing field and an empty one both come back as null.
        /// </summary>
        private static object Get(SPListItem item, string key)
        {
            object value = null;
            try
            {
                value = item[key];
            }
            catch
            {
            }
            return value;
        }

        private static object Get(SPListItem item, Guid key)
        {
            object value = null;
            try
            {
                value = item[key];
            }
            catch
            {
            }
            return value;
        }

        public static bool GetBoolean(SPListItem item, string key, bool defaultValue)
        {
            object value = Get(item, key);
            if (value == null)
            {
                return defaultValue;
            }
            // Helper.GetBooleanOrDefault accepts "true"/"false" in any case and "on"/"off";
            // anything else, including "1" or "0", gives defaultValue.
            return Helper.GetBooleanOrDefault(value.ToString(), defaultValue);
        }

        public static bool GetBoolean(SPListItem item, Guid key, bool defaultValue)
        {
            object value = Get(item, key);
            if (value == null)
            {
                return defaultValue;
            }
            return Helper.GetBooleanOrDefault(value.ToString(), defaultValue);
        }

        public static string GetString(SPListItem item, Guid key, string defaultValue)
        {
            object value = Get(item, key);
            if (value == null)
            {
                return defaultValue;
            }
            // An empty string also becomes defaultValue, since GetStringOrDefault treats null and
            // "" alike.
            return Helper.GetStringOrDefault(value.ToString(), defaultValue);
        }

        public static string GetString(SPListItem item, string key, string defaultValue)
        {
            object value = Get(item, key);
            if (value == null)
            {
                return defaultValue;
            }
            return Helper.GetStringOrDefault(value.ToString(), defaultValue);
        }

        /// <summary>
        /// The object overloads key by key.ToString(), so a null key throws instead of giving the
        /// default.
        /// </summary>
        public static string GetString(SPListItem item, object key, string defaultValue)
        {
            return GetString(item, key.ToString(), defaultValue);
        }

        public static string GetString(SPListItem item, Guid key)
        {
            object value = Get(item, key);
            if (value != null)
            {
                return value.ToString();
            }
            // There is no default here: a missing or failing field gives null, while an empty
            // value stays "".
            return null;
        }

        public static string GetString(SPListItem item, string key)
        {
            object value = Get(item, key);
            if (value != null)
            {
                return value.ToString();
            }
            return null;
        }

        public static string GetString(SPListItem item, object key)
        {
            return GetString(item, key.ToString());
        }

        public static int GetInteger(SPListItem item, string key, int defaultValue)
        {
            object value = Get(item, key);
            if (value == null)
            {
                return defaultValue;
            }
            // int.TryParse rejects a decimal form, so a value whose text is "2.5" gives
            // defaultValue.
            return Helper.GetIntegerOrDefault(value.ToString(), defaultValue);
        }

        public static DateTime GetDateTime(SPListItem item, string key, DateTime defaultValue)
        {
            object value = Get(item, key);
            if (value == null)
            {
                return defaultValue;
            }
            // The value is turned into text and parsed back, both with the current culture, so a
            // DateTime stored in the field survives the round trip.
            return Helper.GetDateTimeOrDefault(value.ToString(), defaultValue);
        }

        public static DateTime GetDateTime(SPListItem item, object key, DateTime defaultValue)
        {
            return GetDateTime(item, key.ToString(), defaultValue);
        }

        public static SPUser GetUser(SPListItem item, string key, SPWeb web)
        {
            string value = GetString(item, key);
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }
            // SPFieldUserValue parses the stored "ID;#name" text and resolves the user in web; an
            // empty or missing field has already returned null.
            SPFieldUserValue userValue = new SPFieldUserValue(web, value);
            return userValue.User;
        } 
        
        public static SPUser GetUser(SPListItem item, object key, SPWeb web)
        {
            string value = GetString(item, key);
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }
            SPFieldUserValue userValue = new SPFieldUserValue(web, value);
            return userValue.User;
        }

        public static string GetFieldTextValue(SPListItem item, string key)
        {
            object value = Get(item, key);
            if (value != null)
            {
                // GetFieldValueAsText formats the raw value as the field displays it; a missing
                // value gives "" rather than null.
                SPField fld = GetField(item, key);
                return fld.GetFieldValueAsText(value);
            }
            return string.Empty;
        }

        public static string GetFieldTextValue(SPListItem item, Guid key)
        {
            object value = Get(item, key);
            if (value != null)
            {
                SPField fld = GetField(item, key);
                return fld.GetFieldValueAsText(value);
            }
            return string.Empty;
        }

        public static SPField GetField(SPListItem item, Guid key)
        {
            SPField f = null;
            try
            {
                f = item.Fields[key];
            }
            catch
            {
            }
            return f;
        }

        public static SPField GetField(SPListItem item, string key)
        {
            SPField f = null;
            try
            {
                // GetField matches by internal or display name, while the Guid overloads index
                // Fields directly; all four return null when the lookup throws.
                f = item.Fields.GetField(key);
            }
            catch
            {
            }
            return f;
        }

        public static SPField GetField(SPList list, string key)
        {
            SPField f = null;
            try
            {
                f = list.Fields.GetField(key);
            }
            catch
            {
            }
            return f;
        }

        public static SPField GetField(SPList list, Guid key)
        {
            SPField f = null;
            try
            {
                f = list.Fields[key];
            }
            catch
            {
            }
            return f;
        }

        /// <summary>
        /// SystemUpdate(false) saves without touching Modified, Editor or the version history.
        /// Unsafe updates are switched on only around the save, and any failure, including a failed
        /// save, reaches the caller.
        /// </summary>
        public static void Set(SPListItem item, Guid key, object value)
        {
            try
            {
                // The value is assigned before unsafe updates are turned on, and the finally block
                // sets AllowUnsafeUpdates back to false even when this assignment throws.
                item[key] = value;
                item.Web.AllowUnsafeUpdates = true;
                item.SystemUpdate(false);
            }
            finally
            {
                // Also when SystemUpdate throws, so AllowUnsafeUpdates is not left on for this web.
                item.Web.AllowUnsafeUpdates = false;
            }
        }

        /// <summary>
        /// Same save as the Guid overload, with the field chosen by name.
        /// </summary>
        public static void Set(SPListItem item, string key, object value)
        {
            try
            {
                item[key] = value;
                item.Web.AllowUnsafeUpdates = true;
                item.SystemUpdate(false);
            }
            finally
            {
                item.Web.AllowUnsafeUpdates = false;
            }
        }

        public static void SetBoolean(SPListItem item, Guid key, bool value)
        {
            // Booleans are stored as the strings "1" and "0".
            if (value)
                Set(item, key, "1");
            else
                Set(item, key, "0");
        }

        public static void SetBoolean(SPListItem item, string key, bool value)
        {
            if (value)
                Set(item, key, "1");
            else
                Set(item, key, "0");
        }

        /// <summary>
        /// The runtime type of defaultValue chooses the conversion, so it must not be null;
        /// Parse("on", false) gives true, Parse("abc", 5) gives 5 and Parse("x", "y") gives "x".
        /// </summary>
        public static object Parse(object value, object defaultValue)
        {
            if (value != null && value.GetType() == typeof(string))
            {
                if (defaultValue.GetType() == typeof(bool))
                {
                    return Helper.GetBooleanOrDefault(value.ToString(), (bool)defaultValue);
                }
                else if (defaultValue.GetType() == typeof(int))
                {
                    return Helper.GetIntegerOrDefault(value.ToString(), (int)defaultValue);
                }
                else if (defaultValue.GetType().IsEnum)
                {
                    // An unknown name falls back to defaultValue, as in the other branches.
                    try
                    {
                        return Enum.Parse(defaultValue.GetType(), value.ToString());
                    }
                    catch (ArgumentException)
                    {
                        return defaultValue;
                    }
                }
                else
                {
                    return value.ToString();
                }
            }
            // Any non-string value, even a non-null one such as 5, gives null, not value or
            // defaultValue.
            return null;
        }
    }
}
