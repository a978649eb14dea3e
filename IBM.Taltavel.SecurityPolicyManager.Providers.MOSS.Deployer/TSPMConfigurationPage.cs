/*
 * Edits the role provider settings of one SharePoint web application, and only site administrators
 * may open it. When the web application selector changes, PopulateFields reads that application's
 * stored settings through TSPMWebConfigManager.getConfigManager and copies them into the form
 * controls. It then calls the two checkbox handlers, which decide which certificate fields are
 * enabled. On save, FormValidated checks every input and gathers all failures into one message.
 * Only after it passes are the control values copied onto the config manager and CommitChanges
 * called; an empty Message then leads to a redirect to the applications page, and otherwise the
 * Message is shown.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Administration;
using System.Xml;
using System.Text;
using Microsoft.SharePoint.Utilities;
using System.Collections.Generic;


namespace IBM.Taltavel.SecurityPolicyManager.Providers.MOSS.Deployer
{
    public class TSPMConfigurationPage : Microsoft.SharePoint.WebControls.LayoutsPageBase
    {
        #region Member variables 

        /// <summary>
        /// Assigned in OnLoad on every request, postbacks included.
        /// </summary>
        protected string PageTitle;

        protected string PageTitleInArea;

        protected string PageDescription;

        /// <summary>
        /// Shared status area: load errors, validation summaries, config manager messages and the
        /// selected application name are all written here, and each write replaces the one before.
        /// </summary>
        protected System.Web.UI.WebControls.Label lblMessage;

        /// <summary>
        /// Both loading (through OnContextChange) and saving (through CurrentItem) act on the web
        /// application this selector currently holds.
        /// </summary>
        protected Microsoft.SharePoint.WebControls.WebApplicationSelector lstWebApps;

        protected Microsoft.SharePoint.WebControls.InputFormSection configFormSection;

        protected Microsoft.SharePoint.WebControls.InputFormSection clientCertAuthFormSection;

        protected Microsoft.SharePoint.WebControls.InputFormSection debugFormSection;

        protected Microsoft.SharePoint.WebControls.InputFormCheckBox checkEnableTransportSSL;

        protected Microsoft.SharePoint.WebControls.InputFormTextBox txtHost;

        protected Microsoft.SharePoint.WebControls.InputFormTextBox txtPort;

        protected Microsoft.SharePoint.WebControls.InputFormCheckBox checkEnableClientCertAuthentication;

        protected Microsoft.SharePoint.WebControls.InputFormTextBox txtClientCertFindValue;

        protected Microsoft.SharePoint.WebControls.InputFormTextBox txtClientCertFindType;

        protected Microsoft.SharePoint.WebControls.InputFormTextBox txtClientCertFindStoreName;

        protected Microsoft.SharePoint.WebControls.InputFormTextBox txtClientCertFindStoreLocation;

        protected Microsoft.SharePoint.WebControls.InputFormTextBox txtADBaseDN;

        protected Microsoft.SharePoint.WebControls.InputFormTextBox txtApplicationName;

        protected Microsoft.SharePoint.WebControls.InputFormTextBox txtElementID;

        protected Microsoft.SharePoint.WebControls.InputFormTextBox txtMembershipProviderName;

        protected Microsoft.SharePoint.WebControls.InputFormTextBox txtMembershipProviderConfig;

        protected Microsoft.SharePoint.WebControls.InputFormCheckBox checkIgnoreCertificateNameCheck;

        protected Microsoft.SharePoint.WebControls.InputFormCheckBox checkIgnoreCertificateRevocationListCheck;

        protected Button btnSaveChanges;

        protected Button btnCancel;

        /// <summary>
        /// Its SelectedValue is stored as the logging level. OnLoad makes it a one-row,
        /// single-selection list, and PopulateFields selects Warning when no web application is
        /// chosen.
        /// </summary>
        protected ListBox comboRoleProviderLoggingLevel;

        #endregion

        /// <summary>
        /// Returning true tells LayoutsPageBase to admit only site administrators.
        /// </summary>
        protected override bool RequireSiteAdministrator
        {
            get
            {
                return true;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // A failure while setting titles or the list shape only puts a message in lblMessage,
            // and the page still renders.
            try
            {
                PageTitle = "Taltavel Security Policy Manager Role Provider Configuration";
                PageTitleInArea = "TSPM Role Provider Configuration";

                comboRoleProviderLoggingLevel.SelectionMode = ListSelectionMode.Single;
                comboRoleProviderLoggingLevel.Rows = 1;
            }
            catch (Exception)
            {
                lblMessage.Text = "Error loading configuration page";
            }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
        }

        /// <summary>
        /// Reloads every field from the newly selected application's stored settings. CurrentItem
        /// may be null, and PopulateFields handles that case with defaults and an error.
        /// </summary>
        public void lstWebApps_OnContextChange(object sender, EventArgs e)
        {
            SPWebApplication curWebApp = lstWebApps.CurrentItem;
            PopulateFields(curWebApp);

        }


        /// <summary>
        /// The four certificate text boxes are enabled only when SSL and client certificate
        /// authentication are both checked. For example, SSL on with client certificates off leaves
        /// the client certificate checkbox enabled but the four boxes disabled. The two
        /// ignore-check boxes follow SSL alone.
        /// </summary>
        public void checkEnableTransportSSL_OnCheckedChanged(object sender, EventArgs e)
        {
            bool enableSSL = checkEnableTransportSSL.Checked;
            checkEnableClientCertAuthentication.Enabled = enableSSL;

            //set enablement of fields that require SSL
            if (!enableSSL)
            {
                txtClientCertFindStoreLocation.Enabled = false;
                txtClientCertFindStoreName.Enabled = false;
                txtClientCertFindType.Enabled = false;
                txtClientCertFindValue.Enabled = false;
            }
            else
            {
                bool clientCertEnable = checkEnableClientCertAuthentication.Checked;
                txtClientCertFindStoreLocation.Enabled = clientCertEnable;
                txtClientCertFindStoreName.Enabled = clientCertEnable;
                txtClientCertFindType.Enabled = clientCertEnable;
                txtClientCertFindValue.Enabled = clientCertEnable;
            }

            checkIgnoreCertificateNameCheck.Enabled = enableSSL;
            checkIgnoreCertificateRevocationListCheck.Enabled = enableSSL;
        }


        /// <summary>
        /// Looks only at the client certificate checkbox, not at SSL. PopulateFields therefore
        /// calls the SSL handler after this one, so that the SSL state decides the final
        /// enablement.
        /// </summary>
        public void checkEnableClientCertAuthentication_OnCheckedChanged(object sender, EventArgs e)
        {
            bool enable = checkEnableClientCertAuthentication.Checked;
            txtClientCertFindStoreLocation.Enabled = enable;
            txtClientCertFindStoreName.Enabled = enable;
            txtClientCertFindType.Enabled = enable;
            txtClientCertFindValue.Enabled = enable;
        }

        /// <summary>
        /// When FormValidated fails nothing is written, and its combined error message is already
        /// in lblMessage.
        /// </summary>
        public void btnSaveChanges_OnClick(object sender, EventArgs e)
        {
            if (FormValidated())
            {
                try
                {
                    SPWebApplication curWebApp = lstWebApps.CurrentItem;
                    TSPMWebConfigManager configManager = TSPMWebConfigManager.getConfigManager(curWebApp);

                    if (configManager != null)
                    {
                        // Cleared first, so that any Message present after CommitChanges can only
                        // have come from this commit.
                        configManager.Message = null;

                        configManager.enableTransportSSL = checkEnableTransportSSL.Checked;
                        configManager.Host = txtHost.Text;
                        // FormValidated has already checked that this text parses and lies between
                        // 1 and 65535.
                        configManager.Port = int.Parse(txtPort.Text);

                        //Hard code the Hadler for this release documented by TSPM AZMAN10264
                        configManager.SubjectHandler = TSPMWebConfigManager.ACTIVE_DIRECTORY_HANDLER;

                        configManager.ActiveDirectoryBaseDN = txtADBaseDN.Text;
                        configManager.ApplicationName = txtApplicationName.Text;
                        configManager.ElementID = txtElementID.Text;

                        configManager.MembershipProviderName = txtMembershipProviderName.Text;
                        configManager.MembershipProviderConfig = txtMembershipProviderConfig.Text;
                        configManager.RoleProviderLoggingLevel = comboRoleProviderLoggingLevel.SelectedValue;

                        // The certificate values below are copied as they stand, whether or not
                        // SSL or client certificate authentication is checked.
                        configManager.ignoreCertificateNameCheck = checkIgnoreCertificateNameCheck.Checked;
                        configManager.ignoreCertificateRevocationListCheck = checkIgnoreCertificateRevocationListCheck.Checked;

                        configManager.enableClientCertAuthentication = checkEnableClientCertAuthentication.Checked;
                        configManager.clientCertFindType = txtClientCertFindType.Text;
                        configManager.clientCertFindValue = txtClientCertFindValue.Text;
                        configManager.clientCertFindStoreLocation = txtClientCertFindStoreLocation.Text;
                        configManager.clientCertFindStoreName = txtClientCertFindStoreName.Text;

                        // An empty Message after this call is taken as success, and anything else
                        // is shown to the user instead of redirecting.
                        configManager.CommitChanges();

                        if (string.IsNullOrEmpty(configManager.Message))
                        {
                            lblMessage.Text = curWebApp.Name;
                            // A redirect ends the request with a ThreadAbortException. That is why
                            // the catch for it sits before the general catch; otherwise a
                            // successful save would be reported as an error.
                            SPUtility.Redirect("/_admin/applications.aspx", SPRedirectFlags.UseSource, HttpContext.Current);
                        }
                        else
                        {
                            lblMessage.Text = configManager.Message;
                        }
                    }
                    else
                    {
                        // getConfigManager returned null for this application, so no field is
                        // written.
                        lblMessage.Text = "Error saving settings. Could not find configuration for corresponding Web Application.";
                    }
                }
                catch (System.Threading.ThreadAbortException) {
                    //Do nothing - this was caused by the page redirect
                }
                catch (Exception)
                {
                    // Any other exception, including one thrown from CommitChanges, is reported
                    // with this fixed text and its details are not shown.
                    lblMessage.Text = "Error saving the configuration.  Changes not saved.";
                }
            }
            
        }

        /// <summary>
        /// Runs every check instead of stopping at the first, collecting a short label for each
        /// failure, and returns whether all passed. For example, an empty Host with Port "abc"
        /// produces "Error: Invalid values for configuration settings - Host, Port (non numeric).
        /// Changes not saved."
        /// </summary>
        public bool FormValidated()
        {
            bool formIsValid = true;
            List<string> errorMessages = new List<string>();

            /*********************************
             *  General Connection Settings
             *  Check for empty values
             *********************************/           
            if (string.IsNullOrEmpty(txtHost.Text))
            {
                errorMessages.Add("Host");
                formIsValid = false;
            }
            // Emptiness is tested first, and only non-empty text goes on to the numeric and range
            // checks, so a bad port adds exactly one label.
            if (string.IsNullOrEmpty(txtPort.Text))
            {
                errorMessages.Add("Port");
                formIsValid = false;
            }
            else //check that the port contains an integer
            {
                try
                {
                    // int.Parse rejects blanks and values outside the Int32 range; a port outside
                    // 1 to 65535, such as zero or a negative number, is reported as out of range.
                    int port = int.Parse(txtPort.Text);
                    if (port < 1 || port > 65535)
                    {
                        errorMessages.Add("Port (out of range)");
                        formIsValid = false;
                    }
                }
                catch (Exception)
                {
                    errorMessages.Add("Port (non numeric)");
                    formIsValid = false;
                }
            }

            // AD BaseDn       
            if (string.IsNullOrEmpty(txtADBaseDN.Text))
            {
                errorMessages.Add("AD Base DN");
                formIsValid = false;
            }
            if (string.IsNullOrEmpty(txtApplicationName.Text))
            {
                errorMessages.Add("Application Name");
                formIsValid = false;
            }
            if (string.IsNullOrEmpty(txtElementID.Text))
            {
                errorMessages.Add("Element ID");
                formIsValid = false;
            }

            /**********************************************
             *  Custom Membership Provider Configuration          
             *  Check for empty values and also check that 
             *  the Membership Provider configuration 
             *  is in valid XML 
             **********************************************/           
            if (!string.IsNullOrEmpty(txtMembershipProviderConfig.Text)) 
            {
                // The config is treated as the attribute list of a single element. For a="1" b="2"
                // the parsed text is <test a="1" b="2"/>, while unquoted values or loose text make
                // the parse fail. An empty config is allowed and skips this check.
                string testConfigXML = "<test " + txtMembershipProviderConfig.Text + "/>"; //wrap the given string in a valid XML opening tag
                try
                {
                    XmlDocument membershipProviderConfig = new XmlDocument();
                    membershipProviderConfig.InnerXml = testConfigXML; //throws an exception if testConfigXML is invalid
                }
                catch (XmlException)
                {
                    errorMessages.Add("Membership Provider configuration");
                    formIsValid = false;
                }
            }

            /**********************************************
             *  Logging Configuration          
             *  Check for empty values
             **********************************************/       
            if (string.IsNullOrEmpty(comboRoleProviderLoggingLevel.Text))
            {
                // A ListControl's Text is its selected value, so having no selection counts as
                // empty here.
                errorMessages.Add("Logging Level");
                formIsValid = false;
            }

            /**********************************************
             *  Client Certificate Across TAM - only applies 
             *  when Transport SSL is enabled and certificate 
             *  forwarding is enabled          
             *  Check for empty values
             **********************************************/ 
            if (checkEnableClientCertAuthentication.Checked && checkEnableTransportSSL.Checked)
            {           
                // These four are required only when both checkboxes are checked, which matches the
                // enablement rules in the checkbox handlers.
                if (string.IsNullOrEmpty(txtClientCertFindValue.Text))
                {
                    errorMessages.Add("Client Certificate Find Value");
                    formIsValid = false;
                }
                if (string.IsNullOrEmpty(txtClientCertFindType.Text))
                {
                    errorMessages.Add("Client Certificate Find Type");
                    formIsValid = false;
                }
                if (string.IsNullOrEmpty(txtClientCertFindStoreLocation.Text))
                {
                    errorMessages.Add("Client Certificate Store Location");
                    formIsValid = false;
                }
                if (string.IsNullOrEmpty(txtClientCertFindStoreName.Text))
                {
                    errorMessages.Add("Client Certificate Store Name");
                    formIsValid = false;
                }
            }
            
            //Show an error message if there are problems with the inputs
            if (!formIsValid)
            {
                StringBuilder errorMsgToShow = new StringBuilder("Error: Invalid values for configuration settings - ");
                foreach (string error in errorMessages)
                {
                    errorMsgToShow.Append(error);
                    errorMsgToShow.Append(", ");
                }              
                // Every path that sets formIsValid to false also adds a label, so the builder
                // always ends in ", " and there are two characters to remove.
                errorMsgToShow.Remove(errorMsgToShow.Length - 2, 2); //remove the last comma & space
                errorMsgToShow.Append(".  Changes not saved.");
                lblMessage.Text = errorMsgToShow.ToString();
            }
           
            return formIsValid;
        }

        public void btnCancel_OnClick(object sender, EventArgs e)
        {
            // Leaves without validating or saving anything on the form.
            SPUtility.Redirect("/_admin/applications.aspx", SPRedirectFlags.UseSource, HttpContext.Current);

        }

        /// <summary>
        /// With a null application, resets the controls to defaults and reports an error. Otherwise
        /// copies the stored settings into the controls and then reapplies the enablement rules.
        /// </summary>
        private void PopulateFields(SPWebApplication webApp) 
        {
            if (webApp == null)
            {
                this.lblMessage.Text = "Error: No Web Application selected";

                //Clear out the fields since we've shown an error
                checkEnableTransportSSL.Checked = true;
                txtHost.Text = "";
                txtPort.Text = "";

                txtADBaseDN.Text = "";

                comboRoleProviderLoggingLevel.SelectedValue = "Warning";
                txtApplicationName.Text = "Read Only Role Provider";
                txtElementID.Text = "Read Only Role Provider";
                txtMembershipProviderName.Text = string.Empty;
                txtMembershipProviderConfig.Text = string.Empty;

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
                // Shows the application name, unless the config manager carries a Message, which
                // then replaces it.
                this.lblMessage.Text = "Configuration for " + webApp.Name;
                TSPMWebConfigManager configManager = TSPMWebConfigManager.getConfigManager(webApp);
            
                // When no config manager is found the controls keep their current values and only
                // the name is shown.
                if (configManager != null)
                {
                    if (!string.IsNullOrEmpty(configManager.Message))
                    {
                        this.lblMessage.Text = configManager.Message;
                    }

                    checkEnableTransportSSL.Checked = configManager.enableTransportSSL;
                    txtHost.Text = configManager.Host;
                    // A stored port of 0 is shown as an empty box, so the next save reports Port
                    // as missing rather than as out of range.
                    if (configManager.Port == 0)
                    {
                        txtPort.Text = "";
                    }
                    else
                    {
                        txtPort.Text = configManager.Port.ToString();
                    }

                    txtADBaseDN.Text = configManager.ActiveDirectoryBaseDN;
                   
                    txtApplicationName.Text = configManager.ApplicationName;
                    txtElementID.Text = configManager.ElementID;
                    txtMembershipProviderName.Text = configManager.MembershipProviderName;
                    txtMembershipProviderConfig.Text = configManager.MembershipProviderConfig;
                    comboRoleProviderLoggingLevel.SelectedValue = configManager.RoleProviderLoggingLevel;

                    checkIgnoreCertificateNameCheck.Checked = configManager.ignoreCertificateNameCheck;
                    checkIgnoreCertificateRevocationListCheck.Checked = configManager.ignoreCertificateRevocationListCheck;

                    checkEnableClientCertAuthentication.Checked = configManager.enableClientCertAuthentication;
                    txtClientCertFindValue.Text = configManager.clientCertFindValue;
                    txtClientCertFindType.Text = configManager.clientCertFindType;
                    txtClientCertFindStoreLocation.Text = configManager.clientCertFindStoreLocation;
                    txtClientCertFindStoreName.Text = configManager.clientCertFindStoreName;

                    // Order matters: the client certificate handler runs first and the SSL handler
                    // second, so with SSL off the certificate fields end up disabled even if
                    // client certificates were stored as on. The null arguments are harmless
                    // because neither handler reads them.
                    checkEnableClientCertAuthentication_OnCheckedChanged(null, null);
                    checkEnableTransportSSL_OnCheckedChanged(null, null);
                }
            }
        }
    }
}
