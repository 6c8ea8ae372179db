<%@ Page Language="C#" AutoEventWireup="true" Inherits="Login" %>
<!DOCTYPE html>
<html>
<head runat="server">
	<title>Activation Server</title>
	<link href="pagecontent/css/lpwas.css" rel="stylesheet" type="text/css" />
</head>
<body>
	<form id="frmLogin" runat="server" defaultbutton="btnLogin" defaultfocus="tbUsername">
		<div class="login">
			<asp:Label ID="lblHeader" runat="server" CssClass="header1" />
			<asp:Label ID="lblInfo" runat="server" CssClass="info" />
			<table>
				<tr>
					<td><asp:Label ID="lblUsername" runat="server" AssociatedControlID="tbUsername" /></td>
					<td><asp:TextBox ID="tbUsername" runat="server" /></td>
				</tr>
				<tr>
					<td><asp:Label ID="lblPassword" runat="server" AssociatedControlID="tbPassword" /></td>
					<td><asp:TextBox ID="tbPassword" runat="server" TextMode="Password" /></td>
				</tr>
				<tr>
					<td></td>
					<td><asp:Button ID="btnLogin" runat="server" OnClick="btnLogin_Click" /></td>
				</tr>
			</table>
			<asp:Label ID="lblError" runat="server" CssClass="error" />
		</div>
	</form>
</body>
</html>
