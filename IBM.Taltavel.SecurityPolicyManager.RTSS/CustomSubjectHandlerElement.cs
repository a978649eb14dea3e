/*
 * Holds the settings of the Custom subject handler element as three string attributes: a required
 * AssemblyName, plus optional AssemblyType and CustomProperties. Each is read and written through
 * the element's indexer under the same key as its attribute.
 */
using System.Configuration;

namespace IBM.Taltavel.SecurityPolicyManager.RTSS
{
    public class CustomSubjectHandlerElement : ConfigurationElement
    {
        [ConfigurationProperty("AssemblyName", IsRequired = true)]
        public string AssemblyName
        {
            get
            {
                return (string)this["AssemblyName"];
            }
            set
            {
                this["AssemblyName"] = value;
            }
        }

        [ConfigurationProperty("AssemblyType", IsRequired = false)]
        public string AssemblyType
        {
            get
            {
                return (string)this["AssemblyType"];
            }
            set
            {
                this["AssemblyType"] = value;
            }
        }

        /// <summary>
        /// Kept as one unparsed string; any structure inside it is left to whatever reads it.
        /// </summary>
        [ConfigurationProperty("CustomProperties", IsRequired = false)]
        public string CustomProperties
        {
            get
            {
                return (string)this["CustomProperties"];
            }
            set
            {
                this["CustomProperties"] = value;
            }
        }
    }
}
