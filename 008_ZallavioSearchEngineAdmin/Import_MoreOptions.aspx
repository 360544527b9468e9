<%@ Page Language="C#" Inherits="Zallavio.SearchEngine.Admin.Import_MoreOptions" %>
<html>
<head><title>Zallavio Search Admin: more options</title></head>
<body>
<form id="Form1" runat="server">
</form>
</body>
</html>
