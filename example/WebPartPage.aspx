<%@ Assembly Name="RenlaLio" %>
<%@ Page Language="C#" %>
<%@ Register Tagprefix="RenlaLio" Namespace="RenlaLio.RenlaLio" Assembly="RenlaLio" %>
<%@ Import Namespace="System.Collections.Generic" %>
<%@ Import Namespace="System.Reflection" %>
<%@ Import Namespace="System.Web.UI.WebControls.WebParts" %>
<%@ Import Namespace="Microsoft.SharePoint" %>
<%@ Import Namespace="Microsoft.SharePoint.WebPartPages" %>
<script runat="server">
    // What SharePoint does for a web part page: it gives the web part its personalised properties
    // (kept here in the web's property bag of the SharePoint stand-in, per page and web part), and in
    // edit mode (?edit=1) its tool pane shows the part's GetToolParts(); OK and Apply call ApplyChanges()
    // and store the properties again, OK leaves edit mode.
    ToolPart[] _toolParts;

    IEnumerable<PropertyInfo> Personalized()
    {
        foreach (PropertyInfo property in PasswordReset1.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
        {
            if (property.IsDefined(typeof(PersonalizableAttribute), true))
            {
                yield return property;
            }
        }
    }

    string Key(PropertyInfo property)
    {
        return "WebPart:" + AppRelativeVirtualPath + "/" + PasswordReset1.ID + "/" + property.Name;
    }

    protected override void OnInit(EventArgs e)
    {
        base.OnInit(e);
        SPWeb web = SPContext.Current.Web;
        foreach (PropertyInfo property in Personalized())
        {
            if (web.AllProperties.ContainsKey(Key(property)))
            {
                property.SetValue(PasswordReset1, web.AllProperties[Key(property)], null);
            }
        }
        EditMode.Visible = Request.QueryString["edit"] == "1";
        EditLink.Visible = !EditMode.Visible;
        if (EditMode.Visible)
        {
            _toolParts = PasswordReset1.GetToolParts();
            for (int i = 0; i < _toolParts.Length; i++)
            {
                _toolParts[i].ID = "ToolPart" + i;
                _toolParts[i].WebPartToEdit = PasswordReset1;
                ToolPane.Controls.Add(_toolParts[i]);
            }
        }
    }

    void ApplyClick(object sender, EventArgs e)
    {
        try
        {
            foreach (ToolPart toolPart in _toolParts)
            {
                toolPart.ApplyChanges();
            }
        }
        catch (WebPartPageUserException ex)
        {
            ToolPaneError.Text = HttpUtility.HtmlEncode(ex.Message);
            return;
        }
        SPWeb web = SPContext.Current.Web;
        foreach (PropertyInfo property in Personalized())
        {
            web.AllProperties[Key(property)] = property.GetValue(PasswordReset1, null);
        }
        web.Update();
        if (sender == OkButton)
        {
            Response.Redirect(Request.Path);
        }
    }
</script>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Web part page</title>
</head>
<body>
    <form id="form1" runat="server">
        <asp:HyperLink ID="EditLink" runat="server" NavigateUrl="?edit=1" Text="Edit Web Part" />
        <table>
            <tr>
                <td style="vertical-align:top">
                    <RenlaLio:PasswordResetWebPart ID="PasswordReset1" runat="server" />
                    <RenlaLio:RenlaLio ID="ObsoleteWebPart" runat="server" />
                </td>
                <td id="EditMode" runat="server" style="vertical-align:top">
                    <asp:Literal ID="ToolPaneError" runat="server" />
                    <asp:PlaceHolder ID="ToolPane" runat="server" />
                    <asp:Button ID="OkButton" runat="server" Text="OK" OnClick="ApplyClick" />
                    <asp:Button ID="ApplyButton" runat="server" Text="Apply" OnClick="ApplyClick" />
                </td>
            </tr>
        </table>
    </form>
</body>
</html>
