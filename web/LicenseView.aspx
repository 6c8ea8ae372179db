<%@ Page Language="C#" MasterPageFile="~/AS3.master" AutoEventWireup="true" Inherits="LicenseView" %>
<%@ Register Assembly="AjaxControlToolkit" Namespace="AjaxControlToolkit" TagPrefix="ajaxToolkit" %>
<asp:Content ID="cHead" ContentPlaceHolderID="cphHead" runat="server">
	<script type="text/javascript" src="pagecontent/js/lookup.js"></script>
	<script type="text/javascript">
		// Grid delete icons: asks the question of hfQuestion, puts the id into hfId and posts back.
		function deleteAfterQuestion(hfQuestion, hfId, id, name, description) {
			var question = document.getElementById(ClientIds[hfQuestion]).value.replace('((3))', '(' + description + ')').replace('(2)', name);
			if (!confirm(question))
				return;
			document.getElementById(ClientIds[hfId]).value = id;
			document.forms[0].submit();
		}
		function deleteModule(idLicValueSet, idLicValueGroup, ModuleId, Desciption) {
			deleteAfterQuestion('hfDeleteModuleQuestion', 'hfIdModule', idLicValueGroup, ModuleId, Desciption);
		}
		function deleteData(idLicValueSet, idLicValueGroup, idLicValuePart, Parameter) {
			deleteAfterQuestion('hfDeleteDataQuestion', 'hfIdData', idLicValuePart, Parameter, '');
		}
		// Opens or closes the copy panel.
		function showCopy(show) {
			document.getElementById('divCopyLicense').style.display = show ? '' : 'none';
			return false;
		}
		// The key picked in the lookup goes into the copy panel's key box.
		function lookupCopyKey() {
			OpenLookup(LicenseView, 'key', function (value) {
				document.getElementById(ClientIds['tbCopyLicenseKey']).value = value.split('#')[0];
			});
		}
	</script>
