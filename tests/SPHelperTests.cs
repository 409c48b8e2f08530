/*
 * Runs SPHelper and SPQueryBuilder against the test farm, with each test building a fresh web from
 * TestFarm.NewWeb. The helpers here are internal, so other tests in the assembly can use them.
 * Tasks seeds a known item set, Titles turns query results into comparable lists, InRequest fakes
 * a current HTTP request for the context-based overloads, and ReadMail finds delivered mail in the
 * SMTP server's folder. The farm's directory is shared settings, so entries are added to it under
 * FarmStore.Lock, with names made unique per web.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using PelteNix.SharePoint.Helpers;
using Xunit;

namespace PelteNix.Tests
{
    /// <summary>
    /// The facts share no instance state; each one builds its own web and items.
    /// </summary>
    public class SPHelperTests
    {
        /// <summary>
        /// Creates an item in folder, where an empty string means the list root, by joining folder
        /// to the root folder's URL. The Priority field must already exist, which Tasks ensures.
        /// </summary>
        internal static SPListItem AddItem(SPList list, string folder, string title, int priority)
        {
            SPListItem item = list.Items.Add(FarmStore.CombinePath(list.RootFolder.ServerRelativeUrl, folder), SPFileSystemObjectType.File, null);
            item["Title"] = title;
            item["Priority"] = priority;
            item.Update();
            return item;
        }

        /// <summary>The Tasks list with a Priority field, items alpha 1, delta 2, beta 2, gamma 3 and, in folder "sub", alphabet 4.</summary>
        internal static SPList Tasks(SPWeb web)
        {
            // Reuses the web's existing Tasks list and adds the Priority number field before any
            // item sets it.
            SPList list = web.Lists["Tasks"];
            list.AddField("Priority", "Priority", "Number");
            // Creation order fixes the IDs that later tests rely on: sub 1, alpha 2, delta 3, beta
            // 4, gamma 5, alphabet 6. The folder comes first so that AddItem can place alphabet
            // inside it.
            list.Items.Add(list.RootFolder.ServerRelativeUrl, SPFileSystemObjectType.Folder, "sub").Update();
            AddItem(list, "", "alpha", 1);
            AddItem(list, "", "delta", 2);
            AddItem(list, "", "beta", 2);
            AddItem(list, "", "gamma", 3);
            AddItem(list, "sub", "alphabet", 4);
            return list;
        }

        internal static List<string> Titles(SPListItemCollection items)
        {
            List<string> titles = new List<string>();
            // Folders have no Title, so falling back to Name lets "sub" appear in the compared
            // lists.
            foreach (SPListItem item in items) titles.Add(item.Title ?? item.Name);
            return titles;
        }

        internal static void InRequest(SPWeb web, string path, string query, Action action)
        {
            // Sets a current request for web.Url + path with the given query string, so SPHelper
            // overloads that take no web find this one. The finally clears it, so the code after
            // the call runs with no context, which is why the culture falls back to invariant.
            HttpContext.Current = new HttpContext(new HttpRequest("", web.Url + path, query), new HttpResponse(new StringWriter()));
            try { action(); }
            finally { HttpContext.Current = null; }
        }

        [Fact]
        public void QueryBuilderClausesAndViewsRunOverTheListItems()
        {
            SPList list = Tasks(TestFarm.NewWeb());
            SPQueryBuilder builder = new SPQueryBuilder();
            builder.AndContains("Title", "alp");
            builder.OrEquals(list.Fields["Title"], "gamma");
            builder.And(new LeqClause("Priority", "4", "Number"));
            builder.OrderBy("Priority", false);
            // Sorting by Priority with false puts gamma 3 before alpha 1. ToQuery(true) also
            // reaches the "sub" folder, which adds alphabet 4 at the front.
            Assert.Equal(new[] { "gamma", "alpha" }, Titles(list.GetItems(builder.ToQuery())));
            Assert.Equal(new[] { "alphabet", "gamma", "alpha" }, Titles(list.GetItems(builder.ToQuery(true))));

            // The view's Where keeps only Priority > 1, which drops alpha.
            list.DefaultView.Query = "<Where><Gt><FieldRef Name=\"Priority\" /><Value Type=\"Number\">1</Value></Gt></Where>";
            SPQueryBuilder inner = new SPQueryBuilder();
            inner.And(new GeqClause("Priority", "1", "Number"));
            inner.And(new NeqClause("Title", "gamma"));
            inner.And(new LtClause("Priority", "4", "Number"));
            inner.Or(new GtClause("Priority", "3", "Number"));
            SPQueryBuilder outer = new SPQueryBuilder();
            outer.And(list.DefaultView);
            outer.And(inner);
            outer.OrderBy("Title");
            // Tracing the items: the view drops alpha, and inner drops gamma through its title.
            // Alphabet fails < 4 but comes in through the Or, since 4 > 3. Sorted by Title, that
            // leaves alphabet, beta and delta.
            Assert.Equal(new[] { "alphabet", "beta", "delta" }, Titles(list.GetItems(outer.ToQuery(true))));

            // The characters &, < and > check that an equality value reaches the CAML XML as text
            // and still matches its item exactly.
            AddItem(list, "", "R&D <1>", 5);
            SPQueryBuilder text = new SPQueryBuilder();
            text.AndEquals("Title", "R&D <1>");
            Assert.Equal(new[] { "R&D <1>" }, Titles(list.GetItems(text.ToQuery())));
        }

        [Fact]
        public void PrincipalsResolveFromTextAgainstTheSiteAndTheDirectory()
        {
            SPWeb web = TestFarm.NewWeb();
            // A suffix taken from the site URL makes every login, name and email unique to this
            // test's web, because the directory is shared across the farm.
            string n = web.Site.ServerRelativeUrl.Substring(7), jdoe = "LOCAL\\jdoe" + n, asmith = "LOCAL\\asmith" + n, team = "LOCAL\\team" + n;
            lock (FarmStore.Lock)
            {
                // Each directory entry is a login, display name and email; groups add a type and
                // comma-separated member logins.
                FarmStore.Settings.Directory.Add(new[] { jdoe, "John Doe " + n, "jdoe" + n + "@localhost" });
                FarmStore.Settings.Directory.Add(new[] { asmith, "Ann Smith " + n, "asmith" + n + "@localhost" });
                FarmStore.Settings.Directory.Add(new[] { team, "Team " + n, "team" + n + "@localhost", "group", jdoe + "," + asmith });
                // The teams group has no email, and its members are the team group and the site
                // group Approvers.
                FarmStore.Settings.Directory.Add(new[] { team + "s", "Teams " + n, "", "group", team + ",Approvers" });
            }
            // A search by display name finds exactly the one directory user.
            List<SPPrincipalInfo> found = SPHelper.GetPrincipals(web, "John Doe " + n);
            Assert.Equal(jdoe, Assert.Single(found).LoginName);
            SPUser john = (SPUser)SPHelper.EnsurePrincipal(found[0], web);
            Assert.Equal(john.ID, SPHelper.GetPrincipal(web, SPHelper.GetPrincipals(web, jdoe)[0]).ID);
            // Without expansion, the directory group resolves as a single security group.
            Assert.Equal(SPPrincipalType.SecurityGroup, Assert.Single(SPHelper.GetPrincipals(web, team)).PrincipalType);
            // Expanding (true) gives the group's members in their listed order. Filtering to users
            // alone finds nothing, because the only match is the group.
            Assert.Equal(new[] { jdoe, asmith }, SPHelper.GetPrincipals(web, team, SPPrincipalType.All, true).ConvertAll(p => p.LoginName));
            Assert.Empty(SPHelper.GetPrincipals(web, team, SPPrincipalType.User));
            Assert.Empty(SPHelper.GetPrincipals(web, "nobody" + n));

            // EnsureGroup creates the group once, returns the same group on a second call, and
            // adds it to the web's associated groups.
            SPGroup approvers = (SPGroup)SPHelper.EnsureGroup(web, "Approvers");
            Assert.Equal(approvers.ID, SPHelper.EnsureGroup(web, "Approvers").ID);
            Assert.Contains(web.AssociatedGroups, g => g.ID == approvers.ID);
            approvers.AddUser(john);
            // Expanding teams goes through team (jdoe, asmith) and then Approvers, which now holds
            // john, so jdoe appears twice: duplicates are kept.
            Assert.Equal(new[] { jdoe, asmith, jdoe }, SPHelper.GetPrincipals(web, team + "s", SPPrincipalType.All, true).ConvertAll(p => p.LoginName));
            // The lookup values are Approvers by its ID and an entry with ID 0 carrying Ann's
            // display name. Expanded, they give the group's member jdoe and then asmith.
            SPFieldLookupValueCollection values = new SPFieldLookupValueCollection(approvers.ID + ";#Approvers;#0;#Ann Smith " + n);
            Assert.Equal(new[] { jdoe, asmith }, SPHelper.GetPrincipals(web, values, SPPrincipalType.All, true).ConvertAll(p => p.LoginName));
            Assert.Equal(new[] { "Approvers" }, SPHelper.GetPrincipals(web, values, SPPrincipalType.SharePointGroup).ConvertAll(p => p.LoginName));
            // Ensuring a directory group adds it to the web as an SPUser with the group's login.
            Assert.Equal(team, ((SPUser)SPHelper.EnsurePrincipal(SPHelper.GetPrincipals(web, team)[0], web)).LoginName);
            // EnsurePrincipals keeps the input order: the SharePoint group first, then Ann as a
            // newly ensured user.
            List<SPPrincipal> ensured = SPHelper.EnsurePrincipals(SPHelper.GetPrincipals(web, values), web);
            Assert.Equal(approvers.ID, ((SPGroup)ensured[0]).ID);
            SPUser ann = (SPUser)ensured[1];

            // GetUser accepts surrounding spaces and reads the ID before ;# in an ID;#name value.
            Assert.Equal(john.ID, SPHelper.GetUser(" " + john.ID + ";#John ", web).ID);
            Assert.Equal(ann.ID, SPHelper.GetUser(asmith, web).ID);
            Assert.Null(SPHelper.GetUser("nobody", web));
            // GetUsers accepts ID;#name pairs or comma-separated logins and skips unknown ones.
            // When none resolve it returns null, not an empty list. ExtractUsers splits on the
            // separator it is given.
            Assert.Equal(new[] { john.ID, ann.ID }, SPHelper.GetUsers(john.ID + ";#John;#" + ann.ID + ";#Ann", web).ConvertAll(u => u.ID));
            Assert.Equal(new[] { john.ID, ann.ID }, SPHelper.GetUsers("nobody," + jdoe + "," + asmith, web).ConvertAll(u => u.ID));
            Assert.Null(SPHelper.GetUsers("nobody", web));
            Assert.Equal(new[] { john.ID, ann.ID }, SPHelper.ExtractUsers(jdoe + "|nobody|" + asmith, "|", web).ConvertAll(u => u.ID));
        }

        [Fact]
        public void RolesAreGivenAndSecurableObjectsFoundByUrl()
        {
            SPWeb web = TestFarm.NewWeb();
            SPList list = web.Lists["Tasks"];
            // Names are comma-separated, empty parts are skipped, and the flags are ORed together.
            // Null gives no permissions, and an unknown name throws ArgumentException.
            Assert.Equal(SPBasePermissions.ViewListItems | SPBasePermissions.AddListItems, SPHelper.ParsePermissions("ViewListItems,,AddListItems"));
            Assert.Equal((SPBasePermissions)0, SPHelper.ParsePermissions(null));
            Assert.Throws<ArgumentException>(() => SPHelper.ParsePermissions("ViewListItems,Bogus"));

            // A second role for the same principal is added to its bindings rather than replacing
            // the first. An unknown role makes GiveRoleTo return false.
            Assert.True(SPHelper.GiveRoleTo(list, "Editors", "Contribute", web));
            Assert.True(SPHelper.GiveRoleTo(list, "Editors", "Read", web));
            Assert.False(SPHelper.GiveRoleTo(list, "Editors", "No Such Role", web));
            Assert.Null(SPHelper.GetRoleDefinition(web, "No Such Role"));
            SPPrincipal editors = SPHelper.GetPrincipal(web, "Editors");
            List<string> roles = new List<string>();
            foreach (SPRoleDefinition role in list.RoleAssignments.GetAssignmentByPrincipal(editors).RoleDefinitionBindings) roles.Add(role.Name);
            Assert.Equal(new[] { "Contribute", "Read" }, roles);
            // The web's assignment for Editors has no role bindings, so the list's roles did not
            // spread to the web, which holds one assignment in total.
            Assert.Equal(0, SPHelper.GetRoleAssignment(web.RoleAssignments, editors).RoleDefinitionBindings.Count);
            Assert.Equal(1, web.RoleAssignments.Count);

            SPListItem item = list.Items.Add();
            item.Update();
            SPWeb sub = web.AddWeb("sub", "Sub");
            // GetSecurableObject maps an item URL to the item, a view URL to its list, the web URL
            // to the web, and a page in a subweb to that subweb. CompareSecurableObjects is false
            // for different webs, different lists, or a list against a web.
            Assert.True(SPHelper.CompareSecurableObjects(item, SPHelper.GetSecurableObject(web, web.ServerRelativeUrl + "/" + item.Url)));
            Assert.True(SPHelper.CompareSecurableObjects(list, SPHelper.GetSecurableObject(web, list.DefaultViewUrl)));
            Assert.True(SPHelper.CompareSecurableObjects(web, SPHelper.GetSecurableObject(web, web.ServerRelativeUrl)));
            Assert.True(SPHelper.CompareSecurableObjects(sub, SPHelper.GetSecurableObject(web, sub.ServerRelativeUrl + "/default.aspx")));
            Assert.False(SPHelper.CompareSecurableObjects(web, sub));
            Assert.False(SPHelper.CompareSecurableObjects(list, web.Lists["Documents"]));
            Assert.False(SPHelper.CompareSecurableObjects(list, web));
        }

        internal static string ReadMail(string subject)
        {
            // The folder comes from PELTENIX_MAILDIR when it is set; otherwise a fixed default
            // folder is used.
            string folder = Environment.GetEnvironmentVariable("PELTENIX_MAILDIR") ?? "/tmp/peltenix-smtp/mailbox/new";
            foreach (string file in Directory.GetFiles(folder))
            {
                string text = File.ReadAllText(file);
                // Matches a whole Subject header line with either line ending, so a subject that
                // is a prefix of another one, such as "x" against "x null", does not match it.
                if (text.Contains("Subject: " + subject + "\n") || text.Contains("Subject: " + subject + "\r\n")) return text;
            }
            return null;
        }

        [Fact]
        public void MailGoesToTheSmtpServerFromTheSenderAddress()
        {
            SPWeb web = TestFarm.NewWeb();
            // A fresh GUID in the subject separates this run's mail from older mail left in the
            // folder.
            string subject = "sphelper " + Guid.NewGuid();
            // The arguments are to, cc, bcc, subject and body. The bcc address may appear only in
            // the X-RcptTo envelope line, never in a header, as the next asserts check.
            Assert.True(SPHelper.SendEmail("a@localhost", "c@localhost", "b@localhost", subject, "<p>first</p>", web));
            string mail = ReadMail(subject);
            Assert.Contains("From: " + web.Site.WebApplication.OutboundMailSenderAddress, mail);
            Assert.Contains("Cc: c@localhost", mail);
            Assert.Contains("X-RcptTo: a@localhost, c@localhost, b@localhost", mail);
            Assert.DoesNotContain("b@localhost", mail.Replace("X-RcptTo: a@localhost, c@localhost, b@localhost", ""));
            // A null body or a null recipient makes SendEmail return false, and the null ReadMail
            // below shows that nothing was sent.
            Assert.False(SPHelper.SendEmail("a@localhost", subject + " null", null, web));
            Assert.False(SPHelper.SendEmail(null, "c@localhost", null, subject + " null", "body", web));
            Assert.Null(ReadMail(subject + " null"));

            // Without a web argument, the overloads use the web of the request that InRequest sets
            // up.
            InRequest(web, "/default.aspx", "", delegate
            {
                Assert.True(SPHelper.SendEmail("d@localhost", subject + " context", "<p>second</p>"));
                // An empty cc string produces no Cc header at all.
                Assert.True(SPHelper.SendEmail("e@localhost", "", null, subject + " context cc", "<p>third</p>"));
            });
            Assert.Contains("X-RcptTo: d@localhost", ReadMail(subject + " context"));
            Assert.DoesNotContain("Cc:", ReadMail(subject + " context cc"));
        }

        [Fact]
        public void UrlsOfWebsListsAndFormsAreBuilt()
        {
            SPWeb web = TestFarm.NewWeb();
            SPList list = Tasks(web);
            SPListItem item = list.GetItemById(2);
            // Absolute URLs are the farm's server URL followed by the web's server-relative path.
            string server = FarmStore.Settings.ServerUrl, root = web.ServerRelativeUrl;
            Assert.Equal(server + root + "/Lists/Tasks/AllItems.aspx", SPHelper.GetAbsoluteUrl(list));
            Assert.Equal(server, SPHelper.GetAbsoluteUrlOfServer(web));
            Assert.Equal(server + root + "/Lists/Tasks/DispForm.aspx?ID=2", SPHelper.GetAbsoluteUrlOfDisplayForm(item));
            Assert.Equal(server + root + "/Lists/Tasks/EditForm.aspx?ID=2", SPHelper.GetAbsoluteUrlOfEditForm(item));
            Assert.Equal(root + "/Lists/Tasks/DispForm.aspx?ID=2", SPHelper.GetServerRelativeUrlOfDisplayForm(item));
            // Passing true gives the encoded form, %20 for the space in "my web". A null web gives
            // an empty string.
            Assert.Equal(root + "/my%20web", SPHelper.GetServerRelativeUrl(web.AddWeb("my web", "Mine"), true));
            Assert.Equal("", SPHelper.GetServerRelativeUrl(null, false));

            // GetListItem reads the ID from a form URL's query or from an "ID_.000" file name in
            // an absolute URL; 3 is delta. The FromParentWeb variant takes a path relative to the
            // web.
            Assert.Equal("delta", SPHelper.GetListItem(web, root + "/Lists/Tasks/DispForm.aspx?ID=3").Title);
            Assert.Equal("delta", SPHelper.GetListItem(web, server + root + "/Lists/Tasks/3_.000").Title);
            Assert.Equal("delta", SPHelper.GetListItemFromParentWeb(web, "Lists/Tasks/EditForm.aspx?ID=3").Title);
            // A non-numeric ID, a missing ID or an unknown list each give null.
            Assert.Null(SPHelper.GetListItem(web, root + "/Lists/Tasks/DispForm.aspx?ID=x"));
            Assert.Null(SPHelper.GetListItem(web, root + "/Lists/Tasks/DispForm.aspx"));
            Assert.Null(SPHelper.GetListItem(web, root + "/Lists/Nope/DispForm.aspx?ID=3"));
            SPWeb other = TestFarm.NewWeb();
            // An absolute URL finds the item even when a different web is passed.
            Assert.Equal("beta", SPHelper.GetListItem(other, server + root + "/Lists/Tasks/DispForm.aspx?ID=4").Title);

            InRequest(web, "/Lists/Tasks/AllItems.aspx", "", delegate
            {
                // Inside a request, the current web and LCID 1033 come from the context. Outside
                // one, CurrentCultureInfo is the invariant culture.
                Assert.Equal(root, SPHelper.GetServerRelativeUrlOfCurrentWeb(false));
                Assert.Equal("gamma", SPHelper.GetListItem("Lists/Tasks/DispForm.aspx?ID=5").Title);
                Assert.Equal(1033, SPHelper.CurrentCultureInfo.LCID);
            });
            Assert.Same(System.Globalization.CultureInfo.InvariantCulture, SPHelper.CurrentCultureInfo);
            web.Data.Language = 1031;
            Assert.Equal("de-DE", SPHelper.GetCultureInfo(web).Name);
            web.Data.Language = 999999;
            // A language with no matching culture gives null instead of throwing.
            Assert.Null(SPHelper.GetCultureInfo(web));
        }

        [Fact]
        public void ListsViewsAndItemsAreFoundByUrlAndFilters()
        {
            SPWeb web = TestFarm.NewWeb();
            SPList list = Tasks(web);
            string root = web.ServerRelativeUrl, view = list.DefaultView.ServerRelativeUrl;
            // GetList and GetView accept a web-relative path, a server-relative path or an
            // absolute URL. A path to a list gives its default view, and unknown names give null.
            Assert.Equal(list.ID, SPHelper.GetList(web, "Lists/Tasks").ID);
            Assert.Equal(list.ID, SPHelper.GetList(FarmStore.Settings.ServerUrl + view).ID);
            Assert.Null(SPHelper.GetListFromParentWeb(web, "Lists/Nope"));
            Assert.Null(SPHelper.GetList(FarmStore.Settings.ServerUrl + root + "/Lists/Nope"));
            Assert.Equal(list.DefaultView.ID, SPHelper.GetView(web, "Lists/Tasks/AllItems.aspx").ID);
            Assert.Equal(list.DefaultView.ID, SPHelper.GetView(web, root + "/Lists/Tasks").ID);
            Assert.Null(SPHelper.GetView(web, "Lists/Nope/AllItems.aspx"));

            // With true, the "sub" folder is listed with the root items; false leaves it out.
            // Neither call recurses into it, but a RootFolder parameter lists that folder's
            // contents instead.
            Assert.Equal(new[] { "sub", "alpha", "delta", "beta", "gamma" }, Titles(SPHelper.GetListItemsFromWeb(web, view, true)));
            Assert.Equal(new[] { "alpha", "delta", "beta", "gamma" }, Titles(SPHelper.GetListItemsFromWeb(web, view, false)));
            Assert.Equal(new[] { "alphabet" }, Titles(SPHelper.GetListItemsFromWeb(web, view + "?RootFolder=" + root + "/Lists/Tasks/sub", false)));
            // A RecursiveAll view added straight to the list data, with a query of Title contains
            // alpha, finds both alpha and alphabet across folders.
            list.Data.Views.Add(new ViewData { Title = "Alpha", FileName = "Alpha.aspx", Scope = SPViewScope.RecursiveAll, Query = "<Where><Contains><FieldRef Name=\"Title\" /><Value Type=\"Text\">alpha</Value></Contains></Where>" });
            string alpha = root + "/Lists/Tasks/Alpha.aspx";
            // Query parameters after the view page do not affect which view is found.
            Assert.Equal("Alpha", SPHelper.GetView(web, alpha + "?FilterField1=Title").Title);
            Assert.Equal(new[] { "alpha", "alphabet" }, Titles(SPHelper.GetListItemsFromWeb(web, alpha, false)));
            // The Priority=4 filter narrows the view to alphabet; FilterField2 has no value and
            // adds nothing.
            Assert.Equal(new[] { "alphabet" }, Titles(SPHelper.GetListItemsFromWeb(web, alpha + "?FilterField1=Priority&FilterValue1=4&FilterField2=Title", true)));
            Assert.Null(SPHelper.GetListItemsFromWeb(web, "Lists/Nope", true));

            Dictionary<string, string> parameters = new Dictionary<string, string>
            {
                { "FilterField1", "Title" }, { "FilterValue1", "x" }, { "FilterField2", "Priority" }, { "FilterField", "ID" }, { "FilterValue", "1" }, { "FilterField3", null }, { "FilterValue3", "y" }
            };
            // Only numbered pairs with both a field and a value count. FilterField2 has no value,
            // the unnumbered pair is ignored and FilterField3 is null, so only Title=x remains.
            Assert.Equal(new Dictionary<string, string> { { "Title", "x" } }, SPHelper.GetFiltersFromDictionary(parameters));

            // The first document library is Documents; a web with no Events list gives null.
            Assert.Equal(web.Lists["Documents"].ID, SPHelper.GetFirstListOf(web, SPListTemplateType.DocumentLibrary).ID);
            Assert.Null(SPHelper.GetFirstListOf(web, SPListTemplateType.Events));
            Assert.Equal(SPListTemplateType.GenericList, SPHelper.GetListTemplate(list).Type);
            // The generic list's feature ID combined with the document library type number finds
            // nothing, because both must match.
            Assert.Null(SPHelper.GetListTemplate(web.ListTemplates, list.TemplateFeatureId, (int)SPListTemplateType.DocumentLibrary));
            Assert.Equal(SPListTemplateType.DocumentLibrary, SPHelper.GetListTemplate(web.ListTemplates, web.Lists["Documents"].TemplateFeatureId, 101).Type);

            Guid id;
            // Fields resolve by internal name (Author) or by display name (Created By). On a miss
            // the out value is Guid.Empty.
            Assert.True(SPHelper.TryGetListFieldId("Author", list, out id));
            Assert.Equal(list.Fields["Created By"].Id, id);
            Assert.True(SPHelper.TryGetListFieldId("Created By", list, out id));
            Assert.Equal(list.Fields["Created By"].Id, id);
            Assert.False(SPHelper.TryGetListFieldId("Nope", list, out id));
            Assert.Equal(Guid.Empty, id);
            // Braced GUID text becomes a Guid; any other text comes back unchanged as the string.
            Assert.Equal(list.ID, SPHelper.TryConvertToGuid(list.ID.ToString("B")));
            Assert.Equal("Title", SPHelper.TryConvertToGuid("Title"));
        }

        private static HttpPostedFile Posted(string name, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            // HttpPostedFile has no public constructor, so a non-public one is called through
            // reflection with the file name, content type, a stream over the bytes, 0 and the byte
            // count.
            return (HttpPostedFile)Activator.CreateInstance(typeof(HttpPostedFile), System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null,
                new object[] { name, "text/plain", new MemoryStream(bytes), 0L, (long)bytes.Length }, null);
        }

        [Fact]
        public void FoldersWebsAndUploadsAreMade()
        {
            SPWeb web = TestFarm.NewWeb();
            SPList docs = web.Lists["Documents"];
            // Turning moderation on makes the approval state of new folders observable.
            docs.EnableModeration = true;
            SPFolder folder = SPHelper.EnsureFolder(web, "Documents/a/b");
            Assert.Equal(web.ServerRelativeUrl + "/Documents/a/b", folder.ServerRelativeUrl);
            Assert.True(web.GetFolder("Documents/a").Exists);
            // A new folder is approved by default; passing false below leaves it pending.
            Assert.Equal(SPModerationStatusType.Approved, folder.Item.ModerationInformation.Status);
            // A second call with an existing path returns the same folder instead of creating
            // another.
            Assert.Equal(folder.Item.ID, SPHelper.EnsureFolder(web, "Documents/a/b").Item.ID);
            Assert.Equal(SPModerationStatusType.Pending, SPHelper.EnsureFolder(web, "Documents/c", false).Item.ModerationInformation.Status);
            // Outside any list the folder and its parent are still created, but the folder has no
            // parent list (Guid.Empty).
            SPFolder loose = SPHelper.EnsureFolder(web, "Assets/img");
            Assert.True(loose.Exists && web.GetFolder("Assets").Exists);
            Assert.Equal(Guid.Empty, loose.ParentListId);

            SPWeb sub = web.AddWeb("sub", "Sub");
            sub.AddWeb("leaf", "Leaf");
            // Deleting a web also removes its child web, leaving only the test's own web in the
            // site.
            SPHelper.DeleteWeb(sub);
            Assert.Equal(new[] { web.ID }, new List<SPWeb>(Webs(web.Site.AllWebs)).ConvertAll(w => w.ID));

            string url = FarmStore.Settings.ServerUrl + web.ServerRelativeUrl + "/Documents";
            // The stored name is the last segment of the posted path. With DoNothing an existing
            // file is kept, so a second upload under that name gives null, while ReturnCurrent
            // gives the old content.
            SPFile file = SPHelper.UploadFileTo(Posted("/home/me/report.txt", "one"), url, SPHelper.FileUploadMode.DoNothing);
            Assert.Equal(web.ServerRelativeUrl + "/Documents/report.txt", file.ServerRelativeUrl);
            Assert.Null(SPHelper.UploadFileTo(Posted("x.txt", "two"), url, "report.txt", SPHelper.FileUploadMode.DoNothing));
            Assert.Equal("one", Encoding.UTF8.GetString(SPHelper.UploadFileTo(Posted("x.txt", "two"), url, "report.txt", SPHelper.FileUploadMode.ReturnCurrent).OpenBinary()));
            // Overwrite replaces the existing file's content.
            Assert.Equal("three", Encoding.UTF8.GetString(SPHelper.UploadFileTo(Posted("report.txt", "three"), url, SPHelper.FileUploadMode.Overwrite).OpenBinary()));
            // An empty upload gives null, and so does a target that is not a document library.
            Assert.Null(SPHelper.UploadFileTo(Posted("empty.txt", ""), url, SPHelper.FileUploadMode.Overwrite));
            Assert.Null(SPHelper.UploadFileTo(Posted("x.txt", "five"), FarmStore.Settings.ServerUrl + web.ServerRelativeUrl + "/Lists/Tasks", SPHelper.FileUploadMode.Overwrite));
        }

        /// <summary>
        /// Exposes the collection as IEnumerable&lt;SPWeb&gt; so it can fill a List&lt;SPWeb&gt;.
        /// </summary>
        private static IEnumerable<SPWeb> Webs(SPWebCollection webs)
        {
            foreach (SPWeb web in webs) yield return web;
        }

        [Fact]
        public void CalendarViewStylesAreWrittenBackToTheView()
        {
            SPView view = TestFarm.NewWeb().Lists["Tasks"].DefaultView;
            // With no styles stored, the update writes nothing back and the stored value stays
            // null.
            SPHelper.UpdateCalendarViewStyleCollection(view.CalendarViewStyles);
            Assert.Null(view.Data.CalendarViewStyles);
            view.Data.CalendarViewStyles = "<CalendarViewStyle Title=\"Week\" Type=\"week\" Template=\"CalendarViewweekChrome\" Sequence=\"2\" Default=\"true\" Extra=\"x\" />"
                + "<CalendarViewStyle Title=\"Day\" Type=\"day\" Template=\"CalendarViewdayChrome\" Sequence=\"1\" />";
            // Stored styles are rewritten in their stored order with single quotes. Unknown
            // attributes such as Extra are dropped, Default is upper-cased, and Default is added
            // as FALSE where it is missing. The result reaches the list's default view.
            SPHelper.UpdateCalendarViewStyleCollection(view.CalendarViewStyles);
            Assert.Equal("<CalendarViewStyle Title='Week' Type='week' Template='CalendarViewweekChrome' Sequence='2' Default='TRUE' />"
                + "<CalendarViewStyle Title='Day' Type='day' Template='CalendarViewdayChrome' Sequence='1' Default='FALSE' />", view.ParentList.DefaultView.Data.CalendarViewStyles);
        }
    }
}
