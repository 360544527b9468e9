<%@ Page Language="C#" Inherits="Zallavio.SearchEngine.Admin.Import2" %>
<%@ Register TagPrefix="admin" TagName="OperationLogViewer" Src="OperationLogViewer.ascx" %>
<html>
<head><title>Zallavio Search Admin: import</title>
<script type="text/javascript">
<%= hash %>
var moreOptionsID = "<%= moreOptionsBT.ClientID %>";

function el(id) { return document.getElementById(id); }
function param(name, value) { return "&" + name + "=" + encodeURIComponent(value); }
function isError(text) { return text.indexOf("~Exception/") == 0 || text.indexOf("Exception: ") == 0; }
function showError(text) { el("ErrorMessageLabel").innerHTML = text; }

// Calls ImportHelper.ashx?func=...; done gets the answer text.
function helper(query, done) {
	var request = new XMLHttpRequest();
	request.open("GET", "ImportHelper.ashx?" + query + "&time=" + new Date().getTime(), true);
	request.onreadystatechange = function () { if (request.readyState == 4) done(request.responseText); };
	request.send(null);
}

function setHelp(id, text) {
	var link = el(id).getElementsByTagName("a")[0];
	if (link) link.href = "help.aspx?text=" + encodeURIComponent(encodeURIComponent(text));
}

// Labels, enabled fields, help texts and the more options button of a source type (texts).
function setFields(type) {
	var t = texts[type];
	el("locationLabel").innerHTML = t.lt; el("locationTB").disabled = !t.lte; setHelp("locationHelp", t.lth);
	el("queryLabel").innerHTML = t.qt; el("queryTB").disabled = !t.qte; setHelp("queryHelp", t.qth);
	el("uniqueFieldLabel").innerHTML = t.ut; el("uniqueFieldTB").disabled = !t.ute; setHelp("uniqueHelp", t.uth);
	el("resultURLLabel").innerHTML = t.rt; el("resultURLTB").disabled = !t.rte; setHelp("resultURLHelp", t.rth);
	el(moreOptionsID).disabled = !t.me;
}

function selectedSource() {
	var list = el("SourcesLB");
	return list.selectedIndex < 0 ? null : list.options[list.selectedIndex].value;
}

// A source of the list: its count, and its fields and more options in the form.
function onSourceSelect(list) {
	var item = selectedSource();
	helper("func=GetCount" + param("listItem", item), function (text) { el("numberOfRecords").innerHTML = "Number of records: " + text; });
	if (item == "All") return;
	helper("func=ReadImportParams" + param("listItem", item) + param("moreOptionsID", moreOptionsID), function (text) {
		if (isError(text)) { showError(text); return; }
		var p = text.split("`");
		el("sourceTypeDD").value = p[4];
		setFields(p[4]);
		el("queryTB").value = p[0]; el("locationTB").value = p[1]; el("resultURLTB").value = p[2]; el("uniqueFieldTB").value = p[3];
	});
}

function fieldParams() {
	return param("type", el("sourceTypeDD").value) + param("location", el("locationTB").value) + param("query", el("queryTB").value) +
		param("uniqueField", el("uniqueFieldTB").value) + param("resultURL", el("resultURLTB").value) + param("moreOptionsID", moreOptionsID);
}

function startImport() { helper("func=StartImport" + fieldParams(), started); }

function reimport() {
	var item = selectedSource();
	if (item != null) helper("func=Reimport" + param("listItem", item), started);
}

function started(text) {
	showError("");
	el("operationLog").innerHTML = "";
	if (isError(text)) { showError(text); return; }
	el("MessageLabel").innerHTML = "Starting...";
	watch("import");
}

function stopImport() { helper("func=StopImport", function (text) { showError(text); }); }

function deleteSource() {
	var item = selectedSource();
	if (item == null || !confirm("Delete " + item + " and its documents from the index?")) return;
	helper("func=Delete" + param("listItem", item), function (text) {
		if (isError(text)) { showError(text); return; }
		watch("delete");
	});
}

