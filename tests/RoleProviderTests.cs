/*
 * Checks the read-only role provider against a shared decision point fixture, whose policy the
 * constructor rewrites before each test. Each test runs its calls inside Domain.Run with a client
 * configuration naming the fixture's port and a WindowsLocal subject handler. The values returned
 * from the delegate are compared afterwards. Arguments passed after the delegate reach it as the
 * array a. Provider sets the current principal and initializes a provider named Portal, with role
 * context roles and element roles/Container.
 */
using System;
using System.Collections.Specialized;
using System.Configuration.Provider;
using System.Security.Principal;
using System.Threading;
using IBM.Taltavel.SecurityPolicyManager.Providers;
using Xunit;

namespace Tests
{
    public class RoleProviderTests : IClassFixture<DecisionPoint>
    {
        /// <summary>
        /// Shared by every test in the class through IClassFixture. Its policy is rewritten for
        /// each test, so no test may rely on policy left by another.
        /// </summary>
        readonly DecisionPoint pdp;

        public RoleProviderTests(DecisionPoint pdp)
        {
            this.pdp = pdp;
            // Grants getallroles on three entries under roles, one of them the container, and on
            // one entry under other. It also grants isinrole on two of those roles to the test
            // user.
            pdp.Policy("Permit Portal * roles/Container getallroles", "Permit Portal * roles/Editors getallroles", "Permit Portal * roles/Readers getallroles",
                "Permit Portal * other/Auditors getallroles", "Permit Portal alice roles/Readers isinrole", "Permit Portal alice roles/Editors isinrole");
        }

        static ReadOnlyRoleProvider Provider(string cacheLifetime)
        {
            // The principal is set before Initialize, on the same thread that then makes the
            // provider calls.
            Thread.CurrentPrincipal = new GenericPrincipal(new GenericIdentity("alice"), new string[0]);
            NameValueCollection config = new NameValueCollection { { "elementID", "roles/Container" }, { "roleContext", "roles" } };
            // Without a lifetime no roleCacheLifetime key is added, so the provider uses its own
            // default.
            if (cacheLifetime != null)
            {
                config.Add("roleCacheLifetime", cacheLifetime);
            }
            ReadOnlyRoleProvider provider = new ReadOnlyRoleProvider();
            provider.Initialize("Portal", config);
            return provider;
        }

        string Configuration
        {
            // Built on each access from the fixture's current port, with the WindowsLocal subject
            // handler that every test here uses.
            get { return Domain.RtssConfiguration(pdp.Port, "<SubjectHandler><WindowsLocal /></SubjectHandler>"); }
        }

        [Fact]
        public void RolesAreTheEntitlementsInTheRoleContextWithoutTheContainer()
        {
            object answers = Domain.Run(Configuration, a =>
            {
                ReadOnlyRoleProvider provider = Provider(null);
                return new object[] { provider.GetAllRoles(), provider.GetRolesForUser("alice"), provider.IsUserInRole("alice", "Readers"),
                    provider.RoleExists("Editors"), provider.RoleExists("Auditors"), provider.Name, provider.ApplicationName };
            });
            // GetAllRoles gives Editors and Readers. roles/Container is the provider's own element
            // and other/Auditors lies outside the roles context, so both drop out, and the roles
            // prefix is removed from the rest. ApplicationName reports the elementID.
            Assert.Equal(new object[] { new[] { "Editors", "Readers" }, new[] { "Editors", "Readers" }, true, true, false, "Portal", "roles/Container" }, answers);
        }

        [Fact]
        public void AllRolesAreCachedForTheirLifetime()
        {
            object answers = Domain.Run(Configuration, a =>
            {
                // With a lifetime of 1, the warm-up fetch expires during the 1100 ms sleep. So
                // first is a fresh fetch, and its cache time starts just before the policy is
                // rewritten.
                ReadOnlyRoleProvider provider = Provider("1");
                provider.GetAllRoles();
                Thread.Sleep(1100);
                string[] first = provider.GetAllRoles();
                // a[0] is the fixture's policy file. The rewrite leaves only Readers, yet cached
                // still returns both roles until the next sleep outlasts the lifetime.
                System.IO.File.WriteAllText((string)a[0], "Permit Portal * roles/Readers getallroles");
                string[] cached = provider.GetAllRoles();
                Thread.Sleep(1100);
                return new object[] { first, cached, provider.GetAllRoles() };
            }, pdp.PolicyFile);
            Assert.Equal(new object[] { new[] { "Editors", "Readers" }, new[] { "Editors", "Readers" }, new[] { "Readers" } }, answers);
        }

        [Fact]
        public void BadArgumentsAndWriteCallsAreRefused()
        {
            object answers = Domain.Run(Configuration, a =>
            {
                ReadOnlyRoleProvider provider = Provider(null);
                // Runs a call and reports either none or the exception type with only the first
                // line of its message, so text after a line break stays out of the comparison.
                Func<Action, string> refusal = call =>
                {
                    try
                    {
                        call();
                        return "none";
                    }
                    catch (Exception e)
                    {
                        return e.GetType().Name + ": " + e.Message.Split('\n')[0];
                    }
                };
                // Results keep the order of the calls. Auditors is in the policy but outside the
                // roles context, so it counts as a missing role. Asking for the users of an
                // existing role is refused as read only, like the write calls.
                return new[]
                {
                    refusal(() => new ReadOnlyRoleProvider().Initialize("Portal", null)),
                    refusal(() => provider.GetRolesForUser("")),
                    refusal(() => provider.RoleExists(null)),
                    refusal(() => provider.RoleExists("")),
                    refusal(() => provider.IsUserInRole("alice", "Auditors")),
                    refusal(() => provider.IsUserInRole("", "Readers")),
                    refusal(() => provider.GetUsersInRole("")),
                    refusal(() => provider.GetUsersInRole("Auditors")),
                    refusal(() => provider.FindUsersInRole(null, "a")),
                    refusal(() => provider.GetUsersInRole("Readers")),
                    refusal(() => provider.FindUsersInRole("Readers", "a")),
                    refusal(() => provider.AddUsersToRoles(new[] { "bob" }, new[] { "Readers" })),
                    refusal(() => provider.CreateRole("Auditors")),
                    refusal(() => provider.DeleteRole("Readers", false)),
                    refusal(() => provider.RemoveUsersFromRoles(new[] { "alice" }, new[] { "Readers" })),
                };
            });
            string readOnly = "ProviderException: The IBM Taltavel Security Policy Manager Role Provider supports read only operations.";
            Assert.Equal(new[]
            {
                "ArgumentNullException: Value cannot be null.",
                "ArgumentException: Username was invalid.",
                "ArgumentNullException: Value cannot be null.",
                "ArgumentException: Role name cannot be empty",
                "ProviderException: Role does not exist.",
                "ArgumentException: Username was invalid.",
                "ArgumentException: Role cannot be null.",
                "ProviderException: Role does not exist.",
                "ProviderException: Role does not exist.",
                readOnly, readOnly, readOnly, readOnly, readOnly, readOnly,
            }, answers);
        }
    }
}
