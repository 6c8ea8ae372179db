<%@ Page Language="C#" MasterPageFile="~/AS3.master" AutoEventWireup="true" EnableEventValidation="false" Inherits="CreateAdditionalKey" %>
<%@ Register Assembly="AjaxControlToolkit" Namespace="AjaxControlToolkit" TagPrefix="ajaxToolkit" %>
<asp:Content ID="cHead" ContentPlaceHolderID="cphHead" runat="server">
	<script type="text/javascript" src="pagecontent/js/lookup.js"></script>
	<script type="text/javascript" src="pagecontent/js/keys.js"></script>
	<script type="text/javascript">
		// "#<label>" shows the licences row, "YN#<label>" the yes/no row, "none#" neither.
		function ShowAmount(amount) {
			var parts = amount.split('#');
			ShowRow('TRAdditionalLicences', parts[0] == '');
			ShowRow('TRYesNo', parts[0] == 'YN');
			if (parts[0] == '' && ClientIds['lblAdditionalLicences'])
				document.getElementById(ClientIds['lblAdditionalLicences']).innerHTML = parts[1];
			if (parts[0] == 'YN' && ClientIds['lblYesNo'])
				document.getElementById(ClientIds['lblYesNo']).innerHTML = parts[1];
		}
		// "<modules>|<installation code types>#<amount>"
		function ProjectChange() {
			CreateAdditionalKey.DetermineModules(document.getElementById(ClientIds['ddlProjects']).value, function (res) {
				if (res.error || res.value == '')
					return;
				var i = res.value.indexOf('#');
				var lists = res.value.substring(0, i).split('|');
				FillList(lists[0], 'ddlModules', 'TRModuleID');
				FillList(lists[1], 'ddlInstCodeType', null);
				ShowAmount(res.value.substring(i + 1));
			});
		}
		function ModuleChange() {
			CreateAdditionalKey.ModuleChange(document.getElementById(ClientIds['ddlProjects']).value, document.getElementById(ClientIds['ddlModules']).value, function (res) {
				if (!res.error && res.value != '')
					ShowAmount(res.value);
			});
		}
		// Type 0 (no copy protection) takes no installation code.
		function InstCodeTypeChange() {
			CreateAdditionalKey.InstCodeTypeChange(document.getElementById(ClientIds['ddlInstCodeType']).selectedIndex, function (res) {
				if (!res.error)
					document.getElementById(ClientIds['tbInstCode']).style.display = res.value == '0' ? 'none' : '';
			});
		}
	</script>
