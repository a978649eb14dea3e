/*
 * Runs test code in separate ASP.NET application domains built from a temporary web.config, and
 * can set up a made-up current HTTP request there. DecisionPoint, Farm and DirectoryServer start
 * processes or copy folders and point environment variables at them. Much of this state is
 * process-wide: SPFARM, MONO_EVENTLOG_TYPE, DIRECTORY_URL, Thread.CurrentPrincipal and
 * HttpContext.Current. That is why test parallelization is turned off for the assembly. Ports come
 * from FreePort, and temporary folders and files are deleted on disposal.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>Runs code in a new application domain whose configuration file holds the given XML, as a web application's worker has its web.config.</summary>
    public class Domain : MarshalByRefObject
    {
        /// <summary>
        /// Builds a temporary application folder holding the web.config and a bin link to this
        /// domain's base directory, so the new domain loads the same assemblies. ApplicationHost
        /// then creates a Domain inside that folder, and the code runs there through Invoke. The
        /// domain is unloaded and the folder deleted even if the code throws.
        /// </summary>
        public static object Run(string configuration, Func<object[], object> code, params object[] args)
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "web.config"), configuration);
            // Relies on the ln command. WaitForExit makes sure the link exists before the host is
            // created.
            Process.Start("ln", "-s " + AppDomain.CurrentDomain.BaseDirectory + " " + Path.Combine(folder, "bin")).WaitForExit();
            Domain inside = (Domain)ApplicationHost.CreateApplicationHost(typeof(Domain), "/", folder);
            try
            {
                return inside.Invoke(code, args);
            }
            finally
            {
                // Current is read through the proxy, so it returns the hosted domain, not this
                // one.
                AppDomain.Unload(inside.Current);
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// Evaluated in whichever domain the object lives in, so on the instance that
        /// CreateApplicationHost returns it gives the hosted domain.
        /// </summary>
        public AppDomain Current { get { return AppDomain.CurrentDomain; } }

        /// <summary>Runs each call on its own thread, all released at once; how many of them threw.</summary>
        public static int FailuresAtOnce(Action[] calls)
        {
            // Changed only through Interlocked.Increment, because several threads may fail at the
            // same moment.
            int failures = 0;
            // One participant per call, so no call starts until every thread has reached the
            // barrier. An empty array starts no threads and returns 0.
            Barrier barrier = new Barrier(calls.Length);
            Thread[] threads = calls.Select(call => new Thread(() =>
            {
                barrier.SignalAndWait();
                try { call(); }
                catch (Exception) { Interlocked.Increment(ref failures); }
            })).ToArray();
            Array.ForEach(threads, t => t.Start());
            // Every thread is joined before failures is read, so all increments are counted.
            Array.ForEach(threads, t => t.Join());
            return failures;
        }

        public object Invoke(Func<object[], object> code, object[] args)
        {
            try
            {
                return code(args);
            }
            finally
            {
                // Clears the principal and request context, so one call's identity or request
                // cannot carry over to the next call made on this thread in the domain.
                Thread.CurrentPrincipal = null;
                HttpContext.Current = null;
            }
        }

        /// <summary>A configuration with an RTSS section holding the given elements and the WCF endpoint of a decision point on the port.</summary>
        public static string RtssConfiguration(int port, string rtss, string extra = "")
        {
            // Registers the RTSS.AuthorizationClient section and places the given elements after
            // its AuthzServiceSOAP endpoint name. It also defines a client endpoint of that name
            // on the given loopback port. extra goes just before the closing configuration tag, so
            // it must consist of whole top-level elements.
            return "<?xml version='1.0'?><configuration><configSections>"
                + "<section name='RTSS.AuthorizationClient' type='IBM.Taltavel.SecurityPolicyManager.RTSS.AuthzClientConfigSection, IBM.Taltavel.SecurityPolicyManager.RTSS.Client' />"
                + "</configSections><RTSS.AuthorizationClient><EndpointConfiguration Name='AuthzServiceSOAP' />" + rtss + "</RTSS.AuthorizationClient>"
                + "<system.serviceModel><client><endpoint name='AuthzServiceSOAP' address='http://127.0.0.1:" + port
                + "/rtss/authz/services/AuthzService' binding='basicHttpBinding' contract='AuthzService' /></client></system.serviceModel>"
                + extra + "</configuration>";
        }

        /// <summary>Makes an ASP.NET request context with the given URL, method and headers the current one.</summary>
        public static void SetRequest(string url, string method, params string[] headers)
        {
            // Request splits the URL into page path and query for SimpleWorkerRequest. Headers
            // come as name, value pairs, for example "iv-user-l", "bob".
            HttpContext.Current = new HttpContext(new Request(new Uri(url), method, headers));
        }

        class Request : SimpleWorkerRequest
        {
            readonly Uri url;
            readonly string method;
            readonly string[][] headers;

            public Request(Uri url, string method, string[] headers) : base(url.AbsolutePath.TrimStart('/'), url.Query.TrimStart('?'), TextWriter.Null)
            {
                this.url = url;
                this.method = method;
                // Pairs up the flat array. With four strings, entries 0 and 1 become the first
                // header and entries 2 and 3 the second.
                this.headers = new string[headers.Length / 2][];
                for (int i = 0; i < headers.Length; i += 2)
                {
                    this.headers[i / 2] = new[] { headers[i], headers[i + 1] };
                }
            }

            public override string GetHttpVerbName() { return method; }
            // As IIS does, what follows an .aspx page in the path is its path info.
            public override string GetFilePath()
            {
                // For /sites/main/Documents/Forms/EditForm.aspx/AccessDenied.aspx the first .aspx/
                // is found, and adding 5 keeps ".aspx", giving
                // /sites/main/Documents/Forms/EditForm.aspx.
                int page = url.AbsolutePath.IndexOf(".aspx/", StringComparison.OrdinalIgnoreCase);
                return page < 0 ? url.AbsolutePath : url.AbsolutePath.Substring(0, page + 5);
            }
            public override string GetServerName() { return url.Host; }
            public override int GetLocalPort() { return url.Port; }
            public override string GetLocalAddress() { return "127.0.0.1"; }
            public override string[][] GetUnknownRequestHeaders() { return headers; }
            /// <summary>
            /// Only the Host header is known, and it is taken from the URL's authority including
            /// the port. Every other known header is reported as absent.
            /// </summary>
            public override string GetKnownRequestHeader(int index) { return index == HeaderHost ? url.Authority : null; }
        }
    }

    /// <summary>The policy decision point stand-in, run on a free port with a policy file of the test's own.</summary>
    public sealed class DecisionPoint : IDisposable
    {
        /// <summary>
        /// Each instance has its own port and its own temporary policy file.
        /// </summary>
        public readonly int Port = FreePort();
        public readonly string PolicyFile = Path.GetTempFileName();
        private readonly Process process;

        public DecisionPoint()
        {
            // Starts PolicyDecisionPoint.exe under mono, passing the port and the policy file path
            // as arguments.
            process = Process.Start(new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PolicyDecisionPoint.exe") + " " + Port + " " + PolicyFile)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            // Blocks until the process prints its first line, so the constructor returns only
            // after that line. Later lines are read by Printed.
            process.StandardOutput.ReadLine();
        }

        public void Policy(params string[] rules)
        {
            // Overwrites the whole policy file with one rule per line.
            File.WriteAllLines(PolicyFile, rules);
        }

        /// <summary>The next decision the stand-in printed.</summary>
        public string Printed()
        {
            // Blocks until the process prints another line.
            return process.StandardOutput.ReadLine();
        }

        public static int FreePort()
        {
            // Binding to port 0 lets the system choose an unused port, which is read and then
            // released at once.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            // Kills the process and waits for it to exit before the policy file is removed.
            process.Kill();
            process.WaitForExit();
            File.Delete(PolicyFile);
        }
    }

    /// <summary>A copy of the sample farm, named in SPFARM, with an event log of its own.</summary>
    public sealed class Farm : IDisposable
    {
        /// <summary>
        /// Three folders above the build output. stubs/farm, stubs/directory and the feature
        /// folders are all found from here.
        /// </summary>
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../.."));
        public const string Url = "http://127.0.0.1:8090/";
        public readonly string Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public Farm()
        {
            // Copies the sample farm so a test can edit farm.xml freely. SPFARM and the event log
            // then point into the copy, and these variables stay set after disposal.
            Process.Start("cp", "-r " + Path.Combine(Root, "stubs/farm") + " " + Folder).WaitForExit();
            Environment.SetEnvironmentVariable("SPFARM", Path.Combine(Folder, "farm.xml"));
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(Folder, "eventlog"));
        }

        /// <summary>An event log of the test's own, with the enforcement point's event sources installed.</summary>
        public static void EventSources()
        {
            // Uses a fresh folder on every call, which gives a clean log and replaces any log the
            // Farm constructor set.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
            // Registers the event sources from the deployer assembly in that log.
            InstallUtil("IBM.Taltavel.SecurityPolicyManager.MOSS.Deployer.dll");
        }

        public static string Feature(string part)
        {
            return Path.Combine(Root, part, "Feature.xml");
        }

        public string WebConfig
        {
            get { return Path.Combine(Folder, "webapp", "web.config"); }
        }

        /// <summary>Runs installutil on a built part, as an administrator installs its event sources.</summary>
        public static void InstallUtil(string assembly)
        {
            // All output is read before WaitForExit, so a full output pipe cannot keep installutil
            // from exiting.
            Process installutil = Process.Start(new ProcessStartInfo("mono", "/usr/lib/mono/4.5/installutil.exe " + assembly)
            {
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            installutil.StandardOutput.ReadToEnd();
            installutil.WaitForExit();
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>The directory stand-in, started on a free port for the test run and named in DIRECTORY_URL.</summary>
    public sealed class DirectoryServer : IDisposable
    {
        /// <summary>
        /// Created once per test class through IClassFixture, keeping its data in a fresh temporary
        /// folder.
        /// </summary>
        public readonly int Port = DecisionPoint.FreePort();
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

        public DirectoryServer()
        {
            // Runs start.sh with the port and folder, then names the server in DIRECTORY_URL under
            // dc=example,dc=com.
            Script("start.sh", Port + " " + folder);
            Environment.SetEnvironmentVariable("DIRECTORY_URL", "LDAP://127.0.0.1:" + Port + "/dc=example,dc=com");
        }

        private static void Script(string name, string args)
        {
            Process script = Process.Start(new ProcessStartInfo("bash", Path.Combine(Farm.Root, "stubs/directory", name) + " " + args)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            });
            script.StandardOutput.ReadToEnd();
            script.WaitForExit();
        }

        public void Dispose()
        {
            // stop.sh is given only the folder, and the folder is removed once the script has
            // finished.
            Script("stop.sh", folder);
            Directory.Delete(folder, true);
        }
    }
}
