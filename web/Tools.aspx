<%@ Page Language="C#" MasterPageFile="~/AS3.master" AutoEventWireup="true" Inherits="Tools" %>
<asp:Content ID="cHead" ContentPlaceHolderID="cphHead" runat="server">
	<script type="text/javascript" src="pagecontent/js/tools.js"></script>
</asp:Content>
<asp:Content ID="cMain" ContentPlaceHolderID="cphMainPage" runat="server">
	<asp:Label ID="lblHeader" runat="server" CssClass="header1" />
	<asp:Label ID="lblError" runat="server" CssClass="error" />
	<table id="tblTools" runat="server" class="tools"></table>
	<asp:HiddenField ID="hfAction" runat="server" />
	<div id="InfoBoxPlaceholder" class="infobox"></div>
	<iframe name="ifCleanup" class="hidden"></iframe>
</asp:Content>
