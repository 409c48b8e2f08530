using Microsoft.SharePoint;
using PelteNix.SharePoint.Helpers;

namespace PelteNix.SharePoint.ListFeatures.Elements
{
    #region Enumerators

    /// <summary>
    /// Activation-mode of the feature.
    /// </summary>
    public enum ActivationMode
    {
        /// <summary>
        /// Automatic activation of the feature
        /// </summary>
        Automatic,
        /// <summary>
        /// Manual activation of the feature
        /// </summary>
        Manual
    }

    #endregion
}
