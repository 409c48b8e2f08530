// Stand-in for SharePoint: SPUtility, SPHttpUtility and the other utilities, working on the in-memory farm and this machine's SMTP server.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net.Mail;
using System.Text;
using System.Web;

namespace Microsoft.SharePoint.Utilities
{
    public enum PermissionContext { CurrentSite, CurrentList, CurrentItem, RootSite, CurrentFolder }
    public enum PermissionMode { All, Any }

    [Flags]
    public enum SPPrincipalType { None = 0, User = 1, DistributionList = 2, SecurityGroup = 4, SharePointGroup = 8, All = 15 }

    [Flags]
    public enum SPPrincipalSource { None = 0, UserInfoList = 1, Windows = 2, MembershipProvider = 4, RoleProvider = 8, All = 15 }

    [Flags]
    public enum SPRedirectFlags { Default = 0, CheckUrl = 1, Trusted = 2, RelativeToLayoutsPage = 4, UseSource = 8, DoNotEncodeUrl = 16, DoNotEndResponse = 32, Static = 64 }

    public class SPPrincipalInfo
    {
        internal SPPrincipalInfo(string loginName, string displayName, string email, int principalId, SPPrincipalType type)
        {
            LoginName = loginName; DisplayName = displayName; Email = email; PrincipalId = principalId; PrincipalType = type;
        }

        public string LoginName { get; private set; }
        public string DisplayName { get; private set; }
        public string Email { get; private set; }
        public int PrincipalId { get; private set; }
        public SPPrincipalType PrincipalType { get; private set; }
    }

    /// <summary>A mail that reached a list through the host's mail drop folder.</summary>
    public class SPEmailMessage
    {
        private readonly NameValueCollection headers = new NameValueCollection(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Only the header block, up to the first empty line, is read, and the body is dropped,
        /// whereas SharePoint's SPEmailMessage also gives the body and attachments. A folded line
        /// is joined to the previous header with one space.
        /// </summary>
        internal SPEmailMessage(string text)
        {
            StringReader reader = new StringReader(text);
            string line, last = null;
            while (!string.IsNullOrEmpty(line = reader.ReadLine()))
            {
                if ((line[0] == ' ' || line[0] == '\t') && last != null) { headers[last] = headers[last] + " " + line.Trim(); continue; }
                int colon = line.IndexOf(':');
                if (colon <= 0) continue;
                last = line.Substring(0, colon).Trim();
                headers[last] = line.Substring(colon + 1).Trim();
            }
        }

        public string GetHeaderValue(string name) { return headers[name]; }
    }

    public static class RightsSensitiveVisibilityHelper
    {
        public static bool UserHasRights(PermissionContext context, SPBasePermissions permissions, PermissionMode mode, SPList list)
        {
            SPWeb web = list != null ? list.ParentWeb : SPContext.Current.Web;
            SPBasePermissions effective = list != null && context == PermissionContext.CurrentList ? list.EffectiveBasePermissions : web.RoleAssignments.PermissionsOf(web.CurrentUser);
            if (mode == PermissionMode.All) return (effective & permissions) == permissions;
            return permissions == SPBasePermissions.EmptyMask || (effective & permissions) != 0;
        }
    }

    public static class SPHttpUtility
    {
        public static string HtmlEncode(string value) { return HttpUtility.HtmlEncode(value); }
        public static string HtmlUrlAttributeEncode(string value) { return HttpUtility.HtmlAttributeEncode(value); }
        public static string UrlPathEncode(string urlToEncode, bool allowHashParameter) { return UrlPathEncode(urlToEncode, allowHashParameter, false); }

        public static string UrlPathEncode(string urlToEncode, bool allowHashParameter, bool delayEncodingOfDblQuote)
        {
            if (urlToEncode == null) return null;
            string encoded = HttpUtility.UrlPathEncode(urlToEncode);
            if (!allowHashParameter) encoded = encoded.Replace("#", "%23");
            return delayEncodingOfDblQuote ? encoded.Replace("%22", "\"") : encoded.Replace("\"", "%22");
        }

