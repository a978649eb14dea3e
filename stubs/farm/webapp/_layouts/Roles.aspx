<%@ Page Language="C#" %>
<%@ Import Namespace="System.Web.Security" %>
<%-- Plays ASP.NET's caller for the web application's role provider: asks the Roles API for the
     signed-in user and shows each answer, or the exception it ended in. --%>
<script runat="server">
    string Answer(Func<object> ask)
    {
        try
        {
            object answer = ask();
            return answer is string[] ? "[" + string.Join(", ", (string[])answer) + "]" : Convert.ToString(answer);
        }
        catch (Exception e)
        {
            return e.GetType().Name + ": " + e.Message;
        }
    }
</script>
<html>
<head><title>Roles</title></head>
<body>
<h1>Roles of <%: User.Identity.Name %> (provider <%: Roles.Provider.Name %>)</h1>
<table border="1">
<tr><td>Roles.GetAllRoles()</td><td><%: Answer(() => Roles.GetAllRoles()) %></td></tr>
<tr><td>Roles.GetRolesForUser()</td><td><%: Answer(() => Roles.GetRolesForUser()) %></td></tr>
<tr><td>Roles.IsUserInRole("Editors")</td><td><%: Answer(() => Roles.IsUserInRole("Editors")) %></td></tr>
<tr><td>Roles.IsUserInRole("Readers")</td><td><%: Answer(() => Roles.IsUserInRole("Readers")) %></td></tr>
<tr><td>Roles.RoleExists("Readers")</td><td><%: Answer(() => Roles.RoleExists("Readers")) %></td></tr>
<tr><td>Roles.RoleExists("Auditors")</td><td><%: Answer(() => Roles.RoleExists("Auditors")) %></td></tr>
<tr><td>Roles.CreateRole("Auditors")</td><td><%: Answer(() => { Roles.CreateRole("Auditors"); return "created"; }) %></td></tr>
</table>
</body>
</html>
