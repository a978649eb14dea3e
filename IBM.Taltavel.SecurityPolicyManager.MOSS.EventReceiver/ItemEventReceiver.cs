/*
 * Puts selected SharePoint list item events behind an external authorization check. The
 * constructor reads the RTSS.AuthorizationClient configuration section and builds an
 * AuthorizationClient. That client's subject handler resolves the current Windows user and groups
 * to Active Directory distinguished names under the configured base DN. The adding, updating,
 * deleting, check-in, check-out, undo-check-out and file-moving overrides each call HandleEvent
 * with their event name, while the attachment events only log. HandleEvent builds the request URL
 * and service name and collects action and resource attributes through PopulateTSPMAttributes. It
 * then asks the client for a decision and cancels the event on denial or on an unexpected error,
 * while hidden lists are left to SharePoint's own permissions.
 */
using Microsoft.SharePoint;
using System;
using System.Security.Principal;
using System.Configuration;
using System.Diagnostics;
using System.DirectoryServices;
using System.Runtime.InteropServices;
using IBM.Taltavel.SecurityPolicyManager.MOSS.Trace;
using System.DirectoryServices.AccountManagement;
using System.DirectoryServices.ActiveDirectory;
using IBM.Taltavel.SecurityPolicyManager.RTSS;
using System.Text;

namespace IBM.Taltavel.SecurityPolicyManager.MOSS.EventReceiver
{
    /// <summary>
    /// Event receiver for authz request level events. Example: EditForm, NewForm, DispForm
    /// </summary>
    public class ItemEventReceiver : SPItemEventReceiver
    {
         
        /// <summary>
        /// Shared by every event handled by this instance and used by HandleEvent for each check.
        /// It is assigned only when the configuration section exists, so it stays null otherwise.
        /// </summary>
        private AuthorizationClient _authzClient;

