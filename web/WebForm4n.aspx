<%@ Page Language="C#" AutoEventWireup="true" Inherits="FormMultipleSelection" %>
<%@ Register TagPrefix="lpwas" TagName="MultipleSelection" Src="~/LPWASInterface/MultipleSelection.ascx" %>
<!DOCTYPE html>
<html>
<head runat="server">
	<title>Activation Server</title>
	<link href="pagecontent/css/lpwas.css" rel="stylesheet" type="text/css" />
</head>
<body>
	<form id="frmMultipleSelection" runat="server">
		<lpwas:MultipleSelection ID="multiSel" runat="server" />
		<div class="buttons"><asp:Button ID="btnSelect" runat="server" Text="OK" OnClick="btnSelect_Click" /></div>
		<asp:TextBox ID="tbToDo" runat="server" CssClass="hidden" />
	</form>
</body>
</html>
