using System;
using System.Diagnostics;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices.ActiveDirectory;
using System.Security.Principal;
using System.Text;
using IBM.Taltavel.SecurityPolicyManager.MOSS.Trace;
using IBM.Taltavel.SecurityPolicyManager.RTSS;
using System.Collections.Generic;


namespace IBM.Taltavel.SecurityPolicyManager.MOSS.EventReceiver
{
    /// <summary>
    /// Builds extended subject (conforming to the LDAP 3.0 specification) utilizing Active Directory.
    /// For production code it is recomended to cache any Active Directory searches and lookup data. 
    /// This example takes a pessimistic approach and always retrieves the latest data.
    /// </summary>
    public class ActiveDirectorySubjectHandler : SubjectHandler
    {
        string ldapSuffix_;

        private void WriteLog(string msg)
        {
            WriteLog(TraceLevel.Verbose, msg);
        }

        private void WriteLog(TraceLevel traceLevel, string msg)
        {
            TSPMTraceProvider.Trace(TSPMTraceProvider.IER, traceLevel, msg);
        }

        /// <summary>
        /// Builds an extended subject (conforming to the LDAP 3.0 specification) utilizing
        /// Active Directory.
        /// </summary>
        /// <param name="ldapSuffix">The base DN under which users and groups are searched.</param>
        public ActiveDirectorySubjectHandler(string ldapSuffix)
        {
            WriteLog("ActiveDirectorySubjectHandler(): Initialized with AD Base DN: " + ldapSuffix);
            this.ldapSuffix_ = ldapSuffix;
        }

        public ActiveDirectorySubjectHandler()
        {
            WriteLog("ActiveDirectorySubjectHandler(): Initialized with no AD Base DN");
        }

        /// <summary>
        /// Returns the group ids that reference this user. Each group is passed up as its
        /// distinguished name, so that groups with the same name in two or more LDAP
        /// repositories can be told apart.
        /// 		
        /// See also: LDAP Specification: RFC 1777, RFC 2078 & RFC 2253 
        /// </summary>
        /// <returns>Group Ids attributable to this user</returns>		
        string[] SubjectHandler.GetGroupIds()
        {
            StringBuilder logtext = new StringBuilder();
            logtext.AppendLine("ActiveDirectorySubjectHandler.GetGroupIds(): entry");
            WindowsIdentity wi = WindowsIdentity.GetCurrent();
            logtext.AppendLine("ActiveDirectorySubjectHandler.GetGroupIds(): WindowsIdentity.GetCurrent().Name: " + WindowsIdentity.GetCurrent().Name);
            IdentityReferenceCollection irCollection = wi.Groups;
            List<string> groups = new List<string>();
            if (irCollection != null)
            {
                logtext.AppendLine("ActiveDirectorySubjectHandler.GetGroupIds(): Groups: ");
                foreach (IdentityReference identityRef in irCollection)
                {
                    // A SID with no account name, such as a deleted group's, is left out.
                    String name = null;
                    try
                    {
                        name = identityRef.Translate(typeof(NTAccount)).Value;
                    }
                    catch (IdentityNotMappedException)
                    {
                        logtext.AppendLine("\tNo account name: " + identityRef.Value);
                    }
                    if (name != null)
                    {
                        logtext.AppendLine("\tName: " + name);
                        string distName = ConvertSAMtoDN(name, "group");
                        if (distName != null)
                        {
                            groups.Add(distName);
                            logtext.AppendLine("\t\tDN: " + distName);
                        }
                    }
                }
            }
            logtext.AppendLine("ActiveDirectorySubjectHandler.GetGroupIds(): exit");
            WriteLog(logtext.ToString());
            return groups.ToArray();
        }


        /// <summary>
        /// Returns the roles the user is assigned to. This method is not used and can be revised to support
        /// business logic. See also, Resource Adapter.
        /// </summary>
        /// <returns>Roles assigned to user</returns>
        string[] SubjectHandler.GetRoles()
        {
            // Returns null, not an empty array.
            return null;
        }

