/*
 * Routes each SharePoint item event to every active list feature of one definition on the list.
 * The tracker part of the receiver's Data opens one base feature. That feature supplies only its
 * list and definition, which are used to look up all active features. Each feature is registered
 * with this receiver and then passed to a per-feature virtual overload. Subclasses override those
 * overloads, which do nothing by default. ComputeFeatures stores the site and web it opens in two
 * fields, and CloseFeatureResources disposes them, so each event must call the two in that order.
 */
using System.Collections.Generic;
using Microsoft.SharePoint;
using PelteNix.SharePoint.Helpers;

namespace PelteNix.SharePoint.ListFeatures
{
    /// <summary>
    /// The one-argument overrides are the entry points SharePoint calls and only route the event. A
    /// subclass adds its behaviour in the two-argument overloads.
    /// </summary>
    public class ListFeatureItemEventReceiver : SPItemEventReceiver
    {
        /// <summary>
        /// ComputeFeatures fills these through out parameters and CloseFeatureResources disposes
        /// them. They live as fields because the features returned by ComputeFeatures are still
        /// used after it returns.
        /// </summary>
        private SPSite tempSite;
        private SPWeb tempWeb;

        /// <summary>
        /// Sets one field through SPListItemHelper.Set. Whether the change is also saved is left to
        /// that helper.
        /// </summary>
        public void SetWithoutEventFiring(SPListItem item, string key, object value)
        {
            // Firing is switched off so that the item write does not raise this receiver's own
            // events again, and switched on again even when the write throws.
            DisableEventFiring();
            try
            {
                SPListItemHelper.Set(item, key, value);
            }
            finally
            {
                EnableEventFiring();
            }
        }

        /// <summary>
        /// Only the tracker part of ReceiverData is used, so for "T;#P" the feature is opened from
        /// "T". The result is every active feature of that definition on that list, not only the
        /// one this receiver was added for.
        /// </summary>
        private List<ListFeature> ComputeFeatures(SPItemEventProperties properties)
        {
            // The web and site opened here stay open until CloseFeatureResources runs.
            ListFeature baseFeature =
                ListFeatureTracker.Instantiate(
                    (new ListFeatureCompiledReceiverData(properties.ReceiverData)).TrackerData).OpenListFeature(out tempWeb, out tempSite);

            // An empty list is possible, and then the event's loop runs no handler.
            return ListFeature.GetActiveListFeatures(baseFeature.ParentList, baseFeature.Definition);
        }

        /// <summary>
        /// Disposes the web before the site it was opened from, using the Try helpers for both.
        /// </summary>
        private void CloseFeatureResources()
        {
            SPHelper.TryDisposeWeb(tempWeb);
            SPHelper.TryDisposeSite(tempSite);
        }

        /// <summary>
        /// An item was added.
        /// </summary>
        /// <param name="properties"></param>
        public override void ItemAdded(SPItemEventProperties properties)
        {
            // Every public override below follows this pattern: compute the features, register and
            // dispatch each one, then close the opened resources.
            List<ListFeature> listFeatures = ComputeFeatures(properties);

            // Register runs before each handler, so the handler sees the feature already
            // registered with this receiver. Handlers run in the order GetActiveListFeatures
            // returns the features.
            foreach (ListFeature tempListFeature in listFeatures)
            {
                tempListFeature.Register(this);
                ItemAdded(properties, tempListFeature);
            }

            CloseFeatureResources();
        }

        /// <summary>
        /// An item is being added.
        /// </summary>
        /// <param name="properties"></param>
        public override void ItemAdding(SPItemEventProperties properties)
        {
            // For this synchronous event, a handler may set Cancel or Status on the shared
            // properties. The loop does not check them, so the remaining features still get their
            // handler.
            List<ListFeature> listFeatures = ComputeFeatures(properties);

            foreach (ListFeature tempListFeature in listFeatures)
            {
                tempListFeature.Register(this);
                ItemAdding(properties, tempListFeature);
            }

            CloseFeatureResources();
        }

        /// <summary>
        /// An attachment was added to an item.
        /// </summary>
        /// <param name="properties"></param>
        public override void ItemAttachmentAdded(SPItemEventProperties properties)
        {
            // Attachment events use the same properties object for every feature in the loop.
            List<ListFeature> listFeatures = ComputeFeatures(properties);

            foreach (ListFeature tempListFeature in listFeatures)
            {
                tempListFeature.Register(this);
                ItemAttachmentAdded(properties, tempListFeature);
            }

            CloseFeatureResources();
        }

        /// <summary>
        /// An attachment is being added to an item.
        /// </summary>
        /// <param name="properties"></param>
        public override void ItemAttachmentAdding(SPItemEventProperties properties)
        {
            List<ListFeature> listFeatures = ComputeFeatures(properties);

            foreach (ListFeature tempListFeature in listFeatures)
            {
                tempListFeature.Register(this);
                ItemAttachmentAdding(properties, tempListFeature);
            }

            CloseFeatureResources();
        }

