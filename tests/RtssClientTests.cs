/*
 * Exercises the authorization client against the decision point fixture. It covers the access
 * decision overloads, entitlements, the decision cache, which subject handler is chosen and what
 * it yields, configured attribute handlers, error reporting, and the hash of a request. Each test
 * writes its policy to the fixture, then runs the client inside Domain.Run. The configuration is
 * built from the fixture's port plus subject handler, cache or attribute handler elements. The
 * client draws its subject from the current principal or from a request set with
 * Domain.SetRequest, so each delegate sets these before calling. FixedSubject and
 * StaticRoleProvider are loaded from configuration by type name.
 */
using System;
using System.Linq;
using System.Security.Principal;
using System.Threading;
using System.Web.Security;
using System.Xml;
using IBM.Taltavel.SecurityPolicyManager.RTSS;
using IBM.Taltavel.SecurityPolicyManager.RTSS.Client.SVCProxyPDPReference;
using Xunit;

namespace Tests
{
    public class RtssClientTests : IClassFixture<DecisionPoint>
    {
        readonly DecisionPoint pdp;

        public RtssClientTests(DecisionPoint pdp)
        {
            this.pdp = pdp;
        }

        /// <summary>
        /// Sets the thread's principal to the given user with no roles, and only then creates the
        /// client.
        /// </summary>
        static AuthorizationClient ClientAs(string user)
        {
            Thread.CurrentPrincipal = new GenericPrincipal(new GenericIdentity(user), new string[0]);
            return new AuthorizationClient();
        }

        const string WindowsLocal = "<SubjectHandler><WindowsLocal /></SubjectHandler>";

        [Fact]
        public void IsAccessAllowedInItsFourFormsIsTrueOnlyOnPermit()
        {
            // doc2 is permitted only together with the environment attribute extra=yes; the last
            // rule permits the Uri forms.
            pdp.Policy("Permit svc alice doc read", "Deny svc alice secret read", "Permit svc alice doc2 read extra=yes",
                "Permit svc alice http://x/doc http://x/read");
            object answers = Domain.Run(Domain.RtssConfiguration(pdp.Port, WindowsLocal), a =>
            {
                AuthorizationClient client = ClientAs("alice");
                RequestAttributes attributes = new RequestAttributes();
                attributes.EnvironmentAttributes["extra"] = "yes";
                XmlElement content = new XmlDocument().CreateElement("doc");
                // The expected answers show only a Permit gives true. The Deny, a resource without
                // a rule, doc2 without its attribute and an unknown service all give false, and
                // the content element leaves the Uri answer unchanged.
                return new[]
                {
                    client.IsAccessAllowed("svc", "doc", "read"),
                    client.IsAccessAllowed("svc", "secret", "read"),
                    client.IsAccessAllowed("svc", "other", "read"),
                    client.IsAccessAllowed("svc", "doc2", "read", attributes),
                    client.IsAccessAllowed("svc", "doc2", "read"),
                    client.IsAccessAllowed("svc", new Uri("http://x/doc"), new Uri("http://x/read")),
                    client.IsAccessAllowed("svc", new Uri("http://x/doc"), new Uri("http://x/read"), content),
                    client.IsAccessAllowed("other", "doc", "read"),
                };
            });
            Assert.Equal(new[] { true, false, false, true, false, true, true, false }, answers);
        }

        [Fact]
        public void GetEntitlementsGivesTheResourcesPermittedForSubjectAndAction()
        {
            // Of the test user's read rules, b is removed by the Deny for every subject, c belongs
            // to another subject and d is a write, which leaves only a.
            pdp.Policy("Deny svc * b read", "Permit svc alice a read", "Permit svc alice b read", "Permit svc bob c read", "Permit svc alice d write");
            object entitlements = Domain.Run(Domain.RtssConfiguration(pdp.Port, WindowsLocal), a => ClientAs("alice").GetEntitlements("svc", "read"));
            Assert.Equal(new[] { "a" }, entitlements);
        }

