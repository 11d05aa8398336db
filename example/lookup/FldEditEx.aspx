<%@ Page Language="C#" %>
<%@ Import Namespace="Microsoft.SharePoint" %>
<%@ Import Namespace="RenlaLio.Layouts.RenlaLio" %>
<%@ Register TagPrefix="rl" TagName="Relationships" Src="~/_layouts/RenlaLio/CommonLookupRelationshipsEditor.ascx" %>
<script runat="server">
    // SharePoint's field-edit page (/_layouts/FldEditEx.aspx?List=...&Field=...): the lookup
    // relationship settings (CommonLookupRelationshipsEditor) and the column conversion
    // (FieldConverter), each writing the column's schema, which the page shows. Without Field the
    // converter offers the list's columns to convert.
    SPList list;
    SPField field;

    // The smallest concrete helper: converts a column to the library's lookup type and back.
    class LookupConverter : ConvertFieldHelper
    {
        public LookupConverter(SPField field, SPList list) : base(field, list)
        {
        }

        protected override string GetNewFieldCysaRixType(SPField field) { return "CommonLookup"; }
        protected override string GetNewFieldCustomType(SPField field) { return "Lookup"; }
        protected override string Convert_ListColumns_SelectColumn { get { return "(Select a column)"; } }
        protected override string ConvertFrom_ButtonText { get { return "Convert"; } }
        protected override string ConvertFrom_ConfirmMessage { get { return "Convert the column?"; } }
        protected override string ConvertFrom_FormControlTitle { get { return "Column"; } }
        protected override string ConvertFrom_FormSectionDescription { get { return "Convert a column to a common lookup column."; } }
        protected override string ConvertFrom_FormSectionTitle { get { return "Convert a column"; } }
        protected override string ConvertTo_ButtonText { get { return "Convert back"; } }
        protected override string ConvertTo_ConfirmMessage { get { return "Convert the column back to a lookup column?"; } }
        protected override string ConvertTo_FormControlTitle { get { return "Column"; } }
        protected override string ConvertTo_FormSectionDescription { get { return "Convert this column back to a lookup column."; } }
        protected override string ConvertTo_FormSectionTitle { get { return "Convert back"; } }
    }

    void Page_Init(object sender, EventArgs e)
    {
        list = SPContext.Current.List;
        string name = Request.QueryString["Field"];
        field = string.IsNullOrEmpty(name) ? null : list.Fields.GetFieldByInternalName(name);
        // FieldConverter is internal to the library: made by reflection, as a host's page would load it.
        Type converterType = typeof(ConvertFieldHelper).Assembly.GetType("RenlaLio.Layouts.RenlaLio.FieldConverter");
        Control control = (Control)Activator.CreateInstance(converterType, new LookupConverter(field, list));
        control.ID = "fieldConverter";
        converter.Controls.Add(control);
        relationships.Visible = ok.Visible = field is SPFieldLookup;
    }

    void Page_Load(object sender, EventArgs e)
    {
        if (field is SPFieldLookup)
        {
            relationships.InitializeWithField((SPFieldLookup)field, "", false);
        }
    }

    void Ok_Click(object sender, EventArgs e)
    {
        relationships.OnSaveChange((SPFieldLookup)field);
        field.Update();
    }

    void Page_PreRender(object sender, EventArgs e)
    {
        schema.Text = field == null ? "" : "<pre class=\"schema\">" + HttpUtility.HtmlEncode(field.SchemaXml) + "</pre>";
    }
</script>
<html>
<head runat="server"><title>Change column</title></head>
<body>
    <form id="form" runat="server">
        <h3><%= HttpUtility.HtmlEncode(list.Title) %><%= field == null ? "" : ": " + HttpUtility.HtmlEncode(field.Title) %></h3>
        <rl:Relationships ID="relationships" runat="server" />
        <p><asp:Button ID="ok" Text="OK" OnClick="Ok_Click" runat="server" /></p>
        <asp:PlaceHolder ID="converter" runat="server" />
        <asp:Literal ID="schema" runat="server" />
        <p><a href="/lookup/ItemForm.aspx">Back to the form</a></p>
    </form>
</body>
</html>
