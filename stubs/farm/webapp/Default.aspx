<%@ Page Language="C#" %>
<%-- The web application's root, outside every site collection: native security only. --%>
<html>
<head><title>SharePoint - 8090</title></head>
<body>
<h1>SharePoint - 8090</h1>
<ul>
  <li><a href="/sites/main/Documents/Forms/AllItems.aspx">Documents</a> of the site collection /sites/main</li>
  <li><a href="/_layouts/Roles.aspx">Roles</a> of the signed-in user</li>
</ul>
</body>
</html>
