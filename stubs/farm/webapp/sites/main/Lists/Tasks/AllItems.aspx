<%@ Page Language="C#" %>
<html><body><h1>Tasks: AllItems</h1></body></html>
