<%@ Control Language="C#" Inherits="Zallavio.SearchEngine.Admin.CategoryAutoSet" %>
<h3><asp:Label ID="LTitle" runat="server" /> <asp:PlaceHolder ID="HelpAutoPH" runat="server" /></h3>
<p>
<asp:CheckBox ID="AutoAllCB" runat="server" Text="Reassign all documents" />
<asp:Button ID="AutoAssignBT" runat="server" Text="Auto assign" OnClick="AutoAssignBT_Click" />
<asp:Label ID="LMessage" runat="server" />
</p>
