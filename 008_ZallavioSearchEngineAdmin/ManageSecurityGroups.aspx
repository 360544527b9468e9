<%@ Page Language="C#" Inherits="Zallavio.SearchEngine.Admin.ManageSecurityGroups" %>
<%@ Register TagPrefix="admin" TagName="CategoryAutoSet" Src="CategoryAutoSet.ascx" %>
<html>
<head><title>Zallavio Search Admin: security groups</title></head>
<body>
<form id="Form1" runat="server">
<h2>Security groups</h2>
<p>
<asp:Label ID="LSecurity" runat="server" Text="Security group:" /> <asp:PlaceHolder ID="Help1PH" runat="server" />
<asp:TextBox ID="TBSecurityName" runat="server" />
<asp:Label ID="LRoot" runat="server" Text="Root:" /> <asp:PlaceHolder ID="Help2PH" runat="server" />
<asp:TextBox ID="TBSecurityRoot" runat="server" Columns="50" />
</p>
<p>
<asp:Button ID="BAddSecurity" runat="server" Text="Add" OnClick="BAddSecurity_Click" />
<asp:Button ID="BEditSecurity" runat="server" Text="Change the selected one" OnClick="BEditSecurity_Click" />
</p>
<p>
<asp:ListBox ID="LBUri" runat="server" SelectionMode="Multiple" Rows="10" />
<asp:Button ID="BRemoveSecurity" runat="server" Text="Remove the selected ones" OnClick="BRemoveSecurity_Click" />
</p>
<p><asp:Label ID="LMessage" runat="server" ForeColor="Red" /></p>
<admin:CategoryAutoSet ID="CategoryAutoSet1" runat="server" />
<p><asp:HyperLink ID="HyperLink1" runat="server" NavigateUrl="default.aspx">Back to the start page</asp:HyperLink></p>
</form>
</body>
</html>
