// Stand-in for SharePoint: event receivers registered on lists, and their dispatch on item changes and incoming mail.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Mail;
using System.Reflection;
using Microsoft.SharePoint.Utilities;

namespace Microsoft.SharePoint
{
    public enum SPEventReceiverType
    {
        InvalidReceiver = -1,
        ItemAdding = 1, ItemUpdating = 2, ItemDeleting = 3, ItemCheckingIn = 4, ItemCheckingOut = 5, ItemUncheckingOut = 6,
        ItemAttachmentAdding = 7, ItemAttachmentDeleting = 8, ItemFileMoving = 9,
        ItemAdded = 10001, ItemUpdated = 10002, ItemDeleted = 10003, ItemCheckedIn = 10004, ItemCheckedOut = 10005, ItemUncheckedOut = 10006,
        ItemAttachmentAdded = 10007, ItemAttachmentDeleted = 10008, ItemFileMoved = 10009, ItemFileConverted = 10010,
        EmailReceived = 20000
    }

    public class SPEventReceiverBase
    {
        [ThreadStatic] private static bool firingDisabled;

        internal static bool FiringDisabled { get { return firingDisabled; } }

        protected void DisableEventFiring() { firingDisabled = true; }
        protected void EnableEventFiring() { firingDisabled = false; }
    }

    public class SPItemEventProperties
    {
        private readonly SPListItem listItem;
        private readonly string receiverData;
        internal SPItemEventProperties(SPListItem listItem, string receiverData)
        {
            this.listItem = listItem;
            this.receiverData = receiverData;
        }

        public string ReceiverData { get { return receiverData; } }
        /// <summary>
        /// Always the item the event was fired with, even for ItemAdding, where SharePoint gives
        /// null because the item does not exist yet.
        /// </summary>
        public SPListItem ListItem { get { return listItem; } }
    }

    public class SPItemEventReceiver : SPEventReceiverBase
    {
        public virtual void ItemAdded(SPItemEventProperties properties) { }
        public virtual void ItemAdding(SPItemEventProperties properties) { }
        public virtual void ItemAttachmentAdded(SPItemEventProperties properties) { }
        public virtual void ItemAttachmentAdding(SPItemEventProperties properties) { }
        public virtual void ItemAttachmentDeleted(SPItemEventProperties properties) { }
        public virtual void ItemAttachmentDeleting(SPItemEventProperties properties) { }
        public virtual void ItemCheckedIn(SPItemEventProperties properties) { }
        public virtual void ItemCheckingIn(SPItemEventProperties properties) { }
        public virtual void ItemCheckedOut(SPItemEventProperties properties) { }
        public virtual void ItemCheckingOut(SPItemEventProperties properties) { }
        public virtual void ItemDeleted(SPItemEventProperties properties) { }
        public virtual void ItemDeleting(SPItemEventProperties properties) { }
        public virtual void ItemFileConverted(SPItemEventProperties properties) { }
        public virtual void ItemFileMoved(SPItemEventProperties properties) { }
        public virtual void ItemFileMoving(SPItemEventProperties properties) { }
        public virtual void ItemUncheckedOut(SPItemEventProperties properties) { }
        public virtual void ItemUncheckingOut(SPItemEventProperties properties) { }
        public virtual void ItemUpdated(SPItemEventProperties properties) { }
        public virtual void ItemUpdating(SPItemEventProperties properties) { }
    }

    public class SPEmailEventReceiver : SPEventReceiverBase
    {
        public virtual void EmailReceived(SPList list, SPEmailMessage emailMessage, string receiverData) { }
    }

    public class SPEventReceiverDefinition
    {
        private readonly SPList list;
        private readonly EventReceiverData record;

        internal SPEventReceiverDefinition(SPList list, EventReceiverData record) { this.list = list; this.record = record; }

        public string Name { get { return record.Name; } set { record.Name = value; } }
        public string Assembly { get { return record.Assembly; } set { record.Assembly = value; } }
        public string Class { get { return record.Class; } set { record.Class = value; } }
        public string Data { get { return record.Data; } set { record.Data = value; } }
        public string Filter { get { return record.Filter; } set { record.Filter = value; } }
        public int SequenceNumber { get { return record.SequenceNumber; } set { record.SequenceNumber = value; } }
        public SPEventReceiverType Type { get { return record.Type; } set { record.Type = value; } }

