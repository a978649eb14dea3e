/*
 * Routes trace messages by category name to per-category TraceSource objects, which are created on
 * first use and cached in a shared Hashtable under a lock, with every write made under SharePoint
 * elevated privileges. When a new source has no event-log listener type whose category is
 * registered as an event source, the five fixed sources are registered under the "Taltavel
 * Security Policy Manager" log. If all five were newly created, size and overflow defaults are
 * applied. WindowsEventLog also writes entries directly through ILog and deletes the whole log.
 */
using System;
using System.Collections;
using System.Security;
using System.Diagnostics;
using System.Reflection;
using System.Security.Permissions;
using System.Security.Principal;
using Microsoft.SharePoint;

namespace IBM.Taltavel.SecurityPolicyManager.MOSS.Trace
{
    /// <summary>
    /// Static-only facade; the private constructor prevents instances, and the readonly strings are
    /// the category names callers pass to Trace.
    /// </summary>
    public sealed class TSPMTraceProvider
    {
        // source category names defined here:
        public static readonly string RTSS = "Runtime Security Services Client";
        public static readonly string DEPLOY = "SharePoint Deployment";
        public static readonly string HTTP = "SharePoint PEP HTTP Module";
        public static readonly string IER = "SharePoint PEP Item Event Receiver";
        public static readonly string EP = "SharePoint PEP";

        private static bool initialized = false;
        private static readonly string BUILTIN_EVENTLOG_LISTENER_NAME = "EventLogTraceListener";
        /// <summary>
        /// Maps each category name to its TraceSource; it is created lazily by Init and is read or
        /// changed only while holding sync.
        /// </summary>
        private static Hashtable sources;
        private static readonly object sync = new object();

        private TSPMTraceProvider() {}

        static void Init()
        {
            sources = new Hashtable();
            initialized = true;
        }

        /// <summary>
        /// The lookup and creation run inside the elevated delegate, so any event source
        /// registration they trigger also runs with elevated rights.
        /// </summary>
        public static void Trace(string sourceCategory, TraceLevel traceLevel, string message)
        {
            SPSecurity.RunWithElevatedPrivileges(delegate() {
                        // For example, TraceLevel.Error writes event ID 100, and every other level
                        // writes 0.
                        int eventId = 0;
                        // for an error event ID must be non-zero so that the Task Category shows up as "Error".  Otherwise the event log message shows "(0)".
                        if (traceLevel == TraceLevel.Error ) { eventId = 100; } 

                        // The table is set up and filled under the lock; the write below runs outside it.
                        TraceSource source;
                        lock (sync)
                        {
                            // Runs once per process on the first Trace call, inside the lock so
                            // concurrent first calls cannot each build a table.
                            if(!initialized)
                            {
                                Init();
                            }

                            // Hashtable returns null for an absent key, and that null is the
                            // signal to create and cache a source for this category.
                            source = (TraceSource)sources[sourceCategory];
                            if (source == null)
                            {
                                source = new TraceSource(
                                    sourceCategory);
                                sources.Add(sourceCategory, source);

                                bool hasBuiltInEventLogListener = false;

                                // Checks only the listeners the new TraceSource was constructed
                                // with, matching them by simple type name without the namespace.
                                foreach (TraceListener listener in source.Listeners)
                                {
                                    if (listener.GetType().Name.Equals(TSPMTraceProvider.BUILTIN_EVENTLOG_LISTENER_NAME))
                                        if (EventLog.SourceExists(sourceCategory))
                                            hasBuiltInEventLogListener = true;
                                }

                                if (!hasBuiltInEventLogListener)
                                {
                                    // The instance is discarded; its constructor runs
                                    // WindowsEventLog.Init, which registers any missing sources.
                                    // Because the source is now cached, this check runs only once
                                    // per category.
                                    new WindowsEventLog();
                                }
                            }
                        }

                        // The write happens outside the lock, so a slow listener does not block
                        // other threads that are looking up sources.
                        source.TraceEvent(convertTraceLevelToTraceEventType(traceLevel), eventId, message);
                    }
            );
        }

