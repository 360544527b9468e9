<%@ Page Language="C#" Inherits="Zallavio.SearchEngine.Admin.ManageContentCategories" %>
<%@ Register TagPrefix="admin" TagName="CategoryAutoSet" Src="CategoryAutoSet.ascx" %>
<html>
<head><title>Zallavio Search Admin: content categories</title></head>
<body>
<form id="Form1" runat="server">
<h2>Content categories</h2>
<p>
<asp:Label ID="Label1" runat="server" Text="Category:" /> <asp:PlaceHolder ID="HelpPH" runat="server" />
<asp:TextBox ID="TBNewCategory" runat="server" />
<asp:Button ID="BAddCategory" runat="server" Text="Add" OnClick="BAddCategory_Click" />
<asp:Button ID="BEditCategory" runat="server" Text="Rename the selected one" OnClick="BEditCategory_Click" />
</p>
<p>
<asp:ListBox ID="LBContentCategories" runat="server" SelectionMode="Multiple" Rows="10" />
<asp:Button ID="BRemoveCategory" runat="server" Text="Remove the selected ones" OnClick="BRemoveCategory_Click" />
</p>
<p><asp:Label ID="LMessage" runat="server" ForeColor="Red" /></p>
<admin:CategoryAutoSet ID="CategoryAutoSet1" runat="server" />
<p><asp:HyperLink ID="HyperLink1" runat="server" NavigateUrl="default.aspx">Back to the start page</asp:HyperLink></p>
</form>
</body>
</html>
