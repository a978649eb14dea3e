#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Web.Security;
using System.Configuration.Provider;
using System.Collections.Specialized;
using IBM.Taltavel.SecurityPolicyManager.RTSS;

#endregion

namespace IBM.Taltavel.SecurityPolicyManager.Providers
{
    /// <summary>
    /// Contains the <see cref="ReadOnlyRoleProvider"/> class which provides ASP.NET 
    /// role management operations to be used in an IBM Taltavel Security Policy Manager
    /// SharePoint deployment.
    /// </summary>

    public sealed class ReadOnlyRoleProvider : RoleProvider
    {
        #region Private Fields

        /// <summary>
        /// The IBM Taltavel Security Policy Manager unique ID for this 
        /// ASP.NET Role provider.
        /// </summary>
        private String applicationID;

        /// <summary>
        /// The IBM Taltavel Security Policy Manager ID for
        /// the role container.
        /// </summary>
        private String elementID;

        /// <summary>
        /// A context prefix for roles found in the role container.
        /// </summary>
        private String roleContext;

        /// <summary>
        /// RTSS client object used to facilitate IsAccessAllowed check.
        /// </summary>
        private AuthorizationClient _authzClient;

        /// <summary>
        /// traceSource object to provide tracing capabilities
        /// </summary>
        private TraceSource rorpTraceSource;

        /// <summary>
        /// The role cache (in seconds).
        /// </summary>
        int roleCacheLifeTime;

        /// <summary>
        /// The cached created data/time.
        /// </summary>
        static DateTime roleCacheCreated = DateTime.Now;

        /// <summary>
        /// The IBM TSPM defined action for getting all roles.
        /// </summary>
        private String tspmActionGetAllRoles;

        /// <summary>
        /// The IBM TSPM defined action for checking if a user can read.  The
        /// action used for IsUserInRole.
        /// </summary>
        private String tspmActionRead;

        /// <summary>
        /// Static, so every instance of this provider in the app domain shares one role cache. Each
        /// call to Initialize replaces the set, which drops whatever roles were cached before.
        /// </summary>
        static HashSet<string> roleCacheList;
        static readonly object roleCacheLock = new object();

        #endregion

        #region Type RoleAction
        /// <summary>
        /// Simple enumeration to indicate if the query is to determine if a user
        /// is in a role or get a list of all roles.
        /// </summary>
        public enum RoleAction { /// <summary>
            /// Read the role.
            /// </summary>
            Read,
            /// <summary>
            /// Get all roles.
            /// </summary>
            GetAllRoles
        };
        #endregion

        #region Protected Overridden Members

