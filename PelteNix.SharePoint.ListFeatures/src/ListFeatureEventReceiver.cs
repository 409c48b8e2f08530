using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;
namespace PelteNix.SharePoint.ListFeatures
{
	/// <summary>
	/// The base class for receivers of the events raised when a ListFeature is added, removed, activated or deactivated.
	/// </summary>
	public abstract class ListFeatureEventReceiver
	{
		#region Events


		public virtual void FeatureAdded(ListFeatureEventReceiverProperties properties) { }
		public virtual void FeatureAdding(ListFeatureEventReceiverProperties properties) { }
		public virtual void FeatureRemoving(ListFeatureEventReceiverProperties properties) { }
		public virtual void FeatureRemoved(ListFeatureEventReceiverProperties properties) { }
		public virtual void FeatureActivated(ListFeatureEventReceiverProperties properties) { }
		public virtual void FeatureActivating(ListFeatureEventReceiverProperties properties) { }
		public virtual void FeatureDeactivated(ListFeatureEventReceiverProperties properties) { }
		public virtual void FeatureDeactivating(ListFeatureEventReceiverProperties properties) { }

		
		#endregion
	}
}
