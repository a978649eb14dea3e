/*
 * Supplies resource attributes for authorization from the headers of the current ASP.NET request.
 * The configured header names serve both as the attribute ids advertised by GetAttributeIds and as
 * the keys GetAttributeValues reads. Value lookups therefore depend on a current HttpContext.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Web;

namespace IBM.Taltavel.SecurityPolicyManager.RTSS
{
	public class HTTPHeaderResourceHandler : AttributeHandler
	{
		private TraceSource rtssTraceSource = null;
		private string[] _httpHeaders;

		/// <summary>
		/// Constructor for HTTP header resource handler.
		/// </summary>
		/// <param name="httpHeaders">Array of HTTP Header names to retrieve.</param>
		public HTTPHeaderResourceHandler(string[] httpHeaders)
		{
			rtssTraceSource = new TraceSource("Runtime Security Services Client");
			rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "HTTPHeaderResourceHandler() entry");
			StringBuilder configLog = new StringBuilder();
			configLog.Append("HTTP Header Resource Handler configuration\n");
			this._httpHeaders = httpHeaders;

			// httpHeaders must not be null, since this loop enumerates it before anything else
			// uses it.
			foreach (String httpHeader in this._httpHeaders)
			{
				configLog.Append("\t" + httpHeader + "\n");
			}
			rtssTraceSource.TraceInformation(configLog.ToString());
			rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "HTTPHeaderResourceHandler() exit");
		}

        public string GetIssuer()
        {
            return null;
        }

        public string[] GetAttributeIds()
        {
            return this._httpHeaders;
        }

        public object[] GetAttributeValues(string attributeId, EvaluationContext context)
		{
			rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "HTTPHeaderResourceHandler.GetAttributeValues() entry");
			string httpHeader = null;

			try
			{
				// A missing header yields null, while a present value is percent-decoded, so a%20b
				// becomes a b. Any exception, such as having no current HttpContext, is logged and
				// the method still returns.
				httpHeader = HttpContext.Current.Request.Headers[attributeId];
				if ( !(string.IsNullOrEmpty(httpHeader)) ) {
					// Undo URL encoding.
					httpHeader = Uri.UnescapeDataString(httpHeader);
				}
				rtssTraceSource.TraceInformation(attributeId + " is: " + httpHeader);
			}
			catch(Exception ex)
			{
				rtssTraceSource.TraceInformation("Error getting " + attributeId + ":\n" + ex.Message);
			}

			rtssTraceSource.TraceEvent(TraceEventType.Verbose, Resources.EVENT_ID_NORMAL, "HTTPHeaderResourceHandler.GetAttributeValues() exit");

			// Always a one-element array, whose element is null when the header is absent or the
			// read failed.
			return new String[] { httpHeader };
		}
	}
}
