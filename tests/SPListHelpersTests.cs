/*
 * Tests for the SharePoint helper classes. Each test gets its own site collection from
 * TestFarm.NewWeb and builds its own lists, items, files and web parts on it, so tests share
 * nothing but the farm. The tests cover item field getters and setters with defaults, lookup
 * resolution, queued field schema attributes, file approval and reading, URL prefix and variable
 * expansion, bracket templates, work items, and list view web parts. Most assertions pair a
 * name-keyed or Guid-keyed overload with an unknown key, to pin down what each helper returns on a
 * miss.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using PelteNix.Helpers;
using PelteNix.SharePoint.Helpers;
using PelteNix.SharePoint.ListFeatures;
using Xunit;

namespace PelteNix.Tests
{
    public class SPListHelpersTests
    {
        /// <summary>
        /// Wraps a string as a UTF-8 MemoryStream so it can be uploaded as file content.
        /// </summary>
        private static Stream Text(string text) { return new MemoryStream(Encoding.UTF8.GetBytes(text)); }

        [Fact]
        public void ItemFieldsAreReadWithDefaultsAndSetWithoutTouchingTheItem()
        {
            SPWeb web = TestFarm.NewWeb();
            SPList list = web.Lists["Tasks"];
            // The field Ids are kept so that later calls exercise the Guid-keyed overloads next to
            // the name-keyed ones.
            Guid done = list.AddField("Done", "Done", "Boolean").Id, title = list.Fields["Title"].Id;
            list.AddField("Due", "Due", "DateTime");
            list.AddField("Note", "Note", "Text");
            SPListItem item = list.Items.Add();
            // An empty Title lets the tests tell the string getters that swap empty for a default
            // apart from those that return it as stored.
            item["Title"] = "";
            item["Note"] = "1.5";
            item["Due"] = new DateTime(2024, 5, 1, 13, 30, 0);
            item.Update();

            Assert.Equal("none", SPListItemHelper.GetString(item, "Title", "none"));
            Assert.Equal("none", SPListItemHelper.GetString(item, title, "none"));
            Assert.Equal("", SPListItemHelper.GetString(item, (object)"Title"));
            // An unknown field name yields null rather than an exception.
            Assert.Null(SPListItemHelper.GetString(item, "Nope"));
            Assert.Equal("1.5", SPListItemHelper.GetString(item, (object)"Note", "none"));
            // "1.5" does not parse as an integer, so the default 7 comes back.
            Assert.Equal(7, SPListItemHelper.GetInteger(item, "Note", 7));
            Assert.Equal(new DateTime(2024, 5, 1, 13, 30, 0), SPListItemHelper.GetDateTime(item, "Due", DateTime.MinValue));
            Assert.Equal(DateTime.MinValue, SPListItemHelper.GetDateTime(item, (object)"Title", DateTime.MinValue));
            // Done was never set on the item, so the default true is returned.
            Assert.True(SPListItemHelper.GetBoolean(item, "Done", true));

            // Each set is checked on a freshly fetched copy of the item, which proves the value
            // was saved and not only changed in memory.
            SPListItemHelper.SetBoolean(item, "Done", true);
            Assert.True(SPListItemHelper.GetBoolean(list.GetItemById(item.ID), "Done", false));
            SPListItemHelper.SetBoolean(item, done, false);
            Assert.False(SPListItemHelper.GetBoolean(list.GetItemById(item.ID), done, true));
            object modified = list.GetItemById(item.ID)["Modified"];
            SPListItemHelper.Set(item, "Title", "set");
            // An unknown field throws ArgumentException, and text that is not a date in a DateTime
            // field throws FormatException.
            Assert.Throws<ArgumentException>(() => SPListItemHelper.Set(item, "Nope", "x"));
            Assert.Throws<FormatException>(() => SPListItemHelper.Set(item, list.Fields["Due"].Id, "someday"));
            SPListItem saved = list.GetItemById(item.ID);
            Assert.Equal("set", saved.Title);
            Assert.Equal(modified, saved["Modified"]);

            // GetUser resolves the Author field through the given web. An unknown field gives
            // null.
            Assert.Equal(web.CurrentUser.ID, SPListItemHelper.GetUser(saved, "Author", web).ID);
            Assert.Null(SPListItemHelper.GetUser(saved, (object)"Nope", web));
            Assert.Equal(web.CurrentUser.Name, SPListItemHelper.GetFieldTextValue(saved, "Author"));
            // A false Boolean renders as "No". An unknown field gives "" here, unlike GetString's
            // null.
            Assert.Equal("No", SPListItemHelper.GetFieldTextValue(saved, done));
            Assert.Equal("", SPListItemHelper.GetFieldTextValue(saved, "Nope"));
            // GetField also matches a display name: "Created By" finds the field whose internal
            // name is Author.
            Assert.Equal("Author", SPListItemHelper.GetField(list, "Created By").InternalName);
            Assert.Null(SPListItemHelper.GetField(list, Guid.NewGuid()));
            Assert.Null(SPListItemHelper.GetField(saved, "Nope"));

            // Parse converts the text to the type of the default: "5" to int, "on" to true, and an
            // enum by its member name.
            Assert.Equal(5, SPListItemHelper.Parse("5", 0));
            Assert.Equal(true, SPListItemHelper.Parse("on", false));
            Assert.Equal(SPViewScope.RecursiveAll, SPListItemHelper.Parse("RecursiveAll", SPViewScope.Default));
            Assert.Equal("x", SPListItemHelper.Parse("x", "d"));
            // A non-string input gives null, while an unknown enum name falls back to the default.
            Assert.Null(SPListItemHelper.Parse(5, 0));
            Assert.Equal(SPViewScope.Default, SPListItemHelper.Parse("Bogus", SPViewScope.Default));
        }

        /// <summary>
        /// Adds a lookup field whose display name is name + " Choice". It then rewrites the schema
        /// to point at lookupList and to show Title, adding WebId only when one is given. The field
        /// is fetched again by internal name so the caller sees the new schema.
        /// </summary>
        private static SPField Lookup(SPList list, string name, string lookupList, Guid webId)
        {
            SPField field = list.AddField(name, name + " Choice", "Lookup");
            // The insertion works only because the schema XML ends in a self-closing " />".
            field.SchemaXml = field.SchemaXml.Replace(" />", " List=\"" + lookupList + "\" ShowField=\"Title\"" + (webId == Guid.Empty ? "" : " WebId=\"" + webId + "\"") + " />");
            return list.Fields.GetFieldByInternalName(name);
        }

        [Fact]
        public void LookupFieldsLeadToTheirListValuesAndItems()
        {
            SPWeb web = TestFarm.NewWeb();
            SPList colors = web.AddList("Colors", SPListTemplateType.GenericList), tasks = web.Lists["Tasks"];
            // The items are added in this order, so they get IDs 1 Red, 2 Blue and 3 Green, which
            // the expected lookup values below rely on.
            foreach (string name in new[] { "Red", "Blue", "Green" })
            {
                SPListItem color = colors.Items.Add();
                color["Title"] = name;
                color.Update();
            }
            // The lookup list is named by the list's braced Guid string.
            SPField field = Lookup(tasks, "Color", colors.ID.ToString("B"), Guid.Empty), text = tasks.Fields["Title"];
            // The lookup list can be found through the display name "Color Choice" or the internal
            // name "Color". A non-lookup field or an unknown name gives null.
            Assert.Equal(colors.ID, SPLookupHelper.GetLookupList("Color Choice", tasks.Fields).ID);
            Assert.Equal(colors.ID, SPLookupHelper.GetLookupListByDisplayName("Color Choice", tasks.Fields).ID);
            Assert.Equal(colors.ID, SPLookupHelper.GetLookupListByInternalName("Color", tasks.Fields).ID);
            Assert.Null(SPLookupHelper.GetLookupListByInternalName("Title", tasks.Fields));
            Assert.Null(SPLookupHelper.GetLookupListByDisplayName("Nope", tasks.Fields));

            // A lookup value has the form "id;#title". Blue is item 2, so the result is "2;#Blue".
            // A non-lookup field returns the display value unchanged.
            Assert.Equal("2;#Blue", SPLookupHelper.GetLookupFieldValueFromDisplayValue(field, "Blue", web));
            Assert.Equal("Blue", SPLookupHelper.GetLookupFieldValueFromDisplayValue(text, "Blue", web));
            // The values come out in list item order (Red 1, then Green 3), not in the order they
            // were given.
            Assert.Equal("1;#Red;#3;#Green", SPLookupHelper.GetLookupFieldValueFromDisplayValues(field, new List<string> { "Green", "Red" }, web));
            SPListItem task = tasks.Items.Add();
            task["Color"] = "3;#Green";
            task.Update();
            // GetLookupItem follows the stored "3;#Green" to the Colors item. For a non-lookup
            // field it returns null.
            Assert.Equal("Green", SPLookupHelper.GetLookupItem(task, field).Title);
            Assert.Null(SPLookupHelper.GetLookupItem(task, text));

            SPWeb sub = web.AddWeb("sub", "Sub");
            SPList shades = sub.AddList("Shades", SPListTemplateType.GenericList);
            // With a WebId, the list title "Shades" is resolved in that subweb. A title with no
            // list behind it gives null.
            Assert.Equal(shades.ID, SPLookupHelper.GetLookupList((SPFieldLookup)Lookup(tasks, "Shade", "Shades", sub.ID), web).ID);
            Assert.Null(SPLookupHelper.GetLookupList((SPFieldLookup)Lookup(tasks, "Doc", "Docs", Guid.Empty), web));

            // ProcessLookupField turns a "~site/..." LookupList into the list's braced Guid, as
            // the next line checks.
            SPLookupHelper.ProcessLookupField(Lookup(tasks, "Later", "~site/Lists/Colors", Guid.Empty), web);
            Assert.Equal(colors.ID.ToString("B"), ((SPFieldLookup)tasks.Fields.GetFieldByInternalName("Later")).LookupList);
        }

        [Fact]
        public void FieldSchemaAttributesAreQueuedAndWrittenOnUpdate()
        {
            SPList list = TestFarm.NewWeb().Lists["Tasks"];
            SPFieldHelper helper = new SPFieldHelper(list.AddField("Note", "Note", "Text"));
            Assert.Equal("Note", helper.GetAttributeValue("DisplayName"));
            // A false final argument only queues the change. GetAttributeValue still reports the
            // saved schema until Update writes the queue.
            helper.SetAttributeValue("DisplayName", "Remark", false);
            helper.SetAttributeValueAsBool("Required", true, false);
            Assert.Equal("Note", helper.GetAttributeValue("DisplayName"));
            Assert.False(helper.GetAttributeValueAsBool("Required"));
            helper.Update();
            SPField saved = list.Fields.GetFieldByInternalName("Note");
            Assert.Equal("Remark", saved.Title);
            Assert.True(new SPFieldHelper(saved).GetAttributeValueAsBool("Required"));
            // A true final argument writes at once, so a helper built on the saved field already
            // sees it.
            helper.SetAttributeValue("Hidden", "-1", true);
            helper.SetAttributeValueAsBool("Required", false, true);
            Assert.True(new SPFieldHelper(saved).GetAttributeValueAsBool("Hidden"));
            Assert.False(new SPFieldHelper(saved).GetAttributeValueAsBool("Required"));
            // Setting Required a second time replaces the attribute rather than adding another.
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(saved.SchemaXml, "Required="));
            // A WebId that is not a Guid is accepted into the queue and only fails with
            // FormatException when Update applies it.
            helper.SetAttributeValue("WebId", "none", false);
            Assert.Throws<FormatException>(() => helper.Update());
        }

        [Fact]
        public void FilesArePublishedApprovedAndRead()
        {
            SPWeb web = TestFarm.NewWeb();
            SPList docs = web.Lists["Documents"];
            // Without moderation the call has nothing to approve. For the file fetched by web URL,
            // the test only requires that the call not throw.
            SPFile plain = docs.RootFolder.Files.Add("plain.txt", Text("plain"), false);
            SPFileHelper.PublishAndApproveIfNecessary(plain);
            SPFileHelper.PublishAndApproveIfNecessary(web.GetFile("Assets/loose.txt"));
            // Once moderation is on, a new file starts Pending, and PublishAndApproveIfNecessary
            // moves it to Approved.
            docs.EnableModeration = true;
            SPFile file = docs.RootFolder.Files.Add("a.txt", Text("hello"), false);
            Assert.Equal(SPModerationStatusType.Pending, file.Item.ModerationInformation.Status);
            SPFileHelper.PublishAndApproveIfNecessary(file);
            Assert.Equal(SPModerationStatusType.Approved, docs.GetItemById(file.Item.ID).ModerationInformation.Status);

            // Disable reports false while force checkout is off. After Enable it turns force
            // checkout off again and reports true.
            Assert.False(SPFileHelper.DisableForceCheckoutIfNecessary(file, web));
            SPFileHelper.EnableForceCheckoutIfNecessary(file, web);
            Assert.True(web.Lists["Documents"].ForceCheckout);
            Assert.True(SPFileHelper.DisableForceCheckoutIfNecessary(file, web));
            Assert.False(web.Lists["Documents"].ForceCheckout);

            // The absolute URL joins the server URL and the file's server-relative URL. The
            // missing URL differs only in the file name.
            string url = FarmStore.Settings.ServerUrl + file.ServerRelativeUrl, missing = url.Replace("a.txt", "b.txt");
            Assert.Equal("hello", SPFileHelper.ReadFile(url));
            Assert.Equal("hello", Encoding.UTF8.GetString(SPFileHelper.ReadFileAsBinary(url)));
            // A missing file reads as "" through ReadFile but as null through ReadFileAsBinary and
            // GetSharePointStream.
            Assert.Equal("", SPFileHelper.ReadFile(missing));
            Assert.Null(SPFileHelper.ReadFileAsBinary(missing));
            Assert.Equal("hello", new StreamReader(SPStreamHelper.GetStream(url)).ReadToEnd());
            Assert.Null(SPStreamHelper.GetSharePointStream(missing));
        }

        /// <summary>
        /// The smallest ListFeature that carries a ParentList, so that the Core methods can resolve
        /// ~list and ~site against it.
        /// </summary>
        private class FeatureOn : ListFeature
        {
            public FeatureOn(SPList list) { ParentList = list; }
        }

        [Fact]
        public void UrlPrefixesAndVariablesAreExpanded()
        {
            SPWeb root = TestFarm.NewWeb(), web = root.AddWeb("sub", "Sub");
            SPList list = web.AddList("Notes", SPListTemplateType.GenericList);
            SPListItem item = list.Items.Add();
            item["Title"] = "T";
            item.Update();
            string site = root.ServerRelativeUrl, sub = web.ServerRelativeUrl, server = FarmStore.Settings.ServerUrl;
            // A list becomes its default view URL, prefixed relative to the web given. From the
            // root web, the path keeps the "sub" segment.
            Assert.Equal("~site/Lists/Notes/AllItems.aspx", SPParser.GetPrefixedUrl(web, list));
            Assert.Equal("~site/sub/Lists/Notes/AllItems.aspx", SPParser.GetPrefixedUrl(root, list));
            // An absolute URL on this server becomes ~sitecollection-relative, while a foreign
            // host is left unchanged.
            Assert.Equal("~sitecollection/Lists/Tasks", SPParser.GetPrefixedUrl(web, server + site + "/Lists/Tasks"));
            Assert.Equal("http://elsewhere/x", SPParser.GetPrefixedUrl(web, "http://elsewhere/x"));
            // "subway/x" does not begin with the subweb's "sub/" segment, so it falls back to
            // ~sitecollection.
            Assert.Equal("~sitecollection/subway/x", SPParser.GetPrefixedUrl(web, sub + "way/x"));

            string url = "~SiteCollection/Lists/Tasks";
            // Prefixes match regardless of case. ServerRelativeUrl yields a path, and AbsoluteUrl
            // adds the server URL.
            SPParser.ParseUrlPrefixInUrl(web, ref url, SPUrlType.ServerRelativeUrl);
            Assert.Equal(site + "/Lists/Tasks", url);
            url = "~site/Lists/Notes";
            SPParser.ParseUrlPrefixInUrl(web, ref url, SPUrlType.AbsoluteUrl);
            Assert.Equal(server + sub + "/Lists/Notes", url);
            string text = "~sitecollection/a ~site/b ~list/c ~SITE/d";
            SPParser.ParseUrlPrefixesInText(web, list, ref text, SPUrlType.AbsoluteUrl);
            Assert.Equal(server + site + "/a " + server + sub + "/b " + server + sub + "/Lists/Notes/c " + server + sub + "/d", text);
            text = "~sitecollection/a ~site/b ~list/c";
            SPParser.ParseUrlPrefixesInText(web, ref text, SPUrlType.ServerRelativeUrl);
            Assert.Equal(site + "/a " + sub + "/b ~list/c", text);
            // This overload takes the web and site URLs directly, and does not double the trailing
            // slash of "/s/".
            Assert.Equal("/w/x", SPParser.ParseUrlPrefixInUrl("~site/x", "/w", "/s"));
            Assert.Equal("/s/x", SPParser.ParseUrlPrefixInUrl("~SiteCollection/x", "/w", "/s/"));
            // A prefix counts only at the start of the URL, and ~list is unknown to this overload,
            // so both strings come back as they were.
            Assert.Equal("x/~site/y", SPParser.ParseUrlPrefixInUrl("x/~site/y", "/w", "/s"));
            Assert.Equal("~list/y", SPParser.ParseUrlPrefixInUrl("~list/y", "/w", "/s"));

            text = "{SiteUrl}|{SiteName}|{SiteId}|{SiteTitle}|{ListUrl}|{ListName}|{ListId}|{ListTitle}|{ItemUrl}|{ItemName}|{ItemId}|{ItemTitle}|{RecurrenceId}|{Source}|{siteurl}";
            SPParser.ParseSPVariablesInText(ref text, web, list, item);
            // ItemUrl is absolute while ListUrl is server-relative. {Source} stays untouched
            // outside a request, and names are case-sensitive, so {siteurl} is kept.
            Assert.Equal(sub + "|sub|" + web.ID.ToString("B") + "|Sub|" + sub + "/Lists/Notes|Notes|" + list.ID.ToString("B") + "|Notes|" + server + sub + "/Lists/Notes/1_.000|1_.000|1|T|1|{Source}|{siteurl}", text);
            // Inside a request to DispForm.aspx with List and ID, null URLs fall back to the
            // request's web and site. The parameterless overload takes the list and item from the
            // query and {Source} from the page URL.
            SPHelperTests.InRequest(web, "/Lists/Notes/DispForm.aspx", "List=" + list.ID + "&ID=1", delegate
            {
                Assert.Equal(sub + "/x", SPParser.ParseUrlPrefixInUrl("~site/x", null, null));
                Assert.Equal(site + "/x", SPParser.ParseUrlPrefixInUrl("~sitecollection/x", null, null));
                text = "{ItemTitle} {ListTitle} {Source}";
                SPParser.ParseSPVariablesInText(ref text);
                Assert.Equal("T Notes " + server + sub + "/Lists/Notes/DispForm.aspx", text);
            });

            TokenFixer fixer = new TokenFixer(web);
            Assert.Equal(site + "/Lists/Tasks", fixer.FixUrl("~SiteCollection/Lists/Tasks"));
            Assert.Equal(sub + "/Lists", fixer.FixUrl("x/~site/Lists"));
            Assert.Equal("/plain", fixer.FixUrl("/plain"));

            ListFeature feature = new FeatureOn(list);
            // ~list is resolved through the feature's ParentList.
            Assert.Equal("see " + server + sub + "/Lists/Notes/x", Core.ParseToFullUrls("see ~list/x", SPUrlType.AbsoluteUrl, feature));
            Assert.Equal(list.ID, Core.ParseUrlForList("~site/Lists/Notes", feature).ID);
            // ParseUrlForList accepts a list root or a view page URL, from a feature or a web.
            Assert.Equal(list.ID, Core.ParseUrlForList("~sitecollection/sub/Lists/Notes/AllItems.aspx", web).ID);
            Assert.True(SPHelper.CompareSecurableObjects(item, Core.ParseUrlForSecurableObject("~site/Lists/Notes/1_.000", feature)));
            Assert.True(SPHelper.CompareSecurableObjects(web, Core.ParseUrlForSecurableObject("~sitecollection/sub", root)));
        }

        /// <summary>
        /// Echoes the key, and the scope prefix when one is passed, so the tests can see which
        /// tokens fell through to the dictionary and under which scope.
        /// </summary>
        private class Dictionary : IStringDictionary
        {
            public string GetString(string key, string whole, List<string> attributes) { return "dict:" + key; }
            public string GetString(string key, string whole, List<string> attributes, string prefix) { return "dict:" + key + "@" + prefix; }
        }

        [Fact]
        public void TemplateTextIsFilledFromTheItemListFolderWebAndSite()
        {
            SPWeb web = TestFarm.NewWeb();
            SPList list = SPHelperTests.Tasks(web);
            web.AllProperties["owner"] = "Ops";
            web.Update();
            // A token without a scope reads from the item. Unknown keys go to the dictionary with
            // their scope, so "[Other]" gives "dict:Other@item". [yyyy:d] formats the current
            // date.
            string text = "[Title] [Priority:item] [Title:list] [Name:folder] [Title:web] [owner:web] [Url:site] [Other] [nope:web] [yyyy:d]";
            Assert.Equal("alphabet 4 Tasks sub " + web.Title + " Ops " + web.Site.Url + " dict:Other@item dict:nope@web " + DateTime.Now.Year,
                SPTextParser.GetParser(list.GetItemById(6)).ParseText(text, new Dictionary()));
            // Item 2 sits in the root folder, whose name is the list's, "Tasks".
            Assert.Equal("alpha Tasks", SPTextParser.GetParser(list.GetItemById(2)).ParseText("[Title] [Name:folder]", new Dictionary()));
            // A parser built from a list has no item, so item-scoped tokens fall through to the
            // dictionary. The folder is the list root, "Lists/Tasks".
            Assert.Equal("dict:Title@item Tasks Lists/Tasks dict:Title@item", SPTextParser.GetParser(list).ParseText("[Title] [Title:list] [Url:folder] [Title:item]", new Dictionary()));
        }

        [Fact]
        public void WorkItemsLeadBackToTheirItems()
        {
            // The two items live in separate site collections.
            SPListItem item = TestFarm.NewWeb().Lists["Documents"].RootFolder.Files.Add("w.txt", Text("w"), false).Item;
            SPListItem elsewhere = TestFarm.NewWeb().Lists["Documents"].RootFolder.Files.Add("e.txt", Text("e"), false).Item;
            Guid type = Guid.NewGuid();
            SPWorkItemHelper.CreateWorkItem(elsewhere, type, DateTime.Now);
            SPWorkItemHelper.CreateWorkItem(item, type, DateTime.Now, "payload");
            SPWorkItemCollection all;
            // The database's work items are read under FarmStore.Lock. Filtering by the fresh type
            // Guid leaves just the two work items made here, the one for elsewhere first.
            lock (FarmStore.Lock) all = new SPWorkItemCollection(item.Web.Site.Data.Database.WorkItems.FindAll(w => w.Type == type));
            // GetSubCollectionFor keeps only the work items whose ItemGuid equals the item's
            // UniqueId.
            SPWorkItemCollection mine = SPWorkItemHelper.GetSubCollectionFor(all, item);
            Assert.Equal(1, mine.Count);
            Assert.Equal(item.UniqueId, mine[0].ItemGuid);
            Assert.Equal("w.txt", SPWorkItemHelper.GetListItem(mine[0]).Name);
            // GetListItem opens the item even when it belongs to another site collection.
            Assert.Equal("e.txt", SPWorkItemHelper.GetListItem(all[0]).Name);
        }

        /// <summary>
        /// Names the list and view by upper-case braced Guids. The fresh StorageKey keeps every
        /// part distinct.
        /// </summary>
        private static ListViewWebPart Part(SPList list)
        {
            return new ListViewWebPart { ListName = list.ID.ToString("B").ToUpper(), ViewGuid = list.DefaultView.ID.ToString("B").ToUpper(), StorageKey = Guid.NewGuid() };
        }

        [Fact]
        public void ListViewWebPartsAreFoundByZoneAndListAndGetTheirToolbar()
        {
            SPWeb web = TestFarm.NewWeb();
            SPList tasks = web.Lists["Tasks"], docs = web.Lists["Documents"];
            ListViewWebPart docsPart = Part(docs), tasksPart = Part(tasks), leftPart = Part(tasks);
            SPLimitedWebPartManager manager = new SPLimitedWebPartManager();
            manager.AddWebPart(docsPart, "Main");
            manager.AddWebPart(tasksPart, "Main");
            manager.AddWebPart(leftPart, "Left");
            // A part must match both list and zone. Main holds docsPart before tasksPart, and an
            // empty zone name matches nothing.
            Assert.Same(tasksPart, SPListViewWebPartHelper.GetListViewWebPart(manager, tasks.ID, "Main"));
            Assert.Same(leftPart, SPListViewWebPartHelper.GetListViewWebPart(manager, tasks.ID, "Left"));
            Assert.Null(SPListViewWebPartHelper.GetListViewWebPart(manager, docs.ID, "Left"));
            Assert.Null(SPListViewWebPartHelper.GetListViewWebPart(manager, tasks.ID, ""));
            foreach (ListViewWebPartToolbarType type in new[] { ListViewWebPartToolbarType.Summary, ListViewWebPartToolbarType.NoToolbar, ListViewWebPartToolbarType.Full })
            {
                // SaveListViewWebPart sets ToolbarOptions to the enum's numeric value, and only on
                // the part passed. The other two stay at 0.
                SPListViewWebPartHelper.SaveListViewWebPart(tasksPart, manager, type);
                Assert.Equal((uint)type, tasksPart.ToolbarOptions);
                Assert.Equal(0u, leftPart.ToolbarOptions + docsPart.ToolbarOptions);
            }
        }
    }
}
