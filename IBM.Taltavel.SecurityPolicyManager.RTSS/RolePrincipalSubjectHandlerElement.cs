/*
 * Maps the optional ChainingRoleProvider attribute of the RolePrincipal subject handler element to
 * a string, read and written through the element's indexer.
 */
using System.Configuration;

namespace IBM.Taltavel.SecurityPolicyManager.RTSS
{
    public class RolePrincipalSubjectHandlerElement : ConfigurationElement
    {
        [ConfigurationProperty("ChainingRoleProvider", IsRequired = false)]
        public string ChainingRoleProvider
        {
            get
            {
                return (string)this["ChainingRoleProvider"];
            }
            set
            {
                this["ChainingRoleProvider"] = value;
            }
        }
    }
}
