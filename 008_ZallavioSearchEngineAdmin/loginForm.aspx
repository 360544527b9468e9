<%@ Page Language="C#" Inherits="Zallavio.SearchEngine.Admin.LoginForm" %>
<html>
<head><title>Zallavio Search Admin: log in</title></head>
<body>
<form id="LoginForm" runat="server">
<h2>Zallavio Search Admin</h2>
<table>
<tr><td>User name:</td><td><asp:TextBox ID="TBUserName" runat="server" /></td></tr>
<tr><td>Password:</td><td><asp:TextBox ID="TBUserPassword" runat="server" TextMode="Password" /></td></tr>
<tr><td></td><td><asp:Button ID="BSubmit" runat="server" Text="Log in" OnClick="BSubmit_Click" /></td></tr>
</table>
<asp:Label ID="LError" runat="server" ForeColor="Red" />
</form>
</body>
</html>
