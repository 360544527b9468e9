<%@ Page Language="C#" Inherits="Zallavio.SearchEngine.Admin.DeleteIndex" %>
<html>
<head><title>Zallavio Search Admin: delete the index</title></head>
<body>
<form id="Form1" runat="server">
<h2>Delete the index</h2>
<p><asp:Image ID="Image1" runat="server" ImageUrl="Images/warning.png" />
<asp:Label ID="Label1" runat="server" Text="This deletes the documents, sources and searchable index of the index directory, and cannot be undone." /></p>
<p>
<asp:Button ID="Button2" runat="server" Text="Delete the index, keep its settings" OnClick="Button2_Click" />
<asp:Button ID="Button1" runat="server" Text="Delete the index and its settings" OnClick="Button1_Click" />
</p>
<p><asp:Label ID="ErrLabel" runat="server" ForeColor="Red" /></p>
<p><asp:HyperLink ID="HyperLink1" runat="server" NavigateUrl="default.aspx">Back to the start page</asp:HyperLink></p>
</form>
</body>
</html>
