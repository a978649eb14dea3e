/*
 * Sends diagnostic messages to the Windows event log through System.Diagnostics tracing, and
 * installs the event log and sources that the messages need. EventLogInstaller is marked
 * RunInstaller(true) for installer tooling. It creates the dedicated log with default size and
 * overflow settings when the log is absent, and adds a child installer for each of the three
 * source names not yet registered. TSPMTraceProvider.Trace runs with elevated SharePoint
 * privileges. It lazily builds one TraceSource per category in a shared table under a lock, then
 * writes the event through that source.
 */
using System;
using System.Diagnostics;
using System.Configuration.Install;
using System.ComponentModel;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace IBM.Taltavel.SecurityPolicyManager.Providers.MOSS.Deployer.Trace
{
    [RunInstaller(true)]
    public class EventLogInstaller : Installer
    {
        /// <summary>
        /// Creating the log is attempted directly and any failure is swallowed. Missing sources, by
        /// contrast, are only queued as child installers and are registered when the install runs.
        /// </summary>
        public EventLogInstaller() {
            string[] sourceNamesArr = { TSPMTraceProvider.DEPLOY, TSPMTraceProvider.RORP, TSPMTraceProvider.RTSS };
            
            bool logCreated = false;
            try {
                if (!System.Diagnostics.EventLog.Exists("Taltavel Security Policy Manager"))
                {
                    // Create the source, if it does not already exist.
                    EventLog tmpLog = new EventLog("Taltavel Security Policy Manager");
                    tmpLog.Log = "Taltavel Security Policy Manager";
                    tmpLog.Source = TSPMTraceProvider.DEPLOY;
                    tmpLog.WriteEntry("Taltavel Security Policy Manager log created.");
                    tmpLog.Dispose();
                    logCreated = true;
                }

                // Defaults are applied only to a log created just now, so an existing log keeps
                // its own size and overflow settings.
                if (logCreated)
                {
                    EventLog logDetails = new EventLog("Taltavel Security Policy Manager");
                    logDetails.MaximumKilobytes = WindowsEventLog.defaultMaximumKilobytes;
                    logDetails.ModifyOverflowPolicy(WindowsEventLog.defaultOverflowAction,
                                                                     WindowsEventLog.defaultRetentionDays);
                    logDetails.Source = TSPMTraceProvider.DEPLOY;

                    logDetails.WriteEntry("Setting default values for log overflow:\n\tMaximim log size: " +
                        WindowsEventLog.defaultMaximumKilobytes + " KB\n\t" +
                        "When maximum log size is reached: Overwrite events as needed", EventLogEntryType.Information);
                    logDetails.Dispose();
                }
            } catch { /* We do not have admin, do nothing */ }

            // Sources that already exist are skipped, so running the installer again adds no
            // duplicate registrations.
            foreach(string source in sourceNamesArr) {
                if (!System.Diagnostics.EventLog.SourceExists(source)) {
                    System.Diagnostics.EventLogInstaller evlog = new System.Diagnostics.EventLogInstaller();
                    evlog.Source = source;
                    evlog.Log = "Taltavel Security Policy Manager";
                    this.Installers.Add(evlog);
                }
            }
           
        }     
    } // end EventLogInstaller 

    /// <summary>
    /// Has only static members, and the private constructor keeps it from being instantiated.
    /// </summary>
    public sealed class TSPMTraceProvider
    {
        private static readonly string BUILTIN_EVENTLOG_LISTENER_NAME = "EventLogTraceListener";
        public static readonly string RTSS = "Runtime Security Services Client";
        public static readonly string DEPLOY = "SharePoint Deployment";
        public static readonly string RORP = "Read Only Role Provider";

        /// <summary>
        /// Set by Init and read only while sync is held, so the table is created once.
        /// </summary>
        private static bool initialized;
        /// <summary>
        /// The table is keyed by category name. It is filled lazily under the lock and is never
        /// cleared, so it lives for the rest of the process.
        /// </summary>
        private static System.Collections.Hashtable sources;
        private static readonly object sync = new object();

        private TSPMTraceProvider() { }

        private static void Init()
        {
            sources = new System.Collections.Hashtable();
            initialized = true;
        }

        public static void Trace(string sourceCategory, System.Diagnostics.TraceLevel traceLevel, 
            string message)
        { 
            // The whole body, including the event log write, runs with the elevated identity that
            // RunWithElevatedPrivileges provides.
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                int eventID = 0;

                // Errors get event ID 100, and every other level uses 0.
                if (traceLevel == TraceLevel.Error)
                {
                    eventID = 100;
                }

                // The table is set up and filled under the lock; the write below runs outside it.
                TraceSource ts;
                lock (sync)
                {
                    if (!initialized)
                    {
                        Init();
                    }

                    // Hashtable returns null for a missing key, which triggers creation. A
                    // TraceSource built by name takes its listeners and switch from the
                    // application configuration for that name.
                    ts = (TraceSource)sources[sourceCategory];
                    if (ts == null)
                    {
                    
                        ts = new TraceSource(sourceCategory);
                        sources.Add(sourceCategory, ts);

                        bool foundEventListener = false;
                        // Looks for a listener whose type name matches the built-in event log
                        // listener, and for a registered event source with this category name. If
                        // no listener meets both conditions, a WindowsEventLog is constructed.
                        foreach (TraceListener tl in ts.Listeners)
                        {
                            if (tl.GetType().Name.Equals(BUILTIN_EVENTLOG_LISTENER_NAME) == true && 
                                                       EventLog.SourceExists(sourceCategory))
                            {
                                foundEventListener = true;
                            }
                        }
                        if (foundEventListener == false)
                        {
                            // We do not have admin privilages.
                            new WindowsEventLog();
                        }
                    }
                }

                // Written outside the lock. The source's switch decides whether the event reaches
                // its listeners.
                ts.TraceEvent(convertTraceLevelToTraceEventType(traceLevel), eventID, message);
            
            });
        }

        /// <summary>
        /// Maps each TraceLevel to its TraceEventType, and any unlisted value falls back to
        /// Information.
        /// </summary>
        private static TraceEventType convertTraceLevelToTraceEventType(TraceLevel traceLevel)
        {
            switch (traceLevel)
            {
                case TraceLevel.Error: return TraceEventType.Error;
                case TraceLevel.Info: return TraceEventType.Information;
                case TraceLevel.Off: return 0;
                case TraceLevel.Verbose: return TraceEventType.Verbose;
                case TraceLevel.Warning: return TraceEventType.Warning;
                default: return TraceEventType.Information;
            }
        }

        public static void RemoveLog()
        {
        }
        
    }// end TSPMTraceProvider
}// end IBM.Taltavel.SecurityPolicyManager.Providers.MOSS.Deployer.Trace
