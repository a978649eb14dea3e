/*
 * Fires SharePoint item events at ItemEventReceiver inside a fresh application domain configured
 * from the given XML, and compares the Status, Cancel and ErrorMessage it reports. Each test
 * copies the sample farm with Farm, so SPFARM names a farm of its own, and installs the event
 * sources. The RTSS configuration's decision point port is free, so no decision can ever be
 * fetched. The expected results show which events pass without a check and which are cancelled
 * with the fixed Aborted message.
 */
using System;
using Microsoft.SharePoint;
using SharePoint.Admin;
using Xunit;

namespace Tests
{
    public class EventReceiverTests : IClassFixture<DirectoryServer>
    {
        const string Web = "http://127.0.0.1:8090/sites/main";
        const string Aborted = "The operation was aborted due to an error encountered by the external security system.\nContact your System Administrator.";

        /// <summary>Fires the event at ItemEventReceiver as the SharePoint stand-in does; its Status, Cancel and ErrorMessage.</summary>
        static object Fire(object[] a)
        {
            // Dispatcher.Call returns one line of output. Only the part from Status= onwards is
            // compared, so anything printed before it does not affect the tests.
            string line = new Dispatcher().Call("IBM.Taltavel.SecurityPolicyManager.MOSS.EventReceiver", "IBM.Taltavel.SecurityPolicyManager.MOSS.EventReceiver.ItemEventReceiver",
                Web, (string)a[0], (string)a[1], (SPEventReceiverType)a[2], "alice");
            return line.Substring(line.IndexOf("Status="));
        }

        static string Fire(string configuration, string list, string item, SPEventReceiverType type)
        {
            // Domain.Run passes list, item and type as the object array that the other Fire
            // overload unpacks by position: 0 is the list, 1 the item, 2 the event type.
            return (string)Domain.Run(configuration, Fire, list, item, type);
        }

        [Fact]
        public void HiddenListEventsPassAndAttachmentEventsOnlyLog()
        {
            using (new Farm())
            {
                Farm.EventSources();
                string rtss = Domain.RtssConfiguration(DecisionPoint.FreePort(), "<SubjectHandler><ActiveDirectory BaseDN='dc=example,dc=com' /></SubjectHandler>");
                // Nothing listens on the port, yet these events continue, so hidden-list and
                // attachment events are not refused for lack of a decision.
                string passed = "Status=Continue Cancel=False ErrorMessage=";
                Assert.Equal(passed, Fire(rtss, "Tasks", "Review", SPEventReceiverType.ItemUpdating));
                Assert.Equal(passed, Fire(rtss, "Tasks", "Review", SPEventReceiverType.ItemDeleting));
                Assert.Equal(passed, Fire(rtss, "Documents", "report.txt", SPEventReceiverType.ItemAttachmentAdding));
                Assert.Equal(passed, Fire(rtss, "Documents", "report.txt", SPEventReceiverType.ItemAttachmentDeleting));
            }
        }

        [Fact]
        public void EventIsCancelledWithTheErrorMessageWhenTheCheckCannotBeMade()
        {
            using (new Farm())
            {
                Farm.EventSources();
                string rtss = Domain.RtssConfiguration(DecisionPoint.FreePort(), "<SubjectHandler><ActiveDirectory BaseDN='dc=example,dc=com' /></SubjectHandler>");
                // Updating and adding on Documents need a decision that cannot be made, so both
                // are cancelled. The add has no item name, and it is cancelled the same way.
                Assert.Equal("Status=CancelWithError Cancel=True ErrorMessage=" + Aborted, Fire(rtss, "Documents", "report.txt", SPEventReceiverType.ItemUpdating));
                Assert.Equal("Status=CancelWithError Cancel=True ErrorMessage=" + Aborted, Fire(rtss, "Documents", null, SPEventReceiverType.ItemAdding));
            }
        }

        [Fact]
        public void ReceiverIsCreatedWithoutAnRtssSection()
        {
            using (new Farm())
            {
                Farm.EventSources();
                // An empty configuration has no RTSS section, yet the receiver is still created.
                // Attachment adding continues, while checking out is cancelled with the same
                // message.
                Assert.Equal("Status=Continue Cancel=False ErrorMessage=", Fire("<configuration />", "Documents", "report.txt", SPEventReceiverType.ItemAttachmentAdding));
                Assert.Equal("Status=CancelWithError Cancel=True ErrorMessage=" + Aborted, Fire("<configuration />", "Documents", "report.txt", SPEventReceiverType.ItemCheckingOut));
            }
        }
    }
}