        /// <summary>
        /// Initializes the role provider.
        /// </summary>
        /// <param name="name">The friendly name of the provider.</param>
        /// <param name="config">A collection of name-value pairs that represents 
        /// the provider-specific attributes specified in the configuration for 
        /// this provider.</param>
        public override void Initialize(string name, NameValueCollection config)
        {
            // Created before the null check on config, because every later step traces through it.
            rorpTraceSource = new TraceSource("Read Only Role Provider");

            if (config == null) throw new ArgumentNullException(Resources.ERROR_MESSAGE_CONFIG_NULL);

            rorpTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Read Only Role Provider Initialize() entry.");

            // Initialize values from web.config.
            if (string.IsNullOrEmpty(name))
                name = Resources.EVENTLOG_SOURCE_RORP;

            // This value is both the provider Name and the application ID sent with every service
            // call. Changing the provider name in configuration changes which application is
            // queried.
            applicationID = name;

            // Initialize the description.
            if (string.IsNullOrEmpty(config["description"]))
            {
                // NameValueCollection.Add appends rather than replaces, so the key is removed
                // first to leave a single value. The same pattern is used for every default below.
                config.Remove("description");
                config.Add("description", this.Description);
            }

            // Initialize the TSPM element selector ID (ApplicationName property).
            // Pick up an ID from web.config if one is present.
            if (string.IsNullOrEmpty(config[Resources.CONFIG_ELEMENT_ID]))
            {
                // ApplicationName stores the element ID. When none is configured, it falls back to
                // the same string used as the default provider name.
                ApplicationName = Resources.EVENTLOG_SOURCE_RORP;
                config.Remove(Resources.CONFIG_ELEMENT_ID);
                config.Add(Resources.CONFIG_ELEMENT_ID, ApplicationName);
            }
            else
            {
                ApplicationName = config[Resources.CONFIG_ELEMENT_ID];
            }

            // Initialize the TSPM "which container" context (e.g., role).
            if (string.IsNullOrEmpty(config[Resources.CONFIG_ROLE_CONTEXT]))
            {
                // An empty context means no prefix is required and nothing is stripped from
                // entitlements.
                roleContext = string.Empty;
                config.Remove(Resources.CONFIG_ROLE_CONTEXT);
                config.Add(Resources.CONFIG_ROLE_CONTEXT, roleContext);
            }
            else
            {
                roleContext = config[Resources.CONFIG_ROLE_CONTEXT];
                // The trailing slash guarantees that stripping the prefix leaves a bare role name.
                // A context of "roles" is stored as "roles/", so "roles/admin" maps to "admin"
                // rather than "/admin". The corrected value is also written back into config.
                if (!roleContext.EndsWith(@"/"))
                {
                    roleContext = roleContext + @"/";
                    config.Remove(Resources.CONFIG_ROLE_CONTEXT);
                    config.Add(Resources.CONFIG_ROLE_CONTEXT, roleContext);
                }
            }

            // Role cache lifetime
            if (string.IsNullOrEmpty(config[Resources.CONFIG_CACHE_LIFETIME]))
            {
                // When no lifetime is configured, roleCacheLifeTime keeps its default of 0, so
                // caching is off. That 0 is what gets written back into config.
                roleCacheList = new HashSet<string>();
                config.Remove(Resources.CONFIG_CACHE_LIFETIME);
                config.Add(Resources.CONFIG_CACHE_LIFETIME, roleCacheLifeTime.ToString());
            }
            else
            {
                // int.Parse throws FormatException for a non-numeric value and OverflowException
                // for one outside the int range. Both stop Initialize. A value of zero or less
                // disables caching.
                roleCacheLifeTime = int.Parse(config[Resources.CONFIG_CACHE_LIFETIME]);
                roleCacheList = new HashSet<string>();
            }

            // Initialize the TSPM action value for getting all roles.
            if (string.IsNullOrEmpty(config[Resources.CONFIG_TSPM_ACTION_GETALLROLES]))
            {
                tspmActionGetAllRoles = Resources.TSPM_ACTION_GETALLROLES;
                config.Remove(Resources.CONFIG_TSPM_ACTION_GETALLROLES);
                config.Add(Resources.CONFIG_TSPM_ACTION_GETALLROLES, tspmActionGetAllRoles);
            }
            else
            {
                tspmActionGetAllRoles = config[Resources.CONFIG_TSPM_ACTION_GETALLROLES];
            }

            // Initialize the TSMP action value for checking to see if the user has 
            // permissions - used for the IsUserInRole method.
            if (string.IsNullOrEmpty(config[Resources.CONFIG_TSPM_ACTION_READ]))
            {
                tspmActionRead = Resources.TSPM_ACTION_READ;
                config.Remove(Resources.CONFIG_TSPM_ACTION_READ);
                config.Add(Resources.CONFIG_TSPM_ACTION_READ, tspmActionRead);
            }
            else
            {
                tspmActionRead = config[Resources.CONFIG_TSPM_ACTION_READ];
            }

            // Called after all defaults have been written into config, so the base class sees the
            // completed description and other values.
            base.Initialize(name, config);

            StringBuilder sb = new StringBuilder();
            sb.Append(this.ToString());
            sb.Append("\n");
            sb.Append("Application ID (TSPM Service) : " + applicationID);
            sb.Append("\n");
            sb.Append("Element ID (Role Container): " + ApplicationName);
            sb.Append("\n");
            if (!string.IsNullOrEmpty(roleContext))
            {
                sb.Append("Role context (Role Container) : " + roleContext);
            }
            else
            {
                sb.Append("Role context (Role Container) : None specified.");
            }
            sb.Append("\n");
            if (roleCacheLifeTime > 0)
            {
                sb.Append("Cache Lifetime set to : " + roleCacheLifeTime + " seconds.");
            }
            else
            {
                sb.Append("Cache :  disabled.");
            }

            rorpTraceSource.TraceInformation(sb.ToString());

            // Initialize the IBM Taltavel Security Policy Manager RTSS Client.
            try
            {
                rorpTraceSource.TraceInformation("Initializing RTSS Client");
                this._authzClient = new AuthorizationClient();
                rorpTraceSource.TraceInformation("Initialization of RTSS Client complete");
            }
            catch (Exception ex)
            {
                rorpTraceSource.TraceEvent(TraceEventType.Critical, Resources.EVENT_ID_INIT_FAIL,
                    "Initialization of RTSS Client failed.\n" + ex.Message + "\n" + ex.StackTrace);
            }
            rorpTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Read Only Role Provider Initialize() exit.");
        }

