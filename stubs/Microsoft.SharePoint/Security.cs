// Stand-in for SharePoint: users, groups, permissions, role definitions and role assignments of a site collection.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    public interface ISecurableObject
    {
        SPRoleAssignmentCollection RoleAssignments { get; }
    }

    [Flags]
    public enum SPBasePermissions : ulong
    {
        EmptyMask = 0,
        ViewListItems = 1UL << 0, AddListItems = 1UL << 1, EditListItems = 1UL << 2, DeleteListItems = 1UL << 3,
        ApproveItems = 1UL << 4, OpenItems = 1UL << 5, ViewVersions = 1UL << 6, DeleteVersions = 1UL << 7,
        CancelCheckout = 1UL << 8, ManagePersonalViews = 1UL << 9, ManageLists = 1UL << 11, ViewFormPages = 1UL << 12,
        Open = 1UL << 16, ViewPages = 1UL << 17, AddAndCustomizePages = 1UL << 18, ApplyThemeAndBorder = 1UL << 19,
        ApplyStyleSheets = 1UL << 20, ViewUsageData = 1UL << 21, CreateSSCSite = 1UL << 22, ManageSubwebs = 1UL << 23,
        CreateGroups = 1UL << 24, ManagePermissions = 1UL << 25, BrowseDirectories = 1UL << 26, BrowseUserInfo = 1UL << 27,
        AddDelPrivateWebParts = 1UL << 28, UpdatePersonalWebParts = 1UL << 29, ManageWeb = 1UL << 30,
        UseClientIntegration = 1UL << 36, UseRemoteAPIs = 1UL << 37, ManageAlerts = 1UL << 38, CreateAlerts = 1UL << 39,
        EditMyUserInfo = 1UL << 40, EnumeratePermissions = 1UL << 62,
        FullMask = ulong.MaxValue
    }

    public abstract class SPMember
    {
        public abstract int ID { get; }
    }

    public abstract class SPPrincipal : SPMember
    {
        internal SPWeb Web;
        public abstract string Name { get; }
        public abstract string LoginName { get; }
    }

    public class SPUser : SPPrincipal
    {
        internal readonly UserData Data;
        internal SPUser(SPWeb web, UserData data) { Web = web; Data = data; }
        public override int ID { get { return Data.Id; } }
        public override string Name { get { return Data.Name; } }
        public override string LoginName { get { return Data.LoginName; } }
        public string Email { get { return Data.Email; } }
        public override bool Equals(object obj) { SPUser other = obj as SPUser; return other != null && other.Data == Data; }
        public override int GetHashCode() { return Data.Id; }
    }

    public class SPGroup : SPPrincipal
    {
        internal readonly GroupData Data;
        internal SPGroup(SPWeb web, GroupData data) { Web = web; Data = data; }
        public override int ID { get { return Data.Id; } }
        public override string Name { get { return Data.Name; } }
        public override string LoginName { get { return Data.Name; } }

        public void AddUser(SPUser user)
        {
            lock (FarmStore.Lock) if (!Data.MemberIds.Contains(user.ID)) Data.MemberIds.Add(user.ID);
        }
    }

    public class SPUserCollection
    {
        private readonly SPWeb web;

        internal SPUserCollection(SPWeb web) { this.web = web; }

        private List<UserData> Users
        {
            get { lock (FarmStore.Lock) return new List<UserData>(web.Data.Site.Users); }
        }

        internal SPUser Find(string loginName)
        {
            UserData user = Users.Find(u => string.Equals(u.LoginName, loginName, StringComparison.OrdinalIgnoreCase));
            return user == null ? null : new SPUser(web, user);
        }

        public SPUser this[string loginName]
        {
            get
            {
                SPUser user = Find(loginName);
                if (user == null) throw new SPException("User cannot be found.");
                return user;
            }
        }

        public SPUser GetByID(int id)
        {
            UserData user = Users.Find(u => u.Id == id);
            if (user == null) throw new SPException("User cannot be found.");
            return new SPUser(web, user);
        }

        public void Add(string loginName, string email, string name, string notes)
        {
            lock (FarmStore.Lock)
            {
                SiteData site = web.Data.Site;
                if (!site.Users.Exists(u => string.Equals(u.LoginName, loginName, StringComparison.OrdinalIgnoreCase)))
                    site.Users.Add(new UserData { Id = site.NextPrincipalId++, LoginName = loginName, Email = email, Name = name });
            }
        }
    }

    public class SPGroupCollection
    {
        private readonly SPWeb web;
        private readonly bool webOnly;

        internal SPGroupCollection(SPWeb web, bool webOnly) { this.web = web; this.webOnly = webOnly; }

        private List<GroupData> Groups
        {
            get
            {
                lock (FarmStore.Lock)
                    return webOnly ? web.Data.Site.Groups.FindAll(g => web.Data.RoleAssignments.Exists(r => r.PrincipalId == g.Id)) : new List<GroupData>(web.Data.Site.Groups);
            }
        }

        public SPGroup this[string name]
        {
            get
            {
                GroupData group = Groups.Find(g => string.Equals(g.Name, name, StringComparison.OrdinalIgnoreCase));
                if (group == null) throw new SPException("Group cannot be found.");
                return new SPGroup(web, group);
            }
        }

        /// <summary>
        /// The owner and description arguments are ignored here, whereas SharePoint's
        /// SPGroupCollection.Add sets them on the new group.
        /// </summary>
        public void Add(string name, SPMember owner, SPUser defaultUser, string description)
        {
            lock (FarmStore.Lock)
            {
                SiteData site = web.Data.Site;
                if (site.Groups.Exists(g => string.Equals(g.Name, name, StringComparison.OrdinalIgnoreCase)) || site.Users.Exists(u => string.Equals(u.LoginName, name, StringComparison.OrdinalIgnoreCase)))
                    throw new SPException("The specified name is already in use.");
                GroupData group = new GroupData { Id = site.NextPrincipalId++, Name = name };
                if (defaultUser != null) group.MemberIds.Add(defaultUser.ID);
                site.Groups.Add(group);
            }
        }
    }

    public class SPRoleDefinition
    {
        internal readonly RoleDefinitionData Data;
        internal SPRoleDefinition(RoleDefinitionData data) { Data = data; }
        public string Name { get { return Data.Name; } }
    }

    public class SPRoleDefinitionCollection
    {
        private readonly SPWeb web;
        internal SPRoleDefinitionCollection(SPWeb web) { this.web = web; }

        public SPRoleDefinition this[string name]
        {
            get
            {
                RoleDefinitionData role = web.Data.Site.RoleDefinitions.Find(r => string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase));
                if (role == null) throw new SPException("Cannot find a role definition named " + name + ".");
                return new SPRoleDefinition(role);
            }
        }
    }

    public class SPRoleDefinitionBindingCollection : IEnumerable
    {
        internal readonly List<string> Names;
        private readonly SiteData site;
        internal SPRoleDefinitionBindingCollection(List<string> names, SiteData site) { Names = names; this.site = site; }
        public int Count { get { return Names.Count; } }

        public void Add(SPRoleDefinition roleDefinition)
        {
            lock (FarmStore.Lock) if (!Names.Contains(roleDefinition.Name)) Names.Add(roleDefinition.Name);
        }

        public IEnumerator GetEnumerator()
        {
            foreach (string name in Names.ToArray())
            {
                RoleDefinitionData role = site.RoleDefinitions.Find(r => r.Name == name);
                if (role != null) yield return new SPRoleDefinition(role);
            }
        }
    }

    public class SPRoleAssignment
    {
        internal readonly RoleAssignmentData Data;
        private readonly SPPrincipal principal;

        public SPRoleAssignment(SPPrincipal principal) : this(principal, new RoleAssignmentData { PrincipalId = principal.ID }) { }

        internal SPRoleAssignment(SPPrincipal principal, RoleAssignmentData data) { this.principal = principal; Data = data; }

        public SPRoleDefinitionBindingCollection RoleDefinitionBindings { get { return new SPRoleDefinitionBindingCollection(Data.RoleDefinitionNames, principal.Web.Data.Site); } }
    }

    public class SPRoleAssignmentCollection
    {
        private readonly SPWeb web;
        private readonly List<RoleAssignmentData> assignments;

        internal SPRoleAssignmentCollection(SPWeb web, List<RoleAssignmentData> assignments) { this.web = web; this.assignments = assignments; }

        public int Count { get { return assignments.Count; } }

        public void Add(SPRoleAssignment roleAssignment)
        {
            lock (FarmStore.Lock)
            {
                // The bindings the assignment holds now are saved; a binding made after Add is not.
                RoleAssignmentData existing = assignments.Find(a => a.PrincipalId == roleAssignment.Data.PrincipalId);
                if (existing == null) assignments.Add(existing = new RoleAssignmentData { PrincipalId = roleAssignment.Data.PrincipalId });
                foreach (string name in roleAssignment.Data.RoleDefinitionNames)
                    if (!existing.RoleDefinitionNames.Contains(name)) existing.RoleDefinitionNames.Add(name);
            }
        }

        public SPRoleAssignment GetAssignmentByPrincipal(SPPrincipal principal)
        {
            RoleAssignmentData data;
            lock (FarmStore.Lock) data = assignments.Find(a => a.PrincipalId == principal.ID);
            if (data == null) throw new ArgumentException("Cannot find an assignment for " + principal.LoginName + ".");
            // The returned assignment wraps a copy, so bindings added to it never reach the store.
            // SharePoint saves such changes through SPRoleAssignment.Update, which this stub does
            // not offer.
            return new SPRoleAssignment(principal, new RoleAssignmentData { PrincipalId = data.PrincipalId, RoleDefinitionNames = new List<string>(data.RoleDefinitionNames) });
        }

        /// <summary>The permissions these assignments give a user, directly or through a group.</summary>
        internal SPBasePermissions PermissionsOf(SPUser user)
        {
            SPBasePermissions result = SPBasePermissions.EmptyMask;
            lock (FarmStore.Lock)
                foreach (RoleAssignmentData data in assignments)
                {
                    GroupData group = web.Data.Site.Groups.Find(g => g.Id == data.PrincipalId);
                    if (data.PrincipalId != user.ID && (group == null || !group.MemberIds.Contains(user.ID))) continue;
                    foreach (string name in data.RoleDefinitionNames)
                    {
                        RoleDefinitionData role = web.Data.Site.RoleDefinitions.Find(r => r.Name == name);
                        if (role != null) result |= role.Permissions;
                    }
                }
            return result;
        }
    }
}
