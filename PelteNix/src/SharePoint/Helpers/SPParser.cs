/*
 * Converts between SharePoint URLs and token-prefixed forms, and expands tokens in text.
 * GetPrefixedUrl turns a list or server-relative URL into a "~site" or "~sitecollection" form
 * relative to a given web. ParseUrlPrefixInUrl and ParseUrlPrefixesInText do the reverse,
 * expanding those tokens, and "~list", against a web, its site and a list, optionally made
 * absolute with SPHelper.GetAbsoluteUrlOfServer. ParseSPVariablesInText fills brace placeholders
 * such as {SiteUrl} or {ItemID} from a web, list and item, or from SPContext.Current. All methods
 * are static and keep no state.
 */
using System;
using System.Text;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;

namespace PelteNix.SharePoint.Helpers
{
    /// <summary>
    /// Helper class for parsing variables in URLs
    /// </summary>
    public class SPParser
    {
        /// <summary>
        /// The parsing methods below match these tokens case-insensitively, and since
        /// "~sitecollection" begins with "~site", each check for the site collection token runs
        /// before the one for the site token.
        /// </summary>
        public class SPUrlPrefixConstants
        {
            /// <summary>
            /// ~sitecollection
            /// </summary>
            public static string SiteCollection = "~sitecollection";
            /// <summary>
            /// ~site
            /// </summary>
            public static string Site = "~site";
            /// <summary>
            /// ~list
            /// </summary>
            public static string List = "~list";
        }

        /// <summary>
        /// Gets the prefixed URL.
        /// </summary>
        /// <param name="web">The web.</param>
        /// <param name="list">The list.</param>
        /// <returns></returns>
        public static string GetPrefixedUrl(SPWeb web, SPList list)
        {
            SPWeb listWeb = list.ParentWeb;

            // A list in the given web gets the short "~site/" form built from its default view's
            // web-relative URL. A list in another web goes through the string overload with its
            // default view's server-relative URL, and may end up with "~sitecollection" or
            // unprefixed.
            if (web.ID == listWeb.ID)
            {
                return GetWebPrefixedUrl(list);
            }
            else
            {
                return GetPrefixedUrl(web, list.DefaultView.ServerRelativeUrl);
            }
        }

        /// <summary>
        /// Gets the prefixed URL.
        /// </summary>
        /// <param name="web">The web.</param>
        /// <param name="url">The URL.</param>
        /// <returns></returns>
        public static string GetPrefixedUrl(SPWeb web, string url)
        {
            SPSite site = web.Site;

            // An absolute URL on the site collection's host is cut down to its server-relative
            // path; one on another host still starts with "http" and is returned unchanged.
            if (url.StartsWith("http"))
            {
                string serverUrl = new Uri(site.Url).GetLeftPart(UriPartial.Authority);

                if (url.StartsWith(serverUrl))
                {
                    url = url.Substring(serverUrl.Length);
                }
            }
            if (!url.StartsWith("http"))
            {
                // The web test comes first because a subweb URL also starts with the site
                // collection URL. A URL matches only up to a slash, so "/sites/ab" is not under
                // "/sites/a", and the prefix is followed by the slash even for the root web "/".
                if ((url + "/").StartsWith(web.ServerRelativeUrl.TrimEnd('/') + "/"))
                {
                    // With web "/sites/a/b", "/sites/a/b/Lists/x" becomes "~site/Lists/x"; with a
                    // root web "/" the trimmed prefix is empty, so "/Lists/x" becomes
                    // "~site/Lists/x".
                    url = SPUrlPrefixConstants.Site + "" + url.Substring(web.ServerRelativeUrl.TrimEnd('/').Length);
                }
                else if ((url + "/").StartsWith(site.ServerRelativeUrl.TrimEnd('/') + "/"))
                {
                    // With site collection "/sites/a" and a URL outside the web,
                    // "/sites/a/Lists/y" becomes "~sitecollection/Lists/y". A URL under neither is
                    // returned as is.
                    url = SPUrlPrefixConstants.SiteCollection + "" + url.Substring(site.ServerRelativeUrl.TrimEnd('/').Length);
                }
            }

            return url;
        }

        /// <summary>
        /// Gets the web prefixed URL.
        /// </summary>
        /// <param name="list">The list.</param>
        /// <returns></returns>
        public static string GetWebPrefixedUrl(SPList list)
        {
            return SPUrlPrefixConstants.Site + "/" + list.DefaultView.Url;
        }

