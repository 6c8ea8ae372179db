<%@ Page Language="C#" MasterPageFile="~/AS3.master" AutoEventWireup="true" Inherits="DataView" %>
<asp:Content ID="cMain" ContentPlaceHolderID="cphMainPage" runat="server">
	<asp:Image ID="imgHeader" runat="server" ImageUrl="pagecontent/img/header.gif" AlternateText="" />
	<asp:Label ID="lblHeader" runat="server" CssClass="header1" />
	<div class="subheader"><asp:Label ID="lblInformation" runat="server" /></div>
	<asp:Label ID="lblError" runat="server" CssClass="error" />
	<asp:Label ID="lblInfo" runat="server" CssClass="info" />
	<table id="tblDV" runat="server" class="form">
		<tr><td><asp:Label ID="lblParameter" runat="server" /></td><td><asp:TextBox ID="tbParameter" runat="server" MaxLength="255" /></td></tr>
		<tr><td><asp:Label ID="lblValue" runat="server" /></td><td><asp:TextBox ID="tbValue" runat="server" /></td></tr>
		<tr><td><asp:Label ID="lblVisibleInLicenseViewer" runat="server" /></td><td><asp:CheckBox ID="chkVisibleInLicenseViewer" runat="server" /></td></tr>
	</table>
	<div class="buttons">
		<asp:LinkButton ID="lbSave" runat="server" OnClick="lbSave_Click" CssClass="button" />
		<asp:LinkButton ID="lbCancel" runat="server" OnClick="lbCancel_Click" CssClass="button" />
	</div>
	<asp:HiddenField ID="hfIdLicValuePart" runat="server" />
	<asp:HiddenField ID="hfIdLicValueGroup" runat="server" />
	<asp:HiddenField ID="hfIdLicValueSet" runat="server" />
</asp:Content>
