using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using PelteNix.SharePoint.Helpers;

namespace PelteNix.SharePoint.ListFeatures
{
    /// <summary>
    /// ListFeature related Job Work Item Definition
    /// </summary>
    public class ListFeatureWorkItemJobDefinition : SPWorkItemJobDefinition
    {
        /// <summary>
        /// Gets or sets the list feature tracker data.
        /// </summary>
        /// <value>The list feature tracker data.</value>
        [Persisted]
        private string listFeatureTrackerData;
        public string ListFeatureTrackerData
        {
            get { return listFeatureTrackerData; }
            set { listFeatureTrackerData = value; }
        }

        /// <summary>
        /// Set in Execute before base.Execute, which calls ProcessWorkItems. The ProcessWorkItems
        /// overrides read it, so they depend on running inside Execute.
        /// </summary>
        private ListFeature tempListFeature;

        /// <summary>
        /// Initializes a new instance of the <see cref="ListFeatureWorkItemJobDefinition"/> class.
        /// </summary>
        public ListFeatureWorkItemJobDefinition()
            : base() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ListFeatureWorkItemJobDefinition"/> class.
        /// </summary>
        public ListFeatureWorkItemJobDefinition(string name, string title, SPWebApplication webApplication, ListFeature listFeature)
            : base(name, webApplication, null, SPJobLockType.Job)
        {
            Title = title;
            // A job made by a TimerJob element gets no list feature here; the element hands it
            // the tracker data after creating it.
            if (listFeature != null)
                ListFeatureTrackerData = listFeature.TrackerData;
        }

        /// <summary>
        /// Executes this instance.
        /// </summary>
        /// <param name="targetInstanceId">The target instance id.</param>
        public override void Execute(Guid targetInstanceId)
        {
            SPWeb web;
            SPSite site;
            tempListFeature = ListFeatureTracker.Instantiate(ListFeatureTrackerData).
                OpenListFeature(out web, out site);
            try
            {
                if (tempListFeature != null && tempListFeature.IsActive)
                {
                    tempListFeature.Register(this);
                    // The base run processes the work items, which are routed through the overrides
                    // below with tempListFeature.
                    base.Execute(targetInstanceId);
                }
            }
            finally
            {
                SPHelper.TryDisposeWeb(web);
                SPHelper.TryDisposeSite(site);
            }
        }

        /// <summary>
        /// Processes the work items.
        /// </summary>
        /// <param name="db">The db.</param>
        /// <param name="workItems">The work items.</param>
        public override void ProcessWorkItems(SPContentDatabase db, SPWorkItemCollection workItems)
        {
            ProcessWorkItems(db, workItems, tempListFeature);
        }

        /// <summary>
        /// Processes the work items.
        /// </summary>
        /// <param name="db">The db.</param>
        /// <param name="workItems">The work items.</param>
        /// <param name="continueProcessing">if set to <c>true</c> when then execution will continue and mark as compeleted, if the process is not set to visually display progress information.</param>
        public override void ProcessWorkItems(SPContentDatabase db, SPWorkItemCollection workItems, ref bool continueProcessing)
        {
            ProcessWorkItems(db, workItems, tempListFeature, ref continueProcessing);
        }

        /// <summary>
        /// Process the work items.
        /// </summary>
        /// <param name="db">The db.</param>
        /// <param name="workItems">The work items.</param>
        /// <param name="listFeature">The list feature.</param>
        public virtual void ProcessWorkItems(SPContentDatabase db, SPWorkItemCollection workItems, ListFeature listFeature)
        {
            // Subclasses must override the variant they use. The base implementations throw.
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Processes the work items.
        /// </summary>
        /// <param name="db">The db.</param>
        /// <param name="workItems">The work items.</param>
        /// <param name="listFeature">The list feature.</param>
        /// <param name="continueProcessing">if set to <c>true</c> when then execution will continue and mark as compeleted, if the process is not set to visually display progress information.</param>
        public virtual void ProcessWorkItems(SPContentDatabase db, SPWorkItemCollection workItems, ListFeature listFeature, ref bool continueProcessing)
        {
            throw new InvalidOperationException();
        }
    }
}
