/*
 * Resolves the current thread principal and its Windows groups into Active Directory distinguished
 * names for an authorization request. GetSubjectId and GetGroupIds both pass each account name
 * through ConvertSAMtoDN. ConvertSAMtoDN strips any domain prefix and searches the global catalog
 * under the configured base DN, using a filter built from escaped values. If that search throws,
 * it falls back to a domain PrincipalContext lookup. Roles are not supplied. Every step is written
 * to the trace source, and the constructor logs the base DN so a misconfigured suffix shows up in
 * the trace.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices.ActiveDirectory;
using System.Diagnostics;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Threading;

namespace IBM.Taltavel.SecurityPolicyManager.RTSS
{
	public class ActiveDirectorySubjectHandler : SubjectHandler
	{
		private TraceSource rtssTraceSource = null;
		private string ldapSuffix_;

        public ActiveDirectorySubjectHandler()
            : this(null) {}

        public ActiveDirectorySubjectHandler(string ldapSuffix)
        {
			rtssTraceSource = new TraceSource("Runtime Security Services Client");
			rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "ActiveDirectorySubjectHandler() entry");
			ldapSuffix_ = ldapSuffix;

			StringBuilder configLog = new StringBuilder();
			configLog.Append("Active Directory Subject Handler configuration\n");
			configLog.Append("\tActive Directory Base DN: " + this.ldapSuffix_);
			rtssTraceSource.TraceInformation(configLog.ToString());

			rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "ActiveDirectorySubjectHandler() exit");            
        }

		/// <summary>
		/// Returns the principal's DN, or null when the lookup matches zero or several person
		/// objects; a failure of both lookups surfaces as ActiveDirectoryServerDownException from
		/// ConvertSAMtoDN.
		/// </summary>
		string SubjectHandler.GetSubjectId()
		{
			rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "ActiveDirectorySubjectHandler.GetSubjectId() entry");
			string subject = Thread.CurrentPrincipal.Identity.Name;

			// Before we do the AD lookup for a DN, let's try to see whether we have a UPN that we can convert to a Windows account name
			if (subject.Contains('@'))
			{
				WindowsIdentity id = null;
				try {
					id = new WindowsIdentity(Thread.CurrentPrincipal.Identity.Name);
					subject = id.Name;
					rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Windows Identity name: " + subject);
				}
				catch (Exception e) {
					rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_INPUT_ERROR, "Error getting Subject:\n" + e.Message + ".\nContinuing with Subject: " + subject);
				}
			}

			string dn = ConvertSAMtoDN(subject, "person");
			rtssTraceSource.TraceInformation("Subject is: " + dn);
			rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "ActiveDirectorySubjectHandler.GetSubjectId() exit");
			return dn;
		}

		/// <summary>
		/// Returns group DNs for the principal's token groups, or null when the token has no group
		/// collection.
		/// </summary>
		string[] SubjectHandler.GetGroupIds()
		{
			rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "ActiveDirectorySubjectHandler.GetGroupIds() entry");

			WindowsIdentity id = null;
			try
			{
				// When the identity is not a WindowsIdentity the cast throws, and a
				// WindowsIdentity is built from the identity name, which that constructor treats
				// as a UPN; a failure there propagates to the caller.
				id = (WindowsIdentity)Thread.CurrentPrincipal.Identity;
			}
			catch(Exception)
			{
				id = new WindowsIdentity(Thread.CurrentPrincipal.Identity.Name);
			}

			string[] groupDNs = null;

			// When Groups is null, groupDNs stays null. A token whose groups all fail to resolve
			// gives an empty array instead.
			IdentityReferenceCollection irc = id.Groups;
			//  NT SID -> SAM group name
			List<string> dns = new List<string>();

			if (irc != null)
			{
				foreach (IdentityReference identityRef in irc)
				{
					// A SID that maps to no account name, such as a deleted group's, is left out.
					string name = null;
					try
					{
						name = identityRef.Translate(typeof(NTAccount)).Value;
					}
					catch (IdentityNotMappedException)
					{
						rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Group " + identityRef.Value + " has no account name.");
					}

					if (name != null)
					{
						// Each NTAccount name such as DOMAIN\Staff is reduced to Staff and looked
						// up as a group; a null DN, meaning no unique match, is skipped.
						string dn = ConvertSAMtoDN(name, "group");

						if (dn != null)
						{
							dns.Add(dn);
						}
					}
				}

				groupDNs = dns.ToArray();
				rtssTraceSource.TraceInformation("Groups are: " + string.Join(", ", groupDNs));
			}
			else
			{
				rtssTraceSource.TraceInformation("No Groups found in the Windows Identity.  There are no groups.");
			}

			rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "ActiveDirectorySubjectHandler.GetGroupIds() exit");
			return groupDNs;
		}

		string[] SubjectHandler.GetRoles()
		{
			rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "ActiveDirectorySubjectHandler.GetRoles() entry");

			rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Active Directory Subject Handler does not support roles.");
			rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "ActiveDirectorySubjectHandler.GetRoles() exit");
			return null;
		}
		
		private string ConvertSAMtoDN(string samName, string ldapObjectclass)
		{
			rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "ActiveDirectorySubjectHandler.ConvertSAMtoDN() entry");

    		string distinguishedName = null;
    		// Only the text after the first backslash is kept, so a name with no backslash passes
    		// through unchanged.
    		int delimiterIndex = samName.IndexOf(@"\");

    		if ( delimiterIndex >= 0 )
    		{
    			samName = samName.Substring(delimiterIndex+1);
    		}

			try
			{
        		// Form the contextual base name
				using (DirectoryEntry searchRoot = new DirectoryEntry ("GC://" + ldapSuffix_))

				//Create a searcher
				using (DirectorySearcher searcher = new DirectorySearcher(searchRoot))
				{
					// establish the attributes that the searcher will return
					searcher.PropertiesToLoad.Add("distinguishedName");
					// establish the filter that the searcher will use
					searcher.Filter = "(&(objectclass="+EscapeLdapFilterValue(ldapObjectclass)+")(samAccountName="+EscapeLdapFilterValue(samName)+"))";
	                // Count must be exactly 1, so zero matches and duplicate samAccountName
	                // matches both leave the DN null.
	                using (SearchResultCollection results = searcher.FindAll())
	                if (results != null && results.Count == 1)
	                {
	                   		// Get the DN and add to DN list
	                   		distinguishedName = (String)results[0].Properties["distinguishedName"][0];
	                } 
				}

				rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "SAM Account Name:  " + samName + " --> DN: " + distinguishedName);
			}
			catch (Exception e)
			{
				rtssTraceSource.TraceEvent(TraceEventType.Error, Resources.EVENT_ID_INIT_FAIL, "Connection to Active Directory Failed.\n" + e.Message +"\n"+ e.StackTrace);
				// Try contacting the GC first because it takes too long for the call to timeout if
				// it fails to connect to a DC.
				try
				{
					// The fallback resolves only person and group; any other class string leaves
					// distinguishedName null.
					PrincipalContext ctx = new PrincipalContext(ContextType.Domain);
					if (ldapObjectclass.Equals("person"))
					{
						UserPrincipal userPrincipal = UserPrincipal.FindByIdentity(ctx, samName);

						if (userPrincipal != null)
						{
							distinguishedName= userPrincipal.DistinguishedName;
						}
					}
					else if (ldapObjectclass.Equals("group"))
					{
						GroupPrincipal groupPrincipal=GroupPrincipal.FindByIdentity(ctx, samName);

						if (groupPrincipal != null)
						{
							distinguishedName = groupPrincipal.DistinguishedName;
						}
					}
				}
				catch (Exception ex)
				{
					rtssTraceSource.TraceEvent(TraceEventType.Error, Resources.EVENT_ID_INIT_FAIL, "Connection to Active Directory Failed.\n" + ex.Message +"\n"+ ex.StackTrace);
					// Callers get the global catalog error as message and inner exception; the
					// fallback error appears only in the trace.
					throw new ActiveDirectoryServerDownException(e.Message, e);
				}
			}
			rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "ActiveDirectorySubjectHandler.ConvertSAMtoDN() exit");
			return distinguishedName;
		}

		// Escapes the characters that have a special meaning in an LDAP search filter.
		private static string EscapeLdapFilterValue(string value)
		{
			// Null or empty input is returned as is.
			if (string.IsNullOrEmpty(value))
			{
				return value;
			}

			// Each special character becomes a backslash and two hex digits, so a*b(c) becomes
			// a\2ab\28c\29. All other characters are copied unchanged.
			StringBuilder escaped = new StringBuilder();
			foreach (char c in value)
			{
				switch (c)
				{
					case '\\': escaped.Append(@"\5c"); break;
					case '*': escaped.Append(@"\2a"); break;
					case '(': escaped.Append(@"\28"); break;
					case ')': escaped.Append(@"\29"); break;
					case '\0': escaped.Append(@"\00"); break;
					default: escaped.Append(c); break;
				}
			}
			return escaped.ToString();
		}
	}
}
