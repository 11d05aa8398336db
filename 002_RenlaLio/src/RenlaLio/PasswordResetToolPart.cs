/*
 * Builds the tool pane editor for the password reset web part. CreateChildControls adds a link to
 * the license management page in Central Administration, a link to the settings page, and a
 * "Default View" section with two radio buttons that share one group, plus a link caption box. The
 * controls are loaded from the host web part's current settings. ApplyChanges writes the chosen
 * view and the caption back to the host part and resets its active view.
 */
namespace RenlaLio.RenlaLio
{
    using Jaldevex.PasswordResetPL;
    using global::RenlaLio.Layouts.RenlaLio;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using Microsoft.SharePoint.Utilities;
    using Microsoft.SharePoint.WebPartPages;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;

    public class PasswordResetToolPart : CommonToolPart
    {
        private bool _isValid = true;
        private RadioButton _radioShowLink;
        private RadioButton _radioShowResetForm;
        private TextBox _txtLinkText;

        /// <summary>
        /// Throws when _isValid is false, before changing anything.
        /// </summary>
        public override void ApplyChanges()
        {
            if (!_isValid)
                throw new WebPartPageUserException(global::RenlaLio.Layouts.Jaldevex_PasswordReset.Error_ErrorOnSetProperties);
            
            HostWebPart.ShowForgotPassword = _radioShowLink.Checked;

            // The caption is saved only when the link view is chosen and the box is not empty.
            // Otherwise the default caption is restored.
            HostWebPart.ForgotPasswordLinkText = _radioShowLink.Checked && !string.IsNullOrEmpty(_txtLinkText.Text) ? _txtLinkText.Text : PasswordResetWebPart.DEFAULT_ForgotPasswordLinkText;

            // Resets the part to its None view, so it shows the newly chosen default view.
            HostWebPart.PasswordReset.ActiveView = EPasswordResetView.None;

            base.ApplyChanges();
        }

        /// <summary>
        /// Builds a 4-row, 1-cell table: row 0 has the link radio, row 1 the caption label, row 2
        /// the caption box and row 3 the form radio. Rows 1 and 2 are indented by 20px.
        /// </summary>
        private void BuildDefaultViewPart()
        {
            this.AddSectionHead("Default View");

            Control control = this.AddSectionBody();

            HtmlTableEx body = new HtmlTableEx(4, 1)
            {
                CellPadding = 3
            };

            this._radioShowLink = new RadioButton();
            this._radioShowLink.ID = "radioShowLink";
            // Both radios use the group "RadioDefaultView", so exactly one of them can be checked.
            // Their starting states are opposite values of ShowForgotPassword.
            this._radioShowLink.GroupName = "RadioDefaultView";
            this._radioShowLink.Checked = HostWebPart.ShowForgotPassword;

            Label showLinkLabel = new Label
            {
                AssociatedControlID = _radioShowLink.ID,
                Text = "Show 'Forgot Password?' link"
            };

            _txtLinkText = new TextBox();
            _txtLinkText.ID = "txtLinkText";
            _txtLinkText.Text = HostWebPart.ForgotPasswordLinkText;
            _txtLinkText.CssClass = "UserInput";
            _txtLinkText.Width = Unit.Pixel(200);

            _radioShowResetForm = new RadioButton();
            _radioShowResetForm.ID = "radioShowResetForm";
            _radioShowResetForm.GroupName = "RadioDefaultView";
            _radioShowResetForm.Checked = !HostWebPart.ShowForgotPassword;

            Label showResetFormLabel = new Label
            {
                AssociatedControlID = _radioShowResetForm.ID,
                Text = "Show Password Reset Form"
            };

            body.Rows[0].Cells[0].Style.Add(HtmlTextWriterStyle.WhiteSpace, "nowrap");
            body.Rows[0].Cells[0].Controls.Add(_radioShowLink);
            body.Rows[0].Cells[0].Controls.Add(showLinkLabel);

            body.Rows[1].Cells[0].Style.Add(HtmlTextWriterStyle.WhiteSpace, "nowrap");
            body.Rows[1].Cells[0].Style.Add(HtmlTextWriterStyle.PaddingLeft, "20px");
            body.Rows[1].Cells[0].Controls.Add(new LiteralControl("Link caption:"));

            body.Rows[2].Cells[0].Style.Add(HtmlTextWriterStyle.WhiteSpace, "nowrap");
            body.Rows[2].Cells[0].Style.Add(HtmlTextWriterStyle.PaddingLeft, "20px");
            body.Rows[2].Cells[0].Controls.Add(_txtLinkText);

            body.Rows[3].Cells[0].Style.Add(HtmlTextWriterStyle.WhiteSpace, "nowrap");
            body.Rows[3].Cells[0].Controls.Add(_radioShowResetForm);
            body.Rows[3].Cells[0].Controls.Add(showResetFormLabel);

            control.Controls.Add(body);
        }

        /// <summary>
        /// The licence link carries the current site collection ID and the local server ID as query
        /// values. The Central Administration site is taken as the first site of the local
        /// administration web application.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            SPAdministrationWebApplication spAdminWebApp = SPAdministrationWebApplication.Local;
            SPSite spAdminSite = spAdminWebApp.Sites[0];
            SPSite spCurrentSite = new SPSite(SPContext.Current.Site.Url);
            string siteID = spCurrentSite.ID.ToString();
            string serverID = SPServer.Local.Id.ToString();

            this.Controls.Add(new LiteralControl("<a href='" + spAdminSite.Url + "/_admin/Jaldevex.PasswordResetPL/ProductLicense.aspx?fid=b44f57d2-1dd4-4a33-8df8-19204cbb3949&sid=" + siteID + "&sv=" + serverID + "' target='_blank'>Click here to open License Management page.</a><br /><br />"));

            // Both SPSite objects opened above are closed once their URL and ID have been read.
            spAdminSite.Close();
            spCurrentSite.Close();

            this.Controls.Add(new EditSeparator());

            HtmlAnchor linkPasswordResetSettings = new HtmlAnchor()
            {
                Target = "_blank",
                HRef = SPUrlUtility.CombineUrl(SPContext.Current.Site.ServerRelativeUrl, "_layouts/RenlaLio/Settings.aspx"),
                InnerText = global::RenlaLio.Layouts.Jaldevex_PasswordReset.Link_PasswordSettingsPage,
            };

            this.AddSectionBody().Controls.Add(linkPasswordResetSettings);
            this.Controls.Add(new EditSeparator());

            BuildDefaultViewPart();
        }

        protected override string Caption
        {
            get
            {
                return global::RenlaLio.Layouts.Jaldevex_PasswordReset.Text_WebPartSettings;
            }
        }

        /// <summary>
        /// Casts WebPartToEdit, so editing any other kind of part throws InvalidCastException.
        /// </summary>
        public PasswordResetWebPart HostWebPart
        {
            get
            {
                return (PasswordResetWebPart) this.WebPartToEdit;
            }
        }

        protected override string MainErrorText
        {
            get
            {
                return "";
            }
        }
    }
}