        /// <summary>
        /// Handles loading the RTSS client configuration. This affects the rest of the
        /// operation of the client within the overall event receiver.
        /// </summary>
        public ItemEventReceiver()
            : base()
        {
            WriteLog("ItemEventReceiver(): 1.0.02.0");
            try
            {
                // GetSection returns null when the running process's configuration has no section
                // by this name. That case is logged below rather than treated as an error.
                object rtssSection = ConfigurationManager.GetSection("RTSS.AuthorizationClient");
                if (rtssSection != null)
                {
                    _authzClient = new AuthorizationClient();
                    // The cast needs the registered section handler to produce
                    // AuthzClientConfigSection. Otherwise an InvalidCastException reaches the
                    // catch below, leaving _authzClient created but without the Active Directory
                    // subject handler.
                    AuthzClientConfigSection config = (AuthzClientConfigSection)rtssSection;
                    WriteLog("ItemEventReceiver(): Setting Subject Handler.  AD Base DN is " + config.SubjectHandler.ActiveDirectory.BaseDN);
                    // With this handler, subject and group ids come from the Windows identity of
                    // the running thread, looked up as "person" and "group" objects under the
                    // given base DN.
                    _authzClient.evaluationContext.SubjectHandler = new ActiveDirectorySubjectHandler(config.SubjectHandler.ActiveDirectory.BaseDN);
                }
                else
                {
                    WriteLog(TraceLevel.Info, "ItemEventReceiver(): No RTSS configuration present.\n" +
                        "This is normal if the Item Event Receiver is being Activated from within Central Administration.");
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged and not rethrown, so a configuration problem does not stop
                // the receiver from being constructed.
                WriteLog(TraceLevel.Error, "ItemEventReceiver(): Exception - " + e.ToString());
            }
        }

        /// <summary>
        /// Fires when a new item is about to be added.
        /// </summary>
        /// <param name="properties"/>
        public override void ItemAdding(SPItemEventProperties properties)
        {
            base.ItemAdding(properties);
            // The event name is passed as the action argument of IsAccessAllowed. The action
            // attribute is derived separately from properties.EventType by GetTSPMAction.
            HandleEvent(properties, "ItemAdding");
        }

        /// <summary>
        /// Fires when an attachment is about to be added to an item.
        /// </summary>
        /// <param name="properties"></param>
        public override void ItemAttachmentAdding(SPItemEventProperties properties)
        {
            base.ItemAttachmentAdding(properties);
            // No HandleEvent call here, so attachment changes are not checked at this point.
            WriteLog(TraceLevel.Verbose, "ItemEventReceiver.ItemAttachmentAdding(): Event triggered.  No action taken.\nWill be handled by parent (main) event.");
        }

        /// <summary>
        /// Fires when an attachment is about to be deleted from an item.
        /// </summary>
        /// <param name="properties"></param>
        public override void ItemAttachmentDeleting(SPItemEventProperties properties)
        {
            base.ItemAttachmentDeleting(properties);
            WriteLog(TraceLevel.Verbose, "ItemEventReceiver.ItemAttachmentDeleting(): Event triggered.  No action taken.\nWill be handled by parent (main) event.");
        }

        /// <summary>
        /// Fires when an item is about to be checked into a document library. 
        /// </summary>
        /// <param name="properties"></param>
        public override void ItemCheckingIn(SPItemEventProperties properties)
        {
            base.ItemCheckingIn(properties);
            HandleEvent(properties, "ItemCheckingIn");
        }

        /// <summary>
        /// Fires when an item is about to be checked out from a document library. 
        /// </summary>
        /// <param name="properties"></param>
        public override void ItemCheckingOut(SPItemEventProperties properties)
        {
            base.ItemCheckingOut(properties);
            HandleEvent(properties, "ItemCheckingOut");
        }

        /// <summary>
        /// Fires when an item is about to be deleted
        /// </summary>
        /// <param name="properties"></param>
        public override void ItemDeleting(SPItemEventProperties properties)
        {
            base.ItemDeleting(properties);
            HandleEvent(properties, "ItemDeleting");
        }

        /// <summary>
        /// Fires when an item is about to be moved
        /// </summary>
        /// <param name="properties"></param>
        public override void ItemFileMoving(SPItemEventProperties properties)
        {
            base.ItemFileMoving(properties);
            HandleEvent(properties, "ItemFileMoving");
        }

        /// <summary>
        /// Fires when the check-out of an item in a document library is about to be undone,
        /// discarding its changes. 
        /// </summary>
        /// <param name="properties"></param>
        public override void ItemUncheckingOut(SPItemEventProperties properties)
        {
            base.ItemUncheckingOut(properties);
            // GetTSPMAction maps this event type to the VIEW action, not EDIT.
            HandleEvent(properties, "ItemUncheckingOut");
        }

        /// <summary>
        /// Fires when an item is about to be changed
        /// </summary>
        /// <param name="properties"></param>
        public override void ItemUpdating(SPItemEventProperties properties)
        {
            base.ItemUpdating(properties);
            HandleEvent(properties, "ItemUpdating");
        }

        /// <summary>
        /// Handles the event. This method has the following steps:
        /// 1. Output identity for debugging purposes. This will show us the current process identity.
        /// 2. Setup resource attributes.
        /// 3. Perform the policy check.
        /// 4. Handle post-check step. Cancel the event if the requested operation was denied.
        /// </summary>
        /// <param name="properties">SP data</param>
        /// <param name="eventName">Name of the event, passed as the action to check.</param>
        private void HandleEvent(SPItemEventProperties properties, string eventName)
        {            
            WriteLog("ItemEventReceiver.HandleEvent(): entry (" + eventName + ")");
            // The URL is joined from the web URL and the item's URL before the change. For
            // example, WebUrl "W" and BeforeUrl "Lists/Docs/a.txt" give "W/Lists/Docs/a.txt".
            string requestUrl = properties.WebUrl + "/" + properties.BeforeUrl;
            WriteLog("Request URL: " + requestUrl);
            string serviceName = null;
            // OpenWeb returns an SPWeb that the caller must dispose, hence the using block. Only
            // the site collection URL is kept, as the service name for the check.
            using (SPWeb spweb = properties.OpenWeb())
            {
                serviceName = spweb.Site.Url;
            }
            WriteLog("Service Name: " + serviceName);
            OutputIdentity(properties);
            try
            {
                RequestAttributes attributes = PopulateTSPMAttributes(properties);
                // Throws InvalidOperationException from PopulateTSPMAttributes for hidden lists.
                // If that happens, IsAccessAllowed is never called.
                bool grantedRequest = _authzClient.IsAccessAllowed(serviceName, requestUrl, eventName, attributes);
                WriteLog(TraceLevel.Info, "Access allowed?: " + grantedRequest);
                if (!grantedRequest)
                {
                    // A denied check-out is cancelled with CancelNoError, which cancels without
                    // showing an error. Every other denied event uses CancelWithError, which shows
                    // the ErrorMessage set below.
                    if (properties.EventType == SPEventReceiverType.ItemCheckingOut)
                        properties.Status = SPEventReceiverStatus.CancelNoError;
                    else
                        properties.Status = SPEventReceiverStatus.CancelWithError;
                    properties.ErrorMessage = "The operation was denied by the external security system.";
                    // ListItem is null when the item does not exist yet, as in ItemAdding, so the
                    // message says "creating new item" instead of naming the item.
                    WriteLog(TraceLevel.Warning,
                             "ItemEventReceiver.HandleEvent(): Access denied for " + properties.UserLoginName +
                             (properties.ListItem == null ? " creating new item" : " on " + properties.ListItem.Name) +
                             " in list " + properties.ListTitle);
                }
            }
            catch (InvalidOperationException ex)
            {
                // This branch covers the hidden-list exception. It is only logged, and the event
                // status is left untouched, so the operation goes ahead under SharePoint's native
                // security.
                WriteLog(TraceLevel.Warning, "ItemEventReceiver.HandleEvent(): " + ex.Message);
            }
            catch (Exception e)
            {
                // Any other failure, including a failure inside the authorization client, cancels
                // the operation. The operation is blocked, not allowed, whenever the check cannot
                // complete.
                properties.Cancel = true;
                properties.ErrorMessage = "The operation was aborted due to an error encountered by the external security system.\n" +
                                          "Contact your System Administrator.";
                WriteLog(TraceLevel.Error, "ItemEventReceiver.HandleEvent(): Exception: " + e.ToString());
            }
            WriteLog("ItemEventReceiver.HandleEvent(): exit");
        }

        /// <summary>
        /// Builds the attributes sent with a check, keyed by URI. Every GUID is upper-cased with
        /// ToUpperInvariant, so a given id always produces the same string whatever the culture.
        /// The hidden-list exception is raised only after all attributes are gathered and the log
        /// text is written, so the trace still shows what would have been sent.
        /// </summary>
        private RequestAttributes PopulateTSPMAttributes(SPItemEventProperties properties)
        {
            StringBuilder logtext = new StringBuilder();
            logtext.AppendLine("ItemEventReceiver.PopulateTSPMAttributes(): entry");
            RequestAttributes attributes = new RequestAttributes();

            // A single action attribute derived from the event type. For example, ItemDeleting
            // gives "DELETE".
            attributes.ActionAttributes.Add("http://tspm.ibm.com/sharepoint/action", GetTSPMAction(properties.EventType));
            logtext.AppendLine("\tTSPM Action: " + GetTSPMAction(properties.EventType));
            logtext.AppendLine("\tproperties.EventType.ToString(): " + properties.EventType.ToString());

            attributes.ResourceAttributes.Add("http://tspm.ibm.com/sharepoint/site/id", properties.SiteId.ToString().ToUpperInvariant());
            // The site title attribute carries the web URL, not a display title.
            attributes.ResourceAttributes.Add("http://tspm.ibm.com/sharepoint/site/title", properties.WebUrl);
            logtext.AppendLine("\tproperties.SiteId.ToString(): " + properties.SiteId.ToString().ToUpperInvariant());
            logtext.AppendLine("\tproperties.WebUrl: " + properties.WebUrl);

            bool isHiddenList = false;
            using (SPWeb web = properties.OpenWeb())
            {
                // The web's own id and title are added alongside the site's. In a subsite the two
                // ids differ.
                attributes.ResourceAttributes.Add("http://tspm.ibm.com/sharepoint/web/id", web.ID.ToString().ToUpperInvariant());
                attributes.ResourceAttributes.Add("http://tspm.ibm.com/sharepoint/web/title", web.Title);
                logtext.AppendLine("\tweb.ID.ToString(): " + web.ID.ToString().ToUpperInvariant());
                logtext.AppendLine("\tweb.Title: " + web.Title);
                // An empty ListId means no list attributes are added and no hidden-list test is
                // made, so isHiddenList stays false.
                if (properties.ListId != System.Guid.Empty)
                {
                    attributes.ResourceAttributes.Add("http://tspm.ibm.com/sharepoint/list/id", properties.ListId.ToString().ToUpperInvariant());
                    attributes.ResourceAttributes.Add("http://tspm.ibm.com/sharepoint/list/title", properties.ListTitle);
                    logtext.AppendLine("\tproperties.ListId.ToString(): " + properties.ListId.ToString().ToUpperInvariant());
                    logtext.AppendLine("\tproperties.ListTitle: " + properties.ListTitle);

                    SPList list = web.Lists[properties.ListId];
                    // The hidden flag is only recorded here. The throw is deferred until the log
                    // text has been written.
                    isHiddenList = list.Hidden;
                    if (isHiddenList)
                    {
                        logtext.AppendLine("\tList is hidden: " + isHiddenList);
                    }
                }
                else
                {
                    logtext.AppendLine("\tproperties.ListID is empty (not a valid list Guid).");
                }
            }

            // A null ListItem (new item) leaves out the item id and title attributes entirely.
            if (properties.ListItem != null)
            {
                if (properties.ListItem.UniqueId != null)
                {
                    attributes.ResourceAttributes.Add("http://tspm.ibm.com/sharepoint/item/id", properties.ListItem.UniqueId.ToString().ToUpperInvariant());
                    logtext.AppendLine("\tproperties.ListItem.UniqueId.ToString(): " + properties.ListItem.UniqueId.ToString().ToUpperInvariant());
                    if (properties.ListItem.Name != null)
                    {
                        // The title attribute is added only when the item has a name. The id
                        // attribute does not depend on it.
                        attributes.ResourceAttributes.Add("http://tspm.ibm.com/sharepoint/item/title", properties.ListItem.Name);
                        logtext.AppendLine("\tproperties.ListItem.Name: " + properties.ListItem.Name);
                    }
                }
            }
            else
            {
                logtext.AppendLine("\tproperties.ListItem is null.");
            }

            logtext.AppendLine("ItemEventReceiver.PopulateTSPMAttributes(): exit");
            WriteLog(logtext.ToString());
            // Signals the caller through an exception instead of a return value. HandleEvent
            // catches this type specifically and lets the event proceed.
            if (isHiddenList)
            {
                throw new InvalidOperationException("Detected " + properties.EventType.ToString() + " event on hidden list " + 
                    properties.ListTitle + " [" + properties.ListId + "].\n" +
                    "This event will not be authorized by TSPM; native SharePoint security will be used.");
            }
            return attributes;
        }

        /// <summary>
        /// Maps an event type to one of three action strings. ItemAdding gives CREATE and
        /// ItemDeleting gives DELETE. The attachment, check-in, check-out, file-moving and updating
        /// events give EDIT. ItemUncheckingOut and any type not listed fall through to VIEW.
        /// </summary>
        private string GetTSPMAction(SPEventReceiverType eventType)
        {
            if (SPEventReceiverType.ItemAdding.Equals(eventType))
               return "CREATE";
            if (SPEventReceiverType.ItemAttachmentAdding.Equals(eventType))
               return "EDIT";
            if (SPEventReceiverType.ItemAttachmentDeleting.Equals(eventType))
               return "EDIT";
            if (SPEventReceiverType.ItemCheckingIn.Equals(eventType))
               return "EDIT";
            if (SPEventReceiverType.ItemCheckingOut.Equals(eventType))
               return "EDIT";
            if (SPEventReceiverType.ItemDeleting.Equals(eventType))
               return "DELETE";
            if (SPEventReceiverType.ItemFileMoving.Equals(eventType))
               return "EDIT";
            if (SPEventReceiverType.ItemUncheckingOut.Equals(eventType))
               return "VIEW";
            if (SPEventReceiverType.ItemUpdating.Equals(eventType))
               return "EDIT";

            // Unknown.
            return "VIEW";
        }

        /// <summary>
        /// Logs the identity of the running thread, the same identity ActiveDirectorySubjectHandler
        /// resolves to the subject and group ids. The properties argument is not read.
        /// </summary>
        private void OutputIdentity(SPItemEventProperties properties)
        {
            // GetCurrent is called again for the name instead of reusing the first result.
            if (WindowsIdentity.GetCurrent() != null)
                WriteLog("ItemEventReceiver.OutputIdentity(): WindowsIdentity.GetCurrent().Name: " + WindowsIdentity.GetCurrent().Name);
            else
                WriteLog("ItemEventReceiver.OutputIdentity(): WindowsIdentity.GetCurrent() is null");
        }

        /// <summary>
        /// Messages without a level are traced as Verbose.
        /// </summary>
        private void WriteLog(string msg)
        {
            WriteLog(TraceLevel.Verbose, msg);
        }

        private void WriteLog(TraceLevel traceLevel, string msg)
        {
            // Every message from this receiver goes to the trace provider under the IER category,
            // whatever its level.
            TSPMTraceProvider.Trace(TSPMTraceProvider.IER, traceLevel, msg);
        }
    }
}
