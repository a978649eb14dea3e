/*
 * Checks that the directory subject handlers turn a user into a distinguished name, looked up in
 * the directory that the DirectoryServer fixture starts and names in DIRECTORY_URL. The RTSS
 * handler takes the user from Thread.CurrentPrincipal, which SubjectOf sets before each call,
 * while the event receiver handler gives the process account's name. The last test points
 * DIRECTORY_URL at a port where nothing listens, then restores it, because every test of the class
 * shares the fixture's value.
 */
using System;
using System.DirectoryServices.ActiveDirectory;
using System.Security.Principal;
using System.Threading;
using IBM.Taltavel.SecurityPolicyManager.RTSS;
using Xunit;
using EventReceiverHandler = IBM.Taltavel.SecurityPolicyManager.MOSS.EventReceiver.ActiveDirectorySubjectHandler;

namespace Tests
{
    public class DirectoryTests : IClassFixture<DirectoryServer>
    {
        /// <summary>
        /// Sets the principal first because GetSubjectId reads the user from it. The principal
        /// stays set after the call, so each call replaces the one before.
        /// </summary>
        static string SubjectOf(SubjectHandler handler, string user)
        {
            Thread.CurrentPrincipal = new GenericPrincipal(new GenericIdentity(user), new string[0]);
            return handler.GetSubjectId();
        }

        [Fact]
        public void RtssHandlerGivesTheThreadUsersDnAndNothingForAnUnknownOrSpecialName()
        {
            SubjectHandler handler = new ActiveDirectorySubjectHandler("dc=example,dc=com");
            Assert.Equal("cn=alice,ou=people,dc=example,dc=com", SubjectOf(handler, "EXAMPLE\\alice"));
            Assert.Equal("cn=bob,ou=people,dc=example,dc=com", SubjectOf(handler, "bob"));
            // A name with no entry, or one holding filter characters such as *, parentheses or a
            // backslash, must give null rather than match another user's entry.
            Assert.Null(SubjectOf(handler, "EXAMPLE\\nobody"));
            Assert.Null(SubjectOf(handler, "EXAMPLE\\ali*"));
            Assert.Null(SubjectOf(handler, "EXAMPLE\\alice)(sAMAccountName=bob"));
            Assert.Null(SubjectOf(handler, "EXAMPLE\\(bob)"));
            Assert.Null(SubjectOf(handler, "EXAMPLE\\bo\\b"));
        }

        [Fact]
        public void EventReceiverHandlerGivesTheProcessAccountsDn()
        {
            // Gives the test its own event log, with the event sources installed, before any
            // handler is built.
            Farm.EventSources();
            SubjectHandler handler = new EventReceiverHandler("dc=example,dc=com");
            Assert.Equal("cn=" + Environment.UserName + ",ou=people,dc=example,dc=com", handler.GetSubjectId());
        }

        [Fact]
        public void UnreachableDirectoryEndsInServerDown()
        {
            Farm.EventSources();
            string url = Environment.GetEnvironmentVariable("DIRECTORY_URL");
            // FreePort's port has already been released, so connecting to it fails the same way an
            // unreachable directory would.
            Environment.SetEnvironmentVariable("DIRECTORY_URL", "LDAP://127.0.0.1:" + DecisionPoint.FreePort() + "/dc=example,dc=com");
            try
            {
                Assert.Throws<ActiveDirectoryServerDownException>(() => SubjectOf(new ActiveDirectorySubjectHandler("dc=example,dc=com"), "EXAMPLE\\alice"));
                Assert.Throws<ActiveDirectoryServerDownException>(() => ((SubjectHandler)new EventReceiverHandler("dc=example,dc=com")).GetSubjectId());
            }
            finally
            {
                // Restores the fixture's URL even when an assertion fails, because later tests in
                // the class depend on it.
                Environment.SetEnvironmentVariable("DIRECTORY_URL", url);
            }
        }
    }
}
