<%@ Page Language="C#" MasterPageFile="~/AS3.master" AutoEventWireup="true" Inherits="Import" %>
<asp:Content ID="cMain" ContentPlaceHolderID="cphMainPage" runat="server">
	<asp:Image ID="imgHeader" runat="server" ImageUrl="pagecontent/img/header.gif" CssClass="headerimage" AlternateText="" />
	<asp:Label ID="lblHeader" runat="server" CssClass="header1" />
	<div class="subheader"><asp:Label ID="lblSubHeader" runat="server" /></div>
	<asp:Label ID="lblInformation" runat="server" CssClass="information" />
	<asp:Label ID="lblError" runat="server" CssClass="error" />
	<table class="form">
		<tr>
			<td><asp:Label ID="LabelProject" runat="server" /></td>
			<td><asp:DropDownList ID="ddlProjects" runat="server" /><span class="req">*</span>
				<asp:RequiredFieldValidator ID="RequiredFieldValidatorProject" runat="server" ControlToValidate="ddlProjects" Display="Dynamic" CssClass="error" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="LabelImporttype" runat="server" /></td>
			<td><asp:DropDownList ID="ddlImporttype" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlImporttype_SelectedIndexChanged" /><span class="req">*</span>
				<asp:RequiredFieldValidator ID="RequiredFieldValidatorImportType" runat="server" ControlToValidate="ddlImporttype" Display="Dynamic" CssClass="error" /></td>
		</tr>
		<tr>
			<td>&nbsp;</td>
			<td><input type="file" id="uploadCSV" runat="server" /><span class="req">*</span>
				<asp:Label ID="lblSelect" runat="server" CssClass="error" /></td>
		</tr>
	</table>
	<span class="req">*</span><asp:Label ID="lblReqInfo" runat="server" CssClass="reqinfo" />
	<div class="buttons">
		<asp:Button ID="ButtonStartImport" runat="server" OnClick="ButtonStartImport_Click" CssClass="button" />
		<asp:Button ID="btnCancel" runat="server" OnClick="btnCancel_Click" CausesValidation="false" CssClass="button" />
	</div>
	<table class="form">
		<tr id="TRSumHead" runat="server">
			<td><asp:Label ID="lblSummaryHead" runat="server" CssClass="subheader" /></td>
		</tr>
		<tr id="TRSumLine" runat="server">
			<td><hr /></td>
		</tr>
		<tr id="TRSumDetail" runat="server">
			<td><asp:Label ID="lblSummary" runat="server" /></td>
		</tr>
		<tr id="TRSumErrors" runat="server">
			<td><asp:HyperLink ID="hlErrors" runat="server" Visible="false" /></td>
		</tr>
	</table>
</asp:Content>
