// Stand-in for the SharePoint server: lays out the hive and the web root, starts the ASP.NET application and serves it over HTTP.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;
using System.Web.Hosting;

namespace SharePointHost
{
    /// <summary>
    /// The running server. The farm lives in the ASP.NET application's own AppDomain (see AppHost); this side only
    /// lays out the files and hands each HTTP request from the listener into that domain.
    /// </summary>
    public class Host : IDisposable
    {
        /// <summary>The projects whose TEMPLATE/ and CONFIG/ folders make the hive, the host's own stock files first.</summary>
        private static readonly string[] projects = { "stubs/SharePointHost", "PelteNix.SharePoint.ListFeatures", "PelteNix.SharePoint.ListFeatures.EmailThisFile", "example" };

        private readonly HttpListener listener = new HttpListener();
        private AppHost application;

        public string Url { get; private set; }

        /// <summary>The web application's folder: _layouts, _controltemplates, bin, web.config, App_GlobalResources.</summary>
        public string WebRoot { get; private set; }

        /// <summary>The URL of each list of the site, to open in a browser.</summary>
        public string[] ListUrls { get; private set; }

        public static string RepositoryRoot
        {
            get
            {
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(dir, "PelteNix.sln"))) dir = Path.GetDirectoryName(dir);
                return dir;
            }
        }

        /// <summary>Builds the hive and the web root in a work folder, creates the farm and starts serving.</summary>
        /// <param name="settings">Address (127.0.0.1), Port, CurrentUserLogin, CurrentUserName, CurrentUserEmail, SmtpServer, SmtpPort, SenderAddress, MailDropFolder.</param>
        public static Host Start(IDictionary<string, string> settings)
        {
            Host host = new Host();
            host.Url = "http://" + settings["Address"] + ":" + settings["Port"];
            string work = Path.Combine(Path.GetTempPath(), "peltenix-host-" + settings["Port"]);
            if (Directory.Exists(work)) Directory.Delete(work, true);
            string hive = Path.Combine(work, "hive"), web = host.WebRoot = Path.Combine(work, "web");
            foreach (string project in projects)
                foreach (string part in new[] { "TEMPLATE", "CONFIG" })
                    Copy(Path.Combine(Path.Combine(RepositoryRoot, project), part), Path.Combine(hive, part));
            Copy(Path.Combine(Path.Combine(RepositoryRoot, projects[0]), "WebRoot"), web);
            Copy(Path.Combine(hive, "TEMPLATE/LAYOUTS"), Path.Combine(web, "_layouts"));
            Copy(Path.Combine(hive, "TEMPLATE/CONTROLTEMPLATES"), Path.Combine(web, "_controltemplates"));
            Directory.CreateDirectory(Path.Combine(web, "bin"));
            foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
                if (IsProjectAssembly(Path.GetFileName(file)))
                    File.Copy(file, Path.Combine(Path.Combine(web, "bin"), Path.GetFileName(file)));

            host.application = (AppHost)ApplicationHost.CreateApplicationHost(typeof(AppHost), "/", web);
            Dictionary<string, string> farmSettings = new Dictionary<string, string>(settings);
            farmSettings["ServerUrl"] = host.Url;
            farmSettings["HiveRoot"] = hive;
            farmSettings["WebRoot"] = web;
            host.ListUrls = host.application.Start(farmSettings);

            host.listener.Prefixes.Add(host.Url + "/");
            host.listener.Start();
            new Thread(host.Listen) { IsBackground = true }.Start();
            return host;
        }

        /// <summary>The assemblies the web application needs in its bin folder: the projects', the stand-in's and the host's.</summary>
        private static bool IsProjectAssembly(string file)
        {
            string extension = Path.GetExtension(file).ToLowerInvariant();
            if (extension != ".dll" && extension != ".exe") return false;
            string name = Path.GetFileNameWithoutExtension(file);
            return name == "Microsoft.SharePoint" || name == "SharePointHost" || name.StartsWith("PelteNix") && name != "PelteNix.Tests";
        }

        private static void Copy(string source, string target)
        {
            if (!Directory.Exists(source)) return;
            Directory.CreateDirectory(target);
            foreach (string file in Directory.GetFiles(source)) File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
            foreach (string dir in Directory.GetDirectories(source)) Copy(dir, Path.Combine(target, Path.GetFileName(dir)));
        }

        private void Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (HttpListenerException) { return; }
                catch (ObjectDisposedException) { return; }
                ThreadPool.QueueUserWorkItem(Serve, context);
            }
        }

        private void Serve(object state)
        {
            HttpListenerContext context = (HttpListenerContext)state;
            HttpListenerRequest request = context.Request;
            HttpListenerResponse response = context.Response;
            try
            {
                MemoryStream body = new MemoryStream();
                if (request.HasEntityBody) request.InputStream.CopyTo(body);
                List<string> headers = new List<string>();
                foreach (string name in request.Headers.AllKeys)
                {
                    headers.Add(name);
                    headers.Add(request.Headers[name]);
                }
                AppResponse result = application.Process(request.HttpMethod, request.RawUrl, headers.ToArray(), body.ToArray());
                response.StatusCode = result.Status;
                for (int i = 0; i + 1 < result.Headers.Length; i += 2)
                {
                    string name = result.Headers[i], value = result.Headers[i + 1];
                    if (name.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) response.ContentType = value;
                    else if (name.Equals("Location", StringComparison.OrdinalIgnoreCase)) response.RedirectLocation = value;
                    else if (!name.Equals("Content-Length", StringComparison.OrdinalIgnoreCase) && !name.Equals("Transfer-Encoding", StringComparison.OrdinalIgnoreCase) && !name.Equals("Connection", StringComparison.OrdinalIgnoreCase) && !name.Equals("Server", StringComparison.OrdinalIgnoreCase))
                        response.Headers.Add(name, value);
                }
                response.ContentLength64 = result.Body.Length;
                response.OutputStream.Write(result.Body, 0, result.Body.Length);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(request.HttpMethod + " " + request.RawUrl + " failed: " + e);
                response.StatusCode = 500;
            }
            finally
            {
                response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
