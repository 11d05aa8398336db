<%@ Page Language="C#" %>
<%@ Import Namespace="System.Collections.Generic" %>
<%@ Import Namespace="Microsoft.SharePoint" %>
<%@ Import Namespace="Microsoft.SharePoint.WebControls" %>
<%@ Import Namespace="RenlaLio.Layouts.RenlaLio" %>
<script runat="server">
    // A list's new-item form, as SharePoint shows it for the library's lookup columns: a lookup
    // list (Cities) and a list of trips whose columns are CommonLookupFields, made once in the
    // stand-in farm. Each column is edited by one of the library's field controls; Save stores the
    // item and the page shows it (?ID=n).
    static readonly object SampleLock = new object();
    SPList trips;
    List<BaseFieldControl> controls = new List<BaseFieldControl>();

    static SPList SampleLists(SPWeb web)
    {
        lock (SampleLock)
        {
            SPList list = web.Lists.TryGetList("Trips");
            if (list != null)
            {
                return list;
            }
            SPList cities = web.Lists[web.Lists.Add("Cities", "", SPListTemplateType.GenericList)];
            foreach (string name in new[] { "Oslo", "Paris", "Rome", "New York", "Berlin" })
            {
                SPListItem city = cities.Items.Add();
                city["Title"] = name;
                city.Update();
            }
            list = web.Lists[web.Lists.Add("Trips", "", SPListTemplateType.GenericList)];
            AddLookup(list, new CommonLookupField(list.Fields, "CommonLookup", "City"), cities, false, "LookupEditItem");
            AddLookup(list, new CommonLookupField(list.Fields, "CommonLookup", "Stops"), cities, true, null);
            AddLookup(list, new CommonLookupField(list.Fields, "CommonLookup", "Destination"), cities, false, "UsePickerDialog");
            // A plain lookup column, for the column conversion on the field-edit page.
            AddLookup(list, new SPFieldLookup(list.Fields, "Lookup", "Home town"), cities, false, null);
            return list;
        }
    }

    static void AddLookup(SPList list, SPFieldLookup field, SPList lookupList, bool multiple, string option)
    {
        field.LookupList = lookupList.ID.ToString("B");
        field.AllowMultipleValues = multiple;
        if (option != null)
        {
            field.SetCustomProperty(option, true);
        }
        list.Fields.Add(field);
    }

    void Page_Init(object sender, EventArgs e)
    {
        trips = SampleLists(SPContext.Current.Web);
        Add(new CommonLookupFieldControl(), "City");
        Add(new CommonMultipleLookupFieldControl(), "Stops");
        Add(new CommonLookupFieldWithPicker(), "Destination");
    }

    void Add(BaseFieldControl control, string title)
    {
        control.ID = title;
        control.Field = trips.Fields[title];
        control.ControlMode = SPControlMode.New;
        fields.Controls.Add(new LiteralControl("<p><b>" + title + "</b> "));
        fields.Controls.Add(control);
        fields.Controls.Add(new LiteralControl("</p>"));
        controls.Add(control);
    }

    void Page_Load(object sender, EventArgs e)
    {
        int id;
        if (int.TryParse(Request.QueryString["ID"], out id))
        {
            SPListItem item = trips.GetItemById(id);
            saved.Text = "<h3>Saved item " + id + ": " + HttpUtility.HtmlEncode(item["Title"]) + "</h3>";
            foreach (BaseFieldControl control in controls)
            {
                saved.Text += "<p>" + control.Field.Title + ": <span class=\"saved\">"
                    + HttpUtility.HtmlEncode(control.Field.GetFieldValueAsText(item[control.Field.Id])) + "</span></p>";
            }
        }
        fieldLinks.Text = "Column settings:";
        foreach (SPField field in trips.Fields)
        {
            if (field is SPFieldLookup && !field.ReadOnlyField)
            {
                fieldLinks.Text += string.Format(" <a href=\"/_layouts/FldEditEx.aspx?List={0}&amp;Field={1}\">{2}</a>",
                    trips.ID, field.InternalName, HttpUtility.HtmlEncode(field.Title));
            }
        }
        fieldLinks.Text += string.Format(" <a href=\"/_layouts/FldEditEx.aspx?List={0}\">Convert a column</a>", trips.ID);
    }

    void Save_Click(object sender, EventArgs e)
    {
        Validate();
        if (!IsValid)
        {
            return;
        }
        SPListItem item = trips.Items.Add();
        item["Title"] = title.Text;
        foreach (BaseFieldControl control in controls)
        {
            item[control.Field.Id] = control.Value;
        }
        item.Update();
        Response.Redirect("ItemForm.aspx?ID=" + item.ID);
    }
</script>
<html>
<head runat="server"><title>Trips: new item</title></head>
<body>
    <asp:Literal ID="saved" runat="server" />
    <form id="form" runat="server">
        <h3>New trip</h3>
        <p><b>Title</b> <asp:TextBox ID="title" runat="server" /></p>
        <asp:PlaceHolder ID="fields" runat="server" />
        <p><asp:Button ID="save" Text="Save" OnClick="Save_Click" runat="server" /></p>
    </form>
    <p><asp:Literal ID="fieldLinks" runat="server" /></p>
</body>
</html>
