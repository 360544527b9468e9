<%@ Page Language="C#" Inherits="Zallavio.SearchEngine.Admin.Directories" %>
<html>
<head>
<title>Directories</title>
<style type="text/css">
.directories_list { display: block; }
.directories_list_over { display: block; background-color: #e0e0e0; }
</style>
</head>
<body>
<form id="Form1" runat="server">
<p><asp:Label ID="Label1" runat="server" Font-Bold="true" Text="Directories of the indexed documents" /></p>
<p><a href="AddUrlPage.aspx" target="right2">Add a URL</a> | <a href="default.aspx" target="_top">Back to the start page</a></p>
<asp:Label ID="ErrLabel" runat="server" ForeColor="Red" />
<asp:PlaceHolder ID="PlaceHolder1" runat="server" />
</form>
</body>
</html>
