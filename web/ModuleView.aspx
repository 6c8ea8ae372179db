<%@ Page Language="C#" MasterPageFile="~/AS3.master" AutoEventWireup="true" Inherits="ModuleView" %>
<%@ Register Assembly="AjaxControlToolkit" Namespace="AjaxControlToolkit" TagPrefix="ajaxToolkit" %>
<asp:Content ID="cHead" ContentPlaceHolderID="cphHead" runat="server">
	<script type="text/javascript">
		// A new module was chosen: name and type come from the project, and flag modules get the
		// yes/no list instead of the number of licences ("name#_#type#_#yn|std#_#label").
		function moduleChanged() {
			var ddl = document.getElementById(ClientIds['ddlModuleId']);
			ModuleView.ModuleChanged(document.getElementById(ClientIds['hfProjectname']).value, ddl.value, function (res) {
				if (res.error || !res.value)
					return;
				var parts = res.value.split('#_#');
				document.getElementById(ClientIds['tbModuleName']).value = parts[0];
				document.getElementById(ClientIds['tbModuleType']).value = parts[1];
				document.getElementById(ClientIds['ddlValue']).style.display = parts[2] == 'yn' ? '' : 'none';
				document.getElementById(ClientIds['tbNumberOfLicenses']).style.display = parts[2] == 'yn' ? 'none' : '';
				document.getElementById(ClientIds['lblNumberOfLicenses']).innerHTML = parts[3];
			});
		}
	</script>
</asp:Content>
<asp:Content ID="cMain" ContentPlaceHolderID="cphMainPage" runat="server">
	<asp:Image ID="imgHeader" runat="server" ImageUrl="pagecontent/img/header.gif" AlternateText="" />
	<asp:Label ID="lblHeader" runat="server" CssClass="header1" />
	<div class="subheader"><asp:Label ID="lblInformation" runat="server" /></div>
	<asp:Label ID="lblError" runat="server" CssClass="error" />
	<asp:Label ID="lblInfo" runat="server" CssClass="info" />
	<table id="tblMV" runat="server" class="form">
		<tr><td><asp:Label ID="lblModuleId" runat="server" /></td><td><asp:DropDownList ID="ddlModuleId" runat="server" onchange="moduleChanged();" /></td></tr>
		<tr><td><asp:Label ID="lblModuleName" runat="server" /></td><td><asp:TextBox ID="tbModuleName" runat="server" /></td></tr>
		<tr><td><asp:Label ID="lblNumberOfLicenses" runat="server" /></td><td><asp:TextBox ID="tbNumberOfLicenses" runat="server" /><asp:DropDownList ID="ddlValue" runat="server" /></td></tr>
		<tr><td><asp:Label ID="lblModuleType" runat="server" /></td><td><asp:TextBox ID="tbModuleType" runat="server" /></td></tr>
		<tr><td><asp:Label ID="lblValidUntilDay" runat="server" /></td><td><asp:TextBox ID="tbValidUntilDay" runat="server" />
			<ajaxToolkit:CalendarExtender ID="ceValidUntilDay" runat="server" TargetControlID="tbValidUntilDay" /></td></tr>
		<tr><td><asp:Label ID="lblValidUntil" runat="server" /></td><td><asp:TextBox ID="tbValidUntil" runat="server" /></td></tr>
		<tr><td><asp:Label ID="lblDemo" runat="server" /></td><td><asp:CheckBox ID="chkDemo" runat="server" /></td></tr>
		<tr><td><asp:Label ID="lblInternalFlag" runat="server" /></td><td><asp:TextBox ID="tbInternalFlag" runat="server" /></td></tr>
		<tr><td><asp:Label ID="lblActivationState" runat="server" /></td><td><asp:DropDownList ID="ddlActivationState" runat="server" /></td></tr>
	</table>
	<div class="buttons">
		<asp:LinkButton ID="lbSave" runat="server" OnClick="lbSave_Click" CssClass="button" />
		<asp:LinkButton ID="lbCancel" runat="server" OnClick="lbCancel_Click" CssClass="button" />
	</div>
	<asp:HiddenField ID="hfIdLicValueGroup" runat="server" />
	<asp:HiddenField ID="hfIdLicValueSet" runat="server" />
	<asp:HiddenField ID="hfProjectname" runat="server" />
</asp:Content>
