<%@ Page Language="C#" ValidateRequest="false" %>
<%@ Import Namespace="Microsoft.SharePoint.WebControls" %>
<script runat="server">
    // SharePoint's picker dialog page (/_layouts/Picker.aspx): hosts the dialog that
    // PickerDialogType names; the dialog's controls read the CustomProperty parameter.
    void Page_Init(object sender, EventArgs e)
    {
        Type type = Type.GetType(Request.QueryString["PickerDialogType"], true);
        if (!typeof(PickerDialog).IsAssignableFrom(type))
        {
            throw new HttpException(400, "Not a picker dialog.");
        }
        dialog.Controls.Add((Control)Activator.CreateInstance(type));
    }
</script>
<html>
<head runat="server"><title>Choose an item</title></head>
<body>
    <form id="form" runat="server">
        <asp:PlaceHolder ID="dialog" runat="server" />
    </form>
</body>
</html>
