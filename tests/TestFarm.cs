/*
 * Test support that builds one shared hive and hands each test a fresh site collection. The hive
 * is assembled lazily, once per run, by copying the TEMPLATE and CONFIG folders of three projects
 * into a temporary folder and loading the feature definitions from it. NewWeb touches Hive first,
 * so the hive exists before any site is created.
 */
using System;
using System.IO;
using Microsoft.SharePoint;

namespace PelteNix.Tests
{
    /// <summary>
    /// Builds the hive once from every project's TEMPLATE/ and CONFIG/ folders (as the host does) and
    /// gives each test its own site collection on the stand-in farm.
    /// </summary>
    internal static class TestFarm
    {
        /// <summary>
        /// gate guards both the lazily built hive and the site counter.
        /// </summary>
        private static readonly object gate = new object();
        private static int counter;
        private static string hive;

        public static string RepositoryRoot
        {
            get
            {
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(dir, "PelteNix.sln"))) dir = Path.GetDirectoryName(dir);
                return dir;
            }
        }

        public static string Hive
        {
            get
            {
                lock (gate)
                {
                    if (hive == null)
                    {
                        // A unique temporary folder, so separate runs never share a hive.
                        hive = Path.Combine(Path.GetTempPath(), "peltenix-tests-" + Guid.NewGuid().ToString("N"));
                        foreach (string project in new[] { "PelteNix.SharePoint.ListFeatures", "PelteNix.SharePoint.ListFeatures.EmailThisFile", "example" })
                            foreach (string part in new[] { "TEMPLATE", "CONFIG" })
                                Copy(Path.Combine(Path.Combine(RepositoryRoot, project), part), Path.Combine(hive, part));
                        // HiveRoot must be set before feature definitions are loaded, since they
                        // are read from that hive.
                        FarmStore.Settings.HiveRoot = hive;
                        FarmStore.LoadFeatureDefinitions();
                    }
                    return hive;
                }
            }
        }

        private static void Copy(string source, string target)
        {
            // A project without this folder is skipped.
            if (!Directory.Exists(source)) return;
            Directory.CreateDirectory(target);
            // Files are overwritten, so a later project's file replaces a same-named file from an
            // earlier one.
            foreach (string file in Directory.GetFiles(source)) File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
            foreach (string dir in Directory.GetDirectories(source)) Copy(dir, Path.Combine(target, Path.GetFileName(dir)));
        }

        /// <summary>A new site collection with a "Tasks" list and a "Documents" library, the given features activated on it.</summary>
        public static SPWeb NewWeb(params Guid[] features)
        {
            string unused = Hive;
            int n;
            // The counter yields /sites/t1, /sites/t2 and so on, one URL per call.
            lock (gate) n = ++counter;
            SPSite site = SPSite.Create("/sites/t" + n, "Test " + n, "LOCAL\\administrator", "Administrator", "administrator@localhost");
            // Features are activated on the site before its web is opened and its two lists are
            // added.
            foreach (Guid feature in features) site.Features.Add(feature);
            SPWeb web = site.OpenWeb();
            web.AddList("Tasks", SPListTemplateType.GenericList);
            web.AddList("Documents", SPListTemplateType.DocumentLibrary);
            return web;
        }
    }
}
