/*
 * Builds XACML authorization and entitlement requests for the caller and sends them to a remote
 * policy decision service through a generated service proxy. The constructor runs initialize,
 * which reads the "RTSS.AuthorizationClient" configuration section, picks a subject handler,
 * registers attribute handlers and opens the proxy. Each public call stores its resource and
 * action values in the shared evaluationContext. The private serializers then turn the subject,
 * resource, action and environment sections into XACML attributes on one request object. Access
 * decisions can be served from a static hashtable of earlier decisions that is emptied all at once
 * when it is older than the configured lifetime.
 */
namespace IBM.Taltavel.SecurityPolicyManager.RTSS
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Diagnostics;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using System.Xml;
    using IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference;
    
    /// <summary>
    /// Not thread-safe per instance: every public call replaces evaluationContext.RequestAttributes
    /// and then reads it back during serialization, so two calls on one instance at the same time
    /// can mix their resource and action values.
    /// </summary>
    public class AuthorizationClient
    {
        #region Constants

        /// <summary>
        /// Data type URIs written into AttributeType.DataType; getDataType picks between string and
        /// anyURI based on the runtime type of a context value.
        /// </summary>
        private static String DATA_TYPE_X500NAME = "urn:oasis:names:tc:xacml:1.0:data-type:x500Name";
        private static String DATA_TYPE_STRING = "http://www.w3.org/2001/XMLSchema#string";
        private static String DATA_TYPE_URI = "http://www.w3.org/2001/XMLSchema#anyURI";

        /// <summary>
        /// XACML attribute identifiers; subject, group and role ids are filled from the subject
        /// handler, and resource and action ids are the keys the public methods write into
        /// RequestAttributes.
        /// </summary>
        private static String ATTR_SUBJECT_ID = "urn:oasis:names:tc:xacml:1.0:subject:subject-id";
        private static String ATTR_GROUP_ID = "urn:oasis:names:tc:xacml:1.0:subject:group-id";
        private static String ATTR_ROLE = "urn:oasis:names:tc:xacml:2.0:subject:role";
        private static String ATTR_RESOURCE_ID = "urn:oasis:names:tc:xacml:1.0:resource:resource-id";
        private static String ATTR_ACTION_ID = "urn:oasis:names:tc:xacml:1.0:action:action-id";

        /// <summary>
        /// Namespace given to every AttributeValue element built by createAttribute and to the
        /// ResourceContent wrapper.
        /// </summary>
        private static String NS_XACML_CONTEXT = "urn:oasis:names:tc:xacml:2.0:context:schema:os";

        #endregion        

        #region Private Data Members

        /// <summary>
        /// Proxy to the decision service, created once in initialize and reused by every evaluation
        /// call on this instance.
        /// </summary>
        private AuthzServiceClient client;
        /// <summary>
        /// Holds the subject handler, the attribute handlers and the request attributes of the
        /// current call; the serializers read all three when building a request.
        /// </summary>
        public EvaluationContext evaluationContext;
        /// <summary>
        /// Owner document for every XmlElement this class creates, including imported resource
        /// content, so all request nodes belong to one document.
        /// </summary>
        private XmlDocument doc;
        private SubjectType requestingMachine;
        /// <summary>
        /// Static, so every instance shares it; it maps the value of
        /// SerializeRequestType.GetHashCode(request) to a boxed bool decision, and it stays null
        /// unless a configured lifetime above zero created it.
        /// </summary>
        private static Hashtable aznCache = null;
        /// <summary>
        /// Start of the current cache generation; set when the type is first loaded and reset each
        /// time the cache is cleared.
        /// </summary>
        private static DateTime aznCacheCreated = DateTime.Now;
        /// <summary>
        /// Cache lifetime in seconds taken from configuration; static like the cache, so the most
        /// recent initialize decides it for all instances.
        /// </summary>
        private static int aznCacheLifeTime;
        /// <summary>
        /// Named trace source; the entry and exit messages of every method go to it at Verbose
        /// level, and errors and cache hits at higher levels.
        /// </summary>
        private TraceSource rtssTraceSource;
        
        #endregion

        #region Public Methods

        /// <summary>
        /// All configuration work happens in initialize, so a missing type or an invalid section
        /// surfaces as an exception from this constructor.
        /// </summary>
        public AuthorizationClient()
        {
            rtssTraceSource = new TraceSource("Runtime Security Services Client");
            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "AuthorizationClient() entry");
            this.initialize();
            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "AuthorizationClient() exit");
        }

        #endregion

        #region Methods

        /// <summary>
        /// Steps run in a set order: XML document and context first, then the configuration section
        /// (subject handler, then attribute handlers), then the proxy. An exception from a handler
        /// stops the method before the proxy is created.
        /// </summary>
        private void initialize()
        {
            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "AuthorizationClient.Initialize() entry");
            AuthzClientConfigSection thisSection = null;
            String endpointConfigurationName = null;
            this.doc = new XmlDocument();
            this.requestingMachine = new SubjectType();
            this.evaluationContext = new EvaluationContext();
            // The requesting-machine subject replaces the plain SubjectType made two lines above.
            this.requestingMachine = this.createRequestingMachine("Unidentified");
            // GetSection returns null when the section is absent; in that case no subject or
            // attribute handler is set here and the proxy uses its default endpoint.
            thisSection = (AuthzClientConfigSection)ConfigurationManager.GetSection("RTSS.AuthorizationClient");
            
            if (thisSection != null)
            {
                endpointConfigurationName = thisSection.EndpointConfiguration.Name;
                // A lifetime of 0 or less leaves the cache unbuilt by this call, so
                // isAccessAllowed sends every request to the service when no earlier instance has
                // built one.
                aznCacheLifeTime = thisSection.AuthorizationCache.CacheLifetime;
                if (aznCacheLifeTime > 0)
                {
                    aznCache = new Hashtable();
                }

                bool wsSubject = thisSection.SubjectHandler.WindowsSubject.ElementInformation.IsPresent;
                bool adSubject = thisSection.SubjectHandler.ActiveDirectory.ElementInformation.IsPresent;
                bool rolePrincipal = thisSection.SubjectHandler.RolePrincipal.ElementInformation.IsPresent;
                bool http = thisSection.SubjectHandler.HTTPHeader.ElementInformation.IsPresent;
                bool  customSubject = thisSection.SubjectHandler.Custom.ElementInformation.IsPresent;

                // Only one subject handler is chosen, in fixed order: Windows, Active Directory,
                // role principal, HTTP header, custom. If two elements are present, the earlier
                // one in that order wins and the later one is ignored.
                if (wsSubject)
                {
                    this.evaluationContext.SubjectHandler = new WindowsLocalSubjectHandler();
                }
                else if (adSubject)
                {
                    this.evaluationContext.SubjectHandler = new ActiveDirectorySubjectHandler(thisSection.SubjectHandler.ActiveDirectory.BaseDN);
                }
                else if (rolePrincipal)
                {
                    this.evaluationContext.SubjectHandler = new RolePrincipalSubjectHandler(thisSection.SubjectHandler.RolePrincipal.ChainingRoleProvider);
                }
                else if (http)
                {
                    this.evaluationContext.SubjectHandler = new HTTPHeaderSubjectHandler(
                        thisSection.SubjectHandler.HTTPHeader.UserHeader,
                        thisSection.SubjectHandler.HTTPHeader.UserDNPrefix,
                        thisSection.SubjectHandler.HTTPHeader.UserDNSuffix,
                        thisSection.SubjectHandler.HTTPHeader.GroupsHeader,
                        thisSection.SubjectHandler.HTTPHeader.GroupDNPrefix,
                        thisSection.SubjectHandler.HTTPHeader.GroupDNSuffix);
                }
                else if (customSubject)
                {
                    Type handlerType = null;

                    // The AssemblyName value is tried first as a type name; only if that lookup
                    // returns null is AssemblyType used, and that second lookup throws when the
                    // type cannot be loaded.
                    handlerType = Type.GetType(thisSection.SubjectHandler.Custom.AssemblyName);
                    if (handlerType == null)
                    {
                        handlerType = Type.GetType(thisSection.SubjectHandler.Custom.AssemblyType, true);
                    }
                    // Needs a public parameterless constructor; a type that does not derive from
                    // SubjectHandler fails here with InvalidCastException.
                    this.evaluationContext.SubjectHandler = (SubjectHandler)Activator.CreateInstance(handlerType);
                }

                // Every configured handler is created and registered in order. A failure part way
                // leaves the earlier handlers already added to the context.
                if (thisSection.AttributeHandlers.ElementInformation.IsPresent)
                {
                    foreach (AttributeHandlerElement attributeHandler in thisSection.AttributeHandlers)
                    {
                        String sectionName = attributeHandler.Section;
                        String type = attributeHandler.Type;
                        String init = attributeHandler.Init;
                        
                        // The section name is matched against EvaluationContext.Section without
                        // regard to case, so "subject" and "Subject" are the same; an unknown name
                        // makes Enum.Parse throw ArgumentException.
                        EvaluationContext.Section handlerSection = (EvaluationContext.Section)Enum.Parse(typeof(EvaluationContext.Section), sectionName, true);
                        Type customType = Type.GetType(type, true);
                        Object instance = null;

                        if (String.IsNullOrEmpty(init))
                        {
                            instance = Activator.CreateInstance(customType);
                        }
                        else
                        {
                            // The init string is split on commas with no trimming and passed as
                            // one string[] argument, so the handler type needs a constructor
                            // taking string[]. For example, "a, b" arrives as { "a", " b" },
                            // keeping the space before b.
                            String[] args = init.Split(new char[] { ',' });
                            instance = Activator.CreateInstance(customType, new object[] { args });
                        }

                        // Created instances that are not AttributeHandler are reported as a
                        // warning and then rejected with InvalidCastException, which ends
                        // initialization.
                        if (instance is AttributeHandler)
                        {
                            this.evaluationContext.AddAttributeHandler(handlerSection, (AttributeHandler)instance);
                        }
                        else
                        {
                            String error = "The specified class is not an AttributeHandler implementation";
                            rtssTraceSource.TraceEvent(TraceEventType.Warning, Resources.EVENT_ID_INIT_FAIL, error);
                            throw new InvalidCastException(error);
                        }
                    }
                }
            }
            // Builds a one-message summary of the endpoint and cache settings; it is traced after
            // the proxy is created.
            StringBuilder sb = new StringBuilder();
            sb.Append("Initializing AuthzServiceClient with configuration -\n");
            sb.Append("\tEndpoint: " + endpointConfigurationName + "\n");
            sb.Append("\tAuthorization Cache");
            if (aznCacheLifeTime == 0)
            {
                sb.Append(": disabled\n");
            }
            else
            {
                sb.Append(" Lifetime: " + aznCacheLifeTime + " seconds\n");
            }
            // A null or empty endpoint name uses the proxy's parameterless constructor, which
            // relies on the default endpoint in configuration.
            if ((String.IsNullOrEmpty(endpointConfigurationName)))
            {
                this.client = new AuthzServiceClient();
            }
            else
            {
                this.client = new AuthzServiceClient(endpointConfigurationName);
            }
            rtssTraceSource.TraceInformation(sb.ToString());
            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Initialization of AuthzServiceClient complete");
            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "AuthorizationClient.Initialize() exit");
        }

        /// <summary>
        /// Asks the service which resources the current subject may use for the given action. Only
        /// the action attribute is set, because the resource is what the service returns. The cache
        /// is never used on this path.
        /// </summary>
        public String[] GetEntitlements(String serviceName, String actionId)
        {
            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "AuthorizationClient.GetEntitlements() entry");
            RequestAttributes requestAttributes = new RequestAttributes();

            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Setting action: " + actionId);
            requestAttributes.ActionAttributes[AuthorizationClient.ATTR_ACTION_ID] = actionId;
            
            this.evaluationContext.RequestAttributes = requestAttributes;
            // A null response or a response without entitlements becomes an empty array, never
            // null.
            String[] entitlements = this.ProcessEntitlementsResponse(this.getEntitlements(serviceName, this.evaluationContext, null));
            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "AuthorizationClient.GetEntitlements() exit");
            return entitlements;
        }

        /// <summary>
        /// Each entitlement maps to one string: the text of the first value of the first attribute
        /// of its resource. Other attributes and values are dropped, and the output keeps the
        /// response order.
        /// </summary>
        private String[] ProcessEntitlementsResponse(EntitlementResponseType entitlementResponseType)
        {
            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "AuthorizationClient.ProcessEntitlementsResponse() entry");
            String[] entitlements = new String[0];
            if (entitlementResponseType != null)
            {
                if (entitlementResponseType.Entitlement != null)
                {
                    EntitlementType[] e = entitlementResponseType.Entitlement;
                    entitlements = new String[e.Length];

                    for (int i = 0; i < e.Length; i++)
                    {
                        // Assumes each entitlement carries a resource with at least one attribute
                        // and one value; otherwise this line throws rather than skipping the
                        // entry.
                        entitlements[i] = e[i].Resource.Attribute[0].AttributeValue[0].InnerText;
                    }
                    rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Entitlements found -" + String.Join("\n\t", entitlements));
                }
                else
                {
                    rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "No Entitlements found.");
                }
            }
            else
            {
                rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Entitlements response was null.");
            }
            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "AuthorizationClient.ProcessEntitlementsResponse() exit");
            return entitlements;
        }

        /// <summary>
        /// Builds an entitlement request with subject, action and environment sections but no
        /// resource section. The resource-id designator tells the service which attribute to list
        /// for resources whose decision would be Permit.
        /// </summary>
        private EntitlementResponseType getEntitlements(String serviceName, EvaluationContext context, XmlElement resourceContent)
        {
            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "AuthorizationClient.getEntitlements() entry");
            EntitlementRequestType request = new EntitlementRequestType();

            AttributeDesignatorsType designators = new AttributeDesignatorsType();
            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Adding Resource attribute designator");
            AttributeDesignatorType resourceDesignator = new AttributeDesignatorType();
            resourceDesignator.AttributeId = AuthorizationClient.ATTR_RESOURCE_ID;
            resourceDesignator.DataType = AuthorizationClient.DATA_TYPE_STRING;
            designators.ResourceAttributeDesignator = new AttributeDesignatorType[1]{resourceDesignator};
            request.AttributeDesignators = designators;

            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Adding Decision: Permit");
            // Only Permit outcomes are asked for, so the returned list holds allowed resources
            // alone.
            request.Decision = DecisionType.Permit;

            RequestType requestType = new RequestType();
            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Adding Subject attributes");
            // These serializers fill separate properties of requestType, so their order does not
            // affect the result.
            serializeSubjectAttributes(context, requestType);
            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Adding Action attributes");
            serializeActionAttributes(context, requestType);
            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Adding Environment attributes");
            serializeEnvironmentAttributes(context, requestType, serviceName);

            request.Request = requestType;
            EntitlementResponseType responseType = null;

            try
            {
                //
                // Attempt to evaluate the entitlements
                //
                rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Connecting to IBM Taltavel Security Policy Manager Runtime Security Services to Evaluate Entitlements");
                responseType = this.client.EvaluateEntitlements(request);
                rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Connection complete");
            }
            catch (System.ServiceModel.FaultException fault)
            {
                rtssTraceSource.TraceEvent(TraceEventType.Error, Resources.EVENT_ID_INIT_FAIL, "Error in connecting to IBM Taltavel Security Policy Manager Runtime Security Services.\n" + fault.Message + "\n" + fault.StackTrace);
                throw new System.Exception("Error in connecting to IBM Taltavel Security Policy Manager Runtime Security Services", fault);
            }
            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "AuthorizationClient.getEntitlements() exit");
            return responseType;
        }

        /// <summary>
        /// Checks one resource and action pair given as strings, so both are sent with the string
        /// data type. A new RequestAttributes replaces any attributes left in the context by an
        /// earlier call.
        /// </summary>
        public bool IsAccessAllowed(String serviceName, String resourceId, String actionId)
        {
            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "AuthorizationClient.IsAccessAllowed() entry");
            RequestAttributes requestAttributes = new RequestAttributes();

            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Setting resource: " + resourceId);
            requestAttributes.ResourceAttributes[AuthorizationClient.ATTR_RESOURCE_ID] = resourceId;
            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Setting action: " + actionId);
            requestAttributes.ActionAttributes[AuthorizationClient.ATTR_ACTION_ID] = actionId;
            
            this.evaluationContext.RequestAttributes = requestAttributes;
            bool allowed = this.isAccessAllowed(serviceName, this.evaluationContext, null);
            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "AuthorizationClient.IsAccessAllowed() exit");
            return allowed;
        }

        /// <summary>
        /// Uses the caller's RequestAttributes object and writes the resource and action ids into
        /// it, overwriting any values the caller put under those ids. The caller's extra attributes
        /// in every section are then sent too. The object stays referenced by evaluationContext
        /// after the call.
        /// </summary>
        public bool IsAccessAllowed(String serviceName, String resourceId, String actionId, RequestAttributes attributes)
        {
            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "AuthorizationClient.IsAccessAllowed() entry");
            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Setting resource: " + resourceId);
            attributes.ResourceAttributes[AuthorizationClient.ATTR_RESOURCE_ID] = resourceId;
            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Setting action: " + actionId);
            attributes.ActionAttributes[AuthorizationClient.ATTR_ACTION_ID] = actionId;

            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Setting request attributes");
            this.evaluationContext.RequestAttributes = attributes;
            bool allowed = this.isAccessAllowed(serviceName, this.evaluationContext, null);
            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "AuthorizationClient.IsAccessAllowed() exit");
            return allowed;
        }

        /// <summary>
        /// Same as the string overload, but the Uri values make getDataType send resource and
        /// action with the anyURI data type instead of string.
        /// </summary>
        public bool IsAccessAllowed(String serviceName, Uri resourceId, Uri actionId)
        {
            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "AuthorizationClient.IsAccessAllowed() entry");
            RequestAttributes requestAttributes = new RequestAttributes();

            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Setting resource: " + resourceId);
            requestAttributes.ResourceAttributes[AuthorizationClient.ATTR_RESOURCE_ID] = resourceId;
            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Setting action: " + actionId);
            requestAttributes.ActionAttributes[AuthorizationClient.ATTR_ACTION_ID] = actionId;

            this.evaluationContext.RequestAttributes = requestAttributes;
            bool allowed = this.isAccessAllowed(serviceName, this.evaluationContext, null);
            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "AuthorizationClient.IsAccessAllowed() exit");
            return allowed;
        }

        /// <summary>
        /// Like the Uri overload, but also embeds the given XML element in the request's
        /// ResourceContent. No entry trace message is written here.
        /// </summary>
        public bool IsAccessAllowed(String serviceName, Uri resourceId, Uri actionId, XmlElement resourceContent)
        {
            RequestAttributes requestAttributes = new RequestAttributes();

            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Setting resource: " + resourceId);
            requestAttributes.ResourceAttributes[AuthorizationClient.ATTR_RESOURCE_ID] = resourceId;
            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Setting action: " + actionId);
            requestAttributes.ActionAttributes[AuthorizationClient.ATTR_ACTION_ID] = actionId;

            this.evaluationContext.RequestAttributes = requestAttributes;
            bool allowed = this.isAccessAllowed(serviceName, this.evaluationContext, resourceContent);
            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "AuthorizationClient.IsAccessAllowed() exit");
            return allowed;
        }

        /// <summary>
        /// Builds one XACML request from the context and returns true only for a Permit decision.
        /// It goes to the service directly when the cache is off; otherwise it uses a cached
        /// decision keyed by the request's hash code.
        /// </summary>
        private bool isAccessAllowed(String serviceName, EvaluationContext context, XmlElement resourceContent)
        {
            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "AuthorizationClient.isAccessAllowed() entry");
            bool allowAccess = false;

            // Request serialization happens before any cache work because the cache key is
            // computed from the finished request.
            RequestType request = new RequestType();
            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Setting Subject attributes");
            serializeSubjectAttributes(context, request);
            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Setting Resource attributes");
            serializeResourceAttributes(context, request, resourceContent);
            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Setting Action attributes");
            serializeActionAttributes(context, request);
            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Setting Environment attributes");
            serializeEnvironmentAttributes(context, request, serviceName);

            try
            {
                //
                // If the authorization cache is off, then just make the request directly to the PDP
                //
                if (aznCache == null)
                {
                    rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Not using Authorization Cache");
                    rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Connecting to IBM Taltavel Security Policy Manager Runtime Security Services for Authorization");
                    ResultType[] results = this.client.EvaluateXACML(request);
                    rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Connection complete");
                    // Only the first result is read; Deny, NotApplicable and Indeterminate all
                    // give false, and an empty result array throws here.
                    allowAccess = results[0].Decision.Equals(DecisionType.Permit);
                }
                //
                // Otherwise, make sure the cache isn't too old.  If it is, clear it, and check the cache for a 
                // decision for this request, adding it to the cache if it wasn't there already.
                //
                else
                {
                    rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Using Authorization Cache");

                    //
                    // If the cache is too old, clear it.
                    //
                    if (DateTime.Now.Subtract(aznCacheCreated).TotalSeconds > aznCacheLifeTime)
                    {
                        lock (aznCache.SyncRoot)
                        {
                            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Authorization Cache expired.  Clearing.");
                            aznCache.Clear();
                            aznCacheCreated = DateTime.Now;
                            rtssTraceSource.TraceEvent(TraceEventType.Information, Resources.EVENT_ID_NORMAL, "Authorization Cache cleared.  Caching requests after: "+ aznCacheCreated);
                        }
                    }

                    // The hash is recomputed for the trace, the lookup, the read and the store;
                    // all four must give the same value for the same request object for a hit to
                    // work.
                    rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Checking Authorization Cache for decision for hashcode: " + SerializeRequestType.GetHashCode(request));
                    //
                    // If the cache already has a decision for this request, return it.
                    //
                    if (aznCache.ContainsKey(SerializeRequestType.GetHashCode(request)))
                    {
                        // Cached values are stored as bools below, so the unboxing cast holds for
                        // entries this method wrote.
                        allowAccess = (bool)aznCache[SerializeRequestType.GetHashCode(request)];
                        rtssTraceSource.TraceEvent(TraceEventType.Information, Resources.EVENT_ID_NORMAL, "Authorization Cache found matching hascode: "+SerializeRequestType.GetHashCode(request)+".  Result: "+allowAccess);
                    }
                    //
                    // Otherwise, call the PDP and check the decision, adding it to the cache.
                    //
                    else
                    {
                        rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Connecting to IBM Taltavel Security Policy Manager Runtime Security Services for Authorization");
                        ResultType[] results = this.client.EvaluateXACML(request);
                        rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Connection complete");
                        allowAccess = results[0].Decision.Equals(DecisionType.Permit);

                        // Writers take the SyncRoot lock. The lookup above runs outside it, so
                        // another thread may have stored a decision for the same key since the
                        // check; the later decision replaces it.
                        lock (aznCache.SyncRoot)
                        {
                            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Adding decision to Authorization Cache for hashcode: " + SerializeRequestType.GetHashCode(request));
                            aznCache[SerializeRequestType.GetHashCode(request)] = allowAccess;
                        }
                    }
                }
            }
            catch (System.ServiceModel.FaultException fault)
            {
                rtssTraceSource.TraceEvent(TraceEventType.Error, Resources.EVENT_ID_INIT_FAIL, "Error in connecting to IBM Taltavel Security Policy Manager Runtime Security Services.\n" + fault.Message + "\n" + fault.StackTrace);
                throw new System.Exception("Error in connecting to IBM Taltavel Security Policy Manager Runtime Security Services", fault);
            }
            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "AuthorizationClient.isAccessAllowed() exit");
            return allowAccess;
        }
        
        #region XACML Serialization
        
        /// <summary>
        /// Returns a subject carrying only the requesting-machine category and no attributes; the
        /// clientId argument does not reach the result.
        /// </summary>
        private SubjectType createRequestingMachine(String clientId)
        {
            SubjectType subject = new SubjectType();
            subject.SubjectCategory = "urn:oasis:names:tc:xacml:1.0:subject-category:requesting-machine";
            return subject;
        }

        /// <summary>
        /// Builds the single access-subject entry of the request. It uses handler values first
        /// (subject id, then groups, then roles) and adds Subject-section context attributes after
        /// them. With no handler, only context attributes are sent.
        /// </summary>
        private void serializeSubjectAttributes(EvaluationContext context, RequestType request)
        {
            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "AuthorizationClient.serializeSubjectAttributes() entry");
            List<AttributeType> newList = new List<AttributeType>();
            SubjectHandler subjectHandler = context.SubjectHandler;
            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Getting Subject attributes from handler.");

            if (subjectHandler != null)
            {
                String subjectId = subjectHandler.GetSubjectId();
                if (subjectId != null)
                {
                    // The subject id is always sent as a plain string. If it also parses as an
                    // X.500 distinguished name, a second attribute with the x500Name data type
                    // carries the form returned by the Name property.
                    AttributeType a = this.createAttribute(AuthorizationClient.ATTR_SUBJECT_ID, AuthorizationClient.DATA_TYPE_STRING, null, subjectId);
                    newList.Add(a);
                    try
                    {
                        X500DistinguishedName subject = new X500DistinguishedName(subjectId);
                        AttributeType b = this.createAttribute(AuthorizationClient.ATTR_SUBJECT_ID, AuthorizationClient.DATA_TYPE_X500NAME, null, subject.Name);
                        newList.Add(b);
                    }
                    catch (Exception e) when (e is System.Security.Cryptography.CryptographicException || e is FormatException)
                    {
                        rtssTraceSource.TraceEvent(TraceEventType.Error, Resources.EVENT_ID_INPUT_ERROR, "Invalid X500 Distinguished Name: " + subjectId + "\n" + e.Message);
                    }
                }

                // Each group follows the same rule as the subject id: a string attribute always,
                // plus an x500Name attribute when the group parses as a distinguished name. A null
                // array adds nothing.
                String[] groups = subjectHandler.GetGroupIds();
                if (groups != null)
                {
                    foreach (String group in groups)
                    {
                        AttributeType a = this.createAttribute(AuthorizationClient.ATTR_GROUP_ID, AuthorizationClient.DATA_TYPE_STRING, null, group);
                        newList.Add(a);
                        try
                        {
                            X500DistinguishedName subject = new X500DistinguishedName(group);
                            AttributeType b = this.createAttribute(AuthorizationClient.ATTR_GROUP_ID, AuthorizationClient.DATA_TYPE_X500NAME, null, subject.Name);
                            newList.Add(b);
                        }
                        catch (Exception e) when (e is System.Security.Cryptography.CryptographicException || e is FormatException)
                        {
                            rtssTraceSource.TraceEvent(TraceEventType.Error, Resources.EVENT_ID_INPUT_ERROR, "Invalid X500 Distinguished Name: " + group + "\n" + e.Message);
                        }
                    }
                }

                // Roles are sent only as strings, without the distinguished-name attempt.
                String[] roles = subjectHandler.GetRoles();
                if (roles != null)
                {
                    foreach (String role in roles)
                    {
                        AttributeType a = this.createAttribute(AuthorizationClient.ATTR_ROLE, AuthorizationClient.DATA_TYPE_STRING, null, role);
                        newList.Add(a);
                    }
                }
            }
            else
            {
                rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Subject Handler was null.");
            }
            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Getting Subject attributes from Context.");
            this.getAttributesForSection(context, EvaluationContext.Section.Subject, newList);
            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Creating Subject XACML.");
            SubjectType subjectType = new SubjectType();
            subjectType.SubjectCategory = "urn:oasis:names:tc:xacml:1.0:subject-category:access-subject";
            subjectType.Attribute = newList.ToArray();
            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Adding Subject XACML to the request.");
            // Assigning a new one-element array replaces any subject already on the request.
            request.Subject = new SubjectType[] { subjectType };
            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "AuthorizationClient.serializeSubjectAttributes() exit");
        }

        /// <summary>
        /// Builds the single resource entry from Resource-section context attributes; the resource
        /// id set by the public methods reaches the request through that section.
        /// </summary>
        private void serializeResourceAttributes(EvaluationContext context, RequestType request, XmlElement resourceContent)
        {
            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "AuthorizationClient.serializeResourceAttributes() entry");
            List<AttributeType> newList = new List<AttributeType>();
            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Getting Resource attributes from Context.");
            this.getAttributesForSection(context, EvaluationContext.Section.Resource, newList);
            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Creating Resource XACML.");
            ResourceType resourceType = new ResourceType();
            resourceType.Attribute = newList.ToArray();
            if (resourceContent != null)
            {
                // The caller's element is deep-imported into this.doc before appending, because
                // XmlNode.AppendChild rejects a node owned by a different XmlDocument. The import
                // copies the element, so the caller's node is not moved.
                XmlElement resourceContentElement = this.doc.CreateElement("xacml-context:ResourceContent", NS_XACML_CONTEXT);
                resourceContentElement.AppendChild(this.doc.ImportNode(resourceContent, true));
                resourceType.ResourceContent = resourceContentElement;
            }
            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Adding Resource XACML to the request.");
            request.Resource = new ResourceType[] { resourceType };
            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "AuthorizationClient.serializeResourceAttributes() exit");
        }

        /// <summary>
        /// Action attributes come only from the context's Action section, where the public methods
        /// put the action id.
        /// </summary>
        private void serializeActionAttributes(EvaluationContext context, RequestType request)
        {
            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "AuthorizationClient.serializeActionAttributes() entry");
            List<AttributeType> newList = new List<AttributeType>();
            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Getting Action attributes from Context.");
            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Creating Action XACML.");
            this.getAttributesForSection(context, EvaluationContext.Section.Action, newList);
            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Adding Action XACML to the request.");
            request.Action = newList.ToArray();
            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "AuthorizationClient.serializeActionAttributes() exit");
        }

        /// <summary>
        /// The environment always starts with a ContextId attribute whose value is serviceName and
        /// which has a fixed issuer; Environment-section context attributes follow it.
        /// </summary>
        private void serializeEnvironmentAttributes(EvaluationContext context, RequestType request, String serviceName)
        {
            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "AuthorizationClient.serializeEnvironmentAttributes() entry");
            List<AttributeType> newList = new List<AttributeType>();
            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Creating Environment XACML.");
            AttributeType a = this.createAttribute("ContextId", AuthorizationClient.DATA_TYPE_STRING, "http://security.taltavel.ibm.com/policy/distribution", serviceName);
            newList.Add(a);
            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Getting Environment attributes from Context.");
            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Creating Environment XACML.");
            this.getAttributesForSection(context, EvaluationContext.Section.Environment, newList);
            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Adding Environment XACML to the request.");
            request.Environment = newList.ToArray();
            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "AuthorizationClient.serializeEnvironmentAttributes() exit");
        }

        /// <summary>
        /// Appends one AttributeType per non-null value of every attribute id in the given section.
        /// For example, an id with values { "x", null, uri } adds two attributes, one string and
        /// one anyURI, both under that id.
        /// </summary>
        private void getAttributesForSection(EvaluationContext context, EvaluationContext.Section thisSection, List<AttributeType> attributeList)
        {
            String[] attributeIds = context.GetAttributeIds(thisSection);
            foreach (String id in attributeIds)
            {
                Object[] dataTypes = context.GetAttributeValues(thisSection, id);
                foreach (Object thisObj in dataTypes)
                {
                    if (thisObj != null)
                    {
                        String dataType = this.getDataType(thisObj);
                        String value = this.getSerializedValue(thisObj);
                        AttributeType a = this.createAttribute(id, dataType, null, value);
                        attributeList.Add(a);
                    }
                }
            }
        }

        /// <summary>
        /// Only String and Uri values are supported; any other value type throws a plain Exception,
        /// which ends request building.
        /// </summary>
        private String getDataType(Object thisObj)
        {
            if (thisObj is String)
            {
                return AuthorizationClient.DATA_TYPE_STRING;
            }
            else if (thisObj is Uri)
            {
                return AuthorizationClient.DATA_TYPE_URI;
            }
            else
            {
                throw new Exception();
            }
        }

        /// <summary>
        /// Uses ToString, so a Uri is sent in its display form as returned by Uri.ToString.
        /// </summary>
        private String getSerializedValue(Object thisObj)
        {
            return thisObj.ToString();
        }

        /// <summary>
        /// Creates an attribute with exactly one AttributeValue element owned by this.doc. Issuer
        /// is left unset when null, so no issuer value is added.
        /// </summary>
        private AttributeType createAttribute(String id, String dataType, String issuer, String value)
        {
            AttributeType attribute = new AttributeType();
            attribute.AttributeId = id;
            attribute.DataType = dataType;
            if (issuer != null)
            {
                attribute.Issuer = issuer;
            }
            // The value goes in as a text node, so characters such as '<' or '&' are escaped when
            // the XML is written and are not read as markup.
            XmlElement eValue = doc.CreateElement("AttributeValue", NS_XACML_CONTEXT);
            XmlText txtValue = doc.CreateTextNode(value);
            eValue.AppendChild(txtValue);
            attribute.AttributeValue = new System.Xml.XmlElement[] { eValue };
            return attribute;
        }

        #endregion
        #endregion
    }
}