        public void Update()
        {
            lock (FarmStore.Lock)
                if (!list.Data.EventReceivers.Contains(record)) list.Data.EventReceivers.Add(record);
        }

        public void Delete()
        {
            lock (FarmStore.Lock) list.Data.EventReceivers.Remove(record);
        }
    }

    public class SPEventReceiverDefinitionCollection
    {
        private readonly SPList list;

        /// <summary>A live view: a definition deleted through it leaves the collection at once, as in SharePoint.</summary>
        internal SPEventReceiverDefinitionCollection(SPList list) { this.list = list; }

        public int Count { get { lock (FarmStore.Lock) return list.Data.EventReceivers.Count; } }
        public SPEventReceiverDefinition this[int index] { get { lock (FarmStore.Lock) return new SPEventReceiverDefinition(list, list.Data.EventReceivers[index]); } }
        public SPEventReceiverDefinition Add() { return new SPEventReceiverDefinition(list, new EventReceiverData()); }
    }

    /// <summary>Calls the receivers registered on a list: -ing events before a change, -ed after, unless firing is disabled.</summary>
    internal static class EventDispatcher
    {
        private static List<EventReceiverData> Receivers(SPList list, SPEventReceiverType type)
        {
            List<EventReceiverData> receivers;
            lock (FarmStore.Lock) receivers = list.Data.EventReceivers.FindAll(r => r.Type == type);
            receivers.Sort((a, b) => a.SequenceNumber.CompareTo(b.SequenceNumber));
            return receivers;
        }

        private static object Create(EventReceiverData receiver)
        {
            Type type = System.Reflection.Assembly.Load(receiver.Assembly).GetType(receiver.Class, true);
            return Activator.CreateInstance(type);
        }

        internal static void FireItem(SPListItem item, SPEventReceiverType type)
        {
            if (SPEventReceiverBase.FiringDisabled) return;
            // Every receiver, -ed ones included, runs synchronously before this returns, whereas
            // SharePoint runs -ed events asynchronously by default.
            foreach (EventReceiverData receiver in Receivers(item.ParentList, type))
            {
                SPItemEventReceiver instance = (SPItemEventReceiver)Create(receiver);
                SPItemEventProperties properties = new SPItemEventProperties(item, receiver.Data);
                MethodInfo method = typeof(SPItemEventReceiver).GetMethod(type.ToString(), new[] { typeof(SPItemEventProperties) });
                try { method.Invoke(instance, new object[] { properties }); }
                catch (TargetInvocationException e) { throw e.InnerException; }
            }
        }

        internal static void FireEmail(SPList list, SPEmailMessage message)
        {
            foreach (EventReceiverData receiver in Receivers(list, SPEventReceiverType.EmailReceived))
                ((SPEmailEventReceiver)Create(receiver)).EmailReceived(list, message, receiver.Data);
        }
    }

    /// <summary>The incoming-mail service: delivers the .eml files of the host's mail drop folder to the lists they are addressed to.</summary>
    internal static class SPIncomingMailService
    {
        /// <summary>Fires the EmailReceived receivers of each list whose e-mail alias is the part before @ of a To address, deletes the file; returns the number of files delivered to a list.</summary>
        internal static int DeliverDropFolder(string folder)
        {
            int delivered = 0;
            foreach (string file in Directory.GetFiles(folder, "*.eml"))
            {
                SPEmailMessage message = new SPEmailMessage(File.ReadAllText(file));
                MailAddressCollection to = new MailAddressCollection();
                if (message.GetHeaderValue("To") != null) to.Add(message.GetHeaderValue("To"));
                List<SPList> lists = new List<SPList>();
                lock (FarmStore.Lock)
                    foreach (SiteData site in FarmStore.Sites)
                        foreach (WebData web in site.Webs)
                            foreach (ListData list in web.Lists)
                                if (!string.IsNullOrEmpty(list.EmailAlias) && new List<MailAddress>(to).Exists(a => string.Equals(a.User, list.EmailAlias, StringComparison.OrdinalIgnoreCase)))
                                    lists.Add(SPList.Wrap(new SPWeb(web), list));
                foreach (SPList list in lists) EventDispatcher.FireEmail(list, message);
                File.Delete(file);
                if (lists.Count > 0) delivered++;
            }
            return delivered;
        }
    }
}
