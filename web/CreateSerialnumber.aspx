<%@ Page Language="C#" MasterPageFile="~/AS3.master" AutoEventWireup="true" EnableEventValidation="false" Inherits="CreateSerialnumber" %>
<asp:Content ID="cHead" ContentPlaceHolderID="cphHead" runat="server">
	<script type="text/javascript" src="pagecontent/js/lookup.js"></script>
	<script type="text/javascript" src="pagecontent/js/keys.js"></script>
	<script type="text/javascript">
		// "<modules>#<amount>": the amount row is shown with its label ("#<label>") or hidden ("none#").
		function ShowAmount(amount) {
			var parts = amount.split('#');
			ShowRow('trAmount', parts[0] != 'none');
			if (parts.length > 1)
				document.getElementById(ClientIds['lblAmount']).innerHTML = parts[1];
		}
		function ProjectChange() {
			CreateSerialnumber.DetermineModules(document.getElementById(ClientIds['ddlProjects']).value, function (res) {
				if (res.error || res.value == '')
					return;
				var i = res.value.indexOf('#');
				FillList(res.value.substring(0, i), 'ddlModules', 'trModule');
				ShowAmount(res.value.substring(i + 1));
			});
		}
		function ModuleChange() {
			CreateSerialnumber.ModuleChange(document.getElementById(ClientIds['ddlProjects']).value, document.getElementById(ClientIds['ddlModules']).value, function (res) {
				if (!res.error && res.value != '')
					ShowAmount(res.value);
			});
		}
	</script>
</asp:Content>
<asp:Content ID="cMain" ContentPlaceHolderID="cphMainPage" runat="server">
	<asp:Image ID="imgHeader" runat="server" ImageUrl="pagecontent/img/header.gif" CssClass="headerimage" AlternateText="" />
	<asp:Label ID="lblHeader" runat="server" CssClass="header1" />
	<div class="subheader"><asp:Label ID="lblSubHeader" runat="server" /></div>
	<asp:Label ID="lblInformation" runat="server" CssClass="information" />
	<asp:Label ID="lblError" runat="server" CssClass="error" />
	<asp:Label ID="lblInfo" runat="server" CssClass="info" />
	<asp:RegularExpressionValidator ID="revMaxTries" runat="server" ControlToValidate="tbMaxTries" ValidationExpression="^\d*$" Display="Dynamic" CssClass="error" />
	<table id="tblSN" runat="server" class="form">
		<tr>
			<td class="RequiredLabelBack"><asp:Label ID="lblProjectname" runat="server" /></td>
			<td><asp:DropDownList ID="ddlProjects" runat="server" onchange="ProjectChange();" /></td>
		</tr>
		<tr id="trModule" runat="server">
			<td class="RequiredLabelBack"><asp:Label ID="lblModuleID" runat="server" /></td>
			<td><asp:DropDownList ID="ddlModules" runat="server" onchange="ModuleChange();" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblAdditionalDays" runat="server" /></td>
			<td><asp:TextBox ID="tbAdditionalDays" runat="server" MaxLength="9" /></td>
		</tr>
		<tr id="trAmount" runat="server">
			<td><asp:Label ID="lblAmount" runat="server" /></td>
			<td><asp:TextBox ID="tbAmount" runat="server" MaxLength="9" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblNumberOfSNs" runat="server" /></td>
			<td><asp:DropDownList ID="ddlNumberOfSNs" runat="server" /></td>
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
				<asp:Image ID="imgSearch" runat="server" ImageUrl="pagecontent/img/search.png" AlternateText="?" onclick="LookupCustomer(CreateSerialnumber, 'hfCustomerResult', 'tbCustomer', false);" />
				<asp:Image ID="imgClearCustomer" runat="server" ImageUrl="pagecontent/img/delete.png" AlternateText="x" onclick="ClearCustomer('hfCustomerResult', 'tbCustomer');" /></td>
		</tr>
	</table>
	<div class="reqinfo"><span class="RequiredLabelBack">&nbsp;&nbsp;&nbsp;</span><asp:Label ID="lblReqInfo" runat="server" /></div>
	<div class="buttons">
		<asp:LinkButton ID="lbSave" runat="server" OnClick="lbSave_Click" CssClass="button" />
		<asp:LinkButton ID="lbCancel" runat="server" OnClick="lbCancel_Click" CausesValidation="false" CssClass="button" />
	</div>
	<div class="keys"><asp:Label ID="lblKeys" runat="server" /></div>
	<asp:HiddenField ID="hfRowCount" runat="server" />
	<asp:HiddenField ID="hfCustomerResult" runat="server" />
</asp:Content>
