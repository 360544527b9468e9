<%@ Page Language="C#" Inherits="Zallavio.SearchEngine.Admin.AddUrlPage" %>
<html>
<head><title>Zallavio Search Admin: add a URL</title></head>
<body>
<form id="Form1" runat="server">
<h3>Add a URL <asp:PlaceHolder ID="HelpPH" runat="server" /></h3>
<p>
<asp:TextBox ID="AddUrlTB" runat="server" Columns="60" />
<asp:Button ID="AddUrlB" runat="server" Text="Add" OnClick="BAddUrl_Click" />
</p>
<p><asp:Label ID="InvalidUrlLabel" runat="server" ForeColor="Red" /></p>
<p><asp:HyperLink ID="HyperLink1" runat="server" NavigateUrl="default.aspx" Target="_top">Back to the start page</asp:HyperLink></p>
</form>
</body>
</html>
