/*
 * Tests AuthzHttpModule and its action attribute handler by reaching non-public members through
 * reflection inside a domain from Domain.Run. The first test asks which paths match
 * unfilteredPages and which HTTP methods are enforceable. The second sends made-up requests
 * through Application_AuthorizeRequest against a DecisionPoint with rules for alice and bob. The
 * third rewrites the Documents list's forms in a Farm copy and checks the action the handler gives
 * each URL and method. Results come back from the domain as arrays and are asserted outside it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Web;
using System.Xml.Linq;
using IBM.Taltavel.SecurityPolicyManager.MOSS.HttpModule;
using IBM.Taltavel.SecurityPolicyManager.RTSS;
using Xunit;

namespace Tests
{
    public class ModuleTests
    {
        const string Site = "http://127.0.0.1:8090/sites/main";
        const string DocumentsList = "{1C3E8C3C-AC3D-411B-8739-9B59923375BD}";

        [Fact]
        public void ModuleLeavesUnfilteredPagesAndUnenforcedMethodsUnchecked()
        {
            Farm.EventSources();
            // The port is free and nothing listens on it. This test only inspects the module's
            // page list and method check.
            object[] answers = (object[])Domain.Run(Domain.RtssConfiguration(DecisionPoint.FreePort(), "<SubjectHandler><WindowsLocal /></SubjectHandler>"), a =>
            {
                AuthzHttpModule module = new AuthzHttpModule();
                List<string> unfiltered = (List<string>)typeof(AuthzHttpModule).GetField("unfilteredPages", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(module);
                MethodInfo isPathForPage = typeof(AuthzHttpModule).GetMethod("IsPathForPage", BindingFlags.Static | BindingFlags.NonPublic);
                MethodInfo enforced = typeof(AuthzHttpModule).GetMethod("IsEnforceableHttpMethod", BindingFlags.Instance | BindingFlags.NonPublic);
                // Each path is tested against every unfiltered page. The first six are expected to
                // match; the last four are near misses, such as a longer page name or an extra
                // letter after .asmx.
                string[] paths = { "/_layouts/accessdenied.aspx", "/sites/main/_layouts/error.aspx", "/_vti_bin/lists.asmx/getlist", "/sites/main/_vti_bin/sitedata.asmx",
                    "/_layouts/styles/core.css", "/sites/main/trace.axd", "/sites/main/documents/report.txt", "/_layouts/myaccessdenied.aspx", "/_vti_bin/lists.asmxx",
                    "/_layouts/upload.aspx" };
                // The bool arrays return across the domain boundary inside the object array that
                // Run returns.
                return new object[]
                {
                    paths.Select(p => unfiltered.Any(page => (bool)isPathForPage.Invoke(null, new object[] { p, page }))).ToArray(),
                    new[] { "GET", "POST", "HEAD", "OPTIONS", "PUT", "DELETE", "MKCOL", "COPY", "MOVE", "PROPPATCH", "PROPFIND", "get" }.Select(m => (bool)enforced.Invoke(module, new object[] { m })).ToArray(),
                };
            });
            Assert.Equal(new[] { true, true, true, true, true, true, false, false, false, false }, answers[0]);
            // Only the first ten methods are expected to be enforced. Lowercase get is expected
            // not to be, so the method names are compared case-sensitively.
            Assert.Equal(new[] { true, true, true, true, true, true, true, true, true, true, false, false }, answers[1]);
        }

        [Fact]
        public void ModuleLeavesAPermittedRequestAloneAndRedirectsADeniedOneToAccessDenied()
        {
            using (Farm farm = new Farm())
            using (DecisionPoint pdp = new DecisionPoint())
            {
                Farm.EventSources();
                // alice is permitted GET. bob is denied GET but permitted any request whose action
                // attribute is VIEW, so his results show which of the two rules prevails.
                pdp.Policy("Permit " + Site + " alice * GET", "Deny " + Site + " bob * GET", "Permit " + Site + " bob * * http://tspm.ibm.com/sharepoint/action=VIEW");
                object redirects = Domain.Run(Domain.RtssConfiguration(pdp.Port, "<SubjectHandler><HTTPHeader /></SubjectHandler>"), a =>
                {
                    AuthzHttpModule module = new AuthzHttpModule();
                    MethodInfo authorize = typeof(AuthzHttpModule).GetMethod("Application_AuthorizeRequest", BindingFlags.Instance | BindingFlags.NonPublic);
                    // bob's page with path info that names the access denied page, and his upload, are checked too
                    return new[] { "alice GET report.txt", "bob GET report.txt", "bob GET Forms/EditForm.aspx/AccessDenied.aspx", "bob PUT report.txt" }.Select(request =>
                    {
                        string[] parts = request.Split(' ');
                        string user = parts[0];
                        // The user is put both in an iv-user-l header, for the HTTPHeader subject
                        // handler, and in HttpContext.User.
                        Domain.SetRequest(Site + "/Documents/" + parts[2], parts[1], "iv-user-l", user);
                        HttpContext.Current.User = new GenericPrincipal(new GenericIdentity(user), new string[0]);
                        HttpApplication application = new HttpApplication();
                        // The private context field is set so that the application's Context
                        // returns the request built just above.
                        typeof(HttpApplication).GetField("context", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(application, HttpContext.Current);
                        authorize.Invoke(module, new object[] { application, EventArgs.Empty });
                        // An allowed request keeps status 200 and has no redirect location, so it
                        // reads "200 ".
                        return HttpContext.Current.Response.StatusCode + " " + HttpContext.Current.Response.RedirectLocation;
                    }).ToArray();
                });
                // bob is redirected to AccessDenied.aspx in all three cases, including path info
                // naming that page and a PUT.
                Assert.Equal(new[] { "200 ", "302 /_layouts/AccessDenied.aspx", "302 /_layouts/AccessDenied.aspx", "302 /_layouts/AccessDenied.aspx" }, redirects);
            }
        }

        /// <summary>The TSPM action the module's action handler gives a request, with the list's forms from the farm.</summary>
        static object Action(object[] a)
        {
            // Runs inside the hosted domain. It sets the current request, then puts the same URL
            // and method in the XACML resource-id and action-id attributes.
            Domain.SetRequest((string)a[0], (string)a[1]);
            RequestAttributes request = new RequestAttributes();
            request.ResourceAttributes["urn:oasis:names:tc:xacml:1.0:resource:resource-id"] = (string)a[0];
            request.ActionAttributes["urn:oasis:names:tc:xacml:1.0:action:action-id"] = (string)a[1];
            EvaluationContext context = new EvaluationContext();
            context.RequestAttributes = request;
            // ActionAttributeHandler is created by name with its non-public constructor allowed.
            // Only the first value returned is compared.
            AttributeHandler handler = (AttributeHandler)Activator.CreateInstance(typeof(AuthzHttpModule).Assembly.GetType("IBM.Taltavel.SecurityPolicyManager.MOSS.HttpModule.ActionAttributeHandler"), true);
            return handler.GetAttributeValues("http://tspm.ibm.com/sharepoint/action", context)[0];
        }

        [Fact]
        public void ActionHandlerMapsUploadDeleteCheckInViewsAndEachFormType()
        {
            using (Farm farm = new Farm())
            {
                Farm.EventSources();
                string[] types = { "PAGE_DEFAULTVIEW", "PAGE_NORMALVIEW", "PAGE_DIALOGVIEW", "PAGE_VIEW", "PAGE_DISPLAYFORM", "PAGE_DISPLAYFORMDIALOG",
                    "PAGE_EDITFORM", "PAGE_EDITFORMDIALOG", "PAGE_NEWFORM", "PAGE_NEWFORMDIALOG" };
                // Replaces the Documents list's forms with one per type at
                // Documents/Forms/<type>.aspx, so each page maps back to exactly one form type.
                XDocument document = XDocument.Load(farm.Folder + "/farm.xml");
                XElement list = document.Descendants("List").First(l => (string)l.Attribute("Title") == "Documents");
                list.Elements("Form").Remove();
                list.AddFirst(types.Select(t => new XElement("Form", new XAttribute("Type", t), new XAttribute("Url", "Documents/Forms/" + t + ".aspx"))));
                document.Save(farm.Folder + "/farm.xml");

                // Each call runs in its own domain with an empty configuration, and the handler's
                // view of the farm reflects the edited farm.xml copy.
                Func<string, string, string> action = (url, method) => (string)Domain.Run("<configuration />", Action, url, method);
                // Default, normal, dialog and plain views and both display forms give VIEW. Edit
                // forms give EDIT and new forms give CREATE.
                Assert.Equal(new[] { "VIEW", "VIEW", "VIEW", "VIEW", "VIEW", "VIEW", "EDIT", "EDIT", "CREATE", "CREATE" },
                    types.Select(t => action(Site + "/Documents/Forms/" + t + ".aspx?ID=1", "GET")).ToArray());
                // A POST to a display form counts as DELETE.
                Assert.Equal("DELETE", action(Site + "/Documents/Forms/PAGE_DISPLAYFORM.aspx?ID=1", "POST"));
                Assert.Equal("CREATE", action(Site + "/_layouts/Upload.aspx?List=" + DocumentsList, "GET"));
                Assert.Equal("DELETE", action(Site + "/_layouts/listform.aspx?List=" + DocumentsList + "&ID=1&Cmd=Delete", "POST"));
                Assert.Equal("EDIT", action(Site + "/_layouts/Checkin.aspx?List=" + DocumentsList + "&FileName=report.txt", "GET"));
                // A POST with RootFolder and View parameters gives VIEW, even on an edit form.
                Assert.Equal("VIEW", action(Site + "/Documents/Forms/PAGE_EDITFORM.aspx?RootFolder=x&View=y", "POST"));
                Assert.Equal("EDIT", action(Site + "/_layouts/listedit.aspx?List=" + DocumentsList, "POST"));
                // For a plain document the method decides: GET gives VIEW, POST and PUT give EDIT,
                // and DELETE gives DELETE.
                Assert.Equal("VIEW", action(Site + "/Documents/report.txt", "GET"));
                Assert.Equal("EDIT", action(Site + "/Documents/report.txt", "POST"));
                Assert.Equal("EDIT", action(Site + "/Documents/report.txt", "PUT"));
                Assert.Equal("DELETE", action(Site + "/Documents/report.txt", "DELETE"));
            }
        }
    }
}
