<%@ Page Language="C#" Inherits="Zallavio.SearchEngine.Admin.ManageLocationCategories" %>
<%@ Register TagPrefix="admin" TagName="CategoryAutoSet" Src="CategoryAutoSet.ascx" %>
<html>
<head><title>Zallavio Search Admin: location categories</title></head>
<body>
<form id="Form1" runat="server">
<h2>Location categories</h2>
<p>
<asp:Label ID="LLocation" runat="server" Text="Location:" /> <asp:PlaceHolder ID="Help1PH" runat="server" />
<asp:TextBox ID="TBLocationName" runat="server" />
<asp:Label ID="LRoot" runat="server" Text="Root:" /> <asp:PlaceHolder ID="Help2PH" runat="server" />
<asp:TextBox ID="TBLocationRoot" runat="server" Columns="50" />
</p>
<p>
<asp:Button ID="BAddLocation" runat="server" Text="Add" OnClick="BAddLocation_Click" />
<asp:Button ID="BEditLocation" runat="server" Text="Change the selected one" OnClick="BEditLocation_Click" />
</p>
<p>
<asp:ListBox ID="LBUri" runat="server" SelectionMode="Multiple" Rows="10" />
<asp:Button ID="BRemoveLocation" runat="server" Text="Remove the selected ones" OnClick="BRemoveLocation_Click" />
</p>
<p><asp:Label ID="LMessage" runat="server" ForeColor="Red" /></p>
<admin:CategoryAutoSet ID="CategoryAutoSet1" runat="server" />
<p><asp:HyperLink ID="HyperLink1" runat="server" NavigateUrl="default.aspx">Back to the start page</asp:HyperLink></p>
</form>
</body>
</html>
