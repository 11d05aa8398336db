/*
 * Hosts a password reset user control loaded from an ascx and hides it when the current
 * PasswordResetSettings are disabled. Two settings are kept in ViewState with defaults, and
 * CreateToolPart supplies a PasswordResetToolPart for editing them. After the control renders,
 * users who can customize pages are shown a link to the settings page while the settings are still
 * the defaults.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint.WebPartPages;
using System.Resources;
using System.Web.UI.HtmlControls;
using Microsoft.SharePoint.WebControls;
using Jaldevex.PasswordResetPL;
using RenlaLio.Layouts.RenlaLio;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;

namespace RenlaLio.RenlaLio {
    public class PasswordResetWebPart : CommonWebPart {
        internal static readonly Guid PasswordResetGuid = new Guid("d1b7c739-7b91-417f-9b3c-30688e1ecf58");
        const string _ascxPath = @"~/_CONTROLTEMPLATES/RenlaLio/RenlaLio/RenlaLioControl.ascx";
        internal const string DEFAULT_ForgotPasswordLinkText = "Forgot Password?";

        // Fields
        RenlaLioUserControl _ctrlPasswordReset;
        PasswordResetSettings _settings = null;

        // Web.Parts
        [Browsable(true)]
        [Description("'Forgot Password?' link text.")]
        [Personalizable(PersonalizationScope.Shared)]
        [WebBrowsable(false)]
        public string ForgotPasswordLinkText {
            get {
                // Falls back to DEFAULT_ForgotPasswordLinkText when ViewState holds no value.
                return ControlUtility.GetViewStateValue<string>(ViewState, "ForgotPasswordLinkText", DEFAULT_ForgotPasswordLinkText);
            }
            set {
                ControlUtility.SetViewStateValue<string>(ViewState, "ForgotPasswordLinkText", value, DEFAULT_ForgotPasswordLinkText);
            }
        }

        /// <summary>
        /// Calls EnsureChildControls first, so the user control exists before it is returned.
        /// </summary>
        internal RenlaLioUserControl PasswordReset {
            get {
                EnsureChildControls();

                return _ctrlPasswordReset;
            }
        }

        [Browsable(true)]
        [Description("Indicates to show 'Forgot Password?' link by default.")]
        [Personalizable(PersonalizationScope.Shared)]
        [WebBrowsable(false)]
        public bool ShowForgotPassword {
            get {
                return ControlUtility.GetViewStateValue<bool>(ViewState, "ShowForgotPassword", false);
            }
            set {
                ControlUtility.SetViewStateValue<bool>(ViewState, "ShowForgotPassword", value, false);
            }
        }

        /// <summary>
        /// Loaded once per web part instance on first use and cached after that.
        /// </summary>
        internal PasswordResetSettings Settings {
            get{
                if (_settings == null) {
                    _settings = PasswordResetSettings.GetCurrent();
                }
                return _settings;
            }
        }

        // Methods
        protected override void CreateChildControls() {
            // Sets the back-reference to this web part before adding the control to the tree.
            _ctrlPasswordReset = (RenlaLioUserControl)Page.LoadControl(_ascxPath);
            _ctrlPasswordReset.ParentWebPart = this;
            Controls.Add(_ctrlPasswordReset);
        }

        protected override CommonToolPart CreateToolPart() {
            return new PasswordResetToolPart();
        }

        protected override void OnPreRender(EventArgs e) {
            // Reads the field directly, so CreateChildControls must have run before PreRender.
            _ctrlPasswordReset.Visible = Settings.Enabled;

            base.OnPreRender(e);
        }

        protected override void RenderContents(HtmlTextWriter writer) {
            base.RenderContents(writer);

            // The settings link appears only outside standalone and design mode, for users with
            // AddAndCustomizePages, and only while the settings are the defaults.
            if (!IsStandalone && !DesignMode && SPContext.Current.Web.DoesUserHavePermissions(SPBasePermissions.AddAndCustomizePages) && Settings.IsDefault)
            {
                // Passes the encoded current URL as Source, so the settings page receives the
                // address of this page.
                string href = string.Format("/_layouts/RenlaLio/Settings.aspx?Source={0}", SPHttpUtility.UrlKeyValueEncode(Page.Request.Url.AbsoluteUri));
                string msg = string.Format(
    "\r\n<p><img src=\"/_layouts/images/RenlaLio/help.gif\" alt=\"\" style=\"margin-bottom:-3px;\"/>&nbsp;<a href=\"{0}\">Open Password Reset settings page</a> to configure Password Reset functionality for this site zone.</p>"
, href);

                writer.Write(msg);
            }
        }
    }
}
