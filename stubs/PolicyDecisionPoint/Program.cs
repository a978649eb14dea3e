// Stand-in for the policy decision point (the Runtime Security Services server). A SOAP 1.1
// server on 127.0.0.1 that answers the client's EvaluateXACML and EvaluateEntitlements messages
// from a plain policy file, read again for every request.
//
//   mono PolicyDecisionPoint.exe <port> <policy file>
//
// Policy file: one rule a line, fields separated by blanks (quote a field that holds blanks),
// '#' starts a comment:
//   <Permit|Deny> <service> <subject> <resource> <action> [<attribute id>=<value> ...]
// service is the request's ContextId; subject matches the subject id, a group id or a role;
// resource and action match resource-id and action-id; each attribute condition matches any
// request attribute with that id. A field is '*' (anything), 'text*' (a prefix) or the text
// itself, compared without case. The first rule that matches decides; none gives NotApplicable.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace PolicyDecisionPoint
{
    public static class Program
    {
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace Context = "urn:oasis:names:tc:xacml:2.0:context:schema:os";
        static readonly XNamespace Entitlements = "http://security.taltavel.ibm.com/schemas/entitlements";
        const string SubjectId = "urn:oasis:names:tc:xacml:1.0:subject:subject-id";
        const string GroupId = "urn:oasis:names:tc:xacml:1.0:subject:group-id";
        const string Role = "urn:oasis:names:tc:xacml:2.0:subject:role";
        const string ResourceId = "urn:oasis:names:tc:xacml:1.0:resource:resource-id";
        const string ActionId = "urn:oasis:names:tc:xacml:1.0:action:action-id";

        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: PolicyDecisionPoint.exe <port> <policy file>");
                return 2;
            }
            string policyFile = Path.GetFullPath(args[1]);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + int.Parse(args[0]) + "/");
            listener.Start();
            Console.WriteLine("Policy decision point on http://127.0.0.1:" + args[0] + "/ with " + policyFile);
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string reply;
                try
                {
                    XElement body = XDocument.Load(context.Request.InputStream).Root.Element(Soap + "Body").Elements().First();
                    reply = Answer(body, File.ReadAllLines(policyFile));
                    context.Response.StatusCode = 200;
                }
                catch (Exception e)
                {
                    Console.WriteLine("Fault: " + e.Message);
                    reply = new XElement(Soap + "Fault", new XElement("faultcode", "s:Client"),
                        new XElement("faultstring", "The request could not be read: " + e.Message)).ToString();
                    context.Response.StatusCode = 500;
                }
                byte[] bytes = Encoding.UTF8.GetBytes("<s:Envelope xmlns:s=\"" + Soap + "\"><s:Body>" + reply + "</s:Body></s:Envelope>");
                context.Response.ContentType = "text/xml; charset=utf-8";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        /// <summary>The reply body for an EvaluateXACML Request or an EvaluateEntitlements EntitlementRequest.</summary>
        public static string Answer(XElement body, string[] policyFile)
        {
            List<string[]> policy = Rules(policyFile);
            if (body.Name == Context + "Request")
            {
                Request request = new Request(body);
                string decision = Decide(policy, request);
                Console.WriteLine(decision + ": " + request);
                return new XElement(Context + "Response", new XElement(Context + "Result", new XElement(Context + "Decision", decision))).ToString();
            }
            if (body.Name == Entitlements + "EntitlementRequest")
            {
                Request request = new Request(body.Element(Context + "Request"));
                string asked = request.ToString();
                List<string> permitted = new List<string>();
                foreach (string resource in policy.Where(r => r[0] == "Permit" && Matches(r[1], request.Values("ContextId")) && !r[3].EndsWith("*")).Select(r => r[3]).Distinct())
                {
                    request.Set(ResourceId, resource);
                    if (Decide(policy, request) == "Permit")
                    {
                        permitted.Add(resource);
                    }
                }
                Console.WriteLine("Entitlements [" + string.Join(", ", permitted) + "]: " + asked);
                return new XElement(Entitlements + "EntitlementResponse", permitted.Select(r => new XElement(Entitlements + "Entitlement",
                    new XElement(Context + "Resource", new XElement(Context + "Attribute",
                        new XAttribute("AttributeId", ResourceId), new XAttribute("DataType", "http://www.w3.org/2001/XMLSchema#string"),
                        new XElement(Context + "AttributeValue", r)))))).ToString();
            }
            throw new InvalidDataException("unknown message " + body.Name);
        }

        static List<string[]> Rules(string[] policy)
        {
            return policy.Select(l => Regex.Matches(l.Split('#')[0], "\"[^\"]*\"|\\S+").Cast<Match>().Select(m => m.Value.Trim('"')).ToArray())
                .Where(f => f.Length >= 5).ToList();
        }

        static string Decide(List<string[]> policy, Request request)
        {
            foreach (string[] rule in policy)
            {
                if (Matches(rule[1], request.Values("ContextId"))
                    && Matches(rule[2], request.Values(SubjectId).Concat(request.Values(GroupId)).Concat(request.Values(Role)))
                    && Matches(rule[3], request.Values(ResourceId))
                    && Matches(rule[4], request.Values(ActionId))
                    && rule.Skip(5).All(c => c.Contains('=') && Matches(c.Substring(c.IndexOf('=') + 1), request.Values(c.Substring(0, c.IndexOf('='))))))
                {
                    return rule[0];
                }
            }
            return "NotApplicable";
        }

        static bool Matches(string pattern, IEnumerable<string> values)
        {
            // Values are compared as text and without case, whatever their DataType. XACML's
            // string-equal compares with case, and its typed functions compare values by their
            // data type.
            return pattern == "*" || values.Any(v => pattern.EndsWith("*")
                ? v.StartsWith(pattern.Substring(0, pattern.Length - 1), StringComparison.OrdinalIgnoreCase)
                : string.Equals(v, pattern, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The attribute values of a XACML context Request, by attribute id, from all its sections.</summary>
        class Request
        {
            readonly List<KeyValuePair<string, string>> attributes;

            public Request(XElement request)
            {
                // Attributes from every section of the Request go into one list, so an attribute
                // id is matched whichever section holds it. XACML's designators differ: each one
                // reads only its own section, subject, resource, action or environment.
                attributes = request.Descendants(Context + "Attribute").SelectMany(a => a.Elements(Context + "AttributeValue")
                    .Select(v => new KeyValuePair<string, string>((string)a.Attribute("AttributeId"), v.Value))).ToList();
            }

            public IEnumerable<string> Values(string id)
            {
                return attributes.Where(a => a.Key == id).Select(a => a.Value);
            }

            public void Set(string id, string value)
            {
                attributes.RemoveAll(a => a.Key == id);
                attributes.Add(new KeyValuePair<string, string>(id, value));
            }

            public override string ToString()
            {
                return string.Join(" ", attributes.Select(a => a.Key.Substring(a.Key.LastIndexOf(':') + 1) + "=" + a.Value));
            }
        }
    }
}