        [Fact]
        public void CachedDecisionIsUsedWithinItsLifetimeAndAskedAgainAfter()
        {
            pdp.Policy("Permit svc alice * read");
            object answers = Domain.Run(Domain.RtssConfiguration(pdp.Port, "<AuthorizationCache CacheLifetime='1' />" + WindowsLocal), a =>
            {
                AuthorizationClient client = ClientAs("alice");
                // The warm-up asks about another resource, and the 1100 ms sleep outlasts the
                // lifetime of 1. So first is decided fresh and cached shortly before the policy
                // changes.
                client.IsAccessAllowed("svc", "warm-up", "read");
                Thread.Sleep(1100);
                bool first = client.IsAccessAllowed("svc", "doc", "read");
                // After the policy turns to Deny, the same request is still answered from the
                // cache. doc2 was never cached, so it gets the new Deny.
                System.IO.File.WriteAllText((string)a[0], "Deny svc alice * read");
                bool cached = client.IsAccessAllowed("svc", "doc", "read");
                bool other = client.IsAccessAllowed("svc", "doc2", "read");
                // Once this sleep outlasts the lifetime, doc is asked again and denied.
                Thread.Sleep(1100);
                return new[] { first, cached, other, client.IsAccessAllowed("svc", "doc", "read") };
            }, pdp.PolicyFile);
            Assert.Equal(new[] { true, true, false, false }, answers);

            // Eight requests that miss the cache at once each store their decision; none fails.
            Assert.Equal(0, Domain.Run(Domain.RtssConfiguration(pdp.Port, "<AuthorizationCache CacheLifetime='30' />" + WindowsLocal), a =>
                Domain.FailuresAtOnce(Enumerable.Range(0, 8).Select(i => ClientAs("alice")).ToList().Select(client => (Action)(() =>
                {
                    // Each action sets the principal on the thread that runs it, so the call does
                    // not depend on the principal a worker thread starts with. The eight clients
                    // are built beforehand on the test thread by ToList.
                    Thread.CurrentPrincipal = new GenericPrincipal(new GenericIdentity("alice"), new string[0]);
                    client.IsAccessAllowed("svc", "together", "read");
                })).ToArray())));
        }

        [Fact]
        public void SubjectHandlerIsThePresentOneFirstInItsFixedOrder()
        {
            // Reports the class of the subject handler the client chose, without asking for a
            // decision.
            Func<object[], object> handler = a => new AuthorizationClient().evaluationContext.SubjectHandler.GetType().Name;
            string all = "<WindowsLocal /><ActiveDirectory BaseDN='dc=example,dc=com' /><RolePrincipal /><HTTPHeader /><Custom AssemblyName='Tests.FixedSubject, Tests' />";
            Assert.Equal("WindowsLocalSubjectHandler", Domain.Run(Domain.RtssConfiguration(pdp.Port, "<SubjectHandler>" + all + "</SubjectHandler>"), handler));
            // Substring(16) drops the 16-character WindowsLocal element, leaving ActiveDirectory
            // first in line.
            Assert.Equal("ActiveDirectorySubjectHandler", Domain.Run(Domain.RtssConfiguration(pdp.Port, "<SubjectHandler>" + all.Substring(16) + "</SubjectHandler>"), handler));
            // RolePrincipal wins even though HTTPHeader is written first, and the next line puts
            // HTTPHeader ahead of Custom. So the client fixes the order, not the configuration
            // text.
            Assert.Equal("RolePrincipalSubjectHandler", Domain.Run(Domain.RtssConfiguration(pdp.Port, "<SubjectHandler><HTTPHeader /><RolePrincipal /></SubjectHandler>"), handler));
            Assert.Equal("HTTPHeaderSubjectHandler", Domain.Run(Domain.RtssConfiguration(pdp.Port, "<SubjectHandler><Custom AssemblyName='Tests.FixedSubject, Tests' /><HTTPHeader /></SubjectHandler>"), handler));
        }

        /// <summary>
        /// Registers StaticRoleProvider as the default role provider, from which RolePrincipal
        /// roles are drawn.
        /// </summary>
        const string RoleManager = "<system.web><roleManager enabled='true' defaultProvider='static'><providers>"
            + "<add name='static' type='Tests.StaticRoleProvider, Tests' /></providers></roleManager></system.web>";

