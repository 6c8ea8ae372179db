<%@ Page Language="C#" MasterPageFile="~/AS3.master" AutoEventWireup="true" Inherits="ASP.EditKey" %>
<%@ Register TagPrefix="lpwas" TagName="EditKey" Src="~/LPWASInterface/EditKey.ascx" %>
<asp:Content ID="cHead" ContentPlaceHolderID="cphHead" runat="server">
	<script type="text/javascript" src="pagecontent/js/lookup.js"></script>
</asp:Content>
<asp:Content ID="cMain" ContentPlaceHolderID="cphMainPage" runat="server">
	<asp:Image ID="imgHeader" runat="server" ImageUrl="pagecontent/img/header.gif" CssClass="headerimage" AlternateText="" />
	<asp:Label ID="lblHeader" runat="server" CssClass="header1" />
	<lpwas:EditKey ID="ekcObject" runat="server" />
	<table>
		<tr><td><div class="subheader"><asp:Label ID="LabelStatusRequests" runat="server" /></div></td></tr>
		<tr id="TRRequestGrid" runat="server">
			<td><asp:GridView ID="gvRequests" runat="server" AllowSorting="true" OnSorting="gvRequests_Sorting" OnPageIndexChanging="gvRequests_PageIndexChanging" /></td>
		</tr>
		<tr><td><div class="subheader"><asp:Label ID="lblStatusHistories" runat="server" /></div></td></tr>
		<tr id="TRHistoryGrid" runat="server">
			<td><asp:GridView ID="gvHistory" runat="server" AllowSorting="true" OnSorting="gvHistory_Sorting" OnPageIndexChanging="gvHistory_PageIndexChanging" /></td>
		</tr>
		<tr><td><div class="subheader"><asp:Label ID="lblStatusLicences" runat="server" /></div></td></tr>
		<tr id="TRLicensesGrid" runat="server">
			<td><asp:GridView ID="gvLicenses" runat="server" AllowSorting="true" OnSorting="gvLicenses_Sorting" OnPageIndexChanging="gvLicenses_PageIndexChanging" /></td>
		</tr>
		<tr><td><div class="subheader"><asp:Label ID="LabelStatusCD" runat="server" /></div></td></tr>
		<tr id="TRCheckDeactGrid" runat="server">
			<td><asp:GridView ID="gvCheckDeactivate" runat="server" AllowSorting="true" OnSorting="gvCheckDeactivate_Sorting" OnPageIndexChanging="gvCheckDeactivate_PageIndexChanging" /></td>
		</tr>
	</table>
	<asp:HiddenField ID="hfPageCount" runat="server" />
	<asp:HiddenField ID="hfIdWASActivation" runat="server" />
</asp:Content>
