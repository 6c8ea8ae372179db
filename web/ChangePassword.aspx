<%@ Page Language="C#" MasterPageFile="~/AS3.master" AutoEventWireup="true" Inherits="ChangePassword" %>
<asp:Content ID="cMain" ContentPlaceHolderID="cphMainPage" runat="server">
	<asp:Image ID="imgHeader" runat="server" ImageUrl="pagecontent/img/header.gif" CssClass="headerimage" AlternateText="" />
	<asp:Label ID="lblHeader" runat="server" CssClass="header1" />
	<div class="subheader"><asp:Label ID="lblSubHeader" runat="server" /><asp:Label ID="lblUser" runat="server" /></div>
	<asp:Label ID="lblInformation" runat="server" CssClass="information" />
	<asp:Label ID="lblError" runat="server" CssClass="error" />
	<asp:Label ID="lblInfo" runat="server" CssClass="info" />
	<table class="form">
		<tr>
			<td><asp:Label ID="lblUsername" runat="server" /></td>
			<td><asp:Label ID="lblUsernameTxt" runat="server" />
				<asp:DropDownList ID="ddlUsers" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlUsers_SelectedIndexChanged" /></td>
		</tr>
		<tr id="trEmail" runat="server">
			<td><asp:Label ID="lblEmail" runat="server" /></td>
			<td><asp:TextBox ID="tbEmail" runat="server" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="LabelOldPwd" runat="server" /></td>
			<td><asp:TextBox ID="tbOldPassword" runat="server" TextMode="Password" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="LabelNewPwd" runat="server" /></td>
			<td><asp:TextBox ID="tbNewPassword" runat="server" TextMode="Password" /><span class="req">*</span>
				<asp:RequiredFieldValidator ID="RequiredFieldValidatorNewPassword" runat="server" ControlToValidate="tbNewPassword" Display="Dynamic" CssClass="error" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="LabelRep" runat="server" /></td>
			<td><asp:TextBox ID="tbRepetition" runat="server" TextMode="Password" /><span class="req">*</span>
				<asp:RequiredFieldValidator ID="RequiredFieldValidatorRepetition" runat="server" ControlToValidate="tbRepetition" Display="Dynamic" CssClass="error" /></td>
		</tr>
		<tr id="trLang1" runat="server">
			<td colspan="2">&nbsp;</td>
		</tr>
		<tr id="trLang2" runat="server">
			<td><asp:Label ID="lblLanguage" runat="server" /></td>
			<td><asp:DropDownList ID="ddlLanguages" runat="server" /></td>
		</tr>
		<tr id="trDateFormat" runat="server">
			<td><asp:Label ID="lblDateFormat" runat="server" /></td>
			<td><asp:DropDownList ID="ddlDateFormat" runat="server" /></td>
		</tr>
	</table>
	<div class="reqinfo"><span class="req">*</span><asp:Label ID="lblReqInfo" runat="server" /></div>
	<div class="buttons">
		<asp:LinkButton ID="lbSave" runat="server" OnClick="lbSave_Click" CssClass="button" />
		<asp:LinkButton ID="lbCancel" runat="server" OnClick="lbCancel_Click" CausesValidation="false" CssClass="button" />
	</div>
	<div class="links">
		<asp:HyperLink ID="hlUserSettings2" runat="server" />
		<asp:HyperLink ID="hlCustomizeViewAndModifyScreen" runat="server" />
	</div>
</asp:Content>