        [Fact]
        public void EachSubjectHandlerGivesTheSubjectItsSourceHolds()
        {
            // Each rule names the subject in the form one handler yields: a role, a user DN built
            // from a header, a group DN, and the fixed custom subject.
            pdp.Policy("Permit svc Editors byrole read", "Permit svc cn=alice@corp,dc=corp byheader read", "Permit svc cn=g2,ou=groups bygroup read",
                "Permit svc carol bycustom read");
            Func<object[], object> ask = a =>
            {
                // A second argument makes the current principal a RolePrincipal, whose roles come
                // from the default provider registered in RoleManager.
                if (a.Length > 1)
                {
                    Thread.CurrentPrincipal = new RolePrincipal(new GenericIdentity("alice"));
                }
                // The user header is URL-encoded and the groups header is space-separated. The
                // header rule expects the decoded user wrapped in the configured prefix and
                // suffix, and the group rule expects the second group wrapped the same way.
                Domain.SetRequest("http://127.0.0.1/page", "GET", "iv-user-l", "alice%40corp", "x-groups", "g1 g2");
                AuthorizationClient client = new AuthorizationClient();
                return client.IsAccessAllowed("svc", (string)a[0], "read");
            };
            Thread.CurrentPrincipal = null;
            // With ChainingRoleProvider set, a plain GenericPrincipal still gets Editors from the
            // static provider, so the byrole rule applies.
            Assert.Equal(true, Domain.Run(Domain.RtssConfiguration(pdp.Port, "<SubjectHandler><RolePrincipal ChainingRoleProvider='static' /></SubjectHandler>", RoleManager), a =>
            {
                Thread.CurrentPrincipal = new GenericPrincipal(new GenericIdentity("alice"), new string[0]);
                return new AuthorizationClient().IsAccessAllowed("svc", "byrole", "read");
            }));
            Assert.Equal(true, Domain.Run(Domain.RtssConfiguration(pdp.Port, "<SubjectHandler><RolePrincipal /></SubjectHandler>", RoleManager), ask, "byrole", "principal"));
            string header = "<SubjectHandler><HTTPHeader UserDNPrefix='cn=' UserDNSuffix=',dc=corp' GroupsHeader='x-groups' GroupDNPrefix='cn=' GroupDNSuffix=',ou=groups' /></SubjectHandler>";
            Assert.Equal(true, Domain.Run(Domain.RtssConfiguration(pdp.Port, header), ask, "byheader"));
            Assert.Equal(true, Domain.Run(Domain.RtssConfiguration(pdp.Port, header), ask, "bygroup"));
            Assert.Equal(true, Domain.Run(Domain.RtssConfiguration(pdp.Port, "<SubjectHandler><Custom AssemblyName='Tests.FixedSubject, Tests' /></SubjectHandler>"), ask, "bycustom"));
            // The answer stays the same when AssemblyName names a type that does not exist and
            // AssemblyType names FixedSubject.
            Assert.Equal(true, Domain.Run(Domain.RtssConfiguration(pdp.Port, "<SubjectHandler><Custom AssemblyName='Tests.Missing, Tests' AssemblyType='Tests.FixedSubject, Tests' /></SubjectHandler>"), ask, "bycustom"));
        }

        [Fact]
        public void AttributeHandlerFromConfigurationGetsItsInitAndAddsItsValuesToItsSection()
        {
            pdp.Policy("Permit svc alice doc read \"x-a=one two\"");
            // Section is written in lower case here and as Resource in the next test. Both pass
            // the section check, while an unknown section raises ArgumentException.
            string handlers = "<AttributeHandlers><addHandler Name='headers' Section='resource' "
                + "Type='IBM.Taltavel.SecurityPolicyManager.RTSS.HTTPHeaderResourceHandler, IBM.Taltavel.SecurityPolicyManager.RTSS.Client' Init='x-a,x-b' /></AttributeHandlers>";
            object answers = Domain.Run(Domain.RtssConfiguration(pdp.Port, WindowsLocal + handlers), a =>
            {
                AuthorizationClient client = ClientAs("alice");
                // The header value is URL-encoded, and the policy rule matches it decoded.
                Domain.SetRequest("http://127.0.0.1/page", "GET", "x-a", "one%20two");
                bool allowed = client.IsAccessAllowed("svc", "doc", "read");
                return new object[] { allowed, client.evaluationContext.GetAttributeIds(EvaluationContext.Section.Resource), client.evaluationContext.GetAttributeIds(EvaluationContext.Section.Action) };
            });
            object[] result = (object[])answers;
            Assert.Equal(true, result[0]);
            // The resource ids are resource-id followed by both Init names, including x-b, which
            // the request does not carry. The action section holds only its own id.
            Assert.Equal(new[] { "urn:oasis:names:tc:xacml:1.0:resource:resource-id", "x-a", "x-b" }, result[1]);
            Assert.Equal(new[] { "urn:oasis:names:tc:xacml:1.0:action:action-id" }, result[2]);
        }

