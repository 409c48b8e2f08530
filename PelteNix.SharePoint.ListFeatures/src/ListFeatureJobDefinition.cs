using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using PelteNix.SharePoint.Helpers;

namespace PelteNix.SharePoint.ListFeatures
{
    /// <summary>
    /// ListFeature related Job Definition
    /// </summary>
    public class ListFeatureJobDefinition : SPJobDefinition
    {
        /// <summary>
        /// Gets or sets the list feature tracker data.
        /// </summary>
        /// <value>The list feature tracker data.</value>
        [Persisted]
        private string listFeatureTrackerData;
        /// <summary>
        /// Stored through the [Persisted] backing field, so the value survives the job definition
        /// being saved and reloaded by the timer service.
        /// </summary>
        public string ListFeatureTrackerData
        {
            get { return listFeatureTrackerData; }
            set { listFeatureTrackerData = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ListFeatureJobDefinition"/> class.
        /// </summary>
        public ListFeatureJobDefinition()
            : base() { }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ListFeatureJobDefinition"/> class.
        /// </summary>
        public ListFeatureJobDefinition(string name, SPWebApplication webApplication, SPServer server, SPJobLockType lockType)
            : base(name, webApplication, server, lockType) { }

        /// <summary>
        /// Executes this instance.
        /// </summary>
        /// <param name="targetInstanceId">The target instance id.</param>
        public override void Execute(Guid targetInstanceId)
        {
            // The job is skipped when the feature can no longer be opened or is no longer active.
            // The web and site are disposed in every case.
            SPWeb web;
            SPSite site;
            ListFeature baseFeature = ListFeatureTracker.Instantiate(ListFeatureTrackerData).
                OpenListFeature(out web, out site);
            try
            {
                if (baseFeature != null && baseFeature.IsActive)
                {
                    baseFeature.Register(this);
                    // The overload that takes a ListFeature must be overridden. The base version
                    // throws.
                    Execute(targetInstanceId, baseFeature);
                }
            }
            finally
            {
                SPHelper.TryDisposeWeb(web);
                SPHelper.TryDisposeSite(site);
            }
        }

        /// <summary>
        /// Executes this jobdefinition on the specified list feature.
        /// </summary>
        /// <param name="targetInstanceId">The target instance id.</param>
        /// <param name="listFeature">The list feature.</param>
        public virtual void Execute(Guid targetInstanceId, ListFeature listFeature)
        {
            // Subclasses must override this. Reaching the base implementation means the job
            // defines no work.
            throw new InvalidOperationException();
        }
    }
}
