<%@ Page Language="C#" %>
<%@ Import Namespace="Microsoft.SharePoint.Administration" %>
<%-- Stand-in for central administration's application management page: the farm's web
     applications and the deployers' configuration pages. --%>
<html>
<head><title>Application Management</title></head>
<body>
<h1>Application Management</h1>
<ul>
<% foreach (SPWebApplication app in SPFarm.Local.WebApplications) { %>
  <li><%: app.Name %> - <%: app.Url %></li>
<% } %>
</ul>
<ul>
  <li><a href="/_admin/TSPM/EnforcementPoint.aspx">Taltavel Security Policy Manager Enforcement Point Configuration</a></li>
  <li><a href="/_admin/TSPM/RoleProvider.aspx">Taltavel Security Policy Manager Role Provider Configuration</a></li>
</ul>
</body>
</html>
