<%@ Control Language="C#" Inherits="Zallavio.SearchEngine.Admin.IndexDirectoryChooser" %>
<p>
<asp:Label ID="WorkingWithLabel" runat="server" Text="Index directory:" />
<asp:TextBox ID="indexDirectoryTB" runat="server" Columns="60" />
<asp:Button ID="changeIndDirBT" runat="server" Text="Change" OnClick="changeIndDirBT_Click" />
<asp:Button ID="AddBT" runat="server" Text="Save in the list" OnClick="AddBT_Click" Visible="false" />
<br />
<asp:Label ID="SavedPathsLabel" runat="server" Text="Saved directories:" Visible="false" />
<asp:DropDownList ID="SavedIndexDirectoryPaths" runat="server" Visible="false" />
<br />
<asp:Label ID="IndexDirWarningLabel" runat="server" ForeColor="Red" />
</p>
