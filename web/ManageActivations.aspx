<%@ Page Language="C#" MasterPageFile="~/AS3.master" AutoEventWireup="true" Inherits="ManageActivations" %>
<%@ Register Assembly="AjaxControlToolkit" Namespace="AjaxControlToolkit" TagPrefix="ajaxToolkit" %>
<asp:Content ID="cHead" ContentPlaceHolderID="cphHead" runat="server">
	<script type="text/javascript">
		// Keeps the preview choice in the session (the box may sit inside a span that gets the click).
		function EnablePreView(el) {
			var cb = el.tagName == 'INPUT' ? el : el.getElementsByTagName('input')[0];
			ManageActivations.EnablePreView(cb.checked, function (res) { });
		}
	</script>
</asp:Content>
<asp:Content ID="cMain" ContentPlaceHolderID="cphMainPage" runat="server">
	<asp:Image ID="imgHeader" runat="server" ImageUrl="pagecontent/img/header.gif" CssClass="headerimage" AlternateText="" />
	<asp:Label ID="lblHeader" runat="server" CssClass="header1" />
	<asp:Label ID="lblError" runat="server" CssClass="error" />
	<div class="subheader"><asp:Label ID="lblSearchCreteriaHead" runat="server" /></div>
	<table class="form">
		<tr>
			<td><asp:Label ID="lblProjectname" runat="server" /></td>
			<td><asp:DropDownList ID="ddlProjects" runat="server" /></td>
			<td><asp:Label ID="lblEntrykey" runat="server" /></td>
			<td><asp:TextBox ID="tbEntrykey" runat="server" /></td>
			<td><asp:Label ID="lblCustomername" runat="server" /></td>
			<td><asp:TextBox ID="tbCustomername" runat="server" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblStartDate" runat="server" /></td>
			<td><asp:TextBox ID="tbStartDate" runat="server" />
				<ajaxToolkit:CalendarExtender ID="calStartDate" runat="server" TargetControlID="tbStartDate" /></td>
			<td><asp:Label ID="lblEndDate" runat="server" /></td>
			<td><asp:TextBox ID="tbEndDate" runat="server" />
				<ajaxToolkit:CalendarExtender ID="calEndDate" runat="server" TargetControlID="tbEndDate" /></td>
		</tr>
		<tr>
			<td><asp:Label ID="lblSearchField" runat="server" /></td>
			<td><asp:DropDownList ID="ddlSearchField" runat="server" /></td>
			<td><asp:Label ID="lblSearchCreteria" runat="server" /></td>
			<td><asp:DropDownList ID="ddlSearchCondition" runat="server" /></td>
			<td><asp:Label ID="lblSearchValue" runat="server" /></td>
			<td><asp:TextBox ID="TextBoxSearchValue" runat="server" /></td>
		</tr>
	</table>
	<div class="links">
		<asp:LinkButton ID="lbSearch" runat="server" OnClick="lbSearch_Click" />
		<asp:HyperLink ID="hlGenExport" runat="server" NavigateUrl="GenerateExport.aspx?type=view" Target="_blank" />
		<asp:LinkButton ID="lbGenerateReport" runat="server" OnClick="lbGenerateReport_Click" />
		<asp:CheckBox ID="chkPreView" runat="server" onclick="EnablePreView(this);" />
	</div>
	<div class="subheader"><asp:Label ID="lblGridHeader" runat="server" /></div>
	<table>
		<tr id="TRActivations" runat="server">
			<td><asp:GridView ID="gvActivations" runat="server" AllowSorting="true" OnSorting="gvActivations_Sorting" OnPageIndexChanging="gvActivations_PageIndexChanging" /></td>
		</tr>
		<tr id="TRRequests" runat="server">
			<td><asp:GridView ID="gvRequests" runat="server" AllowSorting="true" OnSorting="gvRequests_Sorting" OnPageIndexChanging="gvRequests_PageIndexChanging" /></td>
		</tr>
	</table>
</asp:Content>