        /// <summary>
        /// Substitutes variables in url.
        /// </summary>
        /// <param name="web">The web.</param>
        /// <param name="url">The URL.</param>
        /// <param name="type">The type.</param>
        public static void ParseUrlPrefixInUrl(SPWeb web, ref string url, SPUrlType type)
        {
            // The constants are lowercase, so testing the lowered copy matches the token in any
            // casing while the rest of the original URL keeps its own.
            string lowerUrl = url.ToLower();
            if (lowerUrl.StartsWith(SPUrlPrefixConstants.SiteCollection))
            {
                SPSite site = web.Site;
                // Trimming the trailing slash keeps it from doubling: with root "/",
                // "~sitecollection/Lists/x" becomes "/Lists/x".
                url = site.ServerRelativeUrl.TrimEnd(new char[] { '/' }) + url.Substring(SPUrlPrefixConstants.SiteCollection.Length);
            }
            else if (lowerUrl.StartsWith(SPUrlPrefixConstants.Site))
            {
                url = web.ServerRelativeUrl.TrimEnd(new char[] { '/' }) + url.Substring(SPUrlPrefixConstants.Site.Length);
            }
            if (type == SPUrlType.AbsoluteUrl)
            {
                // Only an empty or rooted URL gets the server address in front; a relative or
                // already absolute one is left as is.
                if (url.Length == 0 || url[0] == '/')
                {
                    url = SPHelper.GetAbsoluteUrlOfServer(web) + url;
                }
            }
        }

        /// <summary>
        /// Parses the URL prefix in the given text.
        /// </summary>
        /// <param name="web">The web.</param>
        /// <param name="text">The text.</param>
        /// <param name="type">The type.</param>
        public static void ParseUrlPrefixesInText(SPWeb web, ref string text, SPUrlType type)
        {
            // For any other URL type absoluteUrl is empty, so tokens expand to server-relative
            // URLs.
            string absoluteUrl = (type == SPUrlType.AbsoluteUrl) ? SPHelper.GetAbsoluteUrlOfServer(web) : "";
                if (text.IndexOf(SPUrlPrefixConstants.SiteCollection, StringComparison.InvariantCultureIgnoreCase) > -1)
                {
                    SPSite site = web.Site;
                    string siteUrl = absoluteUrl + site.ServerRelativeUrl;
                    // The site collection token is replaced first; otherwise the "~site" pass
                    // would match its start and leave "collection" behind.
                    ReplacePrefix(ref text, SPUrlPrefixConstants.SiteCollection, siteUrl);
                }

                if (text.IndexOf(SPUrlPrefixConstants.Site, StringComparison.InvariantCultureIgnoreCase) > -1)
                {
                    string webUrl = absoluteUrl + web.ServerRelativeUrl;
                    ReplacePrefix(ref text, SPUrlPrefixConstants.Site, webUrl);
                }
        }
        public static void ParseUrlPrefixesInText(SPWeb web, SPList list, ref string text, SPUrlType type)
        {
            string absoluteUrl = (type == SPUrlType.AbsoluteUrl) ? SPHelper.GetAbsoluteUrlOfServer(web) : "";
                if (text.IndexOf(SPUrlPrefixConstants.SiteCollection, StringComparison.InvariantCultureIgnoreCase) > -1)
                {
                    SPSite site = web.Site;
                    string siteUrl = absoluteUrl + site.ServerRelativeUrl;
                    ReplacePrefix(ref text, SPUrlPrefixConstants.SiteCollection, siteUrl);
                }

                if (text.IndexOf(SPUrlPrefixConstants.Site, StringComparison.InvariantCultureIgnoreCase) > -1)
                {
                    string webUrl = absoluteUrl + web.ServerRelativeUrl;
                    ReplacePrefix(ref text, SPUrlPrefixConstants.Site, webUrl);
                }

                if (text.IndexOf(SPUrlPrefixConstants.List, StringComparison.InvariantCultureIgnoreCase) > -1)
                {
                    string listUrl = absoluteUrl + list.RootFolder.ServerRelativeUrl;
                    ReplacePrefix(ref text, SPUrlPrefixConstants.List, listUrl);
                }
        }

        private static void ReplacePrefix(ref string text, string prefix, string expanded)
        {
            // The trailing slash is trimmed so "~site/Pages" under web "/sites/a/" becomes
            // "/sites/a/Pages", not "/sites/a//Pages".
            expanded = expanded.TrimEnd(new char[] { '/' });

            // Each search resumes just past the inserted text, so an expansion that itself
            // contains the token is not replaced again, while later occurrences in any casing are.
            for (int index = text.IndexOf(prefix, StringComparison.InvariantCultureIgnoreCase); index > -1; index = text.IndexOf(prefix, index + expanded.Length, StringComparison.InvariantCultureIgnoreCase))
            {
                StringBuilder b = new StringBuilder();
                b.Append(text.Remove(index));
                b.Append(expanded);
                b.Append(text.Substring(index + prefix.Length));
                text = b.ToString();
            }
        }

