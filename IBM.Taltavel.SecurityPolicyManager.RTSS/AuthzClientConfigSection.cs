/*
 * Defines the client configuration section as a tree of nested elements: a required endpoint
 * element, an optional authorization cache element, a subject handler element and a collection of
 * attribute handlers. Each property reads and writes the section's attribute bag through its
 * indexer, keyed by the same name as its ConfigurationProperty attribute, so the string key and
 * the attribute name must change together. Configuration loading fails if the required endpoint
 * element is missing.
 */
using System.Configuration;

namespace IBM.Taltavel.SecurityPolicyManager.RTSS
{
    /// <summary>
    /// Represents the client configuration section within a configuration file.
    /// </summary>
    public class AuthzClientConfigSection : ConfigurationSection
    {
        /// <summary>
        /// Gets or sets the &lt;EndpointConfiguration&gt; element.
        /// </summary>
        [ConfigurationProperty("EndpointConfiguration", IsRequired = true)]
        public EndpointConfigurationElement EndpointConfiguration
        {
            get
            {
                return (EndpointConfigurationElement)this["EndpointConfiguration"];
            }
            set
            {
                this["EndpointConfiguration"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the &lt;AuthorizationCache&gt; element.
        /// </summary>
        [ConfigurationProperty("AuthorizationCache", IsRequired=false)]
        public AznCacheConfigurationElement AuthorizationCache
        {
            get
            {
                return (AznCacheConfigurationElement)this["AuthorizationCache"];
            }
            set
            {
                this["AuthorizationCache"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the &lt;SubjectHandler&gt; element.
        /// </summary>
        [ConfigurationProperty("SubjectHandler")]
        public SubjectHandlerElement SubjectHandler
        {
            // No IsRequired is given, so the element is optional; when it is absent, the getter
            // still returns a default element instance rather than null.
            get
            {
                return (SubjectHandlerElement)this["SubjectHandler"];
            }
            set
            {
                this["SubjectHandler"] = value;
            }
        }

        /// <summary>
        /// Gets or sets the &lt;AttributeHandlers&gt; element.
        /// </summary>
        [ConfigurationProperty("AttributeHandlers", IsDefaultCollection = false)]
        [ConfigurationCollection(typeof(AttributeHandlersCollectionElement),
            AddItemName = "addHandler")]
        public AttributeHandlersCollectionElement AttributeHandlers
        {
            get
            {
                // Reads through base rather than this, which reach the same indexer here because
                // the class declares none of its own; the ConfigurationCollection attribute makes
                // each child entry appear as addHandler.
                return
                    (AttributeHandlersCollectionElement)base["AttributeHandlers"];
            }
            set
            {
                this["AttributeHandlers"] = value;
            }
        }
    }
}
