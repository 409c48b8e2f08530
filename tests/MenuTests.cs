/*
 * Drives the shared running host over HTTP to check how activated list features appear as menu
 * entries. Each test adds and activates a feature through the host's own admin pages, then fetches
 * a list view or an item form. It matches the registration script the page emits against the
 * toolbar or menu element that script names, and checks the helper functions loaded from
 * WebResource.axd. Tests in the "Host" collection share one host and do not run in parallel, so
 * any test that changes roles or adds settings puts them back in a finally block.
 */
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace PelteNix.Tests
{
    /// <summary>The list features' menu items on the host's list page and item forms: the startup scripts they emit and the scripts they load.</summary>
    [Collection("Host")]
    public class MenuTests
    {
        /// <summary>
        /// The list IDs are resolved once per test instance from the view URLs. They are the bare
        /// GUID text: the item menu test wraps its value in braces before comparing it to
        /// data-list-id.
        /// </summary>
        private readonly string documents = RunningHost.ListId("/Documents/Forms/AllItems.aspx"), tasks = RunningHost.ListId("/Lists/Tasks/AllItems.aspx");

        /// <summary>Adds the list feature with that title to the list, cleaned of list features first, and activates it; gives its settings page's URL.</summary>
        private static string Activate(string listId, string title)
        {
            // Cleaning first removes features that other tests left on the list, so the manage
            // page fetched afterwards holds only the feature added here.
            string manage = RunningHost.ManageUrl(listId), add = "/_layouts/AddListFeature.aspx?List=" + listId;
            RunningHost.Get(manage + "&Action=clean");
            RunningHost.Page page = RunningHost.Get(add);
            // The button's form name is taken from the first btnAddFeature field after the title's
            // closing bold tag. Singleline lets .*? cross lines, and because it is lazy it stops
            // at the button nearest this title rather than a later one. If the title is absent,
            // the captured group is empty.
            RunningHost.Post(page, Regex.Match(page.Body, Regex.Escape(title) + "</b>.*?name=\"([^\"]*btnAddFeature)\"", RegexOptions.Singleline).Groups[1].Value, "Add");
            // The manage page is fetched again after the add so that its form carries the newly
            // added feature. Activate and Settings are both posted from this one fetched page.
            page = RunningHost.Get(manage);
            RunningHost.Post(page, "btnActivate", "Activate");
            // The Location of the Settings post is the settings URL, which carries Feature=<id>
            // for FeatureId to read.
            return RunningHost.Post(page, "btnSettings", "Settings").Location;
        }

        /// <summary>
        /// Returns the run of hex digits and dashes after Feature=, or an empty string when the URL
        /// has none.
        /// </summary>
        private static string FeatureId(string settings) { return Regex.Match(settings, "Feature=([0-9a-f-]+)").Groups[1].Value; }

        /// <summary>Gives the current user the role on the list, through a page of the host.</summary>
        private static void GiveRole(string listId, string role)
        {
            // Rewrites the same throwaway page in the host's web root on every call. Its inline
            // code calls SPHelper.GiveRoleTo for the current list and user, taking the role from
            // the query string. The List query parameter is passed so that SPContext has a current
            // list.
            File.WriteAllText(Path.Combine(RunningHost.Host.WebRoot, "menutests-role.aspx"), "<%@ Page Language=\"C#\" %><%@ Import Namespace=\"Microsoft.SharePoint\" %>"
                + "<% PelteNix.SharePoint.Helpers.SPHelper.GiveRoleTo(SPContext.Current.List, SPContext.Current.Web.CurrentUser.LoginName, Request.QueryString[\"Role\"], SPContext.Current.Web); %>");
            // A status other than 200 fails here, before later asserts read pages under an
            // unexpected role.
            Assert.Equal(200, RunningHost.Get("/menutests-role.aspx?List=" + listId + "&Role=" + role).Status);
        }

        /// <summary>The scripts of the page's WebResource.axd URLs, as served.</summary>
        private static string WebResources(string page)
        {
            // Concatenates, in page order, the bodies of every script loaded from WebResource.axd.
            // Each src is HTML-decoded first because attribute values in the markup are encoded,
            // for example &amp; between parameters.
            string scripts = "";
            foreach (Match src in Regex.Matches(page, "src=\"(/WebResource.axd[^\"]*)\""))
            {
                RunningHost.Page script = RunningHost.Get(WebUtility.HtmlDecode(src.Groups[1].Value));
                // Each script must load, so a broken resource fails here rather than at a later
                // Contains check.
                Assert.Equal(200, script.Status);
                scripts += script.Body;
            }
            return scripts;
        }

        [Fact]
        public void ItemMenuOffersEmailThisFileOnFilesAndOpensSendEmailForTheItem()
        {
            // The feature ID from the settings URL is the one the emitted menu item must carry in
            // its SendEmail link.
            string feature = FeatureId(Activate(documents, "E-mail this file"));
            string page = RunningHost.Get("/Documents/Forms/AllItems.aspx").Body;
            // The anchor for item 2 carries the data-* attributes that tie the item to its
            // toolbar, its list, its content type and its permission mask.
            string item = Regex.Match(page, "<a [^>]*data-item-id=\"2\"[^>]*>").Value;
            string toolbar = Regex.Match(item, "data-toolbar-id=\"([^\"]*)\"").Groups[1].Value, list = Regex.Match(item, "data-list-id=\"([^\"]*)\"").Groups[1].Value;
            Assert.Equal("{" + documents + "}", list);
            Assert.Contains("data-content-type-id=\"0x0101\"", item);
            Assert.Contains("data-perm-mask-l=\"0xFFFFFFFF\"", item);
            // The emitted call keeps {ListId} and {ItemId} as placeholders, matches content type
            // 0x0101, and names the toolbar id read from the item. The exact newlines and
            // seven-space indent are part of the match.
            Assert.Contains("addEcbItem(\n       ['E-mail this file','','/_layouts/SendEmail.aspx?List={ListId}&ID={ItemId}&Feature=" + feature + "','0x0','0x1','ContentType','0x0101','200'],\n       '" + toolbar + "');", page);
            Assert.Contains("<div id=\"" + toolbar + "\" class=\"ms-toolbar\">", page);
            // The menu helper functions come from the WebResource.axd scripts, not inline in the
            // page.
            string scripts = WebResources(page);
            Assert.Contains("function addEcbItem(item, toolbarId)", scripts);
            Assert.Contains("AddListMenuItems = function (m, ctx)", scripts);

            // Chosen, with the item's list and ID put into its URL, it opens the dialog for that file.
            Assert.Contains("<td class=\"ms-formbody\">Report.csv</td>", RunningHost.Get("/_layouts/SendEmail.aspx?List=" + list + "&ID=2&Feature=" + feature).Body);

            // Deactivating without cleaning must remove the menu script while the item itself
            // still renders.
            RunningHost.Post(RunningHost.Get(RunningHost.ManageUrl(documents)), "btnDeactivate", "Deactivate");
            page = RunningHost.Get("/Documents/Forms/AllItems.aspx").Body;
            Assert.DoesNotContain("addEcbItem(", page);
            Assert.Contains("data-item-id=\"2\"", page);
        }

        [Fact]
        public void ActionsMenuOffersTheStampSettingsToThoseWhoManageTheList()
        {
            // The settings URL is kept outside try so the finally can delete the feature's
            // settings whatever fails.
            string settings = Activate(tasks, "Stamp (example)");
            try
            {
                string page = RunningHost.Get("/Lists/Tasks/AllItems.aspx").Body;
                // The Actions link's OpenMenu argument is the id of the hidden menu template that
                // the entry is added to.
                string actions = Regex.Match(page, "OpenMenu\\('([^']*)', this\\);\">Actions</a>").Groups[1].Value;
                // The URL is written HTML-encoded (&amp;), as it appears in the page, and is
                // decoded before it is fetched below.
                string url = "/_layouts/ManageListFeatureSettings.aspx?List={" + tasks + "}&amp;Feature=" + FeatureId(settings);
                // The menu item id is matched only by its shape, any 36 GUID characters.
                // Everything else, including the &#39; quotes around the URL, must match exactly.
                Assert.Matches("addStandardItem\\(\n {7}'<ie:menuitem id=\"[0-9a-f-]{36}\" type=\"option\" onMenuClick=\"window.location = &#39;" + Regex.Escape(url)
                    + "&#39;;\" text=\"Stamp settings\" description=\"Change the stamp of this list.\" menuGroupId=\"ActionsMenu\"></ie:menuitem>',\n {7}'" + actions + "'\\);", page);
                Assert.Contains("<div id=\"" + actions + "\" style=\"display:none\">", page);
                Assert.Contains("function addStandardItem(menuItemHtml, templateId)", WebResources(page));
                Assert.Contains("value=\"Stamp (example)\"", RunningHost.Get(WebUtility.HtmlDecode(url)).Body);

                // Read only on the list: no ManageLists, no entry.
                GiveRole(tasks, "Read");
                Assert.DoesNotContain("addStandardItem(", RunningHost.Get("/Lists/Tasks/AllItems.aspx").Body);
            }
            finally
            {
                // Full Control is given back before the delete post, since the test may have left
                // the user with Read only.
                GiveRole(tasks, "Full Control");
                // Posting RptControls$Delete as the event target on the settings page removes the
                // feature's settings.
                RunningHost.Post(RunningHost.Get(settings), "__EVENTTARGET", "RptControls$Delete");
            }
        }

        [Fact]
        public void DisplayFormToolbarShowsTheStampSettingsForDocumentsOnly()
        {
            // The feature is active on both lists, so the Tasks form check below shows the button
            // is withheld because of the item type, not because the feature is missing.
            string settings = Activate(documents, "Stamp (example)"), tasksSettings = Activate(tasks, "Stamp (example)");
            try
            {
                RunningHost.Page form = RunningHost.Get("/Documents/Forms/DispForm.aspx?ID=2");
                // The form's ms-toolbar div id is the target that both the separator call and the
                // button call must name.
                string toolbar = Regex.Match(form.Body, "<div id=\"([^\"]*)\" class=\"ms-toolbar\">").Groups[1].Value;
                string url = "/_layouts/ManageListFeatureSettings.aspx?List={" + documents + "}&amp;Feature=" + FeatureId(settings);
                // Expects a separator followed by the link, both at index 0 of that toolbar, in
                // that order.
                Assert.Contains("addFormSeparator(\n       '" + toolbar + "', 0);\naddFormItem(\n       '<a href=\"" + url + "\">Stamp settings</a>',\n       '" + toolbar + "', 0);", form.Body);
                // Unlike the list view, the display form defines addFormItem inline in its own
                // body.
                Assert.Contains("function addFormItem(buttonHtml, toolbarId, index)", form.Body);
                Assert.Contains("value=\"Stamp (example)\"", RunningHost.Get(WebUtility.HtmlDecode(url)).Body);

                // Read only: ViewListItems without ManageLists, no button.
                GiveRole(documents, "Read");
                Assert.DoesNotContain("Stamp settings</a>", RunningHost.Get("/Documents/Forms/DispForm.aspx?ID=2").Body);
                GiveRole(documents, "Full Control");

                // Not on the other forms, not for an item that is no document.
                Assert.DoesNotContain("addFormItem(\n", RunningHost.Get("/Documents/Forms/EditForm.aspx?ID=2").Body);
                Assert.DoesNotContain("addFormItem(\n", RunningHost.Get("/Documents/Forms/NewForm.aspx").Body);
                Assert.DoesNotContain("addFormItem(\n", RunningHost.Get("/Lists/Tasks/DispForm.aspx?ID=1").Body);

                // Deleting inside try checks that the button goes away; the finally repeats the
                // delete so that an earlier failure still cleans up.
                RunningHost.Post(RunningHost.Get(settings), "__EVENTTARGET", "RptControls$Delete");
                Assert.DoesNotContain("addFormItem(\n", RunningHost.Get("/Documents/Forms/DispForm.aspx?ID=2").Body);
            }
            finally
            {
                RunningHost.Post(RunningHost.Get(settings), "__EVENTTARGET", "RptControls$Delete");
                RunningHost.Post(RunningHost.Get(tasksSettings), "__EVENTTARGET", "RptControls$Delete");
            }
        }
    }
}