        /// <summary>
        /// An attachment was deleted from an item.
        /// </summary>
        /// <param name="properties"></param>
        public override void ItemAttachmentDeleted(SPItemEventProperties properties)
        {
            // Same routing as the add events, with each feature's handler called in turn.
            List<ListFeature> listFeatures = ComputeFeatures(properties);

            foreach (ListFeature tempListFeature in listFeatures)
            {
                tempListFeature.Register(this);
                ItemAttachmentDeleted(properties, tempListFeature);
            }

            CloseFeatureResources();
        }

        /// <summary>
        /// An attachment is being deleted from an item.
        /// </summary>
        /// <param name="properties"></param>
        public override void ItemAttachmentDeleting(SPItemEventProperties properties)
        {
            List<ListFeature> listFeatures = ComputeFeatures(properties);

            foreach (ListFeature tempListFeature in listFeatures)
            {
                tempListFeature.Register(this);
                ItemAttachmentDeleting(properties, tempListFeature);
            }

            CloseFeatureResources();
        }

        /// <summary>
        /// A document was checked in.
        /// </summary>
        /// <param name="properties"></param>
        public override void ItemCheckedIn(SPItemEventProperties properties)
        {
            // Check-in and check-out events follow the same routing. A subclass that does not
            // override the per-feature overload gets the empty default.
            List<ListFeature> listFeatures = ComputeFeatures(properties);

            foreach (ListFeature tempListFeature in listFeatures)
            {
                tempListFeature.Register(this);
                ItemCheckedIn(properties, tempListFeature);
            }

            CloseFeatureResources();
        }

        /// <summary>
        /// A document is being checked in.
        /// </summary>
        /// <param name="properties"></param>
        public override void ItemCheckingIn(SPItemEventProperties properties)
        {
            List<ListFeature> listFeatures = ComputeFeatures(properties);

            foreach (ListFeature tempListFeature in listFeatures)
            {
                tempListFeature.Register(this);
                ItemCheckingIn(properties, tempListFeature);
            }

            CloseFeatureResources();
        }

        /// <summary>
        /// A document was checked out.
        /// </summary>
        /// <param name="properties"></param>
        public override void ItemCheckedOut(SPItemEventProperties properties)
        {
            List<ListFeature> listFeatures = ComputeFeatures(properties);

            foreach (ListFeature tempListFeature in listFeatures)
            {
                tempListFeature.Register(this);
                ItemCheckedOut(properties, tempListFeature);
            }

            CloseFeatureResources();
        }

        /// <summary>
        /// A document is being checked out.
        /// </summary>
        /// <param name="properties"></param>
        public override void ItemCheckingOut(SPItemEventProperties properties)
        {
            List<ListFeature> listFeatures = ComputeFeatures(properties);

            foreach (ListFeature tempListFeature in listFeatures)
            {
                tempListFeature.Register(this);
                ItemCheckingOut(properties, tempListFeature);
            }

            CloseFeatureResources();
        }

        /// <summary>
        /// An item was deleted.
        /// </summary>
        /// <param name="properties"></param>
        public override void ItemDeleted(SPItemEventProperties properties)
        {
            List<ListFeature> listFeatures = ComputeFeatures(properties);

            foreach (ListFeature tempListFeature in listFeatures)
            {
                tempListFeature.Register(this);
                ItemDeleted(properties, tempListFeature);
            }

            CloseFeatureResources();
        }

        /// <summary>
        /// An item is being deleted.
        /// </summary>
        /// <param name="properties"></param>
        public override void ItemDeleting(SPItemEventProperties properties)
        {
            // A handler for this synchronous event can stop the deletion through properties, but
            // the other features' handlers still run.
            List<ListFeature> listFeatures = ComputeFeatures(properties);

            foreach (ListFeature tempListFeature in listFeatures)
            {
                tempListFeature.Register(this);
                ItemDeleting(properties, tempListFeature);
            }

            CloseFeatureResources();
        }

        /// <summary>
        /// A file was converted to a different format.
        /// </summary>
        /// <param name="properties"></param>
        public override void ItemFileConverted(SPItemEventProperties properties)
        {
            List<ListFeature> listFeatures = ComputeFeatures(properties);

            foreach (ListFeature tempListFeature in listFeatures)
            {
                tempListFeature.Register(this);
                ItemFileConverted(properties, tempListFeature);
            }

            CloseFeatureResources();
        }

        /// <summary>
        /// A file was moved.
        /// </summary>
        /// <param name="properties"></param>
        public override void ItemFileMoved(SPItemEventProperties properties)
        {
            // File events are routed like the rest, with each feature handled in turn.
            List<ListFeature> listFeatures = ComputeFeatures(properties);

            foreach (ListFeature tempListFeature in listFeatures)
            {
                tempListFeature.Register(this);
                ItemFileMoved(properties, tempListFeature);
            }

            CloseFeatureResources();
        }

