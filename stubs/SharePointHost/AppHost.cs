// Stand-in for the SharePoint server: the farm, the timer service and the incoming-mail service, inside the ASP.NET application's AppDomain.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Web;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace SharePointHost
{
    /// <summary>A response handed back to the listener's AppDomain.</summary>
    [Serializable]
    public class AppResponse
    {
        public int Status;
        public string[] Headers; // name, value, name, value, ...
        public byte[] Body;
    }

    /// <summary>
    /// Created by ApplicationHost in the ASP.NET application's AppDomain: the stand-in farm (static, one per AppDomain) is
    /// built here, the timer and mail loops run here and each request is processed here.
    /// </summary>
    public class AppHost : MarshalByRefObject
    {
        public override object InitializeLifetimeService() { return null; }

        /// <summary>Creates the farm: the site collection at "/", a document library and a list (e-mail aliases "documents" and "tasks"), every feature of the hive activated.</summary>
        /// <returns>The URL of each list.</returns>
        public string[] Start(Dictionary<string, string> settings)
        {
            FarmSettings farm = FarmStore.Settings;
            farm.ServerUrl = settings["ServerUrl"];
            farm.HiveRoot = settings["HiveRoot"];
            farm.WebRoot = settings["WebRoot"];
            farm.CurrentUserLogin = settings["CurrentUserLogin"];
            farm.SmtpServer = settings["SmtpServer"];
            farm.SmtpPort = int.Parse(settings["SmtpPort"]);
            farm.SenderAddress = settings["SenderAddress"];
            farm.MailDropFolder = settings["MailDropFolder"];
            farm.Directory.Add(new[] { farm.CurrentUserLogin, settings["CurrentUserName"], settings["CurrentUserEmail"] });
            FarmStore.LoadFeatureDefinitions();

            SPSite site = SPSite.Create("/", "PelteNix", farm.CurrentUserLogin, settings["CurrentUserName"], settings["CurrentUserEmail"]);
            SPWeb web = site.OpenWeb();
            SPList documents = web.AddList("Documents", SPListTemplateType.DocumentLibrary);
            documents.EmailAlias = "documents";
            documents.AddFile("", "Welcome.txt", Encoding.UTF8.GetBytes("Welcome to the PelteNix list features.\n"));
            documents.AddFile("", "Report.csv", Encoding.UTF8.GetBytes("Month,Sales\nJanuary,120\nFebruary,135\n"));
            documents.AddFile("", "Notes.txt", Encoding.UTF8.GetBytes("Things to remember.\n"));
            SPList tasks = web.AddList("Tasks", SPListTemplateType.GenericList);
            tasks.EmailAlias = "tasks";
            foreach (string title in new[] { "Write the report", "Review the budget", "Plan the meeting" })
            {
                SPListItem item = tasks.Items.Add();
                item["Title"] = title;
                item.Update();
            }
            foreach (SPFeatureDefinition definition in FarmStore.FeatureDefinitions)
                site.Features.Add(definition.Id);

            if (!string.IsNullOrEmpty(farm.MailDropFolder)) Directory.CreateDirectory(farm.MailDropFolder);
            new Thread(RunServices) { IsBackground = true }.Start();
            return new[] { farm.ServerUrl + documents.DefaultViewUrl, farm.ServerUrl + tasks.DefaultViewUrl };
        }

        /// <summary>SharePoint's timer service and incoming-mail service: run due timer jobs, deliver dropped mail.</summary>
        private static void RunServices()
        {
            while (true)
            {
                Thread.Sleep(1000);
                try
                {
                    SPTimerService.RunDueJobs(DateTime.Now);
                    SPIncomingMailService.DeliverDropFolder(FarmStore.Settings.MailDropFolder);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("Host services: " + e);
                }
            }
        }

        /// <summary>Processes one HTTP request in this AppDomain.</summary>
        public AppResponse Process(string verb, string rawUrl, string[] headers, byte[] body)
        {
            int q = rawUrl.IndexOf('?');
            string path = Uri.UnescapeDataString(q < 0 ? rawUrl : rawUrl.Substring(0, q)), query = q < 0 ? "" : rawUrl.Substring(q + 1);
            if (path == "/") path = "/default.aspx";
            string webRoot = FarmStore.Settings.WebRoot, physical = Path.Combine(webRoot, path.TrimStart('/'));
            if (!File.Exists(physical) && !Directory.Exists(physical))
            {
                // A list's URL: its documents are served from the farm, its views by the host's list page.
                string rest;
                SPList list = new SPWeb(FarmStore.FindWebByUrl(new SPSite(path).Data, path)).FindListByUrl(path, out rest);
                if (list != null)
                {
                    SPListItem item = string.IsNullOrEmpty(rest) ? null : list.FindItemByPath(rest);
                    if (item != null && item.File != null)
                        return new AppResponse { Status = 200, Headers = new[] { "Content-Type", "application/octet-stream" }, Body = item.File.OpenBinary() };
                    // Its item forms (DispForm, EditForm, NewForm) are served by the host's form page.
                    string page = "/listview.aspx";
                    foreach (PAGETYPE form in new[] { PAGETYPE.PAGE_DISPLAYFORM, PAGETYPE.PAGE_EDITFORM, PAGETYPE.PAGE_NEWFORM })
                        if (string.Equals(list.Forms[form].ServerRelativeUrl, path, StringComparison.OrdinalIgnoreCase)) page = "/listform.aspx";
                    path = page;
                    query = "List=" + list.ID + (query.Length > 0 ? "&" + query : "");
                }
            }
            WorkerRequest request = new WorkerRequest(path, query, verb, rawUrl, headers, body, new Uri(FarmStore.Settings.ServerUrl), webRoot);
            HttpRuntime.ProcessRequest(request);
            request.Done.WaitOne();
            return new AppResponse { Status = request.Status, Headers = request.ResponseHeaders.ToArray(), Body = request.Output.ToArray() };
        }
    }
}
