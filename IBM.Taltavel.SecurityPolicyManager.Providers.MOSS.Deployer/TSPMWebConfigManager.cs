/*
 * Reads and writes the SharePoint web.config modifications for one web application: an
 * authorization-service client, a read-only role provider, an optional membership provider and
 * diagnostics settings. getConfigManager hands out one cached TSPMWebConfigManager per web
 * application Id, and its constructor parses the existing modifications that carry the owner
 * string back into the public fields. Callers then change those fields, and DeployConfig turns
 * them into an ordered list of WebConfigUpdateEntry items. ModifyWebConfig adds each item to the
 * web application's modification collection, which is then saved and applied. UndeployConfig
 * strips every modification with that owner, and CommitChanges runs undeploy and then deploy, but
 * only when the manager is marked as deployed.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using IBM.Taltavel.SecurityPolicyManager.Providers.MOSS.Deployer.Trace;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace IBM.Taltavel.SecurityPolicyManager.Providers.MOSS.Deployer
{
    /// <summary>
    /// Class to handle all interactions with the web.config.
    /// </summary>
    public class TSPMWebConfigManager
    {


        /// <summary>
        /// These scheme strings are joined with the host and port in BuildRTSSUrl and, through the
        /// separators below, split apart again in GetFromWebConfig.
        /// </summary>
        private static string PROTOCOL_HTTP = "http";
        private static string PROTOCOL_HTTPS = "https";
        private static string SLASH = "/";
        private static string COLON = ":";
        /// <summary>
        /// Joins to "://", the text placed between the scheme and the host.
        /// </summary>
        private static string PROTOCOL_HOST_SEPARATOR = COLON + SLASH + SLASH;

        /// <summary>
        /// Shared text for every read failure in GetFromWebConfig. It is stored in Message for the
        /// caller and also traced as a warning.
        /// </summary>
        private static string CONFIG_READ_ERROR = "Error: Invalid configuration.  Unable to read existing configuration.  Some fields will need to be configured manually";
        /// <summary>
        /// Fallbacks for the client certificate lookup, restored when the parsed configuration has
        /// no store location or no certificate credential type.
        /// </summary>
        private static string DEFAULT_CLIENTCERT_FINDTYPE = "FindBySubjectName";
        private static string DEFAULT_CLIENTCERT_FINDSTORENAME = "My";
        private static string DEFAULT_CLIENTCERT_FINDSTORELOCATION = "LocalMachine";
        /// <summary>
        /// Used when the diagnostics switch entry has no value attribute or an empty one.
        /// </summary>
        private static string DEFAULT_ROLEPROVIDERLOG_LEVEL = "Warning";

        // Provider types
        private static string RoleProviderType = "IBM.Taltavel.SecurityPolicyManager.Providers.ReadOnlyRoleProvider, IBM.Taltavel.SecurityPolicyManager.Providers, Version=1.0.02.0, Culture=neutral, PublicKeyToken=9286aa7f80eb3d6b";
        /// <summary>
        /// Assembly-qualified names written verbatim. RTSSClientConfigType becomes the handler type
        /// of the RTSS.AuthorizationClient section (entry 1). RoleProviderType appears both in the
        /// role provider element and in the XPath name that identifies it (entry 30).
        /// </summary>
        private static string RTSSClientConfigType = "IBM.Taltavel.SecurityPolicyManager.RTSS.AuthzClientConfigSection, IBM.Taltavel.SecurityPolicyManager.RTSS.Client, Version=1.0.02.0, Culture=neutral, PublicKeyToken=9286aa7f80eb3d6b";

        /// <summary>
        /// The web application whose modification collection this manager reads, edits, saves and
        /// applies; it is set once in the constructor.
        /// </summary>
        private SPWebApplication webApp;
        
        /// <summary>
        /// This cache is keyed by web application Id and is never cleared, so a manager and its
        /// fields last for the whole process. It is read and filled under its own lock.
        /// </summary>
        private static Dictionary<String, TSPMWebConfigManager> _instances = new Dictionary<String, TSPMWebConfigManager>();

        /// <summary>
        /// Working list that DoModifications only appends to. DeployConfig clears it first, since
        /// otherwise a second deploy would carry every entry twice.
        /// </summary>
        private List<WebConfigUpdateEntry> webConfigUpdates = new List<WebConfigUpdateEntry>();

        /// <summary>
        /// Lookup and creation happen under one lock on the cache, so callers asking for the same
        /// web application get the same object. Because the cached instance is returned as it is,
        /// its fields reflect the first read plus any later edits by callers, not later changes
        /// made to the collection by other code.
        /// </summary>
        public static TSPMWebConfigManager getConfigManager(SPWebApplication webApp)
        {
            // reuse existing WebConfigManagers, since we only have one instance of this class per WebApplication
            String id = webApp.Id.ToString();
            lock (_instances)
            {
                if (_instances.ContainsKey(id))
                {
                    return _instances[id];
                }
                // The constructor runs inside the lock, so the web.config read finishes before any
                // other caller can obtain this instance. If it throws, nothing is cached and the
                // next call tries again.
                TSPMWebConfigManager newInstance = new TSPMWebConfigManager(webApp);
                _instances.Add(id, newInstance);
                return newInstance;
            }
        }

        // RTSS parameters
        /// <summary>
        /// Indicates whether the connection to the authzService is SSL enabled.
        /// </summary>
        public Boolean enableTransportSSL = true;
        /// <summary>
        /// Indicates whether the connection to the authzService uses certificates.  Can only be enabled if SSL is enabled.
        /// </summary>
        public Boolean enableClientCertAuthentication = false;
        /// <summary>
        /// The Host running the authorization service.
        /// </summary>
        public string Host;
        /// <summary>
        /// The port number of the authorization service.
        /// </summary>
        public int Port;

        // Transport Configuration
        public string clientCertFindValue; // Index into the certificate store used when client certificate authentication is enabled.
        /// <summary>
        /// These defaults hold until GetFromWebConfig or a caller overrides them. GetFromWebConfig
        /// can also set them to null when a clientCertificate element lacks an attribute.
        /// </summary>
        public string clientCertFindType = DEFAULT_CLIENTCERT_FINDTYPE; // The method used to find the certificate in the certificate store.  Default is by subject.
        public string clientCertFindStoreName = DEFAULT_CLIENTCERT_FINDSTORENAME; // The store that contains the certificates.
        public string clientCertFindStoreLocation = DEFAULT_CLIENTCERT_FINDSTORELOCATION; // The location of the certificate store.

        // Role Provider parameters
        public string ApplicationName; // ApplicationName to operate the Role Provider under
        /// <summary>
        /// Written as the elementID attribute of the role provider element. GetFromWebConfig falls
        /// back to "Read Only Role Provider" when it is missing.
        /// </summary>
        public string ElementID; // Name of the root Policy Group for the application to use.
        /// <summary>
        /// When null or empty, DoModifications writes no membership entries at all.
        /// </summary>
        public string MembershipProviderName; // Name of the Membership Provider
        /// <summary>
        /// Held as space-separated key="value" pairs; GetFromWebConfig rebuilds it and
        /// DoModifications swaps its quotes.
        /// </summary>
        public string MembershipProviderConfig; // Attributes for the Membership Provider

        // Subject Handler:
        public const int WINDOWS_LOCAL_HANDLER = 1;
        public const int ACTIVE_DIRECTORY_HANDLER = 2;
        public const int ROLE_PRINCIPAL_HANDLER = 3;
        /// <summary>
        /// Selects which single child element DoModifications writes under SubjectHandler, with
        /// Active Directory as the default. GetFromWebConfig sets it from whichever handler element
        /// it finds.
        /// </summary>
        public int SubjectHandler = ACTIVE_DIRECTORY_HANDLER;
        public string ActiveDirectoryBaseDN; // Base DN for users

        // Logging Level (Off, Error, Warning, Info, Verbose)
        public string RoleProviderLoggingLevel = DEFAULT_ROLEPROVIDERLOG_LEVEL;

        // Use this to check certificate revocation and name matching
        public Boolean ignoreCertificateRevocationListCheck = false;
        /// <summary>
        /// Each flag is written inverted, as checkCertificateName or
        /// checkCertificateRevocationList, and only over HTTPS. Reading inverts it back.
        /// </summary>
        public Boolean ignoreCertificateNameCheck = false;

        // Message to be returned to the user after a command to the WebConfigManager
        public string Message = null;

        // Keep track of whether we've already deployed to this server
        bool isDeployed = false;

        /// <summary>
        /// Private, so getConfigManager is the only way to obtain an instance. It loads the fields
        /// from the existing modifications and treats their presence as meaning the configuration
        /// is already deployed.
        /// </summary>
        private TSPMWebConfigManager(SPWebApplication webApp)
        {
            this.webApp = webApp;
            // True when at least one modification with the owner string exists, even if some of it
            // could not be parsed.
            isDeployed = GetFromWebConfig();
        }

        /// <summary>
        /// Add the modifications to the web.config file.
        /// </summary>
        public void DeployConfig()
        {
            // Message is reset so that after the call it holds only this deploy's error, or null
            // on success. A failure inside DoModifications also leaves it null; the detail goes
            // only to the trace.
            Message = null;
            webConfigUpdates.Clear();

            // DoModifications only changes the in-memory collection. Nothing reaches the
            // web.config files until the save and apply below succeed.
            if (DoModifications(false)) // add modifications
            {
                try
                {
                    // Save the modifications and apply them
                    webApp.Update();
                    // The collection is saved on the web application first, then the farm's web
                    // service pushes the modifications out to the web.config files.
                    webApp.Farm.Services.GetValue<SPWebService>().ApplyWebConfigModifications();

                    // Marks the manager so that later CommitChanges calls rewrite the
                    // configuration.
                    isDeployed = true;
                }
                catch (Exception e)
                {
                    Message = "An Error occured Deploying the configuration.  Changes not saved.";
                    // The full exception is traced, while the caller sees only the short Message.
                    TSPMTraceProvider.Trace("SharePoint Deployment", TraceLevel.Error, "TSPMWebConfigManager.DeployConfig(): " + Message + " " + e.ToString());
                    isDeployed = false;
                }
            }
            else
            {
                // DoModifications has already removed every owned modification from the in-memory
                // collection, so the manager is marked as not deployed.
                isDeployed = false;
            }
        }

        /// <summary>
        /// Populate the RTSS parameters from the web.config
        /// </summary>
        private Boolean GetFromWebConfig()
        {
            // Stays false when the web application has no modification with the owner string. In
            // that case every field keeps its initializer default and Message stays null.
            Boolean ret = false;
            Message = null;

            List<SPWebConfigModification> mods = new List<SPWebConfigModification>();
            // Only entries tagged with the owner string that ModifyWebConfig writes are
            // considered, so modifications from other features are ignored.
            foreach (SPWebConfigModification mod in webApp.WebConfigModifications)
            {
                if (mod.Owner.Equals("IBM.Taltavel.SecurityPolicyManager.Providers.Deployer.FeatureReceiver"))
                {
                    mods.Add(mod);
                }
            }

            if (mods.Count > 0)
            {
                // Each entry is matched by its Name, or by Path and Name, against one of the
                // elements DoModifications writes. Entries that match nothing, such as the empty
                // container sections, are skipped. Collection order matters where branches touch
                // the same fields: a non-certificate transport entry read after clientCertificate
                // resets the store fields to their defaults.
                foreach (SPWebConfigModification mod in mods)
                {
                    Dictionary<string, string> attributes = null;
                    // EnsureAttribute entries carry a bare value, so a one-item dictionary keyed
                    // by the attribute name is built. For example, defaultProvider with value X
                    // gives {defaultProvider=X}. Every other type holds an element whose
                    // attributes are parsed as XML.
                    if (mod.Type.Equals(SPWebConfigModification.SPWebConfigModificationType.EnsureAttribute))
                    {
                        attributes = new Dictionary<string, string>();
                        attributes.Add(mod.Name, mod.Value);
                    }
                    else
                    {
                        attributes = GetXMLAttributes(mod.Value);
                    }

                    // Matches the client endpoint written as entry 9. Its address attribute is the
                    // only source for Host, Port and the SSL flag.
                    if (mod.Name.Equals("endpoint[@name='AuthzServiceSOAP']"))
                    {
                        // Without an address attribute, Host, Port and enableTransportSSL keep
                        // their current values.
                        string uriString = null;
                        attributes.TryGetValue("address", out uriString);

                        if (uriString != null)
                        {
                            try
                            {
                                String[] urlparts = uriString.Split(new String[] { COLON, SLASH + SLASH, SLASH }, 4, StringSplitOptions.RemoveEmptyEntries); // http://m.m.m.m:port/path, remove 0-2
                                // Only the exact text "http" turns SSL off. Any other scheme
                                // leaves enableTransportSSL as it was, true by default.
                                if (urlparts[0].Equals("http"))
                                {
                                    enableTransportSSL = false;
                                }
                                Host = urlparts[1];
                                // If the address has no port, the path lands in this slot, so
                                // Int32.Parse throws and the catch clears Host and Port.
                                Port = Int32.Parse(urlparts[2]);
                            }
                            catch (Exception e)
                            {
                                // The cleared values stay until a caller sets them again. Message
                                // tells the caller that some fields must be configured by hand.
                                Host = "";
                                Port = 0;
                                Message = CONFIG_READ_ERROR;
                            }
                        }

                    }
                    else if (mod.Name.Equals("ActiveDirectory"))
                    {
                        // The presence of this element alone selects the handler. The DN comes
                        // from its BaseDN attribute and becomes null when that attribute is
                        // absent, because TryGetValue writes the default on a miss.
                        SubjectHandler = ACTIVE_DIRECTORY_HANDLER;
                        try
                        {
                            attributes.TryGetValue("BaseDN", out ActiveDirectoryBaseDN);
                        }
                        catch (Exception e)
                        {
                            Message = CONFIG_READ_ERROR;
                        }
                    }
                    else if (mod.Name.Equals("WindowsLocal"))
                    {
                        // Written as an empty element, so the handler choice is the only thing to
                        // read back.
                        SubjectHandler = WINDOWS_LOCAL_HANDLER;
                    }
                    else if (mod.Name.Equals("RolePrincipal"))
                    {
                        SubjectHandler = ROLE_PRINCIPAL_HANDLER;
                    }
                    else if (mod.Path.Equals("configuration/system.diagnostics/switches") && mod.Name.Equals("add[@name='Read Only Role Provider']"))
                    {
                        try
                        {
                            string loggingLevel = null;
                            attributes.TryGetValue("value", out loggingLevel);
                            // A missing or empty value falls back to Warning rather than leaving
                            // the level null, which would write an empty value attribute on the
                            // next deploy.
                            if (String.IsNullOrEmpty(loggingLevel))
                            {
                                RoleProviderLoggingLevel = DEFAULT_ROLEPROVIDERLOG_LEVEL;
                            }
                            else
                            {
                                RoleProviderLoggingLevel = loggingLevel;
                            }
                        }
                        catch (Exception e)
                        {
                            Message = CONFIG_READ_ERROR;
                        }
                    }
                    else if (mod.Path.Equals("configuration/system.web/roleManager/providers"))
                    {
                        try
                        {
                            // Only the role provider's add element lives at this path, so its name
                            // and elementID attributes fill ApplicationName and ElementID. Each
                            // falls back to "Read Only Role Provider" when it is absent or empty.
                            String appName = null;
                            attributes.TryGetValue("name", out appName);
                            if (String.IsNullOrEmpty(appName))
                            {
                                ApplicationName = "Read Only Role Provider";
                            }
                            else
                            {
                                ApplicationName = appName;
                            }
                        }
                        catch (Exception e)
                        {
                            Message = CONFIG_READ_ERROR;
                        }
                        try
                        {
                            String elementID = null;
                            attributes.TryGetValue("elementID", out elementID);
                            if (String.IsNullOrEmpty(elementID))
                            {
                                ElementID = "Read Only Role Provider";
                            }
                            else
                            {
                                ElementID = elementID;
                            }
                        }
                        catch (Exception e)
                        {
                            Message = CONFIG_READ_ERROR;
                        }
                    }
                    else if (mod.Path.Equals("configuration/system.web/membership/providers"))
                    {
                        try
                        {
                            string name = null;
                            attributes.TryGetValue("name", out name);
                            // A missing or empty name leaves MembershipProviderName unchanged
                            // (null by default), which means no membership entries are written on
                            // the next deploy.
                            if (!String.IsNullOrEmpty(name))
                            {
                                MembershipProviderName = name;
                            }
                        }
                        catch (Exception e)
                        {
                            Message = CONFIG_READ_ERROR;
                        }
                        try
                        {
                            StringBuilder configLine = new StringBuilder();
                            // Everything except "name" is gathered back into a single attribute
                            // string. Example: attributes {name=M, a=1, b=2} give the string a="1"
                            // b="2" with a trailing space, in dictionary order, each value escaped
                            // again for XML. DoModifications then swaps the double quotes for
                            // single quotes when it writes them back.
                            foreach (string key in attributes.Keys)
                            {
                                if (!key.Equals("name"))
                                {
                                    configLine.Append(key + "=\"" + SecurityElement.Escape(attributes[key]) + "\" ");
                                }
                            }
                            // Ends up empty when name is the only attribute, which makes
                            // DoModifications write a bare add element.
                            MembershipProviderConfig = configLine.ToString();
                        }
                        catch (Exception e)
                        {
                            Message = CONFIG_READ_ERROR;
                        }
                    }
                    else if (mod.Name.Equals("servicePointManager"))
                    {
                        try
                        {
                            string checkName = null;
                            attributes.TryGetValue("checkCertificateName", out checkName);
                            // A servicePointManager written for HTTP, or with both checks on, has
                            // no attributes, so both flags keep their current values.
                            // Boolean.Parse accepts the "True"/"False" text that DoModifications
                            // writes. For example, checkCertificateName='False' sets
                            // ignoreCertificateNameCheck to true. Any other text throws and is
                            // caught below.
                            if (checkName != null)
                            {
                                ignoreCertificateNameCheck = !Boolean.Parse(checkName);
                            }

                            string checkRevocation = null;
                            attributes.TryGetValue("checkCertificateRevocationList", out checkRevocation);
                            if (checkRevocation != null)
                            {
                                ignoreCertificateRevocationListCheck = !Boolean.Parse(checkRevocation);
                            }
                        }
                        catch (Exception e)
                        {
                            Message = CONFIG_READ_ERROR;
                        }
                    }
                    else if (mod.Name.Equals("clientCertificate"))
                    {
                        try
                        {
                            // A missing attribute sets its field to null, because TryGetValue
                            // assigns the default on a miss. The store-location check after the
                            // loop restores the three store defaults but leaves findValue null.
                            attributes.TryGetValue("findValue", out clientCertFindValue);
                            attributes.TryGetValue("storeLocation", out clientCertFindStoreLocation);
                            attributes.TryGetValue("storeName", out clientCertFindStoreName);
                            attributes.TryGetValue("x509FindType", out clientCertFindType);
                        }
                        catch (Exception e)
                        {
                            // Only the three store fields are reset here; clientCertFindValue
                            // keeps whatever was assigned before the failure.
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
                            string credType = null;
                            attributes.TryGetValue("clientCredentialType", out credType);
                            if (credType != null)
                            {
                                // Only the credential type "certificate", in any letter case,
                                // turns on client certificate authentication. Any other type
                                // resets the store fields.
                                enableClientCertAuthentication = credType.ToLowerInvariant().Equals("certificate");
                                if (!enableClientCertAuthentication)
                                {
                                    clientCertFindStoreLocation = DEFAULT_CLIENTCERT_FINDSTORELOCATION;
                                    clientCertFindStoreName = DEFAULT_CLIENTCERT_FINDSTORENAME;
                                    clientCertFindType = DEFAULT_CLIENTCERT_FINDTYPE;
                                }
                            }
                            else
                            {
                                // A transport element with no credential type is what
                                // DoModifications writes when SSL is off, so it reads back as no
                                // certificate authentication.
                                clientCertFindStoreLocation = DEFAULT_CLIENTCERT_FINDSTORELOCATION;
                                clientCertFindStoreName = DEFAULT_CLIENTCERT_FINDSTORENAME;
                                clientCertFindType = DEFAULT_CLIENTCERT_FINDTYPE;
                            }
                        }
                        catch (Exception e)
                        {
                            Message = CONFIG_READ_ERROR;
                        }
                    }
                }

                // Set up defaults for the Client Certificate
                if (String.IsNullOrEmpty(clientCertFindStoreLocation))
                {
                    clientCertFindStoreLocation = DEFAULT_CLIENTCERT_FINDSTORELOCATION;
                    clientCertFindStoreName = DEFAULT_CLIENTCERT_FINDSTORENAME;
                    clientCertFindType = DEFAULT_CLIENTCERT_FINDTYPE;
                }

                // Reached whenever owned entries exist, whether or not any branch set Message.
                ret = true;
            }

            if (!String.IsNullOrEmpty(Message))
            {
                // The trace always logs the fixed CONFIG_READ_ERROR text, whichever branch set
                // Message.
                TSPMTraceProvider.Trace("SharePoint Deployment", TraceLevel.Warning, "TSPMWebConfigManager.GetFromWebConfig(): " + CONFIG_READ_ERROR);
            }
            return ret;
        }

        /// <summary>
        /// Helper method to convert a well-formed XML element into a dictionary.
        /// </summary>
        /// <param name="webConfigXML">Well-Formed XML</param>
        /// <returns>A dictionary with all the attributes.</returns>
        private Dictionary<string, string> GetXMLAttributes(string webConfigXML)
        {
            // External resolution is switched off before the stored value is parsed. The value
            // must be a single well-formed element; a parse error is not caught here and reaches
            // the caller.
            XmlDocument xDoc = new XmlDocument();
            xDoc.XmlResolver = null;
            xDoc.InnerXml = webConfigXML;
            XmlElement root = xDoc.DocumentElement;
            XmlAttributeCollection attributes = root.Attributes;

            // convert the Xml attributes to a dictionary
            Dictionary<string, string> ret = new Dictionary<string, string>();
            // Attribute names are unique within one XML element, so Add never meets a duplicate
            // key. Entity escapes in values are decoded, which undoes the SecurityElement.Escape
            // applied when writing.
            foreach (XmlAttribute attr in attributes)
            {
                ret.Add(attr.Name, attr.Value);
            }
            return ret;
        }

        /// <summary>
        /// Remove all the TSPM modifications to the web.config
        /// </summary>
        public void UndeployConfig()
        {
            // Owned entries are gathered into a separate list first, because removing from
            // WebConfigModifications while enumerating it would break the enumeration.
            List<SPWebConfigModification> mods = new List<SPWebConfigModification>();
            foreach (SPWebConfigModification mod in webApp.WebConfigModifications)
            {
                if (mod.Owner.Equals("IBM.Taltavel.SecurityPolicyManager.Providers.Deployer.FeatureReceiver"))
                {
                    mods.Add(mod);
                }
            }

            // With no owned entries, nothing is saved or applied and isDeployed keeps its current
            // value.
            if (mods.Count > 0)
            {
                foreach (SPWebConfigModification mod in mods)
                {
                    webApp.WebConfigModifications.Remove(mod);
                }

                // Save the modifications and apply them.
                webApp.Update();
                // The removals reach the web.config files only once the collection is saved and
                // then applied here.
                webApp.Farm.Services.GetValue<SPWebService>().ApplyWebConfigModifications();

                isDeployed = false;
            }

        }

        /// <summary>
        /// Do modifications specified in the web.config.  Add or remove all the required modifications to the root web.config for this web application.  The app pool will be recycled after the required modifications.
        /// </summary>
        /// <param name="remove">Set to true to remove the specified modifications, false to add them.</param>
        /// <returns>True on success, false on failure.</returns>
        private bool DoModifications(bool remove) 
        {
            // Each entry's Path names the element that an earlier entry ensures, so the list keeps
            // parents ahead of children. The numbered comments count element groups, not positions
            // in the list.
            Boolean ret = false;

            try
            {
                // Modification Entries:
                // 1 - configSections
                webConfigUpdates.Add(new WebConfigUpdateEntry(
                    "section[@name='RTSS.AuthorizationClient']",
                    "configuration/configSections",
                    "<section name='RTSS.AuthorizationClient' type='" + RTSSClientConfigType + "' />",
                    SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode
                ));
                // 2 - RTSS.AuthorizationClient
                webConfigUpdates.Add(new WebConfigUpdateEntry(
                    "RTSS.AuthorizationClient",
                    "configuration",
                    "<RTSS.AuthorizationClient />",
                    SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode
                ));
                // 3 - EndpointConfiguration
                webConfigUpdates.Add(new WebConfigUpdateEntry(
                    "EndpointConfiguration[@Name='AuthzServiceSOAP']",
                    "configuration/RTSS.AuthorizationClient",
                    "<EndpointConfiguration Name='AuthzServiceSOAP' />",
                    SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode
                ));

                // 4 - system.serviceModel
                webConfigUpdates.Add(new WebConfigUpdateEntry(
                    "system.serviceModel",
                    "configuration",
                    "<system.serviceModel />",
                    SPWebConfigModification.SPWebConfigModificationType.EnsureSection
                ));
                // 5 - bindings
                webConfigUpdates.Add(new WebConfigUpdateEntry(
                    "bindings",
                    "configuration/system.serviceModel",
                    "<bindings />",
                    SPWebConfigModification.SPWebConfigModificationType.EnsureSection
                ));
                // 6 - basicHttpBinding
                webConfigUpdates.Add(new WebConfigUpdateEntry(
                    "basicHttpBinding",
                    "configuration/system.serviceModel/bindings",
                    "<basicHttpBinding />",
                    SPWebConfigModification.SPWebConfigModificationType.EnsureSection
                ));
                // 7 - binding
                webConfigUpdates.Add(new WebConfigUpdateEntry(
                    "binding[@name='AuthzServiceSOAP']",
                    "configuration/system.serviceModel/bindings/basicHttpBinding",
                    "<binding name='AuthzServiceSOAP' />",
                    SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode
                ));
                // 8 - client
                webConfigUpdates.Add(new WebConfigUpdateEntry(
                    "client",
                    "configuration/system.serviceModel",
                    "<client />",
                    SPWebConfigModification.SPWebConfigModificationType.EnsureSection
                ));
                // 9 - endpoint
                webConfigUpdates.Add(new WebConfigUpdateEntry(
                    "endpoint[@name='AuthzServiceSOAP']",
                    "configuration/system.serviceModel/client",
                    "<endpoint address='" + BuildRTSSUrl(enableTransportSSL ? PROTOCOL_HTTPS : PROTOCOL_HTTP, SecurityElement.Escape(Host), Port.ToString(), "/rtss/authz/services/AuthzService") + "' binding='basicHttpBinding' bindingConfiguration='AuthzServiceSOAP' behaviorConfiguration='AuthzServiceSOAP' contract='AuthzService' name='AuthzServiceSOAP' />",
                    SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode
                ));

                // 10 - security
                webConfigUpdates.Add(new WebConfigUpdateEntry(
                    "security",
                    "configuration/system.serviceModel/bindings/basicHttpBinding/binding[@name='AuthzServiceSOAP']",
                    enableTransportSSL ? "<security mode='Transport' />" : "<security mode='None' />",
                    SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode
                ));
                // 11 - transport
                if (enableTransportSSL)
                {
                    // With SSL on, the transport element states whether a client certificate is
                    // sent. With SSL off, the security mode is None and an attribute-less
                    // transport is written.
                    if (enableClientCertAuthentication) // Client Certificates:
                    {
                        webConfigUpdates.Add(new WebConfigUpdateEntry(
                            "transport",
                            "configuration/system.serviceModel/bindings/basicHttpBinding/binding[@name='AuthzServiceSOAP']/security",
                            "<transport clientCredentialType='Certificate' />",
                            SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode
                        ));
                    }
                    else
                    {
                        webConfigUpdates.Add(new WebConfigUpdateEntry(
                            "transport",
                            "configuration/system.serviceModel/bindings/basicHttpBinding/binding[@name='AuthzServiceSOAP']/security",
                            "<transport clientCredentialType='None' />",
                            SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode
                        ));
                    }
                }
                else // no transport, remove client certificates
                {
                    webConfigUpdates.Add(new WebConfigUpdateEntry(
                        "transport",
                        "configuration/system.serviceModel/bindings/basicHttpBinding/binding[@name='AuthzServiceSOAP']/security",
                        "<transport />",
                        SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode
                    ));
                }

                // 12 - behaviors
                webConfigUpdates.Add(new WebConfigUpdateEntry(
                    "behaviors",
                    "configuration/system.serviceModel",
                    "<behaviors />",
                    SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode
                ));
                // 13 - endpointBehaviors
                webConfigUpdates.Add(new WebConfigUpdateEntry(
                    "endpointBehaviors",
                    "configuration/system.serviceModel/behaviors",
                    "<endpointBehaviors />",
                    SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode
                ));
                // 14 - behavior
                webConfigUpdates.Add(new WebConfigUpdateEntry(
                    "behavior[@name='AuthzServiceSOAP']",
                    "configuration/system.serviceModel/behaviors/endpointBehaviors",
                    "<behavior name='AuthzServiceSOAP' />",
                    SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode
                ));
                // 15 - clientCredentials
                webConfigUpdates.Add(new WebConfigUpdateEntry(
                    "clientCredentials",
                    "configuration/system.serviceModel/behaviors/endpointBehaviors/behavior[@name='AuthzServiceSOAP']",
                    "<clientCredentials />",
                    SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode
                ));
                // 16 - clientCertificate
                if (enableTransportSSL && enableClientCertAuthentication)
                {
                    // The certificate lookup attributes are written only when SSL and certificate
                    // authentication are both on, and each value is escaped for the single-quoted
                    // XML. Otherwise an empty clientCertificate element is written, which reads
                    // back as the default store settings.
                    webConfigUpdates.Add(new WebConfigUpdateEntry(
                        "clientCertificate",
                        "configuration/system.serviceModel/behaviors/endpointBehaviors/behavior[@name='AuthzServiceSOAP']/clientCredentials",
                        "<clientCertificate findValue='" + SecurityElement.Escape(clientCertFindValue) + "' storeLocation='" + SecurityElement.Escape(clientCertFindStoreLocation) + "' storeName='" + SecurityElement.Escape(clientCertFindStoreName) +"' x509FindType='" + SecurityElement.Escape(clientCertFindType) + "' />",
                        SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode
                    ));
                }
                else
                {
                    webConfigUpdates.Add(new WebConfigUpdateEntry(
                        "clientCertificate",
                        "configuration/system.serviceModel/behaviors/endpointBehaviors/behavior[@name='AuthzServiceSOAP']/clientCredentials",
                        "<clientCertificate />",
                        SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode
                    ));
                }

                // 17 - system.net
                webConfigUpdates.Add(new WebConfigUpdateEntry(
                    "system.net",
                    "configuration",
                    "<system.net />",
                    SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode
                ));
                // 18 - settings
                webConfigUpdates.Add(new WebConfigUpdateEntry(
                    "settings",
                    "configuration/system.net",
                    "<settings />",
                    SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode
                ));
                // 19 - servicePointManager
                if (ignoreCertificateNameCheck || ignoreCertificateRevocationListCheck)
                {
                    // servicePointManager gets attributes only over HTTPS with at least one check
                    // disabled; every other combination writes the bare element. For example,
                    // ignoring only the name check gives checkCertificateName='False'
                    // checkCertificateRevocationList='True', from bool ToString.
                    if (enableTransportSSL) // over HTTPS
                    {
                        webConfigUpdates.Add(new WebConfigUpdateEntry(
                            "servicePointManager",
                            "configuration/system.net/settings",
                            "<servicePointManager checkCertificateName='" + (!ignoreCertificateNameCheck) + "' checkCertificateRevocationList='" + (!ignoreCertificateRevocationListCheck) + "' />",
                            SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode
                        ));
                    }
                    else // over HTTP
                    {
                        webConfigUpdates.Add(new WebConfigUpdateEntry(
                            "servicePointManager",
                            "configuration/system.net/settings",
                            "<servicePointManager />",
                            SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode
                        ));
                    }
                }
                else
                {
                    webConfigUpdates.Add(new WebConfigUpdateEntry(
                        "servicePointManager",
                        "configuration/system.net/settings",
                        "<servicePointManager />",
                        SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode
                    ));
                }
                // 20 - SubjectHandler:
                webConfigUpdates.Add(new WebConfigUpdateEntry(
                    "SubjectHandler",
                    "configuration/RTSS.AuthorizationClient",
                    "<SubjectHandler />",
                    SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode
                ));
                // Any other value writes no handler child.
                switch (SubjectHandler) // all 3 subject handlers
                {
                    case WINDOWS_LOCAL_HANDLER:
                        webConfigUpdates.Add(new WebConfigUpdateEntry(
                            "WindowsLocal",
                            "configuration/RTSS.AuthorizationClient/SubjectHandler",
                            "<WindowsLocal />",
                            SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode
                        ));
                        break;
                    case ACTIVE_DIRECTORY_HANDLER:
                        // BaseDN is escaped for the attribute. GetFromWebConfig reads it back from
                        // this attribute, unescaped by the XML parser.
                        webConfigUpdates.Add(new WebConfigUpdateEntry(
                            "ActiveDirectory",
                            "configuration/RTSS.AuthorizationClient/SubjectHandler",
                            "<ActiveDirectory BaseDN='" + SecurityElement.Escape(ActiveDirectoryBaseDN) + "' />",
                            SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode
                        ));
                        break;
                    case ROLE_PRINCIPAL_HANDLER:
                        webConfigUpdates.Add(new WebConfigUpdateEntry(
                            "RolePrincipal",
                            "configuration/RTSS.AuthorizationClient/SubjectHandler",
                            "<RolePrincipal />",
                            SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode
                        ));
                        break;
                }

                // 21 - system.diagnostics
                webConfigUpdates.Add(new WebConfigUpdateEntry(
                    "system.diagnostics",
                    "configuration",
                    "<system.diagnostics />",
                    SPWebConfigModification.SPWebConfigModificationType.EnsureSection
                ));
                // 22 - sources
                webConfigUpdates.Add(new WebConfigUpdateEntry(
                    "sources",
                    "configuration/system.diagnostics",
                    "<sources />",
                    SPWebConfigModification.SPWebConfigModificationType.EnsureSection
                ));
                // 23 - source
                webConfigUpdates.Add(new WebConfigUpdateEntry(
                    "source[@name='Read Only Role Provider']",
                    "configuration/system.diagnostics/sources",
                    "<source name='Read Only Role Provider' switchName='Read Only Role Provider' "
                    + " switchType='System.Diagnostics.SourceSwitch'><listeners><add name='Read Only Role Provider' />"
                    + "<remove name='Default' /></listeners></source>",
                    SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode
                ));
                // 24 - switches
                webConfigUpdates.Add(new WebConfigUpdateEntry(
                    "switches",
                    "configuration/system.diagnostics",
                    "<switches />",
                    SPWebConfigModification.SPWebConfigModificationType.EnsureSection
                ));
                // 25 - add
                webConfigUpdates.Add(new WebConfigUpdateEntry(
                    "add[@name='Read Only Role Provider']",
                    "configuration/system.diagnostics/switches",
                    "<add name='Read Only Role Provider' value='" + RoleProviderLoggingLevel + "' />",
                    SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode
                ));
                // 26 - sharedListeners
                webConfigUpdates.Add(new WebConfigUpdateEntry(
                    "sharedListeners",
                    "configuration/system.diagnostics",
                    "<sharedListeners />",
                    SPWebConfigModification.SPWebConfigModificationType.EnsureSection
                ));
                // 27 - add
                webConfigUpdates.Add(new WebConfigUpdateEntry(
                    "add[@name='Read Only Role Provider']",
                    "configuration/system.diagnostics/sharedListeners",
                    "<add name='Read Only Role Provider' type='System.Diagnostics.EventLogTraceListener' initializeData='Read Only Role Provider' />",
                    SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode
                ));

                // 28 - roleManager
                webConfigUpdates.Add(new WebConfigUpdateEntry(
                    "roleManager",
                    "configuration/system.web",
                    "<roleManager />",
                    SPWebConfigModification.SPWebConfigModificationType.EnsureSection
                ));
                // 29 - providers
                webConfigUpdates.Add(new WebConfigUpdateEntry(
                    "providers",
                    "configuration/system.web/roleManager",
                    "<providers />",
                    SPWebConfigModification.SPWebConfigModificationType.EnsureSection
                ));
                // 30 - add
                webConfigUpdates.Add(new WebConfigUpdateEntry(
                    "add[@name='" + ApplicationName + "'][@type='" + RoleProviderType + "']",
                    "configuration/system.web/roleManager/providers",
                    "<add name='" + SecurityElement.Escape(ApplicationName) + "' elementID='" + SecurityElement.Escape(ElementID) + "' type='" + RoleProviderType + "' />",
                    SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode
                ));

                // 31 - defaultProvider
                webConfigUpdates.Add(new WebConfigUpdateEntry(
                    "defaultProvider",
                    "configuration/system.web/roleManager",
                    ApplicationName,
                    SPWebConfigModification.SPWebConfigModificationType.EnsureAttribute
                ));
                // 32 - enabled
                webConfigUpdates.Add(new WebConfigUpdateEntry(
                    "enabled",
                    "configuration/system.web/roleManager",
                    "true",
                    SPWebConfigModification.SPWebConfigModificationType.EnsureAttribute
                ));


                // 33 - membership
                if (!String.IsNullOrEmpty(MembershipProviderName))
                {
                    // Membership entries are written only when a provider name is set. The XPath
                    // name of the add element uses the raw provider name, while the element value
                    // uses the escaped one.
                    webConfigUpdates.Add(new WebConfigUpdateEntry(
                        "membership",
                        "configuration/system.web",
                        "<membership />",
                        SPWebConfigModification.SPWebConfigModificationType.EnsureSection
                    ));
                    // providers
                    webConfigUpdates.Add(new WebConfigUpdateEntry(
                        "providers",
                        "configuration/system.web/membership",
                        "<providers />",
                        SPWebConfigModification.SPWebConfigModificationType.EnsureSection
                    ));
                    // add
                    if (String.IsNullOrEmpty(MembershipProviderConfig))
                    {
                        // With no extra config, the element carries only the name, and
                        // GetFromWebConfig later rebuilds an empty MembershipProviderConfig.
                        webConfigUpdates.Add(new WebConfigUpdateEntry(
                            "add[@name='" + MembershipProviderName + "']",
                            "configuration/system.web/membership/providers",
                            "<add name='" + SecurityElement.Escape(MembershipProviderName) + "' />",
                            SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode
                        ));
                    }
                    else
                    {
                        // The stored pairs use double quotes, which are swapped for single quotes
                        // to match the rest of the value. For example, name M with config a="1"
                        // gives <add name='M' a='1'  />. The pairs are inserted as they are, so
                        // they must already be escaped, which the rebuild in GetFromWebConfig
                        // does.
                        webConfigUpdates.Add(new WebConfigUpdateEntry(
                            "add[@name='" + MembershipProviderName + "']",
                            "configuration/system.web/membership/providers",
                            "<add name='" + SecurityElement.Escape(MembershipProviderName) + "' " + MembershipProviderConfig.Replace("\"", "'") + " />",
                            SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode
                        ));
                    }
                    // 34 - defaultProvider
                    webConfigUpdates.Add(new WebConfigUpdateEntry(
                        "defaultProvider",
                        "configuration/system.web/membership",
                        MembershipProviderName,
                        SPWebConfigModification.SPWebConfigModificationType.EnsureAttribute
                    ));
                }


                // Removing requires that the order be reversed!!
                if (remove)
                {
                    // Reversing puts children ahead of their parents, so on removal the inner
                    // elements are handled before the elements that contain them.
                    webConfigUpdates.Reverse();
                }

                // Sequence numbers count up from 0 in list order, so when adding, each parent gets
                // a lower number than its children. After a reverse, the numbering restarts at 0
                // from the last entry.
                uint seqnum = 0;
                foreach (WebConfigUpdateEntry entry in webConfigUpdates)
                {
                    // Every entry goes through ModifyWebConfig, which adds it to or removes it
                    // from the in-memory collection; nothing is saved here.
                    ModifyWebConfig(entry, seqnum++, remove);
                }


                // True only after every entry has reached ModifyWebConfig. It says nothing about
                // saving, which is the caller's job.
                ret = true;

            }
            catch (Exception e)
            {
                TSPMTraceProvider.Trace("SharePoint Deployment", TraceLevel.Error, "TSPMWebConfigManager.DoModifications(): " + e.ToString());

                // Any failure removes every owned modification from the in-memory collection,
                // including ones present before this call, so no half-built set is left to be
                // saved. The collection itself is not saved here.
                List<SPWebConfigModification> mods = new List<SPWebConfigModification>();
                foreach (SPWebConfigModification mod in webApp.WebConfigModifications)
                {
                    if (mod.Owner.Equals("IBM.Taltavel.SecurityPolicyManager.Providers.Deployer.FeatureReceiver"))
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
            // False when the catch ran; DeployConfig then skips saving and applying.
            return ret;
        }

        /// <summary>
        /// Helper method to create a RTSS URL.
        /// </summary>
        private String BuildRTSSUrl(String protocol, String host, String port, String path)
        {
            StringBuilder ret = new StringBuilder();
            ret.Append(protocol);
            ret.Append(PROTOCOL_HOST_SEPARATOR);
            ret.Append(host);
            ret.Append(COLON);
            ret.Append(port);
            ret.Append(path);
            return ret.ToString();
        }

        /// <summary>
        /// Rewrites the configuration from the current field values by removing every owned
        /// modification and deploying afresh. When the manager is not marked as deployed, field
        /// changes stay in memory only.
        /// </summary>
        public void CommitChanges()
        {
            // only commit changes if already configured
            if (isDeployed)
            {
                // Undeploying first keeps entries whose values changed, such as the endpoint
                // address, from staying in the collection beside their new versions. The removal
                // is saved and applied before DeployConfig saves and applies again.
                UndeployConfig();
                DeployConfig();
            }
        }

        /// <summary>
        /// Builds a fresh SPWebConfigModification from the entry and tags it with the owner string
        /// that GetFromWebConfig, UndeployConfig and the cleanup in DoModifications all filter on.
        /// Changing that string would hide existing entries from all three.
        /// </summary>
        private void ModifyWebConfig(WebConfigUpdateEntry update, uint sequence, Boolean removeModification)
        {
            TSPMTraceProvider.Trace("SharePoint Deployment", TraceLevel.Verbose,
                "TSPMWebConfigManager.ModifyWebConfig(): Adding " + update.Name + " to path: " + update.Path + " with value: " + update.Value);

            SPWebConfigModification mod = new SPWebConfigModification();
            mod.Path = update.Path;
            mod.Name = update.Name;
            // The sequence comes from DoModifications' counter, so entries added in one call are
            // numbered in list order.
            mod.Sequence = sequence;
            mod.Owner = "IBM.Taltavel.SecurityPolicyManager.Providers.Deployer.FeatureReceiver";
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
    }

    /// <summary>
    /// Helper class to collect the required updates for the web.configs on each web application.
    /// </summary>
    class WebConfigUpdateEntry
    {
        /// <summary>
        /// Holds one modification: Name is the XPath-style key under Path, Value is the XML or
        /// attribute text, and Type says how SharePoint applies it. ModifyWebConfig copies all four
        /// onto an SPWebConfigModification.
        /// </summary>
        private String name;
        private String path;
        private String value;
        private SPWebConfigModification.SPWebConfigModificationType type;

        /// <summary>
        /// Stores the arguments without checks, and the read-only properties below expose them
        /// unchanged.
        /// </summary>
        public WebConfigUpdateEntry(String name, String path, String value, SPWebConfigModification.SPWebConfigModificationType type)
        {
            this.name = name;
            this.path = path;
            this.value = value;
            this.type = type;
        }

        public String Name
        {
            get { return name; }
        }

        public String Path
        {
            get { return path; }
        }

        public String Value
        {
            get { return value; }
        }

        public SPWebConfigModification.SPWebConfigModificationType Type
        {
            get { return type; }
        }
    }
}
