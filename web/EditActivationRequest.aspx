<%@ Page Language="C#" MasterPageFile="~/AS3.master" AutoEventWireup="true" Inherits="EditActivationRequest" %>
<%@ Register TagPrefix="lpwas" TagName="EditKey" Src="~/LPWASInterface/EditKey.ascx" %>
<asp:Content ID="cHead" ContentPlaceHolderID="cphHead" runat="server">
	<script type="text/javascript" src="pagecontent/js/lookup.js"></script>
</asp:Content>
<asp:Content ID="cMain" ContentPlaceHolderID="cphMainPage" runat="server">
	<asp:Image ID="imgHeader" runat="server" ImageUrl="pagecontent/img/header.gif" CssClass="headerimage" AlternateText="" />
	<asp:Label ID="lblHeader" runat="server" CssClass="header1" />
	<asp:Label ID="lblError" runat="server" CssClass="error" />
	<table class="form">
		<tr><td><asp:Label ID="lblProjectname" runat="server" /></td><td><asp:Label ID="lblProjectnameTxt" runat="server" /></td></tr>
		<tr><td><asp:Label ID="lblModuleId" runat="server" /></td><td><asp:Label ID="lblModuleIdTxt" runat="server" /></td></tr>
		<tr><td><asp:Label ID="lblTheKey" runat="server" /></td><td><asp:HyperLink ID="hlTheKey" runat="server" /></td></tr>
		<tr><td><asp:Label ID="lblLicenceId" runat="server" /></td><td><asp:Label ID="lblLicenceIdTxt" runat="server" /></td></tr>
		<tr><td><asp:Label ID="lblCustomername" runat="server" /></td><td><asp:Label ID="lblCustomernameTxt" runat="server" /><asp:HyperLink ID="hlCustomername" runat="server" /></td></tr>
		<tr><td><asp:Label ID="lblEmail" runat="server" /></td><td><asp:HyperLink ID="hlEmail" runat="server" /></td></tr>
		<tr><td><asp:Label ID="lblIPAddresse" runat="server" /></td><td><asp:Label ID="lblIPAddresseTxt" runat="server" /></td></tr>
		<tr><td><asp:Label ID="lblRequesttype" runat="server" /></td><td><asp:Label ID="lblRequesttypeTxt" runat="server" /></td></tr>
		<tr><td><asp:Label ID="lblResult" runat="server" /></td><td><asp:Label ID="lblResultTxt" runat="server" /></td></tr>
		<tr><td><asp:Label ID="lblRequestTime" runat="server" /></td><td><asp:Label ID="lblRequestTimeTxt" runat="server" /></td></tr>
		<tr><td><asp:Label ID="lblReseller" runat="server" /></td><td><asp:Label ID="lblResellerTxt" runat="server" /></td></tr>
		<tr><td><asp:Label ID="lblVersion" runat="server" /></td><td><asp:Label ID="lblVersionTxt" runat="server" /></td></tr>
		<tr><td><asp:Label ID="lblCallerType" runat="server" /></td><td><asp:Label ID="lblCallerTypeTxt" runat="server" /></td></tr>
	</table>
	<table id="tblAnswers" runat="server">
		<tr><td><div class="subheader"><asp:Label ID="lblStatusAnswers" runat="server" /></div></td></tr>
		<tr><td><asp:GridView ID="gvAnswers" runat="server" AllowSorting="true" OnSorting="GridViewAnswers_Sorting" OnPageIndexChanging="GridViewAnswers_PageIndexChanging" /></td></tr>
	</table>
	<table id="tblInstCodes" runat="server">
		<tr><td><div class="subheader"><asp:Label ID="lblStatusInstCodes" runat="server" /></div></td></tr>
		<tr><td><asp:GridView ID="gvInstCodes" runat="server" AllowSorting="true" OnSorting="GridViewInstCodes_Sorting" OnPageIndexChanging="GridViewInstCodes_PageIndexChanging" /></td></tr>
	</table>
	<div class="subheader"><asp:Label ID="lblActivationHeader" runat="server" /></div>
	<lpwas:EditKey ID="ekcObject" runat="server" />
	<asp:HiddenField ID="hfPageCount" runat="server" />
	<asp:HiddenField ID="hfIdWASActivation" runat="server" />
	<asp:HiddenField ID="hfIdWASRequest" runat="server" />
</asp:Content>
