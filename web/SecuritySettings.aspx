<%@ Page Language="C#" MasterPageFile="~/AS3.master" AutoEventWireup="true" Inherits="frmSecuritySettings" %>
<asp:Content ID="cMain" ContentPlaceHolderID="cphMainPage" runat="server">
	<asp:Image ID="imgHeader" runat="server" ImageUrl="pagecontent/img/header.gif" CssClass="headerimage" AlternateText="" />
	<asp:Label ID="lblHeader" runat="server" CssClass="header1" />
	<div class="subheader"><asp:Label ID="lblSubHeader" runat="server" /></div>
	<asp:Label ID="lblInformation" runat="server" CssClass="information" />
	<asp:Label ID="lblError" runat="server" CssClass="error" />
	<asp:Label ID="lblInfo" runat="server" CssClass="info" />
	<table class="form">
		<tr>
			<td><asp:Label ID="lblIPAdresses" runat="server" /></td>
			<td><asp:TextBox ID="tbIPAdresses" runat="server" Columns="60" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblPassword" runat="server" /></td>
			<td><asp:TextBox ID="tbPassword" runat="server" TextMode="Password" /></td>
		</tr>
	</table>
	<asp:Label ID="lblReqInfo" runat="server" CssClass="reqinfo" />
	<div class="buttons">
		<asp:LinkButton ID="lbSave" runat="server" OnClick="lbSave_Click" CssClass="button" />
		<asp:LinkButton ID="lbCancel" runat="server" OnClick="lbCancel_Click" CssClass="button" />
	</div>
	<asp:HiddenField ID="hfTmp" runat="server" />
	<script type="text/javascript">
		// A password box does not show its value again: a mask of the stored password comes back from hfTmp.
		document.getElementById('<%= tbPassword.ClientID %>').value = document.getElementById('<%= hfTmp.ClientID %>').value;
	</script>
</asp:Content>
