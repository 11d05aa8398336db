// Stand-in for SharePoint's server object model: field controls (BaseFieldControl, LookupField,
// MultipleLookupField), the entity editor with its picker dialog, query and result controls, and
// the grouped item picker, as plain ASP.NET composite controls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Globalization;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Microsoft.SharePoint.WebControls
{
    public enum SPControlMode
    {
        Invalid = 0, Display = 1, Edit = 2, New = 3
    }

    public partial class SPControl : Control
    {
        /// <summary>The web of the request's SharePoint context.</summary>
        public static SPWeb GetContextWeb(HttpContext context)
        {
            // The context argument is ignored, so the web always comes from SPContext.Current,
            // whereas SharePoint takes the web from the context passed in.
            return SPContext.Current.Web;
        }
    }

    public partial class UnsecuredLayoutsPageBase
    {
        /// <summary>The fields ordered by display name in the culture's order.</summary>
        public static ArrayList SortFields(SPFieldCollection fields, CultureInfo culture)
        {
            List<SPField> sorted = new List<SPField>();
            foreach (SPField field in fields)
            {
                sorted.Add(field);
            }
            sorted.Sort((a, b) => string.Compare(a.Title, b.Title, true, culture));
            return new ArrayList(sorted);
        }
    }

    /// <summary>
    /// A control that shows or edits one field of a list item. Field comes from FieldName and
    /// ListId (or the context's list) unless set; it registers as a page validator.
    /// </summary>
    public partial class BaseFieldControl : CompositeControl, IValidator
    {
        private SPField _field;
        private object _value;
        private bool _isValid = true;

        public string FieldName { get; set; }

        public Guid ListId { get; set; }

        public SPField Field
        {
            get
            {
                if (_field == null && !string.IsNullOrEmpty(FieldName))
                {
                    SPList list = ListId == Guid.Empty ? SPContext.Current.List : SPContext.Current.Web.Lists[ListId];
                    _field = list == null ? null : list.Fields.GetFieldByInternalName(FieldName);
                }
                return _field;
            }
            set { _field = value; }
        }

        public SPControlMode ControlMode { get; set; }

        public bool IsValid
        {
            get { return _isValid; }
            set { _isValid = value; }
        }

        public string ErrorMessage { get; set; }

        public virtual object Value
        {
            get { return _value; }
            set { _value = value; }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            if (Page != null)
            {
                Page.Validators.Add(this);
            }
        }

        protected override void CreateChildControls()
        {
            Controls.Clear();
        }

        /// <summary>A required field with no value is invalid, except in display mode.</summary>
        public virtual void Validate()
        {
            if (ControlMode == SPControlMode.Display || !IsValid || Field == null || !Field.Required)
            {
                return;
            }
            object value = Value;
            if (value == null || value.ToString().Length == 0)
            {
                ErrorMessage = SPResource.GetString("MissingRequiredField", new object[0]);
                IsValid = false;
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
            if (!IsValid && !string.IsNullOrEmpty(ErrorMessage))
            {
                writer.Write("<br/><span class=\"ms-formvalidation\">" + HttpUtility.HtmlEncode(ErrorMessage) + "</span>");
            }
        }

        /// <summary>Id and text of each item of the lookup field's list, in the columns ValueField and TextField.</summary>
        internal DataView LookupData()
        {
            DataTable table = new DataTable();
            table.Columns.Add("ValueField", typeof(int));
            table.Columns.Add("TextField", typeof(string));
            SPFieldLookup lookup = (SPFieldLookup)Field;
            SPWeb web = SPContext.Current.Web;
            if (web.ID != lookup.LookupWebId)
            {
                web = web.Site.OpenWeb(lookup.LookupWebId);
            }
            SPList list = web.Lists[new Guid(lookup.LookupList)];
            SPField shown = list.Fields.GetFieldByInternalName(lookup.LookupField);
            foreach (SPListItem item in list.Items)
            {
                table.Rows.Add(item.ID, shown.GetFieldValueAsText(item[shown.Id]));
            }
            table.DefaultView.Sort = "TextField";
            return table.DefaultView;
        }
    }

    /// <summary>Single-value lookup: a drop-down (named "Lookup") of the lookup list's items.</summary>
    public partial class LookupField : BaseFieldControl
    {
        private DropDownList _list;

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            if (ControlMode == SPControlMode.Display)
            {
                SPFieldLookupValue shown = Value as SPFieldLookupValue;
                Controls.Add(new LiteralControl(shown == null ? "" : HttpUtility.HtmlEncode(shown.LookupValue)));
                return;
            }
            _list = new DropDownList();
            _list.ID = "Lookup";
            _list.DataTextField = "TextField";
            _list.DataValueField = "ValueField";
            _list.DataSource = LookupData();
            _list.DataBind();
            if (!Field.Required)
            {
                _list.Items.Insert(0, new System.Web.UI.WebControls.ListItem(SPResource.GetString("LookupFieldNoneOption", new object[0]), "0"));
            }
            Controls.Add(_list);
            SelectStored();
        }

        private void SelectStored()
        {
            SPFieldLookupValue stored = base.Value as SPFieldLookupValue;
            if (_list != null && stored != null)
            {
                _list.ClearSelection();
                System.Web.UI.WebControls.ListItem found = _list.Items.FindByValue(stored.LookupId.ToString(CultureInfo.InvariantCulture));
                if (found != null)
                {
                    found.Selected = true;
                }
            }
        }

        /// <summary>The chosen item as an SPFieldLookupValue; null when none is chosen.</summary>
        public override object Value
        {
            get
            {
                EnsureChildControls();
                int id;
                if (_list == null)
                {
                    return base.Value;
                }
                if (_list.SelectedItem == null || !int.TryParse(_list.SelectedValue, out id) || id <= 0)
                {
                    return null;
                }
                return new SPFieldLookupValue(id, _list.SelectedItem.Text);
            }
            set
            {
                base.Value = value is string ? new SPFieldLookupValue((string)value) : value;
                EnsureChildControls();
                SelectStored();
            }
        }
    }

    /// <summary>Multi-value lookup: a GroupedItemPicker "MultiLookupPicker" in TemplateContainer.</summary>
    public partial class MultipleLookupField : BaseFieldControl
    {
        private readonly List<int> _itemIds = new List<int>();
        private PlaceHolder _container;
        private GroupedItemPicker _picker;

        public Control TemplateContainer
        {
            get
            {
                EnsureChildControls();
                return _container;
            }
        }

        /// <summary>Ids of the chosen items.</summary>
        protected IList<int> ItemIds
        {
            get { return _itemIds; }
        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            _container = new PlaceHolder();
            Controls.Add(_container);
            if (ControlMode != SPControlMode.Display)
            {
                _picker = new GroupedItemPicker();
                _picker.ID = "MultiLookupPicker";
                _container.Controls.Add(_picker);
                FillPicker();
            }
        }

        private void FillPicker()
        {
            _picker.Clear();
            foreach (DataRowView row in LookupData())
            {
                string id = ((int)row["ValueField"]).ToString(CultureInfo.InvariantCulture);
                _picker.AddItem(id, (string)row["TextField"], " ", " ");
                if (_itemIds.Contains((int)row["ValueField"]))
                {
                    _picker.AddSelectedItem(id, (string)row["TextField"]);
                }
            }
        }

        /// <summary>The chosen items as an SPFieldLookupValueCollection.</summary>
        public override object Value
        {
            get
            {
                EnsureChildControls();
                if (_picker == null)
                {
                    return base.Value;
                }
                SPFieldLookupValueCollection values = new SPFieldLookupValueCollection();
                foreach (string id in _picker.SelectedIds)
                {
                    values.Add(new SPFieldLookupValue(int.Parse(id, CultureInfo.InvariantCulture), _picker.TextOf(id)));
                }
                return values;
            }
            set
            {
                SPFieldLookupValueCollection values = value is string ? new SPFieldLookupValueCollection((string)value) : value as SPFieldLookupValueCollection;
                base.Value = values;
                _itemIds.Clear();
                if (values != null)
                {
                    foreach (SPFieldLookupValue item in values)
                    {
                        _itemIds.Add(item.LookupId);
                    }
                }
                EnsureChildControls();
                if (_picker != null)
                {
                    FillPicker();
                }
            }
        }
    }

    /// <summary>Candidate items and the chosen ones, posted back as a multiple select.</summary>
    public partial class GroupedItemPicker : WebControl, IPostBackDataHandler
    {
        private readonly List<string[]> _items = new List<string[]>();
        private readonly Dictionary<string, string> _selectedTexts = new Dictionary<string, string>();
        private readonly ArrayList _selectedIds = new ArrayList();

        public ArrayList SelectedIds
        {
            get { return _selectedIds; }
        }

        public void Clear()
        {
            _items.Clear();
            _selectedIds.Clear();
            _selectedTexts.Clear();
        }

        public void AddItem(string id, string text, string description, string group)
        {
            _items.Add(new string[] { id, text, description, group });
        }

        public void AddSelectedItem(string id, string text)
        {
            if (!_selectedIds.Contains(id))
            {
                _selectedIds.Add(id);
            }
            _selectedTexts[id] = text;
        }

        internal string TextOf(string id)
        {
            string text;
            if (_selectedTexts.TryGetValue(id, out text))
            {
                return text;
            }
            foreach (string[] item in _items)
            {
                if (item[0] == id)
                {
                    return item[1];
                }
            }
            return "";
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (Page != null)
            {
                Page.RegisterRequiresPostBack(this);
            }
        }

        /// <summary>
        /// Candidate and chosen items share one multiple select here, and the group and description
        /// given to AddItem only supply the option's title or nothing at all. SharePoint's
        /// GroupedItemPicker instead shows candidates and chosen items in two separate boxes, with
        /// Add and Remove buttons between them.
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            writer.AddAttribute("multiple", "multiple");
            writer.AddAttribute("size", "8");
            writer.RenderBeginTag(HtmlTextWriterTag.Select);
            foreach (string[] item in _items)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Value, item[0]);
                writer.AddAttribute(HtmlTextWriterAttribute.Title, item[2]);
                if (_selectedIds.Contains(item[0]))
                {
                    writer.AddAttribute("selected", "selected");
                }
                writer.RenderBeginTag(HtmlTextWriterTag.Option);
                writer.WriteEncodedText(item[1]);
                writer.RenderEndTag();
            }
            writer.RenderEndTag();
        }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            _selectedIds.Clear();
            _selectedTexts.Clear();
            string[] posted = postCollection.GetValues(postDataKey);
            if (posted != null)
            {
                _selectedIds.AddRange(posted);
            }
            return false;
        }

        public void RaisePostDataChangedEvent()
        {
        }
    }

    public partial class PickerEntity
    {
        public string Key { get; set; }

        public string DisplayText { get; set; }

        public string Description { get; set; }

        public bool IsResolved { get; set; }
    }

    /// <summary>
    /// A text box of entities separated by ";". Posted entries are checked with ValidateEntity
    /// and, when still unresolved, with ResolveErrorBySearch (one match resolves). Keys travel in
    /// a hidden field next to the text.
    /// </summary>
    public partial class EntityEditorWithPicker : WebControl, IPostBackDataHandler, INamingContainer
    {
        private ArrayList _entities = new ArrayList();

        public string CustomProperty
        {
            get { return (string)ViewState["CustomProperty"]; }
            set { ViewState["CustomProperty"] = value; }
        }

        public bool MultiSelect
        {
            get { return ViewState["MultiSelect"] != null && (bool)ViewState["MultiSelect"]; }
            set { ViewState["MultiSelect"] = value; }
        }

        /// <summary>The dialog the browse link opens.</summary>
        public Type PickerDialogType { get; set; }

        /// <summary>When set, unresolved entries are reported under the box.</summary>
        public bool ValidatorEnabled { get; set; }

        public ArrayList Entities
        {
            get { return _entities; }
        }

        public ArrayList ResolvedEntities
        {
            get
            {
                ArrayList resolved = new ArrayList();
                foreach (PickerEntity entity in _entities)
                {
                    if (entity.IsResolved)
                    {
                        resolved.Add(entity);
                    }
                }
                return resolved;
            }
        }

        protected virtual int DefaultRows
        {
            get { return 1; }
        }

        protected virtual bool DefaultPlaceButtonsUnderEntityEditor
        {
            get { return true; }
        }

        public void UpdateEntities(ArrayList entities)
        {
            _entities = new ArrayList(entities);
        }

        /// <summary>The entity as given; subclasses look it up.</summary>
        public virtual PickerEntity ValidateEntity(PickerEntity needsValidation)
        {
            return needsValidation;
        }

        /// <summary>Entities matching the text; the base knows of none.</summary>
        protected virtual PickerEntity[] ResolveErrorBySearch(string unresolvedText)
        {
            return new PickerEntity[0];
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            if (Page != null)
            {
                Page.RegisterRequiresPostBack(this);
            }
        }

        public bool LoadPostData(string postDataKey, NameValueCollection postCollection)
        {
            string text = postCollection[UniqueID] ?? "";
            NameValueCollection keys = HttpUtility.ParseQueryString(postCollection[UniqueID + "$keys"] ?? "");
            ArrayList entities = new ArrayList();
            foreach (string entry in text.Split(';'))
            {
                string shown = entry.Trim();
                if (shown.Length == 0 || (!MultiSelect && entities.Count > 0))
                {
                    continue;
                }
                PickerEntity entity = new PickerEntity();
                entity.Key = keys[shown] ?? shown;
                entity.DisplayText = shown;
                entity = ValidateEntity(entity) ?? entity;
                if (!entity.IsResolved)
                {
                    PickerEntity[] found = ResolveErrorBySearch(shown);
                    if (found != null && found.Length == 1)
                    {
                        entity = found[0];
                    }
                }
                entities.Add(entity);
            }
            _entities = entities;
            return false;
        }

        public void RaisePostDataChangedEvent()
        {
        }

        protected override void Render(HtmlTextWriter writer)
        {
            List<string> shown = new List<string>();
            NameValueCollection keys = HttpUtility.ParseQueryString("");
            List<string> unresolved = new List<string>();
            foreach (PickerEntity entity in _entities)
            {
                shown.Add(entity.DisplayText);
                keys[entity.DisplayText] = entity.Key;
                if (!entity.IsResolved)
                {
                    unresolved.Add(entity.DisplayText);
                }
            }
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            writer.AddAttribute(HtmlTextWriterAttribute.Rows, DefaultRows.ToString(CultureInfo.InvariantCulture));
            writer.RenderBeginTag(HtmlTextWriterTag.Textarea);
            writer.WriteEncodedText(string.Join("; ", shown.ToArray()));
            writer.RenderEndTag();
            writer.AddAttribute(HtmlTextWriterAttribute.Type, "hidden");
            writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID + "$keys");
            writer.AddAttribute(HtmlTextWriterAttribute.Value, keys.ToString());
            writer.RenderBeginTag(HtmlTextWriterTag.Input);
            writer.RenderEndTag();
            if (PickerDialogType != null)
            {
                if (DefaultPlaceButtonsUnderEntityEditor)
                {
                    writer.Write("<br/>");
                }
                writer.AddAttribute(HtmlTextWriterAttribute.Href, "/_layouts/Picker.aspx?PickerDialogType=" + HttpUtility.UrlEncode(PickerDialogType.AssemblyQualifiedName)
                    + "&MultiSelect=" + MultiSelect + "&CustomProperty=" + HttpUtility.UrlEncode(CustomProperty ?? ""));
                writer.RenderBeginTag(HtmlTextWriterTag.A);
                writer.Write("Browse");
                writer.RenderEndTag();
            }
            if (ValidatorEnabled && unresolved.Count > 0)
            {
                writer.Write("<br/><span class=\"ms-error\">No exact match was found: " + HttpUtility.HtmlEncode(string.Join("; ", unresolved.ToArray())) + "</span>");
            }
        }
    }

    /// <summary>Resolves people among the users of the context web by login or name.</summary>
    public partial class PeopleEditor : EntityEditorWithPicker
    {
        /// <summary>
        /// Only users already in the context web's AllUsers resolve here, matched by login or
        /// display name, whereas SharePoint's PeopleEditor also resolves people and groups that are
        /// not yet users of the web, through its principal resolution.
        /// </summary>
        public override PickerEntity ValidateEntity(PickerEntity needsValidation)
        {
            foreach (SPUser user in SPContext.Current.Web.AllUsers)
            {
                if (string.Equals(user.LoginName, needsValidation.Key, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(user.Name, needsValidation.DisplayText, StringComparison.OrdinalIgnoreCase))
                {
                    PickerEntity entity = new PickerEntity();
                    entity.Key = user.LoginName;
                    entity.DisplayText = user.Name;
                    entity.IsResolved = true;
                    return entity;
                }
            }
            return needsValidation;
        }
    }

    public abstract partial class PickerQueryControlBase : CompositeControl
    {
        public PickerDialog PickerDialog { get; internal set; }

        public abstract PickerEntity GetEntity(DataRow dr);
    }

    public abstract partial class PickerResultControlBase : CompositeControl
    {
        public PickerDialog PickerDialog { get; internal set; }
    }

    /// <summary>A column list, a search box and a button that runs IssueQuery.</summary>
    public abstract partial class SimpleQueryControl : PickerQueryControlBase
    {
        private readonly ArrayList _searchColumnNames = new ArrayList();
        private DropDownList _columns;
        private TextBox _search;

        public ArrayList SearchColumnNames
        {
            get { return _searchColumnNames; }
        }

        protected abstract int IssueQuery(string search, string groupName, int pageIndex, int pageSize);

        protected override void CreateChildControls()
        {
            _columns = new DropDownList();
            _columns.ID = "queryColumns";
            _search = new TextBox();
            _search.ID = "queryText";
            System.Web.UI.WebControls.Button find = new System.Web.UI.WebControls.Button();
            find.ID = "queryButton";
            find.Text = "Search";
            find.Click += delegate
            {
                IssueQuery(_search.Text, _columns.SelectedValue, 0, 100);
            };
            Controls.Add(_columns);
            Controls.Add(_search);
            Controls.Add(find);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            EnsureChildControls();
            string chosen = _columns.SelectedValue;
            _columns.Items.Clear();
            foreach (string column in _searchColumnNames)
            {
                _columns.Items.Add(column);
            }
            System.Web.UI.WebControls.ListItem found = _columns.Items.FindByValue(chosen);
            if (found != null)
            {
                found.Selected = true;
            }
        }
    }

    /// <summary>Shows the dialog's Results as a table of the named columns, one row per entity.</summary>
    public partial class TableResultControl : PickerResultControlBase
    {
        private readonly ArrayList _columnDisplayNames = new ArrayList();
        private readonly ArrayList _columnNames = new ArrayList();
        private readonly ArrayList _columnWidths = new ArrayList();

        public ArrayList ColumnDisplayNames
        {
            get { return _columnDisplayNames; }
        }

        public ArrayList ColumnNames
        {
            get { return _columnNames; }
        }

        public ArrayList ColumnWidths
        {
            get { return _columnWidths; }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            DataTable results = PickerDialog == null ? null : PickerDialog.Results;
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            writer.RenderBeginTag(HtmlTextWriterTag.Table);
            writer.RenderBeginTag(HtmlTextWriterTag.Tr);
            for (int i = 0; i < _columnDisplayNames.Count; i++)
            {
                if (i < _columnWidths.Count && !string.IsNullOrEmpty((string)_columnWidths[i]))
                {
                    writer.AddAttribute(HtmlTextWriterAttribute.Width, (string)_columnWidths[i]);
                }
                writer.RenderBeginTag(HtmlTextWriterTag.Th);
                writer.WriteEncodedText((string)_columnDisplayNames[i]);
                writer.RenderEndTag();
            }
            writer.RenderEndTag();
            if (results != null)
            {
                foreach (DataRow row in results.Rows)
                {
                    PickerEntity entity = PickerDialog.QueryControl.GetEntity(row);
                    writer.AddAttribute("key", entity.Key ?? "");
                    writer.AddAttribute(HtmlTextWriterAttribute.Title, entity.DisplayText ?? "");
                    writer.RenderBeginTag(HtmlTextWriterTag.Tr);
                    foreach (string column in _columnNames)
                    {
                        writer.RenderBeginTag(HtmlTextWriterTag.Td);
                        writer.WriteEncodedText(results.Columns.Contains(column) ? Convert.ToString(row[column], CultureInfo.CurrentCulture) : "");
                        writer.RenderEndTag();
                    }
                    writer.RenderEndTag();
                }
            }
            writer.RenderEndTag();
        }
    }

    /// <summary>
    /// The picker dialog's content: query control, result table and editor. CustomProperty comes
    /// from the request's CustomProperty parameter unless set.
    /// </summary>
    public partial class PickerDialog : CompositeControl
    {
        private string _customProperty;

        public PickerDialog(PickerQueryControlBase queryControl, PickerResultControlBase resultControl, EntityEditorWithPicker editorControl)
        {
            QueryControl = queryControl;
            ResultControl = resultControl;
            EditorControl = editorControl;
            queryControl.PickerDialog = this;
            resultControl.PickerDialog = this;
        }

        public PickerQueryControlBase QueryControl { get; private set; }

        public PickerResultControlBase ResultControl { get; private set; }

        public EntityEditorWithPicker EditorControl { get; private set; }

        public DataTable Results { get; set; }

        public string CustomProperty
        {
            get
            {
                if (_customProperty == null && HttpContext.Current != null)
                {
                    _customProperty = HttpContext.Current.Request.QueryString["CustomProperty"];
                }
                return _customProperty;
            }
            set { _customProperty = value; }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            EditorControl.CustomProperty = CustomProperty;
            EnsureChildControls();
        }

        protected override void CreateChildControls()
        {
            Controls.Add(QueryControl);
            Controls.Add(ResultControl);
            Controls.Add(EditorControl);
        }
    }
}