        /// <summary>
        /// This provider does not support this method.
        /// </summary>
        /// <param name="usernames">An array of the usernames you want to add to roles.</param>
        /// <param name="rolenames">An array of the roles you want to add the users to.</param>
        public override void AddUsersToRoles(string[] usernames, string[] rolenames)
        {
            rorpTraceSource.TraceEvent(TraceEventType.Warning, Resources.EVENT_ID_NOT_SUPPORTED,
                "AddUsersToRoles:\n" + Resources.ERROR_MESSAGE_READ_ONLY);
            throw new ProviderException(Resources.ERROR_MESSAGE_READ_ONLY);
        }
        
        /// <summary>
        /// This provider does not support this method.
        /// </summary>
        /// <param name="rolename">The name of the role.</param>
        public override void CreateRole(string rolename)
        {
            rorpTraceSource.TraceEvent(TraceEventType.Warning, Resources.EVENT_ID_NOT_SUPPORTED,
                "CreateRole:\n" + Resources.ERROR_MESSAGE_READ_ONLY);
            throw new ProviderException(Resources.ERROR_MESSAGE_READ_ONLY);
        }
        
        /// <summary>
        /// This provider does not support this method.
        /// </summary>
        /// <param name="rolename">The name of the role.</param>
        /// <param name="throwOnPopulatedRole">A Boolean value.</param>
        /// <returns>true if the role was successfully deleted; otherwise, false.</returns>
        public override bool DeleteRole(string rolename, bool throwOnPopulatedRole)
        {
            rorpTraceSource.TraceEvent(TraceEventType.Warning, Resources.EVENT_ID_NOT_SUPPORTED,
                "DeleteRole:\n" + Resources.ERROR_MESSAGE_READ_ONLY);
            throw new ProviderException(Resources.ERROR_MESSAGE_READ_ONLY);
        }
        
