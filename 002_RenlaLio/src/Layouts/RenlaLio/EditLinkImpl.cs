/*
 * Adds a client-side "edit linked item" link to a single-value lookup field control. The
 * constructor only stores the field control and the two input controls; either input control may
 * be null. OnPreRender acts only when the field has LookupEditItem set, allows a single value and
 * does not use the picker dialog. In that case it registers the lookup script resource and
 * resolves the edit-form URL of the lookup list through OpenLookupWeb. It then wires the text box,
 * or else the drop-down, to the client functions with that URL. For requests without an IsDlg
 * query value, it also sets a window flag.
 */
using System.Web.UI;
using System.Web.UI.WebControls;

using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.WebPartPages;

namespace RenlaLio.Layouts.RenlaLio
{
    public class EditLinkImpl
    {
        private DropDownList _dropDown;
        private BaseFieldControl _lookupFieldConrol;
        private TextBox _text;

        public EditLinkImpl(BaseFieldControl lookupFieldControl, DropDownList dropDown, TextBox text)
        {
            _lookupFieldConrol = lookupFieldControl;
            _dropDown = dropDown;
            _text = text;
        }

        public void OnPreRender()
        {
            // The cast throws if the control's field is not a CommonLookupField.
            CommonLookupField field = (CommonLookupField)_lookupFieldConrol.Field;

            if (
                    field.LookupEditItem
                        &&
                    !field.AllowMultipleValues
                        &&
                    !field.UsePickerDialog
                )
            {
                WebResourceManager.RegisterScriptResource
                                        (
                                            _lookupFieldConrol,
                                            typeof(EditLinkImpl),
                                            "CysaRix.SharePoint.Common.CommonLookup.Scripts.editlookup.js"
                                        );

                // Stays empty if the callback does not run or yields no URL; in that case nothing
                // below is registered.
                string urlEdit = "";
                CommonLookupField.OpenLookupWeb
                                        (
                                            field,
                                            delegate(SPWeb web, SPList list, SPField spField)
                                            {
                                                urlEdit
                                                    = Utility.Url.GetListFormUrl
                                                                    (
                                                                        web,
                                                                        list,
                                                                        PAGETYPE.PAGE_EDITFORM,
                                                                        true
                                                                    );
                                            }
                                        );

                if (!string.IsNullOrEmpty(urlEdit))
                {
                    // The text box takes precedence. The drop-down is used only when there is no
                    // text box, and only the drop-down gets the onchange hook.
                    System.Web.UI.WebControls.WebControl ctrl = _text;

                    if (null == ctrl && null != _dropDown)
                    {
                        ctrl = _dropDown;

                        string dropDownChange = ctrl.Attributes["onchange"];

                        // The update call is placed before any existing handler. For example,
                        // "foo();" becomes "Lookup_UpdateEditLink(this);foo();".
                        ctrl.Attributes["onchange"]
                            = "Lookup_UpdateEditLink(this);"
                            + (string.IsNullOrEmpty(dropDownChange) ? "" : dropDownChange);
                    }

                    if (null != ctrl)
                    {
                        // The third argument is "false" only on a postback where the field control
                        // failed validation. First loads and valid postbacks pass "true".
                        string cCode
                            = string.Format
                                        (
                                            "Lookup_RegisterItemEditMode('{0}','{1}', {2});",
                                            ctrl.ClientID,
                                            urlEdit,
                                            !(_lookupFieldConrol.Page.IsPostBack
                                                && !_lookupFieldConrol.IsValid)
                                                    ? "true"
                                                    : "false"
                                        );

                        WebResourceManager.RegisterControlConstructionCode
                                                (
                                                    ctrl,
                                                    typeof(EditLinkImpl),
                                                    cCode
                                                );
                    }

                    // The flag is set only when IsDlg is absent or empty.
                    if (string.IsNullOrEmpty(_lookupFieldConrol.Page.Request.QueryString["IsDlg"]))
                    {
                        WebResourceManager.RegisterStartupScript
                                                (
                                                    _lookupFieldConrol,
                                                    typeof(EditLinkImpl),
                                                    "LookupEditInDialog",
                                                    "window.Lookup_OpenInDialog=true;"
                                                );
                    }
                }
            }
        }
    }
}
