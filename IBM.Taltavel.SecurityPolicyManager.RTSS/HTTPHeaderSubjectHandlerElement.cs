/*
 * Holds the optional attributes of the HTTPHeader subject handler element as strings: which
 * request headers carry the user and the groups, and what text to add before and after each user
 * or group value. The six values mirror the six parameters of the HTTPHeaderSubjectHandler
 * constructor, which treats a null or empty user header as a request for its default header. Each
 * property reads and writes the element's indexer under the same key as its attribute name.
 */
using System.Configuration;

namespace IBM.Taltavel.SecurityPolicyManager.RTSS
{
    public class HTTPHeaderSubjectHandlerElement : ConfigurationElement
    {
        [ConfigurationProperty("UserHeader", IsRequired = false)]
        public string UserHeader
        {
            get
            {
                return (string)this["UserHeader"];
            }
            set
            {
                this["UserHeader"] = value;
            }
        }

        [ConfigurationProperty("UserDNPrefix", IsRequired = false)]
        public string UserDNPrefix
        {
            get
            {
                return (string)this["UserDNPrefix"];
            }
            set
            {
                this["UserDNPrefix"] = value;
            }
        }

        [ConfigurationProperty("UserDNSuffix", IsRequired = false)]
        public string UserDNSuffix
        {
            get
            {
                return (string)this["UserDNSuffix"];
            }
            set
            {
                this["UserDNSuffix"] = value;
            }
        }

        /// <summary>
        /// When passed to HTTPHeaderSubjectHandler as the group header name, an empty value turns
        /// off group lookup altogether.
        /// </summary>
        [ConfigurationProperty("GroupsHeader", IsRequired = false)]
        public string GroupsHeader
        {
            get
            {
                return (string)this["GroupsHeader"];
            }
            set
            {
                this["GroupsHeader"] = value;
            }
        }

        [ConfigurationProperty("GroupDNPrefix", IsRequired = false)]
        public string GroupDNPrefix
        {
            get
            {
                return (string)this["GroupDNPrefix"];
            }
            set
            {
                this["GroupDNPrefix"] = value;
            }
        }

        [ConfigurationProperty("GroupDNSuffix", IsRequired = false)]
        public string GroupDNSuffix
        {
            get
            {
                return (string)this["GroupDNSuffix"];
            }
            set
            {
                this["GroupDNSuffix"] = value;
            }
        }
    }
}
