/*
 * Serves the site-level settings page for password reset: it fills the form from the stored
 * PasswordResetSettings, lets the administrator edit it, validates it and saves it to the current
 * web. Page_Load calls InitControls first so labels and list items exist, and on the first request
 * LoadClientSettings then copies the stored settings into the controls; on postbacks Page_Load
 * only picks up a newly typed admin password. OnPreRender decides which sections and options are
 * usable from the authentication type that GetCurrentAuthentication derives, and BuildSettings
 * reads the controls back into a settings object using that same type. Update runs the page
 * validators, ValidateADSettings among them, before SaveClientSettings writes with unsafe updates
 * allowed. The admin password is carried across postbacks in view state, for which encryption is
 * requested, rather than in the password box.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint.Administration;

namespace RenlaLio.Layouts.RenlaLio
{
    /// <summary>
    /// Layouts page bound to the current site and web through LayoutsPageBase; the Site and Web
    /// members used below come from that base class.
    /// </summary>
    public class Settings : LayoutsPageBase
    {
        /// <summary>
        /// Cache behind the ProviderManager property; it stays null until that property is first
        /// read in a request, and each request builds a new page instance.
        /// </summary>
        private ProviderManager _providerManager;

        /// <summary>
        /// These protected control fields are filled by ASP.NET from the controls with matching IDs
        /// in the page markup. RadioClaimsProviderTypes is populated in InitControls only under
        /// claims authentication, and its item values are integers of EPasswordResetAuthentication
        /// members.
        /// </summary>
        protected RadioButtonList RadioClaimsProviderTypes;
        protected InputFormCustomValidator ADValidator;
        protected InputFormSection sectionAuth;
        protected InputFormControl frmZone;
        protected Literal LiteralZone;
        protected InputFormControl frmSiteUrl;
        protected Literal LiteralSiteUrl;
        protected InputFormControl frmAuthMode;
        protected Literal LiteralAuthMode;
        protected InputFormControl frmClaimsAuth;
        protected InputFormSection sectionEnable;
        protected InputFormControl frmEnable;
        /// <summary>
        /// InitControls adds Yes first and No second, so SelectedIndex 0 means reset is enabled
        /// everywhere in this class.
        /// </summary>
        protected RadioButtonList listEnabled;
        protected InputFormSection sectionADAccount;
        protected InputFormControl frmDomain;
        protected TextBox TxtDomain;
        protected InputFormControl frmAccountName;
        protected TextBox txtAdminName;
        protected InputFormControl frmAccountPassword;
        protected TextBox txtAdminPassword;
        protected InputFormSection sectionRequiredFields;
        protected InputFormControl frmRequiredFields;
        protected RadioButtonList listRequiredFields;
        protected InputFormSection sectionADSecurityQuestions;
        protected InputFormControl frmSecureQuestions;
        protected CheckBox checkUseSecurityQuestions;
        protected HtmlGenericControl ContSecurityQuestions;
        protected InputFormControl FormSecurityQuestion1;
        protected TextBox TxtSecurityQuestion1;
        protected InputFormControl FormSecurityAnswer1;
        protected TextBox TxtSecurityAnswer1;
        protected InputFormControl FormSecurityQuestion2;
        protected TextBox TxtSecurityQuestion2;
        protected InputFormControl FormSecurityAnswer2;
        protected TextBox TxtSecurityAnswer2;
        protected InputFormControl FormSecurityQuestion3;
        protected TextBox TxtSecurityQuestion3;
        protected InputFormControl FormSecurityAnswer3;
        protected TextBox TxtSecurityAnswer3;
        protected InputFormSection sectionEmailConfirmation;
        protected InputFormControl frmConfirmationEmail;
        protected CheckBox checkEnableConfirm;
        protected InputFormControl frmMessage_Confirm;
        protected TextBox txtMessage_Confirm;
        protected InputFormControl frmEmailSubject_Confirm;
        protected TextBox txtEmailSubject_Confirm;
        protected InputFormControl frmEmailBody_Confirm;
        protected TextBox txtEmailBody_Confirm;
        protected InputFormControl frmEmailBcc_Confirm;
        protected TextBox txtEmailBcc_Confirm;
        protected InputFormSection sectionReceiveType;
        protected InputFormControl frmPswReceive;
        protected RadioButton RadioReceiveTypeShowOnPage;
        protected InputFormControl InputFormControl1;
        /// <summary>
        /// Bound to PasswordReceiveViaWebPartMessage in both LoadClientSettings and BuildSettings.
        /// </summary>
        protected TextBox TxtNewPassword;
        /// <summary>
        /// The three receive-type radio buttons map onto EPasswordReceiveType; BuildSettings can
        /// override the checked one when email is forced or manual setting is not allowed.
        /// </summary>
        protected RadioButton RadioReceive_SendEmail;
        protected InputFormControl frmMessage_NewPsw;
        protected TextBox TxtMessage_NewPsw;
        protected InputFormControl frmEmailSubject_NewPsw;
        protected TextBox txtEmailSubject_NewPsw;
        protected InputFormControl frmEmailBody_NewPsw;
        protected TextBox txtEmailBody_NewPsw;
        protected InputFormControl frmEmailBcc_NewPsw;
        protected TextBox txtEmailBcc_NewPsw;
        protected RadioButton RadioReceiveTypeManually;
        protected CheckBox CheckAutoLogon;
        protected InputFormSection sectionPasswordChangedSettings;
        protected InputFormControl frmEmail_PswChanged;
        protected CheckBox checkSendEmail_PswChanged;
        protected InputFormControl frmEmailSubject_PswChanged;
        protected TextBox txtEmailSubject_PswChanged;
        protected InputFormControl frmEmailBody_PswChanged;
        protected TextBox txtEmailBody_PswChanged;
        protected InputFormControl frmEmailBcc_PswChanged;
        protected TextBox txtEmailBcc_PswChanged;
        protected InputFormSection sectionAdditionalSettings;
        protected CheckBox CheckUnlockAccount;
        protected InputFormControl frmEmailFrom;
        protected TextBox txtEmailFrom;
        protected Literal LiteralEmailFromDescription;
        protected Button BtnReset;
        protected Button BtnUpdate;
        protected Button BtnCancel;
        protected Literal Literal_PageTitle;
        protected Literal Literal_PageTitle2;


        /// <summary>
        /// The directory admin password is kept in view state so it survives postbacks without
        /// being written back into the password box. LoadClientSettings sets it on the first load,
        /// and BtnReset sets it to empty; a missing or null entry reads as empty.
        /// </summary>
        public string AdminPassword
        {
            get
            {
                return Convert.ToString(this.ViewState["AdminPassword"]);
            }
            set
            {
                this.ViewState["AdminPassword"] = value;
            }
        }

        /// <summary>
        /// Created on first use from the current site and reused for the rest of the request; every
        /// authentication decision on this page reads AuthenticationMode, UseClaimsAuthentication,
        /// FBAProvider or IisSettings through it.
        /// </summary>
        private ProviderManager ProviderManager
        {
            get
            {
                if (this._providerManager == null)
                {
                    this._providerManager = new ProviderManager(SPContext.Current.Site);
                }
                return _providerManager;
            }
        }

        #region Event handlers
        /// <summary>
        /// Leaves without saving, so anything typed on the page is dropped.
        /// </summary>
        protected void BtnCancel_Click(object sender, EventArgs e)
        {
            Utility.Url.RedirectToWebSettingsPage(Context);
        }

        /// <summary>
        /// Fills the form with the values of a new PasswordResetSettings object but saves nothing;
        /// the stored settings change only if Update is clicked afterwards.
        /// </summary>
        protected void BtnReset_Click(object sender, EventArgs e)
        {
            var settings = new PasswordResetSettings();
            LoadClientSettings(settings);
            // Runs after LoadClientSettings has copied the new object's AdminPassword into view
            // state, so the held password ends up empty and OnPreRender renders the box without
            // the mask.
            AdminPassword = "";
        }

        protected void BtnUpdate_Click(object sender, EventArgs e)
        {
            // Page.IsValid reflects the validators run for this postback, ValidateADSettings among
            // them; when it is false the page re-renders with the error message and nothing is
            // saved.
            if (Page.IsValid)
            {
                SaveClientSettings();
                Utility.Url.RedirectToWebSettingsPage(Context);
            }
        }

        /// <summary>
        /// Builds the settings from the controls as they stand and stores them on the current web,
        /// returning the object it saved.
        /// </summary>
        private PasswordResetSettings SaveClientSettings()
        {
            PasswordResetSettings settings = BuildSettings();
            var web = this.Web;
            // Unsafe updates are switched on only around Save and switched off right after, so the
            // web object does not stay open to updates without the form digest check for the rest
            // of the request.
            web.AllowUnsafeUpdates = true;
            settings.Save(web);
            web.AllowUnsafeUpdates = false;
            return settings;
        }


        /// <summary>
        /// Treats the users as directory accounts when the web application uses Windows
        /// authentication, or, under claims authentication, when the selected provider type is
        /// Windows or FBAwithLDAP. Unlike GetCurrentAuthentication, it reads the radio list
        /// whenever claims are used, whatever the authentication mode.
        /// </summary>
        private bool IsADUsers()
        {
            bool bIsADUsers = (ProviderManager.AuthenticationMode == System.Web.Configuration.AuthenticationMode.Windows);
            if (!bIsADUsers && ProviderManager.UseClaimsAuthentication)
            {
                EPasswordResetAuthentication authentication =
                    (EPasswordResetAuthentication)ConvertUtility.ConvertStringToInteger(RadioClaimsProviderTypes.SelectedValue, 0);
                bIsADUsers = (authentication == EPasswordResetAuthentication.Windows || authentication == EPasswordResetAuthentication.FBAwithLDAP);
            }
            return bIsADUsers;
        }

        /// <summary>
        /// Copies every stored setting into its control and the admin password into view state. It
        /// needs InitControls to have added the list items already, since selecting a value only
        /// works on existing items.
        /// </summary>
        private void LoadClientSettings(PasswordResetSettings settings)
        {
            if (ProviderManager.UseClaimsAuthentication)
            {
                // The provider type list is filled only under claims authentication, so only then
                // is there an item to select.
                ControlUtility.SetDropDownSelectedValue(RadioClaimsProviderTypes,
                    ConvertUtility.ConvertIntegerToString((int)settings.Authentication));
            }
            this.listEnabled.SelectedIndex = (settings.Enabled)
                             ? 0
                             : 1;


            TxtDomain.Text = settings.Domain;
            txtAdminName.Text = settings.AdminName;
            // OnPreRender later sets the box's rendered value attribute to the mask when a
            // password is held; the password used for saving comes from the view state entry set
            // on the next line, not from this box.
            txtAdminPassword.Text = settings.AdminPassword;
            AdminPassword = settings.AdminPassword;
            ControlUtility.SetDropDownSelectedValue(this.listRequiredFields,
                                                          ConvertUtility.ConvertIntegerToString((int)(settings.RequiredFields)));
            txtEmailFrom.Text = settings.EmailFrom;

            checkUseSecurityQuestions.Checked = settings.UseADSecurityQuestions;
            TxtSecurityQuestion1.Text = settings.SecurityQuestion1;
            TxtSecurityAnswer1.Text = settings.SecurityAnswerField1;
            TxtSecurityQuestion2.Text = settings.SecurityQuestion2;
            TxtSecurityAnswer2.Text = settings.SecurityAnswerField2;
            TxtSecurityQuestion3.Text = settings.SecurityQuestion3;
            TxtSecurityAnswer3.Text = settings.SecurityAnswerField3;


            txtMessage_Confirm.Text = settings.PswConfirm_Message;
            txtEmailSubject_Confirm.Text = settings.PswConfirm_EmailSubject;
            txtEmailBody_Confirm.Text = settings.PswConfirm_EmailBody;
            txtEmailBcc_Confirm.Text = settings.PswConfirm_EmailBcc;

            TxtMessage_NewPsw.Text = settings.PswReset_Message;
            txtEmailSubject_NewPsw.Text = settings.PswReset_EmailSubject;
            txtEmailBody_NewPsw.Text = settings.PswReset_EmailBody;
            txtEmailBcc_NewPsw.Text = settings.PswReset_EmailBcc;

            checkSendEmail_PswChanged.Checked = settings.PswChanged_SendEmail;
            txtEmailSubject_PswChanged.Text = settings.PswChanged_EmailSubject;
            txtEmailBody_PswChanged.Text = settings.PswChanged_EmailBody;
            txtEmailBcc_PswChanged.Text = settings.PswChanged_EmailBcc;

            // For a forms provider that can't send confirmation email, OnPreRender clears this
            // check again before rendering.
            checkEnableConfirm.Checked = settings.PswConfirm_Enabled;
            txtEmailSubject_Confirm.Text = settings.PswConfirm_EmailSubject;
            txtEmailBody_Confirm.Text = settings.PswConfirm_EmailBody;
            txtEmailBcc_Confirm.Text = settings.PswConfirm_EmailBcc;

            TxtNewPassword.Text = settings.PasswordReceiveViaWebPartMessage;
            
            // Each radio is checked only when the type matches it, so one of the three is checked
            // for these three values and none for any other; with none checked BuildSettings falls
            // back to ViaEmail.
            EPasswordReceiveType type = settings.PasswordReceiveType;

            RadioReceiveTypeShowOnPage.Checked = (type == EPasswordReceiveType.ViaWebPart);
            RadioReceive_SendEmail.Checked = (type == EPasswordReceiveType.ViaEmail);
            RadioReceiveTypeManually.Checked = (type == EPasswordReceiveType.EnableToManuallySet);

            CheckUnlockAccount.Checked = settings.UnlockAccountAutomatically;
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            // Scroll position restoring is turned off here and again in OnLoad, Page_Load and
            // OnPreRender.
            MaintainScrollPositionOnPostBack = false;
            // Requests view state encryption because the AdminPassword property keeps the
            // directory admin password in view state.
            RegisterRequiresViewStateEncryption();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            MaintainScrollPositionOnPostBack = false;
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            MaintainScrollPositionOnPostBack = false;

            // Renders eight asterisks when a password is held and nothing otherwise; Page_Load
            // treats a posted-back mask as unchanged, so submitting without touching the box keeps
            // the stored password.
            this.txtAdminPassword.Attributes["value"] = (!string.IsNullOrEmpty(AdminPassword))
                                                                ? "********"
                                                                : "";


            // Derived again on every render from the current radio selection, so switching the
            // provider type on a postback changes which options the next render offers.
            var authentication = GetCurrentAuthentication();

            bool visible = (authentication == EPasswordResetAuthentication.Windows ||
                                  authentication == EPasswordResetAuthentication.FBAwithLDAP);

            // For None, which the switch below has no case for, this line is what hides the
            // directory account section; the other controls keep whatever state view state carried
            // from the previous render.
            sectionADAccount.Visible = visible;

            switch (authentication)
            {
                case EPasswordResetAuthentication.Windows:
                case EPasswordResetAuthentication.FBAwithLDAP:
                    sectionADAccount.Visible = true;
                    checkUseSecurityQuestions.Enabled = true;
                    ContSecurityQuestions.Visible = true;
                    checkEnableConfirm.Enabled = true;
                    RadioReceiveTypeManually.Enabled = true;
                    break;

                case EPasswordResetAuthentication.FBA:
                    MembershipProvider fbaProvider = ProviderManager.FBAProvider;

                    sectionADAccount.Visible = false;
                    checkUseSecurityQuestions.Enabled = false;
                    // Disabled and only mirrors whether the membership provider itself requires a
                    // question and answer; with no provider it is unchecked.
                    checkUseSecurityQuestions.Checked = (fbaProvider != null && fbaProvider.RequiresQuestionAndAnswer);

                    ContSecurityQuestions.Visible = false;

                    // When the provider can't support confirmation email the box is disabled and
                    // also unchecked on the next line, so BuildSettings stores PswConfirm_Enabled
                    // as false.
                    checkEnableConfirm.Enabled = PasswordResetSettings.SupportConfirmationEmail(fbaProvider);
                    checkEnableConfirm.Checked = checkEnableConfirm.Checked && checkEnableConfirm.Enabled;

                    // Manual setting is allowed only with a provider that requires no question and
                    // answer or allows password retrieval; BuildSettings applies the same rule
                    // through disableManuallySet. Example: RequiresQuestionAndAnswer true with
                    // EnablePasswordRetrieval false disables it.
                    RadioReceiveTypeManually.Enabled = (fbaProvider != null &&
                        (!fbaProvider.RequiresQuestionAndAnswer || fbaProvider.EnablePasswordRetrieval));

                    RadioReceiveTypeManually.Attributes["defdisabled"] = "true";

                    break;
            }

        }
        #endregion


        #region Validate
        /// <summary>
        /// Server validator for the directory account fields. It checks only when the derived type
        /// is Windows or FBAwithLDAP and reset is enabled; in every other case the page passes with
        /// an empty message.
        /// </summary>
        protected void ValidateADSettings(object source, ServerValidateEventArgs args)
        {
            InputFormCustomValidator validator = (InputFormCustomValidator)source;

            bool bIsValid = true;

            string strErrorMessage = "";

            var authentication = GetCurrentAuthentication();

            if ((authentication == EPasswordResetAuthentication.Windows ||
                 authentication == EPasswordResetAuthentication.FBAwithLDAP) && listEnabled.SelectedIndex == 0)
            {
                // Starts invalid so each failing branch below only has to set the message; only a
                // successful Validate sets it back to true.
                bIsValid = false;
                // The domain is checked before the admin name, so with both empty only the domain
                // error is shown and the domain box gets the focus.
                if (string.IsNullOrEmpty(TxtDomain.Text))
                {
                    strErrorMessage = Jaldevex_PasswordReset.Error_DomainShouldBeSpecified;
                    TxtDomain.Focus();

                }
                else if (string.IsNullOrEmpty(txtAdminName.Text))
                {
                    strErrorMessage = Jaldevex_PasswordReset.Error_AdminNameShouldBeSpecified;
                    txtAdminName.Focus();
                    
                }
                else
                {
                    // With both fields present, the whole form is built into settings and
                    // PasswordResetSettings.Validate decides; its ErrorMessage becomes the
                    // validator's message.
                    PasswordResetSettings settings = BuildSettings();
                    settings.Validate();
                    if (!settings.IsValid)
                    {
                        strErrorMessage = settings.ErrorMessage;
                    }
                    else
                    {
                        bIsValid = true;
                    }
                }
            }

            // Assigned on every call, so a passing run clears a message left from an earlier
            // failure.
            validator.ErrorMessage = strErrorMessage;
            args.IsValid = bIsValid;
        }

        #endregion

        /// <summary>
        /// Reads the form into a new PasswordResetSettings for the derived authentication type.
        /// Fields that don't apply to that type, or that belong to disabled options, are left at
        /// the defaults of a new object rather than copied from the controls.
        /// </summary>
        private PasswordResetSettings BuildSettings()
        {
            var auth = GetCurrentAuthentication();

            bool useQuestions = false;

            switch (auth)
            {
                case EPasswordResetAuthentication.Windows:
                case EPasswordResetAuthentication.FBAwithLDAP:
                    useQuestions = checkUseSecurityQuestions.Checked;
                    break;
            }


            PasswordResetSettings settings = new PasswordResetSettings()
                                                 {
                                                     Authentication = auth,
                                                     Enabled = listEnabled.SelectedIndex == 0,
                                                     RequiredFields = (EPasswordResetRequiredFields)ConvertUtility.ConvertStringToInteger(listRequiredFields.SelectedValue, 0),
                                                     EmailFrom = this.txtEmailFrom.Text,

                                                     PasswordReceiveViaWebPartMessage = TxtNewPassword.Text,
                                                     
                                                     PswReset_Message = this.TxtMessage_NewPsw.Text,
                                                     PswReset_EmailSubject = this.txtEmailSubject_NewPsw.Text,
                                                     PswReset_EmailBcc = this.txtEmailBcc_NewPsw.Text,
                                                     PswReset_EmailBody = this.txtEmailBody_NewPsw.Text,

                                                     PswChanged_SendEmail = checkSendEmail_PswChanged.Checked,
                                                     PswChanged_EmailSubject = this.txtEmailSubject_PswChanged.Text,
                                                     PswChanged_EmailBcc = this.txtEmailBcc_PswChanged.Text,
                                                     PswChanged_EmailBody = this.txtEmailBody_PswChanged.Text,

                                                     UnlockAccountAutomatically = this.CheckUnlockAccount.Checked,
                                                 };


            // ViaEmail is both the starting value and the result when no receive-type radio
            // applies.
            EPasswordReceiveType passwordReceiveType = EPasswordReceiveType.ViaEmail;

            bool isEmailForced = false;
            bool disableManuallySet = false;

            switch (auth)
            {
                case EPasswordResetAuthentication.Windows:
                case EPasswordResetAuthentication.FBAwithLDAP:
                    // For directory types, email is forced when neither security questions nor
                    // confirmation email is on. Example: Windows with both boxes unchecked stores
                    // ViaEmail even when showing on the page is selected.
                    isEmailForced = !checkUseSecurityQuestions.Checked && !checkEnableConfirm.Checked;
                    break;
                case EPasswordResetAuthentication.FBA:
                    MembershipProvider provider = ProviderManager.FBAProvider;
                    // For forms, email is forced when there is no provider, or when the provider
                    // requires no question and answer and confirmation is off.
                    isEmailForced = (provider == null || (!provider.RequiresQuestionAndAnswer && !checkEnableConfirm.Checked));
                    // && binds tighter than ||, so this reads as no provider, or a provider that
                    // requires question and answer while not allowing retrieval; it is the inverse
                    // of the rule OnPreRender uses to enable the manual radio.
                    disableManuallySet = provider == null || provider.RequiresQuestionAndAnswer && !provider.EnablePasswordRetrieval;
                    
                    break;
            }


            if(isEmailForced)
            {
                passwordReceiveType = EPasswordReceiveType.ViaEmail;
            }
            else if (RadioReceiveTypeShowOnPage.Checked)
            {
                passwordReceiveType = EPasswordReceiveType.ViaWebPart;
            }
            else if (RadioReceive_SendEmail.Checked)
            {
                passwordReceiveType = EPasswordReceiveType.ViaEmail;
            }
            else if (RadioReceiveTypeManually.Checked && !disableManuallySet)
            {
                passwordReceiveType = EPasswordReceiveType.EnableToManuallySet;
            }

            
            settings.PasswordReceiveType = passwordReceiveType;

            // Enabled is the state OnPreRender gave the checkbox on the previous render, carried
            // in view state, so a box disabled for a forms provider never turns confirmation on.
            settings.PswConfirm_Enabled = checkEnableConfirm.Checked && checkEnableConfirm.Enabled;

            // Confirmation texts are copied only when confirmation is on; otherwise they keep the
            // new object's defaults and text typed into that section is dropped.
            if (settings.PswConfirm_Enabled)
            {
                settings.PswConfirm_Message = txtMessage_Confirm.Text;
                settings.PswConfirm_EmailSubject = txtEmailSubject_Confirm.Text;
                settings.PswConfirm_EmailBody = txtEmailBody_Confirm.Text;
                settings.PswConfirm_EmailBcc = txtEmailBcc_Confirm.Text;
            }
            switch (auth)
            {
                case EPasswordResetAuthentication.Windows:
                case EPasswordResetAuthentication.FBAwithLDAP:
                    settings.Domain = TxtDomain.Text;
                    settings.AdminName = txtAdminName.Text;
                    // Taken from view state, not the box, because the box posts back only empty
                    // text, the mask or a newly typed value that Page_Load has already copied
                    // there.
                    settings.AdminPassword = AdminPassword;
                    settings.UseADSecurityQuestions = checkUseSecurityQuestions.Checked;
                    // The three question and answer pairs are copied only when questions are used;
                    // otherwise they keep the defaults.
                    if (settings.UseADSecurityQuestions)
                    {
                        settings.SecurityQuestion1 = this.TxtSecurityQuestion1.Text;
                        settings.SecurityAnswerField1 = this.TxtSecurityAnswer1.Text;
                        settings.SecurityQuestion2 = this.TxtSecurityQuestion2.Text;
                        settings.SecurityAnswerField2 = this.TxtSecurityAnswer2.Text;
                        settings.SecurityQuestion3 = this.TxtSecurityQuestion3.Text;
                        settings.SecurityAnswerField3 = this.TxtSecurityAnswer3.Text;
                    }

                    break;
                // Forms, and any type without a case here, keep the defaults of a new object for
                // domain, admin name, admin password and security questions.
                case EPasswordResetAuthentication.FBA:
                    break;
            }

            return settings;
        }

        /// <summary>
        /// Windows mode yields Windows without looking at the page. Forms mode yields the selected
        /// provider item parsed as an integer, with 0 passed as the fallback argument; any other
        /// mode yields None.
        /// </summary>
        private EPasswordResetAuthentication GetCurrentAuthentication()
        {

            var authentication = EPasswordResetAuthentication.None;

            if (ProviderManager.AuthenticationMode == System.Web.Configuration.AuthenticationMode.Windows)
                return EPasswordResetAuthentication.Windows;


            if (ProviderManager.AuthenticationMode == System.Web.Configuration.AuthenticationMode.Forms)
            {
                authentication = (EPasswordResetAuthentication)ConvertUtility.ConvertStringToInteger(RadioClaimsProviderTypes.SelectedValue, 0);
            }
            return authentication;
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            MaintainScrollPositionOnPostBack = false;
            // InitControls must run before LoadClientSettings so the radio lists already hold the
            // items that LoadClientSettings selects.
            InitControls();
            if (!Page.IsPostBack)
            {
                PasswordResetSettings settings = PasswordResetSettings.GetCurrent(this.Web, false);

                LoadClientSettings(settings);
            }
            else if(!string.IsNullOrEmpty(txtAdminPassword.Text) && txtAdminPassword.Text != "********")
            {
                AdminPassword = txtAdminPassword.Text;
            }
        }

        /// <summary>
        /// Sets every label, title and list item on the first request only and relies on view state
        /// to keep them across postbacks; adding the items again on a postback would duplicate
        /// them.
        /// </summary>
        private void InitControls()
        {
            if (!Page.IsPostBack)
            {
                this.Literal_PageTitle.Text = Jaldevex_PasswordReset.Text_PasswordResetSettingsPageTitle;
                this.Literal_PageTitle2.Text = Jaldevex_PasswordReset.Text_PasswordResetSettingsPageTitle;
                
                this.sectionAuth.Title = Jaldevex_PasswordReset.Text_AuthenticationType;
                this.frmZone.LabelText = Jaldevex_PasswordReset.Text_SiteZone;
                this.frmSiteUrl.LabelText = Jaldevex_PasswordReset.Text_SiteUrl;
                this.frmAuthMode.LabelText = Jaldevex_PasswordReset.Text_ClaimsAuthenticationType;
                this.frmClaimsAuth.LabelText = Jaldevex_PasswordReset.Text_ClaimsAuthenticationType;
                
                this.sectionEnable.Title = Jaldevex_PasswordReset.Text_EnablePasswordReset;
                this.frmEnable.LabelText = Jaldevex_PasswordReset.Text_EnablePasswordReset_Question;
                this.listEnabled.Items.Add(new ListItem(Jaldevex_PasswordReset.Text_Yes, "0"));
                this.listEnabled.Items.Add(new ListItem(Jaldevex_PasswordReset.Text_No, "1"));

                this.sectionADAccount.Title = Jaldevex_PasswordReset.Text_ADAccount;
                this.sectionADAccount.Description = Jaldevex_PasswordReset.Text_ADAccount_desc;
                this.frmDomain.LabelText = Jaldevex_PasswordReset.Text_Domain;
                this.frmAccountName.LabelText = Jaldevex_PasswordReset.Text_ADAccount_Name;
                this.frmAccountPassword.LabelText = Jaldevex_PasswordReset.Text_ADAccount_Password;

                this.sectionRequiredFields.Title = Jaldevex_PasswordReset.Text_RequiredFields;
                this.frmRequiredFields.LabelText = string.Format("{0}:",Jaldevex_PasswordReset.Text_RequiredFields);
                // Each item value is the integer of its EPasswordResetRequiredFields member, the
                // same form LoadClientSettings selects and BuildSettings parses.
                this.listRequiredFields.Items.Add(new ListItem(Jaldevex_PasswordReset.Text_Username, ConvertUtility.ConvertIntegerToString((int)EPasswordResetRequiredFields.Username)));
                this.listRequiredFields.Items.Add(new ListItem(Jaldevex_PasswordReset.Text_EmailAddress, ConvertUtility.ConvertIntegerToString((int)EPasswordResetRequiredFields.Email)));
                this.listRequiredFields.Items.Add(new ListItem(Jaldevex_PasswordReset.Text_UsernameAndEmail, ConvertUtility.ConvertIntegerToString((int)EPasswordResetRequiredFields.UsernameAndEmail)));
                this.listRequiredFields.Items.Add(new ListItem(Jaldevex_PasswordReset.Text_UsernameOrEmail, ConvertUtility.ConvertIntegerToString((int)EPasswordResetRequiredFields.UsernameOrEmail)));

                this.sectionADSecurityQuestions.Title = Jaldevex_PasswordReset.Text_SecurityQuestions;
                this.sectionADSecurityQuestions.Description = Jaldevex_PasswordReset.Text_SecurityQuestions_desc;
                

                checkUseSecurityQuestions.Text = Jaldevex_PasswordReset.Text_SecurityQuestions_Enable;
                // Each format string gets the question number, 1 to 3, as its only argument.
                FormSecurityQuestion1.LabelText = string.Format(Jaldevex_PasswordReset.Text_SecurityQuestion_QuestionFormat, 1);
                FormSecurityAnswer1.LabelText = string.Format(Jaldevex_PasswordReset.Text_SecurityQuestion_AnswerFormat, 1);
                FormSecurityQuestion2.LabelText = string.Format(Jaldevex_PasswordReset.Text_SecurityQuestion_QuestionFormat, 2);
                FormSecurityAnswer2.LabelText = string.Format(Jaldevex_PasswordReset.Text_SecurityQuestion_AnswerFormat, 2);
                FormSecurityQuestion3.LabelText = string.Format(Jaldevex_PasswordReset.Text_SecurityQuestion_QuestionFormat, 3);
                FormSecurityAnswer3.LabelText = string.Format(Jaldevex_PasswordReset.Text_SecurityQuestion_AnswerFormat, 3);

                this.sectionEmailConfirmation.Title = Jaldevex_PasswordReset.Text_ConfirmationEmail;
                this.sectionEmailConfirmation.Description = Jaldevex_PasswordReset.Text_ConfirmationEmail_desc;

                checkEnableConfirm.Text = Jaldevex_PasswordReset.Text_ConfirmationEmail_Enable;
                frmEmailSubject_Confirm.LabelText = Jaldevex_PasswordReset.Text_EmailSubject;
                frmEmailBody_Confirm.LabelText = Jaldevex_PasswordReset.Text_EmailBody;
                frmEmailBcc_Confirm.LabelText = Jaldevex_PasswordReset.Text_EmailBcc;

                this.sectionReceiveType.Title = Jaldevex_PasswordReset.Text_PasswordReceiveType;
                this.sectionReceiveType.Description = Jaldevex_PasswordReset.Text_PasswordReceiveType_desc;
                this.RadioReceiveTypeShowOnPage.Text = Jaldevex_PasswordReset.Text_PasswordReceiveType_ViaWebPart;
                this.RadioReceive_SendEmail.Text = Jaldevex_PasswordReset.Text_PasswordReceiveType_ViaEmail;
                this.RadioReceiveTypeManually.Text = Jaldevex_PasswordReset.Text_PasswordReceiveType_ManuallySet;
                this.frmEmailSubject_NewPsw.LabelText = Jaldevex_PasswordReset.Text_EmailSubject;
                this.frmEmailBody_NewPsw.LabelText = Jaldevex_PasswordReset.Text_EmailBody;
                this.frmEmailBcc_NewPsw.LabelText = Jaldevex_PasswordReset.Text_EmailBcc;

                this.sectionAdditionalSettings.Title = Jaldevex_PasswordReset.Text_AdditionallSettings;
                this.sectionAdditionalSettings.Description = Jaldevex_PasswordReset.Text_AdditionalSettings_desc;
                this.frmEmailFrom.LabelText = Jaldevex_PasswordReset.Text_EmailFrom;
                this.LiteralEmailFromDescription.Text = Jaldevex_PasswordReset.Text_EmailFromExamples;

                this.sectionPasswordChangedSettings.Title = Jaldevex_PasswordReset.Text_PasswordChangedSettings;
                this.sectionPasswordChangedSettings.Description = Jaldevex_PasswordReset.Text_PasswordChangedSettings_desc;
                this.checkSendEmail_PswChanged.Text = Jaldevex_PasswordReset.Text_SendEmailOnPasswordChange;
                this.frmEmailSubject_PswChanged.LabelText = Jaldevex_PasswordReset.Text_EmailSubject;
                this.frmEmailBody_PswChanged.LabelText = Jaldevex_PasswordReset.Text_EmailBody;
                this.frmEmailBcc_PswChanged.LabelText = Jaldevex_PasswordReset.Text_EmailBcc;

                this.LiteralZone.Text = Site.Zone.ToString();
                this.LiteralSiteUrl.Text = Site.Url;

                // Only Windows, Passport and Forms get a label; any other mode leaves the literal
                // empty.
                switch (ProviderManager.AuthenticationMode)
                {
                    case System.Web.Configuration.AuthenticationMode.Windows:
                        LiteralAuthMode.Text = "Windows";
                        break;
                    case System.Web.Configuration.AuthenticationMode.Passport:
                        LiteralAuthMode.Text = "Passport";
                        break;
                    case System.Web.Configuration.AuthenticationMode.Forms:
                        LiteralAuthMode.Text = "Forms";
                        break;
                }

                // Under claims authentication the mode literal is swapped for the provider type
                // list, which is rebuilt from the IIS settings that ProviderManager supplies.
                if (ProviderManager.UseClaimsAuthentication)
                {
                    frmClaimsAuth.Visible = true;
                    frmAuthMode.Visible = false;
                    RadioClaimsProviderTypes.Items.Clear();


                    SPIisSettings iisSettings = ProviderManager.IisSettings;
                    if (iisSettings.UseWindowsClaimsAuthenticationProvider)
                    {
                        RadioClaimsProviderTypes.Items.Add(new ListItem("Window Authentication", ConvertUtility.ConvertIntegerToString((int)EPasswordResetAuthentication.Windows)));
                    }
                    if (iisSettings.UseFormsClaimsAuthenticationProvider)
                    {
                        string errorMessage;
                        bool providerFound;
                        // A forms entry is added only when a membership provider is found; with
                        // none, forms users get no item to choose.
                        var provider = ProviderManager.EnsureMembershipProvider(false, out providerFound, out errorMessage);
                        // A forms provider is listed only when EnsureMembershipProvider finds
                        // one. Its class name then decides between the LDAP and plain forms
                        // entries.
                        if (providerFound)
                        {
                            if (string.Equals(provider.GetType().Name, "LdapMembershipProvider", StringComparison.InvariantCultureIgnoreCase))
                            {
                               RadioClaimsProviderTypes.Items.Add(new ListItem("FBA with LDAP Membership Provider", ConvertUtility.ConvertIntegerToString((int)EPasswordResetAuthentication.FBAwithLDAP)));
                           
                            }
                            else
                            {
                                RadioClaimsProviderTypes.Items.Add(new ListItem("Forms Based Authentication", ConvertUtility.ConvertIntegerToString((int)EPasswordResetAuthentication.FBA)));
                            }
                            
                        }
                    }
                    // A trusted identity provider is listed but disabled and carries the None
                    // value, so it is shown without being selectable.
                    if (iisSettings.UseTrustedClaimsAuthenticationProvider)
                    {
                        var item = new ListItem("Trusted Identity provider", ConvertUtility.ConvertIntegerToString((int)EPasswordResetAuthentication.None))
                                       {Enabled = false};
                        RadioClaimsProviderTypes.Items.Add(item);
                    }
                }
                else
                {
                    // Without claims the list stays empty, and GetCurrentAuthentication then
                    // parses an empty selection under Forms mode.
                    frmClaimsAuth.Visible = false;
                    frmAuthMode.Visible = true;
                }
            }
        }


    }
}
