using System.Diagnostics;
using Microsoft.SharePoint.Administration;

using System.Security.Permissions;

namespace IBM.Taltavel.SecurityPolicyManager.MOSS.Deployer.Trace
{
    /// <summary>
    /// Logging abstraction. The event log implementation also supports removing its log, which is
    /// why RemoveLog is part of the contract.
    /// </summary>
    interface ILog
    {
        /// <summary>Traces to the log only if the level for the current activity is less than or
        /// equal to the given trace level.</summary>
        /// <param name="sourceCategory">The source category to use in the trace log.</param>
        /// <param name="traceLevel">The level of detail for the trace.</param>
        /// <param name="message">The message to write to the trace log.</param>
        void Trace(string sourceCategory, TraceLevel traceLevel, string message);

        /// <summary>
        /// Remove the log from Windows Event Viewer
        /// </summary>
        void RemoveLog();
    }
}