</asp:Content>
<asp:Content ID="cMain" ContentPlaceHolderID="cphMainPage" runat="server">
	<asp:Image ID="imgHeader" runat="server" ImageUrl="pagecontent/img/header.gif" CssClass="headerimage" AlternateText="" />
	<asp:Label ID="lblHeader" runat="server" CssClass="header1" />
	<div class="subheader"><asp:Label ID="lblSubHeader" runat="server" />
		<asp:DropDownList ID="ddlKeyDefinitions" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlKeyDefinitions_SelectedIndexChanged" /></div>
	<asp:Label ID="lblInformation" runat="server" CssClass="information" />
	<asp:Label ID="lblError" runat="server" CssClass="error" />
	<asp:Label ID="lblInfo" runat="server" CssClass="info" />
	<asp:RequiredFieldValidator ID="rfvAdditionalLicences" runat="server" ControlToValidate="tbAdditionalLicences" Display="Dynamic" CssClass="error" />
	<asp:RegularExpressionValidator ID="revCheckLicenceDays" runat="server" ControlToValidate="tbCheckLicenceDays" ValidationExpression="^\d*$" Display="Dynamic" CssClass="error" />
	<asp:RegularExpressionValidator ID="revMaxTries" runat="server" ControlToValidate="tbMaxTries" ValidationExpression="^\d*$" Display="Dynamic" CssClass="error" />
	<table id="tblAK" runat="server" class="form">
		<tr id="TRProjectname" runat="server">
			<td class="RequiredLabelBack"><asp:Label ID="lblProjectname" runat="server" /></td>
			<td><asp:DropDownList ID="ddlProjects" runat="server" onchange="ProjectChange();" /></td>
		</tr>
		<tr id="TRModuleID" runat="server">
			<td class="RequiredLabelBack"><asp:Label ID="lblModuleID" runat="server" /></td>
			<td><asp:DropDownList ID="ddlModules" runat="server" onchange="ModuleChange();" /></td>
		</tr>
		<tr id="TRInstCodeType" runat="server">
			<td class="RequiredLabelBack"><asp:Label ID="lblInstCode" runat="server" /></td>
			<td><asp:DropDownList ID="ddlInstCodeType" runat="server" onchange="InstCodeTypeChange();" />
				<asp:TextBox ID="tbInstCode" runat="server" MaxLength="8" Width="80px" /></td>
		</tr>
		<tr id="TRAdditionalLicences" runat="server">
			<td class="RequiredLabelBack"><asp:Label ID="lblAdditionalLicences" runat="server" /></td>
			<td><asp:TextBox ID="tbAdditionalLicences" runat="server" MaxLength="6" /></td>
		</tr>
		<tr id="TRYesNo" runat="server">
			<td><asp:Label ID="lblYesNo" runat="server" /></td>
			<td><asp:DropDownList ID="ddlYesNo" runat="server" /></td>
		</tr>
		<tr id="TRAdditionalDays" runat="server">
			<td><asp:Label ID="lblAdditionalDays" runat="server" /></td>
			<td><asp:TextBox ID="tbAdditionalDays" runat="server" MaxLength="9" /></td>
		</tr>
		<tr id="TREndOfEvaluation" runat="server">
			<td><asp:Label ID="lblEndOfEvaluation" runat="server" /></td>
			<td><asp:TextBox ID="tbEndOfEvaluation" runat="server" MaxLength="10" />
				<ajaxToolkit:CalendarExtender ID="calEndOfEvaluation" runat="server" TargetControlID="tbEndOfEvaluation" /></td>
		</tr>
		<tr id="TROnlineValidationRequired" runat="server">
			<td><asp:Label ID="lblOnlineValidationRequired" runat="server" /></td>
			<td><asp:CheckBox ID="chkOnlineValidationRequired" runat="server" /></td>
		</tr>
		<tr id="TRDemoversion" runat="server">
			<td><asp:Label ID="lblDemoversion" runat="server" /></td>
			<td><asp:DropDownList ID="ddlDemoversion" runat="server" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblStoreInDB" runat="server" /></td>
			<td><asp:CheckBox ID="chkStoreInDB" runat="server" /></td>
		</tr>
		<tr id="trSpace" runat="server"><td colspan="2">&nbsp;</td></tr>
		<tr id="trActivationHeader" runat="server"><td colspan="2" class="subheader"><asp:Label ID="lblActivationHeader" runat="server" /></td></tr>
		<tr id="trIsLocked" runat="server">
			<td><asp:Label ID="lblIsLocked" runat="server" /></td>
			<td><asp:CheckBox ID="chkIsLocked" runat="server" /></td>
		</tr>
		<tr id="trMaxTries" runat="server">
			<td><asp:Label ID="lblMaxTries" runat="server" /></td>
			<td><asp:TextBox ID="tbMaxTries" runat="server" MaxLength="9" /></td>
		</tr>
		<tr id="trCheckLicenceDays" runat="server">
			<td><asp:Label ID="lblCheckLicenceDays" runat="server" /></td>
			<td><asp:TextBox ID="tbCheckLicenceDays" runat="server" MaxLength="9" /></td>
		</tr>
		<tr id="trExternalGroup" runat="server">
			<td><asp:Label ID="lblExternalGroup" runat="server" /></td>
			<td><asp:TextBox ID="tbExternalGroup" runat="server" MaxLength="50" /></td>
		</tr>
		<tr id="trExternalID" runat="server">
			<td><asp:Label ID="lblExternalID" runat="server" /></td>
			<td><asp:TextBox ID="tbExternalID" runat="server" MaxLength="50" /></td>
		</tr>
		<tr id="trReseller" runat="server">
			<td><asp:Label ID="lblReseller" runat="server" /></td>
			<td><asp:TextBox ID="tbReseller" runat="server" MaxLength="255" /></td>
		</tr>
		<tr id="trNotice" runat="server">
			<td><asp:Label ID="lblNotice" runat="server" /></td>
			<%-- Mono writes the table's indent after the line break it puts into a text area --%>
			<td><% __output.Indent = 0; %><asp:TextBox ID="tbNotice" runat="server" TextMode="MultiLine" Rows="3" Width="300px" /></td>
		</tr>
		<tr id="trCustomer" runat="server">
			<td><asp:Label ID="lblCustomer" runat="server" /></td>
			<td><asp:TextBox ID="tbCustomer" runat="server" ReadOnly="true" />
				<asp:Image ID="imgSearch" runat="server" ImageUrl="pagecontent/img/search.png" AlternateText="?" onclick="LookupCustomer(CreateAdditionalKey, 'hfCustomerResult', 'tbCustomer', false);" />
				<asp:Image ID="imgClearCustomer" runat="server" ImageUrl="pagecontent/img/delete.png" AlternateText="x" onclick="ClearCustomer('hfCustomerResult', 'tbCustomer');" /></td>
		</tr>
		<tr><td colspan="2" class="subheader"><asp:Label ID="lblExpertSettings" runat="server" /></td></tr>
		<tr id="trUnlimitedInstallations" runat="server">
			<td><asp:Label ID="lblUnlimitedInstallations" runat="server" /></td>
			<td><asp:CheckBox ID="chkUnlimitedInstallations" runat="server" /></td>
		</tr>
		<tr id="trAbsoluteValue" runat="server">
			<td><asp:Label ID="lblAbsoluteValue" runat="server" /></td>
			<td><asp:CheckBox ID="chkAbsoluteValue" runat="server" /></td>
		</tr>
		<tr id="trActivationState" runat="server">
			<td><asp:Label ID="lblActivationState" runat="server" /></td>
			<td><asp:DropDownList ID="ddlActivationState" runat="server" /></td>
		</tr>
	</table>
	<div class="reqinfo"><span class="RequiredLabelBack">&nbsp;&nbsp;&nbsp;</span><asp:Label ID="lblReqInfo" runat="server" /></div>
	<div class="buttons">
		<asp:LinkButton ID="lbSave" runat="server" OnClick="lbSave_Click" CssClass="button" />
		<asp:LinkButton ID="lbCancel" runat="server" OnClick="lbCancel_Click" CausesValidation="false" CssClass="button" />
	</div>
	<div class="keys"><asp:Label ID="lblKeys" runat="server" /></div>
	<asp:HiddenField ID="hfCustomerResult" runat="server" />
</asp:Content>
