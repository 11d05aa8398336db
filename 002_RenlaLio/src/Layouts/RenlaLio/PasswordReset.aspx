<%@ Assembly Name="RenlaLio" %>
<%@ Page Language="C#" AutoEventWireup="true" Inherits="RenlaLio.Layouts.RenlaLio.PasswordReset" %>
<%@ Register Tagprefix="RenlaLio" Namespace="RenlaLio.RenlaLio" Assembly="RenlaLio" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title><asp:Literal ID="LiteralPageTitle" runat="server" /></title>
</head>
<body>
    <form id="form1" runat="server">
        <h1 class="pr-header"><asp:Literal ID="LiteralPageHeader" runat="server" /></h1>
        <div class="pr-page">
            <RenlaLio:PasswordResetWebPart ID="PasswordReset1" runat="server" />
        </div>
    </form>
</body>
</html>
