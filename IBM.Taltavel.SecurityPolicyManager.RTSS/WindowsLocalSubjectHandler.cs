/*
 * Reports the current Windows principal's account name and group names without any directory
 * lookup. The subject is taken only from an authenticated identity. Groups are the NTAccount names
 * translated from the token's group SIDs, and roles are not supplied. Each method reads
 * Thread.CurrentPrincipal afresh, so results follow whatever principal is set at the time of the
 * call.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Principal;
using System.Threading;

namespace IBM.Taltavel.SecurityPolicyManager.RTSS
{
	public class WindowsLocalSubjectHandler : SubjectHandler
	{
		private TraceSource rtssTraceSource = null;

		public WindowsLocalSubjectHandler()
        {
			rtssTraceSource = new TraceSource("Runtime Security Services Client");
			rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "WindowsLocalSubjectHandler() entry");
			rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "WindowsLocalSubjectHandler() exit");
        }

		string SubjectHandler.GetSubjectId()
		{
			rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "WindowsLocalSubjectHandler.GetSubjectId() entry");
			string subject = null;

			// An unauthenticated identity gives a null subject rather than its name.
			if (Thread.CurrentPrincipal.Identity.IsAuthenticated)
			{
				rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Getting Subject from current Identity.");
				subject = Thread.CurrentPrincipal.Identity.Name;
			}
			else
			{
				rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Current Identity is unauthenticated.  Ignoring Subject.");
			}

			rtssTraceSource.TraceInformation("Subject is: " + subject);
			rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "WindowsLocalSubjectHandler.GetSubjectId() exit");
			return subject;
		}

		string[] SubjectHandler.GetGroupIds()
		{
			rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "WindowsLocalSubjectHandler.GetGroupIds() entry");
			IIdentity id = Thread.CurrentPrincipal.Identity;
			string[] groups = null;

			// Any non-Windows identity, such as a generic or forms identity, leaves groups null.
			if (id is WindowsIdentity)
			{
				rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Getting Groups from current Identity.");
				WindowsIdentity current = (WindowsIdentity)Thread.CurrentPrincipal.Identity;
				IdentityReferenceCollection irc = current.Groups;
				List<string> localGroups = new List<string>();

				if (irc != null)
				{
					foreach (IdentityReference ir in irc)
					{
						// A SID that maps to no account name, such as a deleted group's, is left out.
						string name = null;
						try
						{
							// Names come back in forms such as DOMAIN\Group or BUILTIN\Users, not
							// as distinguished names.
							name = ir.Translate(typeof(NTAccount)).Value;
						}
						catch (IdentityNotMappedException)
						{
							rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Group " + ir.Value + " has no account name.");
						}

						if (name != null)
						{
							localGroups.Add(name);
						}
					}

					// groups stays null when the token reports no group collection, and is empty
					// when no SID translates.
					groups = localGroups.ToArray();
				}
			}
			else
			{
				rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Current Identity is not a Windows Identity");
			}

			// Null and empty are logged apart but returned unchanged.
			if (groups != null)
			{
				if (groups.Length > 0)
				{
					rtssTraceSource.TraceInformation("Groups are: " + string.Join(", ", groups));
				}
				else
				{
					rtssTraceSource.TraceInformation("There are no groups.");
				}
			}
			else
			{
				rtssTraceSource.TraceInformation("Groups were null.");
			}
			
			rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "WindowsLocalSubjectHandler.GetGroupIds() exit");
			return groups;
		}

		string[] SubjectHandler.GetRoles()
		{
			rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "WindowsLocalSubjectHandler.GetRoles() entry");

			rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "Windows Local Subject Handler does not support roles.");
			rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "WindowsLocalSubjectHandler.GetRoles() exit");
			return null;
		}
	}
}
