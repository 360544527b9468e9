<%@ Page Language="C#" Inherits="Zallavio.SearchEngine.Admin.TestSearchResults" %>
<html>
<head><title>Zallavio Search Admin: test search</title></head>
<body>
<h2>Test search</h2>
<asp:PlaceHolder ID="PlaceHolder1" runat="server" />
<p><asp:HyperLink ID="HyperLink1" runat="server" NavigateUrl="default.aspx">Back to the start page</asp:HyperLink></p>
</body>
</html>
