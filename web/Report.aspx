<%@ Page Language="C#" MasterPageFile="~/AS3.master" AutoEventWireup="true" Inherits="Report" %>
<%@ Register Assembly="AjaxControlToolkit" Namespace="AjaxControlToolkit" TagPrefix="ajaxToolkit" %>
<asp:Content ID="cMain" ContentPlaceHolderID="cphMainPage" runat="server">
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
		<asp:Button ID="ButtonSearch" runat="server" OnClick="ButtonSearch_Click" CssClass="hidden" />
		<asp:LinkButton ID="lbSearch" runat="server" OnClick="lbSearch_Click" />
		<asp:HyperLink ID="hlGenExport" runat="server" NavigateUrl="GenerateExport.aspx?type=report" Target="_blank" />
		<asp:LinkButton ID="lbGenerateReport" runat="server" OnClick="lbGenerateReport_Click" />
	</div>
	<div class="subheader"><asp:Label ID="lblGridHeader" runat="server" /></div>
	<asp:GridView ID="gvReports" runat="server" AllowSorting="true" OnSorting="gvReports_Sorting" OnPageIndexChanging="gvReports_PageIndexChanging" />
	<asp:HiddenField ID="hfReportId" runat="server" />
	<div id="InfoBoxPlaceholder" class="infobox"></div>
</asp:Content>
