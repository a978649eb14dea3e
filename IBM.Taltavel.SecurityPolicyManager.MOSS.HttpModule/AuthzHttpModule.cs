/*
 * Enforces an external authorization decision on SharePoint requests during the ASP.NET
 * AuthorizeRequest stage. Each module instance builds one authorization client, registers a
 * resource handler and an action handler on the client's evaluation context, and fills a list of
 * pages that bypass checking. For every request with an enforced HTTP method, it skips bypassed
 * pages, finds the site collection URL to use as the service identifier, and asks the client
 * whether the request URL and method are allowed. The handlers supply site, web, list and item ids
 * and titles, and a VIEW, EDIT, CREATE or DELETE action, from the current SharePoint context.
 * Denied requests are redirected to the access-denied page, and failures are sent to the error
 * page.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Diagnostics;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;

using IBM.Taltavel.SecurityPolicyManager.RTSS;
using IBM.Taltavel.SecurityPolicyManager.MOSS.Trace;

namespace IBM.Taltavel.SecurityPolicyManager.MOSS.HttpModule
{
    /// <summary>
    /// One instance exists per HttpApplication instance, so the constructor and Init run once per
    /// pooled application object, not once per request.
    /// </summary>
    public class AuthzHttpModule : IHttpModule
    {
        /// <summary>
        /// Holds the evaluation context that the two attribute handlers are registered on. The
        /// handlers read HttpContext.Current on each call, so one client can serve every request
        /// this instance handles.
        /// </summary>
        private AuthorizationClient _authzClient;
        /// <summary>
        /// Lowercased path fragments that are matched against the lowercased request FilePath. A
        /// match lets the request through with no authorization call.
        /// </summary>
        private List<string> unfilteredPages;

		/// <summary>
		/// Page and path fragments used as redirect targets and as bypass entries. They are
		/// lowercased when copied into unfilteredPages, so their casing here does not affect
		/// matching.
		/// </summary>
		private string SHAREPOINT_PAGE_ACCESSDENIED = "AccessDenied.aspx";
		private string SHAREPOINT_PAGE_ERROR = "error.aspx";
		private string SHAREPOINT_PAGE_DISCOVERY = "_vti_bin/SiteData.asmx";
		private string SHAREPOINT_LIST_DISCOVERY = "_vti_bin/Lists.asmx";
		private string SHAREPOINT_SITE_DISCOVERY = "_vti_bin/sites.asmx";
		private string SHAREPOINT_WEB_DISCOVERY = "_vti_bin/Webs.asmx";
		private string SHAREPOINT_FORMS_DISCOVERY = "_vti_bin/Forms.asmx";
		private string SHAREPOINT_PAGE_TRACE = "trace.axd";
		private string SHAREPOINT_ACCESSDENIED_CORE_JS = "core.js";
		private string SHAREPOINT_ACCESSDENIED_INIT_JS = "init.js";
		private string SHAREPOINT_ACCESSDENIED_CORE_CSS = "styles/core.css";
        private string SHAREPOINT_PAGE_UPLOAD = "_layouts/Upload.aspx";
        private string SHAREPOINT_PAGE_DELETE = "Cmd=Delete";
        private string SHAREPOINT_PAGE_CHECKIN = "_layouts/Checkin.aspx";
        private string SHAREPOINT_TEST_RPC = "_vti_bin/shtml.dll/_vti_rpc";
        private string SHAREPOINT_TEST_INF = "_vti_inf.html";
        private string SHAREPOINT_TEST_AUT = "_vti_bin/_vti_aut/author.dll";
        private string SHAREPOINT_TEST_WOR = "_vti_bin/workflow.asmx";
		
/// <summary>
/// The order matters. The client must exist before handlers are added to its evaluation context,
/// and unfilteredPages must be filled before any AuthorizeRequest event reads it.
/// </summary>
public AuthzHttpModule()
        {
            LogEvent("AuthzHttpModule(): 1.0.02.0");
			
			_authzClient = new AuthorizationClient();
            
            // AttributeHandlers for resource and service attributes
            _authzClient.evaluationContext.AddAttributeHandler(EvaluationContext.Section.Resource, new ResourceAttributeHandler());
            _authzClient.evaluationContext.AddAttributeHandler(EvaluationContext.Section.Action, new ActionAttributeHandler());
			
			// Without this call, unfilteredPages stays null and the foreach in
			// Application_AuthorizeRequest would throw on the first enforced request.
			AddFilteredItems();
        }

        #region IHttpModule Members
        /// <summary>
        /// Only AuthorizeRequest is hooked. By then authentication has already set
        /// httpContext.User, which the log messages read.
        /// </summary>
        void IHttpModule.Init(HttpApplication application)
        {
            application.AuthorizeRequest += new EventHandler(Application_AuthorizeRequest);            
        }

        /// <summary>
        /// The comparison is ordinal and case-sensitive. "get" in lowercase, and any method not
        /// listed (for example PROPFIND or LOCK), returns false, so those requests pass without an
        /// authorization call.
        /// </summary>
        bool IsEnforceableHttpMethod(string httpMethod)
        {
            bool shouldEnforce = false;

            // Note: HTTP_METHODS = "GET OPTIONS HEAD POST" and WebDAV's write methods

            if (httpMethod.Equals("GET"))
            {
                shouldEnforce = true;
            }
            else if (httpMethod.Equals("OPTIONS"))
            {
                shouldEnforce = true;
            }
            else if (httpMethod.Equals("HEAD"))
            {
                shouldEnforce = true;
            }
            else if (httpMethod.Equals("POST"))
            {
                shouldEnforce = true;
            }
            else if (httpMethod.Equals("PUT") || httpMethod.Equals("DELETE") || httpMethod.Equals("MKCOL")
                || httpMethod.Equals("COPY") || httpMethod.Equals("MOVE") || httpMethod.Equals("PROPPATCH"))
            {
                // These are the write verbs of WebDAV. The action handler maps DELETE to DELETE
                // and the others to EDIT.
                shouldEnforce = true;
            }

            return shouldEnforce;
        }

        /// <summary>
        /// Flow: method filter, then the bypass list, then service-identifier lookup, then the
        /// allow/deny decision. Each early return leaves the request to SharePoint's own security.
        /// </summary>
        private void Application_AuthorizeRequest(object source, EventArgs e)
        {
			HttpApplication application = (HttpApplication)source;
			HttpContext httpContext = application.Context;
					
			bool shouldEnforce = IsEnforceableHttpMethod(httpContext.Request.HttpMethod);

	        // if not an enforcable HTTP method exit.
     	   if (shouldEnforce)
        	{
				// The full URL, including the query string, goes to the client as the resource.
				// The handlers later read it back as the XACML resource-id.
				string requestUrl = httpContext.Request.Url.ToString();
				// FilePath has no query string and is lowercased here, to match the lowercased
				// bypass entries.
				string requestPath = httpContext.Request.FilePath.ToLowerInvariant();
				
				foreach(String testPage in this.unfilteredPages)
				{
					// For example, "/sites/a/_layouts/accessdenied.aspx" matches the entry
					// "accessdenied.aspx", so the redirect target of a denial is never checked
					// again, which keeps a denial from looping.
					if(IsPathForPage(requestPath, testPage))
					{
						LogEvent("AuthzHttpModule.Application_AuthorizeRequest(): Unchecked Access allowed for " 
							+ httpContext.User.Identity.Name + " accessing " + httpContext.Request.Url, TraceLevel.Verbose);
						return;
					}
				}

				string serviceIdentifier = null;

				// SPContext.Current is used when SharePoint has already built it. Otherwise a site
				// is opened from the request URL to find its root URL.
				if (SPContext.Current != null)
				{
					serviceIdentifier = SPContext.Current.Site.Url;
				}
				else
				{
					try
					{
						// Finding the SPSite URL from the HTTP Request URL is not 100% reliable.
						// This approach will fail when HTTP request URLs do not follow the SharePoint convention.
						// Example, when reverse-proxies are used to change the URLs.
						// There is no way to get the SPSite URL from the HTTP request URL, other then
						// Using the initialized MOSS object model (Ex: SPContext.Current.Site.Url).
						// For now use the best effort approach below.
						LogEvent("AuthzHttpModule.Application_AuthorizeRequest(): Trying to get SPSite URL from HTTP request URL  " + httpContext.Request.Url
							+ " for " + httpContext.User.Identity.Name, TraceLevel.Verbose);
						// The using block disposes the SPSite right after its URL is read. Only
						// the string is kept.
						using (SPSite spSite = new SPSite(httpContext.Request.Url.ToString()))
						{
							serviceIdentifier = spSite.Url.ToString();
						}
					}
					catch (Exception) 
					{
						LogEvent("AuthzHttpModule.Application_AuthorizeRequest(): Can't locate SPSite URL (service identifier) from HTTP request URL  " + httpContext.Request.Url
							+ " for " + httpContext.User.Identity.Name + ".\nThis request will not be authorized by TSPM; native SharePoint security will be used.", TraceLevel.Info);
						// If no site can be resolved, the request is neither allowed nor denied
						// here, and it continues through the pipeline unchanged.
						return; 
					}
				}

				try {
					// The decision rests on three inputs: the site collection URL as the service,
					// the full request URL, and the raw HTTP method.
					bool isAllowed = _authzClient.IsAccessAllowed(serviceIdentifier, requestUrl, httpContext.Request.HttpMethod);
					if (!isAllowed)
					{
	                    // NOTE: WE CANNOT USE THE FOLLOWING SPResponse.Redirect(...) BECAUSE THE AUTHORIZATION 
		                //       MODULE RUNS EARLY IN THE HTTP REQUEST SO THE SPCONTEXT HAS NOT YET BEEN INITIALIZED
		                //       ALSO BECAUSE WE ARE RELATIVELY EARLY IN THE REQUEST http://msdn2.microsoft.com/en-us/library/bb860922.aspx
	                   		    	
		            LogEvent("AuthzHttpModule.Application_AuthorizeRequest(): Access Denied for " 
						+ httpContext.User.Identity.Name + " accessing " + httpContext.Request.Url, TraceLevel.Warning);
			        // The access-denied page is resolved relative to the layouts folder. That
			        // page, core.js, init.js and styles/core.css are all in the bypass list, so
			        // the page can render.
			        SPUtility.Redirect(this.SHAREPOINT_PAGE_ACCESSDENIED, SPRedirectFlags.CheckUrl | SPRedirectFlags.RelativeToLayoutsPage, httpContext);

					} else {
						LogEvent("AuthzHttpModule.Application_AuthorizeRequest(): Access allowed for " 
							+ httpContext.User.Identity.Name + " accessing " + httpContext.Request.Url, TraceLevel.Info);
					} 
				} catch (System.Threading.ThreadAbortException) {
					// Ending the response during the redirect raises a ThreadAbortException. This
					// catch keeps it out of the general handler, so a denial is not logged as an
					// error or sent to the error page; the runtime rethrows it when the catch
					// block ends.
					;
				} catch (Exception ex) {
					  // Any other failure in the client or the handlers is logged with its full
					  // exception text. The user is then transferred to the error page, which is
					  // itself on the bypass list.
					  LogEvent ("AuthzHttpModule.Application_AuthorizeRequest(): Exception " + ex, TraceLevel.Error);
                      SPUtility.TransferToErrorPage("The operation was aborted due to an error encountered by the external security system.\nContact your System Administrator.");
				}
	}
	}

        void IHttpModule.Dispose()
        {}
        #endregion

        // True when the path names the page as a whole segment, either at its end or followed by path info.
        private static bool IsPathForPage(string path, string page)
        {
            // The leading slash makes the page match whole segments only. For example,
            // "/x/myaccessdenied.aspx" does not match "accessdenied.aspx", because
            // "/accessdenied.aspx" is not its suffix.
            string segment = "/" + page;
            // The second test covers path info after the page. For example,
            // "/_vti_bin/lists.asmx/foo" contains "/_vti_bin/lists.asmx/", so it matches.
            return path.EndsWith(segment, StringComparison.Ordinal)
                || path.IndexOf(segment + "/", StringComparison.Ordinal) >= 0;
        }

        #region VErbose helper methods

        /// <summary>
        /// All messages go to the HTTP category of TSPMTraceProvider at the given level.
        /// </summary>
        private void LogEvent(string message, System.Diagnostics.TraceLevel traceLevel)
        {
            TSPMTraceProvider.Trace(TSPMTraceProvider.HTTP, traceLevel, message);
        }

        /// <summary>
        /// The single-argument form logs at Verbose, which the constructor and the
        /// service-identifier lookup use.
        /// </summary>
        private void LogEvent(string message)
        {
            LogEvent(message, TraceLevel.Verbose);
        }


        //Add URls that will pass disctrimination criteria w/o authz.
        private void AddFilteredItems()
        {
               // The list is rebuilt from scratch. Entries are lowercased so that mixed-case
               // constants such as "AccessDenied.aspx" still match the lowercased FilePath.
               this.unfilteredPages = new List<string>();
 
               // ACCESS DENIED
               this.unfilteredPages.Add(this.SHAREPOINT_PAGE_ACCESSDENIED.ToLowerInvariant());
              // The error page must bypass checking too, or the transfer made after a failure
              // could itself be refused.
              this.unfilteredPages.Add(this.SHAREPOINT_PAGE_ERROR.ToLowerInvariant());
               this.unfilteredPages.Add(this.SHAREPOINT_ACCESSDENIED_CORE_CSS.ToLowerInvariant());
              this.unfilteredPages.Add(this.SHAREPOINT_ACCESSDENIED_INIT_JS.ToLowerInvariant());
               this.unfilteredPages.Add(this.SHAREPOINT_ACCESSDENIED_CORE_JS.ToLowerInvariant());

                //DISCOVERY
                 this.unfilteredPages.Add(this.SHAREPOINT_PAGE_DISCOVERY.ToLowerInvariant());
               // Entries that contain a slash, such as "_vti_bin/lists.asmx", match only when the
               // request path contains that folder and page as consecutive segments.
               this.unfilteredPages.Add(this.SHAREPOINT_LIST_DISCOVERY.ToLowerInvariant());
               this.unfilteredPages.Add(this.SHAREPOINT_SITE_DISCOVERY.ToLowerInvariant());
               this.unfilteredPages.Add(this.SHAREPOINT_WEB_DISCOVERY.ToLowerInvariant());
               this.unfilteredPages.Add(this.SHAREPOINT_FORMS_DISCOVERY.ToLowerInvariant());
                // trace.axd is matched in any folder, because only the segment "/trace.axd" is
                // tested.
                this.unfilteredPages.Add(this.SHAREPOINT_PAGE_TRACE.ToLowerInvariant());

        }

        #endregion VErbose helper methods

    }

    #region attribute handlers
    /// <summary>
    /// Supplies SharePoint resource attributes for the evaluation. Every value is a one-element
    /// string array, or null when it cannot be found.
    /// </summary>
    internal class ResourceAttributeHandler:AttributeHandler
    {
        #region attribute id's
        public static string SITE_ID = "http://tspm.ibm.com/sharepoint/site/id";
        public static string SITE_TITLE = "http://tspm.ibm.com/sharepoint/site/title";
        public static string WEB_ID = "http://tspm.ibm.com/sharepoint/web/id";
        public static string WEB_TITLE = "http://tspm.ibm.com/sharepoint/web/title";
        public static string LIST_ID = "http://tspm.ibm.com/sharepoint/list/id";
        public static string LIST_TITLE = "http://tspm.ibm.com/sharepoint/list/title";
        public static string ITEM_ID = "http://tspm.ibm.com/sharepoint/item/id";
        public static string ITEM_TITLE = "http://tspm.ibm.com/sharepoint/item/title";
        /// <summary>
        /// This one shared static array is returned to every caller of GetAttributeIds, listing all
        /// eight attribute ids.
        /// </summary>
        private static string[] _attrIds = new string[] { SITE_ID, WEB_ID, LIST_ID,ITEM_ID, SITE_TITLE, WEB_TITLE, LIST_TITLE, ITEM_TITLE};
        #endregion attribute ids
        public string[] GetAttributeIds()
        {
            return _attrIds;
        }

        private void LogEvent(string message, System.Diagnostics.TraceLevel traceLevel)
        {
            TSPMTraceProvider.Trace(TSPMTraceProvider.HTTP, traceLevel, message);
        }

        private void LogEvent(string message)
        {
            LogEvent(message, TraceLevel.Verbose);
        }

        /// <summary>
        /// Each call resolves a single attribute id. The current SharePoint context is looked up
        /// first, and for list and item attributes the code falls back to the file at the request
        /// URL when the context has no list or item.
        /// </summary>
        public object[] GetAttributeValues(string attributeId, EvaluationContext context)
        {
            // This returns null early in the pipeline, before SharePoint has built its context.
            // Every attribute then yields null.
            SPContext spContext = SPContext.GetContext(HttpContext.Current);

            if (spContext == null)
            {
                LogEvent("RecourceAttributeHandler.GetAttributeValues(): SPContext is null");
                return null;
            }

            // Reads the first XACML resource-id value that the client was given, which is the full
            // request URL passed to IsAccessAllowed.
            string requestUrl = context.GetAttributeValues(EvaluationContext.Section.Resource, "urn:oasis:names:tc:xacml:1.0:resource:resource-id")[0].ToString();

            if (attributeId.Equals(SITE_ID))
            {
                // Site and web GUIDs are returned in uppercase invariant text, so policies can
                // compare them in one fixed case.
                LogEvent("RecourceAttributeHandler.GetAttributeValues(): Site ID is " + spContext.Site.ID.ToString().ToUpperInvariant());
                return new string[] { spContext.Site.ID.ToString().ToUpperInvariant() };
            }
            
            if (attributeId.Equals(SITE_TITLE))
            {
                // SITE_TITLE yields the site collection's URL, not a title property.
                LogEvent("RecourceAttributeHandler.GetAttributeValues(): Site Title is " + spContext.Site.Url);
                return new string[] { spContext.Site.Url  };
            }

            if (attributeId.Equals(WEB_ID))
            {
                LogEvent("RecourceAttributeHandler.GetAttributeValues(): Web ID is " + spContext.Web.ID.ToString().ToUpperInvariant());
                return new string[] { (spContext.Web.ID.ToString().ToUpperInvariant()) };
            }
            
            if (attributeId.Equals(WEB_TITLE))
            {
                LogEvent("RecourceAttributeHandler.GetAttributeValues(): Web Title is " + spContext.Web.Title);
                return new string[] { spContext.Web.Title  };
            }
            
            if (attributeId.Equals(LIST_ID))
            {
                // The list from the context is preferred. Otherwise the file at the request URL is
                // looked up, and the parent list of its item is used.
                if (spContext.List != null)
                {
                    LogEvent("RecourceAttributeHandler.GetAttributeValues(): List ID is " + spContext.List.ID.ToString().ToUpperInvariant());
                    return new string[] { (spContext.List.ID.ToString().ToUpperInvariant()) };
                }
                try
                {
                    LogEvent("RecourceAttributeHandler.GetAttributeValues(): Trying to get List ID from spContext.Web.GetFile(requestUrl)");
                    SPFile file = spContext.Web.GetFile(requestUrl);
                    // A missing file gives null rather than an exception. Any exception from
                    // GetFile or file.Item is caught below, which also yields null.
                    if (file.Exists)
                    {
                        LogEvent("RecourceAttributeHandler.GetAttributeValues(): List ID is " + file.Item.ParentList.ID.ToString().ToUpperInvariant());
                        return new string[] { (file.Item.ParentList.ID.ToString().ToUpperInvariant()) };
                    }

                    LogEvent("RecourceAttributeHandler.GetAttributeValues(): List ID is null");
                    return null;
				}
                catch (Exception e)
                {
                    LogEvent("RecourceAttributeHandler.GetAttributeValues(): Error getting List ID: " + e);
                    return null;
                }
            }

            if (attributeId.Equals(LIST_TITLE))
            {
                if (spContext.List != null)
                {
                    LogEvent("RecourceAttributeHandler.GetAttributeValues(): List Title is " + spContext.List.Title);
                    return new string[] { spContext.List.Title  };
                }
                try
                {
                    LogEvent("RecourceAttributeHandler.GetAttributeValues(): Trying to get List Title from spContext.Web.GetFile(requestUrl)");
                    SPFile file = spContext.Web.GetFile(requestUrl);
                    if (file.Exists)
                    {
                        LogEvent("RecourceAttributeHandler.GetAttributeValues(): List Title is " + file.Item.ParentList.Title);
                        return new string[] { file.Item.ParentList.Title  };
                    }

                    LogEvent("RecourceAttributeHandler.GetAttributeValues(): List Title is null");
                    return null;
				}
                catch (Exception e)
                {
                    LogEvent("RecourceAttributeHandler.GetAttributeValues(): Error getting List Title: " + e);
                    return null;
                }
            }

            if (attributeId.Equals(ITEM_ID))
            {
                // The fallback mirrors the list case, returning the item id of the file's list
                // item when the file exists.
                if (spContext.Item != null)
                {
                    LogEvent("RecourceAttributeHandler.GetAttributeValues(): Item ID is " + spContext.Item.ID.ToString().ToUpperInvariant());
                    return new string[] { (spContext.Item.ID.ToString().ToUpperInvariant()) };
                }
                try
                {
                    LogEvent("RecourceAttributeHandler.GetAttributeValues(): Trying to get Item ID from spContext.Web.GetFile(requestUrl)");
                    SPFile file = spContext.Web.GetFile(requestUrl);
                    if (file.Exists)
                    {
                        LogEvent("RecourceAttributeHandler.GetAttributeValues(): Item ID is " + file.Item.ID.ToString().ToUpperInvariant());
                        return new string[] { (file.Item.ID.ToString().ToUpperInvariant()) };
                    }

                    LogEvent("RecourceAttributeHandler.GetAttributeValues(): Item ID is null");
                    return null;
				}
                catch (Exception e)
                {
                    LogEvent("RecourceAttributeHandler.GetAttributeValues(): Error getting Item ID: " + e);
                    return null;
                }
            }

            if (attributeId.Equals(ITEM_TITLE))
            {
                if (spContext.Item != null)
                {
                    // When the context has a list item, its Name is used. When it has only an
                    // item, the context's display name is used. With no item at all, the fallback
                    // returns the file name.
                    if (spContext.ListItem != null)
                    {
                        LogEvent("RecourceAttributeHandler.GetAttributeValues(): Item Title is " + spContext.ListItem.Name);
                        return new string[] { spContext.ListItem.Name  };
                    }

					LogEvent("RecourceAttributeHandler.GetAttributeValues(): Item Title (DisplayName) is " + spContext.ListItemDisplayName);
                    return new string[] { spContext.ListItemDisplayName  };
                }
                try
                {
                    LogEvent("RecourceAttributeHandler.GetAttributeValues(): Trying to get Item Title from spContext.Web.GetFile(requestUrl)");
                    SPFile file = spContext.Web.GetFile(requestUrl);
                    if (file.Exists)
                    {
                        LogEvent("RecourceAttributeHandler.GetAttributeValues(): Item Title is " + file.Name);
                        return new string[] { file.Name  };
                    }

                    LogEvent("RecourceAttributeHandler.GetAttributeValues(): Item Title is null");
                    return null;
				}
                catch (Exception e)
                {
                    LogEvent("RecourceAttributeHandler.GetAttributeValues(): Error getting Item Title: " + e);
                    return null;
                }
			}

			// An attribute id not among the eight above yields null.
			return null;
        }
        /// <summary>
        /// No issuer is reported; every call returns null.
        /// </summary>
        public string GetIssuer()
        {
            return null;
        }
    }

    #region Action attribute handler
    /// <summary>
    /// Maps a request to one TSPM action, VIEW, EDIT, CREATE or DELETE, which is exposed as a
    /// single action attribute.
    /// </summary>
    internal class ActionAttributeHandler : AttributeHandler
    {
        public static string ACTION = "http://tspm.ibm.com/sharepoint/action";
        private static string[] ATTRIBUTE_IDS = new string[] { ACTION };
       
		private void LogEvent(string message, System.Diagnostics.TraceLevel traceLevel)
        {
            TSPMTraceProvider.Trace(TSPMTraceProvider.HTTP, traceLevel, message);
        }

        private void LogEvent(string message)
        {
            LogEvent(message, TraceLevel.Verbose);
        }

        public string[] GetAttributeIds()
        {
            return ATTRIBUTE_IDS;
        }

		// MAP actions
		
        public object[] GetAttributeValues(string attributeId, EvaluationContext context)
        {
            // This can be null early in the request. The HTTP-method mapping below still applies,
            // and only the list-based refinement is skipped.
            SPContext spContext = SPContext.GetContext(HttpContext.Current);
            if (attributeId.Equals(ACTION))
            {
                // The first XACML action-id value is the raw HTTP method passed to
                // IsAccessAllowed. It is compared case-sensitively.
                string httpAction = context.GetAttributeValues(EvaluationContext.Section.Action, "urn:oasis:names:tc:xacml:1.0:action:action-id")[0].ToString();

                LogEvent("ActionAttributeHandler.GetAttributeValues(): HTTP Action is " + httpAction);

                // Base mapping: DELETE gives DELETE; GET, HEAD and OPTIONS give VIEW; POST, PUT,
                // MKCOL, COPY, MOVE and PROPPATCH give EDIT.
                string tspmAction = "VIEW";
                if (httpAction == "DELETE")
                    tspmAction = "DELETE";
                else if (httpAction != "GET" && httpAction != "HEAD" && httpAction != "OPTIONS")
                    tspmAction = "EDIT";

                // The refinement runs only when the request belongs to a list, and it can override
                // the base action.
                if (spContext != null && spContext.List != null)
                {
                    // The resource URL is lowercased, so each marker below is lowercased before
                    // the Contains test. The first marker found wins, in the order upload, delete
                    // command, check-in, then "&view=".
                    string resource = context.GetAttributeValues(EvaluationContext.Section.Resource, "urn:oasis:names:tc:xacml:1.0:resource:resource-id")[0].ToString().ToLowerInvariant();

                    // check for Upload, Delete, Checkin
                    if (resource.Contains("_layouts/Upload.aspx".ToLowerInvariant()))
                    {
                        // For example, a POST to the upload page has the base action EDIT but
                        // becomes CREATE.
                        LogEvent("ActionAttributeHandler.GetAttributeValues(): Found " + "_layouts/Upload.aspx");
                        tspmAction = "CREATE";
                    }
                    else
                        if (resource.Contains("Cmd=Delete".ToLowerInvariant()))
                    {
                        LogEvent("ActionAttributeHandler.GetAttributeValues(): Found " + "Cmd=Delete");
                        tspmAction = "DELETE";
                    }
                    else
                            if (resource.Contains("_layouts/Checkin.aspx".ToLowerInvariant()))
                    {
                        LogEvent("ActionAttributeHandler.GetAttributeValues(): Found " + "_layouts/Checkin.aspx");
                        tspmAction = "EDIT";
                    }
                     else
                            if (resource.Contains("&View=".ToLowerInvariant()))
                    {
                        // A URL that selects a list view is VIEW even when it is posted.
                        LogEvent("ActionAttributeHandler.GetAttributeValues(): Found " + "&View=");
                        tspmAction = "VIEW";
                    }
                   else
                    {
                            // if not Upload, Delete, or Checkin Globals set from the switch form types

                        string siteRelativeUrl = resource.Substring(spContext.Site.Url.Length + 1);
                        // The site-relative URL is the resource with the site URL and its
                        // following slash removed. For a site URL of 20 characters, the text from
                        // index 21 onward is kept.
                        LogEvent("ActionAttributeHandler.GetAttributeValues(): About to iterate through the " + spContext.List.Forms.Count + " spContext.List.Forms");

                        // Each list form's URL is lowercased and searched for in the site-relative
                        // URL. The break after the switch stops at the first form that matches.
                        foreach (SPForm form in spContext.List.Forms)
                        {
                            // is this is a matching form
                            if (siteRelativeUrl.Contains(form.Url.ToLowerInvariant()))
                            {
                                // Form types not listed leave the action from the base mapping
                                // unchanged.
                                switch (form.Type)
                                {
                                    case (PAGETYPE.PAGE_DEFAULTVIEW):
                                    case (PAGETYPE.PAGE_NORMALVIEW):
                                    case (PAGETYPE.PAGE_DIALOGVIEW):
                                    case (PAGETYPE.PAGE_VIEW):
                                        tspmAction = ("VIEW");
                                        break;
                                    case (PAGETYPE.PAGE_DISPLAYFORM):
                                        LogEvent("ActionAttributeHandler.GetAttributeValues(): Found a Display Form");
                                        // The action-id is read again and compared with "POST". A
                                        // POST to a display form is mapped to DELETE, while a GET
                                        // is mapped to VIEW.
                                        object[] actionIds = context.GetAttributeValues(EvaluationContext.Section.Action, "urn:oasis:names:tc:xacml:1.0:action:action-id");
                                        if (actionIds[0].Equals("POST"))
                                        {
                                            tspmAction = ("DELETE");
                                            break;
                                        }
                                        tspmAction = ("VIEW");
                                        break;
                                    case (PAGETYPE.PAGE_DISPLAYFORMDIALOG):
                                        LogEvent("ActionAttributeHandler.GetAttributeValues(): Found a Display Form Dialog");
                                        tspmAction = ("VIEW");
                                        break;
                                    case (PAGETYPE.PAGE_EDITFORM):
                                    case (PAGETYPE.PAGE_EDITFORMDIALOG):
                                        LogEvent("ActionAttributeHandler.GetAttributeValues(): Found a Edit Form Dialog");
                                        tspmAction = ("EDIT");
                                        break;
                                    case (PAGETYPE.PAGE_NEWFORM):
                                    case (PAGETYPE.PAGE_NEWFORMDIALOG):
                                        // For example, a POST to a list's new-item form starts as
                                        // EDIT and ends as CREATE here.
                                        LogEvent("ActionAttributeHandler.GetAttributeValues(): Found a New Form Dialog");
                                        tspmAction = ("CREATE");
                                        break;
                                }
                                break;
                            }
                        }
                    }

                }

                // The chosen action is always returned as a one-element array for the ACTION id.
                LogEvent("ActionAttributeHandler.GetAttributeValues(): TSPM Action is " + tspmAction);
                return new string[] { tspmAction  };
            }
            // Any other attribute id yields null.
            return null;
        }

        /// <summary>
        /// No issuer is reported for the action attribute either; every call returns null.
        /// </summary>
        public string GetIssuer()
        {
            return null;
        }
    }
    #endregion Action attribute handler
    
    #endregion attribute handlers
}
