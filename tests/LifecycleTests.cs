/*
 * Lifecycle tests for list features, using the example feature "Stamp" on webs created by the test
 * farm. They cover finding a definition, adding an instance, storing titles and settings,
 * activating and deactivating it, the event receivers that activation registers and their
 * behaviour on items, a refusal from a receiver, and reading tracker data of both formats back to
 * the instance. Instance values live in the web's property bag under keys that start with "LF."
 * and the list ID. That prefix is how the tests check that values appear and disappear.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web;
using Microsoft.SharePoint;
using PelteNix.Example;
using PelteNix.SharePoint.Helpers;
using PelteNix.SharePoint.ListFeatures;
using PelteNix.SharePoint.ListFeatures.Elements;
using Xunit;

namespace PelteNix.Tests
{
    /// <summary>
    /// The list-feature lifecycle through the example feature "Stamp" activated on a site.
    /// </summary>
    [Collection("Farm")]
    public class LifecycleTests
    {
        private static readonly Guid Stamp = new Guid(StampFeatureReceiver.FeatureId);

        /// <summary>The instance keys stored for the list, read through a fresh web.</summary>
        private static List<string> StoredKeys(SPList list)
        {
            List<string> keys = new List<string>();
            foreach (string key in new SPSite(list.ParentWeb.Site.ID).OpenWeb(list.ParentWeb.ID).AllProperties.Keys)
                if (key.StartsWith("LF." + list.ID)) keys.Add(key);
            return keys;
        }

        [Fact]
        public void DefinitionIsFoundOnlyWhereActivatedWithFeatureXmlValuesAndElements()
        {
            SPWeb web = TestFarm.NewWeb(Stamp);
            // The definition is listed only on a web where its feature is active, and it carries
            // the title, version, setting default and elements from its feature XML.
            ListFeatureDefinition definition = ListFeatureDefinition.GetListFeaturesDefinitions(web).Find(d => d.Id == Stamp);
            Assert.Equal("Stamp (example)", definition.GetTitle(CultureInfo.InvariantCulture));
            Assert.Equal("1.0.0.0", definition.Version);
            Assert.False(definition.AllowMultipleInstances);
            Assert.Equal("Stamped", definition.Settings.Get("Stamp").DefaultValue);
            Assert.Single(definition.Elements.Get<ListFeatureEventsElement>());
            Assert.Equal(2, definition.Elements.Get<ListFeatureTimerJobElement>().Count);
            Assert.Equal(2, definition.Elements.Get<ListFeatureCustomActionElement>().Count);
            SPWeb other = TestFarm.NewWeb();
            ListFeatureDefinition missing = ListFeatureDefinition.Instantiate(other, Stamp);
            Assert.False(missing.Exists);
            // On a web without the feature the definition does not exist, yet it still reports
            // that it can be added.
            Assert.True(missing.CanBeAddedTo(other.Lists["Tasks"]));
        }

        [Fact]
        public void AddedOnceKeepsTitleAndSettingsAndDeleteRemovesEveryStoredValue()
        {
            SPWeb web = TestFarm.NewWeb(Stamp);
            SPList list = web.Lists["Tasks"];
            ListFeatureDefinition definition = ListFeatureDefinition.Instantiate(web, Stamp);
            Assert.True(definition.CanBeAddedTo(list));
            ListFeature feature = definition.AddTo(list);
            // Stamp allows only one instance per list, so once added it cannot be added again.
            Assert.False(definition.CanBeAddedTo(list));

            feature.SetTitle("Stamp of the tasks");
            // A new instance starts inactive and is found among the inactive features, with the
            // title it was given.
            ListFeature found = ListFeature.GetInactiveListFeatures(list)[0];
            Assert.Equal(feature.Id, found.Id);
            Assert.Equal("Stamp of the tasks", found.GetTitle(CultureInfo.InvariantCulture));
            Assert.Empty(ListFeature.GetActiveListFeatures(list));

            string settingKey = "LF." + list.ID + "." + feature.Id + ".Settings.Stamp.Value";
            // A setting is stored only while it differs from its default "Stamped"; setting it
            // back to the default removes the key.
            feature.Settings.Get("Stamp").Value = "Ann";
            Assert.Contains(settingKey, StoredKeys(list));
            feature.Settings.Get("Stamp").Value = "Stamped";
            Assert.DoesNotContain(settingKey, StoredKeys(list));

            feature.Delete();
            // Delete removes the instance and every value stored under its keys.
            Assert.Empty(ListFeature.GetListFeatures(list));
            Assert.Empty(StoredKeys(list));
        }

        [Fact]
        public void ActiveInstanceStampsNewItemsWithItsOwnSettingAndDeactivationRemovesItsReceivers()
        {
            SPWeb web = TestFarm.NewWeb(Stamp);
            SPList list = web.Lists["Tasks"];
            ListFeature feature = ListFeatureDefinition.Instantiate(web, Stamp).AddTo(list);
            feature.Settings.Get("Stamp").Value = "Checked by Ann";
            feature.Activate();
            Assert.True(feature.IsActive);
            // Activation registers the definition's two receivers. Their data begins with the
            // instance's tracker data and ";#", and they use sequence number 10000.
            Assert.Equal(2, list.EventReceivers.Count);
            Assert.StartsWith(feature.TrackerData + ";#", list.EventReceivers[0].Data);
            Assert.Equal(10000, list.EventReceivers[0].SequenceNumber);

            // A write that fails leaves event firing on.
            SPListItem first = list.Items.Add();
            first.Update();
            // Writing the unknown field "Nope" throws, and the next item is still stamped, which
            // shows event firing was turned back on.
            Assert.Throws<ArgumentException>(() => new ListFeatureItemEventReceiver().SetWithoutEventFiring(first, "Nope", "x"));
            SPListItem item = list.Items.Add();
            item["Title"] = "Task";
            item.Update();
            // The stamp is put in front of the title as "<stamp>: <title>".
            Assert.Equal("Checked by Ann: Task", list.GetItemById(item.ID).Title);

            feature.Deactivate();
            Assert.False(feature.IsActive);
            Assert.Equal(0, list.EventReceivers.Count);
        }

        /// <summary>A list feature's receiver for deletions, as an author would register it.</summary>
        public class DeletionWatcher : ListFeatureItemEventReceiver
        {
            /// <summary>
            /// Static, so it collects calls across all tests in the process; the assertion only
            /// looks for its own entry.
            /// </summary>
            public static List<string> Seen = new List<string>();
            public string Stamp { get; set; }
            /// <summary>
            /// Stamp is filled from the instance setting of the same name before the call, as the
            /// "Gone" entry shows.
            /// </summary>
            public override void ItemDeleted(SPItemEventProperties properties, ListFeature listFeature) { Seen.Add(listFeature.Id + " " + Stamp); }
        }

        [Fact]
        public void DeletingAnItemReachesTheActiveInstanceWithItsSettings()
        {
            SPWeb web = TestFarm.NewWeb(Stamp);
            SPList list = web.Lists["Tasks"];
            ListFeature feature = ListFeatureDefinition.Instantiate(web, Stamp).AddTo(list);
            feature.Settings.Get("Stamp").Value = "Gone";
            feature.Activate();
            SPEventReceiverDefinition receiver = list.EventReceivers.Add();
            receiver.Type = SPEventReceiverType.ItemDeleted;
            receiver.Assembly = typeof(DeletionWatcher).Assembly.FullName;
            receiver.Class = typeof(DeletionWatcher).FullName;
            // The compiled data holds only the tracker, which is enough to reach the instance.
            receiver.Data = new ListFeatureCompiledReceiverData(feature.TrackerData, null).Compiled;
            receiver.Update();
            SPListItem item = list.Items.Add();
            item.Update();
            list.GetItemById(item.ID).Delete();
            Assert.Contains(feature.Id + " Gone", DeletionWatcher.Seen);
        }

        [Fact]
        public void ReceiversStayWhileAnotherInstanceIsActiveAndAllGoWithTheLast()
        {
            SPWeb web = TestFarm.NewWeb(Stamp);
            SPList list = web.Lists["Tasks"];
            ListFeatureDefinition definition = ListFeatureDefinition.Instantiate(web, Stamp);
            // AddTo leaves the single-instance rule to its callers.
            ListFeature first = definition.AddTo(list), second = definition.AddTo(list);
            first.Activate();
            second.Activate();
            // Each active instance registers its own two receivers, giving four.
            Assert.Equal(4, list.EventReceivers.Count);
            first.Deactivate();
            // The receivers stay while another instance is still active; deactivating the last
            // instance removes all of them.
            Assert.Equal(4, list.EventReceivers.Count);
            second.Deactivate();
            Assert.Equal(0, list.EventReceivers.Count);
        }

        [Fact]
        public void EmptyStampRefusesActivationWithTheReceiversMessage()
        {
            SPWeb web = TestFarm.NewWeb(Stamp);
            SPList list = web.Lists["Tasks"];
            ListFeature feature = ListFeatureDefinition.Instantiate(web, Stamp).AddTo(list);
            feature.Settings.Get("Stamp").Value = "";
            // The receiver's refusal message is surfaced unchanged, and the instance stays
            // inactive with no receivers left.
            Exception refusal = Assert.Throws<Exception>(() => feature.Activate());
            Assert.Equal("Give this list a stamp before you activate Stamp.", refusal.Message);
            Assert.False(feature.IsActive);
            Assert.Equal(0, list.EventReceivers.Count);
        }

        [Fact]
        public void TrackerDataOfVersionTwoAndOneFindsTheInstanceAgain()
        {
            SPWeb web = TestFarm.NewWeb(Stamp);
            SPList list = web.Lists["Tasks"];
            ListFeature feature = ListFeatureDefinition.Instantiate(web, Stamp).AddTo(list);
            feature.Activate();
            SPWeb openedWeb;
            SPSite openedSite;
            // Current tracker data opens the same instance again, returning the web and site it
            // opened.
            Assert.Equal(feature.Id, ListFeatureTracker.Instantiate(feature.TrackerData).OpenListFeature(out openedWeb, out openedSite).Id);

            // Version-one data is the URL-encoded "{absolute list URL;#instance ID}".
            string versionOne = HttpUtility.UrlEncode("{" + SPHelper.GetAbsoluteUrl(list) + ";#" + feature.Id + "}");
            list.EventReceivers[0].Data = versionOne + ";#A";
            list.EventReceivers[1].Data = versionOne + ";#B";
            // Reading version-one data yields a version-two tracker with the current data and
            // rewrites the data on the list's receivers.
            ListFeatureTracker converted = ListFeatureTracker.Instantiate(versionOne);
            Assert.IsType<ListFeatureTrackerVersionTwo>(converted);
            Assert.Equal(feature.TrackerData, converted.Data);
            // Each receiver keeps its own data.
            Assert.Equal(feature.TrackerData + ";#A", list.EventReceivers[0].Data);
            Assert.Equal(feature.TrackerData + ";#B", list.EventReceivers[1].Data);
        }
    }
}
