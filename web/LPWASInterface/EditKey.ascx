<%@ Control Language="C#" AutoEventWireup="true" Inherits="LPWASInterface.LPWASEditKey" %>
<table class="form">
	<tr id="trLE1" runat="server"><td colspan="3"></td></tr>
	<tr><td colspan="3"><asp:Label ID="lblError" runat="server" CssClass="error" /></td></tr>
	<tr id="trLE2" runat="server"><td colspan="3"></td></tr>
	<tr>
		<td><asp:Label ID="lblKeytype" runat="server" /></td>
		<td><asp:Label ID="lblKeytypeTxt" runat="server" /></td>
		<td id="tdRS" runat="server" rowspan="11" valign="top">
			<asp:Label ID="lblNotice" runat="server" /><br />
			<asp:TextBox ID="tbNotice" runat="server" TextMode="MultiLine" Rows="8" Columns="40" /><br />
			<asp:Label ID="lblReseller" runat="server" /><br />
			<asp:TextBox ID="tbReseller" runat="server" MaxLength="255" />
		</td>
	</tr>
	<tr id="trPM" runat="server">
		<td><asp:Label ID="lblProjectname" runat="server" /></td>
		<td><asp:Label ID="lblProjectnameTxt" runat="server" /> &nbsp; <asp:Label ID="lblModuleId" runat="server" /> <asp:Label ID="lblModuleIdTxt" runat="server" /></td>
	</tr>
	<tr id="trK" runat="server">
		<td><asp:Label ID="lblTheKey" runat="server" /></td>
		<td><asp:Label ID="lblTheKeyTxt" runat="server" /></td>
	</tr>
	<tr>
		<td><asp:Label ID="lblTries" runat="server" /></td>
		<td><asp:Label ID="lblTriesTxt" runat="server" /></td>
	</tr>
	<tr>
		<td><asp:Label ID="lblMaxTries" runat="server" /></td>
		<td><asp:TextBox ID="tbMaxTries" runat="server" /></td>
	</tr>
	<tr>
		<td><asp:Label ID="lblCheckLicenceDays" runat="server" /></td>
		<td><asp:TextBox ID="tbCheckLicenceDays" runat="server" /></td>
	</tr>
	<tr>
		<td><asp:Label ID="lblIsLocked" runat="server" /></td>
		<td><asp:CheckBox ID="chkIsLocked" runat="server" /></td>
	</tr>
	<tr>
		<td><asp:Label ID="lblCancelCheck" runat="server" /></td>
		<td><asp:CheckBox ID="chkCancelCheckLic" runat="server" onclick="CancelLicenceCheck(this);" /></td>
	</tr>
	<tr>
		<td><asp:Label ID="lblCreated" runat="server" /></td>
		<td><asp:Label ID="lblCreatedTxt" runat="server" /> <asp:HyperLink ID="hlCreatedBy" runat="server" /></td>
	</tr>
	<tr>
		<td><asp:Label ID="lblModified" runat="server" /></td>
		<td><asp:Label ID="lblModifiedTxt" runat="server" /> <asp:HyperLink ID="hlModifiedBy" runat="server" /></td>
	</tr>
	<tr>
		<td><asp:Label ID="lblExternalGroup" runat="server" /></td>
		<td><asp:Label ID="lblExternalGroupTxt" runat="server" /> &nbsp; <asp:Label ID="lblExternalId" runat="server" /> <asp:Label ID="lblExternalIdTxt" runat="server" /></td>
	</tr>
	<tr>
		<td><asp:Label ID="lblCustomernameAct" runat="server" /></td>
		<td colspan="2"><asp:Label ID="lblCustomernameActTxt" runat="server" /><asp:HyperLink ID="hlCustomernameAct" runat="server" />
			<a href="javascript:void(0)" onclick="LookupCustomer(LPWASInterface.LPWASEditKey, 'hfCustomerResult', null, true);"><img src="pagecontent/img/search.png" alt="?" /></a>
			<asp:ImageButton ID="imgbtnClearCustomer" runat="server" ImageUrl="~/pagecontent/img/delete.png" AlternateText="x" OnClick="imgbtnClearCustomer_Click" /></td>
	</tr>
	<tr>
		<td><asp:Label ID="lblEmailAct" runat="server" /></td>
		<td colspan="2"><asp:HyperLink ID="hlEmailAct" runat="server" /></td>
	</tr>
</table>
<div class="buttons">
	<asp:LinkButton ID="lbSave" runat="server" OnClick="lbSave_Click" CssClass="button" />
	<asp:LinkButton ID="lbCancel" runat="server" OnClick="lbCancel_Click" CssClass="button" />
	<asp:Image ID="imgDelete" runat="server" ImageUrl="~/pagecontent/img/grid_column/key_delete.png" AlternateText="" />
	<asp:LinkButton ID="lbDelete" runat="server" OnClick="lbDelete_Click" OnClientClick="return confirm(document.getElementById(ClientIds['hfDeleteKeyQuestion']).value);" CssClass="button" />
</div>
<asp:HiddenField ID="hfCustomerResult" runat="server" />
<asp:HiddenField ID="hfDeleteKeyQuestion" runat="server" />
<script type="text/javascript">
	// "Cancel licence check" stands for -1 days.
	function CancelLicenceCheck(cb) {
		if (cb.checked)
			document.getElementById(ClientIds['tbCheckLicenceDays']).value = '-1';
	}
</script>
