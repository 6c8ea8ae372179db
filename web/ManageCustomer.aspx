<%@ Page Language="C#" MasterPageFile="~/AS3.master" AutoEventWireup="true" Inherits="ManageCustomer" %>
<asp:Content ID="cHead" ContentPlaceHolderID="cphHead" runat="server">
	<script type="text/javascript" src="pagecontent/js/lookup.js"></script>
</asp:Content>
<asp:Content ID="cMain" ContentPlaceHolderID="cphMainPage" runat="server">
	<asp:Label ID="lblHeader" runat="server" CssClass="header1" />
	<div class="subheader"><asp:Label ID="lblSubHeader" runat="server" /></div>
	<asp:Label ID="lblError" runat="server" CssClass="error" />
	<asp:Label ID="lblInfo" runat="server" CssClass="info" />
	<asp:Label ID="lblCompanyId" runat="server" CssClass="hidden" />
	<table class="form">
		<tr>
			<td><asp:Label ID="lblCompanyname" runat="server" /></td>
			<td><asp:TextBox ID="tbCompanyname" runat="server" MaxLength="255" /><span class="req">*</span></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblJobTitle" runat="server" /></td>
			<td><asp:TextBox ID="tbJobTitle" runat="server" MaxLength="255" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblAcademicTitle" runat="server" /></td>
			<td><asp:TextBox ID="tbAcademicTitle" runat="server" MaxLength="255" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblFirstname" runat="server" /></td>
			<td><asp:TextBox ID="tbSalutation" runat="server" Width="60px" /> <asp:TextBox ID="tbFirstname" runat="server" MaxLength="255" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblLastname" runat="server" /></td>
			<td><asp:TextBox ID="tbLastname" runat="server" MaxLength="255" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblStreetAddress1" runat="server" /></td>
			<td><asp:TextBox ID="tbStreetAddress1" runat="server" MaxLength="255" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblStreetAddress2" runat="server" /></td>
			<td><asp:TextBox ID="tbStreetAddress2" runat="server" MaxLength="255" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblZip" runat="server" /></td>
			<td><asp:TextBox ID="tbZip" runat="server" MaxLength="255" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblCity" runat="server" /></td>
			<td><asp:TextBox ID="tbCity" runat="server" MaxLength="255" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblState" runat="server" /></td>
			<td><asp:TextBox ID="tbState" runat="server" MaxLength="255" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblCountry" runat="server" /></td>
			<td><asp:DropDownList ID="ddlCountries" runat="server" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblPhone1" runat="server" /></td>
			<td><asp:TextBox ID="tbPhone1" runat="server" MaxLength="255" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblPhone2" runat="server" /></td>
			<td><asp:TextBox ID="tbPhone2" runat="server" MaxLength="255" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblCustomerNumber" runat="server" /></td>
			<td><asp:TextBox ID="tbCustomerNumber" runat="server" MaxLength="255" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblEmail" runat="server" /></td>
			<td><asp:TextBox ID="tbEmail" runat="server" MaxLength="255" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblLanguage" runat="server" /></td>
			<td><asp:DropDownList ID="ddlLanguages" runat="server" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblWebAddress" runat="server" /></td>
			<td><asp:TextBox ID="tbWebAddress" runat="server" MaxLength="255" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblProjectname" runat="server" /></td>
			<td><asp:TextBox ID="tbProjectname" runat="server" MaxLength="255" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblNewsletter1" runat="server" /></td>
			<td><asp:CheckBox ID="chkNewsletter1" runat="server" /> <asp:CheckBox ID="chkNewsletter2" runat="server" /> <asp:CheckBox ID="chkNewsletter3" runat="server" /> <asp:CheckBox ID="chkNewsletter4" runat="server" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblCustomer1" runat="server" /></td>
			<td><asp:TextBox ID="tbCustomer1" runat="server" MaxLength="255" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblCustomer2" runat="server" /></td>
			<td><asp:TextBox ID="tbCustomer2" runat="server" MaxLength="255" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblCreated" runat="server" /></td>
			<td><asp:Label ID="lblCreatedTxt" runat="server" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblCreatedBy" runat="server" /></td>
			<td><asp:Label ID="lblCreatedByTxt" runat="server" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblModified" runat="server" /></td>
			<td><asp:Label ID="lblModifiedTxt" runat="server" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblModifiedBy" runat="server" /></td>
			<td><asp:Label ID="lblModifiedByTxt" runat="server" /></td>
		</tr>
	</table>
	<div class="reqinfo"><span class="req">*</span><asp:Label ID="lblReqInfo" runat="server" /></div>
	<div class="buttons">
		<asp:LinkButton ID="lbSave" runat="server" OnClick="lbSave_Click" CssClass="button" />
		<asp:LinkButton ID="lbCancel" runat="server" OnClick="lbCancel_Click" CausesValidation="false" CssClass="button" />
		<asp:Image ID="imgDelete" runat="server" ImageUrl="pagecontent/img/delete.png" AlternateText="" />
		<asp:LinkButton ID="lbDelete" runat="server" OnClick="lbDelete_Click" OnClientClick="return ConfirmAndFlag('hfDeleteQuestion', 'hfDoDelete');" CausesValidation="false" CssClass="button" />
	</div>
	<div class="subheader"><asp:Label ID="lblInformation" runat="server" />
		<a href="javascript:void(0)" onclick="LookupKey(ManageCustomer, 'tbKey');"><img src="pagecontent/img/key_add.png" alt="+" /></a></div>
	<asp:GridView ID="gvActivations" runat="server" AllowSorting="true" OnSorting="gvActivations_Sorting" OnPageIndexChanging="gvActivations_PageIndexChanging" />
	<asp:HiddenField ID="hfOrigin" runat="server" />
	<asp:HiddenField ID="hfOriginId" runat="server" />
	<asp:HiddenField ID="hfCustomerId" runat="server" />
	<asp:HiddenField ID="hfPageCount" runat="server" />
	<asp:HiddenField ID="hfDoDelete" runat="server" />
	<asp:HiddenField ID="hfDeleteQuestion" runat="server" />
	<asp:HiddenField ID="tbKey" runat="server" />
</asp:Content>
