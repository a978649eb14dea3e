// Example caller of the RTSS client: asks the policy decision point named in App.config, as the
// user given, whether resources may be acted on and which resources are entitled.
//
//   mono RtssCheck.exe <user> check <service> <resource> <action> [check ... | entitlements ...]
//   mono RtssCheck.exe <user> entitlements <service> <action>
using System;
using System.Security.Principal;
using System.Threading;
using IBM.Taltavel.SecurityPolicyManager.RTSS;

public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length < 4)
        {
            Console.Error.WriteLine("usage: RtssCheck.exe <user> check <service> <resource> <action> | entitlements <service> <action> ...");
            return 2;
        }
        // The caller's part: the thread's principal is the user the client asks for.
        Thread.CurrentPrincipal = new GenericPrincipal(new GenericIdentity(args[0]), new string[0]);
        AuthorizationClient client = new AuthorizationClient();
        try
        {
            for (int i = 1; i < args.Length; )
            {
                if (args[i] == "check")
                {
                    bool allowed = client.IsAccessAllowed(args[i + 1], args[i + 2], args[i + 3]);
                    Console.WriteLine((allowed ? "Permit" : "Not permitted") + ": " + args[0] + " " + args[i + 3] + " " + args[i + 2]);
                    i += 4;
                }
                else
                {
                    string[] entitlements = client.GetEntitlements(args[i + 1], args[i + 2]);
                    Console.WriteLine("Entitlements of " + args[0] + " for " + args[i + 2] + ": " + string.Join(", ", entitlements));
                    i += 3;
                }
            }
        }
        catch (Exception e)
        {
            Console.Error.WriteLine(e.GetType().Name + ": " + e.Message);
            return 1;
        }
        return 0;
    }
}
