/*
 * Maps the required CacheLifetime attribute of the AuthorizationCache element to an int; the
 * getter reparses the stored value's text on every read.
 */
using System.Configuration;

namespace IBM.Taltavel.SecurityPolicyManager.RTSS
{
    public class AznCacheConfigurationElement: ConfigurationElement
    {

        [ConfigurationProperty("CacheLifetime", IsRequired = true)]
        public int CacheLifetime
        {
            get
            {
                return int.Parse(base["CacheLifetime"].ToString());
            }
            set
            {
                base["CacheLifetime"] = value;
            }
        }

    }
}
