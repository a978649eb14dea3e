#region Using Directives

using System;

#endregion

namespace IBM.Taltavel.SecurityPolicyManager.Providers
{
    /// <summary>
    /// Container for constants and static properties used throughout the
    /// IBM Taltavel Security Policy Manager providers for SharePoint project.
    /// </summary>
    public static class Resources
    {

        /// <summary>
        /// An error message returned by the <see cref="ReadOnlyRoleProvider"/> 
        /// (as well as the other providers) in the event that a ReadOnly operation is requested.
        /// </summary>
        public const string ERROR_MESSAGE_READ_ONLY = "The IBM Taltavel Security Policy Manager Role Provider supports read only operations.\nContact your System Administrator.";

        /// <summary>
        /// An error message returned in the event that a user directory query is requested.
        /// </summary>
        public const string ERROR_MESSAGE_NO_DIRECTORY = "The IBM Taltavel Security Policy Manager Role Provider does not maintain a user directory and is unable to lookup user groups or roles.\nContact your System Administrator.";

        /// <summary>
        /// An error message returned by all providers in the
        /// event that an the configuration is not set.
        /// </summary>
        public const string ERROR_MESSAGE_CONFIG_NULL = "The IBM Taltavel Security Policy Manager Role Provider configuration was not found.\nContact your System Administrator.";
        
        /// <summary>
        /// The string to assign to the COMPANY attribute in .NET assemblies.
        /// </summary>
        public const string ASSEMBLY_INFO_COMPANY = "IBM";
        
        /// <summary>
        /// The string to assign to the COPYRIGHT attribute in .NET assemblies.
        /// </summary>
        public const string ASSEMBLY_INFO_COPYRIGHT = @"Copyright © IBM 2010";
        
        /// <summary>
        /// The string to assign to the PRODUCT attribute in .NET assemblies.
        /// </summary>
        public const string ASSEMBLY_INFO_PRODUCT = "IBM Taltavel Security Policy Manager";
        
        /// <summary>
        /// The log name for Event Log entries.
        /// </summary>
        public const string EVENTLOG_LOGNAME = "Taltavel Security Policy Manager";
        
        /// <summary>
        /// The source name to assign to the IBM Taltavel Security Policy Manager
        /// Role Provider log entries.
        /// </summary>
        public const string EVENTLOG_SOURCE_RORP = "Read Only Role Provider";

        /// <summary>
        /// The source name to assign to the IBM Taltavel Security Policy Manager
        /// Deployer log entries.
        /// </summary>
        public const string EVENTLOG_SOURCE_DEPLOYER = "SharePoint Deployment";
        
        /// <summary>
        /// The source name to assign to the IBM Taltavel Security Policy Manager
        /// RTSS.NET Client log entries.  RTSS is the Run-Time Security Service
        /// and it provides PEP functionality.
        /// </summary>
        public const string EVENTLOG_SOURCE_RTSS = "Runtime Security Services Client";

        /// <summary>
        /// The IBM Taltavel Security Policy Manager's RTSS service endpoint used to check
        /// user permissions at run-time.
        /// </summary>
        public const string RTSS_ENDPOINT_AUTHZ_SERVICE_PATH = "/rtss/authz/services/AuthzService";

        /// <summary>
        /// The IBM Taltavel Security Policy Manager specific role provider context name.
        /// <br />
        /// Default: empty.
        /// </summary>
        public const string ROLE_PROVIDER_DEFAULT_CONTEXT = "";

        /// <summary>
        /// The name of the role cache lifetime property used in the web.config file for <see cref="ReadOnlyRoleProvider"/>
        /// </summary>
        public const string CONFIG_CACHE_LIFETIME = "roleCacheLifetime";
        /// <summary>
        /// The name of the element id property used in the web.config file for <see cref="ReadOnlyRoleProvider"/>.
        /// </summary>
        public const string CONFIG_ELEMENT_ID = "elementID";

        /// <summary>
        /// The name of the description property used in the web.config file for <see cref="ReadOnlyRoleProvider"/>.
        /// </summary>
        public const string CONFIG_DESCRIPTION = "description";
        
        /// <summary>
        /// The name of the role context property used in the web.config file for <see cref="ReadOnlyRoleProvider"/>.
        /// </summary>
        public const string CONFIG_ROLE_CONTEXT = "roleContext";

        /// <summary>
        /// The name of the tspmActionGetAllRoles property used in the web.config file for <see cref="ReadOnlyRoleProvider"/>.
        /// This property identifies the action value used for getting all of the roles.
        /// </summary>
        public const string CONFIG_TSPM_ACTION_GETALLROLES = "tspmActionGetAllRoles";
        
        /// <summary>
        /// The name of the tspmActionIsInRole property used in the web.config file for <see cref="ReadOnlyRoleProvider"/>.
        /// This property identifies the action valuse used for determing if a given user is in
        /// a role.
        /// </summary>
        public const string CONFIG_TSPM_ACTION_READ = "tspmActionIsInRole";
        
        /// <summary>
        /// The TSPM Action String to get all roles.
        /// </summary>
        public const string TSPM_ACTION_GETALLROLES = @"getallroles";
        
        /// <summary>
        /// The TSPM Action String to verify if user has role.
        /// </summary>
        public const string TSPM_ACTION_READ = @"isinrole";

        /// <summary>
        /// The version of the code.
        /// </summary>
        public const string VERSION_ID = "1.0.02.0";

        #region Event Log Event IDs
        // The code base captures some application categories.  These
        // values are defined below.

        /// <summary>
        /// Invalid user input event (Event Log ID 210).
        /// </summary>
        public const int EVENT_ID_INPUT_ERROR = 210;

        /// <summary>
        /// Unsupported operation event (Event Log ID 220).
        /// </summary>
        public const int EVENT_ID_NOT_SUPPORTED = 220;

        /// <summary>
        /// Initialization error event (Event Log ID 100).
        /// </summary>
        public const int EVENT_ID_INIT_FAIL = 100;

        /// <summary>
        /// Normal event (Event Log ID 0).
        /// </summary>
        public const int EVENT_ID_NORMAL = 0;
        #endregion

        /// <summary>
        /// The name of the assembly that will be able to apply diffs to the web.config.
        /// </summary>
        public const string WEB_CONFIG_MOD_OWNER_ASSEMBLY_NAME = "IBM.Taltavel.SecurityPolicyManager.Providers.Deployer.FeatureReceiver";
    }
}
