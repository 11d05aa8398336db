<%@ Assembly Name="RenlaLio" %>
<%@ Page Language="C#" AutoEventWireup="true" Inherits="Jaldevex.PasswordResetPL.Layouts.Jaldevex.PasswordResetPL.ProductLicense" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Product License</title>
    <link rel="stylesheet" type="text/css" href="/_layouts/RenlaLio/passwordreset.css" />
    <script type="text/javascript">
        var SP = window.SP || {};
        SP.SOD = SP.SOD || {};
        SP.SOD.executeOrDelayUntilScriptLoaded = function (f) { f(); };

        function ShowDialog(url) {
            window.open(url, '_blank', 'width=800,height=600,resizable=yes,scrollbars=yes');
        }

        function message(code) {
            if (code == 'Activated') {
                alert('The license key has been activated.');
            } else if (code == 'AlreadyActivated') {
                alert('This license key is already activated.');
            } else if (code == 'NotRegistered') {
                alert('The license key is not valid for this product.');
            }
        }
    </script>
</head>
<body>
    <form id="form1" runat="server">
        <asp:ScriptManager ID="ScriptManager1" runat="server" />
        <h1 class="pr-header">Product License</h1>
        <table class="pr-table">
            <tr><td class="pr-label">Product Name:</td><td><asp:Label ID="lblProductName" runat="server" /></td></tr>
            <tr><td class="pr-label">Version:</td><td><asp:Label ID="lblVersion" runat="server" /></td></tr>
            <tr><td class="pr-label">Description:</td><td><asp:Label ID="lblDescription" runat="server" /></td></tr>
        </table>
        <asp:Label ID="lblStatus" runat="server" />
        <asp:UpdatePanel ID="UpdatePanel1" runat="server">
            <ContentTemplate>
                <h2>Farm License</h2>
                <asp:GridView ID="gvFarm" runat="server" EmptyDataText="No farm license." />
                <h2>Server Licenses</h2>
                <asp:GridView ID="gvServers" runat="server" EmptyDataText="No server license." />
                <h2>Site Collection Licenses</h2>
                <asp:GridView ID="gvSiteCollections" runat="server" EmptyDataText="No site collection license." OnRowDataBound="gvSiteCollections_RowDataBound" />
                <h2>Activate License</h2>
                <table class="pr-table">
                    <tr>
                        <td class="pr-label">License Type:</td>
                        <td>
                            <asp:DropDownList ID="ddlLicenseType" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlLicenseType_SelectedIndexChanged">
                                <asp:ListItem>Farm</asp:ListItem>
                                <asp:ListItem>Server</asp:ListItem>
                                <asp:ListItem>Site Collection</asp:ListItem>
                            </asp:DropDownList>
                            <asp:HyperLink ID="link" runat="server" Text="License details" />
                        </td>
                    </tr>
                </table>
                <table id="tblSitecollections" runat="server" class="pr-table">
                    <tr>
                        <td class="pr-label">Web Application:</td>
                        <td><asp:DropDownList ID="ddlWebApplication" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlWebApplication_SelectedIndexChanged" /></td>
                    </tr>
                    <tr>
                        <td class="pr-label">Site Collection:</td>
                        <td>
                            <asp:DropDownList ID="ddlSiteCollection" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlSiteCollection_SelectedIndexChanged" />
                            <asp:HyperLink ID="link1" runat="server" Text="License details" />
                        </td>
                    </tr>
                </table>
                <table class="pr-table">
                    <tr>
                        <td class="pr-label">License Key:</td>
                        <td><asp:TextBox ID="txtLicenseKey" runat="server" TextMode="MultiLine" Rows="4" Columns="60" /></td>
                    </tr>
                    <tr>
                        <td></td>
                        <td>
                            <asp:Button ID="btnActivate" runat="server" Text="Activate" OnClick="btnActivate_Click" />
                            <asp:Label ID="Label1" runat="server" />
                        </td>
                    </tr>
                </table>
            </ContentTemplate>
            <Triggers>
                <asp:PostBackTrigger ControlID="btnActivate" />
            </Triggers>
        </asp:UpdatePanel>
    </form>
</body>
</html>
