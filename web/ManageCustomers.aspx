<%@ Page Language="C#" MasterPageFile="~/AS3.master" AutoEventWireup="true" Inherits="ManageCustomers" %>
<asp:Content ID="cMain" ContentPlaceHolderID="cphMainPage" runat="server">
	<asp:Label ID="lblHeader" runat="server" CssClass="header1" />
	<div class="subheader"><asp:Label ID="lblSubHeader" runat="server" /></div>
	<asp:Label ID="lblInformation" runat="server" CssClass="information" />
	<asp:Label ID="lblError" runat="server" CssClass="error" />
	<div class="links">
		<asp:TextBox ID="tbSearch" runat="server" />
		<asp:LinkButton ID="lbSearch" runat="server" OnClick="lbSearch_Click" />
		<asp:HyperLink ID="hlNewCustomer" runat="server" />
	</div>
	<asp:GridView ID="gvManageCustomers" runat="server" AllowSorting="true" OnSorting="gvManageCustomers_Sorting" OnPageIndexChanging="gvManageCustomers_PageIndexChanging" />
	<div class="links">
		<asp:TextBox ID="tbSearch2" runat="server" />
		<asp:LinkButton ID="lbSearch2" runat="server" OnClick="lbSearch_Click" />
		<asp:HyperLink ID="hlNewCustomer2" runat="server" />
	</div>
</asp:Content>
