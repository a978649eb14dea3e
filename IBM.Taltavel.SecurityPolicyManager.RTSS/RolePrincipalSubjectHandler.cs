/*
 * Supplies subject, role and group ids from ASP.NET role data for an authorization request. With a
 * chaining role provider name configured, roles come from that provider for the current identity
 * name, and the subject is that name. Without one, both come from the thread's RolePrincipal.
 * Groups are the same array as roles, so policies written against groups also see application
 * roles.
 */
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Security;
using IBM.Taltavel.SecurityPolicyManager.RTSS;

public class RolePrincipalSubjectHandler : SubjectHandler
{
	/// <summary>
	/// Name of a configured role provider; null or empty selects the RolePrincipal path in both
	/// GetRoles and GetSubjectId.
	/// </summary>
	private string _chainingProviderName;
	private TraceSource rtssTraceSource = null;

	public RolePrincipalSubjectHandler()
        : this(null)
    {}

    public RolePrincipalSubjectHandler(string chainingRoleProvider)
    {
		rtssTraceSource = new TraceSource("Runtime Security Services Client");
		rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "RolePrincipalSubjectHandler() entry");
		_chainingProviderName = chainingRoleProvider;

		// The configuration is logged only when a provider name is set.
		StringBuilder configLog = new StringBuilder();

		if (!string.IsNullOrEmpty(_chainingProviderName))
		{
			configLog.Append("Role Principal Subject Handler configuration\n");
			configLog.Append("\tChaining Role Provider: " + _chainingProviderName);
			rtssTraceSource.TraceInformation(configLog.ToString());
		}
		rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "RolePrincipalSubjectHandler() exit");
    }

	public string[] GetGroupIds()
	{
		rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "RolePrincipalSubjectHandler.GetGroupIds() entry");

		rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Role Principal Subject Handler does not support groups.  Returning roles to provide support for Application Roles.");
		rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "RolePrincipalSubjectHandler.GetGroupIds() exit");
        return GetRoles();
	}

    public string[] GetRoles()
	{
		rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "RolePrincipalSubjectHandler.GetRoles() entry");
		string[] roles = null;

		if (!string.IsNullOrEmpty(_chainingProviderName))
		{
			rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Getting Roles from configured chaining Role Provider.");
			// The name must match a provider registered in the role manager configuration; the
			// result is whatever that provider reports for the identity name.
			roles = Roles.Providers[_chainingProviderName].GetRolesForUser(Thread.CurrentPrincipal.Identity.Name);
		}
		else
		{
			rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Getting Roles from Role Principal.");
			// A principal that is not a RolePrincipal, like an unset one, gives no roles.
			RolePrincipal current = Thread.CurrentPrincipal as RolePrincipal;

			if (current != null)
			{
				roles = current.GetRoles();
			}
		}

		// Null and empty arrays are logged differently, so the trace shows whether roles were
		// unavailable or simply none; both are returned unchanged.
		if (roles != null)
		{
			if (roles.Length > 0)
			{
				rtssTraceSource.TraceInformation("Roles are: " + string.Join(", ", roles));
			}
			else
			{
				rtssTraceSource.TraceInformation("There are no roles.");
			}
		}
		else
		{
			rtssTraceSource.TraceInformation("Roles were null.");
		}
		
		rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "RolePrincipalSubjectHandler.GetRoles() exit");
		return roles;
	}

	public string GetSubjectId()
	{
		rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "RolePrincipalSubjectHandler.GetSubjectId() entry");
		string subject = null;

		if (!string.IsNullOrEmpty(_chainingProviderName))
		{
			rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Getting Subject from current Identity.");
			// The subject is the bare identity name, with no conversion.
			subject = Thread.CurrentPrincipal.Identity.Name;
		}
		else
		{
			rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Getting Subject from Role Principal.");
			RolePrincipal current = (RolePrincipal)Thread.CurrentPrincipal;

			if (current != null)
			{
				subject = current.Identity.Name;
			}
		}

		rtssTraceSource.TraceInformation("Subject is: " + subject);
		rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "RolePrincipalSubjectHandler.GetSubjectId() exit");
		return subject;
	}
}
