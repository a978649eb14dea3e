<%@ Page Language="C#" %>
<html><body><h1>Notes: AllItems</h1></body></html>
