<%@ Page Language="C#" Inherits="SearchUnit_Food_And_Recipes_CSharp.recipeviewer" %>
<html>
<head><title>Recipe</title></head>
<body>
<form id="form1" runat="server">
<asp:XmlDataSource ID="XmlDataSource1" runat="server" DataFile="~/App_Data/Recipes.xml" />
<asp:Repeater ID="RepeaterTitle" runat="server" DataSourceID="XmlDataSource1">
<ItemTemplate><h1><%# XPath("@name") %></h1></ItemTemplate>
</asp:Repeater>
<asp:Repeater ID="Repeater" runat="server" DataSourceID="XmlDataSource1">
<ItemTemplate>
<ul><asp:Repeater runat="server" DataSource='<%# XPathSelect("Ingredient") %>'><ItemTemplate><li><%# XPath(".") %></li></ItemTemplate></asp:Repeater></ul>
<p><%# XPath("Method") %></p>
</ItemTemplate>
</asp:Repeater>
</form>
</body>
</html>
