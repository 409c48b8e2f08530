using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace PelteNix.Tests
{
    /// <summary>
    /// Through the running host: a timer job's schedule and server on the settings page, the schedule picker,
    /// and mail dropped for a list reaching the example feature "Stamp".
    /// </summary>
    [Collection("Host")]
    public class ScheduleTests
    {
        private const string TasksUrl = "/Lists/Tasks/AllItems.aspx";
        private readonly string tasks = RunningHost.ListId(TasksUrl);

        /// <summary>Adds "Stamp (example)" to the emptied Tasks list and activates it; returns its settings page.</summary>
        private string AddActiveStamp()
        {
            string manage = RunningHost.ManageUrl(tasks), add = "/_layouts/AddListFeature.aspx?List=" + tasks;
            RunningHost.Get(manage + "&Action=clean");
            RunningHost.Page page = RunningHost.Get(add);
            RunningHost.Post(page, Regex.Match(page.Body, "Stamp \\(example\\)</b>.*?name=\"([^\"]*btnAddFeature)\"", RegexOptions.Singleline).Groups[1].Value, "Add");
            RunningHost.Post(RunningHost.Get(manage), "btnActivate", "Activate");
            return RunningHost.Post(RunningHost.Get(manage), "btnSettings", "Settings").Location;
        }

        /// <summary>The Tasks list page once it shows the text, or after ten seconds.</summary>
        private static string TasksPageShowing(string text)
        {
            string body = "";
            for (int i = 0; i < 20 && !body.Contains(text); i++)
            {
                Thread.Sleep(500);
                body = RunningHost.Get(TasksUrl).Body;
            }
            return body;
        }

        [Fact]
        public void SettingsPageStoresScheduleAndServerAndReschedulesTheJobAtOnce()
        {
            string settings = AddActiveStamp(), job = "ListFeature.TimerJobs.StampAddItem.";
            RunningHost.Page page = RunningHost.Get(settings);
            Assert.Contains("<option selected=\"selected\" value=\"" + Environment.MachineName + "\">", page.Body);
            Assert.Contains("commonShowModalDialog(&#39;ScheduleSelector.aspx?Value=&#39;+encodeURIComponent(document.getElementById(&#39;" + job + "ScheduleString&#39;).value)", page.Body);
            Assert.Contains(">every 5 minutes between 0 and 59</a>", page.Body);

            // Due in two seconds: only a job rescheduled at once adds its item now, not in five minutes.
            string schedule = "daily at " + DateTime.Now.AddSeconds(2).ToString("HH:mm:ss");
            Assert.NotNull(RunningHost.Post(page, "__EVENTTARGET", "RptControls$Ok", job + "ScheduleString", schedule, job + "ServerString", Environment.MachineName).Location);
            Assert.Contains("Stamped: Added by the timer job", TasksPageShowing("Stamped: Added by the timer job"));
            page = RunningHost.Get(settings);
            Assert.Contains("value=\"" + schedule + "\"", page.Body);

            // A schedule that does not parse is ignored.
            RunningHost.Post(page, "__EVENTTARGET", "RptControls$Ok", job + "ScheduleString", "now and then");
            page = RunningHost.Get(settings);
            Assert.Contains(">" + schedule + "</a>", page.Body);
            RunningHost.Post(page, "__EVENTTARGET", "RptControls$Delete");
        }

        [Fact]
        public void ScheduleSelectorShowsTheScheduleAndReturnsTheOneEntered()
        {
            RunningHost.Page page = RunningHost.Get("/_layouts/ScheduleSelector.aspx?Value=hourly%20between%200%20and%2059");
            Assert.Contains("value=\"hourly between 0 and 59\"", page.Body);
            page = RunningHost.Post(page, "txtSchedule", "daily at 15:00:00", "BtnOK", "OK");
            Assert.Contains("<script>window.returnValue='daily at 15:00:00';doCancel();</script>", page.Body);

            // Inside a content placeholder the selector's script finds its fields by the IDs they render with.
            File.WriteAllText(Path.Combine(RunningHost.Host.WebRoot, "scheduletests-selector.aspx"), "<%@ Page Language=\"C#\" MasterPageFile=\"~/_layouts/application.master\" %>"
                + "<%@ Register TagPrefix=\"lf\" Namespace=\"PelteNix.SharePoint.ListFeatures.Controls\" Assembly=\"PelteNix.SharePoint.ListFeatures\" %>"
                + "<script runat=\"server\">protected void Page_Load(object sender, EventArgs e) { Schedule.ScheduleString = \"hourly between 0 and 59\"; }</script>"
                + "<asp:Content ContentPlaceHolderID=\"PlaceHolderMain\" runat=\"server\"><lf:ScheduleSelector ID=\"Schedule\" runat=\"server\" /></asp:Content>");
            string body = RunningHost.Get("/scheduletests-selector.aspx").Body;
            string hidden = Regex.Match(body, "<input type=\"hidden\" id=\"([^\"]*)\"").Groups[1].Value, link = Regex.Match(body, "<a id=\"([^\"]*)\"").Groups[1].Value;
            Assert.Contains("getElementById(&#39;" + hidden + "&#39;).value", body);
            Assert.Contains("getElementById(&#39;" + link + "&#39;).innerText", body);
        }
    }
}
