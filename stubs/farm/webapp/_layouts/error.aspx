<%@ Page Language="C#" %>
<%-- Stand-in for SharePoint's error page: shows the message SPUtility.TransferToErrorPage gave. --%>
<html>
<head><title>Error</title></head>
<body>
<h1>Error</h1>
<p><%: Context.Items["ErrorMessage"] ?? "An unexpected error has occurred." %></p>
</body>
</html>
