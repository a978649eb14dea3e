<%@ Page Language="C#" %>
<%-- Stand-in for SharePoint's access denied page. --%>
<html>
<head><title>Access Denied</title></head>
<body>
<h1>Access Denied</h1>
<p>You do not have permission to perform this action or access this resource.</p>
</body>
</html>