        /// <summary>
        /// Substitutes variables in url
        /// </summary>
        /// <param name="prefixedUrl">The url as read from EDITFORM</param>
        /// <param name="webUrl">The sting representation of the web to which the link needs to go</param>
        /// <param name="siteUrl">The sting representation of the site to which the link needs to go</param>
        public static string ParseUrlPrefixInUrl(string prefixedUrl, string webUrl, string siteUrl)
        {
            // Null, empty and one-character inputs are returned unchanged, as is any URL that does
            // not start with '~' or matches neither prefix.
            if (prefixedUrl != null && prefixedUrl.Length > 1)
            {
                if (prefixedUrl[0] != '~')
                {
                    return prefixedUrl;
                }

                StringBuilder sb = new StringBuilder(prefixedUrl.Length);

                int substrStart = -1;

                // The SPUtility prefixes are compared case-insensitively; a null base URL falls
                // back to the current SPContext web or site, which needs a SharePoint request
                // context.
                if (prefixedUrl.StartsWith(SPUtility.WebRelativeUrlPrefix, true, System.Globalization.CultureInfo.InvariantCulture))
                {
                    if (webUrl != null)
                    {
                        sb.Append(webUrl);
                    }
                    else
                    {
                        sb.Append(SPContext.Current.Web.ServerRelativeUrl);
                    }
                    substrStart = SPUtility.WebRelativeUrlPrefix.Length;

                }
                else if (prefixedUrl.StartsWith(SPUtility.SiteRelativeUrlPrefix, true, System.Globalization.CultureInfo.InvariantCulture))
                {
                    if (siteUrl == null)
                    {
                        sb.Append(SPContext.Current.Site.ServerRelativeUrl);
                    }
                    else
                    {
                        sb.Append(siteUrl);
                    }
                    substrStart = SPUtility.SiteRelativeUrlPrefix.Length;

                }
                else
                {
                    return prefixedUrl;
                }

                // A slash goes between base and remainder only when the base does not already end
                // with one, so an empty base yields a leading "/".
                if (sb.Length == 0 || sb[sb.Length - 1] != '/')
                {
                    sb.Append('/');
                }

                sb.Append(prefixedUrl.Substring(substrStart));

                return sb.ToString();
            }
            else
            {
                return prefixedUrl;
            }
        }

        /// <summary>
        /// Placeholders are replaced with case-sensitive string.Replace, which is why both "ID" and
        /// "Id" spellings are listed; a group whose object is null is skipped and its placeholders
        /// stay in the text.
        /// </summary>
        public static void ParseSPVariablesInText(ref string text, SPWeb web, SPList list, SPListItem listItem)
        {
            if (web != null)
            {
                // {SiteUrl} is server-relative without a trailing slash, while {ItemUrl} below
                // joins the absolute web URL with the item's web-relative URL.
                text = text.Replace("{SiteUrl}", web.ServerRelativeUrl.TrimEnd(new char[] { '/' }));
                text = text.Replace("{SiteName}", web.Name);
                text = text.Replace("{SiteID}", web.ID.ToString("B"));
                text = text.Replace("{SiteId}", web.ID.ToString("B"));
                text = text.Replace("{SiteTitle}", web.Title);
            }
            if (list != null)
            {
                text = text.Replace("{ListUrl}", list.RootFolder.ServerRelativeUrl);
                text = text.Replace("{ListName}", list.RootFolder.Name);
                text = text.Replace("{ListID}", list.ID.ToString("B"));
                text = text.Replace("{ListId}", list.ID.ToString("B"));
                text = text.Replace("{ListTitle}", list.Title);
            }
            if (listItem != null)
            {
                if(web != null)
                    text = text.Replace("{ItemUrl}", string.Format("{0}/{1}", web.Url, listItem.Url));
                text = text.Replace("{ItemName}", listItem.Name);
                text = text.Replace("{ItemID}", listItem.ID.ToString());
                text = text.Replace("{ItemId}", listItem.ID.ToString());
                text = text.Replace("{ItemTitle}", listItem.Title);

				string id = listItem.ID.ToString(System.Globalization.CultureInfo.InvariantCulture);
				if (!string.IsNullOrEmpty(listItem.RecurrenceID))
				{
					// When the item has a RecurrenceID it replaces the numeric ID, which is
					// otherwise formatted with the invariant culture.
					id = listItem.RecurrenceID;
				}
				text = text.Replace("{RecurrenceId}", id);
            }
            // {Source} becomes the full current request URL and stays untouched outside an HTTP
            // request.
            if (System.Web.HttpContext.Current != null)
                text = text.Replace("{Source}", System.Web.HttpContext.Current.Request.Url.ToString());
        }
        public static void ParseSPVariablesInText(ref string text)
        {
            // Relies on the current SharePoint context; any of its web, list or item that is null
            // leaves that group's placeholders in place.
            ParseSPVariablesInText(ref text, SPContext.Current.Web, SPContext.Current.List, SPContext.Current.ListItem);
        }
    }
}