        /// <summary>
        /// The IBM TSPM action for getting all roles.
        /// </summary>
        /// <returns>An array of roles that the current user has permissions for.</returns>
        public override string[] GetAllRoles()
        {
            rorpTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "GetAllRoles() entry.");
            string[] allRoles;
            allRoles = this.GetRolesFromTSPM(RoleAction.GetAllRoles).ToArray();
            rorpTraceSource.TraceInformation("All roles: " + string.Join(", ", allRoles));
            rorpTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "GetAllRoles() exit.");
            return allRoles;
        }

        /// <summary>
        /// The IBM TSPM action for obtaining roles for a given user.
        /// </summary>
        /// <param name="username">The user name to search for.</param>
        /// <returns>An array of roles that the provided username has permissions for.</returns>
        public override string[] GetRolesForUser(string username)
        {
            rorpTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "GetRolesForUser() entry.");
            if (String.IsNullOrEmpty(username))
            {
                rorpTraceSource.TraceEvent(TraceEventType.Warning, Resources.EVENT_ID_INPUT_ERROR,
                    "GetRolesForUser:\nUsername was invalid.");
                // Null and empty usernames are rejected before any service call is made.
                throw (new ArgumentException("Username was invalid."));
            }
            rorpTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Getting roles for user " + username + ".");
            string[] roles;
            // As in IsUserInRole, the username is only checked and traced. The query passes just
            // the application ID and the read action, so the result is whatever the service
            // returns for that action.
            roles = this.GetRolesFromTSPM(RoleAction.Read).ToArray();
            rorpTraceSource.TraceInformation("Roles for user: " +
                username + " are " + string.Join(", ", roles));
            rorpTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "GetRolesForUser() exit.");
            return roles;
        }
        
        /// <summary>
        /// This provider does not support this method.
        /// </summary>
        /// <param name="rolename">The name of the role to search for.</param>
        /// <returns>A throw a <see cref="ProviderException"/>.</returns>
        public override string[] GetUsersInRole(string rolename)
        {
            if (String.IsNullOrEmpty(rolename))
            {
                rorpTraceSource.TraceEvent(
                    TraceEventType.Warning, Resources.EVENT_ID_INPUT_ERROR, "GetUsersInRole:\nRole cannot be null.");
                throw (new ArgumentException("Role cannot be null."));
            }
            // Existence is checked first, so an unknown role produces "Role does not exist."
            // rather than the read-only message. An existing role still always ends in
            // ProviderException.
            if ( ! RoleExists(rolename))
            {
                rorpTraceSource.TraceEvent(TraceEventType.Warning, Resources.EVENT_ID_INPUT_ERROR,
                    "GetUsersInRole:\nRole does not exist.");
                throw (new ProviderException("Role does not exist."));
            }
            rorpTraceSource.TraceEvent(TraceEventType.Warning, Resources.EVENT_ID_NOT_SUPPORTED,
                "GetUsersInRole:\n" + Resources.ERROR_MESSAGE_READ_ONLY);
            throw new ProviderException(Resources.ERROR_MESSAGE_READ_ONLY);
        }
        
        /// <summary>
        /// This is the IBM TSPM implementation of the checkin process for 
        /// the IsUserInRole method.
        /// </summary>
        /// <param name="username">A user to search in rolename.</param>
        /// <param name="rolename">The role to search.</param>
        /// <returns>true if the specified user is in the specified role for the configured applicationName; otherwise, false.</returns>
        public override bool IsUserInRole(string username, string rolename)
        {
            rorpTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "IsUserInRole() entry.");
            // The role is checked before the username. A null or empty role raises the RoleExists
            // exception first, and an unknown role raises ProviderException before the username is
            // checked at all. Unless the cache is warm, this costs a service call.
            if (!RoleExists(rolename))
            {
                rorpTraceSource.TraceEvent(TraceEventType.Warning, Resources.EVENT_ID_INPUT_ERROR,
                    "IsUserInRole:\nRole does not exist.");
                throw (new ProviderException("Role does not exist."));
            }
            if (String.IsNullOrEmpty(username))
            {
                rorpTraceSource.TraceEvent(TraceEventType.Warning, Resources.EVENT_ID_INPUT_ERROR,
                    "IsUserInRole:\nUsername was invalid.");
                throw (new ArgumentException("Username was invalid."));
            }
            // The username does not reach this call. The answer depends only on the application
            // ID, the context-prefixed role name and the read action. For example, a context of
            // "roles/" and a role of "admin" send "roles/admin".
            bool inRole = this._authzClient.IsAccessAllowed(applicationID, roleContext + rolename, tspmActionRead);
            
            rorpTraceSource.TraceInformation("Is " + username + " allow to access " + rolename + "? " + inRole);
            rorpTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "IsUserInRole() exit.");
            return inRole;
        }
        
        /// <summary>
        /// This provider does not support this method.
        /// </summary>
        /// <param name="usernames">An array of the usernames the method should remove from the roles.</param>
        /// <param name="rolenames">An array of the rolenames the method should remove users from.</param>
        public override void RemoveUsersFromRoles(string[] usernames, string[] rolenames)
        {
            rorpTraceSource.TraceEvent(TraceEventType.Warning, Resources.EVENT_ID_NOT_SUPPORTED,
                "RemoveUsersFromRoles:\n" + Resources.ERROR_MESSAGE_READ_ONLY);
            throw new ProviderException(Resources.ERROR_MESSAGE_READ_ONLY);
        }

        /// <summary>
        /// The IBM TSPM implementation of the existence check for the RoleExists method.
        /// </summary>
        /// <param name="rolename">The role to search for.</param>
        /// <returns>true if the role exists in the applicationName; otherwise, false.</returns>
        public override bool RoleExists(string rolename)
        {
            rorpTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "RoleExists() entry.");
            // Null and empty names get separate exception types. FindUsersInRole relies on both
            // being ArgumentException or derived from it.
            if (rolename == null)
            {
                rorpTraceSource.TraceEvent(TraceEventType.Warning, Resources.EVENT_ID_INPUT_ERROR,
                    "RoleExists:\nRole name cannot be null");
                throw (new ArgumentNullException("Role name cannot be null"));
            }
            if (string.Equals(rolename, string.Empty))
            {
                rorpTraceSource.TraceEvent(TraceEventType.Warning, Resources.EVENT_ID_INPUT_ERROR,
                    "RoleExists:\nRole name cannot be empty");
                throw (new ArgumentException("Role name cannot be empty"));
            }
            // Existence is tested against the GetAllRoles result, which may come from the cache,
            // so a role added on the server can go unseen until the cache expires.
            bool exists = GetRolesFromTSPM(RoleAction.GetAllRoles).Contains(rolename);
            rorpTraceSource.TraceInformation("Does role " + rolename + " exist? " + exists);
            rorpTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "RoleExists() exit.");
            return exists;
        }
        
        /// <summary>
        /// This provider does not support this method.
        /// </summary>
        /// <param name="rolename">The role to search in.</param>
        /// <param name="usernameToMatch">The username to search for.</param>
        /// <returns>A throw a <see cref="ProviderException"/>.</returns>
        public override string[] FindUsersInRole(string rolename, string usernameToMatch)
        {
            try
            {
                // Only the argument checks of RoleExists matter here; its true or false result is
                // not used. ArgumentNullException must be caught before ArgumentException because
                // it derives from it. Either exception becomes a ProviderException.
                RoleExists(rolename);
            }
            catch (ArgumentNullException)
            {
                rorpTraceSource.TraceEvent(TraceEventType.Warning, Resources.EVENT_ID_INPUT_ERROR,
                        "FindUsersInRole:\nRole does not exist.");
                throw (new ProviderException("Role does not exist."));
            }
            catch (ArgumentException)
            {
                rorpTraceSource.TraceEvent(TraceEventType.Warning, Resources.EVENT_ID_INPUT_ERROR,
                        "FindUsersInRole:\nRole does not exist.");
                throw (new ProviderException("Role does not exist."));
            }

            rorpTraceSource.TraceEvent(TraceEventType.Warning, Resources.EVENT_ID_NOT_SUPPORTED,
                "FindUsersInRole:\n" + Resources.ERROR_MESSAGE_READ_ONLY);
            throw new ProviderException(Resources.ERROR_MESSAGE_READ_ONLY);
        }

        #endregion

        #region Implementation of IProvider

        /// <summary>
        /// The name under which the role provider is stored in a collection. 
        /// Returns the String name of the provider.
        /// </summary>
        public override string Name
        {
            get { return this.applicationID; }
        }
        
        /// <summary>
        /// The ID of the role container element.
        /// </summary>
        public override string ApplicationName
        {
            // The setter is used by Initialize. The value is also compared against raw
            // entitlements to skip the container's own entry.
            get { return this.elementID; }
            set { this.elementID = value; }
        }

        /// <summary>
        /// Brief description of the role provider.
        /// </summary>
        public override string Description
        {
            get { return "IBM Taltavel Security Policy Manager Read Only Role Provider"; }
        }

        #endregion

        #region Additional Overridden Members

        /// <summary>
        /// Determines whether the specified Object is equal to the current Object.
        /// </summary>
        /// <param name="obj">The Object to compare with the current Object</param>
        /// <returns>This function returns true if the specified Object is equal to the current Object; otherwise, it returns false.</returns>
        public override bool Equals(System.Object obj)
        {
            return base.Equals(obj);
        }

        /// <summary>
        ///  Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>This function returns a hash code for the current Object.</returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Returns a String that represents the current Object.
        /// </summary>
        /// <returns>A String that represents the current Object.</returns>
        public override string ToString()
        {
            // Traced at the start of the Initialize summary so the log shows which build is
            // running.
            return Description + " " + Resources.VERSION_ID;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// This is the function that makes the IBM Taltavel Security Policy Manager role calls using the <see cref="AuthorizationClient"/>.
        /// </summary>
        /// <param name="action">The role related action to pass (GetAllRoles or Read).</param>
        /// <returns>An  <see cref="HashSet{T}"/> of strings representing all roles found using the specified action.</returns>
        private HashSet<string> GetRolesFromTSPM(RoleAction action)
        {
            rorpTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "GetRolesFromTSPM() entry.");
            HashSet<string> roleList = null;
            //request is to cache and caching is enabled
            if (action.Equals(RoleAction.GetAllRoles) && (roleCacheLifeTime > 0))
            {
                // One request at a time checks and fills the cache. A set once handed out is never
                // changed: an expired cache is replaced by a new empty set, not cleared.
                lock (roleCacheLock)
                {
                    // Determine if cache has expired
                    if (DateTime.Now.Subtract(roleCacheCreated).TotalSeconds > roleCacheLifeTime)
                    {
                        rorpTraceSource.TraceInformation("Role List cache expired.  Clearing.");
                        roleCacheList = new HashSet<string>();
                        // The timestamp is reset when the cache is cleared, not when it is refilled.
                        // The new window starts even if the fetch below fails.
                        roleCacheCreated = DateTime.Now;
                    }
                    //cache is empty, fill it from TSPM
                    if (roleCacheList.Count == 0)
                    {
                        rorpTraceSource.TraceInformation("Role List cache is empty.  Retrieving from TSPM.");
                        // This replaces the shared static set with a new instance. Callers get that
                        // same instance back: GetAllRoles copies it with ToArray, while RoleExists
                        // reads it directly.
                        roleCacheList = GetEntitlementsFromTSPM(action);
                    }
                    else
                    {
                        rorpTraceSource.TraceInformation("Role List cache hit");
                    }
                    roleList = roleCacheList;
                }
            }
            else
            {
                //request is not for all roles or caching is disabled
                roleList = GetEntitlementsFromTSPM(action);
            }
            rorpTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "GetRolesFromTSPM() exit.");
            return roleList;
        }
        
        /// <summary>
        /// Gets the actual roles list from the IBM Taltavel Security Policy Manager server.
        /// </summary>
        /// <param name="roleaction">The role action (Read or GetAllRoles).</param>
        /// <returns>A <see cref="HashSet{T}"/> of strings containing all roles.</returns>
        private HashSet<string> GetEntitlementsFromTSPM(RoleAction roleaction)
        {
            rorpTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "GetEntitlementsFromTSPM() entry.");
            string tspmAction = null;
            switch (roleaction)
            {
                case RoleAction.Read:
                    tspmAction = tspmActionRead;
                    break;
                case RoleAction.GetAllRoles:
                    tspmAction = tspmActionGetAllRoles;
                    break;
                // No other RoleAction exists. If one is added, tspmAction stays null here and that
                // null is passed to the service.
                default:
                    break;
            }
            rorpTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Getting roles from TSPM with action: " + tspmAction + ".");
            // Entitlements are returned with the role context as a prefix,
            // which is stripped from each role below.
            string[] entitlements = this._authzClient.GetEntitlements(applicationID, tspmAction);
            HashSet<string> roleList = new HashSet<string>();

            // An empty answer yields an empty set, not null, so callers can call ToArray and
            // Contains without a null check.
            if (entitlements.Length == 0)
            {
                rorpTraceSource.TraceInformation("No roles found for action " + tspmAction + ".");
            }
            else
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("Found roles:");
                for (int i = 0; i < entitlements.Length; ++i)
                {
                    // Only entitlements under the role context are kept, and an entitlement equal
                    // to the element ID is dropped. With an empty context, StartsWith("") is true
                    // for every entry, so all entries except the element ID pass.
                    if ((entitlements[i].StartsWith(roleContext)) && (!entitlements[i].Equals(elementID)))
                    {
                        // Strips the context prefix. For example, with "roles/", "roles/admin"
                        // becomes "admin". The HashSet drops duplicates that remain after
                        // stripping.
                        roleList.Add(entitlements[i].Remove(0, roleContext.Length));
                        sb.Append("\n\t" + roleList.Last());
                    }
                }
                rorpTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, sb.ToString());
            }
            rorpTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "GetEntitlementsFromTSPM() exit.");
            return roleList;
        }

        #endregion
  }

}
