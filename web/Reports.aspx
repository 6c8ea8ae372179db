<%@ Page Language="C#" MasterPageFile="~/AS3.master" AutoEventWireup="true" Inherits="Reports" %>
<asp:Content ID="cMain" ContentPlaceHolderID="cphMainPage" runat="server">
	<asp:Image ID="imgHeader" runat="server" ImageUrl="pagecontent/img/header.gif" CssClass="headerimage" AlternateText="" />
	<asp:Label ID="lblHeader" runat="server" CssClass="header1" />
	<asp:Label ID="lblError" runat="server" CssClass="error" />
	<div class="links">
		<asp:DropDownList ID="ddlProjects" runat="server" onchange="Reports.SetProjectName(this.value, function (res) { })" />
	</div>
	<table id="tblReports" runat="server" class="tools"></table>
	<div class="links">
		<asp:Label ID="Label2Help" runat="server" />
		<asp:HyperLink ID="HyperLink2Help" runat="server" Target="_blank" />
	</div>
</asp:Content>
