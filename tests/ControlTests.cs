/*
 * Tests ControlHelper's searches up and down a control tree, then serves a page from a throwaway
 * ASP.NET application to test PelteNix's DropDownList, FileVersionControl and
 * Helper.GetHttpResource. The page test builds the application in a temporary folder and runs it
 * in its own application domain through PageHost. It checks the first response, then sends that
 * response's view state back in the query string to get a postback. The folder is deleted whatever
 * the outcome.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using System.Web.UI.WebControls;
using PelteNix.Controls;
using Xunit;

namespace PelteNix.Tests
{
    /// <summary>
    /// Serves pages of an ASP.NET application in its own application domain (made by ApplicationHost).
    /// </summary>
    public class PageHost : MarshalByRefObject
    {
        /// <summary>
        /// PageHost derives from MarshalByRefObject, so the test's call crosses into the hosted
        /// domain. The result is whatever the request has written to the StringWriter by the time
        /// ProcessRequest returns.
        /// </summary>
        public string Get(string page, string query)
        {
            StringWriter writer = new StringWriter();
            HttpRuntime.ProcessRequest(new SimpleWorkerRequest(page, query, writer));
            return writer.ToString();
        }
    }

    public class ControlTests
    {
        [Fact]
        public void ControlHelperFindsTheClosestParentAndAControlDown()
        {
            Panel outer = new Panel();
            PlaceHolder holder = new PlaceHolder();
            Label first = new Label(), last = new Label(), deep = new Label();
            Panel inner = new Panel();
            outer.Controls.Add(holder);
            holder.Controls.Add(inner);
            inner.Controls.Add(deep);
            Assert.Same(inner, ControlHelper.GetClosestParent<Panel>(deep));
            // A control of the wanted type counts as its own closest parent.
            Assert.Same(inner, ControlHelper.GetClosestParent<Panel>(inner));
            Assert.Null(ControlHelper.GetClosestParent<Table>(deep));

            // outer's only direct child is holder, so without recursion no Label turns up; with
            // recursion, deep is found two levels down.
            Assert.Null(ControlHelper.GetControlDown<Label>(outer, false));
            Assert.Same(deep, ControlHelper.GetControlDown<Label>(outer, true));
            holder.Controls.Add(first);
            holder.Controls.Add(last);
            // With first and last added under holder, the test expects last.
            Assert.Same(last, ControlHelper.GetControlDown<Label>(outer, true));
        }

        [Fact]
        public void PageKeepsItemAttributesRendersTheFileVersionAndResolvesResources()
        {
            string root = Path.Combine(Path.GetTempPath(), "peltenix-pages-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "bin"));
            Directory.CreateDirectory(Path.Combine(root, "App_GlobalResources"));
            // The new domain loads PageHost, and the page loads PelteNix, from the application's
            // bin folder.
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
            {
                File.Copy(file, Path.Combine(root, "bin", Path.GetFileName(file)));
            }
            File.WriteAllText(Path.Combine(root, "App_GlobalResources", "t.resx"), "<root><resheader name=\"resmimetype\"><value>text/microsoft-resx</value></resheader>"
                + "<resheader name=\"version\"><value>2.0</value></resheader><resheader name=\"reader\"><value>System.Resources.ResXResourceReader, System.Windows.Forms</value></resheader>"
                + "<resheader name=\"writer\"><value>System.Resources.ResXResourceWriter, System.Windows.Forms</value></resheader><data name=\"Greeting\"><value>Hello</value></data></root>");
            // The full name of System.Web goes to the first two FileVersionControls, so their
            // output can be checked against the file version of System.Web.dll below.
            string systemWeb = typeof(Page).Assembly.FullName;
            File.WriteAllText(Path.Combine(root, "Test.aspx"), @"<%@ Page Language=""C#"" %>
<%@ Register TagPrefix=""p"" Namespace=""PelteNix.Helpers"" Assembly=""PelteNix"" %>
<%@ Register TagPrefix=""c"" Namespace=""PelteNix.Controls"" Assembly=""PelteNix"" %>
<%@ Import Namespace=""PelteNix.Helpers"" %>
<script runat=""server"">
protected void Page_Init(object sender, EventArgs e) { if (!IsPostBack) Choice.Items[0].Attributes[""title""] = ""First""; }
protected void Page_Load(object sender, EventArgs e) { if (IsPostBack) Response.Write(""title="" + Choice.Items[0].Attributes[""title""] + ""|""); }
</script>
<form runat=""server""><p:DropDownList ID=""Choice"" runat=""server""><asp:ListItem Value=""1"">One</asp:ListItem></p:DropDownList></form>
<c:FileVersionControl runat=""server"" Assembly=""" + systemWeb + @""" />|<c:FileVersionControl runat=""server"" Assembly=""" + systemWeb + @""" ShowInHtmlComment=""false"" />|<c:FileVersionControl runat=""server"" />
|<%= Helper.GetHttpResource(""Title: $Resources:t,Greeting"") %>|<%= Helper.GetHttpResource(""$resources:,Greeting"", ""t"") %>|<%= Helper.GetHttpResource(""$Resources:t,Missing"") %>|");
            try
            {
                PageHost host = (PageHost)ApplicationHost.CreateApplicationHost(typeof(PageHost), "/", root);
                string page = host.Get("Test.aspx", string.Empty);
                string version = FileVersionInfo.GetVersionInfo(typeof(Page).Assembly.Location).FileVersion;
                // By default the version sits in an HTML comment. With ShowInHtmlComment false it
                // is bare text, and with no Assembly the comment is empty.
                Assert.Contains("<!-- File version of System.Web.dll: " + version + " -->\n|File version of System.Web.dll: " + version + "|<!--  -->\n", page);
                // Both Greeting lookups give Hello, and the text before the first token does not
                // appear. A key that is missing leaves the token as it was.
                Assert.Contains("|Hello|Hello|$Resources:t,Missing|", page);

                // 24 is the length of id="__VIEWSTATE" value=", so the cut starts at the value and
                // ends at its closing quote.
                string viewState = page.Substring(page.IndexOf("id=\"__VIEWSTATE\" value=\"") + 24);
                viewState = viewState.Remove(viewState.IndexOf('"'));
                // A GET carrying __VIEWSTATE counts as a postback. Page_Init sets title only on
                // the first request, so title=First shows that the item attribute came back
                // through view state.
                Assert.StartsWith("title=First|", host.Get("Test.aspx", "__VIEWSTATE=" + HttpUtility.UrlEncode(viewState)));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }
    }
}
