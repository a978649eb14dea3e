// Stand-in for System.DirectoryServices.AccountManagement, which Mono does not have: a domain
// context finds a user or group by sAMAccountName over LDAP, through Mono's System.DirectoryServices,
// in the directory named by DIRECTORY_URL (default LDAP://127.0.0.1:3890/dc=example,dc=com, the
// directory stand-in of stubs/directory).
using System.DirectoryServices;
using System.Text;

namespace System.DirectoryServices.AccountManagement
{
    public enum ContextType
    {
        Machine,
        Domain,
        ApplicationDirectory,
    }

    public class PrincipalContext : IDisposable
    {
        private readonly string url;

        /// <summary>
        /// Every ContextType reads the same directory URL, unlike the real class, which chooses the
        /// store from it.
        /// </summary>
        public PrincipalContext(ContextType contextType)
        {
            ContextType = contextType;
            url = Environment.GetEnvironmentVariable("DIRECTORY_URL") ?? "LDAP://127.0.0.1:3890/dc=example,dc=com";
        }

        public ContextType ContextType { get; private set; }

        /// <summary>The distinguishedName of the one entry of the class with that sAMAccountName; null unless exactly one matches.</summary>
        internal string Find(string objectClass, string samAccountName)
        {
            using (DirectoryEntry root = new DirectoryEntry(url))
            using (DirectorySearcher searcher = new DirectorySearcher(root, "(&(objectClass=" + objectClass + ")(sAMAccountName=" + Escape(samAccountName) + "))", new[] { "distinguishedName" }))
            {
                SearchResultCollection results = searcher.FindAll();
                if (results == null || results.Count != 1)
                {
                    return null;
                }
                ResultPropertyValueCollection values = results[0].Properties["distinguishedName"];
                return values == null || values.Count == 0 ? null : (string)values[0];
            }
        }

        private static string Escape(string value)
        {
            StringBuilder escaped = new StringBuilder();
            foreach (char c in value)
            {
                escaped.Append("\\*()\0".IndexOf(c) >= 0 ? "\\" + ((int)c).ToString("x2") : c.ToString());
            }
            return escaped.ToString();
        }

        public void Dispose()
        {
        }
    }

    public abstract class Principal
    {
        public string DistinguishedName { get; protected set; }
    }

    public class UserPrincipal : Principal
    {
        /// <summary>
        /// This stub matches only sAMAccountName and gives null when several entries match. The
        /// real FindByIdentity also tries other identity forms, such as the distinguished name or
        /// SID, and throws MultipleMatchesException on several matches.
        /// </summary>
        public static UserPrincipal FindByIdentity(PrincipalContext context, string identityValue)
        {
            string dn = context.Find("person", identityValue);
            return dn == null ? null : new UserPrincipal { DistinguishedName = dn };
        }
    }

    public class GroupPrincipal : Principal
    {
        public static GroupPrincipal FindByIdentity(PrincipalContext context, string identityValue)
        {
            string dn = context.Find("group", identityValue);
            return dn == null ? null : new GroupPrincipal { DistinguishedName = dn };
        }
    }
}
