<%@ Page Language="C#" MasterPageFile="~/AS3.master" AutoEventWireup="true" Inherits="DisplayFields" %>
<asp:Content ID="cMain" ContentPlaceHolderID="cphMainPage" runat="server">
	<asp:Image ID="imgHeader" runat="server" ImageUrl="pagecontent/img/header.gif" CssClass="headerimage" AlternateText="" />
	<asp:Label ID="lblHeader" runat="server" CssClass="header1" />
	<asp:Label ID="lblInformation" runat="server" CssClass="information" />
	<asp:Label ID="lblError" runat="server" CssClass="error" />
	<asp:Label ID="lblInfo" runat="server" CssClass="info" />
	<asp:DropDownList ID="ddlUsers" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlUsers_SelectedIndexChanged" />
	<div class="subheader"><asp:Label ID="lblHeaderAct" runat="server" /><asp:Label ID="lblUser" runat="server" /></div>
	<table class="form">
		<tr>
			<td><asp:Label ID="lblCheckLicenceDays" runat="server" /></td>
			<td><asp:CheckBox ID="chkCheckLicenceDays" runat="server" /></td>
			<td><asp:Label ID="lblExternalGroup" runat="server" /></td>
			<td><asp:CheckBox ID="chkExternalGroup" runat="server" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblIsLocked" runat="server" /></td>
			<td><asp:CheckBox ID="chkIsLocked" runat="server" /></td>
			<td><asp:Label ID="lblMaxTries" runat="server" /></td>
			<td><asp:CheckBox ID="chkMaxTries" runat="server" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblProjectnameAct" runat="server" /></td>
			<td><asp:CheckBox ID="chkProjectnameAct" runat="server" /></td>
			<td><asp:Label ID="lblEntrykey" runat="server" /></td>
			<td><asp:CheckBox ID="chkEntrykey" runat="server" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblExternalID" runat="server" /></td>
			<td><asp:CheckBox ID="chkExternalID" runat="server" /></td>
			<td><asp:Label ID="lblKeytype" runat="server" /></td>
			<td><asp:CheckBox ID="chkKeytype" runat="server" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblModuleIDAct" runat="server" /></td>
			<td><asp:CheckBox ID="chkModuleIDAct" runat="server" /></td>
			<td><asp:Label ID="lblTries" runat="server" /></td>
			<td><asp:CheckBox ID="chkTries" runat="server" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblCustomerNameAct" runat="server" /></td>
			<td><asp:CheckBox ID="chkCustomerNameAct" runat="server" /></td>
			<td><asp:Label ID="lblEmailAct" runat="server" /></td>
			<td><asp:CheckBox ID="chkEmailAct" runat="server" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblCreated" runat="server" /></td>
			<td><asp:CheckBox ID="chkCreated" runat="server" /></td>
			<td><asp:Label ID="lblResellerAct" runat="server" /></td>
			<td><asp:CheckBox ID="chkResellerAct" runat="server" /></td>
		</tr>
	</table>
	<div class="subheader"><asp:Label ID="lblSubHeader" runat="server" /><asp:Label ID="lblUser2" runat="server" /></div>
	<table class="form">
		<tr>
			<td><asp:Label ID="lblCustomername" runat="server" /></td>
			<td><asp:CheckBox ID="chkCustomername" runat="server" /></td>
			<td><asp:Label ID="lblFileDate" runat="server" /></td>
			<td><asp:CheckBox ID="chkFileDate" runat="server" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblLicenceID" runat="server" /></td>
			<td><asp:CheckBox ID="chkLicenceID" runat="server" /></td>
			<td><asp:Label ID="lblOEMname" runat="server" /></td>
			<td><asp:CheckBox ID="chkOEMname" runat="server" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblRequesttype" runat="server" /></td>
			<td><asp:CheckBox ID="chkRequesttype" runat="server" /></td>
			<td><asp:Label ID="lblEMail" runat="server" /></td>
			<td><asp:CheckBox ID="chkEMail" runat="server" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblFileVersion" runat="server" /></td>
			<td><asp:CheckBox ID="chkFileVersion" runat="server" /></td>
			<td><asp:Label ID="lblLPVersion" runat="server" /></td>
			<td><asp:CheckBox ID="chkLPVersion" runat="server" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblProjectname" runat="server" /></td>
			<td><asp:CheckBox ID="chkProjectname" runat="server" /></td>
			<td><asp:Label ID="lblResult" runat="server" /></td>
			<td><asp:CheckBox ID="chkResult" runat="server" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblTheKey" runat="server" /></td>
			<td><asp:CheckBox ID="chkTheKey" runat="server" /></td>
			<td><asp:Label ID="lblIPAddress" runat="server" /></td>
			<td><asp:CheckBox ID="chkIPAddress" runat="server" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblModuleID" runat="server" /></td>
			<td><asp:CheckBox ID="chkModuleID" runat="server" /></td>
			<td><asp:Label ID="lblRequestTime" runat="server" /></td>
			<td><asp:CheckBox ID="chkRequestTime" runat="server" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblRunNo" runat="server" /></td>
			<td><asp:CheckBox ID="chkRunNo" runat="server" /></td>
			<td><asp:Label ID="lblReseller" runat="server" /></td>
			<td><asp:CheckBox ID="chkReseller" runat="server" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblVersion" runat="server" /></td>
			<td><asp:CheckBox ID="chkVersion" runat="server" /></td>
			<td><asp:Label ID="lblCallerType" runat="server" /></td>
			<td><asp:CheckBox ID="chkCallerType" runat="server" /></td>
		</tr>
	</table>
	<div class="buttons">
		<asp:LinkButton ID="lbSave" runat="server" OnClick="lbSave_Click" CssClass="button" />
		<asp:LinkButton ID="lbCancel" runat="server" OnClick="lbCancel_Click" CssClass="button" />
	</div>
	<div class="links">
		<asp:HyperLink ID="hlChangePassword" runat="server" />
		<asp:HyperLink ID="hlUserSettings2" runat="server" />
	</div>
</asp:Content>
