/*
 * Renders the conversion UI for a ConvertFieldHelper as a div that holds a table. When the helper
 * has no field, a drop-down lists the list's convertible fields behind a placeholder entry, and
 * the button converts the chosen one to a CysaRix column. Otherwise a lone button converts the
 * helper's own field back to a custom column. All texts come from the helper, the button asks for
 * browser confirmation before posting back, and child controls are built in OnLoad so the Click
 * handler is attached before postback events are raised.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Utilities;

namespace RenlaLio.Layouts.RenlaLio
{
    internal class FieldConverter : WebControl
    {
        public FieldConverter( ConvertFieldHelper convertParams )
            : base()
        {
            _params = convertParams;
        }

        private HtmlTableCell AddCell( HtmlTableRow row )
        {
            var cell = new HtmlTableCell();
            cell.Attributes["class"] = "ms-authoringcontrols";
            row.Cells.Add( cell );

            return cell;
        }

        private HtmlTableCell AddRowWithCell()
        {
            var row = new HtmlTableRow();
            _table.Rows.Add( row );

            return AddCell( row );
        }

        private void BtnConvert_Click( object sender, EventArgs e )
        {
            TryCatch.Run( () =>
            {
                if (IsNewField)
                {
                    // Index 0 is the placeholder, so nothing is converted unless a real column is
                    // selected.
                    if (0 < _columns.SelectedIndex)
                    {
                        string internalName = _columns.SelectedValue;
                        // The selected value is the internal name; the field is read again from
                        // the list's Fields and skipped if it is not found.
                        var field = Utility.GetFieldByInternalName(_params.List.Fields, internalName);

                        if (null != field)
                        {
                            _params.ConvertToCysaRixColumn( field );
                        }
                    }
                }
                else
                {
                    _params.ConvertToCustomColumn( _params.Field );
                }
            } );

        }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            TryCatch.Run( () =>
            {
                _table = new HtmlTable();
                // Derived from this control's ID so that each instance gets its own table ID.
                _table.ID = this.ID + "_tbl";
                _table.Attributes["class"] = "ms-authoringcontrols";

                _table.CellPadding = 1;
                _table.CellSpacing = 1;

                if (IsNewField)
                {
                    HtmlTableCell cell = AddRowWithCell();

                    _columns = new DropDownList();
                    _columns.CssClass = "ms-input";
                    // The placeholder goes in at index 0; the SelectedIndex checks in the click
                    // handler and OnPreRender rely on it staying first.
                    _columns.Items.Add(_params.Convert_ListColumns_SelectColumn);

                    Utility.GoToAllFields(_params.List.Fields, ( SPField field ) =>
                    {
                        if (null != field && _params.CanFieldBeConvertedToCysaRixColumn(field))
                        {
                            // Shows the title but posts the internal name, which the click handler
                            // uses for the lookup.
                            ListItem item = new ListItem(field.Title, field.InternalName);
                            _columns.Items.Add(item);
                        }
                    });

                    cell.Controls.Add(_columns);
                }
        
                //
                //  >>> BUTTON
                //
                HtmlTableCell buttonCell = IsNewField ? AddCell(_table.Rows[0]) : AddRowWithCell();

                _btnConvert = new Button();
                _btnConvert.ID = "BtnConvert";
                _btnConvert.Text = _params.Convert_ButtonText;
                _btnConvert.CausesValidation = false;
                _btnConvert.CssClass = "ms-ButtonHeightWidth2";
                _btnConvert.Click += new System.EventHandler(this.BtnConvert_Click);
                // Returning the result of confirm cancels the postback when the user declines.
                _btnConvert.Attributes["onclick"] = string.Format("return confirm('{0}')", _params.Convert_ConfirmMessage);


                buttonCell.Controls.Add(_btnConvert);

                Controls.Add(_table);
            });
        }

        protected override void OnLoad( EventArgs e )
        {
            // Building children here, before base.OnLoad, means the button and its Click handler
            // exist by the time postback events are raised.
            EnsureChildControls();
            base.OnLoad( e );
        }

        protected override void OnPreRender( EventArgs e )
        {
            base.OnPreRender( e );

            TryCatch.Run( () =>
            {
                if (null == _params.Field)
                {
                    // Sets the initial server-side state: disabled unless a real column is
                    // selected; the onchange script keeps the button in step in the browser
                    // without a postback.
                    if ( 0 < _columns.SelectedIndex ) _btnConvert.Attributes.Remove( "disabled" ); else _btnConvert.Attributes["disabled"] = "disabled";
                    _columns.Attributes["onchange"] = string.Format( "document.getElementById('{0}').disabled = ( 0 < this.selectedIndex ) ? '' : 'disabled';", _btnConvert.ClientID );
                }
            } );
        }

        private bool IsNewField
        {
            get
            {
                return null == _params.Field;
            }
        }

        private HtmlTable _table;
        private Button _btnConvert;
        private DropDownList _columns;
        private ConvertFieldHelper _params;

        protected override HtmlTextWriterTag TagKey
        {
            get
            {
                // Renders the outer tag as a div instead of WebControl's default span.
                return HtmlTextWriterTag.Div;
            }
        }
    }
}