</asp:Content>
<asp:Content ID="cMain" ContentPlaceHolderID="cphMainPage" runat="server">
	<asp:Label ID="lblHeader" runat="server" CssClass="header1" />
	<asp:Image ID="imgLicenseLocked" runat="server" ImageUrl="pagecontent/img/grid_column/lock_error.png" AlternateText="locked" Visible="false" />
	<div class="subheader"><asp:Label ID="lblInformation" runat="server" /></div>
	<asp:Label ID="lblError" runat="server" CssClass="error" />
	<asp:Label ID="lblInfo" runat="server" CssClass="info" />
	<div id="divActCust" runat="server">
		<asp:Label ID="lblKey" runat="server" /> <asp:HyperLink ID="hlKey" runat="server" />
		<asp:Label ID="lblLicCustomer" runat="server" /> <asp:HyperLink ID="hlLicCustomer" runat="server" /><asp:Label ID="lblLicCustomerTxt" runat="server" />
		<a href="javascript:void(0)" onclick="LookupCustomer(LicenseView, 'hfCustomerResult', null, true);"><img src="pagecontent/img/search.png" alt="?" /></a>
		<asp:ImageButton ID="imgbtnClearCustomer" runat="server" ImageUrl="pagecontent/img/delete.png" AlternateText="x" OnClick="imgbtnClearCustomer_Click" />
	</div>
	<ajaxToolkit:Accordion ID="accLicenseFile" runat="server">
		<Panes>
			<ajaxToolkit:AccordionPane ID="apBasicInfo" runat="server">
				<Header><div class="subheader"><asp:Label ID="lblHeaderBasicInfo" runat="server" /></div></Header>
				<Content>
					<table class="form">
						<tr><td><asp:Label ID="lblFileDescription" runat="server" /></td><td><asp:Label ID="lblFileDescriptionTxt" runat="server" /></td></tr>
						<tr><td><asp:Label ID="lblProjectname" runat="server" /></td><td><asp:TextBox ID="tbProjectname" runat="server" /></td></tr>
						<tr><td><asp:Label ID="lblCustomer" runat="server" /></td><td><asp:TextBox ID="tbCustomer" runat="server" /></td></tr>
						<tr><td><asp:Label ID="lblCopyProtection" runat="server" /></td><td><asp:DropDownList ID="ddlCopyProtection" runat="server" /></td></tr>
						<tr><td><asp:Label ID="lblInstCode" runat="server" /></td><td><asp:TextBox ID="tbInstCode" runat="server" /></td></tr>
						<tr><td><asp:Label ID="lblManufacturer" runat="server" /></td><td><asp:TextBox ID="tbManufacturer" runat="server" /></td></tr>
						<tr><td><asp:Label ID="lblLicenseControlMode" runat="server" /></td><td><asp:DropDownList ID="ddlLicenseControlMode" runat="server" /></td></tr>
						<tr><td><asp:Label ID="lblLicenseControlEnds" runat="server" /></td><td><asp:TextBox ID="tbLicenseControlEnds" runat="server" />
							<ajaxToolkit:CalendarExtender ID="ceLicenseControlEnds" runat="server" TargetControlID="tbLicenseControlEnds" /></td></tr>
						<tr><td><asp:Label ID="lblNextLicenseControl" runat="server" /></td><td><asp:TextBox ID="tbNextLicenseControl" runat="server" />
							<ajaxToolkit:CalendarExtender ID="ceNextLicenseControl" runat="server" TargetControlID="tbNextLicenseControl" /></td></tr>
						<tr><td><asp:Label ID="lblReseller" runat="server" /></td><td><asp:TextBox ID="tbReseller" runat="server" /></td></tr>
						<tr><td><asp:Label ID="lblVersion" runat="server" /></td><td><asp:TextBox ID="tbVersion" runat="server" /></td></tr>
					</table>
				</Content>
			</ajaxToolkit:AccordionPane>
			<ajaxToolkit:AccordionPane ID="apAdditionalInfo" runat="server">
				<Header><div class="subheader"><asp:Label ID="lblHeaderAdditionalInfo" runat="server" /></div></Header>
				<Content>
					<table class="form">
						<tr><td><asp:Label ID="lblManipulationRecognition" runat="server" /></td><td><asp:CheckBox ID="chkManipulationRecognition" runat="server" /></td></tr>
						<tr><td><asp:Label ID="lblModeOfManipulationRecognition" runat="server" /></td><td><asp:DropDownList ID="ddlModeOfManipulationRecognition" runat="server" /></td></tr>
						<tr><td><asp:Label ID="lblInternalFlagLicenseFile" runat="server" /></td><td><asp:TextBox ID="tbInternalFlagLicenseFile" runat="server" /></td></tr>
						<tr><td><asp:Label ID="lblAllowSetVal" runat="server" /></td><td><asp:CheckBox ID="chkAllowSetVal" runat="server" /></td></tr>
						<tr><td><asp:Label ID="lblActivationServerURL" runat="server" /></td><td><asp:TextBox ID="tbActivationServerURL" runat="server" /></td></tr>
						<tr><td><asp:Label ID="lblAllowURLChangings" runat="server" /></td><td><asp:CheckBox ID="chkAllowURLChangings" runat="server" /></td></tr>
						<tr><td><asp:Label ID="lblConcurrentUserStep" runat="server" /></td><td><asp:DropDownList ID="ddlConcurrentUserStep" runat="server" /></td></tr>
						<tr><td><asp:Label ID="lblCheckIntervall" runat="server" /></td><td><asp:TextBox ID="tbCheckIntervall" runat="server" /></td></tr>
						<tr><td><asp:Label ID="lblTolerancePercentage" runat="server" /></td><td><asp:TextBox ID="tbTolerancePercentage" runat="server" /></td></tr>
						<tr><td><asp:Label ID="lblSecurityLevel" runat="server" /></td><td><asp:TextBox ID="tbSecurityLevel" runat="server" /></td></tr>
						<tr><td><asp:Label ID="lblLicenseFileId" runat="server" /></td><td><asp:TextBox ID="tbLicenseFileId" runat="server" /></td></tr>
						<tr><td><asp:Label ID="lblLicenseFileVersion" runat="server" /></td><td><asp:TextBox ID="tbLicenseFileVersion" runat="server" /></td></tr>
						<tr><td><asp:Label ID="lblLicenseFileDate" runat="server" /></td><td><asp:TextBox ID="tbLicenseFileDate" runat="server" /></td></tr>
					</table>
				</Content>
			</ajaxToolkit:AccordionPane>
			<ajaxToolkit:AccordionPane ID="apModules" runat="server">
				<Header><div class="subheader"><asp:Label ID="lblHeaderModules" runat="server" />
					<asp:ImageButton ID="imgBtnAddModule" runat="server" ImageUrl="pagecontent/img/add.png" OnClick="imgBtnAddModule_Click" /></div></Header>
				<Content>
					<asp:GridView ID="gvModules" runat="server" AllowSorting="true" OnSorting="gvModules_Sorting" OnPageIndexChanging="gvModules_PageIndexChanging" />
				</Content>
			</ajaxToolkit:AccordionPane>
			<ajaxToolkit:AccordionPane ID="apData" runat="server">
				<Header><div class="subheader"><asp:Label ID="lblHeaderData" runat="server" />
					<asp:ImageButton ID="imgBtnAddData" runat="server" ImageUrl="pagecontent/img/add.png" OnClick="imgBtnAddData_Click" /></div></Header>
				<Content>
					<asp:GridView ID="gvData" runat="server" AllowSorting="true" OnSorting="gvData_Sorting" OnPageIndexChanging="gvData_PageIndexChanging" />
				</Content>
			</ajaxToolkit:AccordionPane>
		</Panes>
	</ajaxToolkit:Accordion>
	<div class="buttons">
		<asp:LinkButton ID="lbSave" runat="server" OnClick="lbSave_Click" CssClass="button" />
		<asp:LinkButton ID="lbCancel" runat="server" OnClick="lbCancel_Click" CssClass="button" />
		<asp:LinkButton ID="lbCopyLicense" runat="server" OnClientClick="return showCopy(true);" CssClass="button" />
		<asp:LinkButton ID="lbDeleteLicense" runat="server" OnClick="lbDeleteLicense_Click" OnClientClick="return confirm(document.getElementById(ClientIds['hfDeleteLicenseFileQuestion']).value);" CssClass="button" />
	</div>
	<div id="divCopyLicense" style="display: none">
		<a href="javascript:void(0)" onclick="lookupCopyKey();"><asp:Label ID="lblCopyInfo" runat="server" /></a><br />
		<asp:Label ID="lblCopyLicense" runat="server" Text="Key:" /> <asp:TextBox ID="tbCopyLicenseKey" runat="server" />
		<asp:LinkButton ID="lbDoCopyLicense" runat="server" OnClick="lbCopyLicense_Click" CssClass="button" />
		<asp:LinkButton ID="lbCancelCopy" runat="server" OnClientClick="return showCopy(false);" CssClass="button" />
	</div>
	<asp:HiddenField ID="hfIdLicValueSet" runat="server" />
	<asp:HiddenField ID="hfIdHistory" runat="server" />
	<asp:HiddenField ID="hfMainModuleId" runat="server" />
	<asp:HiddenField ID="hfIdModule" runat="server" />
	<asp:HiddenField ID="hfIdData" runat="server" />
	<asp:HiddenField ID="hfCustomerResult" runat="server" />
	<asp:HiddenField ID="hfDeleteModuleQuestion" runat="server" />
	<asp:HiddenField ID="hfDeleteDataQuestion" runat="server" />
	<asp:HiddenField ID="hfDeleteLicenseFileQuestion" runat="server" />
</asp:Content>