        /// <summary>
        /// Builds the extended subject assigned to this user. The LDAP suffix is defined by the base attribute with the
        /// config using a security policy.
        /// </summary>
        /// <returns>Extended subject associated with the user. See Active Directory docs for example.</returns>
        string SubjectHandler.GetSubjectId()
        {
            WriteLog("ActiveDirectorySubjectHandler.GetSubjectId: WindowsIdentity.GetCurrent().Name: " + WindowsIdentity.GetCurrent().Name);
            // Uses the process's Windows identity, not the SharePoint user, so the result follows
            // whatever account the code is running as.
            return ConvertSAMtoDN(WindowsIdentity.GetCurrent().Name, "person");
        }

        /// <summary>
        /// Returns the distinguished name for a DOMAIN\name or bare account name of the given
        /// objectclass. Returns null when the search finds zero or more than one match, so
        /// duplicates across domains give no DN.
        /// </summary>
        private string ConvertSAMtoDN(string samName, string ldapObjectclass)
        {
            // Drops the domain prefix: "CORP\jsmith" becomes "jsmith", because samAccountName
            // holds only the bare name.
            int pos = samName.IndexOf("\\");
            if (pos >= 0)
                samName = samName.Substring(pos + 1);
            try 
            {
                using (DirectoryEntry entry = new DirectoryEntry("GC://" + ldapSuffix_))
                using (DirectorySearcher searcher = new DirectorySearcher(entry))
                {
                    searcher.PropertiesToLoad.Add("distinguishedName");
                    // Both values are escaped so characters like "*" or "(" in a name cannot change
                    // the filter.
                    searcher.Filter = "(&(objectclass=" + EscapeLdapFilterValue(ldapObjectclass) + ")" + "(samAccountName=" + EscapeLdapFilterValue(samName) + "))";
                    using (SearchResultCollection searchResults = searcher.FindAll())
                    if (searchResults != null && searchResults.Count == 1)
                    {
                        return (string)searchResults[0].Properties["distinguishedName"][0];
                    }
                }
            }
            catch (Exception e)
            {
                WriteLog(TraceLevel.Error, "ActiveDirectorySubjectHandler.ConvertSAMtoDN(): Connection to Active Directory Failed.\n" + e.Message + "\n" + e.StackTrace);
                try
                {
                    // Active Directory search can fail if process is running in non-AD domain (e.g. local account).
                    // Try using .NET Framework principal classes - they use different ports so may work when direct LDAP fails.
                    PrincipalContext principalContext = new PrincipalContext(ContextType.Domain);

                    // Only "person" and "group" are tried. For "person" with no match, control
                    // falls to the else branch and returns null.
                    if (ldapObjectclass.Equals("person"))
                    {
                        UserPrincipal userPrincipal = UserPrincipal.FindByIdentity(principalContext, samName);
                        if (userPrincipal != null)
                        {
                            return userPrincipal.DistinguishedName;
                        }
                    }
                    if (ldapObjectclass.Equals("group"))
                    {
                        GroupPrincipal groupPrincipal = GroupPrincipal.FindByIdentity(principalContext, samName);
                        if (groupPrincipal != null)
                        {
                            return groupPrincipal.DistinguishedName;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
                catch (Exception e2)
                {
                    WriteLog(TraceLevel.Error, "ActiveDirectorySubjectHandler.ConvertSAMtoDN(): Connection to Active Directory Failed.\n" + e2.Message + "\n" + e2.StackTrace);

                    // The inner failure is logged, but the exception thrown wraps the first LDAP
                    // failure.
                    throw new ActiveDirectoryServerDownException(e.Message, e);
                }
            }
            return null;
        }

        /// <summary>
        /// Escapes the characters that are special in LDAP filter values as a backslash plus two
        /// hex digits, e.g. "a*b" becomes "a\2ab". The backslash case must stay so existing
        /// backslashes cannot be read as escapes.
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            StringBuilder escaped = new StringBuilder();
            foreach (char ch in value)
            {
                switch (ch)
                {
                    case '\\':
                        escaped.Append("\\5c");
                        break;
                    case '*':
                        escaped.Append("\\2a");
                        break;
                    case '(':
                        escaped.Append("\\28");
                        break;
                    case ')':
                        escaped.Append("\\29");
                        break;
                    case '\0':
                        escaped.Append("\\00");
                        break;
                    default:
                        escaped.Append(ch);
                        break;
                }
            }
            return escaped.ToString();
        }
    }
}
