/*
 * Drives the enforcement point and role provider features through install, activation and
 * deactivation on a Farm fixture, and checks what they leave: web.config sections found by XPath,
 * item event receivers registered on each web, settings that TSPMWebConfigManager commits and
 * reads back, and traces caught by the Recorder listener. Each test opens a Farm in a using block
 * and runs Farm.InstallUtil on the deployer assembly first. Work against the farm goes into
 * delegates handed to Domain.Run with a configuration string and an argument array, and results
 * come back as object arrays whose positions the assertions index.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using IBM.Taltavel.SecurityPolicyManager.MOSS.Trace;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using SharePoint.Admin;
using Xunit;
using Deployer = IBM.Taltavel.SecurityPolicyManager.MOSS.Deployer;
using ProvidersDeployer = IBM.Taltavel.SecurityPolicyManager.Providers.MOSS.Deployer;

namespace Tests
{
    public class DeploymentTests
    {
        /// <summary>
        /// The first two are passed to Farm.Feature to pick each feature; Receiver is the class
        /// name Registrations filters on, so registrations by other receivers are not counted.
        /// </summary>
        const string EnforcementPoint = "IBM.Taltavel.SecurityPolicyManager.MOSS.Deployer";
        const string RoleProvider = "IBM.Taltavel.SecurityPolicyManager.Providers.MOSS.Deployer";
        const string Receiver = "IBM.Taltavel.SecurityPolicyManager.MOSS.EventReceiver.ItemEventReceiver";

        static XmlDocument Xml(string text)
        {
            XmlDocument document = new XmlDocument();
            // Text read from files may begin with a byte-order mark character, which is trimmed so
            // LoadXml sees the root element first.
            document.LoadXml(text.TrimStart('\uFEFF'));
            return document;
        }

        static string[] Missing(string config, params string[] paths)
        {
            // Returns the XPath expressions that match nothing, so a failing Assert.Empty lists
            // exactly the missing pieces; paths A and B with only A present give { B }.
            XmlDocument document = Xml(config);
            return paths.Where(p => document.SelectSingleNode(p) == null).ToArray();
        }

        static string[] Registrations()
        {
            // Single throws unless the farm has exactly one web application. Each web in all its
            // site collections yields its title, a colon and the sorted, comma-joined event types
            // of Receiver registrations: ItemUpdating and ItemAdding on Home give
            // Home:ItemAdding,ItemUpdating, and none gives Home:.
            return SPFarm.Local.WebApplications.Single().Sites.SelectMany(s => s.AllWebs)
                .Select(w => w.Title + ":" + string.Join(",", w.EventReceivers.Where(d => d.Class == Receiver).Select(d => d.Type.ToString()).OrderBy(t => t))).ToArray();
        }

        /// <summary>Activates the feature, activates its receiver once more, deactivates it; the web.config and registrations after each step.</summary>
        static object Cycle(object[] a)
        {
            // a[0] is the Feature.xml path, a[1] the web.config path and a[2] the
            // assembly-qualified receiver type name; the feature is installed here but never
            // uninstalled.
            string feature = (string)a[0], webConfig = (string)a[1];
            Features.Install(feature);
            Features.Activate(feature, Farm.Url);
            string activated = File.ReadAllText(webConfig);
            string[] registered = Registrations();
            SPWebApplication app = SPFarm.Local.WebApplications.Single();
            // FeatureActivated is called again on a fresh receiver instance because
            // Features.Activate would refuse a feature already recorded as active.
            SPFeatureReceiver receiver = (SPFeatureReceiver)Activator.CreateInstance(Type.GetType((string)a[2], true));
            receiver.FeatureActivated(new SPFeatureReceiverProperties { Feature = new SPFeature(app) });
            // True only when the second activation leaves the web.config text identical and the
            // registrations unchanged, so activating twice must add no duplicates.
            bool twice = File.ReadAllText(webConfig) == activated && Registrations().SequenceEqual(registered);
            Features.Deactivate(feature, Farm.Url);
            // Positions the tests read: 0 web.config after activation, 1 registrations after it, 2
            // the repeat check, 3 web.config after deactivation, 4 registrations after it.
            return new object[] { activated, registered, twice, File.ReadAllText(webConfig), Registrations() };
        }

        [Fact]
        public void EnforcementPointActivationWritesItsConfigurationAndRegistersOnEveryWebAndDeactivationRemovesBoth()
        {
            using (Farm farm = new Farm())
            {
                Farm.InstallUtil("IBM.Taltavel.SecurityPolicyManager.MOSS.Deployer.dll");
                object[] result = (object[])Domain.Run("<configuration />", Cycle, Farm.Feature(EnforcementPoint), farm.WebConfig,
                    "IBM.Taltavel.SecurityPolicyManager.MOSS.Deployer.FeatureReceiver, IBM.Taltavel.SecurityPolicyManager.MOSS.Deployer");
                Assert.Empty(Missing((string)result[0],
                    "configuration/configSections/section[@name='RTSS.AuthorizationClient']",
                    "configuration/system.web/httpModules/add[@name='AuthzModule']",
                    "configuration/RTSS.AuthorizationClient/EndpointConfiguration[@Name='AuthzServiceSOAP']",
                    "configuration/RTSS.AuthorizationClient/SubjectHandler/ActiveDirectory",
                    "configuration/system.serviceModel/bindings/basicHttpBinding/binding[@name='AuthzServiceSOAP']/security[@mode='Transport']/transport",
                    "configuration/system.serviceModel/client/endpoint[@name='AuthzServiceSOAP'][@contract='AuthzService'][@behaviorConfiguration='AuthzServiceSOAP']",
                    "configuration/system.serviceModel/behaviors/endpointBehaviors/behavior[@name='AuthzServiceSOAP']/clientCredentials/clientCertificate",
                    "configuration/system.net/settings/servicePointManager",
                    "configuration/system.diagnostics/sources/source[@name='SharePoint PEP HTTP Module']",
                    "configuration/system.diagnostics/sources/source[@name='SharePoint PEP Item Event Receiver']",
                    "configuration/system.diagnostics/switches/add[@name='SharePoint PEP HTTP Module'][@value='Warning']",
                    "configuration/system.diagnostics/sharedListeners/add[@name='SharePoint PEP Item Event Receiver'][@type='System.Diagnostics.EventLogTraceListener']"));
                // The nine types are listed alphabetically, as Registrations sorts them, and both
                // of the fixture's webs must carry all nine.
                string nine = "ItemAdding,ItemAttachmentAdding,ItemAttachmentDeleting,ItemCheckingIn,ItemCheckingOut,ItemDeleting,ItemFileMoving,ItemUncheckingOut,ItemUpdating";
                Assert.Equal(new[] { "Home:" + nine, "Team:" + nine }, result[1]);
                Assert.True((bool)result[2]);
                // Both documents are parsed and compared as OuterXml, which drops insignificant
                // whitespace, so deactivation must restore the base configuration's content though
                // not its formatting.
                Assert.Equal(Xml(File.ReadAllText(Path.Combine(farm.Folder, "webapp/web.base.config"))).OuterXml, Xml((string)result[3]).OuterXml);
                Assert.Equal(new[] { "Home:", "Team:" }, result[4]);
            }
        }

        [Fact]
        public void RoleProviderActivationWritesItsConfigurationAndDeactivationRemovesIt()
        {
            using (Farm farm = new Farm())
            {
                Farm.InstallUtil("IBM.Taltavel.SecurityPolicyManager.Providers.Deployer.dll");
                object[] result = (object[])Domain.Run("<configuration />", Cycle, Farm.Feature(RoleProvider), farm.WebConfig,
                    "IBM.Taltavel.SecurityPolicyManager.Providers.MOSS.Deployer.FeatureReceiver, IBM.Taltavel.SecurityPolicyManager.Providers.Deployer");
                Assert.Empty(Missing((string)result[0],
                    "configuration/configSections/section[@name='RTSS.AuthorizationClient']",
                    "configuration/RTSS.AuthorizationClient/EndpointConfiguration[@Name='AuthzServiceSOAP']",
                    "configuration/system.serviceModel/client/endpoint[@name='AuthzServiceSOAP']",
                    "configuration/system.web/roleManager[@enabled='true'][@defaultProvider]/providers/add[@type='IBM.Taltavel.SecurityPolicyManager.Providers.ReadOnlyRoleProvider, IBM.Taltavel.SecurityPolicyManager.Providers, Version=1.0.02.0, Culture=neutral, PublicKeyToken=9286aa7f80eb3d6b']",
                    "configuration/system.diagnostics/sources/source[@name='Read Only Role Provider']",
                    "configuration/system.diagnostics/switches/add[@name='Read Only Role Provider']"));
                // Activation alone must add no membership section; the settings test later finds
                // one once a membership provider is named.
                Assert.Null(Xml((string)result[0]).SelectSingleNode("configuration/system.web/membership"));
                Assert.True((bool)result[2]);
                // Deactivation must bring web.config back to the base content; registrations in
                // result[1] and result[4] are not checked for this feature.
                Assert.Equal(Xml(File.ReadAllText(Path.Combine(farm.Folder, "webapp/web.base.config"))).OuterXml, Xml((string)result[3]).OuterXml);
            }
        }

        static object[] EnforcementPointSettings(Deployer.TSPMWebConfigManager m)
        {
            // This order fixes the positions every expected row uses: index 15 is Message and 16
            // SubjectHandler.
            return new object[] { m.Host, m.Port, m.enableTransportSSL, m.enableClientCertAuthentication, m.clientCertFindValue, m.clientCertFindType,
                m.clientCertFindStoreName, m.clientCertFindStoreLocation, m.ignoreCertificateNameCheck, m.ignoreCertificateRevocationListCheck,
                m.HTTPModuleLoggingLevel, m.ItemEventReceiverLoggingLevel, m.ActiveDirectoryBaseDN, m.enableHTTPModule, m.enableItemEventReceiver, m.Message, m.SubjectHandler };
        }

        [Fact]
        public void EnforcementPointSettingsSurviveDeployAndReadBackAndAnUnreadableAddressIsReported()
        {
            using (Farm farm = new Farm())
            {
                Farm.InstallUtil("IBM.Taltavel.SecurityPolicyManager.MOSS.Deployer.dll");
                // Each call takes a new manager from getConfigManager, so it returns what that
                // method loads, not what an earlier manager object still holds.
                Func<object[], object> read = a => EnforcementPointSettings(Deployer.TSPMWebConfigManager.getConfigManager(SPFarm.Local.WebApplications.Single()));
                object[] fresh = (object[])Domain.Run("<configuration />", a =>
                {
                    Features.Install((string)a[0]);
                    Features.Activate((string)a[0], Farm.Url);
                    return null;
                }, Farm.Feature(EnforcementPoint));
                // Right after activation the read gives an empty Host and Port 0 with the Message
                // that the existing configuration could not be read, while the other fields come
                // back as their defaults.
                Assert.Equal(new object[] { "", 0, true, false, null, "FindBySubjectName", "My", "LocalMachine", false, false, "Warning", "Warning", "", true, true,
                    "Error: Invalid configuration.  Unable to read existing configuration.  Some fields will need to be configured manually", 2 }, (object[])Domain.Run("<configuration />", read));

                // Each row is written and then expected back unchanged; Message at index 15 is
                // expected null after a read that succeeds, and the third row checks that a null
                // ActiveDirectoryBaseDN survives.
                object[][] settings =
                {
                    new object[] { "pdp.example.com", 9443, true, true, "CN=pep", "FindBySubjectName", "My", "CurrentUser", true, false, "Verbose", "Error", "dc=example,dc=com", true, true, null, 2 },
                    new object[] { "127.0.0.1", 8085, false, false, null, "FindBySubjectName", "My", "LocalMachine", false, false, "Warning", "Information", "dc=example,dc=com", false, true, null, 2 },
                    new object[] { "127.0.0.1", 8085, false, false, null, "FindBySubjectName", "My", "LocalMachine", false, false, "Warning", "Information", null, false, true, null, 1 },
                };
                // Rows are applied in turn to the same farm, so each commit starts from what the
                // previous row left, such as the move from SSL with a client certificate to
                // neither.
                foreach (object[] s in settings)
                {
                    Domain.Run("<configuration />", a =>
                    {
                        object[] v = (object[])a[0];
                        Deployer.TSPMWebConfigManager m = Deployer.TSPMWebConfigManager.getConfigManager(SPFarm.Local.WebApplications.Single());
                        m.Host = (string)v[0]; m.Port = (int)v[1]; m.enableTransportSSL = (bool)v[2]; m.enableClientCertAuthentication = (bool)v[3];
                        m.clientCertFindValue = (string)v[4]; m.clientCertFindType = (string)v[5]; m.clientCertFindStoreName = (string)v[6];
                        m.clientCertFindStoreLocation = (string)v[7]; m.ignoreCertificateNameCheck = (bool)v[8]; m.ignoreCertificateRevocationListCheck = (bool)v[9];
                        m.HTTPModuleLoggingLevel = (string)v[10]; m.ItemEventReceiverLoggingLevel = (string)v[11]; m.ActiveDirectoryBaseDN = (string)v[12];
                        // v[15] is skipped because Message is only read back, never set.
                        m.enableHTTPModule = (bool)v[13]; m.enableItemEventReceiver = (bool)v[14]; m.SubjectHandler = (int)v[16];
                        m.CommitChanges();
                        return null;
                    }, new object[] { s });
                    // Assert.Equal compares the arrays element by element, so each value must come
                    // back with its type too, such as the int Port and the bool flags.
                    Assert.Equal(s, (object[])Domain.Run("<configuration />", read));
                }
            }
        }

        [Fact]
        public void RoleProviderSettingsSurviveDeployAndReadBack()
        {
            using (Farm farm = new Farm())
            {
                Farm.InstallUtil("IBM.Taltavel.SecurityPolicyManager.Providers.Deployer.dll");
                object[] read = (object[])Domain.Run("<configuration />", a =>
                {
                    Features.Install((string)a[0]);
                    Features.Activate((string)a[0], Farm.Url);
                    ProvidersDeployer.TSPMWebConfigManager m = ProvidersDeployer.TSPMWebConfigManager.getConfigManager(SPFarm.Local.WebApplications.Single());
                    // The base DN holds an ampersand and an apostrophe, so the round trip checks
                    // that values are escaped when written to web.config and unescaped when read.
                    m.Host = "127.0.0.1"; m.Port = 8085; m.enableTransportSSL = false; m.ActiveDirectoryBaseDN = "ou=R&D,o=O'Neil,dc=example,dc=com";
                    m.ApplicationName = "Portal Roles"; m.ElementID = "Portal"; m.RoleProviderLoggingLevel = "Verbose";
                    // The expected value at the end of this test has a trailing space after this
                    // attribute text, so the read-back string differs from the one set.
                    m.MembershipProviderName = "Accounts"; m.MembershipProviderConfig = "type=\"Accounts.Provider, Accounts\" applicationName=\"/\"";
                    m.CommitChanges();
                    return null;
                }, Farm.Feature(RoleProvider));
                object[] back = (object[])Domain.Run("<configuration />", a =>
                {
                    ProvidersDeployer.TSPMWebConfigManager m = ProvidersDeployer.TSPMWebConfigManager.getConfigManager(SPFarm.Local.WebApplications.Single());
                    object[] settings = { m.Host, m.Port, m.enableTransportSSL, m.ActiveDirectoryBaseDN, m.ApplicationName, m.ElementID, m.RoleProviderLoggingLevel,
                        m.MembershipProviderName, m.MembershipProviderConfig, m.Message };
                    // The subject handler changes only after the settings are captured, and is
                    // committed so the next run can check it is kept.
                    m.SubjectHandler = ProvidersDeployer.TSPMWebConfigManager.WINDOWS_LOCAL_HANDLER;
                    m.CommitChanges();
                    return settings;
                });
                Assert.Equal(new object[] { "127.0.0.1", 8085, false, "ou=R&D,o=O'Neil,dc=example,dc=com", "Portal Roles", "Portal", "Verbose",
                    "Accounts", "type=\"Accounts.Provider, Accounts\" applicationName=\"/\" ", null }, back);
                // After a restart, a change committed again keeps the subject handler that was deployed.
                Assert.Equal(ProvidersDeployer.TSPMWebConfigManager.WINDOWS_LOCAL_HANDLER, Domain.Run("<configuration />", a =>
                {
                    ProvidersDeployer.TSPMWebConfigManager m = ProvidersDeployer.TSPMWebConfigManager.getConfigManager(SPFarm.Local.WebApplications.Single());
                    m.CommitChanges();
                    return m.SubjectHandler;
                }));
                // The web.config on disk must now hold the Windows local subject handler, a
                // roleManager defaulting to the provider named by ApplicationName with ElementID
                // as elementID, and a membership section named by MembershipProviderName with
                // applicationName from the config text.
                Assert.Empty(Missing(File.ReadAllText(farm.WebConfig),
                    "configuration/RTSS.AuthorizationClient/SubjectHandler/WindowsLocal",
                    "configuration/system.web/roleManager[@defaultProvider='Portal Roles']/providers/add[@name='Portal Roles'][@elementID='Portal']",
                    "configuration/system.web/membership[@defaultProvider='Accounts']/providers/add[@name='Accounts'][@applicationName='/']"));
            }
        }

        [Fact]
        public void TracesArriveWithTheirEventTypeAndIdAndTheLogGoesWithTheUninstall()
        {
            using (Farm farm = new Farm())
            {
                Farm.InstallUtil("IBM.Taltavel.SecurityPolicyManager.MOSS.Deployer.dll");
                Farm.InstallUtil("IBM.Taltavel.SecurityPolicyManager.Providers.Deployer.dll");
                // Installing the deployer assemblies must create the event log that the uninstall
                // at the end removes.
                Assert.True(EventLog.Exists("Taltavel Security Policy Manager"));
                // Routes both sources to Recorder with switchValue All, so every level reaches it.
                string listeners = "<system.diagnostics><sources>"
                    + "<source name='SharePoint PEP' switchValue='All'><listeners><add name='r' type='Tests.Recorder, Tests' /></listeners></source>"
                    + "<source name='Read Only Role Provider' switchValue='All'><listeners><add name='r' type='Tests.Recorder, Tests' /></listeners></source>"
                    + "</sources></system.diagnostics>";
                object traced = Domain.Run("<configuration>" + listeners + "</configuration>", a =>
                {
                    foreach (TraceLevel level in new[] { TraceLevel.Error, TraceLevel.Warning, TraceLevel.Info, TraceLevel.Verbose })
                    {
                        // One message per level from each trace provider, alternating, so the
                        // recorded sequence shows the order of the calls.
                        TSPMTraceProvider.Trace(TSPMTraceProvider.EP, level, "pep " + level);
                        ProvidersDeployer.Trace.TSPMTraceProvider.Trace(ProvidersDeployer.Trace.TSPMTraceProvider.RORP, level, "rorp " + level);
                    }
                    return Recorder.Events.ToArray();
                });
                // TraceLevel.Info arrives as the event type Information, only Error carries id 100
                // and the others id 0, and events keep the order of the calls.
                Assert.Equal(new[]
                {
                    "SharePoint PEP Error 100 pep Error", "Read Only Role Provider Error 100 rorp Error",
                    "SharePoint PEP Warning 0 pep Warning", "Read Only Role Provider Warning 0 rorp Warning",
                    "SharePoint PEP Information 0 pep Info", "Read Only Role Provider Information 0 rorp Info",
                    "SharePoint PEP Verbose 0 pep Verbose", "Read Only Role Provider Verbose 0 rorp Verbose",
                }, traced);
                // Eight requests at once trace each of ten categories that have no source yet; none fails.
                Assert.Equal(0, Domain.Run("<configuration />", a => Enumerable.Range(0, 10).Sum(c => Domain.FailuresAtOnce(Enumerable.Range(0, 8)
                    .Select(i => (Action)(() => ProvidersDeployer.Trace.TSPMTraceProvider.Trace("Request " + c, TraceLevel.Warning, "at once"))).ToArray()))));
                // All six sources must be registered by now, before the feature is installed or
                // uninstalled.
                foreach (string source in new[] { "SharePoint Deployment", "SharePoint PEP", "SharePoint PEP HTTP Module", "SharePoint PEP Item Event Receiver", "Runtime Security Services Client", "Read Only Role Provider" })
                {
                    Assert.True(EventLog.SourceExists(source), source);
                }
                // Renaming the routed source to SharePoint Deployment captures what the feature
                // receiver traces during install and uninstall, while the role provider source
                // stays routed.
                object deployment = Domain.Run("<configuration>" + listeners.Replace("SharePoint PEP", "SharePoint Deployment") + "</configuration>", a =>
                {
                    Features.Install((string)a[0]);
                    Features.Uninstall((string)a[0]);
                    return Recorder.Events.ToArray();
                }, Farm.Feature(EnforcementPoint));
                // Exactly two Verbose entries are expected, one per receiver call, each naming the
                // receiver method it came from.
                Assert.Equal(new[] { "SharePoint Deployment Verbose 0 FeatureReceiver.FeatureInstalled(): 1.0.02.0", "SharePoint Deployment Verbose 0 FeatureReceiver.FeatureUninstalling(): 1.0.02.0" }, deployment);
                Assert.False(EventLog.Exists("Taltavel Security Policy Manager"));
            }
        }
    }

    /// <summary>A trace listener that keeps what it is given, as the event log would.</summary>
    public class Recorder : TraceListener
    {
        /// <summary>
        /// Static and never cleared, so it is shared by every Recorder that configuration creates
        /// by type name in one application domain, and a reader gets everything recorded there so
        /// far.
        /// </summary>
        public static readonly List<string> Events = new List<string>();

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            // Single spaces between source, event type name, id and message give the strings the
            // trace test compares, such as SharePoint PEP Error 100 pep Error.
            Events.Add(source + " " + eventType + " " + id + " " + message);
        }

        /// <summary>
        /// Write and WriteLine are abstract in TraceListener; left empty, they mean only calls
        /// reaching the TraceEvent overload above are recorded.
        /// </summary>
        public override void Write(string message)
        {
        }

        public override void WriteLine(string message)
        {
        }
    }
}
