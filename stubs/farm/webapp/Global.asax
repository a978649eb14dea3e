<%@ Application Language="C#" %>
<%@ Import Namespace="System.Security.Principal" %>
<%-- The host's part, as IIS has it: the user the web server authenticated (nginx basic
     authentication, REMOTE_USER) is the request's user. --%>
<script runat="server">
    void Application_AuthenticateRequest(object sender, EventArgs e)
    {
        string user = Request.ServerVariables["REMOTE_USER"];
        if (!string.IsNullOrEmpty(user))
        {
            Context.User = new GenericPrincipal(new GenericIdentity(user, "Basic"), new string[0]);
        }
    }
</script>
