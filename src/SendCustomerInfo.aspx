<%@ Page Language="C#" AutoEventWireup="true" CodeFile="SendCustomerInfo.aspx.cs" Inherits="SendCustomerInfo" %>
<!DOCTYPE html PUBLIC "-//W3C//DTD XHTML 1.0 Transitional//EN" "http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd">
<html xmlns="http://www.w3.org/1999/xhtml">
<head runat="server">
    <title>SendCustomerInfo</title>
</head>
<body>
    <form id="Form1" runat="server">
    </form>
</body>
</html>
