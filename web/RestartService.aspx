<%@ Page Language="C#" MasterPageFile="~/AS3.master" AutoEventWireup="true" Inherits="RestartService" %>
<asp:Content ID="cMain" ContentPlaceHolderID="cphMainPage" runat="server">
	<asp:Image ID="imgHeader" runat="server" ImageUrl="pagecontent/img/header.gif" CssClass="headerimage" AlternateText="" />
	<asp:Label ID="lblHeader" runat="server" CssClass="header1" />
	<asp:Label ID="lblInformation" runat="server" CssClass="information" />
	<div class="buttons">
		<asp:Button ID="btnRestart" runat="server" OnClick="btnRestart_Click" CssClass="button" />
	</div>
</asp:Content>
