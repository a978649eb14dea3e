using System;
using System.Diagnostics;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace IBM.Taltavel.SecurityPolicyManager.MOSS.Deployer.Trace
{
    /// <summary>
    /// This class implements a log that writes messages to the Servers Event Log
    /// in Windows.
    /// </summary>
    sealed class WindowsEventLog : ILog
    {
        /// <summary>
        /// Called to remove Log Source from Windows Event Viewer
        /// </summary>
        public void RemoveLog()
        {
            // This deletes the whole custom log with its entries, not just one event source.
            EventLog.Delete("Taltavel Security Policy Manager");
        }

        /// <summary>
        /// Whether the EventLog Subsystem has been initialized for logging
        /// </summary>
        private static bool initialized = false;

        // Event log default settings (max # of days for entries, overflow policy, max log file size)
        public static int defaultRetentionDays = 7; // week
        /// <summary>
        /// Defaults apply only when the log is created for the first time. They are left alone if
        /// any event source already existed.
        /// </summary>
        public static OverflowAction defaultOverflowAction = OverflowAction.OverwriteAsNeeded;
        /// <summary>
        /// Value is in kilobytes: 16384 KB equals 16 MB.
        /// </summary>
        public static long defaultMaximumKilobytes = 16384;  // 16 MB


        /// <summary>
        /// Constructor
        /// </summary>
        public WindowsEventLog()
        {
            // Init runs on every construction, not only the first. Each call checks the sources
            // again, and each check touches the event log subsystem.
            Init();
        }

        /// <summary>
        /// Called to initialize the state of this object on first log usage
        /// </summary>
        private static void Init()
        {
            // Each source is registered against the "Taltavel Security Policy Manager" log. Trace
            // callers pass one of these names as the category.
            string[] eventSources = { 
                                "SharePoint Deployment",
                                "SharePoint PEP",
                                "SharePoint PEP HTTP Module",
                                "SharePoint PEP Item Event Receiver",
                                "Runtime Security Services Client"
                            };
            
            int count = 0;
            // Determine if there are new Event Sources that need to be written to the Taltavel Security Policy Log
            foreach (string source in eventSources)
            {

                // Creating an event source needs administrative rights. Without them this call
                // throws.
                if (!EventLog.SourceExists(source))
                {
                    //Writing to this log requires elevated privileges
                    EventLog.CreateEventSource(source, "Taltavel Security Policy Manager");
                    // count holds how many sources had to be created in this call.
                    count++;
                }
            }
            // If # of new event sources is the same as the number to be written, then the log is being set up for the 
            // first time, and default overflow policies should be set
            if (count == eventSources.Length)
            {
                EventLog tspLog = new EventLog("Taltavel Security Policy Manager");
                tspLog.MaximumKilobytes = defaultMaximumKilobytes;
                // The retention days value is passed to ModifyOverflowPolicy, but with
                // OverwriteAsNeeded entries are overwritten when the log fills up.
                tspLog.ModifyOverflowPolicy(defaultOverflowAction, defaultRetentionDays);
                tspLog.Dispose();
                // Log that the Policies have been set
                EventLog.WriteEntry("SharePoint PEP", "Setting default values for log overflow:"
                    + "\n\tMaximim log size: " + defaultMaximumKilobytes + " KB"
                    + "\n\tWhen maximum log size is reached: Overwrite events as needed", // Hardcoded in the call above, but shown here
                    EventLogEntryType.Information);
            }

            initialized = true;
        }

        /// <summary>
        /// This method writes the log.
        /// 
        /// The EventLog writer method requires elevated privilgeges, so the "EventLog.WriteEntry" call uses SPSecurity.RunWithElevatedPrivileges(...)
        /// </summary>
        /// <param name="category">The category of the source</param>
        /// <param name="traceLevel">The Trace Level used for web applications</param>
        /// <param name="message">The message to be written</param>
        public void Trace(string category, System.Diagnostics.TraceLevel traceLevel, string message)
        {
            // Check that the application log is setup - if not, setup before proceeding
            if (!initialized)
            {
                // The flag is static, so after the first Init any instance skips setup here.
                Init();
            }

            // The message to be written in the Event Viewer
            // Source: "category" as entered into the call
            // Message: "message" 
            // EventLogEntryType
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                // The category must be a registered event source name. It is written with elevated
                // privileges because the current user may lack rights to the event log.
                EventLog.WriteEntry(category, message, ConvertTraceLevel(traceLevel));
            });
        }


        /// <summary>
        /// Converting from the .NET TraceLevel to the EventLog EventLogEntryType:  Note that there is no specific Verbose Event Type, 
        ///   so this is converted to Information.
        /// </summary>
        static EventLogEntryType ConvertTraceLevel(TraceLevel traceLevel)
        {
            // There is no EventLog type for Verbose, so it is reported as Information. Off or any
            // unknown level is reported as Error, so those messages remain visible.
            switch (traceLevel)
            {
                case TraceLevel.Error:
                    return EventLogEntryType.Error;
                case TraceLevel.Warning:
                    return EventLogEntryType.Warning;
                case TraceLevel.Info:
                    return EventLogEntryType.Information;
                case TraceLevel.Verbose:
                    return EventLogEntryType.Information;
                default:
                    return EventLogEntryType.Error;
            }
        }
    }
}
