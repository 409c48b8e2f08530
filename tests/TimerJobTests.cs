/*
 * Exercises the timer jobs, work-item jobs and incoming-mail handling of the Stamp list feature by
 * calling the farm's timer and mail services directly. Each test builds a fresh web and Tasks list
 * through AddStamp and activates the instance before looking for its jobs. Jobs are found by a
 * name made of the element name and the instance id, so every instance owns its own jobs. The
 * tests check that jobs appear and disappear with activation, run only when due, skip their work
 * while the instance is flagged inactive, and that mail reaches the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using PelteNix.Example;
using PelteNix.SharePoint.ListFeatures;
using PelteNix.SharePoint.ListFeatures.Elements;
using Xunit;

namespace PelteNix.Tests
{
    /// <summary>
    /// Timer jobs, work items and incoming mail (issue 7, jobs 1-4) through the example feature "Stamp",
    /// with the stand-in's timer and mail services called as the host calls them.
    /// </summary>
    [Collection("Farm")]
    public class TimerJobTests
    {
        /// <summary>
        /// Returns an instance added to the list but not yet activated, so no jobs exist until
        /// Activate is called.
        /// </summary>
        private static ListFeature AddStamp(out SPList list)
        {
            SPWeb web = TestFarm.NewWeb(new Guid(StampFeatureReceiver.FeatureId));
            list = web.Lists["Tasks"];
            return ListFeatureDefinition.Instantiate(web, new Guid(StampFeatureReceiver.FeatureId)).AddTo(list);
        }

        private static SPJobDefinition FindJob(SPList list, string name)
        {
            // Scans every job of the web application and returns null when no name matches, which
            // is how the tests prove a job was deleted.
            foreach (SPJobDefinition job in list.ParentWeb.Site.WebApplication.JobDefinitions)
                if (job.Name == name) return job;
            return null;
        }

        [Fact]
        public void AutomaticTimerJobsAreCreatedForTheInstanceAndDeletedWithItAndManualCreatesNone()
        {
            SPList list;
            ListFeature feature = AddStamp(out list);
            feature.Activate();
            SPJobDefinition job = FindJob(list, "StampAddItem." + feature.Id);
            Assert.Equal("List Feature - Stamp (example): Add an item", job.Title);
            Assert.Equal("every 5 minutes between 0 and 59", job.Schedule.ToString());
            Assert.Equal(SPServerRole.Application, job.Server.Role);
            // The tracker data stored on each job is what links it back to its instance, for the
            // plain job and the work-item job alike.
            Assert.Equal(feature.TrackerData, ((ListFeatureJobDefinition)job).ListFeatureTrackerData);
            Assert.Equal(feature.TrackerData, ((ListFeatureWorkItemJobDefinition)FindJob(list, "StampCheckItems." + feature.Id)).ListFeatureTrackerData);

            feature.Deactivate();
            Assert.Null(FindJob(list, "StampAddItem." + feature.Id));
            Assert.Null(FindJob(list, "StampCheckItems." + feature.Id));

            // Switching every timer job element to Manual before activating again shows that
            // activation then creates no job.
            foreach (ListFeatureTimerJobElement element in feature.Elements.Get<ListFeatureTimerJobElement>())
                ((XmlElement)element.XmlDefinition).SetAttribute("ActivationMode", "Manual");
            feature.Activate();
            Assert.True(feature.IsActive);
            Assert.Null(FindJob(list, "StampAddItem." + feature.Id));
        }

        [Fact]
        public void JobRunsWhenDueAndDoesNothingWhileItsInstanceIsInactive()
        {
            SPList list;
            ListFeature feature = AddStamp(out list);
            feature.Activate();
            SPJobDefinition job = FindJob(list, "StampAddItem." + feature.Id);
            DateTime now = DateTime.Now;
            // The job was just created with a five-minute schedule, so at the current time it is
            // not due and adds nothing, while six minutes later it runs and adds exactly one item.
            Assert.DoesNotContain(job, SPTimerService.RunDueJobs(now));
            Assert.Equal(0, list.Items.Count);

            Assert.Contains(job, SPTimerService.RunDueJobs(now.AddMinutes(6)));
            Assert.Null(job.LastError);
            Assert.Equal(1, list.Items.Count);
            Assert.StartsWith("Stamped: Added by the timer job", list.Items[0].Title);

            // This marks the instance inactive without deactivating it, so the job stays and runs
            // at the twenty-minute mark but leaves the item count at 1.
            feature.SetPropertyValue("Activated", false.ToString());
            Assert.Contains(job, SPTimerService.RunDueJobs(now.AddMinutes(20)));
            Assert.Null(job.LastError);
            Assert.Equal(1, list.Items.Count);
        }

        /// <summary>A work-item job made for one instance through the constructor that takes it.</summary>
        public class InstanceJob : ListFeatureWorkItemJobDefinition
        {
            public ListFeature Handed;
            /// <summary>
            /// Handing the instance to the base constructor ties the job to that instance and its
            /// web application.
            /// </summary>
            public InstanceJob(ListFeature listFeature) : base("Instance", "Instance job", listFeature.ParentList.ParentWeb.Site.WebApplication, listFeature) { }
            public override Guid WorkItemType() { return StampWorkItemJobDefinition.WorkItemTypeId; }
            /// <summary>
            /// Only records which instance the base class passed in, so the test can compare it.
            /// </summary>
            public override void ProcessWorkItems(SPContentDatabase db, SPWorkItemCollection workItems, ListFeature listFeature, ref bool continueProcessing) { Handed = listFeature; }
        }

        [Fact]
        public void DueWorkItemIsHandedWithItsInstanceToTheWorkItemJob()
        {
            SPList list;
            ListFeature feature = AddStamp(out list);
            feature.Activate();
            SPListItem item = list.Items.Add();
            item["Title"] = "Task";
            item.Update();
            // The receiver queued a work item for the new item; the timer calls Execute of the due job.
            FindJob(list, "StampCheckItems." + feature.Id).Execute(Guid.Empty);
            Assert.Equal("Stamped: Task (checked)", list.GetItemById(item.ID).Title);

            // The item added next queues a fresh work item, which this job picks up in the Execute
            // call below.
            InstanceJob job = new InstanceJob(feature);
            list.Items.Add().Update();
            job.Execute(Guid.Empty);
            Assert.Equal(feature.Id, job.Handed.Id);
        }

        [Fact]
        public void MailDroppedForTheListsAddressReachesItsActiveInstance()
        {
            SPList list;
            ListFeature feature = AddStamp(out list);
            feature.Activate();
            // Adding the list id makes the alias unique among lists on the farm.
            list.EmailAlias = "tasks" + list.ID.ToString("N");
            string folder = Path.Combine(Path.GetTempPath(), "peltenix-drop-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "1.eml"), "From: ann@localhost\r\nTo: Tasks <" + list.EmailAlias + "@localhost>\r\nSubject: Call Bob\r\n\r\nToday.\r\n");
            // One file addressed to the alias is delivered, and it is removed from the folder
            // afterwards, so the folder ends up empty.
            Assert.Equal(1, SPIncomingMailService.DeliverDropFolder(folder));
            Assert.Empty(Directory.GetFiles(folder));
            Assert.StartsWith("Stamped: Call Bob", list.Items[0].Title);
        }
    }
}
