// Stand-in for SharePoint's page utilities (Microsoft.SharePoint.Utilities): redirects and the error page.
using System;
using System.Web;

namespace Microsoft.SharePoint.Utilities
{
    [Flags]
    public enum SPRedirectFlags
    {
        Default = 0,
        CheckUrl = 1,
        Trusted = 2,
        RelativeToLayoutsPage = 4,
        UseSource = 8,
    }

    public static class SPUtility
    {
        /// <summary>
        /// Redirects to the Source query parameter (UseSource, when present), under /_layouts/
        /// (RelativeToLayoutsPage), or to the URL; the response ends, and the request with it.
        /// </summary>
        public static bool Redirect(string url, SPRedirectFlags flags, HttpContext context)
        {
            string source = context.Request.QueryString["Source"];
            if ((flags & SPRedirectFlags.UseSource) != 0 && !string.IsNullOrEmpty(source) && source.StartsWith("/"))
            {
                url = source;
            }
            else if ((flags & SPRedirectFlags.RelativeToLayoutsPage) != 0)
            {
                url = "/_layouts/" + url;
            }
            if (context.ApplicationInstance != null)
            {
                // Mono goes on with the pipeline when a module catches the end's ThreadAbortException.
                context.ApplicationInstance.CompleteRequest();
            }
            context.Response.Redirect(url, true);
            return true;
        }

        /// <summary>Hands the request to /_layouts/error.aspx, which shows the message.</summary>
        public static void TransferToErrorPage(string message)
        {
            HttpContext context = HttpContext.Current;
            context.Items["ErrorMessage"] = message;
            context.RewritePath("/_layouts/error.aspx", string.Empty, string.Empty);
        }
    }
}
