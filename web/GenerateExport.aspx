<%@ Page Language="C#" AutoEventWireup="true" Inherits="GenerateExport" %>
<%@ Register TagPrefix="lpwas" TagName="Header" Src="~/LPWASInterface/lpwasheader.ascx" %>
<%@ Register TagPrefix="lpwas" Namespace="LPWASInterface" Assembly="LPWAS" %>
<!DOCTYPE html>
<html>
<head runat="server">
	<title>Export</title>
	<link href="pagecontent/css/lpwas.css" rel="stylesheet" type="text/css" />
	<script type="text/javascript">
		// Writes the CSV on the server (GenerateExport.DoExport answers "<link>#<error>") and links it.
		function StartExport() {
			var progress = document.getElementById('ImageProgressbar');
			var status = document.getElementById('LabelStatus');
			var link = document.getElementById('HyperLinkDown');
			progress.style.display = '';
			status.innerHTML = '';
			link.style.display = 'none';
			GenerateExport.DoExport(document.getElementById('hfExportType').value, function (res) {
				progress.style.display = 'none';
				if (res.error) {
					status.innerHTML = res.error.Message;
					return;
				}
				var i = res.value.indexOf('#');
				var file = res.value.substring(0, i);
				status.innerHTML = res.value.substring(i + 1).replace(/\r?\n/g, '<br />');
				if (file != '') {
					link.href = file;
					link.innerHTML = file.substring(file.lastIndexOf('/') + 1);
					link.style.display = '';
					document.getElementById('TextBoxPath').value = file;
				}
			});
		}
	</script>
</head>
<body>
	<form id="Form1" runat="server">
		<lpwas:Header ID="header" runat="server" />
		<lpwas:LPWASTabulators ID="tabs" runat="server" />
		<div class="mainpage">
			<asp:Label ID="lblError" runat="server" CssClass="error" />
			<div class="buttons">
				<input type="button" id="BtnDownload" runat="server" onclick="StartExport();" />
				<asp:Image ID="ImageProgressbar" runat="server" ImageUrl="pagecontent/img/progress.png" AlternateText="..." style="display: none" />
			</div>
			<asp:Label ID="LabelStatus" runat="server" CssClass="error" />
			<div class="links">
				<asp:HyperLink ID="HyperLinkDown" runat="server" Target="_blank" style="display: none" />
			</div>
			<asp:TextBox ID="TextBoxPath" runat="server" ReadOnly="true" CssClass="hidden" />
			<asp:HiddenField ID="hfExportType" runat="server" />
		</div>
	</form>
</body>
</html>
