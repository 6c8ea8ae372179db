<%@ Control Language="C#" AutoEventWireup="true" Inherits="LPWASInterface.LPWASHeader" %>
<div class="header">
	<asp:Image ID="imgLPLogo" runat="server" ImageUrl="../pagecontent/img/lplogo.gif" CssClass="productlogo" AlternateText="" />
	<asp:Image ID="imgMMELogo" runat="server" ImageUrl="../pagecontent/img/mmelogo.gif" CssClass="productlogo" AlternateText="" />
	<div class="headtitle">
		<asp:Label ID="lblMainHead" runat="server" CssClass="mainhead" /><br />
		<asp:Label ID="lblSubHead" runat="server" CssClass="subhead" />
	</div>
	<asp:LinkButton ID="lbLogout" runat="server" OnClick="Logout_Click" CausesValidation="false" CssClass="logout">Log out</asp:LinkButton>
	<asp:Image ID="imgCompanyLogo" runat="server" Visible="false" CssClass="companylogo" AlternateText="" />
</div>
