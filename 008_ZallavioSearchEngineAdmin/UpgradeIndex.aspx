<%@ Page Language="C#" Inherits="DaldaTix.UpgradeIndex" %>
<html>
<head><title>Zallavio Search Admin: upgrade the index</title></head>
<body>
<form id="form1" runat="server">
<h2>Upgrade the index</h2>
<p><asp:Image ID="Image1" runat="server" ImageUrl="Images/warning.png" />
<asp:Label ID="Label1" runat="server" Text="The index directory holds an index of an older format. Upgrade it to work with it here." /></p>
<p><asp:Button ID="Button2" runat="server" Text="Upgrade the index" OnClick="Button2_Click" /></p>
<p><asp:Label ID="ErrLabel" runat="server" /></p>
<p><asp:HyperLink ID="HyperLink1" runat="server" NavigateUrl="default.aspx">Back to the start page</asp:HyperLink></p>
</form>
</body>
</html>
