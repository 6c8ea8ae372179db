<%@ Page Language="C#" MasterPageFile="~/AS3.master" AutoEventWireup="true" Inherits="EmailSettings" %>
<asp:Content ID="cMain" ContentPlaceHolderID="cphMainPage" runat="server">
	<asp:Image ID="imgHeader" runat="server" ImageUrl="pagecontent/img/header.gif" CssClass="headerimage" AlternateText="" />
	<asp:Label ID="lblHeader" runat="server" CssClass="header1" />
	<div class="subheader"><asp:Label ID="lblSubHeader" runat="server" /></div>
	<asp:Label ID="lblInformation" runat="server" CssClass="information" />
	<asp:Label ID="lblError" runat="server" CssClass="error" />
	<table class="form">
		<tr>
			<td><asp:Label ID="lblServer" runat="server" /></td>
			<td><asp:TextBox ID="tbServer" runat="server" MaxLength="255" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblPort" runat="server" /></td>
			<td><asp:TextBox ID="tbPort" runat="server" MaxLength="5" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblAccount" runat="server" /></td>
			<td><asp:TextBox ID="tbAccount" runat="server" MaxLength="255" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblPassword" runat="server" /></td>
			<td><asp:TextBox ID="tbPassword" runat="server" TextMode="Password" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblRepetition" runat="server" /></td>
			<td><asp:TextBox ID="tbRepetition" runat="server" TextMode="Password" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblSender" runat="server" /></td>
			<td><asp:TextBox ID="tbSender" runat="server" MaxLength="255" /></td>
		</tr>
	</table>
	<div class="buttons">
		<asp:LinkButton ID="lbSave" runat="server" OnClick="lbSave_Click" CssClass="button" />
		<asp:LinkButton ID="lbCancel" runat="server" OnClick="lbCancel_Click" CssClass="button" />
	</div>
	<asp:HiddenField ID="hfTmp" runat="server" />
	<script type="text/javascript">
		// A password box does not show its value again: a mask of the stored password comes back from
		// hfTmp into both boxes, so that saving without retyping keeps it.
		document.getElementById('<%= tbPassword.ClientID %>').value = document.getElementById('<%= hfTmp.ClientID %>').value;
		document.getElementById('<%= tbRepetition.ClientID %>').value = document.getElementById('<%= hfTmp.ClientID %>').value;
	</script>
</asp:Content>