        [Fact]
        public void FaultFromTheDecisionPointAndBadHandlerConfigurationAreRefused()
        {
            // a[0] chooses between a decision and the comma-joined entitlements. A failure is
            // reported as the exception's type and message, plus its inner exception's type when
            // there is one.
            Func<object[], object> error = a =>
            {
                try
                {
                    AuthorizationClient client = ClientAs("alice");
                    return (bool)a[0] ? client.IsAccessAllowed("svc", "doc", "read").ToString() : string.Join(",", client.GetEntitlements("svc", "read"));
                }
                catch (Exception e)
                {
                    return e.GetType().Name + ": " + e.Message + (e.InnerException == null ? "" : " / " + e.InnerException.GetType().Name);
                }
            };
            // With the policy file gone the decision point faults. Both calls surface this as a
            // plain Exception wrapping a FaultException.
            System.IO.File.Delete(pdp.PolicyFile);
            string fault = "Exception: Error in connecting to IBM Taltavel Security Policy Manager Runtime Security Services / FaultException";
            Assert.Equal(fault, Domain.Run(Domain.RtssConfiguration(pdp.Port, WindowsLocal), error, true));
            Assert.Equal(fault, Domain.Run(Domain.RtssConfiguration(pdp.Port, WindowsLocal), error, false));
            // A policy is restored, so the remaining failures come only from the handler
            // configuration.
            pdp.Policy("Permit svc alice doc read");
            Assert.Equal("InvalidCastException: The specified class is not an AttributeHandler implementation",
                Domain.Run(Domain.RtssConfiguration(pdp.Port, WindowsLocal + "<AttributeHandlers><addHandler Name='h' Section='Resource' Type='System.Object' /></AttributeHandlers>"), error, true));
            Assert.StartsWith("ArgumentException",
                (string)Domain.Run(Domain.RtssConfiguration(pdp.Port, WindowsLocal + "<AttributeHandlers><addHandler Name='h' Section='Nowhere' Type='System.Object' /></AttributeHandlers>"), error, true));
        }

        /// <summary>
        /// Builds a request with one resource holding a single string resource-id value, in the
        /// XACML 2.0 context namespace.
        /// </summary>
        static RequestType Request(string value)
        {
            XmlElement element = new XmlDocument().CreateElement("AttributeValue", "urn:oasis:names:tc:xacml:2.0:context:schema:os");
            element.InnerText = value;
            AttributeType attribute = new AttributeType { AttributeId = "urn:oasis:names:tc:xacml:1.0:resource:resource-id", DataType = "http://www.w3.org/2001/XMLSchema#string", AttributeValue = new[] { element } };
            return new RequestType { Resource = new[] { new ResourceType { Attribute = new[] { attribute } } } };
        }

        [Fact]
        public void CacheKeyIsEqualForEqualRequestsAndDiffersWithAnAttributeValue()
        {
            // Two separately built requests with the same value hash equally, and changing only
            // the value changes the hash; the test treats this hash as the cache key.
            Assert.Equal(SerializeRequestType.GetHashCode(Request("doc")), SerializeRequestType.GetHashCode(Request("doc")));
            Assert.NotEqual(SerializeRequestType.GetHashCode(Request("doc")), SerializeRequestType.GetHashCode(Request("doc2")));
        }
    }

    /// <summary>
    /// A subject handler that always returns the same fixed subject id and no groups or roles; the
    /// Custom configuration element loads it.
    /// </summary>
    public class FixedSubject : SubjectHandler
    {
        public string GetSubjectId() { return "carol"; }
        public string[] GetGroupIds() { return null; }
        public string[] GetRoles() { return null; }
    }

    /// <summary>A role provider giving alice the Editors role, as a chained provider would.</summary>
    public class StaticRoleProvider : RoleProvider
    {
        public override string ApplicationName { get; set; }
        public override string[] GetRolesForUser(string username) { return username == "alice" ? new[] { "Editors" } : new string[0]; }
        /// <summary>
        /// IsUserInRole is derived from GetRolesForUser. Every other member throws
        /// NotSupportedException, so any path that reaches them fails the test.
        /// </summary>
        public override bool IsUserInRole(string username, string roleName) { return GetRolesForUser(username).Contains(roleName); }
        public override void AddUsersToRoles(string[] usernames, string[] roleNames) { throw new NotSupportedException(); }
        public override void CreateRole(string roleName) { throw new NotSupportedException(); }
        public override bool DeleteRole(string roleName, bool throwOnPopulatedRole) { throw new NotSupportedException(); }
        public override string[] FindUsersInRole(string roleName, string usernameToMatch) { throw new NotSupportedException(); }
        public override string[] GetAllRoles() { throw new NotSupportedException(); }
        public override string[] GetUsersInRole(string roleName) { throw new NotSupportedException(); }
        public override void RemoveUsersFromRoles(string[] usernames, string[] roleNames) { throw new NotSupportedException(); }
        public override bool RoleExists(string roleName) { throw new NotSupportedException(); }
    }
}
