<%@ Page Language="C#" MasterPageFile="~/AS3.master" AutoEventWireup="true" Inherits="ManageUser" %>
<asp:Content ID="cHead" ContentPlaceHolderID="cphHead" runat="server">
	<script type="text/javascript" src="pagecontent/js/manageuser.js"></script>
</asp:Content>
<asp:Content ID="cMain" ContentPlaceHolderID="cphMainPage" runat="server">
	<asp:Image ID="imgHeader" runat="server" ImageUrl="pagecontent/img/header.gif" CssClass="headerimage" AlternateText="" />
	<asp:Label ID="lblHeader" runat="server" CssClass="header1" />
	<div class="subheader"><asp:Label ID="lblSubHeader" runat="server" /></div>
	<asp:Label ID="lblInformation" runat="server" CssClass="information" />
	<asp:Label ID="lblError" runat="server" CssClass="error" />
	<asp:Label ID="lblInfo" runat="server" CssClass="info" />
	<table class="form">
		<tr>
			<td><asp:Label ID="lblUsername" runat="server" /></td>
			<td><asp:TextBox ID="tbUsername" runat="server" MaxLength="255" /><span class="req">*</span></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblAlias" runat="server" /></td>
			<td><asp:TextBox ID="tbAlias" runat="server" MaxLength="255" /><span class="req">*</span></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblFirstName" runat="server" /></td>
			<td><asp:TextBox ID="tbFirstName" runat="server" MaxLength="255" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblLastName" runat="server" /></td>
			<td><asp:TextBox ID="tbLastName" runat="server" MaxLength="255" /><span class="req">*</span></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblEMail" runat="server" /></td>
			<td><asp:TextBox ID="tbEmail" runat="server" MaxLength="255" /><span class="req">*</span></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblLanguage" runat="server" /></td>
			<td><asp:DropDownList ID="ddlLanguages" runat="server" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblLastLogin" runat="server" /></td>
			<td><asp:Label ID="lblLastLoginTxt" runat="server" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblActive" runat="server" /></td>
			<td><asp:CheckBox ID="chkActive" runat="server" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblAdminUser" runat="server" /></td>
			<td><asp:CheckBox ID="chkAdminUser" runat="server" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblViewAndModify" runat="server" /></td>
			<td><asp:CheckBox ID="chkViewAndModify" runat="server" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblCanTools" runat="server" /></td>
			<td><asp:CheckBox ID="chkCanTools" runat="server" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblCreateKeys" runat="server" /></td>
			<td><asp:CheckBox ID="chkCreateKeys" runat="server" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblReports" runat="server" /></td>
			<td><asp:CheckBox ID="chkReports" runat="server" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblDefaultProject" runat="server" /></td>
			<td><asp:DropDownList ID="ddlDefaultProject" runat="server" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblProjects" runat="server" /></td>
			<td><asp:HyperLink ID="lbProjects" runat="server" NavigateUrl="javascript:SelectProjects();" />
				<asp:Label ID="lblNoProjectsAssigned" runat="server" /></td>
		</tr>
	</table>
	<div class="reqinfo"><span class="req">*</span><asp:Label ID="lblReqInfo" runat="server" /></div>
	<div class="buttons">
		<asp:LinkButton ID="lbSave" runat="server" OnClick="lbSave_Click" CssClass="button" />
		<asp:LinkButton ID="lbCancel" runat="server" OnClick="lbCancel_Click" CssClass="button" />
		<asp:LinkButton ID="lbDelete" runat="server" OnClick="lbDelete_Click" OnClientClick="return ConfirmAndSet('hfDeleteQuestion', 'hfDoDelete');" CssClass="button" />
		<asp:Image ID="imgResetPassword" runat="server" ImageUrl="pagecontent/img/key_add.png" AlternateText="" />
		<asp:LinkButton ID="lbResetPassword" runat="server" OnClick="lbResetPassword_Click" OnClientClick="return ConfirmAndSet('hfResetQuestion', 'hfDoReset');" CssClass="button" />
	</div>
	<table id="TableLinks" runat="server" class="links">
		<tr>
			<td><asp:HyperLink ID="hlChangePassword" runat="server" /></td>
			<td><asp:HyperLink ID="hlCustomizeViewAndModifyScreen" runat="server" /></td>
			<td><asp:HyperLink ID="hlUserSettings2" runat="server" /></td>
		</tr>
	</table>
	<asp:HiddenField ID="hfUserId" runat="server" />
	<asp:HiddenField ID="hfPageCount" runat="server" />
	<asp:HiddenField ID="hfDoDelete" runat="server" />
	<asp:HiddenField ID="hfDoReset" runat="server" />
	<asp:HiddenField ID="hfReloadProjects" runat="server" />
	<asp:HiddenField ID="hfProjectError" runat="server" />
	<asp:HiddenField ID="hfDeleteQuestion" runat="server" />
	<asp:HiddenField ID="hfResetQuestion" runat="server" />
</asp:Content>
