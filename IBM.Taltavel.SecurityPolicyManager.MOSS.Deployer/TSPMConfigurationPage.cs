/*
 * Lets an administrator view and edit the enforcement-point settings of one SharePoint web
 * application: transport SSL host and port, the client certificate lookup fields, an Active
 * Directory base DN, which components are enabled and their logging levels. Choosing a web
 * application in the selector loads its settings from TSPMWebConfigManager.getConfigManager into
 * the controls. It then replays the checkbox handlers so that the dependent controls are enabled
 * or disabled to match. Saving first runs FormValidated, which writes every problem to lblMessage
 * and blocks the save. Otherwise the form values are copied onto the manager and CommitChanges is
 * called; an empty Message afterwards leads to a redirect to the applications list.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Administration;
using IBM.Taltavel.SecurityPolicyManager.MOSS.Deployer;
using IBM.Taltavel.SecurityPolicyManager.MOSS.Trace;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using Microsoft.SharePoint.Utilities;
using System.Threading;

namespace IBM.Taltavel.SecurityPolicyManager.MOSS.Deployer
{
    /// <summary>
    /// Code-behind for the custom administration UI page.
    /// This page is used to configure SSL / client certificate settings.
    /// </summary>
    public class TSPMConfigurationPage : LayoutsPageBase
    {
        #region Instance variables

        /// <summary>
        /// The two titles are assigned in OnLoad; because they are protected, the page markup can
        /// read them.
        /// </summary>
        protected string PageTitle;
        protected string PageTitleInArea;
        protected string PageDescription;

        /// <summary>
        /// Single place for status and error text; later writes replace earlier ones, so only the
        /// last message set during a request is shown.
        /// </summary>
        protected Label lblMessage;
        /// <summary>
        /// CurrentItem is the web application that both loading (lstWebApps_OnContextChange) and
        /// saving (btnSaveChanges_OnClick) act on.
        /// </summary>
        protected WebApplicationSelector lstWebApps;
        protected InputFormSection configFormSection;
        protected InputFormSection clientCertAuthFormSection;
        protected InputFormSection debugFormSection;
        
        /// <summary>
        /// Gates the client certificate checkbox and both ignore-certificate checkboxes; see
        /// checkEnableTransportSSL_OnCheckedChanged.
        /// </summary>
        protected InputFormCheckBox checkEnableTransportSSL;
        protected InputFormTextBox txtHost;
        protected InputFormTextBox txtPort;
        /// <summary>
        /// Gates the four client certificate find text boxes below, but only while transport SSL is
        /// checked.
        /// </summary>
        protected InputFormCheckBox checkEnableClientCertAuthentication;
        protected InputFormTextBox txtClientCertFindValue;
        protected InputFormTextBox txtClientCertFindType;
        protected InputFormTextBox txtClientCertFindStoreName;
        protected InputFormTextBox txtClientCertFindStoreLocation;
        /// <summary>
        /// Required by FormValidated whatever the other settings are.
        /// </summary>
        protected InputFormTextBox txtADBaseDN;
        protected InputFormCheckBox checkIgnoreCertificateNameCheck;
        protected InputFormCheckBox checkIgnoreCertificateRevocationListCheck;
        protected Button btnSaveChanges;
        protected Button btnCancel;

        /// <summary>
        /// OnLoad makes these single-selection, one-row list boxes. PopulateFields selects items by
        /// value, such as "Warning", so any value it assigns must exist among the items.
        /// </summary>
        protected ListBox comboHTTPModuleLoggingLevel;
        protected ListBox comboItemEventReceiverLoggingLevel;

        /// <summary>
        /// At least one of these two must be checked for a save to pass validation; each one gates
        /// its own logging level list.
        /// </summary>
        protected InputFormCheckBox checkEnableHTTPModule;
        protected InputFormCheckBox checkEnableItemEventReceiver;
        #endregion

        #region Properties & Event Handlers

        /// <summary>
        /// Indicates whether user must be farm administrator to view the page.
        /// </summary>
        protected override bool RequireSiteAdministrator
        {
            // Returning true tells LayoutsPageBase to require administrator rights from the
            // current user before the page is served.
            get { return true; }
        }

        /// <summary>
        /// Sets the page titles and the logging level list boxes when page is loaded.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Any exception here is swallowed and the page still renders, with only a generic
            // message in lblMessage.
            try
            {
                PageTitle = "Taltavel Security Policy Manager Enforcement Point Configuration";
                PageTitleInArea = "TSPM Enforcement Point Configuration";

                // A single selection and one visible row make the list box render as a drop-down
                // style selector.
                comboHTTPModuleLoggingLevel.SelectionMode = ListSelectionMode.Single;
                comboHTTPModuleLoggingLevel.Rows = 1;
                comboItemEventReceiverLoggingLevel.SelectionMode = ListSelectionMode.Single;
                comboItemEventReceiverLoggingLevel.Rows = 1;
                
            }
            catch (Exception)
            {
                lblMessage.Text = "Error loading configuration page";
            }
        }

        /// <summary>
        /// Override init
        /// </summary>
        /// <param name="e"></param>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
        }

        /// <summary>
        /// Config Dropdown box 'OnChanging' event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void lstWebApps_OnContextChange(object sender, EventArgs e)
        {
            // CurrentItem may be null when nothing is selected; PopulateFields handles that by
            // resetting the form to default values.
            SPWebApplication currWebApp = lstWebApps.CurrentItem;

            PopulateFields(currWebApp);
        }

        /// <summary>
        /// EnableTransportSSL checkbox 'OnCheckedChanged' event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void checkEnableTransportSSL_OnCheckedChanged(object sender, EventArgs e)
        {
            // Unchecking SSL disables the client certificate checkbox, all four find boxes and
            // both ignore checks, whatever their own states. Checking it re-enables the checkbox
            // and lets the boxes follow its Checked state. Example: with SSL on and client
            // certificate authentication off, the checkbox is enabled but the four boxes stay
            // disabled.
            bool enabled = checkEnableTransportSSL.Checked;

            checkEnableClientCertAuthentication.Enabled = enabled;
            if (!enabled)
            {
                txtClientCertFindStoreLocation.Enabled = false;
                txtClientCertFindStoreName.Enabled = false;
                txtClientCertFindType.Enabled = false;
                txtClientCertFindValue.Enabled = false;
            }
            else
            {
                // Only when SSL is on do the find boxes follow the client certificate checkbox.
                bool clientCertsEnabled = checkEnableClientCertAuthentication.Checked;
                txtClientCertFindStoreLocation.Enabled = clientCertsEnabled;
                txtClientCertFindStoreName.Enabled = clientCertsEnabled;
                txtClientCertFindType.Enabled = clientCertsEnabled;
                txtClientCertFindValue.Enabled = clientCertsEnabled;
            }

            checkIgnoreCertificateNameCheck.Enabled = enabled;
            checkIgnoreCertificateRevocationListCheck.Enabled = enabled;        

        }

        /// <summary>
        /// EnableClientCertAuthentication checkbox 'OnCheckedChanged' event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void checkEnableClientCertAuthentication_OnCheckedChanged(object sender, EventArgs e)
        {
            // Unlike the SSL handler, this ignores the SSL checkbox. PopulateFields therefore
            // calls it before the SSL handler, so that SSL being off has the last word.
            bool enabled = checkEnableClientCertAuthentication.Checked;
            txtClientCertFindStoreLocation.Enabled = enabled;
            txtClientCertFindStoreName.Enabled = enabled;
            txtClientCertFindType.Enabled = enabled;
            txtClientCertFindValue.Enabled = enabled;

        }

        /// <summary>
        /// EnableClientCertAuthentication checkbox 'OnEnabledChanged' event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void checkEnableClientCertAuthentication_OnEnabledChanged(object sender, EventArgs e)
        {
            // Mirrors the checkbox's Enabled state rather than its Checked state.
            bool enabled = checkEnableClientCertAuthentication.Enabled;
            txtClientCertFindStoreLocation.Enabled = enabled;
            txtClientCertFindStoreName.Enabled = enabled;
            txtClientCertFindType.Enabled = enabled;
            txtClientCertFindValue.Enabled = enabled;

        }

        /// <summary>
        /// Handles changes to the checkbox that enables the HTTP Module.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void checkEnableHTTPModule_OnCheckedChanged(object sender, EventArgs e)
        {
            // Only the enabled state of the logging list changes here; the checkbox value itself
            // is saved in btnSaveChanges_OnClick.
            bool enabled = checkEnableHTTPModule.Checked;
            comboHTTPModuleLoggingLevel.Enabled = enabled;
        }

        /// <summary>
        /// Handles changes to the checkbox that enables the Item Event Receiver.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void checkEnableItemEventReceiver_OnCheckedChanged(object sender, EventArgs e)
        {
            bool enabled = checkEnableItemEventReceiver.Checked;
            comboItemEventReceiverLoggingLevel.Enabled = enabled;
        }

        /// <summary>
        /// SaveChanges Button 'OnClick' event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void btnSaveChanges_OnClick(object sender, EventArgs e)
        {
            // Check for required data
            if (FormValidated())
            {
                // Reached only after validation passed; when it fails, nothing is written and
                // lblMessage already holds the list of problems.
                try
                {
                    // The target is whatever the selector currently shows; getConfigManager may
                    // return null, and that case is handled in the else branch below.
                    SPWebApplication webApp = lstWebApps.CurrentItem;
                    TSPMWebConfigManager webConfigManager = TSPMWebConfigManager.getConfigManager(webApp);
                    if (webConfigManager != null)
                    {
                        // Message is cleared before the values are assigned, so a non-empty
                        // Message after CommitChanges can only come from this commit and serves as
                        // the failure signal.
                        webConfigManager.Message = null;
                        webConfigManager.enableTransportSSL = checkEnableTransportSSL.Checked;
                        webConfigManager.Host = txtHost.Text;
                        // This parse cannot fail here: FormValidated has already rejected an
                        // empty, non-numeric or out-of-range port from the same text box.
                        webConfigManager.Port = int.Parse(txtPort.Text);
                        // The subject handler is always set to the Active Directory constant; the
                        // page offers no control for it.
                        webConfigManager.SubjectHandler = TSPMWebConfigManager.ACTIVE_DIRECTORY_HANDLER;
                        webConfigManager.ActiveDirectoryBaseDN = txtADBaseDN.Text;
                        webConfigManager.enableHTTPModule = checkEnableHTTPModule.Checked;
                        webConfigManager.enableItemEventReceiver = checkEnableItemEventReceiver.Checked;
                        webConfigManager.HTTPModuleLoggingLevel = comboHTTPModuleLoggingLevel.SelectedValue;
                        webConfigManager.ItemEventReceiverLoggingLevel = comboItemEventReceiverLoggingLevel.SelectedValue;
                        webConfigManager.ignoreCertificateNameCheck = checkIgnoreCertificateNameCheck.Checked;
                        webConfigManager.ignoreCertificateRevocationListCheck = checkIgnoreCertificateRevocationListCheck.Checked;        
                        // The client certificate values are copied whatever the checkbox states
                        // are; validation demands them only when both SSL and client certificate
                        // authentication are checked.
                        webConfigManager.enableClientCertAuthentication = checkEnableClientCertAuthentication.Checked;
                        webConfigManager.clientCertFindType = txtClientCertFindType.Text;
                        webConfigManager.clientCertFindValue = txtClientCertFindValue.Text;
                        webConfigManager.clientCertFindStoreLocation = txtClientCertFindStoreLocation.Text;
                        webConfigManager.clientCertFindStoreName = txtClientCertFindStoreName.Text;
                        webConfigManager.CommitChanges(); 
                        
                        if (string.IsNullOrEmpty(webConfigManager.Message))
                        {
                            lblMessage.Text = webApp.Name;
                            // UseSource sends the browser to the Source query string parameter
                            // when one is present, otherwise to the given URL. The redirect ends
                            // the request by aborting the thread, which the first catch below
                            // absorbs.
                            SPUtility.Redirect("/_admin/applications.aspx", SPRedirectFlags.UseSource, HttpContext.Current);
                        }
                        else
                        {
                            lblMessage.Text = webConfigManager.Message;
                        }
                    }
                    else
                    {
                        // No configuration manager exists for this web application, so nothing was
                        // assigned or committed.
                        lblMessage.Text = "Error saving settings. Could not find configuration for corresponding Web Application.";
                    }

                }
                catch (ThreadAbortException)
                {
                    // Redirecting after updating the configuration causes an ThreadAbortException,
                    // so it is ignored
                }
                catch (Exception ex)
                {
                    // The full exception text is traced under the deployment category at Error
                    // level, while the user sees only a generic message.
                    TSPMTraceProvider.Trace(TSPMTraceProvider.DEPLOY, 
                        TraceLevel.Error, "TSPMConfigurationPage.btnSaveChanges_OnClick(): " + ex.ToString());
                    lblMessage.Text = "Error saving the configuration.  Changes not saved.";
                }
            }
        }

        /// <summary>
        /// Checks for required form fields and validity of data given.
        /// </summary>
        /// <returns>true if form contains valid data; false otherwise</returns>
        public bool FormValidated()
        {
            // Every check runs even after a failure, so the message names all problems at once
            // rather than only the first.
            bool result = true;
            List<string> requiredFields = new List<string>();
            
            // This entry is a full sentence rather than a field name, but it is joined into the
            // same comma-separated list.
            if (!checkEnableHTTPModule.Checked && !checkEnableItemEventReceiver.Checked)
            {
                requiredFields.Add("At least one Enforcement Point component must be selected");
                result = false;
            }
            
            // Check general SSL settings.
            if (string.IsNullOrEmpty(txtHost.Text))
            {
                requiredFields.Add("Host");
                result = false;
            }
            if (string.IsNullOrEmpty(txtPort.Text))
            {
                requiredFields.Add("Port");
                result = false;
            }
            else
            {
                try
                {
                    // A number too large for int throws and is reported as non-numeric; one
                    // outside 1 to 65535, such as 0 or 99999, is reported as out of range.
                    int port = int.Parse(txtPort.Text);
                    if (port < 1 || port > 65535)
                    {
                        requiredFields.Add("Port (out of range)");
                        result = false;
                    }
                }
                catch (Exception)
                {
                    // Catches the parse failures: FormatException for text such as "80a" and
                    // OverflowException for very large numbers.
                    requiredFields.Add("Port (non numeric)");
                    result = false;
                }
            }

            // Check AD Configuration settings.
            if (string.IsNullOrEmpty(txtADBaseDN.Text))
            {
                requiredFields.Add("AD Base DN");
                result = false;
            }

            // Check logging settings
            if (string.IsNullOrEmpty(comboHTTPModuleLoggingLevel.Text))
            {
                requiredFields.Add("HTTP Module Logging Level");
                result = false;
            }

            // ListControl.Text returns the selected item's value, so an empty string in these two
            // checks means no item is selected (or the selected item's value is empty).
            if (string.IsNullOrEmpty(comboItemEventReceiverLoggingLevel.Text))
            {
                requiredFields.Add("Item Event Receiver Logging Level");
                result = false;
            }

            // Only require client cert config settings if transport SSL is enabled and client cert auth is enabled.
            if (checkEnableClientCertAuthentication.Checked && checkEnableTransportSSL.Checked)
            {
                // Check client cert authentication settings.
                if (string.IsNullOrEmpty(txtClientCertFindValue.Text))
                {
                    // Each empty box is listed separately; with both checkboxes checked and all
                    // four boxes empty, four entries are added.
                    requiredFields.Add("Client Certificate Find Value");
                    result = false;
                }
                if (string.IsNullOrEmpty(txtClientCertFindType.Text))
                {
                    requiredFields.Add("Client Certificate Find Type");
                    result = false;
                }
                if (string.IsNullOrEmpty(txtClientCertFindStoreLocation.Text))
                {
                    requiredFields.Add("Client Certificate Store Location");
                    result = false;
                }
                if (string.IsNullOrEmpty(txtClientCertFindStoreName.Text))
                {
                    requiredFields.Add("Client Certificate Store Name");
                    result = false;
                }
            }    
         
            // Every branch that sets result to false also adds an entry, so the list is never
            // empty here and removing the last two characters is safe. Example: entries "Host" and
            // "Port" give "...settings - Host, Port.  Changes not saved."
            if (!result)
            {
                // Populate an error message.
                StringBuilder message = new StringBuilder("Error: Invalid values for configuration settings - ");
                foreach (string field in requiredFields)
                {
                    message.Append(field);
                    message.Append(", ");
                }
                message.Remove(message.Length - 2, 2); // remove extra comma at end
                message.Append(".  Changes not saved.");
                lblMessage.Text = message.ToString();
            }

            return result;
            
        }

        /// <summary>
        /// Cancel Button 'OnClick' event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void btnCancel_OnClick(object sender, EventArgs e)
        {
            // Leaves without saving; the destination follows the same Source rule as the redirect
            // after a successful save.
            SPUtility.Redirect("/_admin/applications.aspx", SPRedirectFlags.UseSource, HttpContext.Current);
        }
        #endregion

        #region Helper methods

        /// <summary>
        /// Read settings from the configuration of the web application and load them into the form.
        /// </summary>
        private void PopulateFields(SPWebApplication webApp)
        {
            // With no web application, the form shows defaults: SSL and both components on,
            // Warning logging, ignore checks and client certificate authentication off, and empty
            // text fields.
            if (webApp == null)
            {
                // no configuration
                lblMessage.Text = "Error: No Web Application selected";
                checkEnableTransportSSL.Checked = true;
                txtHost.Text = "";
                txtPort.Text = "";
                txtADBaseDN.Text = "";
                checkEnableHTTPModule.Checked = true;
                checkEnableItemEventReceiver.Checked = true;
                // "Warning" must be one of the item values in both list boxes.
                comboHTTPModuleLoggingLevel.SelectedValue = "Warning";
                comboItemEventReceiverLoggingLevel.SelectedValue = "Warning";
                checkIgnoreCertificateNameCheck.Checked = false;
                checkIgnoreCertificateRevocationListCheck.Checked = false;
                checkEnableClientCertAuthentication.Checked = false;
                txtClientCertFindValue.Text = "";
                txtClientCertFindType.Text = "";
                txtClientCertFindStoreLocation.Text = "";
                txtClientCertFindStoreName.Text = "";
            }
            else
            {
                // This label may be replaced just below by a non-empty manager Message.
                lblMessage.Text = "Configuration for " + webApp.Name;
                // When the manager is null, the controls keep their previous values and only the
                // label changes.
                TSPMWebConfigManager webConfigManager = TSPMWebConfigManager.getConfigManager(webApp);
                if (webConfigManager != null)
                {
                    if (!string.IsNullOrEmpty(webConfigManager.Message))
                    {
                        lblMessage.Text = webConfigManager.Message;
                    }
                    checkEnableTransportSSL.Checked = webConfigManager.enableTransportSSL;
                    txtHost.Text = webConfigManager.Host;
                    // A stored port of 0 is shown as an empty box, so saving without entering a
                    // port fails validation with "Port".
                    if (webConfigManager.Port == 0)
                    {
                        txtPort.Text = "";
                    }
                    else
                    {
                        txtPort.Text = webConfigManager.Port.ToString();
                    }
                    txtADBaseDN.Text = webConfigManager.ActiveDirectoryBaseDN;
                    checkEnableHTTPModule.Checked = webConfigManager.enableHTTPModule;
                    checkEnableItemEventReceiver.Checked = webConfigManager.enableItemEventReceiver;
                    comboHTTPModuleLoggingLevel.SelectedValue = webConfigManager.HTTPModuleLoggingLevel;
                    comboItemEventReceiverLoggingLevel.SelectedValue = webConfigManager.ItemEventReceiverLoggingLevel;
                    checkIgnoreCertificateNameCheck.Checked = webConfigManager.ignoreCertificateNameCheck;
                    checkIgnoreCertificateRevocationListCheck.Checked = webConfigManager.ignoreCertificateRevocationListCheck;
                    checkEnableClientCertAuthentication.Checked = webConfigManager.enableClientCertAuthentication;
                    txtClientCertFindValue.Text = webConfigManager.clientCertFindValue;
                    txtClientCertFindType.Text = webConfigManager.clientCertFindType;
                    txtClientCertFindStoreLocation.Text = webConfigManager.clientCertFindStoreLocation;
                    txtClientCertFindStoreName.Text = webConfigManager.clientCertFindStoreName;

                    // The handlers are called directly with null arguments because they read only
                    // control state. Their order matters: with SSL off and client certificate
                    // authentication checked, the client certificate handler enables the four
                    // boxes and the SSL handler then disables them. In the reverse order, the
                    // boxes would end up enabled.
                    checkEnableClientCertAuthentication_OnCheckedChanged(null, null);
                    checkEnableTransportSSL_OnCheckedChanged(null, null);
                    checkEnableHTTPModule_OnCheckedChanged(null, null);
                    checkEnableItemEventReceiver_OnCheckedChanged(null, null);
                }
            }
        }

        #endregion
    }
}
