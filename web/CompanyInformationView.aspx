<%@ Page Language="C#" MasterPageFile="~/AS3.master" AutoEventWireup="true" Inherits="CompanyInformationView" %>
<asp:Content ID="cMain" ContentPlaceHolderID="cphMainPage" runat="server">
	<asp:Image ID="imgHeader" runat="server" ImageUrl="pagecontent/img/header.gif" CssClass="headerimage" AlternateText="" />
	<asp:Label ID="lblHeader" runat="server" CssClass="header1" />
	<div class="subheader"><asp:Label ID="lblSubHeader" runat="server" /></div>
	<asp:Label ID="lblInformation" runat="server" CssClass="information" />
	<asp:Label ID="lblError" runat="server" CssClass="error" />
	<asp:Label ID="lblInfo" runat="server" CssClass="info" />
	<table id="tblCompanyInformation" runat="server" class="form">
		<tr>
			<td><asp:Label ID="lblCompanyName" runat="server" /></td>
			<td><asp:TextBox ID="tbCompanyName" runat="server" MaxLength="255" /></td>
		</tr>
		<tr id="trUplLogo" runat="server">
			<td><asp:Label ID="lblLogo" runat="server" /></td>
			<td><input type="file" id="uploadLogo" runat="server" />
				<asp:ImageButton ID="imgbtnUpload" runat="server" ImageUrl="pagecontent/img/add.png" OnClick="imgbtnUpload_Click" AlternateText="Upload" /></td>
		</tr>
		<tr id="trImgLogo" runat="server">
			<td>&nbsp;</td>
			<td><asp:Image ID="imgCompanyLogo" runat="server" AlternateText="" />
				<asp:ImageButton ID="imgbtnDelete" runat="server" ImageUrl="pagecontent/img/delete.png" OnClick="imgbtnDelete_Click" AlternateText="Delete" /></td>
		</tr>
		<tr id="trHostingPackage" runat="server">
			<td><asp:Label ID="lblHostingPackage" runat="server" /></td>
			<td><asp:DropDownList ID="ddlHostingPackage" runat="server" /></td>
		</tr>
	</table>
	<asp:Label ID="lblReqInfo" runat="server" CssClass="reqinfo" />
	<div class="buttons">
		<asp:LinkButton ID="lbSave" runat="server" OnClick="lbSave_Click" CssClass="button" />
		<asp:LinkButton ID="lbCancel" runat="server" OnClick="lbCancel_Click" CausesValidation="false" CssClass="button" />
	</div>
</asp:Content>
