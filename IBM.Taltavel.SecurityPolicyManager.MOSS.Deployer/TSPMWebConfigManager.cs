/*
 * Manages the Web.config entries and list item event receivers that a SharePoint web application
 * needs for an authorization HTTP module and its service client, keeping one cached manager per
 * web application. On construction the manager reads back its fields from two sources: the entries
 * it earlier registered under its owner string, and whether its item event receiver is present on
 * any web. Callers then edit those public fields. DeployConfig rebuilds an ordered entry list from
 * the fields, stages it in the web application's modification collection, saves it and applies it
 * across the farm, then registers item event receivers on every web if that is enabled.
 * UndeployConfig removes the receivers and every owned entry, and CommitChanges runs undeploy then
 * deploy so a live configuration is replaced by the current field values. The entry names
 * DoModifications writes must stay in step with the names GetFromWebConfig matches, or the
 * read-back keeps defaults.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.Diagnostics;
using System.Security;
using IBM.Taltavel.SecurityPolicyManager.MOSS.Trace;
using System.Xml;

namespace IBM.Taltavel.SecurityPolicyManager.MOSS.Deployer
{
    /// <summary>
    /// The configuration for the web application for sharepoint deployment
    /// </summary>
    public class TSPMWebConfigManager
    {
        #region Private Variables
        /// <summary>
        /// Scheme strings used both to build the endpoint address and, for 'http', to detect a
        /// non-SSL address when the stored endpoint is read back.
        /// </summary>
        private static string PROTOCOL_HTTP = "http";
        private static string PROTOCOL_HTTPS = "https";
        private static string SLASH = "/";
        private static string COLON = ":";
        /// <summary>
        /// Evaluates to "://" because static field initializers run in text order, so COLON and
        /// SLASH are already set here; BuildRTSSUrl places it between protocol and host.
        /// </summary>
        private static string PROTOCOL_HOST_SEPARATOR = COLON + SLASH + SLASH;
        /// <summary>
        /// Stored in Message and traced as a warning when any part of the stored configuration
        /// cannot be parsed; reading continues with the fields filled so far.
        /// </summary>
        private static string CONFIG_READ_ERROR = "Error: Invalid configuration.  Unable to read existing configuration.  Some fields will need to be configured manually";

        /// <summary>
        /// Initial values of the client certificate lookup fields, restored whenever the stored
        /// lookup settings are absent or unreadable, or client certificate authentication is off.
        /// </summary>
        private static string DEFAULT_CLIENTCERT_FINDTYPE = "FindBySubjectName";
        private static string DEFAULT_CLIENTCERT_FINDSTORENAME = "My";
        private static string DEFAULT_CLIENTCERT_FINDSTORELOCATION = "LocalMachine";

        /// <summary>
        /// Default switch level for both trace sources; GetFromWebConfig also falls back to it when
        /// a stored value attribute is missing or empty.
        /// </summary>
        private static string DEFAULT_LOG_LEVEL = "Warning";

		/// <summary>
		/// The web application whose modification collection, sites and farm services every
		/// operation works on; it is fixed for the life of the instance.
		/// </summary>
		private SPWebApplication webApp;

        /// <summary>
        /// True when an owned configuration exists; set from the constructor read and updated by
        /// deploy and undeploy, and CommitChanges acts only while it is true.
        /// </summary>
        private bool isDeployed;

        /// <summary>
        /// Ordered entries built by DoModifications. List position becomes each modification's
        /// Sequence, so parents are listed before their children. The list outlives a single call,
        /// which is why DeployConfig clears it first.
        /// </summary>
        private List<WebConfigUpdateEntry> webConfigUpdates = new List<WebConfigUpdateEntry>();
        
        /// <summary>
        /// Process-wide cache keyed by the web application Id string; it also serves as the lock
        /// object in getConfigManager.
        /// </summary>
        private static Dictionary<string, TSPMWebConfigManager> _instances = new Dictionary<string, TSPMWebConfigManager>();

        #endregion

        #region Public Variables

        /// <summary>
        /// The host name where the RTSS can be found
        /// </summary>
		public string Host;

        /// <summary>
        /// The port number for the host
        /// </summary>
        public int Port;

        /// <summary>
        /// The message that occurred as a result of processing 
        /// </summary>
		public String Message;

		/// <summary>
		/// Is ClientCertAuthentication enabled for this web application.
		/// </summary>
        public bool enableClientCertAuthentication=false;

        /// <summary>
        /// Value to use when locating a client certificate
        /// </summary>
        public string clientCertFindValue=null;

        /// <summary>
        /// Ignore server certificate name check, if true
        /// </summary>
        public bool ignoreCertificateNameCheck=false;

        /// <summary>
        /// Ignore server certificate revocation list check, if true
        /// </summary>
        public bool ignoreCertificateRevocationListCheck=false;

        /// <summary>
        /// Active directory base DN used for validating client cert
        /// </summary>
        public string ActiveDirectoryBaseDN=null;

        /// <summary>
        /// The global flag for whether to use transport SSL
        /// </summary>
        public bool enableTransportSSL = true;

        /// <summary>
        /// The global flag for whether to enable the TSPM HTTP module
        /// </summary>
        public bool enableHTTPModule = true;

        /// <summary>
        /// The global flag for whether to enable the TSPM Item Event Receiver
        /// </summary>
        public bool enableItemEventReceiver = true;

        /// <summary>
        /// The find type to use in locating the client certificate
        /// </summary>
        public string clientCertFindType = DEFAULT_CLIENTCERT_FINDTYPE;

        /// <summary>
        /// The name of the certificate store in which client certificates are found
        /// </summary>
        public string clientCertFindStoreName = DEFAULT_CLIENTCERT_FINDSTORENAME;

        /// <summary>
        /// The location of the certificate store in which client certificates are found
        /// </summary>
        public string clientCertFindStoreLocation = DEFAULT_CLIENTCERT_FINDSTORELOCATION;

        /// <summary>
        /// The NT Event Log logging level for the HTTP module
        /// </summary>
        public string HTTPModuleLoggingLevel = DEFAULT_LOG_LEVEL;

        /// <summary>
        /// The NT Event Log logging level for the Item Event Receiver
        /// </summary>
        public string ItemEventReceiverLoggingLevel = DEFAULT_LOG_LEVEL;

        /// <summary>
        /// The user identity type to use when locating a user.  1=WindowsLocal, 2=ActiveDirectory, 3=RolePrincipal
        /// </summary>
		public int SubjectHandler = ACTIVE_DIRECTORY_HANDLER;

        /// <summary>
        /// The Subject Handler to use for identifying users on this web application
        /// </summary>
        public const int WINDOWS_LOCAL_HANDLER = 1;

        /// <summary>
        /// The Subject Handler to use for identifying users on this web application
        /// </summary>
        public const int ACTIVE_DIRECTORY_HANDLER = 2;

        /// <summary>
        /// The Subject Handler to use for identifying users on this web application
        /// </summary>
        public const int ROLE_PRINCIPAL_HANDLER = 3;

        #endregion

        #region Private Methods

        /// <summary>
        /// Hide the constructor.  Only way to constuct is from the getConfigManager() methods
        /// </summary>
        /// <param name="webApp">SPWebApplication</param>
        private TSPMWebConfigManager(SPWebApplication webApp)
        {
            this.webApp = webApp;
            // The read both fills the public fields and decides isDeployed: true when owned
            // entries exist or the item event receiver was found on any web, false otherwise.
            isDeployed = GetFromWebConfig();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Get the singleton instance of the config manager for this web application.
        /// </summary>
        /// <param name="webApp">The current SPWebApplication object</param>
        /// <returns>A singleton TSPMWebConfigManager instance for this web application</returns>
		public static TSPMWebConfigManager getConfigManager(SPWebApplication webApp)
		{
            // Instances are cached per web application Id for the life of the process. State read
            // in the constructor is not refreshed on later calls; the dictionary is read and filled
            // under its own lock.
            string id = webApp.Id.ToString();
            lock (_instances)
            {
                if (_instances.ContainsKey(id))
                {
                    return _instances[id];
                }
                else
                {
                    // Constructing a manager opens every site and web to look for receivers, and
                    // it does so while the lock is held, so concurrent first calls for other web
                    // applications wait for it.
                    TSPMWebConfigManager manager = new TSPMWebConfigManager(webApp);
                    _instances.Add(id, manager);
                    return manager;
                }
            }
		}

        /// <summary>
        /// Writes the configuration data to Web.config
        /// </summary>
        public void DeployConfig()
        {
            // Message is reset so the caller sees only errors from this run. webConfigUpdates is
            // cleared so entries from an earlier deploy are not staged again under new sequence
            // numbers.
            Message = null;
            webConfigUpdates.Clear();
            // DoModifications(false) only stages entries in the web application's modification
            // collection. Nothing reaches disk until Update saves the web application and
            // ApplyWebConfigModifications writes the changes to the Web.config files on the farm's
            // servers.
            if (DoModifications(false))
            {
                try
                {
                    TSPMTraceProvider.Trace("SharePoint Deployment", TraceLevel.Verbose, "Updating changes for Wep Application");
                    // The web application is saved before the apply step, so the stored
                    // modification collection already includes the new entries when the web
                    // service applies them.
                    webApp.Update();
                    TSPMTraceProvider.Trace("SharePoint Deployment", TraceLevel.Verbose, "Applying Web.config changes for Wep Application");
                    webApp.Farm.Services.GetValue<SPWebService>().ApplyWebConfigModifications();
                    // isDeployed is set only after both the save and the apply have returned
                    // without an exception.
                    isDeployed = true;
                    TSPMTraceProvider.Trace("SharePoint Deployment", TraceLevel.Info, "Update of Web.config changes complete for Web Application " + webApp.Name + "(" + webApp.Id.ToString() + ")");
                
                }
                catch (Exception e)
                {
                    // isDeployed is cleared, so the receiver step below is skipped and
                    // CommitChanges will not act on this instance.
                    Message = "An Error occured Deploying the configuration.  Changes not saved.";
                    TSPMTraceProvider.Trace("SharePoint Deployment", TraceLevel.Error, "TSPMWebConfigManager.DeployConfig(): " + Message + " " + e.ToString());
                    isDeployed = false;
                }
            }
            else
            {
                isDeployed = false;
            }
            // Receivers are registered only after the Web.config changes are applied, and only
            // when the receiver is enabled. A failure on any web rolls everything back through
            // UndeployConfig, which also removes receivers that did register on other webs.
            if (isDeployed && enableItemEventReceiver)
            {
                if (!RegisterEventReceivers(webApp))
                {
                    TSPMTraceProvider.Trace("SharePoint Deployment", TraceLevel.Error, "TSPMWebConfigManager.DeployConfig(): Configuration failed.  Rolling back Web.config modifications and deregistering Item Event Receivers");
                    UndeployConfig();
                }
            }

        }

        /// <summary>
        /// Get the Config Manager state from the current Web.config file
        /// </summary>
        /// <returns>true on success, false on failure</returns>
        private bool GetFromWebConfig()
        {
            // hasConf becomes true when the receiver is found on any web or any owned modification
            // exists, and it becomes the constructor's isDeployed value. Fields that no stored
            // entry mentions keep their declared defaults.
            bool hasConf = false;
            Message=null;
            enableItemEventReceiver = false;
            // enableItemEventReceiver reflects whether a matching receiver definition exists on
            // any web, not any Web.config entry.
            enableItemEventReceiver = CheckRegisteredEventReceivers(webApp);
            if (enableItemEventReceiver)
            {
                hasConf = true;
            }

            // Only entries carrying the owner string that ModifyWebConfig stamps are read;
            // modifications belonging to other features are ignored.
            List<SPWebConfigModification> mods = new List<SPWebConfigModification>();
            foreach (SPWebConfigModification mod in webApp.WebConfigModifications)
            {
                if (mod.Owner.Equals("IBM.Taltavel.SecurityPolicyManager.MOSS.Deployer.FeatureReceiver"))
                {
                    mods.Add(mod);
                }
            }


            // When owned entries exist, the configuration counts as present even if none of them
            // parse cleanly, so isDeployed stays true in that case.
            if (mods.Count > 0)
            {
                // The HTTP module flag is cleared and set again only when its httpModules entry is
                // among the owned entries, so a deployment made with the module disabled reads
                // back as disabled.
                enableHTTPModule = false;
                foreach (SPWebConfigModification mod in mods)
                {
                    // Every owned entry is parsed, including bare sections, which give an empty
                    // dictionary. A Value that is not well-formed XML throws here, and the
                    // exception propagates out of the constructor.
                    Dictionary<string, string> attrs = GetXMLAttributes(mod.Value);
                    if (mod.Name.Equals("add[@name='AuthzModule'][@type='IBM.Taltavel.SecurityPolicyManager.MOSS.HttpModule.AuthzHttpModule, IBM.Taltavel.SecurityPolicyManager.MOSS.HttpModule, Version=1.0.02.0, Culture=neutral, PublicKeyToken=9286aa7f80eb3d6b']"))
                    {
                        enableHTTPModule = true;
                    }

                    // The endpoint address is the only stored place for host, port and protocol,
                    // so they are recovered by splitting the URL that BuildRTSSUrl built.
                    if (mod.Name.Equals("endpoint[@name='AuthzServiceSOAP']"))
                    {
                        string address = null;
                        attrs.TryGetValue("address", out address);
                        if (address != null)
                        {
                            try
                            {
                                string[] vals = address.Split(new string[] { ":", "//", "/" }, 4, StringSplitOptions.RemoveEmptyEntries);
                                // Only an 'http' scheme clears enableTransportSSL; any other
                                // scheme leaves the field at its current value, which is true by
                                // default.
                                if (vals[0].Equals(PROTOCOL_HTTP))
                                {
                                    enableTransportSSL = false;
                                }
                                Host = vals[1];
                                Port = int.Parse(vals[2]);
                            }
                            catch (Exception)
                            {
                                Host = "";
                                Port = 0;
                                Message = CONFIG_READ_ERROR;
                            }
                        }
                    }
                    else if (mod.Name.Equals("ActiveDirectory"))
                    {
                        // The handler's element name alone identifies the handler type. If more
                        // than one handler element is owned, the last one enumerated wins.
                        SubjectHandler = ACTIVE_DIRECTORY_HANDLER;
                        try
                        {
                            // If the stored element has no BaseDN attribute, TryGetValue writes
                            // null into the field, replacing its previous value.
                            attrs.TryGetValue("BaseDN", out ActiveDirectoryBaseDN);
                        }
                        catch (Exception)
                        {
                            Message = CONFIG_READ_ERROR;
                        }
                    }
                    else if (mod.Name.Equals("WindowsLocal"))
                    {
                        SubjectHandler = WINDOWS_LOCAL_HANDLER;
                    }
                    else if (mod.Name.Equals("RolePrincipal"))
                    {
                        SubjectHandler = ROLE_PRINCIPAL_HANDLER;
                    }
                    else if (mod.Path.Equals("configuration/system.diagnostics/switches") && mod.Name.Equals("add[@name='SharePoint PEP HTTP Module']"))
                    {
                        try
                        {
                            // The switches path is checked as well as the name because the
                            // sharedListeners entries use the same add[@name=...] names and would
                            // otherwise match here.
                            string logLevel = null;
                            attrs.TryGetValue("value", out logLevel);
                            // A missing or empty value attribute falls back to the default level
                            // rather than leaving an empty switch value.
                            if (String.IsNullOrEmpty(logLevel))
                            {
                                HTTPModuleLoggingLevel = DEFAULT_LOG_LEVEL;
                            }
                            else
                            {
                                HTTPModuleLoggingLevel = logLevel;
                            }
                        }
                        catch (Exception)
                        {
                            Message = CONFIG_READ_ERROR;
                        }
                    }
                    else if (mod.Path.Equals("configuration/system.diagnostics/switches") && mod.Name.Equals("add[@name='SharePoint PEP Item Event Receiver']"))
                    {
                        try
                        {
                            string logLevel = null;
                            attrs.TryGetValue("value", out logLevel);
                            if (String.IsNullOrEmpty(logLevel))
                            {
                                ItemEventReceiverLoggingLevel = DEFAULT_LOG_LEVEL;
                            }
                            else
                            {
                                ItemEventReceiverLoggingLevel = logLevel;
                            }
                        }
                        catch (Exception)
                        {
                            Message = CONFIG_READ_ERROR;
                        }
                    }
                    else if (mod.Name.Equals("servicePointManager"))
                    {
                        try
                        {
                            string checkCertName = null;
                            attrs.TryGetValue("checkCertificateName", out checkCertName);
                            if (checkCertName != null)
                            {
                                // The stored attributes say whether to check, so the ignore flags
                                // are their negation: checkCertificateName='False' parses to false
                                // and sets ignoreCertificateNameCheck to true. A
                                // servicePointManager element with no attributes leaves both flags
                                // unchanged.
                                ignoreCertificateNameCheck = !System.Boolean.Parse(checkCertName);
                            }
                            string checkCertRevoc = null;
                            attrs.TryGetValue("checkCertificateRevocationList", out checkCertRevoc);
                            if (checkCertRevoc != null)
                            {
                                ignoreCertificateRevocationListCheck = !System.Boolean.Parse(checkCertRevoc);
                            }

                        }
                        catch (Exception)
                        {
                            Message = CONFIG_READ_ERROR;
                        }
                    }
                    else if (mod.Name.Equals("clientCertificate"))
                    {
                        try
                        {
                            // Each TryGetValue writes null into its field when the attribute is
                            // absent. The bare '<clientCertificate />' written when client
                            // certificates are off therefore nulls all four fields, and the check
                            // after the loop restores the three store defaults.
                            attrs.TryGetValue("findValue", out clientCertFindValue);
                            attrs.TryGetValue("storeLocation", out clientCertFindStoreLocation);
                            attrs.TryGetValue("storeName", out clientCertFindStoreName);
                            attrs.TryGetValue("x509FindType", out clientCertFindType);
                        }
                        catch (Exception)
                        {
                            // If reading fails, the store settings fall back to defaults while
                            // clientCertFindValue keeps whatever was already written to it.
                            clientCertFindStoreLocation = DEFAULT_CLIENTCERT_FINDSTORELOCATION;
                            clientCertFindStoreName = DEFAULT_CLIENTCERT_FINDSTORENAME;
                            clientCertFindType = DEFAULT_CLIENTCERT_FINDTYPE;
                            Message = CONFIG_READ_ERROR;
                        }

                    }
                    else if (mod.Name.Equals("transport"))
                    {
                        try
                        {
                            string clientCredType = null;
                            attrs.TryGetValue("clientCredentialType", out clientCredType);
                            if (clientCredType != null)
                            {
                                // Only the value 'certificate', compared case-insensitively, turns
                                // client certificate authentication on. 'None' turns it off and
                                // resets the store settings to defaults.
                                enableClientCertAuthentication = clientCredType.ToLowerInvariant().Equals("certificate");
                                if (!enableClientCertAuthentication)
                                {
                                    clientCertFindStoreLocation = DEFAULT_CLIENTCERT_FINDSTORELOCATION;
                                    clientCertFindStoreName = DEFAULT_CLIENTCERT_FINDSTORENAME;
                                    clientCertFindType = DEFAULT_CLIENTCERT_FINDTYPE;
                                }
                            }
                            else
                            {
                                // The '<transport />' written for plain HTTP has no
                                // clientCredentialType, so this branch resets the store settings
                                // and leaves enableClientCertAuthentication at its current value.
                                clientCertFindStoreLocation = DEFAULT_CLIENTCERT_FINDSTORELOCATION;
                                clientCertFindStoreName = DEFAULT_CLIENTCERT_FINDSTORENAME;
                                clientCertFindType = DEFAULT_CLIENTCERT_FINDTYPE;
                            }
                        }
                        catch (Exception)
                        {
                            Message = CONFIG_READ_ERROR;
                        }
                    }
                }
                // The store location acts as the marker for the whole group. When it is null or
                // empty after all entries are read, all three store settings return to defaults,
                // while clientCertFindValue is left as read.
                if (String.IsNullOrEmpty(clientCertFindStoreLocation))
                {
                    clientCertFindStoreLocation = DEFAULT_CLIENTCERT_FINDSTORELOCATION;
                    clientCertFindStoreName = DEFAULT_CLIENTCERT_FINDSTORENAME;
                    clientCertFindType = DEFAULT_CLIENTCERT_FINDTYPE;
                }
                hasConf = true;
            }
            // The trace records only the generic read error text, the same text Message holds for
            // the caller.
            if (!String.IsNullOrEmpty(Message))
            {
                TSPMTraceProvider.Trace("SharePoint Deployment", TraceLevel.Warning, "TSPMWebConfigManager.GetFromWebConfig(): " + CONFIG_READ_ERROR);
            }
            // With nothing owned and no receivers found, the web application is treated as never
            // deployed, and both components default to enabled for the first deployment.
            if (!hasConf)
            {
                enableHTTPModule = true;
                enableItemEventReceiver = true;
            }


            return hasConf;
        }

       /// <summary>
       /// Parses an XML string and returns a dictionary of all the naems and values of the attributes, provided the root element of the 
       /// XML passed in has attributes
       /// </summary>
       /// <param name="webConfigXML">The xml of the element whose attributes we are looking for</param>
       /// <returns>A keyed dictionary of name value pairs of the attributes.  Will be empty if no attributes are found.</returns>
        private Dictionary<string, string> GetXMLAttributes(string webConfigXML)
        {
            XmlDocument doc = new XmlDocument();
            // Setting XmlResolver to null before loading stops the parser from resolving any
            // external DTD or entity referenced in the stored value.
            doc.XmlResolver = null;
            doc.InnerXml = webConfigXML;
            XmlElement elem = doc.DocumentElement;
            // Only the root element's attributes are returned; attributes on children, such as
            // those inside the source entries' listeners, are ignored. Well-formed XML cannot
            // repeat an attribute name on one element, so Add does not meet duplicate keys.
            XmlAttributeCollection coll = elem.Attributes;
            Dictionary<string, string> vals = new Dictionary<string, string>();
            foreach (XmlAttribute attr in coll)
            {
                vals.Add(attr.Name, attr.Value);
            }
            return vals;
        }


        private string BuildRTSSUrl(string protocol, string host, string port, string path)
        {
            StringBuilder s = new StringBuilder();
            s.Append(protocol);
            s.Append(PROTOCOL_HOST_SEPARATOR);
            s.Append(host);
            s.Append(COLON);
            s.Append(port);
            s.Append(path);
            return s.ToString();
        }
        
        /// <summary>
        /// Removes all TSPM related configuration data from Web.config
        /// </summary>
        public void UndeployConfig()
        {
            // Receivers are removed first, whether or not any Web.config entries exist, so a
            // configuration made only of receivers is also cleared.
            DeRegisterEventReceivers(webApp);
            // Owned entries are copied to a separate list before removal, because removing from
            // the collection while enumerating it would invalidate the enumerator.
            List<SPWebConfigModification> mods = new List<SPWebConfigModification>();
            foreach (SPWebConfigModification mod in webApp.WebConfigModifications)
            {
                if (mod.Owner.Equals("IBM.Taltavel.SecurityPolicyManager.MOSS.Deployer.FeatureReceiver"))
                {
                    mods.Add(mod);
                }
            }

            if (mods.Count > 0)
            {
                foreach (SPWebConfigModification mod in mods)
                {
                    TSPMTraceProvider.Trace("SharePoint Deployment", TraceLevel.Verbose, "Removing " + mod.Name + " for Web Application " + webApp.Name + "(" + webApp.Id.ToString() + ")");
                    webApp.WebConfigModifications.Remove(mod);
                }
                // The removals are saved and then applied to the farm's Web.config files, the same
                // two steps DeployConfig uses for additions.
                webApp.Update();
                webApp.Farm.Services.GetValue<SPWebService>().ApplyWebConfigModifications();
                // isDeployed is cleared only when entries were removed; when none are found it
                // keeps its current value.
                isDeployed = false;
            }
            else
            {
                TSPMTraceProvider.Trace("SharePoint Deployment", TraceLevel.Verbose, "No existing Web.config changes for Web Application " + webApp.Name + "(" + webApp.Id.ToString() + ")");
            }

                TSPMTraceProvider.Trace("SharePoint Deployment", TraceLevel.Info, "Removal of Web.config changes complete for Web Application " + webApp.Name + "(" + webApp.Id.ToString() + ")");

        }

        /// <summary>
        /// Performs the actual updates to Web.config, or if the removeModification parameter is true,
        /// performs the deletion of existing modifications
        /// </summary>
        /// <param name="removeModification">Removes rather than adding modifications, if true.</param>
        /// <returns>true on success, false on failure</returns>
        private bool DoModifications(bool removeModification)
        {
            // The whole list is rebuilt from the current public fields on every call, and each
            // entry is then turned into a modification and staged in the web application's
            // collection. Any exception while building or staging is traced, every owned entry is
            // dropped from the collection, and false is returned.
            bool success = false;
            uint sequence = 0;
            try
            {
                // The HTTP module registration is added only when enabled, and GetFromWebConfig
                // reads the flag back from the presence of this exact name.
                if (enableHTTPModule)
                {
                    webConfigUpdates.Add(new WebConfigUpdateEntry("add[@name='AuthzModule'][@type='IBM.Taltavel.SecurityPolicyManager.MOSS.HttpModule.AuthzHttpModule, IBM.Taltavel.SecurityPolicyManager.MOSS.HttpModule, Version=1.0.02.0, Culture=neutral, PublicKeyToken=9286aa7f80eb3d6b']",
                                                              "configuration/system.web/httpModules",
                                                              "<add name='AuthzModule' type='IBM.Taltavel.SecurityPolicyManager.MOSS.HttpModule.AuthzHttpModule, IBM.Taltavel.SecurityPolicyManager.MOSS.HttpModule, Version=1.0.02.0, Culture=neutral, PublicKeyToken=9286aa7f80eb3d6b' />",
                                                              SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode));
                }
                // The custom configuration section type is declared first; then come the
                // RTSS.AuthorizationClient element that uses it and its EndpointConfiguration
                // child.
                webConfigUpdates.Add(new WebConfigUpdateEntry("section[@name='RTSS.AuthorizationClient']",
                                                              "configuration/configSections",
                                                              "<section name='RTSS.AuthorizationClient' type='IBM.Taltavel.SecurityPolicyManager.RTSS.AuthzClientConfigSection, IBM.Taltavel.SecurityPolicyManager.RTSS.Client, Version=1.0.02.0, Culture=neutral, PublicKeyToken=9286aa7f80eb3d6b' />",
                                                              SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode));
                webConfigUpdates.Add(new WebConfigUpdateEntry("RTSS.AuthorizationClient",
                                                              "configuration",
                                                              "<RTSS.AuthorizationClient />",
                                                              SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode));
                webConfigUpdates.Add(new WebConfigUpdateEntry("EndpointConfiguration[@Name='AuthzServiceSOAP']",
                                                              "configuration/RTSS.AuthorizationClient",
                                                              "<EndpointConfiguration Name='AuthzServiceSOAP' />",
                                                              SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode));
                // The service client settings are built top down: system.serviceModel, then
                // bindings, basicHttpBinding and the named binding. Each entry's Path therefore
                // already exists when it is applied in sequence order.
                webConfigUpdates.Add(new WebConfigUpdateEntry("system.serviceModel",
                                                              "configuration",
                                                              "<system.serviceModel />",
                                                              SPWebConfigModification.SPWebConfigModificationType.EnsureSection));
                webConfigUpdates.Add(new WebConfigUpdateEntry("bindings",
                                                              "configuration/system.serviceModel",
                                                              "<bindings />",
                                                              SPWebConfigModification.SPWebConfigModificationType.EnsureSection));
                webConfigUpdates.Add(new WebConfigUpdateEntry("basicHttpBinding",
                                                              "configuration/system.serviceModel/bindings",
                                                              "<basicHttpBinding />",
                                                              SPWebConfigModification.SPWebConfigModificationType.EnsureSection));
                webConfigUpdates.Add(new WebConfigUpdateEntry("binding[@name='AuthzServiceSOAP']",
                                              "configuration/system.serviceModel/bindings/basicHttpBinding",
                                                              "<binding name='AuthzServiceSOAP' />",
                                                              SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode));
                webConfigUpdates.Add(new WebConfigUpdateEntry("client",
                                                              "configuration/system.serviceModel",
                                                              "<client />",
                                                              SPWebConfigModification.SPWebConfigModificationType.EnsureSection));
                webConfigUpdates.Add(new WebConfigUpdateEntry("endpoint[@name='AuthzServiceSOAP']",
                                                              "configuration/system.serviceModel/client",
                                                              "<endpoint address='" +
                                                                    BuildRTSSUrl(enableTransportSSL ? PROTOCOL_HTTPS : PROTOCOL_HTTP, SecurityElement.Escape(Host), Port.ToString(), "/rtss/authz/services/AuthzService") +
                                                                    "' binding='basicHttpBinding' " +
                                                                    "bindingConfiguration='AuthzServiceSOAP' " +
                                                                    "behaviorConfiguration='AuthzServiceSOAP' " +
                                                                    "contract='AuthzService' " +
                                                                    "name='AuthzServiceSOAP' />",
                                                              SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode));

                // SSL with client certificates writes clientCredentialType='Certificate', and SSL
                // without them writes 'None'. No SSL writes security mode 'None' with a bare
                // transport element. GetFromWebConfig reads the client certificate flag back from
                // this transport element.
                if (enableTransportSSL)
                {
                    webConfigUpdates.Add(new WebConfigUpdateEntry("security",
                        "configuration/system.serviceModel/bindings/basicHttpBinding/binding[@name='AuthzServiceSOAP']",
                                                                  "<security mode='Transport' />",
                                                                  SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode));

                    if (enableClientCertAuthentication)
                    {
                        webConfigUpdates.Add(new WebConfigUpdateEntry("transport",
                            "configuration/system.serviceModel/bindings/basicHttpBinding/binding[@name='AuthzServiceSOAP']/security",
                                                        "<transport clientCredentialType='Certificate' />",
                                                        SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode));
                    }
                    else
                    {
                        webConfigUpdates.Add(new WebConfigUpdateEntry("transport",
                            "configuration/system.serviceModel/bindings/basicHttpBinding/binding[@name='AuthzServiceSOAP']/security",
                                                        "<transport clientCredentialType='None' />",
                                                        SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode));
                    }
                }
                else
                {
                    webConfigUpdates.Add(new WebConfigUpdateEntry("security",
                       "configuration/system.serviceModel/bindings/basicHttpBinding/binding[@name='AuthzServiceSOAP']",
                                                                 "<security mode='None' />",
                                                                 SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode));
                    webConfigUpdates.Add(new WebConfigUpdateEntry("transport",
                        "configuration/system.serviceModel/bindings/basicHttpBinding/binding[@name='AuthzServiceSOAP']/security",
                                                    "<transport />",
                                                    SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode));
                }

                webConfigUpdates.Add(new WebConfigUpdateEntry("behaviors",
                                                              "configuration/system.serviceModel",
                                                              "<behaviors />",
                                                              SPWebConfigModification.SPWebConfigModificationType.EnsureSection));
                webConfigUpdates.Add(new WebConfigUpdateEntry("endpointBehaviors",
                                                              "configuration/system.serviceModel/behaviors",
                                                              "<endpointBehaviors />",
                                                              SPWebConfigModification.SPWebConfigModificationType.EnsureSection));
                webConfigUpdates.Add(new WebConfigUpdateEntry("behavior[@name='AuthzServiceSOAP']",
                                                              "configuration/system.serviceModel/behaviors/endpointBehaviors",
                                                              "<behavior name='AuthzServiceSOAP' />",
                                                              SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode));
                // The behavior and clientCredentials chain is always written; only the attributes
                // of the clientCertificate child vary.
                webConfigUpdates.Add(new WebConfigUpdateEntry("clientCredentials",
                                                              "configuration/system.serviceModel/behaviors/endpointBehaviors/behavior[@name='AuthzServiceSOAP']",
                                                              "<clientCredentials />",
                                                              SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode));
                // Certificate lookup attributes are written only when both SSL and client
                // certificates are enabled. Otherwise the bare element is written, which reads
                // back as null lookup fields and restored store defaults.
                if (enableTransportSSL && enableClientCertAuthentication)
                {
                    webConfigUpdates.Add(new WebConfigUpdateEntry("clientCertificate",
                        "configuration/system.serviceModel/behaviors/endpointBehaviors/behavior[@name='AuthzServiceSOAP']/clientCredentials",
                                                            "<clientCertificate findValue='" + SecurityElement.Escape(clientCertFindValue) + 
                                                                  "' storeLocation='" + SecurityElement.Escape(clientCertFindStoreLocation) + 
                                                                  "' storeName='" + SecurityElement.Escape(clientCertFindStoreName) + 
                                                                  "' x509FindType='" + SecurityElement.Escape(clientCertFindType) + 
                                                                  "' />",
                                                              SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode));
                }
                else
                {
                    webConfigUpdates.Add(new WebConfigUpdateEntry("clientCertificate",
                        "configuration/system.serviceModel/behaviors/endpointBehaviors/behavior[@name='AuthzServiceSOAP']/clientCredentials",
                                                            "<clientCertificate />",
                                                            SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode));
                }
                webConfigUpdates.Add(new WebConfigUpdateEntry("system.net",
                                                              "configuration",
                                                              "<system.net />",
                                                              SPWebConfigModification.SPWebConfigModificationType.EnsureSection));
                webConfigUpdates.Add(new WebConfigUpdateEntry("settings",
                                                              "configuration/system.net",
                                                              "<settings />",
                                                              SPWebConfigModification.SPWebConfigModificationType.EnsureSection));
                // servicePointManager carries check attributes only when SSL is on and at least
                // one check is ignored, with the bools written as 'True' or 'False'. For example,
                // ignoring only the name check writes checkCertificateName='False'
                // checkCertificateRevocationList='True'. Every other case writes a bare element.
                if (ignoreCertificateNameCheck || ignoreCertificateRevocationListCheck)
                {
                    if (enableTransportSSL)
                    {
                        webConfigUpdates.Add(new WebConfigUpdateEntry("servicePointManager",
                                                                 "configuration/system.net/settings",
                                                                 "<servicePointManager checkCertificateName='" + (!ignoreCertificateNameCheck) + 
                                                                      "' checkCertificateRevocationList='" + (!ignoreCertificateRevocationListCheck) + 
                                                                      "' />",
                                                                      SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode));
                    }
                    else
                    {
                        webConfigUpdates.Add(new WebConfigUpdateEntry("servicePointManager",
                                                                 "configuration/system.net/settings",
                                                                 "<servicePointManager />",
                                                                 SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode));
                    }

                }
                else
                {
                    webConfigUpdates.Add(new WebConfigUpdateEntry("servicePointManager",
                                                                 "configuration/system.net/settings",
                                                                 "<servicePointManager />",
                                                                 SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode));
                }

                // Sources, switches and shared listeners are each added per enabled component.
                // Each source names a switch and a shared listener with its own name, so all three
                // entries for a component are written under the same flag.
                webConfigUpdates.Add(new WebConfigUpdateEntry("system.diagnostics",
                                                              "configuration",
                                                              "<system.diagnostics />",
                                                              SPWebConfigModification.SPWebConfigModificationType.EnsureSection));
                webConfigUpdates.Add(new WebConfigUpdateEntry("sources",
                                                              "configuration/system.diagnostics",
                                                              "<sources />",
                                                              SPWebConfigModification.SPWebConfigModificationType.EnsureSection));
                if (enableHTTPModule)
                {
                    webConfigUpdates.Add(new WebConfigUpdateEntry("source[@name='SharePoint PEP HTTP Module']",
                                                                  "configuration/system.diagnostics/sources",
                                                                  "<source name='SharePoint PEP HTTP Module' switchName='SharePoint PEP HTTP Module'  switchType='System.Diagnostics.SourceSwitch'><listeners><add name='SharePoint PEP HTTP Module' /><remove name='Default' /></listeners></source>",
                                                                  SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode));
                }
                if (enableItemEventReceiver)
                {
                    webConfigUpdates.Add(new WebConfigUpdateEntry("source[@name='SharePoint PEP Item Event Receiver']",
                                                                  "configuration/system.diagnostics/sources",
                                                                  "<source name='SharePoint PEP Item Event Receiver' switchName='SharePoint PEP Item Event Receiver'  switchType='System.Diagnostics.SourceSwitch'><listeners><add name='SharePoint PEP Item Event Receiver' /><remove name='Default' /></listeners></source>",
                                                                  SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode));
                }

                webConfigUpdates.Add(new WebConfigUpdateEntry("switches",
                                                              "configuration/system.diagnostics",
                                                              "<switches />",
                                                              SPWebConfigModification.SPWebConfigModificationType.EnsureSection));
                if (enableHTTPModule)
                {
                    // The logging level strings are inserted as they are. GetFromWebConfig reads
                    // them back from these entries by matching both path and name.
                    webConfigUpdates.Add(new WebConfigUpdateEntry("add[@name='SharePoint PEP HTTP Module']",
                                                                  "configuration/system.diagnostics/switches",
                                                                  "<add name='SharePoint PEP HTTP Module' value='" + HTTPModuleLoggingLevel + "' />",
                                                                  SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode));
                }
                if (enableItemEventReceiver)
                {
                    webConfigUpdates.Add(new WebConfigUpdateEntry("add[@name='SharePoint PEP Item Event Receiver']",
                                                                  "configuration/system.diagnostics/switches",
                                                                  "<add name='SharePoint PEP Item Event Receiver' value='" + ItemEventReceiverLoggingLevel + "' />",
                                                                  SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode));
                }

                webConfigUpdates.Add(new WebConfigUpdateEntry("sharedListeners",
                                                              "configuration/system.diagnostics",
                                                              "<sharedListeners />",
                                                              SPWebConfigModification.SPWebConfigModificationType.EnsureSection));
                if (enableHTTPModule)
                {
                    webConfigUpdates.Add(new WebConfigUpdateEntry("add[@name='SharePoint PEP HTTP Module']",
                                                                  "configuration/system.diagnostics/sharedListeners",
                                                                  "<add name='SharePoint PEP HTTP Module' type='System.Diagnostics.EventLogTraceListener' initializeData='SharePoint PEP HTTP Module' />",
                                                                  SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode));
                }
                if (enableItemEventReceiver)
                {
                    webConfigUpdates.Add(new WebConfigUpdateEntry("add[@name='SharePoint PEP Item Event Receiver']",
                                                                  "configuration/system.diagnostics/sharedListeners",
                                                                  "<add name='SharePoint PEP Item Event Receiver' type='System.Diagnostics.EventLogTraceListener' initializeData='SharePoint PEP Item Event Receiver' />",
                                                                  SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode));
                }
                // The SubjectHandler element is always written. A SubjectHandler value other than
                // 1, 2 or 3 matches no case and leaves it without a handler child, which
                // GetFromWebConfig reads back as the default handler.
                webConfigUpdates.Add(new WebConfigUpdateEntry("SubjectHandler",
                                                              "configuration/RTSS.AuthorizationClient",
                                                              "<SubjectHandler />",
                                                              SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode));
                switch (SubjectHandler)
                {
                    case WINDOWS_LOCAL_HANDLER:
                        {
                            webConfigUpdates.Add(new WebConfigUpdateEntry("WindowsLocal",
                                                                          "configuration/RTSS.AuthorizationClient/SubjectHandler",
                                                                          "<WindowsLocal />",
                                                                          SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode));
                            break;
                        }

                    case ACTIVE_DIRECTORY_HANDLER:
                        {
                            // The Active Directory handler is the only one with a setting, and its
                            // BaseDN is escaped for the single-quoted attribute.
                            webConfigUpdates.Add(new WebConfigUpdateEntry("ActiveDirectory",
                            "configuration/RTSS.AuthorizationClient/SubjectHandler",
                                                                          "<ActiveDirectory BaseDN='" + SecurityElement.Escape(ActiveDirectoryBaseDN) + "' />",
                                                                          SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode));
                            break;
                        }
                    case ROLE_PRINCIPAL_HANDLER:
                        {
                            webConfigUpdates.Add(new WebConfigUpdateEntry("RolePrincipal",
                            "configuration/RTSS.AuthorizationClient/SubjectHandler",
                                                                          "<RolePrincipal />",
                                                                          SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode));
                            break;
                        }
                }
                // When removing, entries are processed in reverse so that children are handled
                // before their parents.
                if (removeModification)
                {
                    webConfigUpdates.Reverse();
                }
                // Sequence numbers start at 0 in list order, and modifications are applied in
                // ascending Sequence, which is why the list is built parent first. For example,
                // the system.serviceModel section gets a lower number than the binding placed
                // under it.
                sequence = 0;
                foreach (WebConfigUpdateEntry entry in webConfigUpdates)
                {
                    ModifyWebConfig(entry, sequence, removeModification);
                    sequence++;
                }
                success = true;
            }
            catch (Exception e)
            {
                TSPMTraceProvider.Trace("SharePoint Deployment", TraceLevel.Error, "TSPMWebConfigManager.DoModifications(): " + e.ToString());
                // Entries staged before the failure are removed from the in-memory collection
                // only, and DeployConfig does not call Update after a false return.
                List<SPWebConfigModification> mods = new List<SPWebConfigModification>();
                foreach (SPWebConfigModification mod in webApp.WebConfigModifications)
                {
                    if (mod.Owner.Equals("IBM.Taltavel.SecurityPolicyManager.MOSS.Deployer.FeatureReceiver"))
                    {
                        mods.Add(mod);
                    }
                }
                if (mods.Count > 0)
                {
                    foreach (SPWebConfigModification mod in mods)
                    {
                        webApp.WebConfigModifications.Remove(mod);
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Commit changes to the configuration file.
        /// </summary>
		public void CommitChanges()
        {
            // Only an existing deployment is refreshed; while nothing is deployed, field changes
            // stay in memory until DeployConfig is called. The undeploy pass removes every owned
            // entry and receiver, so entries the current flags no longer produce do not linger,
            // and the deploy pass then rebuilds from the fields.
            if (isDeployed)
            {
                //Register the new updates
                TSPMTraceProvider.Trace("SharePoint Deployment", TraceLevel.Info, "Updating existing configuration for Web Application " + webApp.Name + "("+webApp.Id.ToString()+")");
                UndeployConfig();
                DeployConfig();
            }
        }

        /// <summary>
        /// Perform the lower level modifications to the Web.config file
        /// </summary>
        /// <param name="update">The modification to make or remove</param>
        /// <param name="sequence">The unique priority sequence number for the modifications</param>
        /// <param name="removeModification">Remove modifications if true, otherwise add them</param>
        private void ModifyWebConfig(WebConfigUpdateEntry update, uint sequence, bool removeModification)
        {
            TSPMTraceProvider.Trace("SharePoint Deployment", TraceLevel.Verbose, "TSPMWebConfigManager.ModifyWebConfig(): Adding " + update.Name + " to path: " + update.Path + " with value: " + update.Value);

            // Every entry is stamped with the same owner string. That is how GetFromWebConfig,
            // UndeployConfig and the error path in DoModifications find this class's entries among
            // those of other features.
            SPWebConfigModification mod = new SPWebConfigModification();
            mod.Path = update.Path;
            mod.Name = update.Name;
            mod.Sequence = sequence;
            mod.Owner = "IBM.Taltavel.SecurityPolicyManager.MOSS.Deployer.FeatureReceiver";
            mod.Type = update.Type;
            mod.Value = update.Value;
            if (removeModification)
            {
                webApp.WebConfigModifications.Remove(mod);
            }
            else
            {
                webApp.WebConfigModifications.Add(mod);
            }
        }
        /// <summary>
        /// Register the item event receivers on all sites and subwebs of the web application
        /// </summary>
        /// <param name="webApp">The current SPWebApplication object</param>
        /// <returns>true if successful, false if not</returns>
        private bool RegisterEventReceivers(SPWebApplication webApp)
        {
            // Walks every site collection and every web in it. A failure on one web is traced and
            // makes the result false, but the walk continues with the next web.
            bool success = true;
            //Iterate sites and subwebs
            foreach (SPSite site in webApp.Sites)
            {
                foreach (SPWeb web in site.AllWebs)
                {
                    try
                    {
                        bool register=false;
                        SPEventReceiverDefinitionCollection webEventReceiverDef = web.EventReceivers;
                        if (webEventReceiverDef != null)
                        {
                            // A single definition with the receiver's assembly and class counts as
                            // registered, so such a web is skipped even if only some event types
                            // are present. Otherwise all nine event types are added, each pointing
                            // at the same class.
                            bool hasReceivers = false;
                            if (webEventReceiverDef.Count > 0)
                            {
                                foreach (SPEventReceiverDefinition def in webEventReceiverDef)
                                {
                                    if (def.Assembly.Equals("IBM.Taltavel.SecurityPolicyManager.MOSS.EventReceiver, Version=1.0.02.0, Culture=neutral, PublicKeyToken=9286aa7f80eb3d6b")
                                        && def.Class.Equals("IBM.Taltavel.SecurityPolicyManager.MOSS.EventReceiver.ItemEventReceiver"))
                                    {
                                        hasReceivers = true;
                                    }
                                }
                            }
                            if (!hasReceivers)
                            {
                                TSPMTraceProvider.Trace("SharePoint Deployment", TraceLevel.Verbose, "Registering TSPM Item Event Receivers on " + web.Title);
                                webEventReceiverDef.Add(SPEventReceiverType.ItemAdding,
                                    "IBM.Taltavel.SecurityPolicyManager.MOSS.EventReceiver, Version=1.0.02.0, Culture=neutral, PublicKeyToken=9286aa7f80eb3d6b",
                                    "IBM.Taltavel.SecurityPolicyManager.MOSS.EventReceiver.ItemEventReceiver");
                                TSPMTraceProvider.Trace("SharePoint Deployment", TraceLevel.Verbose, "Registered ItemAdding receiver on " + web.Title);
                                webEventReceiverDef.Add(SPEventReceiverType.ItemAttachmentAdding,
                                    "IBM.Taltavel.SecurityPolicyManager.MOSS.EventReceiver, Version=1.0.02.0, Culture=neutral, PublicKeyToken=9286aa7f80eb3d6b",
                                    "IBM.Taltavel.SecurityPolicyManager.MOSS.EventReceiver.ItemEventReceiver");
                                TSPMTraceProvider.Trace("SharePoint Deployment", TraceLevel.Verbose, "Registered ItemAttachmentAdding receiver on " + web.Title);
                                webEventReceiverDef.Add(SPEventReceiverType.ItemAttachmentDeleting,
                                    "IBM.Taltavel.SecurityPolicyManager.MOSS.EventReceiver, Version=1.0.02.0, Culture=neutral, PublicKeyToken=9286aa7f80eb3d6b",
                                    "IBM.Taltavel.SecurityPolicyManager.MOSS.EventReceiver.ItemEventReceiver");
                                TSPMTraceProvider.Trace("SharePoint Deployment", TraceLevel.Verbose, "Registered ItemAttachmentDeleting receiver on " + web.Title);
                                webEventReceiverDef.Add(SPEventReceiverType.ItemCheckingIn,
                                    "IBM.Taltavel.SecurityPolicyManager.MOSS.EventReceiver, Version=1.0.02.0, Culture=neutral, PublicKeyToken=9286aa7f80eb3d6b",
                                    "IBM.Taltavel.SecurityPolicyManager.MOSS.EventReceiver.ItemEventReceiver");
                                TSPMTraceProvider.Trace("SharePoint Deployment", TraceLevel.Verbose, "Registered ItemCheckingIn receiver on " + web.Title);
                                webEventReceiverDef.Add(SPEventReceiverType.ItemCheckingOut,
                                    "IBM.Taltavel.SecurityPolicyManager.MOSS.EventReceiver, Version=1.0.02.0, Culture=neutral, PublicKeyToken=9286aa7f80eb3d6b",
                                    "IBM.Taltavel.SecurityPolicyManager.MOSS.EventReceiver.ItemEventReceiver");
                                TSPMTraceProvider.Trace("SharePoint Deployment", TraceLevel.Verbose, "Registered ItemCheckingOut receiver on " + web.Title);
                                webEventReceiverDef.Add(SPEventReceiverType.ItemDeleting,
                                    "IBM.Taltavel.SecurityPolicyManager.MOSS.EventReceiver, Version=1.0.02.0, Culture=neutral, PublicKeyToken=9286aa7f80eb3d6b",
                                    "IBM.Taltavel.SecurityPolicyManager.MOSS.EventReceiver.ItemEventReceiver");
                                TSPMTraceProvider.Trace("SharePoint Deployment", TraceLevel.Verbose, "Registered ItemDeleting receiver on " + web.Title);
                                webEventReceiverDef.Add(SPEventReceiverType.ItemFileMoving,
                                    "IBM.Taltavel.SecurityPolicyManager.MOSS.EventReceiver, Version=1.0.02.0, Culture=neutral, PublicKeyToken=9286aa7f80eb3d6b",
                                    "IBM.Taltavel.SecurityPolicyManager.MOSS.EventReceiver.ItemEventReceiver");
                                TSPMTraceProvider.Trace("SharePoint Deployment", TraceLevel.Verbose, "Registered ItemFileMoving receiver on " + web.Title);
                                webEventReceiverDef.Add(SPEventReceiverType.ItemUncheckingOut,
                                    "IBM.Taltavel.SecurityPolicyManager.MOSS.EventReceiver, Version=1.0.02.0, Culture=neutral, PublicKeyToken=9286aa7f80eb3d6b",
                                    "IBM.Taltavel.SecurityPolicyManager.MOSS.EventReceiver.ItemEventReceiver");
                                TSPMTraceProvider.Trace("SharePoint Deployment", TraceLevel.Verbose, "Registered ItemUncheckingOut receiver on " + web.Title);
                                webEventReceiverDef.Add(SPEventReceiverType.ItemUpdating,
                                    "IBM.Taltavel.SecurityPolicyManager.MOSS.EventReceiver, Version=1.0.02.0, Culture=neutral, PublicKeyToken=9286aa7f80eb3d6b",
                                    "IBM.Taltavel.SecurityPolicyManager.MOSS.EventReceiver.ItemEventReceiver");
                                TSPMTraceProvider.Trace("SharePoint Deployment", TraceLevel.Verbose, "Registered ItemUpdating receiver on " + web.Title);
                                register=true;
                            }
                        }
                        else
                        {
                            TSPMTraceProvider.Trace("SharePoint Deployment", TraceLevel.Verbose, "Item Event Receivers already registered for on " + web.Title);
                        }
                        // web.Update is called only when definitions were added, so webs that
                        // already carry the receiver are not saved again.
                        if (register)
                        { 
                            web.Update(); 
                            TSPMTraceProvider.Trace("SharePoint Deployment", TraceLevel.Verbose, "Registration of Item Event Receivers complete for on " + web.Title);
                        }
                    }
                    catch (Exception e)
                    {
                        success = false;
                        TSPMTraceProvider.Trace(TSPMTraceProvider.DEPLOY, TraceLevel.Error, "FeatureReceiver.RegisterEventReceivers(): Exception - " + e.ToString());
                    }
                    finally
                    {
                        // Webs from AllWebs and sites from the Sites collection are opened objects
                        // that must be disposed. Each web is disposed in finally, even after an
                        // exception.
                        web.Dispose();
                    }
                }
                site.Dispose();
            }
            TSPMTraceProvider.Trace("SharePoint Deployment", TraceLevel.Info, "Registration of Item Event Receivers complete for Web Application " + webApp.Name+"("+webApp.Id.ToString()+")");
            return success;
        }


        /// <summary>
        /// Returns true when any web in any site has at least one matching definition. The walk
        /// does not stop at the first match, so every web is opened. An exception on a web is
        /// traced, and that web counts as not registered.
        /// </summary>
        private bool CheckRegisteredEventReceivers(SPWebApplication webApp)
        {
            TSPMTraceProvider.Trace("SharePoint Deployment", TraceLevel.Verbose, "Checking for registered Item Event Receivers for Web Application " + webApp.Name + "(" + webApp.Id.ToString() + ")");
            bool registered=false;
            //Iterate sites and subwebs
            foreach (SPSite site in webApp.Sites)
            {
                foreach (SPWeb web in site.AllWebs)
                {
                    try
                    {
                        SPEventReceiverDefinitionCollection webEventReceiverDef = web.EventReceivers;
                        if (webEventReceiverDef != null)
                        {
                            if (webEventReceiverDef.Count > 0)
                            {
                                foreach (SPEventReceiverDefinition def in webEventReceiverDef)
                                {
                                    if (def.Assembly.Equals("IBM.Taltavel.SecurityPolicyManager.MOSS.EventReceiver, Version=1.0.02.0, Culture=neutral, PublicKeyToken=9286aa7f80eb3d6b")
                                        && def.Class.Equals("IBM.Taltavel.SecurityPolicyManager.MOSS.EventReceiver.ItemEventReceiver"))
                                    {
                                        registered = true;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        TSPMTraceProvider.Trace(TSPMTraceProvider.DEPLOY, TraceLevel.Error, "FeatureReceiver.CheckRegisteredEventReceivers(): Exception - " + e.ToString());
                    }
                    finally
                    {
                        web.Dispose();
                    }
                }
                site.Dispose();
            }
            return registered;
        }

        /// <summary>
        /// Remove the item event receivers on all sites and subwebs of the web application
        /// </summary>
        /// <param name="webApp">The current SPWebApplication object</param>
        private void DeRegisterEventReceivers(SPWebApplication webApp)
        {
            //Iterate sites and subwebs
            foreach (SPSite site in webApp.Sites)
            {
                foreach (SPWeb web in site.AllWebs)
                {
                    // Each web is handled on its own. All matching definitions on it are removed
                    // whatever their event type, and an exception on one web is traced without
                    // stopping the rest or signalling failure to the caller.
                    bool unregister=false;
                    try
                    {
                        SPEventReceiverDefinitionCollection webEventReceiverDef = web.EventReceivers;
                        List<Guid> ids = new List<Guid>();
                        if (webEventReceiverDef != null)
                        {
                            if (webEventReceiverDef.Count > 0)
                            {
                                TSPMTraceProvider.Trace("SharePoint Deployment", TraceLevel.Verbose, "Unregistering TSPM Item Event Receivers on " + web.Title);
                                foreach (SPEventReceiverDefinition def in webEventReceiverDef)
                                {
                                    if (def.Assembly.Equals("IBM.Taltavel.SecurityPolicyManager.MOSS.EventReceiver, Version=1.0.02.0, Culture=neutral, PublicKeyToken=9286aa7f80eb3d6b")
                                        && def.Class.Equals("IBM.Taltavel.SecurityPolicyManager.MOSS.EventReceiver.ItemEventReceiver"))
                                    {
                                        ids.Add(def.Id);
                                        unregister=true;
                                    }
                                }
                            }
                        }
                        //Do the delete outside the enumeration, since it breaks if the collection is modified during enumeration.
                        if (unregister)
                        {
                            foreach (Guid id in ids)
                            {
                                // Definitions are looked up again by Id in the web's collection
                                // and deleted one at a time; web.Update then saves the change for
                                // that web.
                                SPEventReceiverDefinition def = web.EventReceivers[id];
                                TSPMTraceProvider.Trace("SharePoint Deployment", TraceLevel.Verbose, "Unregistering " + def.Type.ToString() + " receiver on " + web.Title);
                                def.Delete();
                            }

                            web.Update();
                        }
                    }
                    catch (Exception e)
                    {
                        TSPMTraceProvider.Trace(TSPMTraceProvider.DEPLOY, TraceLevel.Error, "FeatureReceiver.DeRegisterEventReceivers(): Exception - " + e.ToString());
                    }
                    finally
                    {
                        web.Dispose();
                    }
                }
                site.Dispose();
            }
            TSPMTraceProvider.Trace("SharePoint Deployment", TraceLevel.Info, "Deregistration of Item Event Receivers complete for Web Application " + webApp.Name + "(" + webApp.Id.ToString() + ")");
        }
		#endregion
    }
}
