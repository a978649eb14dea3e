/*
 * Maps the required BaseDN attribute of the ActiveDirectory subject handler element to a string
 * property; configuration loading fails if it is absent.
 */
using System.Configuration;

namespace IBM.Taltavel.SecurityPolicyManager.RTSS
{
    public class ActiveDirectorySubjectHandlerElement : ConfigurationElement
    {
        [ConfigurationProperty("BaseDN", IsRequired = true)]
        public string BaseDN
        {
            get
            {
                return (string)this["BaseDN"];
            }
            set
            {
                this["BaseDN"] = value;
            }
        }

    }
}