        public static string EcmaScriptStringLiteralEncode(string scriptLiteralToEncode)
        {
            if (scriptLiteralToEncode == null) return null;
            StringBuilder sb = new StringBuilder();
            foreach (char c in scriptLiteralToEncode)
            {
                if (c == '\\' || c == '\'' || c == '"') sb.Append('\\').Append(c);
                else if (c < 32 || c == '<' || c == '>' || c == '&') sb.AppendFormat("\\u{0:x4}", (int)c);
                else sb.Append(c);
            }
            return sb.ToString();
        }
    }

    public static class SPUrlUtility
    {
        public static string CombineUrl(string baseUrlPath, string additionalNodes)
        {
            if (string.IsNullOrEmpty(additionalNodes)) return baseUrlPath;
            return (baseUrlPath ?? "").TrimEnd('/') + "/" + additionalNodes.TrimStart('/');
        }
    }

    public static class SPUtility
    {
        public static readonly string WebRelativeUrlPrefix = "~site/";
        public static readonly string SiteRelativeUrlPrefix = "~sitecollection/";

        public static string GetFullUrl(SPSite Site, string WebUrl) { return Site.MakeFullUrl(WebUrl); }

        public static string GetServerRelativeUrlFromPrefixedUrl(string url)
        {
            SPContext context = SPContext.Current;
            if (url.StartsWith(WebRelativeUrlPrefix, StringComparison.OrdinalIgnoreCase))
                return SPUrlUtility.CombineUrl(context != null ? context.Web.ServerRelativeUrl : "/", url.Substring(WebRelativeUrlPrefix.Length));
            if (url.StartsWith(SiteRelativeUrlPrefix, StringComparison.OrdinalIgnoreCase))
                return SPUrlUtility.CombineUrl(context != null ? context.Site.ServerRelativeUrl : "/", url.Substring(SiteRelativeUrlPrefix.Length));
            return url;
        }

        public static bool Redirect(string url, SPRedirectFlags flags, HttpContext context) { return Redirect(url, flags, context, null); }

        public static bool Redirect(string url, SPRedirectFlags flags, HttpContext context, string queryString)
        {
            string source = context.Request.QueryString["Source"];
            if ((flags & SPRedirectFlags.UseSource) != 0 && !string.IsNullOrEmpty(source))
                url = source;
            else if ((flags & SPRedirectFlags.RelativeToLayoutsPage) != 0)
                url = SPUrlUtility.CombineUrl(SPContext.Current.Web.ServerRelativeUrl, "_layouts/" + url);
            if (!string.IsNullOrEmpty(queryString))
                url += (url.Contains("?") ? "&" : "?") + queryString;
            context.Response.Redirect(url, (flags & SPRedirectFlags.DoNotEndResponse) == 0);
            return true;
        }

        /// <summary>
        /// sources and usersContainer are not read in this stub. Every principal that Principals
        /// lists is tried in order, and the first of an allowed type that matches is returned,
        /// whereas SharePoint looks only in the sources named.
        /// </summary>
        public static SPPrincipalInfo ResolvePrincipal(SPWeb web, string input, SPPrincipalType scopes, SPPrincipalSource sources, SPUserCollection usersContainer, bool inputIsEmailOnly)
        {
            foreach (SPPrincipalInfo info in Principals(web))
                if ((info.PrincipalType & scopes) != 0 && Matches(info, input, inputIsEmailOnly))
                    return info;
            return null;
        }

