// Stand-in for the SharePoint server: the command that starts it.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Threading;

namespace SharePointHost
{
    internal static class Program
    {
        /// <summary>Starts the host with the settings of App.config, each overridable on the command line as Name=value.</summary>
        private static void Main(string[] args)
        {
            Dictionary<string, string> settings = new Dictionary<string, string>();
            foreach (string key in ConfigurationManager.AppSettings.AllKeys) settings[key] = ConfigurationManager.AppSettings[key];
            foreach (string arg in args)
            {
                int equals = arg.IndexOf('=');
                if (equals > 0) settings[arg.Substring(0, equals).TrimStart('-')] = arg.Substring(equals + 1);
            }
            Host host = Host.Start(settings);
            Console.WriteLine("SharePoint host stand-in serving " + host.Url + "/");
            foreach (string url in host.ListUrls) Console.WriteLine("  " + url);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
