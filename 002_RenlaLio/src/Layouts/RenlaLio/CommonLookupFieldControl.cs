/*
 * Customises the SharePoint lookup field control, which renders either a TextBox or a DropDownList
 * as its child. CreateChildControls finds whichever of the two exists and turns off its view
 * state. Because of that, OnLoad rebuilds the text box text from the posted lookup id, and
 * OnPreRender rebinds the drop-down to the field's DataSource while keeping its selection. Both
 * the text box's "choices" attribute and the drop-down items come from the DataSource rows, which
 * have columns TextField and ValueField.
 */
namespace RenlaLio.Layouts.RenlaLio
{
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.WebControls;
    using System;
    using System.Data;
    using System.Text;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    public class CommonLookupFieldControl : LookupField
    {
        private DropDownList m_dropList;
        private TextBox m_tbx;

        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            TryCatch.Run(delegate {
                // FindControlByType looks only at direct children, so a matching control nested
                // deeper is not found. The drop-down is searched for only when no text box exists,
                // so at most one of the two fields is set.
                this.m_tbx = this.FindControlByType<TextBox>(this);
                if (this.m_tbx == null)
                {
                    this.m_dropList = this.FindControlByType<DropDownList>(this);
                }
                if (this.m_tbx != null)
                {
                    this.m_tbx.EnableViewState = false;
                }
                if (this.m_dropList != null)
                {
                    this.m_dropList.EnableViewState = false;
                }
            });
        }

        /// <summary>
        /// Returns the first direct child of container that is a T, or null when there is none. It
        /// does not recurse.
        /// </summary>
        private T FindControlByType<T>(Control container) where T: Control
        {
            T result = default(T);
            for (int i = 0; i < container.Controls.Count; i++)
            {
                Control ctl = container.Controls[i];
                if (ctl is T)
                {
                    return (T) ctl;
                }
            }
            return result;
        }

        /// <summary>
        /// Scans every DataSource row and returns the TextField of the row whose ValueField equals
        /// itemId. If several rows match, the last one wins. If none match, it returns "". The
        /// (int) cast requires ValueField to hold boxed Int32 values.
        /// </summary>
        private string GetItemTextFromDataSource(int itemId)
        {
            string text = "";
            foreach (DataRow row in ((CommonLookupField) base.Field).DataSource.Table.Rows)
            {
                object valueFieldObj = row["ValueField"];
                if (valueFieldObj != null && valueFieldObj != DBNull.Value)
                {
                    int valueField = (int) valueFieldObj;
                    if (valueField == itemId)
                    {
                        text = row["TextField"] as string;
                    }
                }
            }
            return text;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            TryCatch.Run(delegate {
                // Only the text-box form is handled here. Because its view state is off, the text
                // is restored from the posted hidden value "<UniqueID>$Lookup". For example, a
                // posted "7" sets the text to the TextField of the row whose ValueField is 7.
                // Values of zero or below, empty values and values that are not numbers are
                // ignored.
                if (base.Page.IsPostBack && ((this.m_tbx != null) && (this.m_dropList == null)))
                {
                    string postedId = base.Page.Request.Form[base.UniqueID + "$Lookup"];
                    int id = -1;
                    if (!string.IsNullOrEmpty(postedId) && int.TryParse(postedId, out id) && (0 < id))
                    {
                        this.m_tbx.Text = this.GetItemTextFromDataSource(id);
                    }
                }
            });
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            TryCatch.Run(delegate {
                CommonLookupField field = (CommonLookupField) base.Field;
                if (this.m_tbx != null)
                {
                    this.m_tbx.Attributes["choices"] = this.Choices;
                }
                else if (this.m_dropList != null)
                {
                    // The selected value is saved before DataBind replaces the items, so it can be
                    // selected again after the rebind.
                    string value = this.m_dropList.SelectedValue;
                    if (this.m_dropList.SelectedItem != null)
                    {
                        // Deselecting the old item first keeps two items from being marked
                        // selected once the matching item is set below.
                        this.m_dropList.SelectedItem.Selected = false;
                    }
                    this.m_dropList.DataSource = field.DataSource;
                    this.m_dropList.DataBind();
                    if (!string.IsNullOrEmpty(value))
                    {
                        ListItem found = this.DropDownList.Items.FindByValue(value);
                        if ((found != null) && !found.Selected)
                        {
                            // The current selection is cleared so that found is the only selected
                            // item.
                            this.DropDownList.SelectedItem.Selected = false;
                            found.Selected = true;
                        }
                    }
                }
                // Exactly one of m_dropList and m_tbx is normally non-null, and both are passed as
                // they are.
                new EditLinkImpl(this, this.m_dropList, this.m_tbx).OnPreRender();
            });
        }

        /// <summary>
        /// Calls the LookupField base rendering directly, so a subclass can reach it even if it
        /// overrides Render.
        /// </summary>
        protected virtual void OwnRender(HtmlTextWriter writer)
        {
            base.Render(writer);
        }

        /// <summary>
        /// Joins the DataSource rows as text|value pairs separated by "|", and doubles any "|"
        /// inside the text so it can be told apart from a separator. For example, rows ("A|B",1)
        /// and ("C",2) give "A||B|1|C|2". When there is no DataSource, it returns "".
        /// </summary>
        private string Choices
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                DataView dv = ((CommonLookupField) base.Field).DataSource;
                bool bFirstItem = true;
                if (dv != null)
                {
                    foreach (DataRow dr in dv.Table.Rows)
                    {
                        string text = dr["TextField"] as string;
                        text = text.Replace("|", "||");
                        if (!bFirstItem)
                        {
                            sb.Append("|");
                        }
                        else
                        {
                            bFirstItem = false;
                        }
                        sb.Append(text);
                        sb.AppendFormat("|{0}", dr["ValueField"]);
                    }
                }
                return sb.ToString();
            }
        }

        protected DropDownList DropDownList
        {
            get
            {
                return this.m_dropList;
            }
        }

        protected TextBox TextBox
        {
            get
            {
                return this.m_tbx;
            }
        }
    }
}
