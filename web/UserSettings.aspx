<%@ Page Language="C#" MasterPageFile="~/AS3.master" AutoEventWireup="true" Inherits="UserSettings" %>
<asp:Content ID="cMain" ContentPlaceHolderID="cphMainPage" runat="server">
	<asp:Image ID="imgHeader" runat="server" ImageUrl="pagecontent/img/header.gif" CssClass="headerimage" AlternateText="" />
	<asp:Label ID="lblHeader" runat="server" CssClass="header1" />
	<div class="subheader"><asp:Label ID="lblSubHeader" runat="server" /><asp:Label ID="lblUser" runat="server" /></div>
	<asp:Label ID="lblInformation" runat="server" CssClass="information" />
	<asp:Label ID="lblError" runat="server" CssClass="error" />
	<asp:Label ID="lblInfo" runat="server" CssClass="info" />
	<asp:DropDownList ID="ddlUsers" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlUsers_SelectedIndexChanged" />
	<table class="form">
		<tr>
			<td><asp:Label ID="lblGridItemsCount" runat="server" /></td>
			<td><asp:TextBox ID="TextBoxGridItemsCount" runat="server" MaxLength="4" /><span class="req">*</span>
				<asp:RequiredFieldValidator ID="rfvGridItemsCount" runat="server" ControlToValidate="TextBoxGridItemsCount" Display="Dynamic" CssClass="error" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblDateFormat" runat="server" /></td>
			<td><asp:DropDownList ID="ddlDateFormat" runat="server" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblLanguage" runat="server" /></td>
			<td><asp:DropDownList ID="ddlLanguages" runat="server" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblDefaultProject" runat="server" /></td>
			<td><asp:DropDownList ID="ddlDefaultProject" runat="server" /></td>
		</tr>
	</table>
	<div class="reqinfo"><span class="req">*</span><asp:Label ID="lblReqInfo" runat="server" /></div>
	<div class="buttons">
		<asp:LinkButton ID="lbSave" runat="server" OnClick="lbSave_Click" CssClass="button" />
		<asp:LinkButton ID="lbCancel" runat="server" OnClick="lbCancel_Click" CausesValidation="false" CssClass="button" />
	</div>
	<div class="links">
		<asp:HyperLink ID="hlChangePassword" runat="server" />
		<asp:HyperLink ID="hlCustomizeViewAndModifyScreen" runat="server" />
	</div>
</asp:Content>