        public static SPPrincipalInfo[] GetPrincipalsInGroup(SPWeb web, string input, int maxCount, out bool reachedMaxCount)
        {
            List<SPPrincipalInfo> members = new List<SPPrincipalInfo>();
            List<SPPrincipalInfo> all = Principals(web);
            GroupData group = web.Data.Site.Groups.Find(g => string.Equals(g.Name, input, StringComparison.OrdinalIgnoreCase));
            if (group != null)
            {
                foreach (int id in group.MemberIds)
                    members.Add(all.Find(p => p.PrincipalId == id));
            }
            else
            {
                string[] entry = FarmStore.Settings.Directory.Find(d => d.Length > 4 && d[3] == "group" && string.Equals(d[0], input, StringComparison.OrdinalIgnoreCase));
                if (entry != null)
                    foreach (string login in entry[4].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                        members.Add(all.Find(p => string.Equals(p.LoginName, login.Trim(), StringComparison.OrdinalIgnoreCase)));
            }
            members.RemoveAll(m => m == null);
            reachedMaxCount = members.Count > maxCount;
            if (reachedMaxCount) members.RemoveRange(maxCount, members.Count - maxCount);
            return members.ToArray();
        }

        /// <summary>The site's users and groups, then the host's user directory (users, and security groups marked "group").</summary>
        private static List<SPPrincipalInfo> Principals(SPWeb web)
        {
            List<SPPrincipalInfo> result = new List<SPPrincipalInfo>();
            lock (FarmStore.Lock)
            {
                foreach (UserData u in web.Data.Site.Users)
                    result.Add(new SPPrincipalInfo(u.LoginName, u.Name, u.Email, u.Id, SPPrincipalType.User));
                foreach (GroupData g in web.Data.Site.Groups)
                    result.Add(new SPPrincipalInfo(g.Name, g.Name, null, g.Id, SPPrincipalType.SharePointGroup));
                foreach (string[] d in FarmStore.Settings.Directory)
                    if (!result.Exists(p => string.Equals(p.LoginName, d[0], StringComparison.OrdinalIgnoreCase)))
                        result.Add(new SPPrincipalInfo(d[0], d[1], d[2], -1, d.Length > 3 && d[3] == "group" ? SPPrincipalType.SecurityGroup : SPPrincipalType.User));
            }
            return result;
        }

        private static bool Matches(SPPrincipalInfo info, string input, bool emailOnly)
        {
            if (string.IsNullOrEmpty(input)) return false;
            if (string.Equals(info.Email, input, StringComparison.OrdinalIgnoreCase)) return true;
            if (emailOnly) return false;
            string login = info.LoginName ?? "";
            return string.Equals(login, input, StringComparison.OrdinalIgnoreCase)
                || string.Equals(login.Substring(login.IndexOf('\\') + 1), input, StringComparison.OrdinalIgnoreCase)
                || string.Equals(info.DisplayName, input, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>Sends an HTML mail through the farm's SMTP server; false when it could not be sent.</summary>
        public static bool SendEmail(SPWeb web, StringDictionary messageHeaders, string messageBody)
        {
            // The mail settings are the farm's, so they are read with no request: a request that the host did not start has no configuration to give.
            HttpContext request = HttpContext.Current;
            HttpContext.Current = null;
            try
            {
                MailMessage message = new MailMessage();
                message.From = new MailAddress(messageHeaders["from"] ?? FarmStore.Settings.SenderAddress);
                foreach (string header in new[] { "to", "cc", "bcc" })
                {
                    if (string.IsNullOrEmpty(messageHeaders[header])) continue;
                    MailAddressCollection target = header == "to" ? message.To : header == "cc" ? message.CC : message.Bcc;
                    foreach (string address in messageHeaders[header].Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
                        target.Add(address.Trim());
                }
                message.Subject = messageHeaders["subject"];
                message.Body = messageBody;
                message.IsBodyHtml = true;
                using (SmtpClient client = new SmtpClient(FarmStore.Settings.SmtpServer, FarmStore.Settings.SmtpPort))
                    client.Send(message);
                return true;
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.TraceError("SendEmail failed: " + e.Message);
                return false;
            }
            finally
            {
                HttpContext.Current = request;
            }
        }

        // Non-public, reached by reflection (SPHelper.GetSecurableObject): the item, list or web at a server-relative URL.
        private static object GetIsecurableObjectFromUrl(SPWeb web, string url)
        {
            web = new SPWeb(FarmStore.FindWebByUrl(web.Data.Site, url));
            string rest;
            SPList list = web.FindListByUrl(url, out rest);
            if (list == null) return FarmStore.IsUnder(FarmStore.ToServerRelative(url), web.ServerRelativeUrl) ? web : null;
            if (string.IsNullOrEmpty(rest) || rest.StartsWith("Forms/", StringComparison.OrdinalIgnoreCase) || rest.EndsWith(".aspx", StringComparison.OrdinalIgnoreCase) && list.FindItemByPath(rest) == null) return list;
            return (object)list.FindItemByPath(rest) ?? list;
        }
    }
}
