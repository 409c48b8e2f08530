/*
 * Static helpers over the SharePoint server object model. They build absolute and server-relative
 * URLs for webs, lists and item forms, and they resolve list items, lists, views and folders from
 * URLs given in several forms. They also find or create users, groups and role assignments, send
 * mail, read a web's culture and upload files. Most lookups catch exceptions and return null, so
 * callers test the result instead of catching. Methods that open their own SPSite and SPWeb from
 * an absolute URL release them through TryDisposeWeb and TryDisposeSite, and overloads without a
 * web argument use SPContext.Current.Web, so they need a request context.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.SharePoint;
using PelteNix.Helpers;
using Microsoft.SharePoint.Administration;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Web;
using System.IO;
using Microsoft.SharePoint.Utilities;
using System.Globalization;

namespace PelteNix.SharePoint.Helpers
{
    public class SPHelper
    {
        /// <summary>
        /// Builds the full URL from the list's default view page rather than from the list's root
        /// folder, so the result opens the default view.
        /// </summary>
        public static string GetAbsoluteUrl(SPList list)
        {
            SPWeb web = list.ParentWeb;
            SPSite site = web.Site;
            return SPUtility.GetFullUrl(site, list.DefaultViewUrl);
        }

        public static string GetAbsoluteUrlOfServer(SPWeb web)
        { 
            string weburl = web.Url;
            string relativeUrl = web.ServerRelativeUrl;

            // A server-relative URL of length one is the root "/", and the web's URL is then
            // returned as it stands.
            if (relativeUrl.Length == 1)
            {
                return weburl;
            }

            // LastIndexOf finds the path at the end of the URL even when the same text also occurs
            // inside the host part.
            return weburl.Remove(weburl.LastIndexOf(relativeUrl));
        }

        public static string GetAbsoluteUrlOfDisplayForm(SPListItem listItem)
        {
            // Makes the form URL absolute against the item's site collection, so the result
            // carries scheme and host.
            return listItem.ParentList.ParentWeb.Site.MakeFullUrl(GetServerRelativeUrlOfDisplayForm(listItem));
        }

        public static string GetAbsoluteUrlOfEditForm(SPListItem listItem)
        {
            return listItem.ParentList.ParentWeb.Site.MakeFullUrl(GetServerRelativeUrlOfEditForm(listItem));
        }

        /// <summary>
        /// A null web yields an empty string. The trailing slash is trimmed, so a root web also
        /// yields an empty string, and callers can append "/page" without doubling the slash.
        /// </summary>
        public static String GetServerRelativeUrl(SPWeb web, bool encodeUrlPath)
        {
            String serverRelativeURL = String.Empty;
            if (web != null)
            {
                serverRelativeURL = web.ServerRelativeUrl.TrimEnd('/');
            }
            if(!encodeUrlPath)
                return serverRelativeURL;
            // Only the path is encoded here; the two flags are passed straight to
            // SPHttpUtility.UrlPathEncode.
            return SPHttpUtility.UrlPathEncode(serverRelativeURL,false,true);
        }

        public static string GetServerRelativeUrlOfDisplayForm(SPListItem listItem)
        {
            // Appends the item ID as a query parameter to the list's display form. Example: item
            // 42 with form "/Lists/Tasks/DispForm.aspx" gives "/Lists/Tasks/DispForm.aspx?ID=42".
            // The invariant culture keeps the number free of culture-specific formatting.
            var url = listItem.ParentList.Forms[PAGETYPE.PAGE_DISPLAYFORM].ServerRelativeUrl;
            StringBuilder sb = new StringBuilder(url);
            sb.Append("?ID=");
            sb.Append(listItem.ID.ToString(CultureInfo.InvariantCulture).ToUpper(CultureInfo.InvariantCulture));
            return sb.ToString();
        }

        public static string GetServerRelativeUrlOfEditForm(SPListItem listItem)
        {
            // Same construction as the display form URL, but it uses the list's edit form page.
            var url = listItem.ParentList.Forms[PAGETYPE.PAGE_EDITFORM].ServerRelativeUrl;
            StringBuilder sb = new StringBuilder(url);
            sb.Append("?ID=");
            sb.Append(listItem.ID.ToString(CultureInfo.InvariantCulture).ToUpper(CultureInfo.InvariantCulture));
            return sb.ToString();
        }

        public static String GetServerRelativeUrlOfCurrentWeb(bool encodeUrlPath)
        {
            // Throws when there is no SPContext, because SPContext.Current is dereferenced
            // directly.
            return GetServerRelativeUrl(SPContext.Current.Web, encodeUrlPath);
        }

        public static SPListItem GetListItem(String url)
        {
            // Resolves against the context web, so it needs SPContext.Current to be set.
            return GetListItem(SPContext.Current.Web, url);
        }

        /// <summary>
        /// Accepts three URL forms: server-relative with a leading slash, relative to the given
        /// web, and absolute. Relative URLs are resolved on the passed web. The other two forms
        /// open their own site and web from the URL. Any failure on the absolute path returns null.
        /// </summary>
        public static SPListItem GetListItem(SPWeb web, String url)
        {
            SPListItem targetListItem = null;

            // if url starts with a / we know the url belongs to the current site, so add the host url
            if(url.StartsWith("/"))
            {
                url = String.Format("{0}{1}", GetAbsoluteUrlOfServer(web), url);
            }
            // if url does not contain an http:// or https:// we can assume it's a relative url from the current web
            else if(!url.Contains("://"))
            {
                // No scheme means the URL is relative, so it is resolved on the given web without
                // opening a new site.
                return GetListItemFromParentWeb(web, url);
            }       

            // try to resolve target item
            try
            {
                // Opening SPSite with a full URL and calling OpenWeb() with no arguments yields
                // the web that the URL points into, which need not be the web passed in.
                SPSite relatedSite = new SPSite(url);
                try
                {
                    SPWeb relatedWeb = relatedSite.OpenWeb();
                    try
                    {
                        targetListItem = GetListItemFromParentWeb(relatedWeb, url);
                    }
                    finally
                    {
                        // TryDisposeWeb and TryDisposeSite skip disposal when the object is the
                        // context web or site, so the nested finally blocks never close
                        // SPContext's own objects.
                        TryDisposeWeb(relatedWeb);
                    }
                }
                finally
                {
                    TryDisposeSite(relatedSite);
                }
            }
            catch (Exception) {}

            return targetListItem;
        }

        /// <summary>
        /// Resolves an item in two steps. The first asks SPWeb.GetListItem for the URL. When that
        /// yields nothing, the URL is taken as a list page whose query string carries the ID.
        /// Errors in either step are swallowed, and null means not found.
        /// </summary>
        public static SPListItem GetListItemFromParentWeb(SPWeb parentWeb, String url)
        {
            SPListItem listItem = null;

            // try to get item directly from SPWeb
            try
            {
                listItem = parentWeb.GetListItem(url);
            }
            catch (Exception) { }

            // if listItem not found try to re-retrieve it from an Item Property Url
            if (listItem == null)
            {
                try
                {
                    SPList list = parentWeb.GetList(url);
                    // The check qIndex > 0 also rules out a URL that begins with '?', which has no
                    // list path in front of it.
                    int qIndex = url.IndexOf('?');

                    if (list != null && qIndex > 0)
                    {
                        // Example: "Lists/Tasks/DispForm.aspx?ID=7" parses to ID "7", and
                        // GetItemById(7) is called. A non-numeric ID makes int.Parse throw, which
                        // the catch turns into null.
                        NameValueCollection queryParameters = HttpUtility.ParseQueryString(url.Substring(qIndex + 1));

                        if (!String.IsNullOrEmpty(queryParameters["ID"]))
                        {
                            listItem = list.GetItemById(int.Parse(queryParameters["ID"]));
                        }
                    }
                }
                catch (Exception) { }
            }

            return listItem;
        }
        
        /// <summary>
        /// Turns a view URL plus its query string into an item query. FilterField/FilterValue pairs
        /// become equality conditions ANDed with the view's own query. A RootFolder parameter
        /// scopes the query to that folder, and the view's scope is copied unless folders must be
        /// hidden. Returns null when no view can be resolved.
        /// </summary>
        public static SPListItemCollection GetListItemsFromWeb(SPWeb parentWeb, String url, bool showFolders)
        {
            SPListItemCollection listItemCollection = null;

            SPView view = GetView(parentWeb, url);
            if (view != null)
            {
                SPList list = view.ParentList;

                // Filter pairs come from the query string, so a URL copied from a filtered list
                // page reproduces its filter.
                Dictionary<String, String> parameters = UrlPath.GetParametersFromQueryString(UrlPath.ExtractQueryString(url));
                Dictionary<String, String> filters = GetFiltersFromDictionary(parameters);

                SPQueryBuilder builder = new SPQueryBuilder();
                foreach (KeyValuePair<String, String> filter in filters)
                {
                    builder.AndEquals(filter.Key, filter.Value);
                }

                // The view's CAML is added only when present; an empty view query would add an
                // empty condition to the AND.
                if (!String.IsNullOrEmpty(view.Query)) 
                    builder.And(view);

                SPQuery query = builder.ToQuery();
                // Without RootFolder the query runs from the list's root folder.
                if (parameters.ContainsKey("RootFolder"))
                {
                    query.Folder = parentWeb.GetFolder(parameters["RootFolder"]);
                }

                String viewAttributes = "Scope=\"{0}\"";
                query.ViewAttributes = String.Format(viewAttributes, view.Scope);

                // When folders are hidden, RecursiveAll becomes Recursive and Default becomes
                // FilesOnly, so only files are returned, from all folders or from the current one.
                // The other scopes are left as they are.
                if (!showFolders)
                {
                    if (view.Scope == SPViewScope.RecursiveAll)
                        query.ViewAttributes = String.Format(viewAttributes, SPViewScope.Recursive);
                    else if (view.Scope == SPViewScope.Default)
                        query.ViewAttributes = String.Format(viewAttributes, SPViewScope.FilesOnly);
                }

                listItemCollection = list.GetItems(query);
            }

            return listItemCollection;
        }

        /// <summary>
        /// Pairs numbered query parameters into a field-to-value map. Example: FilterField1=Status
        /// and FilterValue1=Open give {Status: Open}. Entries whose value is null are ignored, and
        /// a FilterField without a matching FilterValue is dropped.
        /// </summary>
        public static Dictionary<String, String> GetFiltersFromDictionary(Dictionary<String, String> parameters)
        {
            Dictionary<String, String> filterFields = new Dictionary<String, String>();
            Dictionary<String, String> filters = new Dictionary<String, String>();

            foreach (KeyValuePair<String, String> kv in parameters)
            {
                String key = kv.Key;
                String value = kv.Value;

                if (value != null)
                {
                    // Length > 11 with the prefix check means at least one character follows
                    // "FilterField", which is 11 characters long. That suffix is used to look up
                    // the matching FilterValue.
                    if (key.Length > 11 && key.StartsWith("FilterField"))
                    {
                        key = key.Substring(11);
                        // Keyed by field name, so two FilterField parameters naming the same field
                        // make Dictionary.Add throw. The stored value is the suffix used to find
                        // the FilterValue partner.
                        filterFields.Add(value, key);
                    }
                }
            }

            foreach (KeyValuePair<String, String> kv in filterFields)
            {
                String value;
                if (parameters.TryGetValue("FilterValue" + kv.Value, out value) && value != null)
                {
                    // Keys come from filterFields and are therefore unique, so this Add cannot
                    // collide.
                    filters.Add(kv.Key, value);
                }
            }

            return filters;
        }

        public static SPList GetList(SPWeb web, String url)
        {
            return GetListFromParentWeb(web, url);
        }

        /// <summary>
        /// Resolves a list from an absolute URL by opening its own site and web. Any failure,
        /// including a URL that names no site, returns null.
        /// </summary>
        public static SPList GetList(String absoluteUrl)
        {
            SPList targetList = null;

            // try to resolve target item
            try
            {
                SPSite relatedSite = new SPSite(absoluteUrl);
                try
                {
                    SPWeb relatedWeb = relatedSite.OpenWeb();
                    try
                    {
                        targetList = GetList(relatedWeb, absoluteUrl);
                    }
                    finally
                    {
                        TryDisposeWeb(relatedWeb);
                    }
                }
                finally
                {
                    TryDisposeSite(relatedSite);
                }
            }
            catch (Exception) { }

            return targetList;
        }

        /// <summary>
        /// Prefixes a relative URL with the web's server-relative path before GetList. Example: web
        /// "/sites/a" and "Lists/Tasks" give "/sites/a/Lists/Tasks". Returns null when GetList
        /// throws, such as when no list matches.
        /// </summary>
        public static SPList GetListFromParentWeb(SPWeb parentWeb, String url)
        {
            SPList list = null;
            try
            {
                //If the target is not fully qualified (or relative to the root of the site) make it so
                if (!url.Contains("://") && !url.StartsWith(parentWeb.ServerRelativeUrl))
                {
                    url = SPUrlUtility.CombineUrl(parentWeb.ServerRelativeUrl, url);
                }
                list = parentWeb.GetList(url);
            }
            catch { }

            return list;
        }

        /// <summary>
        /// Returns the view named by the URL. When the URL points at a list page instead of a view
        /// page, it returns that list's default view. If no list is found, list.DefaultView throws
        /// on null and the outer catch returns null.
        /// </summary>
        public static SPView GetView(SPWeb web, String url)
        {
            SPView view = null;
            try
            {
                //If the target is not fully qualified (or relative to the root of the site) make it so
                if (!url.Contains("://") && !url.StartsWith(web.ServerRelativeUrl))
                {
                    url = SPUrlUtility.CombineUrl(web.ServerRelativeUrl, url);
                }

                try
                {
                    //This call will fail if the url is not pointing to a view ( for example a list screen)
                    view = web.GetViewFromUrl(url);
                }
                catch {}

                //If this is the case get the default view
                if (view == null)
                {
                    // GetList returns null instead of throwing, which is what sends a missing list
                    // to the outer catch.
                    SPList list = GetList(web, url);
                    view = list.DefaultView;
                }
            }
            catch { }

            return view;
        }

        public static SPFolder EnsureFolder(SPWeb web, string url)
        {
            return EnsureFolder(web, url, true);
        }

        /// <summary>
        /// Creates every missing folder along the path, from the top down, by recursing on the
        /// parent path first. Example: "Docs/A/B" with only "Docs" existing creates A under Docs,
        /// then B under A. A path with no slash after the first character uses the web's root
        /// folder as its parent.
        /// </summary>
        public static SPFolder EnsureFolder(SPWeb web, string url, bool createAsListFolder)
        {
            SPFolder folder = web.GetFolder(url);

            if (!folder.Exists)
            {
                int separatorIndex = url.LastIndexOf('/');
                SPFolder parentFolder = (separatorIndex > 0) ? EnsureFolder(web, url.Remove(separatorIndex), createAsListFolder) : web.RootFolder;
                if (parentFolder != null)
                {
                    String folderName = url.Substring(separatorIndex + 1);
                    // A parent that belongs to a list (ParentListId not Guid.Empty) gets the new
                    // folder as a list folder item when that is requested. Otherwise
                    // SubFolders.Add creates a plain folder, which also happens for folders
                    // outside any list.
                    if (createAsListFolder && Guid.Empty != parentFolder.ParentListId)
                    {
                        SPList list = web.Lists[parentFolder.ParentListId];
                        SPListItem newListItem = list.Items.Add(parentFolder.ServerRelativeUrl, SPFileSystemObjectType.Folder, folderName);

                        if (list.EnableModeration)
                        {
                            // On moderated lists the folder is approved before the single Update,
                            // so it is saved already approved.
                            newListItem.ModerationInformation.Status = SPModerationStatusType.Approved;
                        }

                        newListItem.Update();
                        folder = newListItem.Folder;
                    }
                    else
                    {
                        folder = parentFolder.SubFolders.Add(folderName);
                    }
                }
                else
                {
                    // A null parent stops creation, and the null is passed back up through every
                    // level of the recursion.
                    folder = null;
                }
            }

            return folder;
        }

        public static void UpdateCalendarViewStyleCollection(SPCalendarViewStyleCollection collection)
        {
            // Serialises every style into one CalendarViewStyle element each. Text attributes are
            // HTML-encoded, and the Default flag is upper-cased to TRUE or FALSE.
            var builder = new StringBuilder();
            foreach (SPCalendarViewStyle viewStyle in collection)
            {
                builder.AppendFormat(
                    "<CalendarViewStyle Title='{0}' Type='{1}' Template='{2}' Sequence='{3}' Default='{4}' />",
                    SPHttpUtility.HtmlEncode(viewStyle.Title),
                    SPHttpUtility.HtmlEncode(viewStyle.Type),
                    SPHttpUtility.HtmlEncode(viewStyle.Template),
                    viewStyle.Sequence.ToString(),
                    viewStyle.Default.ToString().ToUpper() );
            }
            var innerXml = builder.ToString();
            // The whole markup is escaped once more before being handed to SetInnerXmlForNode for
            // the CalendarViewStyles node.
            innerXml = innerXml.Replace(">", "&gt;").Replace("<", "&lt;");
            // An empty collection produces an empty string, so the view is neither changed nor
            // updated.
            if (!string.IsNullOrEmpty(innerXml))
            {

                var wrapperview = new WrapperObject(collection.View);
                wrapperview.Invoke("SetInnerXmlForNode", "CalendarViewStyles", innerXml);
                // A failed view update is only traced and not rethrown, so callers get no signal
                // of the failure.
                try
                {
                    collection.View.Update();
                }
                catch
                {
                    Trace.TraceError("SPHelper: Could not update view '{0}' with calendarviewstyles at '{1}'", collection.View.Title, collection.View.ServerRelativeUrl);
                }
            }
        }

        /// <summary>
        /// Extracts an SPSchedule instance from the string passed as parameter.
        /// </summary>
        /// <param name="scheduleString">A string expression as produced by a call to one of the SPSchedule.ToString() overloads.</param>
        /// <returns>An SPSchedule instance that has been constructed from the parameter scheduleString.</returns>
        public static SPSchedule ScheduleFromString( string scheduleString )
        {
            // Falls back to a plain date string when SPSchedule.FromString yields null, and turns
            // that date into a one-time schedule. The parse uses the current culture. When neither
            // form matches, the result is null.
            SPSchedule schedule = SPSchedule.FromString( scheduleString );
            DateTime date;
            if ( schedule == null && DateTime.TryParse( scheduleString, out date ) )
            {
                schedule = new SPOneTimeSchedule( date );
            }
            return schedule;
        }

        /// <summary>
        /// Returns the first list in the web's enumeration order whose base template matches, or
        /// null when none matches.
        /// </summary>
        public static SPList GetFirstListOf(SPWeb web, SPListTemplateType listTemplateType)
        {
            foreach (SPList list in web.Lists)
            {
                if (list.BaseTemplate == listTemplateType)
                    return list;
            }
            return null;
        }


        #region List Templates

        /// <summary>
        /// A template matches only when both its feature ID and its numeric type are equal, because
        /// different features can reuse the same type number.
        /// </summary>
        public static SPListTemplate GetListTemplate(SPListTemplateCollection listTemplates, Guid featureId, int type)
        {
            foreach (SPListTemplate listTemplate in listTemplates)
            {
                if (listTemplate.FeatureId == featureId && (int)listTemplate.Type == type)
                {
                    return listTemplate;
                }
            }

            return null;
        }

        public static SPListTemplate GetListTemplate(SPList list)
        {
            SPWeb web = list.ParentWeb;
            SPListTemplate template = null;
            // The template == null condition ends the loop at the first match, and null entries in
            // the collection are skipped.
            for (int index = 0; index < web.ListTemplates.Count && template == null; index++)
            {
                SPListTemplate spTemplate = web.ListTemplates[index];
                if (spTemplate != null && spTemplate.FeatureId == list.TemplateFeatureId && spTemplate.Type == list.BaseTemplate)
                {
                    template = spTemplate;
                }
            }
            return template;
        }

        #endregion List Templates

        #region "Site & Web Handling"
        /// <summary>
        /// Deletes a web tree depth-first, so each subweb's subtree is gone before its parent's
        /// Delete runs. Errors while walking the subwebs are swallowed, and the passed web is still
        /// deleted. Subwebs are disposed here, but the passed web stays the caller's to dispose.
        /// </summary>
        public static void DeleteWeb(SPWeb web)
        {
            try
            {
                foreach (SPWeb subWeb in web.Webs)
                {
                    DeleteWeb(subWeb);
                    subWeb.Dispose();
                }
            }
            catch 
            { 
            }

            web.Delete();  
       }

        /// <summary>
        /// Disposes a web opened by this code without closing the context's own web. With a context
        /// present, the web is kept only when both its ID and its hash code equal the context
        /// web's. If either differs, it is disposed. A null web is ignored.
        /// </summary>
        public static void TryDisposeWeb(SPWeb web)
        {
            if (web != null)
            {
                //never dispose the context web
                if (SPContext.Current != null)
                {
                    int currentWebHash = SPContext.Current.Web.GetHashCode();
                    int webToDisposeHash = web.GetHashCode();

                    Guid currentWebID = SPContext.Current.Web.ID;
                    Guid webtoDisposeID = web.ID;

                    if (webtoDisposeID != currentWebID || webToDisposeHash != currentWebHash)
                    {
                        web.Dispose();
                    }
                }
                else
                {
                    // With no SPContext, such as in a timer job or a console tool, every non-null
                    // web is disposed.
                    web.Dispose();
                }
            }
        }

        /// <summary>
        /// Same rule as TryDisposeWeb, applied to site collections and SPContext.Current.Site.
        /// </summary>
        public static void TryDisposeSite(SPSite site)
        {
            if (site != null)
            {
                //never dispose the context site
                if (SPContext.Current != null)
                {
                    int currentSiteHash = SPContext.Current.Site.GetHashCode();
                    int siteToDisposeHash = site.GetHashCode();

                    Guid currentSiteID = SPContext.Current.Site.ID;
                    Guid siteToDisposeID = site.ID;

                    if (siteToDisposeID != currentSiteID || siteToDisposeHash != currentSiteHash)
                    {
                        site.Dispose();
                    }
                }
                else
                {
                    site.Dispose();
                }
            }
        }
        #endregion "Site & Web Handling"

        #region "Users & Groups Handling"

        /// <summary>
        /// Makes a resolved user or security group available in the web and returns it. A negative
        /// PrincipalId is taken to mean the principal is not yet in SiteUsers, so it is added first
        /// with an empty notes field. SharePoint groups are only looked up, never created, and
        /// other principal types give null.
        /// </summary>
        public static SPPrincipal EnsurePrincipal(SPPrincipalInfo principal, SPWeb web)
        {
            if (principal.PrincipalType == SPPrincipalType.User || principal.PrincipalType == SPPrincipalType.SecurityGroup)
            {
                if (principal.PrincipalId < 0)
                {
                    web.SiteUsers.Add(principal.LoginName, principal.Email, principal.DisplayName, String.Empty);
                }

                return web.SiteUsers[principal.LoginName];
            }
            else if (principal.PrincipalType == SPPrincipalType.SharePointGroup)
            {
                if (principal.PrincipalId < 0)
                {
                    return null; //Group is not added manually
                }
                else
                {
                    return web.SiteGroups[principal.LoginName];
                }
            }
            else
            {
                return null; //principal is something else than a group or a user
            }
        }

        /// <summary>
        /// Entries that EnsurePrincipal cannot return are skipped, so the result can be shorter
        /// than the input.
        /// </summary>
        public static List<SPPrincipal> EnsurePrincipals(List<SPPrincipalInfo> principalInfos, SPWeb web)
        {
            List<SPPrincipal> principals = new List<SPPrincipal>();
            foreach (SPPrincipalInfo pInfo in principalInfos)
            {
                SPPrincipal principalToAdd = EnsurePrincipal(pInfo, web);
                if (principalToAdd != null)
                {
                    principals.Add(principalToAdd);
                }
            }

            return principals;
        }

        public static SPPrincipal GetPrincipal(SPWeb web, SPPrincipalInfo info)
        {
            return GetPrincipal(web, info.LoginName);
        }

        /// <summary>
        /// Tries users of the site collection first, then the web's groups, then the site's groups.
        /// A user whose login equals a group name therefore wins. Each lookup's exception is
        /// swallowed, so the result is null when none matches.
        /// </summary>
        public static SPPrincipal GetPrincipal(SPWeb web, string loginName)
        {
            SPPrincipal principal = null;

            try { principal = web.AllUsers[loginName]; } 
            catch {}

            try { if (principal == null) principal = web.Groups[loginName]; } 
            catch {}

            try { if (principal == null) principal = web.SiteGroups[loginName]; } 
            catch { }

            return principal;
        }

        public static SPPrincipal EnsureGroup(SPWeb web, String input)
        {
            return EnsureGroup(web, input, true);
        }

        /// <summary>
        /// Returns any existing principal with that name, which may be a user, not only a group.
        /// Otherwise it creates a site group owned by the site owner, with no default user and an
        /// empty description. With addToSite the group also joins the web's associated groups,
        /// which needs web.Update.
        /// </summary>
        public static SPPrincipal EnsureGroup(SPWeb web, String input, bool addToSite)
        {
            SPPrincipal princ = GetPrincipal(web, input);

            if (princ == null)
            {
                web.SiteGroups.Add(input, web.Site.Owner, null, String.Empty);
                SPGroup group = web.SiteGroups[input];
                princ = group;
                if (addToSite)
                {
                    web.AssociatedGroups.Add(group);
                    web.Update();
                }
            }

            return princ;
        }

        /// <summary>
        /// Accepts either a lookup value such as "15;#Reviewer", resolved by ID 15, or an account
        /// name looked up in AllUsers. Returns null for a null web, an empty string, or when both
        /// lookups fail.
        /// </summary>
        public static SPUser GetUser(string strUser, SPWeb web)
        {
            if (web != null && !string.IsNullOrEmpty(strUser))
            {
                strUser = strUser.Trim();

                try
                {
                    // SPUser lookup value
                    SPFieldLookupValue lookupValue = new SPFieldLookupValue(strUser);
                    return web.AllUsers.GetByID(lookupValue.LookupId);
                }
                catch { }

                // Account name
                try { return web.AllUsers[strUser]; }
                catch { }
            }
            return null;
        }

        public static List<SPPrincipalInfo> GetPrincipals(SPWeb web, SPFieldLookupValueCollection collection)
        {
            return GetPrincipals(web, collection, SPPrincipalType.All);
        }

        public static List<SPPrincipalInfo> GetPrincipals(SPWeb web, SPFieldLookupValueCollection collection, SPPrincipalType scopes)
        {
            return GetPrincipals(web, collection, scopes, false);
        }

        /// <summary>
        /// Resolves each lookup's display text, not its ID, and concatenates the results in
        /// collection order.
        /// </summary>
        public static List<SPPrincipalInfo> GetPrincipals(SPWeb web, SPFieldLookupValueCollection collection, SPPrincipalType scopes, bool recursively)
        {
            List<SPPrincipalInfo> principals = new List<SPPrincipalInfo>();
            foreach (SPFieldLookupValue lookup in collection)
            {
                principals.AddRange(GetPrincipals(web, lookup.LookupValue, scopes, recursively));
            }

            return principals;
        }

        public static List<SPPrincipalInfo> GetPrincipals(SPWeb web, String input)
        {
            return GetPrincipals(web, input, SPPrincipalType.All);
        }

        public static List<SPPrincipalInfo> GetPrincipals(SPWeb web, String input, SPPrincipalType scopes)
        {
            return GetPrincipals(web, input, scopes, false);
        }

        /// <summary>
        /// Resolves one name across all principal sources. A non-user with recursively set is
        /// expanded to its member users. Otherwise the single resolved entry is returned. An
        /// unresolved name or a resolve failure gives an empty list, never null.
        /// </summary>
        public static List<SPPrincipalInfo> GetPrincipals(SPWeb web, String input, SPPrincipalType scopes, bool recursively)
        {
            // The 500 cap is passed to each group expansion separately, and the maxReached flag is
            // not passed on to the caller.
            int maxResults = 500;
            bool maxReached;

            List<SPPrincipalInfo> collection = new List<SPPrincipalInfo>();
            SPPrincipalInfo info = null;

            try
            {
                info = SPUtility.ResolvePrincipal(web, input, scopes, SPPrincipalSource.All,
                                                        null, false);
            }
            catch { }
            if (info != null && info.PrincipalType != SPPrincipalType.None)
            {
                if (info.PrincipalType != SPPrincipalType.User && recursively != false)
                        collection.AddRange(GetPrincipalsInGroupRecursively(web, info.LoginName, maxResults, out maxReached));
                else
                    collection.Add(info);
            }

            return collection;
        }

        /// <summary>
        /// Expands a group into users by recursing into every nested non-user member. Each level
        /// reads at most max members. No de-duplication is done, so a user reached through two
        /// groups appears twice.
        /// </summary>
        private static List<SPPrincipalInfo> GetPrincipalsInGroupRecursively(SPWeb web, String input, int max, out bool reached)
        {
            List<SPPrincipalInfo> collection = new List<SPPrincipalInfo>();
            SPPrincipalInfo[] users = SPUtility.GetPrincipalsInGroup(web, input, max, out reached);
            foreach (SPPrincipalInfo user in users)
            {
                if (user.PrincipalType == SPPrincipalType.User)
                    collection.Add(user);
                else if(user.PrincipalType != SPPrincipalType.None)
                    collection.AddRange(GetPrincipalsInGroupRecursively(web, user.LoginName, max, out reached));
            }
            return collection;
        }

        /// <summary>
        /// Tries the string first as a user field value, the "id;#name" collection form. If that
        /// gives nothing, it splits on commas and semicolons and resolves each part through
        /// GetUser. Parts that do not resolve are skipped. Returns null, not an empty list, when
        /// nothing resolves.
        /// </summary>
        public static List<SPUser> GetUsers(String usersString, SPWeb web)
        {
            if (web != null && !String.IsNullOrEmpty(usersString))
            {
                // Remove leading and trailing whitespaces
                usersString = usersString.Trim();

                // SPFieldUserValueCollection lookup value collection
                SPFieldUserValueCollection lookupValueCollection = null;
                try
                {
                    lookupValueCollection = new SPFieldUserValueCollection(web, usersString);

                    if (lookupValueCollection.Count > 0)
                    {
                        // Returns the User of every parsed value; the comma-separated fallback
                        // below is not tried once this form yields entries.
                        return lookupValueCollection.ConvertAll<SPUser>(delegate(SPFieldUserValue userValue) { return userValue.User; });
                    }
                }
                catch { }

                String[] users;
                try
                {
                    // Contains comma separated list of account-name and/or user IDs
                    users = usersString.Split(new Char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
                    List<SPUser> spUsers = new List<SPUser>();
                    foreach (String user in users)
                    {
                        SPUser spUser = GetUser(user, web);
                        if(spUser != null)
                        {
                            spUsers.Add(spUser);
                        }
                    }
                    if (spUsers.Count > 0)
                    {
                        return spUsers;
                    }
                }
                catch { }
            }

            return null;
        }

    // Extracts users that are split by a certain delimitter
    public static List<SPUser> ExtractUsers(String strUsers, String separator, SPWeb web)
    {
        List<SPUser> users = new List<SPUser>();

        String[] items = strUsers.Split(new String[] { separator }, StringSplitOptions.RemoveEmptyEntries);

        foreach (String item in items)
        {
            List<SPUser> tmp = GetUsers(item, web);
            
            if (tmp != null)
            {
                users.AddRange(tmp);
            }
        }

        return users;
    }

        /// <summary>
        /// ORs comma-separated SPBasePermissions names into one mask. Example:
        /// "ViewListItems,AddListItems" sets both bits. Empty entries are skipped, a null or empty
        /// string gives EmptyMask, and an unknown name makes Enum.Parse throw, which propagates.
        /// </summary>
        public static SPBasePermissions ParsePermissions(String strPerms)
        {
            SPBasePermissions perms = SPBasePermissions.EmptyMask;

            if (!String.IsNullOrEmpty(strPerms))
            {
                Char[] separators = { ',' };
                foreach (String strPermission in strPerms.Split(separators))
                {
                    if (!String.IsNullOrEmpty(strPermission))
                        perms = perms | ParsePermission(strPermission);
                }
            }

            return perms;
        }

        public static SPBasePermissions ParsePermission(String strPerm)
        {
            // Enum.Parse here is case-sensitive and throws ArgumentException for a name not
            // defined in SPBasePermissions.
            return (SPBasePermissions)Enum.Parse(typeof(SPBasePermissions), strPerm);
        }

        public static bool GiveRoleTo(ISecurableObject securableObject, String strPrincipal, String strRoleDefinition, SPWeb web)
        {
            // EnsureGroup creates a site group when the name is unknown and adds it to the web's
            // associated groups, so this call can create a group as a side effect. It returns
            // false only when the role definition is missing.
            SPPrincipal principal = EnsureGroup(web, strPrincipal);
            SPRoleDefinition roleDefinition = GetRoleDefinition(web, strRoleDefinition);

            if (roleDefinition != null && principal != null)
            {
                SPRoleAssignment roleAssignment = GetRoleAssignment(securableObject.RoleAssignments, principal);
                // The binding is made before the assignment is added, which saves both. GetRoleAssignment
                // returns either the existing assignment or a new, unattached one.
                roleAssignment.RoleDefinitionBindings.Add(roleDefinition);
                securableObject.RoleAssignments.Add(roleAssignment);

                return true;
            }

            return false;
        }

        /// <summary>
        /// The RoleDefinitions indexer throws for an unknown name; that is turned into a null
        /// return.
        /// </summary>
        public static SPRoleDefinition GetRoleDefinition(SPWeb myweb, string name)
        {
            SPRoleDefinition rdef = null;
            try
            {
                rdef = myweb.RoleDefinitions[name];
            }
            catch { }
            return rdef;
        }

        /// <summary>
        /// A failed lookup of the principal's assignment leaves role null, and a new, unattached
        /// assignment is created. The caller must add it to the collection.
        /// </summary>
        public static SPRoleAssignment GetRoleAssignment(SPRoleAssignmentCollection roleCollection, SPPrincipal principal)
        {
            SPRoleAssignment role = null;
            try
            {
                role = roleCollection.GetAssignmentByPrincipal(principal);
            }
            catch { }

            if (role == null)
            {
                role = new SPRoleAssignment(principal);
            }

            return role;
        }

        /// <summary>
        /// Calls SPUtility's GetIsecurableObjectFromUrl by name through WrapperType. A result that
        /// is not an ISecurableObject comes back as null.
        /// </summary>
        public static ISecurableObject GetSecurableObject(SPWeb web, String objectServerRelativeUrl)
        {
            WrapperType spUtilityType = new WrapperType(typeof(SPUtility));
            object secObj = spUtilityType.Invoke("GetIsecurableObjectFromUrl", web, objectServerRelativeUrl);
            return (secObj as ISecurableObject);
        }

        /// <summary>
        /// Compares two securable objects by identity, not by reference: lists and webs by ID,
        /// items by UniqueId. Different types, unlisted types or null arguments give false.
        /// </summary>
        public static bool CompareSecurableObjects(ISecurableObject secObj1, ISecurableObject secObj2)
        {
            if(secObj1 is SPList && secObj2 is SPList)
            {
                return (secObj1 as SPList).ID == (secObj2 as SPList).ID;
            }

            if (secObj1 is SPListItem && secObj2 is SPListItem)
            {
                return (secObj1 as SPListItem).UniqueId == (secObj2 as SPListItem).UniqueId;
            }

            if (secObj1 is SPWeb && secObj2 is SPWeb)
            {
                return (secObj1 as SPWeb).ID == (secObj2 as SPWeb).ID;
            }

            return false;
        }
        #endregion "Users & Groups Handling"

        #region "InternalFieldId Handling"
        /// <summary>
        /// Looks the field up by internal name first. It then falls back to the string indexer,
        /// which takes the name as a display name. On failure fieldId is Guid.Empty and the result
        /// is false.
        /// </summary>
        public static bool TryGetListFieldId(String internalName, SPList list, out Guid fieldId)
        {
            try
            {
                fieldId = list.Fields.GetFieldByInternalName(internalName).Id;
                return true;

            }
            catch { }

            try
            {
                fieldId = list.Fields[internalName].Id;
                return true;
            }
            catch { }

            fieldId = new Guid();
            return false;
        }

        /// <summary>
        /// Returns a Guid when the value's text parses as one, and the original object otherwise. A
        /// null field makes ToString throw, which is caught, so null comes back.
        /// </summary>
        public static object TryConvertToGuid(object field)
        {
            try
            {
                return new Guid(field.ToString());
            }
            catch { }
            return field;
        }
        #endregion "InternalFieldId Handling"

        #region "Mail Sending"
        public static bool SendEmail(String to, String subject, String body)
        {
            // Uses the context web, so it needs SPContext.Current.
            return SendEmail(to, subject, body, SPContext.Current.Web);
        }

        /// <summary>
        /// The sender is always the web application's outbound sender address. A null body returns
        /// false without sending; otherwise the result is whatever SPUtility.SendEmail reports.
        /// </summary>
        public static bool SendEmail(String to, String subject, String body, SPWeb web)
        {

            if (body != null)
            {
                StringDictionary headers = new StringDictionary();
                headers.Add("to", to);
                headers.Add("from", web.Site.WebApplication.OutboundMailSenderAddress);
                headers.Add("subject", subject);

                return SPUtility.SendEmail(web, headers, body);
            }

            return false;
        }

        public static bool SendEmail(String to, String cc, string bcc, String subject, String body)
        {
            return SendEmail(to, cc, bcc, subject, body, SPContext.Current.Web);
        }

        /// <summary>
        /// Cc and bcc headers are added only when non-empty. Both the recipient and the body must
        /// be non-null, or false is returned without sending.
        /// </summary>
        public static bool SendEmail(string to, string cc, string bcc, string subject, string body, SPWeb web)
        {

            if (body != null && to != null)
            {
                StringDictionary headers = new StringDictionary();
                if (!string.IsNullOrEmpty(cc))
                {
                    headers.Add("cc", cc);
                }
                if (!string.IsNullOrEmpty(bcc))
                {
                    headers.Add("bcc", bcc);
                }
                headers.Add("to", to);
                headers.Add("from", web.Site.WebApplication.OutboundMailSenderAddress);
                headers.Add("subject", subject);
                return SPUtility.SendEmail(web, headers, body);
            }

            return false;
        }
        #endregion "Mail Sending"

        #region "Culture Info"
        /// <summary>
        /// Builds the culture from the web's LCID with user overrides off, so machine-level
        /// regional settings do not change formats. An LCID the runtime cannot create gives null.
        /// </summary>
        public static CultureInfo GetCultureInfo(SPWeb web)
        {
            CultureInfo ci = null;
            int lcid = (int)web.Language;
            try
            {
                ci = new CultureInfo(lcid, false);
            }
            catch (Exception)
            {
            }
            return ci;
        }
        /// <summary>
        /// Outside a request context this is the invariant culture. Inside one it can still be null
        /// when the web's LCID is unsupported.
        /// </summary>
        public static CultureInfo CurrentCultureInfo
        {
            get
            {
                if (SPContext.Current == null)
                    return CultureInfo.InvariantCulture;
                return GetCultureInfo( SPContext.Current.Web);
            }
        }
        #endregion

        #region "Upload"
        public static SPFile UploadFileTo(HttpPostedFile postedFile, String documentLibraryUrl, FileUploadMode modeDestinationAlreadyExists)
        {
            return UploadFileTo(postedFile, documentLibraryUrl, String.Empty, modeDestinationAlreadyExists);
        }
        /// <summary>
        /// Uploads into the root folder of the library that the URL names. An empty post returns
        /// null, and without a filename the client's file name is used with any client path
        /// removed. The site and web are opened here and disposed by the using blocks.
        /// </summary>
        public static SPFile UploadFileTo(HttpPostedFile postedFile, String documentLibraryUrl, String filename, FileUploadMode modeDestinationAlreadyExists)
        {
            SPFile newFile = null;

            if (postedFile.ContentLength > 0)
            {
                if (String.IsNullOrEmpty(filename))
                {
                    filename = Path.GetFileName(postedFile.FileName);
                }

                using (SPSite site = new SPSite(documentLibraryUrl))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        SPList list = web.GetListFromUrl(documentLibraryUrl);
                        // A URL that names a list other than a document library leaves lib null,
                        // and nothing is uploaded.
                        SPDocumentLibrary lib = list as SPDocumentLibrary;

                        if (lib != null)
                        {
                            try
                            {
                                bool overwrite = (modeDestinationAlreadyExists == FileUploadMode.Overwrite);
                                // Only Overwrite replaces an existing file. In the other modes Add
                                // throws on a name clash, and the catch leaves newFile null.
                                newFile = lib.RootFolder.Files.Add(filename, postedFile.InputStream, overwrite);
                            }
                            catch { }

                            // ReturnCurrent then fetches the existing file with that name, while
                            // DoNothing returns null.
                            if (newFile == null && modeDestinationAlreadyExists == FileUploadMode.ReturnCurrent)
                            {
                                try
                                {
                                    newFile = lib.RootFolder.Files[filename];
                                }
                                catch { }
                            }
                        }
                    }
                }
            }

            return newFile;
        }
        /// <summary>
        /// Selects what UploadFileTo does when a file with the target name already exists in the
        /// library's root folder.
        /// </summary>
        public enum FileUploadMode
        {
            /// <summary>
            /// Replaces the existing file with the uploaded content.
            /// </summary>
            Overwrite,
            /// <summary>
            /// Leaves the existing file alone and returns null.
            /// </summary>
            DoNothing,
            /// <summary>
            /// Leaves the existing file alone and returns it.
            /// </summary>
            ReturnCurrent
        }
        #endregion "Upload"
    }
}
