/*
 * Integration tests that run the web host once in-process and drive the list-feature pages as a
 * browser would: plain GETs, and form posts that send back the page's hidden fields and text
 * boxes. The pages are exercised for managing, adding, configuring, activating, cleaning and
 * deleting instances on the Tasks and Documents lists. All tests share one running host and its
 * stored state, so they sit in one xUnit collection and run one at a time, and each test first
 * empties the Tasks list through the clean action. Redirects are not followed, which lets the
 * tests check where a postback sends the browser.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using SharePointHost;
using Xunit;

namespace PelteNix.Tests
{
    /// <summary>The host, started once in-process on a free 127.0.0.1 port, and requests against it as a browser sends them.</summary>
    internal static class RunningHost
    {
        /// <summary>
        /// The host is built on first use. A listener bound to port 0 gets a free port from the
        /// system and is stopped again, and the host then starts on that port. The mail drop folder
        /// is named after the port, so separate runs write into separate folders.
        /// </summary>
        private static readonly Lazy<Host> host = new Lazy<Host>(() =>
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string port = ((IPEndPoint)probe.LocalEndpoint).Port.ToString();
            probe.Stop();
            return Host.Start(new Dictionary<string, string> { { "Address", "127.0.0.1" }, { "Port", port }, { "CurrentUserLogin", "LOCAL\\administrator" }, { "CurrentUserName", "Administrator" }, { "CurrentUserEmail", "administrator@localhost" }, { "SmtpServer", "127.0.0.1" }, { "SmtpPort", "25" }, { "SenderAddress", "sharepoint@localhost" }, { "MailDropFolder", Path.Combine(Path.GetTempPath(), "peltenix-drop-" + port) } });
        });

        /// <summary>
        /// Lazy&lt;T&gt; with a factory runs the factory at most once even under concurrent access,
        /// so every test sees the same host.
        /// </summary>
        public static Host Host { get { return host.Value; } }

        /// <summary>
        /// Location holds the redirect target, because redirects are not followed.
        /// </summary>
        public class Page { public string Url, Location, Body; public int Status; }

        public static Page Get(string url) { return Send(url, null); }

        /// <summary>Posts the form back with its hidden fields and text boxes, then the given name/value pairs; a name that is a control ID becomes the full name it has on the page.</summary>
        public static Page Post(Page form, params string[] fields)
        {
            // Keys are field names and later entries overwrite earlier ones, so the given pairs
            // win over the values scraped from the page.
            Dictionary<string, string> values = new Dictionary<string, string>();
            // The pattern expects the type attribute to come first in the tag and only picks up
            // hidden and text inputs. Buttons are sent only when named in the pairs.
            foreach (Match input in Regex.Matches(form.Body, "<input type=\"(?:hidden|text)\"[^>]*>"))
                values[Regex.Match(input.Value, "name=\"([^\"]*)\"").Groups[1].Value] = WebUtility.HtmlDecode(Regex.Match(input.Value, "value=\"([^\"]*)\"").Groups[1].Value);
            // A single newline right after the textarea's opening tag is not part of the value, as
            // in HTML parsing, so the pattern skips it.
            foreach (Match area in Regex.Matches(form.Body, "<textarea[^>]*name=\"([^\"]*)\"[^>]*>\n?([^<]*)</textarea>"))
                values[area.Groups[1].Value] = WebUtility.HtmlDecode(area.Groups[2].Value);
            // The pairs are read as name, value, name, value; a lone trailing name is ignored.
            for (int i = 0; i + 1 < fields.Length; i += 2)
            {
                // A control ID such as "btnActivate" is looked up as the tail of a full name
                // ending in "$btnActivate". If no such name is found, the given name is used as it
                // is.
                Match name = Regex.Match(form.Body, "name=\"([^\"]*\\$" + Regex.Escape(fields[i]) + ")\"");
                values[name.Success ? name.Groups[1].Value : fields[i]] = fields[i + 1];
            }
            StringBuilder body = new StringBuilder();
            foreach (KeyValuePair<string, string> pair in values)
                body.Append(body.Length == 0 ? "" : "&").Append(Uri.EscapeDataString(pair.Key)).Append('=').Append(Uri.EscapeDataString(pair.Value));
            return Send(form.Url, body.ToString());
        }

        private static Page Send(string url, string body)
        {
            // Relative URLs are resolved against the running host's base URL.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url.StartsWith("http") ? url : Host.Url + url);
            // Without a proxy, requests to the loopback host go straight to it.
            request.Proxy = null;
            request.AllowAutoRedirect = false;
            if (body != null)
            {
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                using (Stream stream = request.GetRequestStream()) stream.Write(bytes, 0, bytes.Length);
            }
            HttpWebResponse response;
            try { response = (HttpWebResponse)request.GetResponse(); }
            catch (WebException e) when (e.Response != null) { response = (HttpWebResponse)e.Response; }
            using (response)
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                return new Page { Url = url, Status = (int)response.StatusCode, Location = response.Headers["Location"], Body = reader.ReadToEnd() };
        }

        /// <summary>The List={id} of the "List features" link on a list's page.</summary>
        public static string ListId(string listUrl)
        {
            // Scrapes the list ID from the "List features" link on the list page.
            return Regex.Match(Get(listUrl).Body, "ManageListFeatures.aspx\\?List=([0-9a-f-]+)").Groups[1].Value;
        }

        public static string ManageUrl(string listId) { return "/_layouts/ManageListFeatures.aspx?List=" + listId; }

        /// <summary>Adds "E-mail this file" to the list through the add page.</summary>
        public static Page AddEmailFeature(string listId)
        {
            Page add = Get("/_layouts/AddListFeature.aspx?List=" + listId);
            // Singleline lets .*? cross line breaks, so the match takes the first add button after
            // the feature's bold title.
            string button = Regex.Match(add.Body, "E-mail this file</b>.*?name=\"([^\"]*btnAddFeature)\"", RegexOptions.Singleline).Groups[1].Value;
            return Post(add, button, "Add");
        }
    }

    /// <summary>
    /// Tests in this collection never run in parallel, which the shared host and its list state
    /// require.
    /// </summary>
    [CollectionDefinition("Host")]
    public class HostCollection { }

    [Collection("Host")]
    public class HostPagesTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so this lookup runs before every test and
        /// also starts the host on first use.
        /// </summary>
        private readonly string tasks = RunningHost.ListId("/Lists/Tasks/AllItems.aspx");

        private string CleanTasks()
        {
            // The clean action removes every feature instance of the list, leaving later
            // assertions a known empty start.
            RunningHost.Get(RunningHost.ManageUrl(tasks) + "&Action=clean");
            return RunningHost.ManageUrl(tasks);
        }

        [Fact]
        public void ManagePageListsTogglesOpensSettingsAndAddAndCleans()
        {
            string manage = CleanTasks();
            RunningHost.AddEmailFeature(tasks);
            RunningHost.Page page = RunningHost.Get(manage);
            // A newly added instance is inactive, shown by the row class and the generic feature
            // icon.
            Assert.Contains("<tr class=\"inactiveText\">", page.Body);
            Assert.Contains("<img src=\"/_layouts/images/GenericFeature.gif\"", page.Body);
            Assert.Contains("<b>E-mail this file</b><br />\n        Adds an item menu entry", page.Body);

            // Activating posts back and redirects to the same manage page.
            Assert.EndsWith(manage, RunningHost.Post(page, "btnActivate", "Activate").Location);
            page = RunningHost.Get(manage);
            Assert.Contains("<tr class=\"\">", page.Body);
            Assert.Contains("$btnDeactivate\"", page.Body);
            // The settings button redirects to the settings page with the instance ID as a
            // 36-character GUID.
            Assert.Matches("/_layouts/ManageListFeatureSettings.aspx\\?List=" + tasks + "&Feature=[0-9a-f-]{36}$", RunningHost.Post(page, "btnSettings", "Settings").Location);
            Assert.EndsWith("/_layouts/AddListFeature.aspx?List=" + tasks, RunningHost.Post(page, "btnAdd", "Add a list feature").Location);

            page = RunningHost.Get(manage + "&Action=clean");
            Assert.DoesNotContain("E-mail this file", page.Body);
            Assert.Contains("There are no features to show.", page.Body);

            // cleanweb purges the instances of every list of the web.
            string documents = RunningHost.ListId("/Documents/Forms/AllItems.aspx");
            RunningHost.AddEmailFeature(tasks);
            RunningHost.AddEmailFeature(documents);
            RunningHost.Get(manage + "&Action=cleanweb");
            Assert.DoesNotContain("E-mail this file", RunningHost.Get(manage).Body);
            Assert.DoesNotContain("E-mail this file", RunningHost.Get(RunningHost.ManageUrl(documents)).Body);
        }

        [Fact]
        public void AddPageAddsASingleInstanceDefinitionOnce()
        {
            string manage = CleanTasks(), add = "/_layouts/AddListFeature.aspx?List=" + tasks;
            Assert.Contains("<b>E-mail this file</b>", RunningHost.Get(add).Body);
            // The page returned after adding no longer offers this single-instance definition.
            Assert.DoesNotContain("<b>E-mail this file</b>", RunningHost.AddEmailFeature(tasks).Body);
            Assert.Contains("<b>E-mail this file</b>", RunningHost.Get(manage).Body);
            string body = RunningHost.Get(add).Body;
            Assert.DoesNotContain("E-mail this file", body);
            // When no other definition is left to add, the page shows the empty message instead of
            // add buttons.
            if (!body.Contains("btnAddFeature")) Assert.Contains("There are no features to show.", body);
        }

        [Fact]
        public void SettingsPageShowsSavesTogglesCancelsAndDeletes()
        {
            string manage = CleanTasks();
            RunningHost.AddEmailFeature(tasks);
            string settings = RunningHost.Post(RunningHost.Get(manage), "btnSettings", "Settings").Location;
            RunningHost.Page page = RunningHost.Get(settings);
            // Activation on the settings page is a postback button whose caption shows the current
            // state.
            Assert.Contains("name=\"btnActivateFeature\" value=\"Inactive\" onclick=\"__doPostBack(", page.Body);
            Assert.Contains("value=\"E-mail this file\" size=\"60\" name=\"ListFeature.Title\"", page.Body);
            Assert.Contains("E-mail this file 1.0.0.0, on the list <a href=\"/Lists/Tasks/AllItems.aspx\" title=\"Tasks\">Tasks</a>.", page.Body);
            Assert.Contains("Adds an item menu entry that mails the file as an attachment.", page.Body);
            Assert.Contains("value=\"File: {0}\" size=\"60\" name=\"ListFeature.Settings.DefaultSubject.Value\"", page.Body);
            Assert.Contains("Title of the menu item \"E-mail this file\"", page.Body);

            // Ok saves the edited title and setting and redirects to the manage page.
            RunningHost.Page ok = RunningHost.Post(page, "__EVENTTARGET", "RptControls$Ok", "ListFeature.Title", "Mail it", "ListFeature.Settings.DefaultSubject.Value", "Sent: {0}");
            Assert.Equal(manage, ok.Location);
            Assert.Contains("<b>Mail it</b>", RunningHost.Get(manage).Body);
            page = RunningHost.Get(settings);
            Assert.Contains("value=\"Mail it\" size=\"60\" name=\"ListFeature.Title\"", page.Body);
            Assert.Contains("value=\"Sent: {0}\" size=\"60\" name=\"ListFeature.Settings.DefaultSubject.Value\"", page.Body);

            // The state button only flips what the page shows until one of the toolbar actions is
            // posted.
            page = RunningHost.Post(page, "__EVENTTARGET", "btnActivateFeature");
            Assert.Contains("name=\"btnDeactivateFeature\" value=\"Active\"", page.Body);
            Assert.Equal(manage, RunningHost.Post(page, "__EVENTTARGET", "RptControls$ToggleActivation").Location);
            page = RunningHost.Get(settings);
            Assert.Contains("name=\"btnActivateFeature\"", page.Body);

            // Cancel discards the edited title, as the manage page still shows the saved one.
            Assert.Equal(manage, RunningHost.Post(page, "__EVENTTARGET", "RptControls$Cancel", "ListFeature.Title", "Not saved").Location);
            Assert.Contains("<b>Mail it</b>", RunningHost.Get(manage).Body);
            // Delete removes the instance, so the manage page is empty again.
            Assert.Equal(manage, RunningHost.Post(page, "__EVENTTARGET", "RptControls$Delete").Location);
            Assert.Contains("There are no features to show.", RunningHost.Get(manage).Body);
        }

        [Fact]
        public void ActivatingTheFrameworkFeatureDeploysTheLfResources()
        {
            // The resource file already exists after the host starts, and the manage page renders
            // its button text from it.
            Assert.True(File.Exists(Path.Combine(RunningHost.Host.WebRoot, "App_GlobalResources/lf.resx")));
            RunningHost.Page page = RunningHost.Get(RunningHost.ManageUrl(tasks));
            Assert.Equal(200, page.Status);
            Assert.Contains("value=\"Add a list feature\"", page.Body);
        }
    }
}
