using System;
using System.Diagnostics;
using Microsoft.SharePoint;

namespace IBM.Taltavel.SecurityPolicyManager.Providers.MOSS.Deployer.Trace
{
  /// <remarks>
  ///　Only administrative accounts can create a new log,
  ///　use the RunWithElevatedPrivileges class to allow
  ///　code to be run using a highly-privileged account
  /// </remarks>
  internal sealed class WindowsEventLog
  {
    private static bool initialized = false;
    private static SPSecurity.CodeToRunElevated ctrEventLogInit = null;

    // Event Log Attribute Information
    public static int defaultRetentionDays = 7;
    public static OverflowAction defaultOverflowAction = OverflowAction.OverwriteAsNeeded;
    /// <summary>
    /// 16 * 1024 = 16384 KB, a 16 MB cap for the log.
    /// </summary>
    public static long defaultMaximumKilobytes = 16 * 1024;

    public WindowsEventLog()
    {
      Init();
    }

    /// <summary>
    ///　Have the ability to remove this log from the Event
    ///　Viewer when modifying our FeatureReceiver
    /// </summary>
    public void RemoveLog()
    {
      EventLog.Delete("Taltavel Security Policy Manager");
    }

    private static void Init()
    {
      String[] sources = { "SharePoint Deployment",
                           "Read Only Role Provider",
                           "Runtime Security Services Client" };

      int countSourcesCreated = 0;

      foreach (String logSource in sources)
      {
        if (!EventLog.SourceExists(logSource))
        {
          // Copy the loop variable so that the anonymous delegate captures this iteration's value.
          String source = logSource;
          // Creating an event source needs administrative rights, so it runs under the application
          // pool identity through RunWithElevatedPrivileges.
          SPSecurity.RunWithElevatedPrivileges(delegate()
          {
            EventLog.CreateEventSource(source, "Taltavel Security Policy Manager");
          });
          ++countSourcesCreated;
        }
      }

      // Log defaults are applied only when every source was just created in this call, which in
      // practice means the first run on a machine. If any source already existed, the size and
      // overflow settings are left untouched.
      if (countSourcesCreated == sources.Length)
      {
        SPSecurity.RunWithElevatedPrivileges(delegate()
        {
          // Set the default retention attributes for the log
          EventLog eventLog = new EventLog("Taltavel Security Policy Manager");
          eventLog.MaximumKilobytes = defaultMaximumKilobytes;
          eventLog.ModifyOverflowPolicy(defaultOverflowAction, defaultRetentionDays);
          eventLog.Dispose();

          // Update the Event Viewer Log entry to reflect the new Overflow Policy
          EventLog.WriteEntry("Read Only Role Provider", "Setting default values for log overflow:" +
            "\n\tMaximim log size: " + defaultMaximumKilobytes + " KB" +
            "\n\tWhen maximum log size is reached: Overwrite events as needed",
            EventLogEntryType.Information);
        });
      }

      // Set even when no source or policy was created, so Trace calls Init at most once per
      // process.
      initialized = true;
    }

    public void Trace(String category, TraceLevel traceLevel, String message)
    {
      if (!initialized)
      {
        Init();
      }

      // Writing an entry may touch the registry and the log, so this also runs elevated.
      SPSecurity.RunWithElevatedPrivileges(delegate()
      {
        EventLog.WriteEntry(category, message, ConvertTraceLevel(traceLevel));
      });
    }

    private static EventLogEntryType ConvertTraceLevel(TraceLevel traceLevel)
    {
      switch (traceLevel)
      {
        case TraceLevel.Error:
          return EventLogEntryType.Error;
        case TraceLevel.Warning:
          return EventLogEntryType.Warning;
        case TraceLevel.Info:
          return EventLogEntryType.Information;
        // The event log has no verbose type, so Verbose is logged the same as Info.
        case TraceLevel.Verbose:
          return EventLogEntryType.Information;
        // Unknown levels are reported as errors rather than dropped.
        default:
          return EventLogEntryType.Error;
      }
    }
  }
}
