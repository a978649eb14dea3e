<%@ Page Language="C#" Inherits="IBM.Taltavel.SecurityPolicyManager.MOSS.Deployer.TSPMConfigurationPage, IBM.Taltavel.SecurityPolicyManager.MOSS.Deployer" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<html>
<head><title><%: PageTitle %></title></head>
<body>
<form id="configForm" runat="server">
<h1><%: PageTitleInArea %></h1>
<p><asp:Label ID="lblMessage" runat="server" /></p>
<p>Web application: <SharePoint:WebApplicationSelector ID="lstWebApps" runat="server" OnContextChange="lstWebApps_OnContextChange" /></p>
<SharePoint:InputFormSection ID="configFormSection" runat="server" Title="Runtime Security Services">
  <SharePoint:InputFormCheckBox ID="checkEnableTransportSSL" runat="server" Text="Use SSL" AutoPostBack="true" OnCheckedChanged="checkEnableTransportSSL_OnCheckedChanged" /><br />
  Host: <SharePoint:InputFormTextBox ID="txtHost" runat="server" /><br />
  Port: <SharePoint:InputFormTextBox ID="txtPort" runat="server" /><br />
  AD Base DN: <SharePoint:InputFormTextBox ID="txtADBaseDN" runat="server" /><br />
  <SharePoint:InputFormCheckBox ID="checkIgnoreCertificateNameCheck" runat="server" Text="Ignore the server certificate name check" /><br />
  <SharePoint:InputFormCheckBox ID="checkIgnoreCertificateRevocationListCheck" runat="server" Text="Ignore the server certificate revocation list check" />
</SharePoint:InputFormSection>
<SharePoint:InputFormSection ID="clientCertAuthFormSection" runat="server" Title="Client Certificate Authentication">
  <SharePoint:InputFormCheckBox ID="checkEnableClientCertAuthentication" runat="server" Text="Authenticate with a client certificate" AutoPostBack="true"
    OnCheckedChanged="checkEnableClientCertAuthentication_OnCheckedChanged" OnEnabledChanged="checkEnableClientCertAuthentication_OnEnabledChanged" /><br />
  Find Value: <SharePoint:InputFormTextBox ID="txtClientCertFindValue" runat="server" /><br />
  Find Type: <SharePoint:InputFormTextBox ID="txtClientCertFindType" runat="server" /><br />
  Store Name: <SharePoint:InputFormTextBox ID="txtClientCertFindStoreName" runat="server" /><br />
  Store Location: <SharePoint:InputFormTextBox ID="txtClientCertFindStoreLocation" runat="server" />
</SharePoint:InputFormSection>
<SharePoint:InputFormSection ID="debugFormSection" runat="server" Title="Enforcement Point Components">
  <SharePoint:InputFormCheckBox ID="checkEnableHTTPModule" runat="server" Text="HTTP Module" AutoPostBack="true" OnCheckedChanged="checkEnableHTTPModule_OnCheckedChanged" />
  Logging Level: <asp:ListBox ID="comboHTTPModuleLoggingLevel" runat="server">
    <asp:ListItem>Off</asp:ListItem><asp:ListItem>Error</asp:ListItem><asp:ListItem>Warning</asp:ListItem><asp:ListItem>Information</asp:ListItem><asp:ListItem>Verbose</asp:ListItem>
  </asp:ListBox><br />
  <SharePoint:InputFormCheckBox ID="checkEnableItemEventReceiver" runat="server" Text="Item Event Receiver" AutoPostBack="true" OnCheckedChanged="checkEnableItemEventReceiver_OnCheckedChanged" />
  Logging Level: <asp:ListBox ID="comboItemEventReceiverLoggingLevel" runat="server">
    <asp:ListItem>Off</asp:ListItem><asp:ListItem>Error</asp:ListItem><asp:ListItem>Warning</asp:ListItem><asp:ListItem>Information</asp:ListItem><asp:ListItem>Verbose</asp:ListItem>
  </asp:ListBox>
</SharePoint:InputFormSection>
<p>
  <asp:Button ID="btnSaveChanges" runat="server" Text="Save" OnClick="btnSaveChanges_OnClick" />
  <asp:Button ID="btnCancel" runat="server" Text="Cancel" OnClick="btnCancel_OnClick" />
</p>
</form>
</body>
</html>
