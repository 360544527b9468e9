<%@ Page Language="C#" Inherits="Zallavio.SearchEngine.Admin.help" %>
<html>
<head><title>Help</title></head>
<body>
<form id="Form1" runat="server">
<p><asp:Label ID="message" runat="server" /></p>
<p><a href="javascript:window.close();">Close</a></p>
</form>
</body>
</html>
