<%@ Page Language="C#" MasterPageFile="~/AS3.master" AutoEventWireup="true" Inherits="AddActivationRequest" %>
<%@ Register TagPrefix="lpwas" Namespace="LPWASInterface" Assembly="LPWAS" %>
<asp:Content ID="cHead" ContentPlaceHolderID="cphHead" runat="server">
	<script type="text/javascript" src="pagecontent/js/lookup.js"></script>
</asp:Content>
<asp:Content ID="cMain" ContentPlaceHolderID="cphMainPage" runat="server">
	<asp:Label ID="lblHeader" runat="server" CssClass="header1" />
	<div class="subheader"><asp:Label ID="lblSubHeader" runat="server" /></div>
	<asp:Label ID="lblInformation" runat="server" CssClass="information" />
	<asp:Label ID="lblError" runat="server" CssClass="error" />
	<asp:Label ID="lblInfo" runat="server" CssClass="info" />
	<asp:RequiredFieldValidator ID="rfvEntrykey" runat="server" ControlToValidate="tbEntrykey" Display="Dynamic" CssClass="error" />
	<asp:RequiredFieldValidator ID="rfvCustomername" runat="server" ControlToValidate="tbCustomername" Display="Dynamic" CssClass="error" />
	<table id="tblAddActivationRequest" runat="server" class="form">
		<tr>
			<td id="TRProjectname" runat="server"><asp:Label ID="lblProjectname" runat="server" /></td>
			<td><asp:DropDownList ID="ddlProjects" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlProjects_SelectedIndexChanged" /></td>
		</tr>
		<tr id="TRModuleID" runat="server">
			<td id="TDModuleID" runat="server"><asp:Label ID="lblModuleID" runat="server" /></td>
			<td><asp:DropDownList ID="ddlModules" runat="server" /></td>
		</tr>
		<tr>
			<td id="TREntryKey" runat="server"><asp:Label ID="lblEntrykey" runat="server" /></td>
			<td><asp:TextBox ID="tbEntrykey" runat="server" MaxLength="255" Width="300px" /></td>
		</tr>
		<tr>
			<td id="TRCustomername" runat="server"><asp:Label ID="lblCustomername" runat="server" /></td>
			<td><asp:TextBox ID="tbCustomername" runat="server" MaxLength="255" /></td>
		</tr>
		<tr>
			<td id="TREmail" runat="server"><asp:Label ID="lblEMail" runat="server" /></td>
			<td><asp:TextBox ID="tbEmail" runat="server" MaxLength="255" /></td>
		</tr>
		<tr id="trOEM" runat="server">
			<td id="TROEMName" runat="server"><asp:Label ID="lblOEMname" runat="server" /></td>
			<td><asp:TextBox ID="tbOEMname" runat="server" MaxLength="255" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblReseller" runat="server" /></td>
			<td><asp:TextBox ID="tbReseller" runat="server" MaxLength="255" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblVersion" runat="server" /></td>
			<td><asp:TextBox ID="tbVersion" runat="server" MaxLength="50" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblCopyProtection" runat="server" /></td>
			<td><asp:CheckBox ID="chkCopyProtection" runat="server" Checked="true" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblInstCode" runat="server" /></td>
			<td><asp:Label ID="lblInstCodeDescription" runat="server" CssClass="information" />
				<asp:Label ID="lblReactivationDescription" runat="server" CssClass="information" />
				<lpwas:DropDownMultiBox ID="ddmbInstCodes" runat="server" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblCustomer" runat="server" /></td>
			<td><asp:TextBox ID="tbCustomer" runat="server" ReadOnly="true" />
				<img src="pagecontent/img/search.png" alt="?" onclick="LookupCustomer(AddActivationRequest, 'hfCustomerResult', 'tbCustomer', false);" />
				<img src="pagecontent/img/delete.png" alt="x" onclick="ClearCustomer('hfCustomerResult', 'tbCustomer');" /></td>
		</tr>
	</table>
	<div class="reqinfo"><span class="RequiredLabelBack">&nbsp;&nbsp;&nbsp;</span><asp:Label ID="lblReqInfo" runat="server" /></div>
	<div class="buttons">
		<asp:LinkButton ID="lbSave" runat="server" OnClick="lbSave_Click" CssClass="button" />
		<asp:LinkButton ID="lbCancel" runat="server" OnClick="lbCancel_Click" CausesValidation="false" CssClass="button" />
	</div>
	<div class="subheader"><asp:Label ID="lblKeyHeader" runat="server" /></div>
	<div class="keys"><asp:Label ID="lblKeys" runat="server" /></div>
	<asp:HiddenField ID="hfCustomerResult" runat="server" />
	<asp:HiddenField ID="hfRaiseMaxTries" runat="server" />
	<asp:HiddenField ID="hfRaiseMaxTriesConfirm" runat="server" />
	<asp:HiddenField ID="hfRaiseMaxTriesConfirmResult" runat="server" />
	<script type="text/javascript">
		// The tries of the key are used up: raise the maximum by one and send the request again?
		if (document.getElementById(ClientIds['hfRaiseMaxTries']).value == 'true'
			&& confirm(document.getElementById(ClientIds['hfRaiseMaxTriesConfirm']).value)) {
			document.getElementById(ClientIds['hfRaiseMaxTriesConfirmResult']).value = 'create';
			document.forms[0].submit();
		}
	</script>
</asp:Content>
