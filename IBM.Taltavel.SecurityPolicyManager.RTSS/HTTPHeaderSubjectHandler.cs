/*
 * Implements SubjectHandler by reading the subject's identity and group membership from headers of
 * the current ASP.NET request. The constructor fixes which headers to read and what text to wrap
 * around each value, and logs that configuration once; the three interface methods then read
 * HttpContext.Current on every call. Subject and group values are percent-decoded and wrapped with
 * the configured prefix and suffix, and roles are not supported. Each method traces entry and exit
 * at Verbose level on one named trace source.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Web;
using System.Xml.Serialization;
using System.Text;


namespace IBM.Taltavel.SecurityPolicyManager.RTSS
{
    /// <summary>
    /// A Subject handler that parses the HTTP header to get the list of user's groups.
    /// </summary>
    public class HTTPHeaderSubjectHandler : SubjectHandler
    {
        /// <summary>
        /// Header read for the subject when the constructor receives a null or empty user header
        /// name.
        /// </summary>
        private const string DEFAULT_SUBJECT_HEADER = "iv-user-l";
        /// <summary>
        /// Named trace source; its listeners and level come from whatever diagnostics configuration
        /// declares a source with the same name.
        /// </summary>
        TraceSource rtssTraceSource;

        private string _httpUserHeaderName;
        private string _userDNPrefix;
        private string _userDNSuffix;
        /// <summary>
        /// When null or empty, GetGroupIds returns null without touching the request.
        /// </summary>
        private string _httpGroupHeaderName;
        private string _groupDNPrefix;
        private string _groupDNSuffix;

        /// <summary>
        /// Creates a HTTPHeader subject handler using the specified parameters.
        /// </summary>
        /// <param name="httpUserHeaderName">HTTP header containing the user DN</param>
        /// <param name="userDNPrefix">Prefix for the user DN</param>
        /// <param name="userDNSuffix">Suffix for the user DN</param>
        /// <param name="httpGroupHeaderName">HTTP header containing the group DNs</param>
        /// <param name="groupDNPrefix">Prefix for each group DN</param>
        /// <param name="groupDNSuffix">Suffix for each group DN</param>
        public HTTPHeaderSubjectHandler
            (string httpUserHeaderName, string userDNPrefix, string userDNSuffix,
            string httpGroupHeaderName, string groupDNPrefix, string groupDNSuffix)
        {
            // Created before anything else so the entry trace and the configuration log below can
            // be written.
            rtssTraceSource = new TraceSource("Runtime Security Services Client");
            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL,
                "HTTPHeaderSubjectHandler() entry");

            if (string.IsNullOrEmpty(httpUserHeaderName))
            {
                _httpUserHeaderName = DEFAULT_SUBJECT_HEADER;
            }
            else
            {
                _httpUserHeaderName = httpUserHeaderName;
            }

            // Prefixes, suffixes and the group header name are stored as given, including null;
            // later code tests them with IsNullOrEmpty, and concatenating a null adds nothing.
            _userDNPrefix = userDNPrefix;
            _userDNSuffix = userDNSuffix;
            _httpGroupHeaderName = httpGroupHeaderName;
            _groupDNPrefix = groupDNPrefix;
            _groupDNSuffix = groupDNSuffix;

            // Only settings that have a value are logged, so a missing line means that setting is
            // null or empty.
            StringBuilder configLog = new StringBuilder();
            configLog.Append("HTTP Header Subject Handler configuration\n");
            configLog.Append("\tUser HTTP Header: " + _httpUserHeaderName + "\n");
            if (!string.IsNullOrEmpty(_userDNPrefix))
            {
                configLog.Append("\tUser DN Prefix: " + _userDNPrefix + "\n");
            }
            if (!string.IsNullOrEmpty(_userDNSuffix))
            {
                configLog.Append("\tUser DN Suffix: " + _userDNSuffix + "\n");
            }
            if (!string.IsNullOrEmpty(_httpGroupHeaderName))
            {
                configLog.Append("\tGroup HTTP Header: " + _httpGroupHeaderName + "\n");
            }
            if (!string.IsNullOrEmpty(_groupDNPrefix))
            {
                configLog.Append("\tGroup DN Prefix: " + _groupDNPrefix + "\n");
            }
            if (!string.IsNullOrEmpty(_groupDNSuffix))
            {
                configLog.Append("\tGroup DN Suffix: " + _groupDNSuffix + "\n");
            }
            rtssTraceSource.TraceInformation(configLog.ToString());

            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL,
               "HTTPHeaderSubjectHandler() exit");
        }

        /// <summary>
        /// Gets the identifier of the Subject.
        /// </summary>
        /// <returns>The Subject identifier.</returns>
        string SubjectHandler.GetSubjectId()
        {
            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL,
               "HTTPHeaderSubjectHandler.GetSubjectId() entry");

            string subjectDN = null;

            try
            {
                // With no current HTTP context this line throws, and the catch below falls back to
                // the thread principal's name.
                subjectDN = HttpContext.Current.Request.Headers[_httpUserHeaderName];
                // A missing or empty header is not an error: the method returns that null or empty
                // value without falling back.
                if (!string.IsNullOrEmpty(subjectDN))
                {
                    // decode the value, e.g. slashes might be escaped as %2f
                    subjectDN = Uri.UnescapeDataString(subjectDN);

                    // Decoding happens before wrapping, so the prefix and suffix are used
                    // literally; for example cn%3Dbob with suffix ,o=example becomes
                    // cn=bob,o=example.
                    if (!string.IsNullOrEmpty(_userDNPrefix) ||
                        !string.IsNullOrEmpty(_userDNSuffix))
                    {
                        rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL,
                           "Adding Subject prefix and suffix");
                        subjectDN = _userDNPrefix + subjectDN + _userDNSuffix;
                    }
                }
                // The traced subject is the final value after decoding and wrapping, or null when
                // the header was absent.
                rtssTraceSource.TraceInformation("Subject is: " + subjectDN);
            }
            catch (Exception e)
            {
                // The fallback identity comes from Thread.CurrentPrincipal, not from the HTTP
                // request, and gets no prefix or suffix.
                subjectDN = Thread.CurrentPrincipal.Identity.Name;
                rtssTraceSource.TraceInformation("Error getting Subject:\n" + e.Message);
                rtssTraceSource.TraceInformation(
                    "Continuing with current identity as Subject: " + subjectDN);
            }

            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL,
               "HTTPHeaderSubjectHandler.GetSubjectId() exit");

            return subjectDN;

        }

        /// <summary>
        /// Gets the identifiers of the Subject's groups..
        /// </summary>
        /// <returns>The Subject group identifiers.</returns>
        string[] SubjectHandler.GetGroupIds()
        {
            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL,
               "HTTPHeaderSubjectHandler.GetGroupIds() entry");

            // Stays null when no group header is configured, when the header is missing or empty,
            // or when reading the request throws before the split.
            string[] groupNames = null;

            // The group DN is only supported via HTTP Header so return null if there's
            // no HTTP Header name for Groups.
            if (!string.IsNullOrEmpty(_httpGroupHeaderName))
            {
                try
                {
                    string groupDNs = null;

                    // As with the user header, this throws when there is no current HTTP context,
                    // but here the catch leaves the result null instead of falling back.
                    groupDNs = HttpContext.Current.Request.Headers[_httpGroupHeaderName];

                    if (!string.IsNullOrEmpty(groupDNs))
                    {
                        // The group DNs usually come in like:
                        // ou=Group,ou=Example,ou=Test,dc=example,dc=com
                        // The comma between the group DNs is indistinguishable
                        // from the commas between the attributes in the DN.

                        // For multiple groups, the delimiter must be comma, quote or space.
                        char[] delimiterChars = { ',', '"', ' ' };
                        // Example: a header holding "cn=admins" "cn=users" (quoted and space
                        // separated) splits into cn=admins and cn=users; RemoveEmptyEntries drops
                        // the empty pieces left between adjacent delimiters.
                        groupNames = groupDNs.Split
                            (delimiterChars, StringSplitOptions.RemoveEmptyEntries);

                        // Wrapping happens before decoding, the reverse of GetSubjectId, so
                        // percent sequences in the group prefix and suffix are decoded too; with
                        // suffix ,dc=example the entries above become cn=admins,dc=example and
                        // cn=users,dc=example.
                        if (!string.IsNullOrEmpty(_groupDNPrefix) ||
                            !string.IsNullOrEmpty(_groupDNSuffix))
                        {
                            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL,
                               "Adding Group prefix and suffix");
                            for (int i = 0; i < groupNames.Length; i++)
                            {
                                groupNames[i] = _groupDNPrefix + groupNames[i] + _groupDNSuffix;
                            }
                        }

                        // decode the value, e.g. slashes might be escaped as %2f
                        for (int i = 0; i < groupNames.Length; i++)
                        {
                            groupNames[i] = Uri.UnescapeDataString(groupNames[i]);
                        }
                        rtssTraceSource.TraceInformation
                            ("Groups are: " + string.Join(", ", groupNames));
                    }
                    else
                    {
                        rtssTraceSource.TraceInformation
                            ("Groups header not found.  There are no groups.");
                    }
                }
                catch (Exception e)
                {
                    // Failures are only traced; the method still returns groupNames, which is null
                    // unless the failure came after the split.
                    rtssTraceSource.TraceInformation
                        ("Error getting Groups:\n" + e.Message);
                }
            }
            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL,
               "HTTPHeaderSubjectHandler.GetGroupIds() exit");

            return groupNames;
        }

        /// <summary>
        /// Always returns null, so callers reaching this handler through SubjectHandler get no
        /// roles.
        /// </summary>
        string[] SubjectHandler.GetRoles()
        {
            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL,
              "HTTPHeaderSubjectHandler.GetRoles() entry");
            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL,
               "HTTP Header Subject Handler does not support roles.");
            rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL,
               "HTTPHeaderSubjectHandler.GetRoles() exit");
            return null;
        }
    }
}
