<%@ Page Language="C#" Inherits="Zallavio.SearchEngine.Admin.OptimizeIndex" %>
<html>
<head><title>Zallavio Search Admin: build the index</title>
<script type="text/javascript">
function el(id) { return document.getElementById(id); }

// Calls OptimizeHelper.ashx?func=...; done gets the answer text.
function helper(func, done) {
	var request = new XMLHttpRequest();
	request.open("GET", "OptimizeHelper.ashx?func=" + func + "&time=" + new Date().getTime(), true);
	request.onreadystatechange = function () { if (request.readyState == 4) done(request.responseText); };
	request.send(null);
}

function startBuild() {
	el("buildButton").disabled = true;
	el("ErrorMessageLabel").innerHTML = "";
	helper("StartOptimization", function (text) {
		if (text.indexOf("~Exception/") == 0) { el("ErrorMessageLabel").innerHTML = text; el("buildButton").disabled = false; return; }
		el("MessageLabel").innerHTML = "Starting...";
		watch();
	});
}

// Shows the progress of the build every second until it ends.
function watch() { setTimeout(poll, 1000); }
function poll() {
	helper("GetCurrentOp", function (current) {
		helper("GetProgress", function (progress) {
			if (current == "optimization") { el("MessageLabel").innerHTML = progress; watch(); return; }
			if (progress.indexOf("Exception") >= 0) { el("MessageLabel").innerHTML = ""; el("ErrorMessageLabel").innerHTML = progress; }
			else el("MessageLabel").innerHTML = progress;
			el("buildButton").disabled = false;
		});
	});
}

window.onload = function () { helper("GetCurrentOp", function (op) { if (op == "optimization") { el("buildButton").disabled = true; watch(); } }); };
</script>
</head>
<body>
<form id="Form1" runat="server">
<h2><asp:Label ID="title2" runat="server" Text="Build the index" /></h2>
<p>Building makes the imported documents searchable. Searches use the last built index until the build ends.</p>
<%= lockedMode ? "<p style='color:red'>The index is locked: an import or a build is running, or a program has it open.</p>" : "" %>
<p><input type="button" id="buildButton" value="Build the index" onclick="startBuild()" /></p>
<p><asp:Label ID="MessageLabel" runat="server" /> <asp:Label ID="ErrorMessageLabel" runat="server" ForeColor="Red" /></p>
<p><a href="default.aspx">Back to the start page</a></p>
</form>
</body>
</html>
