<%@ Page Language="C#" AutoEventWireup="true" Inherits="Lookup" %>
<%@ Register TagPrefix="lpwas" Namespace="LPWASInterface" Assembly="LPWAS" %>
<!DOCTYPE html>
<html>
<head runat="server">
	<title>Lookup</title>
	<link href="pagecontent/css/lpwas.css" rel="stylesheet" type="text/css" />
	<style type="text/css">
		body { margin: 8px; }
		.BasicGrid, .BasicGrid_Blue, .BasicGrid_Red { border-collapse: collapse; margin-top: 6px; }
		.BasicGrid td, .BasicGrid th, .BasicGrid_Blue td, .BasicGrid_Blue th, .BasicGrid_Red td, .BasicGrid_Red th { padding: 2px 6px; border: 1px solid #ccc; }
		.Basic_Header, .Basic_Blue_Header { background: #dde5f0; }
		.Basic_Red_Header { background: #f0dddd; }
		.Basic_AlternateItem, .Basic_Blue_AlternateItem, .Basic_Red_AlternateItem { background: #f6f6f6; }
	</style>
	<script type="text/javascript">
		// Shows the rows for entering a new entry instead of the link that opens them.
		function ShowNew() {
			document.getElementById(ClientIds['trAdd']).style.display = 'none';
			document.getElementById(ClientIds['trNew']).style.display = '';
			document.getElementById(ClientIds['trNewOkCancel']).style.display = '';
		}
	</script>
</head>
<body>
	<form id="frmLookup" runat="server">
		<table>
			<tr>
				<td><asp:TextBox ID="tbSearchvalue" runat="server" />
					<asp:ImageButton ID="imgbtnSearch" runat="server" ImageUrl="pagecontent/img/search.png" AlternateText="?" OnClick="imgbtnSearch_Click" /></td>
			</tr>
			<tr>
				<td><asp:Label ID="lblError" runat="server" CssClass="error" /></td>
			</tr>
			<tr id="trAdd" runat="server">
				<td><a href="javascript:void(0)" onclick="ShowNew();"><asp:Image ID="imgAdd" runat="server" AlternateText="" /> <asp:Label ID="lblNewCustomer" runat="server" /></a></td>
			</tr>
			<tr id="trNew" runat="server" style="display: none;">
				<td><lpwas:DropDownMultiBox ID="ddmbNewFields" runat="server" /></td>
			</tr>
			<tr id="trNewOkCancel" runat="server" style="display: none;">
				<td class="buttons"><asp:LinkButton ID="lbSave" runat="server" OnClick="lbSave_Click" CssClass="button" />
					<asp:LinkButton ID="lbCancel" runat="server" OnClientClick="window.close(); return false;" CssClass="button" /></td>
			</tr>
			<tr id="trGrid" runat="server">
				<td><asp:GridView ID="gvLookup" runat="server" /></td>
			</tr>
		</table>
		<asp:TextBox ID="txtStatus" runat="server" style="display: none;" />
	</form>
</body>
</html>
