/*
 * Binds one handler entry of a configuration section to four string attributes. Each property
 * reads and writes the ConfigurationElement indexer under the same name as the property, so the
 * attribute names in the config file must match these names exactly.
 */
using System.Configuration;

namespace IBM.Taltavel.SecurityPolicyManager.RTSS
{
    /// <summary>
    /// Represents an &lt;addHandler&gt; element of &lt;AttributeHandlers&gt;.
    /// </summary>
    public class AttributeHandlerElement : ConfigurationElement
    {
        /// <summary>
        /// Name is the element's key, and Name, Section and Type are required: loading an entry
        /// that lacks any of them fails with a configuration error.
        /// </summary>
        [ConfigurationProperty("Name", IsRequired = true, IsKey = true)]
        public string Name
        {
            get
            {
                return (string)this["Name"];
            }
            set
            {
                this["Name"] = value;
            }
        }

        [ConfigurationProperty("Section", IsRequired = true)]
        public string Section
        {
            get
            {
                return (string)this["Section"];
            }
            set
            {
                this["Section"] = value;
            }
        }

        [ConfigurationProperty("Type", IsRequired = true)]
        public string Type
        {
            get
            {
                return (string)this["Type"];
            }
            set
            {
                this["Type"] = value;
            }
        }

        /// <summary>
        /// The new modifier hides ConfigurationElement's own Init member, so inside this class Init
        /// names this property.
        /// </summary>
        [ConfigurationProperty("Init", IsRequired = false)]
        public new string Init
        {
            get
            {
                return (string)this["Init"];
            }
            set
            {
                this["Init"] = value;
            }
        }
    }
}
