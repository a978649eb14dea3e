<%@ Page Language="C#" %>
<html><body><h1>Documents: AllItems</h1><p>Item <%: Request.QueryString["ID"] %></p></body></html>
