/*
 * Tests for how list-feature data is keyed and encoded: property keys of instances and
 * definitions, the joined tracker-and-data string stored on event receivers, and the format check
 * for version-two tracker data.
 */
using System;
using Microsoft.SharePoint;
using PelteNix.Helpers;
using PelteNix.SharePoint.ListFeatures;
using Xunit;

namespace PelteNix.Tests
{
    public class KeyRulesTests
    {
        [Fact]
        public void InstanceKeysAreScopedToListAndInstanceAndDefinitionKeysToTheMarker()
        {
            SPList list = TestFarm.NewWeb().Lists["Tasks"];
            Guid instance = Guid.NewGuid();
            ListFeatureKeyManager keys = new ListFeatureKeyManager(instance, list);
            string key = keys.GenerateKey("Title");
            // Instance keys are "LF.", the list ID, the instance ID and the name, separated by
            // dots.
            Assert.Equal("LF." + list.ID + "." + instance + ".Title", key);
            // A manager without an instance accepts keys of any instance on its list and can pull
            // the instance ID back out. A manager bound to another instance rejects the key.
            Assert.True(new ListFeatureKeyManager(list).IsValidKey(key));
            Assert.Equal(instance.ToString(), new ListFeatureKeyManager(list).ExtractInternalName(key));
            Assert.False(new ListFeatureKeyManager(Guid.NewGuid(), list).IsValidKey(key));

            LFDKeyManager definition = new LFDKeyManager();
            Assert.Equal("ListFeature.SettingsUrl", definition.GenerateKey("SettingsUrl"));
            // A section manager puts its section name between the definition prefix and the name.
            Assert.Equal("ListFeature.Settings.Subject", new SectionKeyManager(definition, "Settings").GenerateKey("Subject"));
        }

        [Fact]
        public void CompiledReceiverDataJoinsAndSplitsTrackerDataAndData()
        {
            ListFeatureCompiledReceiverData compiled = new ListFeatureCompiledReceiverData("tracker", "data");
            ListFeatureCompiledReceiverData parsed = new ListFeatureCompiledReceiverData(compiled.Compiled);
            Assert.Equal("tracker", parsed.TrackerData);
            Assert.Equal("data", parsed.Data);
            // With only tracker data given, Data stays null.
            Assert.Null(new ListFeatureCompiledReceiverData("tracker").Data);
            // An empty tracker part still lets the data be split back out.
            Assert.Equal("data", new ListFeatureCompiledReceiverData(new ListFeatureCompiledReceiverData("", "data").Compiled).Data);
        }

        [Fact]
        public void VersionTwoTrackerDataIsFourGuidsInNFormat()
        {
            // Four GUIDs in "N" format are 4 × 32 = 128 hex characters.
            string data = Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N");
            Assert.True(ListFeatureTrackerVersionTwo.HasValidFormat(data));
            // One character short, at 127, fails the check.
            Assert.False(ListFeatureTrackerVersionTwo.HasValidFormat(data.Substring(1)));
            // The percent-encoded URL text of version-one data fails the check.
            Assert.False(ListFeatureTrackerVersionTwo.HasValidFormat("http%3A%2F%2F" + data.Substring(13)));
        }
    }
}
