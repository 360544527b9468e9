<%@ Page Language="C#" Inherits="Zallavio.SearchEngine.Admin.ConfigurationSettingsPage" %>
<html>
<head><title>Zallavio Search Admin: settings</title></head>
<body>
<form id="Form1" runat="server">
<h2>Settings of the index</h2>
<asp:PlaceHolder ID="editors" runat="server" />
<p>
<asp:Button ID="okButton" runat="server" Text="Save" OnClick="okButton_Click" />
<asp:Button ID="defaultButton" runat="server" Text="Default values" OnClick="defaultButton_Click" />
</p>
<p><asp:Label ID="mesgLabel" runat="server" ForeColor="Red" /></p>
<p><asp:HyperLink ID="HyperLink1" runat="server" NavigateUrl="default.aspx">Back to the start page</asp:HyperLink></p>
</form>
</body>
</html>
