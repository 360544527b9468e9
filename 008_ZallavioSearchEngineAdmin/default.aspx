<%@ Page Language="C#" Inherits="Zallavio.SearchEngine.Admin._default" %>
<%@ Register TagPrefix="admin" TagName="IndexDirectoryChooser" Src="IndexDirectoryChooser.ascx" %>
<html>
<head><title>Zallavio Search Admin</title></head>
<body>
<form id="Form1" runat="server">
<h2>Zallavio Search Admin</h2>
<admin:IndexDirectoryChooser ID="Chooser" runat="server" />
<p><asp:PlaceHolder ID="StatusPlaceHolder" runat="server" /> <asp:Label ID="IdxMessage" runat="server" /></p>
<asp:Panel ID="operationsPanel" runat="server">
<ul>
<li><asp:HyperLink ID="HLCrawl" runat="server" NavigateUrl="Import2.aspx">Import documents from web sites, folders and databases</asp:HyperLink></li>
<li><asp:HyperLink ID="HLBuildIndex" runat="server" NavigateUrl="OptimizeIndex.aspx">Build the index</asp:HyperLink></li>
<li><asp:HyperLink ID="HLUri" runat="server" NavigateUrl="FramesHost.aspx">Manage the documents</asp:HyperLink></li>
<li><asp:HyperLink ID="HLLocationCategories" runat="server" NavigateUrl="ManageLocationCategories.aspx">Location categories</asp:HyperLink></li>
<li><asp:HyperLink ID="HLLocationCatgories" runat="server" NavigateUrl="ManageContentCategories.aspx">Content categories</asp:HyperLink></li>
<li><asp:HyperLink ID="Hyperlink1" runat="server" NavigateUrl="ManageSecurityGroups.aspx">Security groups</asp:HyperLink></li>
<li><asp:HyperLink ID="HLconfiguration" runat="server" NavigateUrl="ConfigurationSettingsPage.aspx">Settings</asp:HyperLink></li>
<li><asp:HyperLink ID="Hyperlink2" runat="server" NavigateUrl="ViewLogs.aspx">Logs</asp:HyperLink></li>
<li><a href="DeleteIndex.aspx">Delete the index</a></li>
</ul>
</asp:Panel>
<p>Test search: <asp:PlaceHolder ID="PlaceHolder1" runat="server" /></p>
</form>
</body>
</html>