// Shows the progress of the running operation (import or delete) every second until it ends.
function watch(op) { setTimeout(function () { poll(op); }, 1000); }
function poll(op) {
	helper("func=GetCurrentOp", function (current) {
		helper(op == "import" ? "func=GetImportProgress" : "func=GetDeleteProgress", function (progress) {
			el("MessageLabel").innerHTML = progress;
			if (op == "import") helper("func=GetReaderExceptions", function (log) { el("operationLog").innerHTML = log; });
			if (current == op) watch(op);
			else updateSources();
		});
	});
}

function updateSources() {
	helper("func=UpdateSources", function (text) {
		if (isError(text)) { showError(text); return; }
		var list = el("SourcesLB");
		list.options.length = 0;
		list.options.add(new Option("All", "All"));
		var names = text == "" ? [] : text.split("`");
		for (var i = 0; i < names.length; i++) list.options.add(new Option(names[i], names[i]));
		el("numberOfRecords").innerHTML = "";
	});
}

function testSource() {
	window.open("ImportTestPage.aspx?" + fieldParams().substring(1), "importTest", "width=700,height=500,scrollbars=yes,resizable=yes");
}

window.onload = function () {
	setFields(el("sourceTypeDD").value);
	helper("func=GetCurrentOp", function (op) { if (op == "import" || op == "delete") watch(op); });
};
</script>
</head>
<body>
<form id="Form1" runat="server">
<h2><asp:Label ID="title" runat="server" Text="Import documents" /></h2>
<%= lockedMode ? "<p style='color:red'>The index is locked: an import or a build is running, or a program has it open.</p>" : "" %>
<table>
<tr><td>Source type <asp:PlaceHolder ID="helpPopUpSourceTypePH" runat="server" /></td>
<td><asp:DropDownList ID="sourceTypeDD" runat="server" AutoPostBack="true" OnSelectedIndexChanged="sourceTypeDD_SelectedIndexChanged" /></td></tr>
<tr><td><asp:Label ID="locationLabel" runat="server" /> <span id="locationHelp"><asp:PlaceHolder ID="helpPopUpLocationPH" runat="server" /></span></td>
<td><asp:TextBox ID="locationTB" runat="server" Columns="70" /></td></tr>
<tr><td><asp:Label ID="queryLabel" runat="server" /> <span id="queryHelp"><asp:PlaceHolder ID="helpPopUpQueryPH" runat="server" /></span></td>
<td><asp:TextBox ID="queryTB" runat="server" Columns="70" /></td></tr>
<tr><td><asp:Label ID="uniqueFieldLabel" runat="server" /> <span id="uniqueHelp"><asp:PlaceHolder ID="helpPopUpUniquePH" runat="server" /></span></td>
<td><asp:TextBox ID="uniqueFieldTB" runat="server" Columns="70" /></td></tr>
<tr><td><asp:Label ID="resultURLLabel" runat="server" /> <span id="resultURLHelp"><asp:PlaceHolder ID="helpPopUpResultURLPH" runat="server" /></span></td>
<td><asp:TextBox ID="resultURLTB" runat="server" Columns="70" /></td></tr>
<tr><td></td><td><asp:PlaceHolder ID="moreOptionsPH" runat="server" /></td></tr>
</table>
<p><input type="button" value="Test" onclick="testSource()" />
<input type="button" value="Start import" onclick="startImport()" />
<input type="button" value="Stop" onclick="stopImport()" /></p>
<p><asp:Label ID="MessageLabel" runat="server" /> <asp:Label ID="ErrorMessageLabel" runat="server" ForeColor="Red" /></p>
<h3><asp:Label ID="Label1" runat="server" Text="The sources of the index" /></h3>
<p><asp:ListBox ID="SourcesLB" runat="server" Rows="8" Width="500px" OnSelectedIndexChanged="SourcesLB_SelectedIndexChanged" /></p>
<p><asp:Label ID="numberOfRecords" runat="server" /></p>
<p><input type="button" value="Import again" onclick="reimport()" />
<input type="button" value="Delete" onclick="deleteSource()" /></p>
<h3>Documents that could not be read</h3>
<admin:OperationLogViewer ID="OperationLogViewer1" runat="server" />
<p><a href="default.aspx">Back to the start page</a></p>
</form>
</body>
</html>