        /// <summary>
        /// A file is being moved.
        /// </summary>
        /// <param name="properties"></param>
        public override void ItemFileMoving(SPItemEventProperties properties)
        {
            List<ListFeature> listFeatures = ComputeFeatures(properties);

            foreach (ListFeature tempListFeature in listFeatures)
            {
                tempListFeature.Register(this);
                ItemFileMoving(properties, tempListFeature);
            }

            CloseFeatureResources();
        }

        /// <summary>
        /// A document was unchecked out.
        /// </summary>
        /// <param name="properties"></param>
        public override void ItemUncheckedOut(SPItemEventProperties properties)
        {
            List<ListFeature> listFeatures = ComputeFeatures(properties);

            foreach (ListFeature tempListFeature in listFeatures)
            {
                tempListFeature.Register(this);
                ItemUncheckedOut(properties, tempListFeature);
            }

            CloseFeatureResources();
        }

        /// <summary>
        /// A document is being unchecked out.
        /// </summary>
        /// <param name="properties"></param>
        public override void ItemUncheckingOut(SPItemEventProperties properties)
        {
            List<ListFeature> listFeatures = ComputeFeatures(properties);

            foreach (ListFeature tempListFeature in listFeatures)
            {
                tempListFeature.Register(this);
                ItemUncheckingOut(properties, tempListFeature);
            }

            CloseFeatureResources();
        }

        /// <summary>
        /// An item was updated.
        /// </summary>
        /// <param name="properties"></param>
        public override void ItemUpdated(SPItemEventProperties properties)
        {
            // Any item write a handler makes here can raise update events again unless it goes
            // through SetWithoutEventFiring.
            List<ListFeature> listFeatures = ComputeFeatures(properties);

            foreach (ListFeature tempListFeature in listFeatures)
            {
                tempListFeature.Register(this);
                ItemUpdated(properties, tempListFeature);
            }

            CloseFeatureResources();
        }

        /// <summary>
        /// An item is being updated.
        /// </summary>
        /// <param name="properties"></param>
        public override void ItemUpdating(SPItemEventProperties properties)
        {
            // Every active feature sees the same pending change in properties. A change one
            // handler makes to it is visible to the handlers that run after it.
            List<ListFeature> listFeatures = ComputeFeatures(properties);

            foreach (ListFeature tempListFeature in listFeatures)
            {
                tempListFeature.Register(this);
                ItemUpdating(properties, tempListFeature);
            }

            // Disposes the site and web opened for this event before the receiver returns.
            CloseFeatureResources();
        }

        /// <summary>
        /// Empty per-feature defaults, one for each event routed above. A subclass overrides only
        /// the events it handles, and the listFeature argument is already registered with this
        /// receiver.
        /// </summary>
        public virtual void ItemAdded(SPItemEventProperties properties, ListFeature listFeature) { }
        public virtual void ItemAdding(SPItemEventProperties properties, ListFeature listFeature) { }
        public virtual void ItemAttachmentAdded(SPItemEventProperties properties, ListFeature listFeature) { }
        public virtual void ItemAttachmentAdding(SPItemEventProperties properties, ListFeature listFeature) { }
        public virtual void ItemAttachmentDeleted(SPItemEventProperties properties, ListFeature listFeature) { }
        public virtual void ItemAttachmentDeleting(SPItemEventProperties properties, ListFeature listFeature) { }
        public virtual void ItemCheckedIn(SPItemEventProperties properties, ListFeature listFeature) { }
        public virtual void ItemCheckedOut(SPItemEventProperties properties, ListFeature listFeature) { }
        public virtual void ItemCheckingIn(SPItemEventProperties properties, ListFeature listFeature) { }
        public virtual void ItemCheckingOut(SPItemEventProperties properties, ListFeature listFeature) { }
        public virtual void ItemDeleted(SPItemEventProperties properties, ListFeature listFeature) { }
        public virtual void ItemDeleting(SPItemEventProperties properties, ListFeature listFeature) { }
        public virtual void ItemFileConverted(SPItemEventProperties properties, ListFeature listFeature) { }
        public virtual void ItemFileMoved(SPItemEventProperties properties, ListFeature listFeature) { }
        public virtual void ItemFileMoving(SPItemEventProperties properties, ListFeature listFeature) { }
        public virtual void ItemUncheckedOut(SPItemEventProperties properties, ListFeature listFeature) { }
        public virtual void ItemUncheckingOut(SPItemEventProperties properties, ListFeature listFeature) { }
        public virtual void ItemUpdated(SPItemEventProperties properties, ListFeature listFeature) { }
        public virtual void ItemUpdating(SPItemEventProperties properties, ListFeature listFeature) { }
    }
}
