<%@ Page Language="C#" %>
<html><body><h1>Documents: Upload</h1><p>Item <%: Request.QueryString["ID"] %></p></body></html>
