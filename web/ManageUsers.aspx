<%@ Page Language="C#" MasterPageFile="~/AS3.master" AutoEventWireup="true" Inherits="ManageUsers" %>
<asp:Content ID="cMain" ContentPlaceHolderID="cphMainPage" runat="server">
	<asp:Image ID="imgHeader" runat="server" ImageUrl="pagecontent/img/header.gif" CssClass="headerimage" AlternateText="" />
	<asp:Label ID="lblHeader" runat="server" CssClass="header1" />
	<div class="subheader"><asp:Label ID="lblSubHeader" runat="server" /></div>
	<asp:Label ID="lblInformation" runat="server" CssClass="information" />
	<asp:Label ID="lblError" runat="server" CssClass="error" />
	<div class="links"><asp:HyperLink ID="hlNewUser" runat="server" /></div>
	<asp:GridView ID="gvManageUsers" runat="server" AllowSorting="true"
		OnPageIndexChanging="GridViewManageUsers_PageIndexChanging" OnSorting="GridViewManageUsers_Sorting" />
	<div class="links"><asp:HyperLink ID="hlNewUser2" runat="server" /></div>
</asp:Content>
