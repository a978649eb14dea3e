/*
 * Configuration element whose only attribute is an optional Name, kept in the base class's
 * property bag.
 */
using System.Configuration;

namespace IBM.Taltavel.SecurityPolicyManager.RTSS
{
    public class EndpointConfigurationElement : ConfigurationElement
    {
        [ConfigurationProperty("Name", IsRequired = false)]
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
    }
}
