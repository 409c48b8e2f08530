using Microsoft.SharePoint;
using PelteNix.SharePoint.Helpers;

namespace PelteNix.SharePoint.ListFeatures
{
    #region Enumerators

    /// <summary>
    /// <see cref="ListFeature"/> build phase.
    /// </summary>
    public enum BuildPhase
    {
        /// <summary>
        /// OnLoad.
        /// <para>This build-phase occurs during the load of the list-feature (usually the 'OnLoad'-event of the control...)</para>
        /// </summary>
        OnLoad,
        /// <summary>
        /// CreateChildControls of the containing control.
        /// <para>This build-phase occurs during the build of the child-controls (usually the 'CreateChildControls'-event of the control...)</para>
        /// </summary>
        CreateChildControls
    }

    /// <summary>
    /// Indicates how a list-feature can be found on a page
    /// </summary>
    public enum RetrievalMethod
    {
        /// <summary>
        /// Each feature has a unique key.
        /// </summary>
        Unique,
        /// <summary>
        /// Features are found by their identity.
        /// </summary>
        Identity
    }

    #endregion

    /// <summary>
    /// <see cref="ListFeature"/> event (receiver) type.
    /// </summary>
    public enum ListFeatureEventReceiverType
    {
        /// <summary>
        /// The list-feature has been added.
        /// </summary>
        FeatureAdded,
        /// <summary>
        /// The list-feature is being added.
        /// </summary>
        FeatureAdding,
        /// <summary>
        /// The list-feature is being removed.
        /// </summary>
        FeatureRemoving,
        /// <summary>
        /// The list-feature has been removed.
        /// </summary>
        FeatureRemoved,
        /// <summary>
        /// The list-feature has been activated.
        /// </summary>
        FeatureActivated,
        /// <summary>
        /// The list-feature is being activated.
        /// </summary>
        FeatureActivating,
        /// <summary>
        /// The list-feature has been deactivated.
        /// </summary>
        FeatureDeactivated,
        /// <summary>
        /// The list-feature is being deactivated.
        /// </summary>
        FeatureDeactivating
    }

    #region Delegates

    /// <summary>
    /// Describes the delegate for the initializing of a <see cref="ListFeature" />.
    /// </summary>
    /// <param name="listFeature">The <see cref="ListFeature" /> object</param>
    public delegate void InitListFeature(ListFeature listFeature);

    #endregion

    /// <summary>
    /// Interface to implement in order to be able to update tracking-identifiers
    /// of a list-feature.
    /// </summary>
    public interface IListFeatureTrackerReferencee
    {
        /// <summary>
        /// Update the reference and store the oldtrackerdata so that you
        /// know what to search for.
        /// </summary>
        /// <param name="listFeature">The list-feature to investigate</param>
        /// <param name="oldTrackerData">The old tracker data</param>
        void UpdateTrackerReference(ListFeature listFeature, string oldTrackerData);
    }
}
