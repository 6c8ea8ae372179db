<%@ Page Language="C#" MasterPageFile="~/AS3.master" AutoEventWireup="true" EnableEventValidation="false" Inherits="AddKey" %>
<asp:Content ID="cHead" ContentPlaceHolderID="cphHead" runat="server">
	<script type="text/javascript" src="pagecontent/js/lookup.js"></script>
	<script type="text/javascript" src="pagecontent/js/keys.js"></script>
	<script type="text/javascript">
		// The modules of the project chosen (for the key type chosen) come from the server's list.
		function ProjectChange() {
			var ddl = document.getElementById(ClientIds['ddlProjects']);
			var act = document.getElementById(ClientIds['ddlActivation']);
			AddKey.DetermineModules(ddl.value, act.value, function (res) {
				if (!res.error)
					FillList(res.value.split('|')[0], 'ddlModules', 'TRMod');
			});
		}
		function ModuleChange() {
			AddKey.ModuleChange(document.getElementById(ClientIds['ddlModules']).value, function (res) { });
		}
	</script>
</asp:Content>
<asp:Content ID="cMain" ContentPlaceHolderID="cphMainPage" runat="server">
	<asp:Image ID="imgHeader" runat="server" ImageUrl="pagecontent/img/header.gif" CssClass="headerimage" AlternateText="" />
	<asp:Label ID="lblHeader" runat="server" CssClass="header1" />
	<div class="subheader"><asp:Label ID="lblSubHeader" runat="server" /></div>
	<asp:Label ID="lblInformation" runat="server" CssClass="information" />
	<asp:Label ID="lblError" runat="server" CssClass="error" />
	<asp:RequiredFieldValidator ID="rfvEntryKey" runat="server" ControlToValidate="tbEntrykey" Display="Dynamic" CssClass="error" />
	<asp:RegularExpressionValidator ID="revMaxTries" runat="server" ControlToValidate="tbMaxTries" ValidationExpression="^\d*$" Display="Dynamic" CssClass="error" />
	<asp:RegularExpressionValidator ID="revCheckLicenceDays" runat="server" ControlToValidate="tbCheckLicenceDays" ValidationExpression="^\d*$" Display="Dynamic" CssClass="error" />
	<table id="tblAddKey" runat="server" class="form">
		<tr>
			<td id="TRProjectname" runat="server"><asp:Label ID="lblProjectname" runat="server" /></td>
			<td><asp:DropDownList ID="ddlProjects" runat="server" onchange="ProjectChange();" /></td>
		</tr>
		<tr>
			<td id="TRActivation" runat="server"><asp:Label ID="lblActivation" runat="server" /></td>
			<td><asp:DropDownList ID="ddlActivation" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlActivation_SelectedIndexChanged" /></td>
		</tr>
		<tr id="TRMod" runat="server">
			<td id="TRModuleID" runat="server"><asp:Label ID="lblModuleID" runat="server" /></td>
			<td><asp:DropDownList ID="ddlModules" runat="server" onchange="ModuleChange();" /></td>
		</tr>
		<tr>
			<td id="TREntryKey" runat="server"><asp:Label ID="lblEntrykey" runat="server" /></td>
			<td><asp:TextBox ID="tbEntrykey" runat="server" MaxLength="255" Width="300px" /></td>
		</tr>
		<tr>
			<td id="TRIsLocked" runat="server"><asp:Label ID="lblIsLocked" runat="server" /></td>
			<td><asp:CheckBox ID="chkIsLocked" runat="server" /></td>
		</tr>
		<tr>
			<td id="TRMaxTries" runat="server"><asp:Label ID="lblMaxTries" runat="server" /></td>
			<td><asp:TextBox ID="tbMaxTries" runat="server" MaxLength="9" /></td>
		</tr>
		<tr>
			<td id="TRCheckLicenceDays" runat="server"><asp:Label ID="lblCheckLicenceDays" runat="server" /></td>
			<td><asp:TextBox ID="tbCheckLicenceDays" runat="server" MaxLength="9" /></td>
		</tr>
		<tr>
			<td id="TRExternalGroup" runat="server"><asp:Label ID="lblExternalGroup" runat="server" /></td>
			<td><asp:TextBox ID="tbExternalGroup" runat="server" MaxLength="50" /></td>
		</tr>
		<tr>
			<td id="TRExternalID" runat="server"><asp:Label ID="lblExternalID" runat="server" /></td>
			<td><asp:TextBox ID="tbExternalID" runat="server" MaxLength="50" /></td>
		</tr>
		<tr>
			<td id="TRReseller" runat="server"><asp:Label ID="lblReseller" runat="server" /></td>
			<td><asp:TextBox ID="tbReseller" runat="server" MaxLength="255" /></td>
		</tr>
		<tr>
			<td id="TRNotice" runat="server"><asp:Label ID="lblNotice" runat="server" /></td>
			<%-- Mono writes the table's indent after the line break it puts into a text area --%>
			<td><% __output.Indent = 0; %><asp:TextBox ID="tbNotice" runat="server" TextMode="MultiLine" Rows="3" Width="300px" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblCustomer" runat="server" /></td>
			<td><asp:TextBox ID="tbCustomer" runat="server" ReadOnly="true" />
				<asp:Image ID="imgSearch" runat="server" ImageUrl="pagecontent/img/search.png" AlternateText="?" onclick="LookupCustomer(AddKey, 'hfCustomerResult', 'tbCustomer', false);" />
				<asp:Image ID="imgClearCustomer" runat="server" ImageUrl="pagecontent/img/delete.png" AlternateText="x" onclick="ClearCustomer('hfCustomerResult', 'tbCustomer');" /></td>
		</tr>
	</table>
	<div class="reqinfo"><span class="RequiredLabelBack">&nbsp;&nbsp;&nbsp;</span><asp:Label ID="lblReqInfo" runat="server" /></div>
	<div class="buttons">
		<asp:LinkButton ID="lbSave" runat="server" OnClick="lbSave_Click" CssClass="button" />
		<asp:LinkButton ID="lbSaveAndShow" runat="server" OnClick="lbSaveAndShow_Click" CssClass="button" />
		<asp:LinkButton ID="lbCancel" runat="server" OnClick="lbCancel_Click" CausesValidation="false" CssClass="button" />
	</div>
	<asp:HiddenField ID="hfCustomerResult" runat="server" />
</asp:Content>
