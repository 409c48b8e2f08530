// Stand-in for SharePoint: the farm's servers, the web application with its timer jobs and mail settings, and work items.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.SharePoint.Administration
{
    [AttributeUsage(AttributeTargets.Field)]
    public class PersistedAttribute : Attribute
    {
        public PersistedAttribute() { }
    }

    public enum SPServerRole { Invalid, WebFrontEnd, Application, SingleServer }
    public enum SPJobLockType { None, ContentDatabase, Job }
    public enum SPObjectStatus { Online, Disabled, Offline, Unprovisioning, Provisioning, Upgrading }

    public class SPFarm
    {
        private static readonly SPFarm local = new SPFarm();
        public static SPFarm Local { get { return local; } }

        public SPServerCollection Servers
        {
            // Always a one-server farm holding only the local server, where SharePoint lists every
            // server joined to the farm.
            get { return new SPServerCollection(new[] { SPServer.Local }); }
        }
    }

    public class SPServer
    {
        internal static readonly SPServer Local = new SPServer();
        public string Name { get { return Environment.MachineName; } }
        /// <summary>
        /// Gives the host's SMTP server setting, not the address of the machine that Name names; in
        /// SharePoint, Address is the server's own address.
        /// </summary>
        public string Address { get { return FarmStore.Settings.SmtpServer; } }
        /// <summary>
        /// Fixed at Application whatever the machine does; SharePoint reports the role the server
        /// was given in the farm.
        /// </summary>
        public SPServerRole Role { get { return SPServerRole.Application; } }
    }

    public class SPPersistedObjectCollection<T> : IEnumerable<T>, IEnumerable
    {
        private readonly List<T> items;
        private readonly Func<T, string> nameOf;
        internal SPPersistedObjectCollection(IEnumerable<T> items, Func<T, string> nameOf) { this.items = new List<T>(items); this.nameOf = nameOf; }

        /// <summary>The object of that name, or null.</summary>
        public T this[string name] { get { return items.Find(i => string.Equals(nameOf(i), name, StringComparison.OrdinalIgnoreCase)); } }
        public IEnumerator<T> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
    }

    public class SPServerCollection : SPPersistedObjectCollection<SPServer>
    {
        internal SPServerCollection(IEnumerable<SPServer> servers) : base(servers, s => s.Name) { }
    }

    public class SPServiceInstance
    {
        public SPServer Server { get { return SPServer.Local; } }
        /// <summary>
        /// Always Online; SharePoint reports the instance's actual provisioning state, such as
        /// Disabled or Provisioning.
        /// </summary>
        public SPObjectStatus Status { get { return SPObjectStatus.Online; } }
    }

    public class SPOutboundMailServiceInstance : SPServiceInstance { }

    public class SPWebServiceInstance : SPServiceInstance
    {
        private static readonly SPWebServiceInstance instance = new SPWebServiceInstance();
        public static SPWebServiceInstance LocalAdministration { get { return instance; } }
        public static SPWebServiceInstance LocalContent { get { return instance; } }
    }

    public class SPWebService
    {
        private static readonly SPWebService service = new SPWebService();
        /// <summary>
        /// One object serves as both the administration and the content service, unlike
        /// SharePoint's two separate services.
        /// </summary>
        public static SPWebService AdministrationService { get { return service; } }
        public static SPWebService ContentService { get { return service; } }

        /// <summary>Copies the hive's CONFIG/Resources into the web root's App_GlobalResources.</summary>
        public void ApplyApplicationContentToLocalServer()
        {
            FarmSettings settings = FarmStore.Settings;
            // SharePoint updates every web application on the server; this copies only the
            // Resources files into the one configured web root, and does nothing if a path is
            // unset.
            if (string.IsNullOrEmpty(settings.HiveRoot) || string.IsNullOrEmpty(settings.WebRoot)) return;
            string source = Path.Combine(Path.Combine(settings.HiveRoot, "CONFIG"), "Resources");
            string target = Path.Combine(settings.WebRoot, "App_GlobalResources");
            if (!Directory.Exists(source)) return;
            Directory.CreateDirectory(target);
            foreach (string file in Directory.GetFiles(source))
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)), true);
        }
    }

    public class SPContentDatabase
    {
        internal SPContentDatabase() { }
    }

    public class SPWebApplication
    {
        internal static readonly SPWebApplication Local = new SPWebApplication();
        internal readonly ContentDatabaseData ContentDatabase = new ContentDatabaseData();
        internal readonly List<SPJobDefinition> Jobs = new List<SPJobDefinition>();

        public SPJobDefinitionCollection JobDefinitions { get { lock (FarmStore.Lock) return new SPJobDefinitionCollection(Jobs); } }
        public string OutboundMailSenderAddress { get { return FarmStore.Settings.SenderAddress; } }
        public SPOutboundMailServiceInstance OutboundMailServiceInstance { get { return new SPOutboundMailServiceInstance(); } }
    }

    public class SPJobDefinitionCollection : IEnumerable
    {
        private readonly List<SPJobDefinition> jobs;
        internal SPJobDefinitionCollection(List<SPJobDefinition> jobs) { this.jobs = new List<SPJobDefinition>(jobs); }
        public IEnumerator GetEnumerator() { return jobs.GetEnumerator(); }
    }

    public class SPJobDefinition
    {
        private string name;
        private SPWebApplication webApplication;
        internal DateTime LastRun = DateTime.Now;
        internal Exception LastError;

        public SPJobDefinition() { }

        public SPJobDefinition(string name, SPWebApplication webApplication, SPServer server, SPJobLockType lockType)
        {
            // The lock type argument is dropped, unlike SharePoint, which keeps it in LockType.
            this.name = name;
            this.webApplication = webApplication;
            Server = server;
        }

        public string Name { get { return name; } }
        public string Title { get; set; }
        public SPSchedule Schedule { get; set; }
        public SPServer Server { get; private set; }
        public SPWebApplication WebApplication { get { return webApplication; } }

        public virtual void Execute(Guid targetInstanceId) { }

        /// <summary>Stores the job in its web application (a new job, or the changes to a stored one).</summary>
        public void Update()
        {
            lock (FarmStore.Lock)
            {
                List<SPJobDefinition> jobs = webApplication.Jobs;
                int index = jobs.FindIndex(j => j.Name == name);
                if (index < 0) jobs.Add(this);
                else if (jobs[index] != this) jobs[index] = this;
            }
        }

        public void Delete()
        {
            lock (FarmStore.Lock) webApplication.Jobs.RemoveAll(j => j.Name == name);
        }
    }

    public class SPWorkItemJobDefinition : SPJobDefinition
    {
        public SPWorkItemJobDefinition() { }
        public SPWorkItemJobDefinition(string name, SPWebApplication webApplication, SPServer server, SPJobLockType lockType) : base(name, webApplication, server, lockType) { }

        /// <summary>The type of work item this job processes.</summary>
        public virtual Guid WorkItemType() { return Guid.Empty; }

        /// <summary>Hands the due work items of this job's type to ProcessWorkItems, then removes them.</summary>
        public override void Execute(Guid targetInstanceId)
        {
            ContentDatabaseData database = WebApplication.ContentDatabase;
            List<SPWorkItem> due;
            DateTime now = DateTime.UtcNow;
            lock (FarmStore.Lock) due = database.WorkItems.FindAll(w => w.Type == WorkItemType() && w.DeliveryDate <= now);
            if (due.Count == 0) return;
            bool continueProcessing = true;
            ProcessWorkItems(new SPContentDatabase(), new SPWorkItemCollection(due), ref continueProcessing);
            lock (FarmStore.Lock) database.WorkItems.RemoveAll(due.Contains);
        }

        public virtual void ProcessWorkItems(SPContentDatabase db, SPWorkItemCollection workItems) { }

        public virtual void ProcessWorkItems(SPContentDatabase db, SPWorkItemCollection workItems, ref bool continueProcessing)
        {
            ProcessWorkItems(db, workItems);
        }
    }

    /// <summary>The timer service: runs each job of the web application whose schedule is due.</summary>
    internal static class SPTimerService
    {
        internal static List<SPJobDefinition> RunDueJobs(DateTime now)
        {
            List<SPJobDefinition> jobs, ran = new List<SPJobDefinition>();
            lock (FarmStore.Lock) jobs = new List<SPJobDefinition>(SPWebApplication.Local.Jobs);
            foreach (SPJobDefinition job in jobs)
            {
                if (job.Schedule == null || job.Schedule.NextOccurrence(job.LastRun) > now) continue;
                job.LastRun = now;
                ran.Add(job);
                try { job.Execute(Guid.Empty); job.LastError = null; }
                catch (Exception e) { job.LastError = e; Console.Error.WriteLine("Timer job " + job.Name + " failed: " + e); }
            }
            return ran;
        }
    }
}