        /// <summary>
        /// Converts a TraceLevel enumeration value to its 
        /// corresponding TraceEventType value
        /// </summary>
        /// <param name="traceLevel">TraceLevel value to be converted</param>
        /// <returns>The matching TraceEventType value</returns>
        private static TraceEventType convertTraceLevelToTraceEventType(TraceLevel traceLevel)
        {
            switch (traceLevel)
            {
                case TraceLevel.Off:
                    // Off yields the numeric value 0 cast to TraceEventType, which is not one of
                    // its named members.
                    return 0; 
                case TraceLevel.Error:
                    return TraceEventType.Error; 
                case TraceLevel.Warning:
                    return TraceEventType.Warning; 
                case TraceLevel.Info:
                    return TraceEventType.Information; 
                case TraceLevel.Verbose:
                    return TraceEventType.Verbose; 
                default:
                    return TraceEventType.Information;
            }
        }

        public static void RemoveLog()
        {
            // Construction runs Init first, so sources may be registered and defaults applied just
            // before the log is deleted.
            new WindowsEventLog().RemoveLog();
        }
  
    }

    internal sealed class WindowsEventLog : ILog
    {
        /// <summary>
        /// Set after the first Init; the constructor still calls Init on every construction
        /// whatever this value is.
        /// </summary>
        static bool initialized = false;
        public static int defaultRetentionDays = 7;
        public static OverflowAction defaultOverflowAction = OverflowAction.OverwriteAsNeeded;
        /// <summary>
        /// These values are applied only when Init has just created all five sources. 16384 KB is
        /// 16 MB.
        /// </summary>
        public static long defaultMaximumKilobytes = 16384;

        public WindowsEventLog()
        {
            Init();
        }

        public void RemoveLog()
        {
            EventLog.Delete("Taltavel Security Policy Manager");

        }

        private static void Init()
        {
            // These strings match the category names in TSPMTraceProvider, and each one becomes an
            // event source of the shared log.
            string[] logSources = new string [] { "SharePoint Deployment", "SharePoint PEP", "SharePoint PEP HTTP Module", "SharePoint PEP Item Event Receiver", "Runtime Security Services Client" };
            int createdCount = 0;

            foreach (string sLogSource in logSources)
                if (!EventLog.SourceExists(sLogSource))
                {
                    // create it
                    EventLog.CreateEventSource(sLogSource, "Taltavel Security Policy Manager");
                    ++createdCount;
                }

            // if createdCount equals the number of registered log sources, then the log didn't have any and
            // we should apply the default values (this typically only need to happen for the first tracing infrastructure
            // initialization, but in the event that the entire log was removed, we need to re-apply the default values)
            if (createdCount == logSources.Length) 
            {
                EventLog log = new EventLog("Taltavel Security Policy Manager");
                log.MaximumKilobytes = defaultMaximumKilobytes;
                log.ModifyOverflowPolicy(defaultOverflowAction, defaultRetentionDays);
                // The EventLog object is disposed at once because it is needed only to change the
                // log settings.
                log.Dispose();

                EventLog.WriteEntry("SharePoint PEP", 
                                    "Setting default values for log overflow:\n\tMaximim log size: " 
                                        + defaultMaximumKilobytes 
                                        + " KB\n\tWhen maximum log size is reached: Overwrite events as needed",
                                    EventLogEntryType.Information);
            }

            initialized = true;
        }

        public void Trace(string category, TraceLevel traceLevel, string message)
        {
            // category must already be a registered event source for WriteEntry to log under that
            // source.
            if (!initialized) { Init(); }

            // admin privileges are needed to create the event log .NET object members
            SPSecurity.RunWithElevatedPrivileges(delegate() {
                EventLog.WriteEntry(category, message, ConvertTraceLevel(traceLevel));
            });
        }

        /// <summary>
        /// Verbose becomes Information; Off and any unlisted value become Error.
        /// </summary>
        private static EventLogEntryType ConvertTraceLevel(TraceLevel traceLevel)
        {
            switch (traceLevel)
            {
                case TraceLevel.Error: return EventLogEntryType.Error;
                case TraceLevel.Warning: return EventLogEntryType.Warning;
                case TraceLevel.Info: return EventLogEntryType.Information;
                case TraceLevel.Verbose: return EventLogEntryType.Information;
                default: return EventLogEntryType.Error;
            }
        }
    }

    /// <summary>
    /// Common contract for writing a categorized message and deleting the backing log;
    /// WindowsEventLog implements it.
    /// </summary>
    internal interface ILog
    {
        void Trace(string sourceCategory, System.Diagnostics.TraceLevel traceLevel, string message);
        void RemoveLog();
    }

}
