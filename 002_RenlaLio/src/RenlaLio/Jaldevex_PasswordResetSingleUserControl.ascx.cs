/*
 * Runs a multi-step password-reset wizard inside a SharePoint web part, switching a MultiView
 * between steps whose enum value is kept in view state. Continue_Click validates the posted step
 * and calls NextStep, which skips steps the settings make inapplicable. OnPreRender then does the
 * work of the step now active, such as sending a confirmation e-mail or resetting and delivering a
 * password. Windows and FBA-with-LDAP accounts go through an elevated directory principal context,
 * FBA accounts through the membership provider. Every step reports through the shared _isValid and
 * _errorMessage fields, and a license check over farm property values enables or disables the
 * entry controls.
 */
using System;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebControls;
using RenlaLio.Layouts.RenlaLio;
using Jaldevex.PasswordResetPL;
using System.Globalization;
using Jaldevex_PasswordReset = RenlaLio.Layouts.Jaldevex_PasswordReset;

namespace RenlaLio.RenlaLio
{
    public partial class RenlaLioUserControl : UserControl
    {
        #region Properties

        /// <summary>
        /// Request-scoped error state. Validators and actions set _isValid to false and put their
        /// text here, later steps test _isValid before doing more, and OnPreRender copies the
        /// message into lblFailure. Both fields start fresh on every request because they are not
        /// kept in view state.
        /// </summary>
        private string _errorMessage = "";
        private bool _isValid = true;
        /// <summary>
        /// Password produced while rendering NewPasswordSet in a generated-password mode;
        /// OnPreRender hands it to ReceiveNewPassword. It stays empty in manual mode, where
        /// Continue_Click uses a local of the same name instead.
        /// </summary>
        private string newPassword = "";
        private DateTime _lastSetDate = DateTime.MinValue;
        private DateTime _ChangePwdAfter = DateTime.MinValue;
        private DateTime pwdExpiry = DateTime.MinValue;
        private TimeSpan _maxPwdAge = TimeSpan.MaxValue;
        private TimeSpan _minPwdAge = TimeSpan.MinValue;
        private string username = "";
        private string domain = "";
        /// <summary>
        /// Public key holder loaded from XML in OnInit and OnPreRender before any license check;
        /// every Check and get method passes the stored license bytes through it.
        /// </summary>
        RSAEncryption myRsa = new RSAEncryption();
        /// <summary>
        /// Set to 1 by a license check once the decoded identifier matches this server, farm or
        /// site collection; nothing resets it during the request.
        /// </summary>
        int licenseMatched = 0;
        /// <summary>
        /// The farm whose property bag holds the trial start date and every license value read by
        /// the license methods.
        /// </summary>
        SPFarm frm = SPFarm.Local;
        /// <summary>
        /// Link to the license page in central administration, built in OnPreRender on the first
        /// load and embedded in every status banner. It is still empty when OnInit runs its own
        /// license check.
        /// </summary>
        string licenselink = "";
        TextInfo enUsTextInfo = new CultureInfo("en-US", false).TextInfo;
        ScriptManager scriptManager = new ScriptManager();
        private PasswordResetWebPart _webpart;
        private ProviderManager _providerManager;
        /// <summary>
        /// Fields of the license text decoded last, split on ';'. Every parse overwrites it, and
        /// userCount reads index 2 from whichever parse ran just before it, so the order of calls
        /// decides whose user limit is applied.
        /// </summary>
        private string[] lsplit;

        /// <summary>
        /// Current wizard step, kept in view state as an int so it survives postbacks. The getter
        /// never returns None: None resolves to ForgotPasswordLink or FillInField depending on
        /// ParentWebPart.ShowForgotPassword, so assigning None restarts the wizard. The setter
        /// builds child controls and syncs the MultiView index at once, so a change shows in the
        /// same request.
        /// </summary>
        public EPasswordResetView ActiveView
        {
            get
            {
                EPasswordResetView view = (EPasswordResetView)ControlUtility.GetViewStateValue(ViewState, "ActiveView", (int)EPasswordResetView.None);
                if (view == EPasswordResetView.None)
                {
                    view = ParentWebPart.ShowForgotPassword ? EPasswordResetView.ForgotPasswordLink : EPasswordResetView.FillInField;
                }
                return view;
            }
            set
            {
                ControlUtility.SetViewStateValue(ViewState, "ActiveView", (int)value, (int)EPasswordResetView.None);
                EnsureChildControls();
                EnsureActiveView();
            }
        }

        /// <summary>
        /// Security answer carried across postbacks in view state. FBA calls pass it to GetPassword
        /// or ResetPassword when the provider requires a question and answer, and it is saved with
        /// the user name behind a confirmation link.
        /// </summary>
        private string FBAPasswordAnswer
        {
            get
            {
                return ControlUtility.GetViewStateValue(ViewState, "FBAPasswordAnswer", "");
            }
            set
            {
                ControlUtility.SetViewStateValue(ViewState, "FBAPasswordAnswer", value, "");
            }
        }

        /// <summary>
        /// The membership user's password question, captured in ValidateAndSetUserNameEmail and
        /// shown as the only question of the SecureQuestions step in FBA mode.
        /// </summary>
        private string FBAPasswordQuestion
        {
            get
            {
                return ControlUtility.GetViewStateValue(ViewState, "FBAPasswordQuestion", "");
            }
            set
            {
                ControlUtility.SetViewStateValue(ViewState, "FBAPasswordQuestion", value, "");
            }
        }

        /// <summary>
        /// Host web part; it must be assigned before any step runs, because Settings, the default
        /// of ActiveView and the forgot-password link text all read through this getter, which
        /// throws while it is unset.
        /// </summary>
        public PasswordResetWebPart ParentWebPart
        {
            get
            {
                if (_webpart == null)
                {
                    throw new Exception("Can not find parent Jaldevex Password Reset Web Part.");
                }
                return _webpart;
            }
            set
            {
                _webpart = value;
            }
        }

        /// <summary>
        /// Created on first use from the current site and reused for the rest of the request; it
        /// supplies the FBA membership provider and checks that it is usable.
        /// </summary>
        private ProviderManager ProviderManager
        {
            get
            {
                if (_providerManager == null)
                {
                    _providerManager = new ProviderManager(SPContext.Current.Site);
                }
                return _providerManager;
            }
        }

        public PasswordResetSettings Settings
        {
            get
            {
                return ParentWebPart.Settings;
            }
        }

        /// <summary>
        /// Address that notifications and templates use, kept in view state.
        /// ValidateAndSetUserNameEmail fills it, and the password-setting steps fill it from the
        /// account when it is still empty, for example after a confirmation link restored only the
        /// user name.
        /// </summary>
        private string UserEmail
        {
            get
            {
                return ControlUtility.GetViewStateValue(ViewState, "UserEmail", "");
            }
            set
            {
                ControlUtility.SetViewStateValue(ViewState, "UserEmail", value, "");
            }
        }

        /// <summary>
        /// Account name every later step acts on, kept in view state. It is written only after
        /// identity validation succeeds or when a confirmation link restores it in Page_Load.
        /// </summary>
        private string UserName
        {
            get
            {
                return ControlUtility.GetViewStateValue(ViewState, "UserName", "");
            }
            set
            {
                ControlUtility.SetViewStateValue(ViewState, "UserName", value, "");
            }
        }
        
        #endregion

        /// <summary>
        /// Handles the Continue and Save buttons: validates the input of the current step and, on
        /// success, calls NextStep; the work of the next step happens later in OnPreRender. A web
        /// part left with default settings fails before any step runs.
        /// </summary>
        protected void Continue_Click(object sender, EventArgs e)
        {
            if (Settings.IsDefault)
            {
                _errorMessage = "Web Part is not configured for this size zone.";
                _isValid = false;
            }
            if (_isValid)
            {
                switch (ActiveView)
                {
                    // Field checks run first, then the authentication check and the account
                    // lookup, each only while still valid, so the message of the first failure is
                    // the one shown.
                    case EPasswordResetView.FillInField:
                        EPasswordResetRequiredFields requiredFields = Settings.RequiredFields;

                        // Username and UsernameAndEmail both require the user name box;
                        // UsernameOrEmail gets no empty or length check at this point.
                        switch (requiredFields)
                        {
                            case EPasswordResetRequiredFields.Username:
                                {
                                    ValidateUserName(txtUserName.Text);
                                    break;
                                }
                            case EPasswordResetRequiredFields.UsernameAndEmail:
                                {
                                    ValidateUserName(txtUserName.Text);
                                    break;
                                }
                        }

                        if (requiredFields == EPasswordResetRequiredFields.Email || requiredFields == EPasswordResetRequiredFields.UsernameAndEmail)
                        {
                            ValidateUserEmail(txtEmail.Text);
                        }

                        if (_isValid)
                        {
                            // ValidateAuthentication resets _isValid and _errorMessage, which
                            // discards nothing here because it is only reached while still valid.
                            ValidateAuthentication();

                            if (_isValid)
                            {
                                ValidateAndSetUserNameEmail();
                            }
                        }

                        if (_isValid)
                        {
                            NextStep();
                        }

                        break;
                    // In FBA reset-only mode ValidateSecureQuestions already resets the password
                    // and jumps to NewPasswordSet, so the NextStep below then advances from
                    // NewPasswordSet rather than from SecureQuestions.
                    case EPasswordResetView.SecureQuestions:
                        ValidateSecureQuestions();

                        if (_isValid)
                        {
                            // Only the first answer box is stored, the one FBA uses; AD answers
                            // are compared in ValidateADSecureQuestions and not kept.
                            FBAPasswordAnswer = TxtSecureAnswer1.Text;
                            NextStep();
                        }
                        break;
                    case EPasswordResetView.ConfirmationEmail:
                        break;
                    case EPasswordResetView.ConfirmationFeedback:
                        break;
                    // Manual entry: both boxes must match and hold 1 to 249 characters. A
                    // 250-character password typed twice fails with the policy message; two
                    // different values fail with the mismatch message first.
                    case EPasswordResetView.NewPasswordSet:
                        if (txtNewPassword.Text == txtNewPassword2.Text)
                        {
                            if (string.IsNullOrEmpty(txtNewPassword.Text) || txtNewPassword.Text.Length > 249)
                            {
                                _isValid = false;
                                _errorMessage = Jaldevex_PasswordReset.ErrorMsg_PasswordMustMeetPolicy;
                            }
                        }
                        else
                        {
                            _isValid = false;
                            _errorMessage = Jaldevex_PasswordReset.ErrorMsg_PasswordMismatch;
                        }

                        if (_isValid)
                        {
                            // This local holds the typed password for the lambdas below; the field
                            // of the same name is left untouched.
                            var newPassword = txtNewPassword.Text;
                            bool success = false;
                            
                            switch (Settings.Authentication)
                            {
                                case EPasswordResetAuthentication.Windows:
                                case EPasswordResetAuthentication.FBAwithLDAP:
                                    // OpenUserWrapper finds UserName under elevated privileges and
                                    // runs this only for an existing account. A failure from
                                    // SetPassword is wrapped in ADException so its message reaches
                                    // lblFailure.
                                    OpenUserWrapper((user) =>
                                    {
                                        TryCatch.Run(() =>
                                        {
                                            user.SetPassword(newPassword);
                                            
                                            EnsureUnlockADUser(user);

                                            success = true;
                                            UserEmail = user.Email;
                                        }, (ex) =>
                                        {
                                            ADException newEx = new ADException(ex);
                                            _isValid = false;
                                            _errorMessage = newEx.Message;
                                        });
                                    });
                                    break;
                                case EPasswordResetAuthentication.FBA:
                                    var provider = ProviderManager.FBAProvider;
                                    // Without retrieval or reset the current password cannot be
                                    // obtained, and ChangePassword below needs it as the old
                                    // value.
                                    if (!provider.EnablePasswordRetrieval && !provider.EnablePasswordReset)
                                    {
                                        _isValid = false;
                                        _errorMessage = "Error occurred during new password set. Please contact to administrator to resolve the issue.";
                                    }
                                    else
                                    {
                                        TryCatch.Run(() =>
                                        {
                                            string oldPassword = "";

                                            // The old value comes either from retrieval or from a
                                            // reset, which itself returns a fresh password; either
                                            // way ChangePassword then replaces it with the typed
                                            // one. The answer is passed only when the provider
                                            // requires question and answer, otherwise null.
                                            if (provider.EnablePasswordRetrieval)
                                            {
                                                oldPassword = provider.GetPassword(UserName, provider.RequiresQuestionAndAnswer ? FBAPasswordAnswer : null);
                                            }
                                            else
                                            {
                                                oldPassword = provider.ResetPassword(UserName, provider.RequiresQuestionAndAnswer ? FBAPasswordAnswer : null);
                                            }

                                            // Nested so that a failed change reports the
                                            // provider's own message through ADException, while a
                                            // failure obtaining the old password falls to the
                                            // outer handler's generic message.
                                            TryCatch.Run(() =>
                                            {
                                                success = provider.ChangePassword(UserName, oldPassword, newPassword);

                                                EnsureUnlockFBAUser(provider, UserName);
                                            }, (ex) =>
                                            {
                                                ADException newEx = new ADException(ex);
                                                _isValid = false;
                                                _errorMessage = newEx.Message;
                                            });

                                            // The membership user supplies the notification
                                            // address when earlier steps left it empty.
                                            if (string.IsNullOrEmpty(UserEmail))
                                            {
                                                var user = AccountManager.GetUserByName(provider, UserName);
                                                if (user != null)
                                                {
                                                    UserEmail = user.Email;
                                                }
                                            }
                                        }, (ex) =>
                                        {
                                            _isValid = false;
                                            _errorMessage = "Error occurred during new password set. Please contact to administrator to resolve the issue.";
                                        });
                                    }
                                    break;
                            }

                            // Called after every attempt in this step, whether the change
                            // succeeded or not.
                            ConfirmationLinkImpl.RemoveUserConfirmationData(this.Page.Request);

                            // success stays false on any failure, so the password-changed e-mail
                            // and the move to the next step follow only a completed change.
                            if (success)
                            {
                                EnsureSendEmailOnPasswordChanged();

                                NextStep();
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Once the child controls exist, the MultiView is pointed at the stored step.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            EnsureActiveView();
        }

        /// <summary>
        /// The integer value of the enum is used directly as the view index, so the enum order and
        /// the order of views inside multiView must stay aligned.
        /// </summary>
        private void EnsureActiveView()
        {
            multiView.ActiveViewIndex = (int)ActiveView;
        }

        /// <summary>
        /// Sends the password-changed notice only when that setting is on. Subject and body
        /// templates are expanded with the current UserName and UserEmail, so both must be set
        /// before the call; the send result is not checked.
        /// </summary>
        private void EnsureSendEmailOnPasswordChanged()
        {
            if (Settings.PswChanged_SendEmail)
            {
                var web = SPContext.Current.Web;

                TemplateKeysImpl keys = new TemplateKeysImpl(web);
                keys.UserName = UserName;
                keys.UserEmail = UserEmail;

                var subject = keys.ReplaceKeys(Settings.PswChanged_EmailSubject);
                var body = keys.ReplaceKeys(Settings.PswChanged_EmailBody);
                var bcc = Settings.PswChanged_EmailBcc;
                global::RenlaLio.Layouts.RenlaLio.Utility.Email.SendEmail(UserEmail, "", bcc, subject, body, Settings.EmailFrom, web);
            }
        }

        /// <summary>
        /// Unlocking is optional and any exception from it is swallowed, so a failed unlock never
        /// fails or undoes the password change that preceded it.
        /// </summary>
        private void EnsureUnlockADUser(UserWrapper user)
        {
            if(Settings.UnlockAccountAutomatically)
            {
                TryCatch.RunWithoutException(() =>
                {
                    user.Unlock();
                });
            }
        }

        /// <summary>
        /// Looks the membership user up again by name and unlocks it when the setting is on; a
        /// missing user or any exception is ignored so the reset result stands.
        /// </summary>
        private void EnsureUnlockFBAUser(MembershipProvider provider, string userName)
        {
            if (Settings.UnlockAccountAutomatically)
            {
                TryCatch.RunWithoutException(() =>
                {
                    var user = AccountManager.GetUserByName(provider, userName);
                    if (user != null)
                    {
                        user.UnlockUser();
                    }
                });
            }
        }

        /// <summary>
        /// Builds a 14-character password from a cryptographic generator. One lowercase letter, one
        /// uppercase letter, one digit and one symbol are placed first so each class is present,
        /// the other ten come from the combined set, and the first four positions are then swapped
        /// with random slots so the guaranteed characters do not always lead.
        /// </summary>
        private string GeneratePassword()
        {
            int passwordLength = 14;
            RandomNumberGenerator random = new RNGCryptoServiceProvider();

            const string lowerC = "abcdefghijklmnopqrstuvwxyz";
            const string upperC = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            const string numbers = "1234567890";
            const string special = "!@#$%&[]+=";

            // Combined set of 26 + 26 + 10 + 10 = 72 characters: lowercase at 0-25, uppercase at
            // 26-51, digits at 52-61, symbols at 62-71.
            string set = lowerC + upperC + numbers + special;

            char[] chars = new char[passwordLength];

            chars[0] = lowerC[NextRandom(random, lowerC.Length)];
            chars[1] = upperC[NextRandom(random, upperC.Length)];
            chars[2] = numbers[NextRandom(random, numbers.Length)];
            chars[3] = special[NextRandom(random, special.Length)];

            //Note: i must start on 4 as the first 4 chars are already set
            for (int i = 4; i < passwordLength; i++)
            {
                chars[i] = set[NextRandom(random, set.Length)];
            }

            // Each of the first four positions is swapped with a random index from 0 to 13;
            // landing on itself is skipped, and landing on another of the first four just
            // exchanges two guaranteed characters.
            for (int i = 0; i < 4; i++)
            {
                int swapIndex = NextRandom(random, passwordLength);

                if (i != swapIndex)
                {
                    char currentChar = chars[i];
                    chars[i] = chars[swapIndex];
                    chars[swapIndex] = currentChar;
                }
            }

            return new string(chars);
        }

        /// <summary>
        /// Maps four random bytes, read as an unsigned int, into 0..maxValue-1 by remainder. For
        /// example, bytes giving 1000 with maxValue 72 yield 1000 % 72 = 64, the third symbol of
        /// the combined set. maxValue must be positive or the remainder throws.
        /// </summary>
        private static int NextRandom(RandomNumberGenerator random, int maxValue)
        {
            byte[] buffer = new byte[4];
            random.GetBytes(buffer);
            return (int)(BitConverter.ToUInt32(buffer, 0) % (uint)maxValue);
        }

        /// <summary>
        /// Leaves the link step for the entry form; the setter stores and applies the step right
        /// away.
        /// </summary>
        protected void linkForgotPassword_Click(object sender, EventArgs e)
        {
            ActiveView = EPasswordResetView.FillInField;
        }

        /// <summary>
        /// Scans the enum values after the current step up to SuccessMessage and activates the
        /// first one the settings allow. SecureQuestions needs the AD questions setting or an FBA
        /// provider that requires answers, both confirmation steps need PswConfirm_Enabled
        /// (ConfirmationEmail under FBA also needs provider support), and any other value is taken
        /// at once. Finding nothing assigns None, which restarts the wizard.
        /// </summary>
        private void NextStep()
        {
            EPasswordResetView currentView = ActiveView;
            EPasswordResetView nextView = EPasswordResetView.None;

            //try to get next view
            for (int next = (int)currentView + 1; next <= (int)EPasswordResetView.SuccessMessage; next++)
            {
                EPasswordResetView candidateView = (EPasswordResetView)next;
                // For example, from FillInField with AD questions off and confirmation off,
                // SecureQuestions, ConfirmationEmail and ConfirmationFeedback are all skipped and
                // the first later value reaching the default case is chosen.
                switch (candidateView)
                {
                    case EPasswordResetView.FillInField:
                        nextView = candidateView;
                        break;
                    case EPasswordResetView.SecureQuestions:
                        // Display QA when it is enabled
                        switch (Settings.Authentication)
                        {
                            // Windows, FBA-with-LDAP and any unrecognised type share the default
                            // branch and follow the AD questions setting.
                            case EPasswordResetAuthentication.Windows:
                            case EPasswordResetAuthentication.FBAwithLDAP:
                            default:
                                if (Settings.UseADSecurityQuestions) nextView = candidateView;
                                break;
                            case EPasswordResetAuthentication.FBA:
                                if (ProviderManager.FBAProvider.RequiresQuestionAndAnswer) nextView = candidateView;
                                break;
                        };
                        break;
                    case EPasswordResetView.ConfirmationEmail:
                        if (Settings.PswConfirm_Enabled)
                        {
                            switch (Settings.Authentication)
                            {
                                case EPasswordResetAuthentication.Windows:
                                case EPasswordResetAuthentication.FBAwithLDAP:
                                    nextView = candidateView;
                                    break;
                                case EPasswordResetAuthentication.FBA:
                                    if (PasswordResetSettings.SupportConfirmationEmail(ProviderManager.FBAProvider))
                                    {
                                        nextView = candidateView;
                                    }
                                    break;
                            }

                        }
                        break;
                    // Reached here only with confirmation enabled; Page_Load also enters it
                    // directly when a confirmation link is opened.
                    case EPasswordResetView.ConfirmationFeedback:
                        if (Settings.PswConfirm_Enabled)
                        {
                            nextView = candidateView;
                        }
                        break;
                    default:
                        nextView = candidateView;
                        break;

                }

                // The loop stops at the first accepted step; later candidates are never looked at.
                if (nextView != EPasswordResetView.None)
                {
                    break;
                }
            }

            // Assigning through the property stores the step and switches the MultiView
            // immediately.
            ActiveView = nextView;
        }


        #region OnInit

        /// <summary>
        /// On the first load only, handles a confirmation redirect and runs the license check under
        /// the process identity with the public key loaded; postbacks skip the whole block,
        /// including EnsureChildControls.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            if (!Page.IsPostBack)
            {
                ConfirmationLinkImpl.EnsureConfirmationRedirect(Page.Request, Page.Response);             
                
                // WindowsIdentity.Impersonate with a zero token reverts to the process identity
                // until the using block ends, so the farm property bag is read as the application
                // pool account.
                using (System.IDisposable impersonationContext = System.Security.Principal.WindowsIdentity.Impersonate(System.IntPtr.Zero))
                { 
                    #region License Code 2

                    string publicXMLString = @"<RSAKeyValue><Modulus>l2/yQULwQw4lxDy0DmRP4ZkXawHncwoT1J7KQ2GSPpz5mipYr8B6qF69J/RHIQAEnfVjmPV8LCMhdRWSTFikpISNlnj/Ua/rsSIvpMpe0qRq3UY9J/A/jcQvrd8599dIBBAYRS+MdOJBt4A5BkI1QcImuwwc9guQiXq7zMBun18=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
                    // The key must be loaded before CheckLicense because every license parse
                    // passes through myRsa. licenselink is still empty at this point; OnPreRender
                    // builds it and runs the check again, rewriting the banner text.
                    myRsa.LoadPublicFromXml(publicXMLString);
                    LicenseStatus.Visible = false;
                    CheckLicense();

                    #endregion
                }
                EnsureChildControls();
            }
        }

        #endregion

        /// <summary>
        /// Localised captions are applied on every request, after the base load processing has run.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            LiteralUserName.Text = Jaldevex_PasswordReset.Text_Username;
            LiteralEmailAddress.Text = Jaldevex_PasswordReset.Text_EmailAddress;
            LiteralUserNameOrEmail.Text = Jaldevex_PasswordReset.Text_UsernameOrEmail;
            LiteralNewPasword.Text = Jaldevex_PasswordReset.Text_NewPassword;
            LiteralNewPasswordConfirm.Text = Jaldevex_PasswordReset.Text_NewPasswordConfirm;
            BtnContinue2.Text = Jaldevex_PasswordReset.Text_Continue;
            btnSave.Text = Jaldevex_PasswordReset.Text_SaveChanges;
        }

        /// <summary>
        /// Runs after the click handlers, so it sees the step they chose. On the first load it
        /// builds licenselink and repeats the license check; it then performs the work of the
        /// active step, which for ConfirmationEmail and generated-password NewPasswordSet means
        /// sending mail or changing the account while rendering, and finally shows or hides
        /// lblFailure from _isValid.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);


            #region License Code 3
            string publicXMLString = @"<RSAKeyValue><Modulus>l2/yQULwQw4lxDy0DmRP4ZkXawHncwoT1J7KQ2GSPpz5mipYr8B6qF69J/RHIQAEnfVjmPV8LCMhdRWSTFikpISNlnj/Ua/rsSIvpMpe0qRq3UY9J/A/jcQvrd8599dIBBAYRS+MdOJBt4A5BkI1QcImuwwc9guQiXq7zMBun18=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
            
            using (System.IDisposable impersonationContext = System.Security.Principal.WindowsIdentity.Impersonate(System.IntPtr.Zero))
            {
                if (!IsPostBack)
                {
                    // The first site of the central administration web application supplies the
                    // base URL, and the IDs of the current site collection and the local server go
                    // into the query string; both sites are disposed by the using blocks.
                    using (SPSite st = new SPSite(SPContext.Current.Site.Url))
                    {
                        SPAdministrationWebApplication appAdmin = SPAdministrationWebApplication.Local;
                        using (SPSite mysite = appAdmin.Sites[0])
                        {
                            SPServer srv = SPServer.Local;
                            string srv_id = srv.Id.ToString();
                            string site_id = st.ID.ToString();
                            licenselink = mysite.Url + "/_admin/Jaldevex.PasswordResetPL/ProductLicense.aspx?fid=b44f57d2-1dd4-4a33-8df8-19204cbb3949&sid=" + site_id + "&sv=" + srv_id;
                        }
                    }
                    myRsa.LoadPublicFromXml(publicXMLString);
                    LicenseStatus.Visible = false;
                    CheckLicense();
                }
            }
            #endregion

            switch (ActiveView)
            {
                case EPasswordResetView.ForgotPasswordLink:
                    linkForgotPassword.Text = ParentWebPart.ForgotPasswordLinkText;
                    break;
                case EPasswordResetView.FillInField:
                    EPasswordResetRequiredFields requiredFields = Settings.RequiredFields;
                    // Rows follow RequiredFields: Username, Email or both get their own rows,
                    // while UsernameOrEmail shows only the combined row.
                    rowUsername.Visible = requiredFields == EPasswordResetRequiredFields.Username || requiredFields == EPasswordResetRequiredFields.UsernameAndEmail;
                    rowEmail.Visible = requiredFields == EPasswordResetRequiredFields.Email || requiredFields == EPasswordResetRequiredFields.UsernameAndEmail;
                    rowUsernameOrEmail.Visible = requiredFields == EPasswordResetRequiredFields.UsernameOrEmail;
                    break;
                case EPasswordResetView.SecureQuestions:
                    {
                        var settings = Settings;

                        // Question slot q owns two rows, q*2 for the question and q*2+1 for the
                        // answer, and three literals, q*3 caption, q*3+1 question text and q*3+2
                        // answer caption; the array order must follow that layout.
                        var rows = new HtmlTableRow[] { rowQuestion1, rowAnswer1, rowQuestion2, rowAnswer2, rowQuestion3, rowAnswer3 };
                        var labels = new Literal[] { Literal_SecureQuestion1Caption, Literal_SecureQuestion1, Literal_SecureAnswer1Caption, Literal_SecureQuestion2Caption, Literal_SecureQuestion2, Literal_SecureAnswer2Caption, Literal_SecureQuestion3Caption, Literal_SecureQuestion3, Literal_SecureAnswer3Caption };

                        int questionCounter = 0;
                        Literal questionLabel = null;

                        // AD modes show up to three configured questions; FBA shows only the
                        // single question stored from the membership user.
                        string[] questions;
                        if (Settings.Authentication == EPasswordResetAuthentication.Windows || Settings.Authentication == EPasswordResetAuthentication.FBAwithLDAP)
                        {
                            questions = settings.ADSecurityQuestions;
                        }
                        else
                        {
                            questions = new string[] { FBAPasswordQuestion };
                        }

                        // Empty slots are hidden and numbering counts only visible slots:
                        // questions {"A", "", "C"} show "Security Question #1" for A, hide the
                        // second slot and show "#2" for C.
                        for (int q = 0; q < 3; q++) //we only have 3 questions and answer always for now
                        {
                            string question = q < questions.Length ? questions[q] : null;
                            bool hideRow = string.IsNullOrEmpty(question);

                            rows[q * 2].Visible = !hideRow;
                            rows[q * 2 + 1].Visible = !hideRow;

                            if (hideRow == false)
                            {
                                questionCounter++;

                                labels[q * 3].Text = string.Format("Security Question #{0}:&nbsp;", questionCounter);
                                
                                labels[q * 3 + 1].Text = question;
                                labels[q * 3 + 2].Text = "Answer:";

                                questionLabel = labels[q * 3];
                            }
                        }

                        // With exactly one visible question the number is dropped; questionLabel
                        // points at that question's caption.
                        if(questionCounter == 1 && questionLabel != null)
                        {
                            questionLabel.Text = "Security Question:&nbsp;";
                        }
                    } 
                    
                    break;
                case EPasswordResetView.ConfirmationEmail:
                    // Without an address no confirmation can be mailed, so the step fails before
                    // any data is saved.
                    if (string.IsNullOrEmpty(UserEmail))
                    {
                        _errorMessage = "We are unable to find a email account for your login. Please contact administrator to have your password reset.";
                        _isValid = false;
                    }
                    if (_isValid)
                    {
                        // The token returned for the saved user name and answer goes into the
                        // mailed link, and Page_Load reads that data back when the link is opened.
                        // If the send fails, the data saved for the token is removed again and the
                        // error is shown instead of the success text.
                        var token = ConfirmationLinkImpl.SaveUserConfirmationData(UserName, FBAPasswordAnswer);
                        var confirmLink = ConfirmationLinkImpl.GenerateConfirmationLink(Request, token);
                        var web = SPContext.Current.Web;

                        TemplateKeysImpl keys = new TemplateKeysImpl(web);
                        keys.UserName = UserName;
                        keys.UserEmail = UserEmail;
                        keys.ConfirmationLink = confirmLink;

                        var subject = keys.ReplaceKeys(Settings.PswConfirm_EmailSubject);
                        var body = keys.ReplaceKeys(Settings.PswConfirm_EmailBody);
                        var bcc = Settings.PswConfirm_EmailBcc;
                        if (global::RenlaLio.Layouts.RenlaLio.Utility.Email.SendEmail(UserEmail, "", bcc, subject, body, Settings.EmailFrom, web))
                        {
                            LblConfirmSuccess.Text = keys.ReplaceKeys(Settings.PswConfirm_Message);
                            LblConfirmSuccess.Visible = true;
                        }
                        else
                        {
                            ConfirmationLinkImpl.RemoveUserConfirmationData(token);
                            _errorMessage = "Confirmation e-mail cannot be sent. Please contact to administrator to resolve the issue.";
                            _isValid = false;
                        }
                    }
                    break;
                case EPasswordResetView.NewPasswordSet:

                    // Only generated-password modes act here; in manual mode the password is set
                    // by Continue_Click and this step just shows the entry form.
                    if (Settings.PasswordReceiveType != EPasswordReceiveType.EnableToManuallySet)
                    {
                        switch (Settings.Authentication)
                        {
                            case EPasswordResetAuthentication.Windows:
                            case EPasswordResetAuthentication.FBAwithLDAP:
                                OpenUserWrapper((user) =>
                                {
                                    // Generated inside the callback, so no password is produced
                                    // unless OpenUserWrapper found the account.
                                    newPassword = GeneratePassword();
                                    TryCatch.Run(() =>
                                    {
                                        user.SetPassword(newPassword);

                                        EnsureUnlockADUser(user);

                                        UserEmail = user.Email;
                                    }, (ex) =>
                                    {
                                        _isValid = false;
                                        _errorMessage = "Error occurred during password reset. Please contact to administrator to resolve the issue.";
                                    });
                                });
                                break;
                            case EPasswordResetAuthentication.FBA:
                                var provider = ProviderManager.FBAProvider;
                                // Reset is tried first because the provider then returns the new
                                // password itself. With only retrieval, the current password is
                                // read and changed to a generated one; with neither,
                                // NotSupportedException is thrown.
                                if (provider.EnablePasswordReset)
                                {
                                    newPassword = provider.ResetPassword(UserName, provider.RequiresQuestionAndAnswer ? FBAPasswordAnswer : null);
                                    EnsureUnlockFBAUser(provider, UserName);

                                    if (string.IsNullOrEmpty(UserEmail))
                                    {
                                        var user = AccountManager.GetUserByName(provider, UserName);
                                        if (user != null)
                                        {
                                            UserEmail = user.Email;
                                        }
                                    }

                                }
                                else if (provider.EnablePasswordRetrieval)
                                {
                                    var oldPassword = provider.GetPassword(UserName, provider.RequiresQuestionAndAnswer ? FBAPasswordAnswer : null);
                                    
                                    var newPwd = GeneratePassword();
                                    provider.ChangePassword(UserName, oldPassword, newPwd);

                                    EnsureUnlockFBAUser(provider, UserName);

                                    newPassword = newPwd;
                                }
                                else
                                {
                                    throw new NotSupportedException();
                                }
                                break;
                        }

                        // Called after either authentication branch, whatever the outcome.
                        ConfirmationLinkImpl.RemoveUserConfirmationData(this.Page.Request);
                    }

                    // In manual mode newPassword is still empty here, and ReceiveNewPassword
                    // receives that empty value, which selects the manual sub-view of
                    // MultiPasswordReceive.
                    if (_isValid)
                    {
                        ReceiveNewPassword(newPassword);
                    }

                    break;
                case EPasswordResetView.SuccessMessage:
                    lblSuccess.Text = "Your password has been changed.";
                    break; 
            }  

            // Any step that cleared _isValid during this request, including the click handler,
            // surfaces its message here.
            if (!_isValid)
            {
                lblFailure.Text = _errorMessage;
                lblFailure.Visible = true;
            }
            else
            {
                lblFailure.Visible = false;
            }
        }

        /// <summary>
        /// Checks UserName from view state, then under elevated privileges opens the admin
        /// principal context and a UserWrapper, invoking the handler only for an existing account.
        /// Both are disposed when the handler returns, so the handler must finish its directory
        /// work inside the call. A missing user or invalid admin credentials set the error instead.
        /// </summary>
        private void OpenUserWrapper(OpenUserWrapperHandler handler)
        {
            SPSecurity.CodeToRunElevated run = () =>
            {
                bool success = false;
                if (_isValid)
                {
                    using (PrincipalContext context = Settings.CreateAdminPrincipal(out success))
                    {
                        if (success)
                        {
                            using (var user = new UserWrapper(context, UserName))
                            {
                                if (user.Exist)
                                {
                                    handler.Invoke(user);
                                }
                                else
                                {
                                    _isValid = false;
                                    _errorMessage = Jaldevex_PasswordReset.ErrorMsg_UserDoesNotExist;
                                }
                            }
                        }
                        else
                        {
                            _isValid = false;
                            _errorMessage = Jaldevex_PasswordReset.Error_AdminAccountIsNotValid;
                        }
                    }
                }
            };

            ValidateUserName(UserName);
            if (_isValid)
            {
                SecurityUtility.RunWithElevatedPrivileges(run);
            }
        }

        /// <summary>
        /// On postback, the "ResetPassword" argument restarts at the entry form, and steps that act
        /// by themselves while rendering (the confirmation steps, generated-password set, success)
        /// are reset to None so a postback from them starts over instead of repeating their action.
        /// On the first load, a confirmation token restores the user and answer and advances past
        /// ConfirmationFeedback.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            CssRegistration.Register("/_layouts/RenlaLio/passwordreset.css");

            if (Page.IsPostBack)
            {
                // Matches the argument posted by the link inside the expired-request message set
                // further down.
                if (string.Equals(Page.Request.Form["__EventArgument"], "ResetPassword", StringComparison.InvariantCultureIgnoreCase))
                {
                    ActiveView = EPasswordResetView.FillInField;
                }
                else if ((ActiveView == EPasswordResetView.ConfirmationEmail) ||
                    (ActiveView == EPasswordResetView.ConfirmationFeedback) ||
                    ((ActiveView == EPasswordResetView.NewPasswordSet) && (Settings.PasswordReceiveType != EPasswordReceiveType.EnableToManuallySet)) ||
                    (ActiveView == EPasswordResetView.SuccessMessage))
                {
                    ActiveView = EPasswordResetView.None;
                }
            }
            else
            {
                var token = ConfirmationLinkImpl.GetConfirmationLinkToken(Request, true);
                if (!string.IsNullOrEmpty(token))
                {
                    ActiveView = EPasswordResetView.ConfirmationFeedback;

                    string userName = "";
                    string answer = "";
                    ConfirmationLinkImpl.GetSavedUserConfirmationData(token, out userName, out answer);

                    // An empty user name means no saved data was returned for the token; this is
                    // reported as an expired request whose link posts back "ResetPassword".
                    if (!string.IsNullOrEmpty(userName))
                    {
                        UserName = userName;
                        FBAPasswordAnswer = answer;
                        NextStep();
                    }
                    else
                    {
                        _isValid = false;
                        _errorMessage = "Your forgotten password request has expired. Please contact your administrator to reset your password, or click the link below.<br/><a href=\"javascript:__doPostBack('','ResetPassword')\">Request a new forgotten password</a>";
                    }
                }
            }
        }

        /// <summary>
        /// A value containing '@' is taken as an e-mail and anything else as a user name, so
        /// "user1" fills only userName; null or empty leaves both outputs empty.
        /// </summary>
        private void ParseUserNameAndEmail(string userData, out string userName, out string userEmail)
        {
            userEmail = "";
            userName = "";
            if (!string.IsNullOrEmpty(userData))
            {
                if (userData.Contains("@"))
                {
                    userEmail = userData;
                }
                else
                {
                    userName = userData;
                }
            }
        }

        /// <summary>
        /// Delivers the new password according to PasswordReceiveType, whose integer value also
        /// selects the sub-view of MultiPasswordReceive. Via web part the expanded message, with
        /// NewPassword among its template keys, appears on the page; via e-mail a failed send sets
        /// the error. The password-changed notice is then sent whenever no exception was thrown.
        /// </summary>
        private void ReceiveNewPassword(string newPassword)
        {
            var web = SPContext.Current.Web;

            TemplateKeysImpl keys = new TemplateKeysImpl(web);
            keys.UserName = UserName;
            keys.UserEmail = UserEmail;
            keys.NewPassword = newPassword;
            
            MultiPasswordReceive.ActiveViewIndex = (int)Settings.PasswordReceiveType;
            switch (Settings.PasswordReceiveType)
            {
                case EPasswordReceiveType.ViaWebPart:
                    LiteralPasswordReceiveViaWebPart.Text = keys.ReplaceKeys(Settings.PasswordReceiveViaWebPartMessage);
                    break;
                case EPasswordReceiveType.ViaEmail:
                    var subject = keys.ReplaceKeys(Settings.PswReset_EmailSubject);
                    var body = keys.ReplaceKeys(Settings.PswReset_EmailBody);
                    var bcc = Settings.PswReset_EmailBcc;
                    if (!global::RenlaLio.Layouts.RenlaLio.Utility.Email.SendEmail(UserEmail, "", bcc, subject, body, Settings.EmailFrom, web))
                    {
                        _errorMessage = "E-mail cannot be sent. Please contact to administrator to resolve the issue.";
                        _isValid = false;
                    }
                    else
                    {
                        LiteralPasswordReceiveViaEmail.Text = keys.ReplaceKeys(Settings.PswReset_Message);
                        LiteralPasswordReceiveViaEmail.Visible = true;
                    }
                    break;
                case EPasswordReceiveType.EnableToManuallySet:
                    break;
                default:
                    throw new NotSupportedException();
            }

            EnsureSendEmailOnPasswordChanged();
        }

        /// <summary>
        /// Compares each trimmed answer with the directory property named by the matching answer
        /// field, ignoring case under the current culture. Slots missing a question or an answer
        /// field are skipped, and both settings arrays must hold at least three entries. A mismatch
        /// marks that slot's validator and clears _isValid without a general error message.
        /// </summary>
        private void ValidateADSecureQuestions(UserWrapper user)
        {
            TextBox[] answerTextboxes = new TextBox[] { TxtSecureAnswer1, TxtSecureAnswer2, TxtSecureAnswer3 };
            CustomValidator[] answerValidators = new CustomValidator[] { ValidatorSecureAnswer1, ValidatorSecureAnswer2, ValidatorSecureAnswer3 };

            string[] questions = Settings.ADSecurityQuestions;
            string[] answers = Settings.ADSecurityAnswerFields;

            for (int q = 0; q < 3; q++) //we only have 3 questions and answer always for now
            {
                string question = questions[q];
                string answerfield = answers[q];

                if (!string.IsNullOrEmpty(question) && !string.IsNullOrEmpty(answerfield))
                {
                    string answer = answerTextboxes[q].Text.Trim();
                    string expectedAnswer = user.GetProperty(answerfield);

                    if (!answer.Equals(expectedAnswer, StringComparison.CurrentCultureIgnoreCase))
                    {
                        CustomValidator validation = answerValidators[q];

                        validation.IsValid = false;
                        validation.ErrorMessage = Jaldevex_PasswordReset.ErrorMsg_IncorrectAnswer;

                        _isValid = false;
                    }
                }
            }
        }

        /// <summary>
        /// Resolves the typed identity to an account and fills whichever of name and e-mail the
        /// user did not type from that account. UserName and UserEmail are written to view state
        /// only if everything stays valid, so later steps never act on a half-checked identity.
        /// </summary>
        private void ValidateAndSetUserNameEmail()
        {
            var requiredFields = Settings.RequiredFields;
            string userName = "";
            string userEmail = "";

            switch (Settings.Authentication)
            {
                case EPasswordResetAuthentication.Windows:
                case EPasswordResetAuthentication.FBAwithLDAP:
                    {
                        // The directory lookup runs elevated with the admin principal context
                        // built from settings; invalid admin credentials fail the step.
                        SecurityUtility.RunWithElevatedPrivileges(() =>
                        {
                            bool success = false;
                            using (PrincipalContext context = Settings.CreateAdminPrincipal(out success))
                            {
                                if (!success)
                                {
                                    _isValid = false;
                                    _errorMessage = Jaldevex_PasswordReset.Error_AdminAccountIsNotValid;
                                }
                                else
                                {
                                    string identity = "";
                                    switch (requiredFields)
                                    {
                                        case EPasswordResetRequiredFields.Username:
                                            userName = txtUserName.Text.Trim();
                                            identity = userName;
                                            break;
                                        case EPasswordResetRequiredFields.Email:
                                            userEmail = txtEmail.Text.Trim();
                                            identity = userEmail;
                                            break;
                                        case EPasswordResetRequiredFields.UsernameAndEmail:
                                            userName = txtUserName.Text.Trim();
                                            userEmail = txtEmail.Text.Trim();
                                            // With both fields required, the name identifies the
                                            // account and the typed e-mail is checked against it
                                            // below.
                                            identity = userName;
                                            break;
                                        case EPasswordResetRequiredFields.UsernameOrEmail:
                                            identity = txtUsernameOrEmail.Text.Trim();
                                            ParseUserNameAndEmail(identity, out userName, out userEmail);
                                            break;
                                    }

                                    using (var user = new UserWrapper(context, identity))
                                    {
                                        if (user.Exist)
                                        {
                                            if (requiredFields == EPasswordResetRequiredFields.UsernameAndEmail)
                                            {
                                                string inputEmail = txtEmail.Text.Trim();

                                                // The typed e-mail matches if it equals the primary
                                                // address or any additional address, ignoring case.
                                                bool emailsMatch = string.Equals(inputEmail, user.Email, StringComparison.OrdinalIgnoreCase);
                                                if (!emailsMatch)
                                                {
                                                    emailsMatch = user.AdditionalEmails.Cast<string>().Contains(inputEmail, StringComparer.OrdinalIgnoreCase);
                                                }

                                                if (!emailsMatch)
                                                {
                                                    _isValid = false;
                                                    _errorMessage = Jaldevex_PasswordReset.ErrorMsg_UsernameAndEmailAreNotMatch;
                                                }
                                            }

                                            // Values the user did not type come from the found
                                            // account, so an e-mail-only entry still yields a user
                                            // name.
                                            if (string.IsNullOrEmpty(userName))
                                            {
                                                userName = user.Name;
                                            }
                                            if (string.IsNullOrEmpty(userEmail))
                                            {
                                                userEmail = user.Email;
                                            }
                                        }
                                        else
                                        {
                                            _isValid = false;
                                            _errorMessage = Jaldevex_PasswordReset.ErrorMsg_UserDoesNotExist;
                                        }
                                    }
                                }
                            }
                        });


                    }
                    break;
                case EPasswordResetAuthentication.FBA:

                    var provider = ProviderManager.FBAProvider;

                    // Outside UsernameOrEmail both boxes are read; a hidden box contributes an
                    // empty string.
                    if (requiredFields != EPasswordResetRequiredFields.UsernameOrEmail)
                    {
                        userName = txtUserName.Text.Trim();
                        userEmail = txtEmail.Text.Trim();
                    }
                    else
                    {
                        var usernameOrEmail = txtUsernameOrEmail.Text.Trim();
                        ParseUserNameAndEmail(usernameOrEmail, out userName, out userEmail);
                    }

                    // E-mail only: the provider maps it to a user name, and an exception from that
                    // call is swallowed, leaving userName empty for the lookup below.
                    if (!string.IsNullOrEmpty(userEmail) && string.IsNullOrEmpty(userName))
                    {
                        try
                        {
                            userName = provider.GetUserNameByEmail(userEmail);
                        }
                        catch
                        {
                        }
                    }

                    var membershipUser = AccountManager.GetUserByName(provider, userName);
                    if (membershipUser == null)
                    {
                        _isValid = false;
                        _errorMessage = Jaldevex_PasswordReset.ErrorMsg_UserDoesNotExist;
                    }
                    else
                    {
                        // Stored now so the SecureQuestions step can display it.
                        if (provider.RequiresQuestionAndAnswer)
                        {
                            FBAPasswordQuestion = membershipUser.PasswordQuestion;
                        }

                        // The FBA path compares the typed e-mail with the primary address only.
                        if (requiredFields == EPasswordResetRequiredFields.UsernameAndEmail && !string.Equals(txtEmail.Text.Trim(), membershipUser.Email, StringComparison.OrdinalIgnoreCase))
                        {
                            _isValid = false;
                            _errorMessage = Jaldevex_PasswordReset.ErrorMsg_UsernameAndEmailAreNotMatch;
                        }

                        if (string.IsNullOrEmpty(userEmail))
                        {
                            userEmail = membershipUser.Email;
                        }
                    }
                    break;
            }

            if (_isValid)
            {
                UserName = userName;
                UserEmail = userEmail;
            }
        }

        #region ValidateAuthentication
        /// <summary>
        /// Resets the error state, then accepts Windows and FBA-with-LDAP as they are, requires a
        /// usable membership provider for FBA, and rejects every other authentication type.
        /// </summary>
        private void ValidateAuthentication()
        {
            _isValid = true;
            _errorMessage = "";
            switch (Settings.Authentication)
            {
                case EPasswordResetAuthentication.Windows:
                case EPasswordResetAuthentication.FBAwithLDAP:
                    break;
                case EPasswordResetAuthentication.FBA:
                    string errorMessage;
                    if (!ProviderManager.EnsureMembershipProvider(false, out errorMessage))
                    {
                        _isValid = false;
                        _errorMessage = errorMessage;
                    }
                    break;
                default:
                    _isValid = false;
                    _errorMessage = string.Format("Password Reset does not support this authentication type.");
                    break;
            }
        }
        #endregion

        /// <summary>
        /// AD answers are compared through OpenUserWrapper and ValidateADSecureQuestions. For FBA
        /// the provider proves the answer: GetPassword or ResetPassword throws on a wrong one, and
        /// any exception becomes an incorrect-answer mark on the first validator with an empty
        /// general message. A provider that requires no answer passes without a check.
        /// </summary>
        private void ValidateSecureQuestions()
        {
            switch (Settings.Authentication)
            {
                case EPasswordResetAuthentication.Windows:
                case EPasswordResetAuthentication.FBAwithLDAP:
                    OpenUserWrapper(ValidateADSecureQuestions);
                    break;
                case EPasswordResetAuthentication.FBA:
                    var provider = ProviderManager.FBAProvider;
                    if (provider.RequiresQuestionAndAnswer)
                    {
                        string answer = TxtSecureAnswer1.Text.Trim();
                        // Answers over 249 characters are refused without calling the provider.
                        if (answer.Length <= 249)
                        {
                            try
                            {
                                if (provider.EnablePasswordRetrieval)
                                {
                                    provider.GetPassword(UserName, answer);
                                }
                                else if (provider.EnablePasswordReset)
                                {
                                    // With reset only, checking the answer already resets the
                                    // password, so the new one is delivered now and the step jumps
                                    // to NewPasswordSet.
                                    var newPwd = provider.ResetPassword(UserName, answer);

                                    EnsureUnlockFBAUser(provider, UserName);

                                    ReceiveNewPassword(newPwd);
                                    ActiveView = EPasswordResetView.NewPasswordSet;
                                }
                                else
                                {
                                    _isValid = false;
                                    _errorMessage = Jaldevex_PasswordReset.Error_FBAMembershipProviderDoesNotSupportPasswordReset;
                                }

                                if (_isValid)
                                {
                                    FBAPasswordAnswer = answer;
                                }
                            }
                            catch
                            {
                                ValidatorSecureAnswer1.IsValid = false;
                                ValidatorSecureAnswer1.ErrorMessage = Jaldevex_PasswordReset.Error_IncorrectAnswer;

                                _isValid = false;
                                _errorMessage = "";
                            }
                        }
                        else
                        {
                            ValidatorSecureAnswer1.IsValid = false;
                            ValidatorSecureAnswer1.ErrorMessage = Jaldevex_PasswordReset.ErrorMsg_IncorrectAnswer;
                            _isValid = false;
                        }
                    }
                    break;
            }

        }

        /// <summary>
        /// Empty or longer than 249 characters fails; the value is not trimmed before the check.
        /// </summary>
        private void ValidateUserEmail(string email)
        {
            if (string.IsNullOrEmpty(email))
            {
                _isValid = false;
                _errorMessage = Jaldevex_PasswordReset.ErrorMsg_NoEmailAddress;
            }
            else if (email.Length > 249)
            {
                _isValid = false;
                _errorMessage = Jaldevex_PasswordReset.ErrorMsg_UsernameAndEmailAreNotMatch;
            }
        }

        /// <summary>
        /// Empty or longer than 249 characters fails; callers pass either the raw text box value or
        /// the name kept in view state.
        /// </summary>
        private void ValidateUserName(string userName)
        {
            if (string.IsNullOrEmpty(userName))
            {
                _isValid = false;
                _errorMessage = Jaldevex_PasswordReset.ErrorMsg_NoUsername;
            }
            else if (userName.Length > 249)
            {
                _isValid = false;
                _errorMessage = Jaldevex_PasswordReset.ErrorMsg_UserDoesNotExist;
            }
        }

        #region License

        /// <summary>
        /// Uses the trial date stored in the farm properties to allow a 30-day window. Before that
        /// date, or more than 30 days after it, the entry controls are disabled under a banner;
        /// inside the window they stay enabled with a countdown, e.g. 10.5 days after the date
        /// ts.Days is 10 and 20 day(s) are shown. A missing value converts to DateTime.MinValue and
        /// disables the controls without a banner.
        /// </summary>
        protected bool CheckTrialLicense()
        {
            bool result = false;
            using (System.IDisposable impersonationContext = System.Security.Principal.WindowsIdentity.Impersonate(System.IntPtr.Zero))
            {
                DateTime timeLimit = Convert.ToDateTime(frm.Properties["Jaldevex_070e294c-7929-4fc1-b904-d74bd7a0a021_Date"]);
                if (timeLimit != DateTime.MinValue)
                {
                    if (DateTime.Now > timeLimit.AddDays(30))
                    {
                        lblLicenseCheck.Value = "1";
                        LicenseStatus.Visible = true;
                        LicenseStatus.Text = @"<div id='s4-statusbarcontainer'><div id='pageStatusBar' class='s4-status-s4' aria-live='polite' aria-relevant='all' style='display: block; '><span id='status_1' role='alert' title='Very Important' tabindex='0'><span id='status_1_hiddenPriMsg' class='ms-hidden'>Very Important Status</span><b><a href='" + licenselink + "' target='_blank' > Trial license EXPIRED. Please, click here to manage license. </a></b>&nbsp;<span id='status_1_body'></span>&nbsp;&nbsp;<br></span></div></div>";
                        txtUserName.Enabled = false;
                        txtEmail.Enabled = false;
                        txtUsernameOrEmail.Enabled = false;
                        btnContinue1.Enabled = false;
                        result = false;
                    }
                    else if (DateTime.Now < timeLimit)
                    {
                        lblLicenseCheck.Value = "1";
                        LicenseStatus.Visible = true;
                        LicenseStatus.Text = "<div id='s4-statusbarcontainer'><div id='pageStatusBar' class='s4-status-s4' aria-live='polite' aria-relevant='all' style='display: block; '><span id='status_1' role='alert' title='Very Important' tabindex='0'><span id='status_1_hiddenPriMsg' class='ms-hidden'>Very Important Status</span><b><a href='" + licenselink + "' target='_blank'>Invalid Trial License.</a></b>&nbsp;<span id='status_1_body'></span>&nbsp;&nbsp;<br></span></div></div>";
                        txtUserName.Enabled = false;
                        txtEmail.Enabled = false;
                        txtUsernameOrEmail.Enabled = false;
                        btnContinue1.Enabled = false;
                        result = false;
                    }
                    else
                    {
                        lblLicenseCheck.Value = "0";
                        TimeSpan ts = DateTime.Now.Subtract(timeLimit);
                        int daysLeft = 30 - ts.Days;
                        LicenseStatus.Visible = true;
                        LicenseStatus.Text = "<div id='s4-statusbarcontainer'><div id='pageStatusBar' class='s4-status-s3' aria-live='polite' aria-relevant='all' style='display: block; '><span id='status_2' role='alert' title='Important' tabindex='0'><span id='status_2_hiddenPriMsg' class='ms-hidden'>Important Status</span><b><a href='" + licenselink + "' target='_blank'>Your trial license for the product will expire in " + daysLeft + " day(s).</a></b>&nbsp;<span id='status_2_body'></span>&nbsp;&nbsp;<br></span></div></div>";
                        txtUserName.Enabled = true;
                        txtEmail.Enabled = true;
                        txtUsernameOrEmail.Enabled = true;
                        btnContinue1.Enabled = true;
                        result = true;
                    }
                }
                else
                {
                    LicenseStatus.Visible = false;
                    lblLicenseCheck.Value = "1";
                    txtUserName.Enabled = false;
                    txtEmail.Enabled = false;
                    txtUsernameOrEmail.Enabled = false;
                    btnContinue1.Enabled = false;
                    result = false;

                }
            }
            return result;
        }

        /// <summary>
        /// Reads the farm property named by str, decodes it from base64, passes it through myRsa
        /// and splits the UTF-8 text on ';'. Field 0 must be "Server" and field 1 this server's ID;
        /// fields 4 and 5 are the start and end dates. Only a current license returns true and
        /// enables the entry controls.
        /// </summary>
        protected bool CheckServerLicense(string str)
        {
            bool result = false;
            using (System.IDisposable impersonationContext = System.Security.Principal.WindowsIdentity.Impersonate(System.IntPtr.Zero))
            {
                try
                {
                    if (!string.IsNullOrEmpty(str))
                    {
                        string lstrBase64_user = Convert.ToString(frm.Properties[str]);
                        lsplit = null;
                        try
                        {
                            byte[] bytesToDecrypt = Convert.FromBase64String(lstrBase64_user);
                            byte[] decryptedData = null;
                            decryptedData = myRsa.PublicDecryption(bytesToDecrypt);
                            string strUTF = System.Text.Encoding.UTF8.GetString(decryptedData);
                            // Decoded text identical to the stored value is not treated as a
                            // license.
                            if (strUTF != lstrBase64_user)
                            {
                                lsplit = strUTF.Split(';');
                                if (lsplit.Length > 0)
                                {
                                    if (lsplit[0] == "Server")
                                    {
                                        SPServer srv = SPServer.Local;
                                        // The Guid converts to its dashed form, so the dashes are
                                        // removed before comparing with field 1.
                                        if (Convert.ToString(srv.Id).Replace("-", "") == lsplit[1])
                                        {
                                            licenseMatched = 1;
                                            #region Dates
                                            if (DateTime.Now < Convert.ToDateTime(lsplit[4]))
                                            {
                                                //not in range
                                                lblLicenseCheck.Value = "1";
                                                LicenseStatus.Visible = true;
                                                LicenseStatus.Text = "<div id='s4-statusbarcontainer'><div id='pageStatusBar' class='s4-status-s4' aria-live='polite' aria-relevant='all' style='display: block; '><span id='status_1' role='alert' title='Very Important' tabindex='0'><span id='status_1_hiddenPriMsg' class='ms-hidden'>Very Important Status</span><b><a href='" + licenselink + "' target='_blank'>Invalid License.</a></b>&nbsp;<span id='status_1_body'></span>&nbsp;&nbsp;<br></span></div></div>";
                                                txtUserName.Enabled = false;
                                                txtEmail.Enabled = false;
                                                txtUsernameOrEmail.Enabled = false;
                                                btnContinue1.Enabled = false;
                                                result = false;
                                            }
                                            else if (DateTime.Now < Convert.ToDateTime(lsplit[5]))
                                            {
                                                //not expired
                                                TimeSpan ts = Convert.ToDateTime(lsplit[5]).Subtract(DateTime.Now);
                                                TimeSpan time = new TimeSpan(1, 0, 0, 0, 0);
                                                ts = ts.Add(time);

                                                if (Math.Abs(ts.Days) <= 30 && Math.Abs(ts.Days) > 0)
                                                {
                                                    //within 30 days
                                                    LicenseStatus.Visible = true;
                                                    LicenseStatus.Text = "<div id='s4-statusbarcontainer'><div id='pageStatusBar' class='s4-status-s3' aria-live='polite' aria-relevant='all' style='display: block; '><span id='status_2' role='alert' title='Important' tabindex='0'><span id='status_2_hiddenPriMsg' class='ms-hidden'>Important Status</span><b><a href='" + licenselink + "' target='_blank'>Your server license for the product will expire in " + Math.Abs(ts.Days) + " day(s).</a></b>&nbsp;<span id='status_2_body'></span>&nbsp;&nbsp;<br></span></div></div>";
                                                }
                                                else
                                                {
                                                    LicenseStatus.Visible = false;
                                                }
                                                lblLicenseCheck.Value = "0";
                                                txtUserName.Enabled = true;
                                                txtEmail.Enabled = true;
                                                txtUsernameOrEmail.Enabled = true;
                                                btnContinue1.Enabled = true;
                                                result = true;
                                            }
                                            else if (DateTime.Now > Convert.ToDateTime(lsplit[5]))
                                            {
                                                //date expired 
                                                lblLicenseCheck.Value = "1";
                                                LicenseStatus.Visible = true;
                                                LicenseStatus.Text = "<div id='s4-statusbarcontainer'><div id='pageStatusBar' class='s4-status-s4' aria-live='polite' aria-relevant='all' style='display: block; '><span id='status_1' role='alert' title='Very Important' tabindex='0'><span id='status_1_hiddenPriMsg' class='ms-hidden'>Very Important Status</span><b><a href='" + licenselink + "' target='_blank'>Your server license has been expired.</a></b>&nbsp;<span id='status_1_body'></span>&nbsp;&nbsp;<br></span></div></div>";
                                                txtUserName.Enabled = false;
                                                txtEmail.Enabled = false;
                                                txtUsernameOrEmail.Enabled = false;
                                                btnContinue1.Enabled = false;
                                                result = false;
                                            }
                                            #endregion
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                catch (Exception)
                {
                    // Any exception outside the inner try disables the controls under an
                    // invalid-license banner; exceptions inside the inner try are swallowed and
                    // leave the controls unchanged.
                    lblLicenseCheck.Value = "1";
                    LicenseStatus.Visible = true;
                    LicenseStatus.Text = "<div id='s4-statusbarcontainer'><div id='pageStatusBar' class='s4-status-s4' aria-live='polite' aria-relevant='all' style='display: block; '><span id='status_1' role='alert' title='Very Important' tabindex='0'><span id='status_1_hiddenPriMsg' class='ms-hidden'>Very Important Status</span><b><a href='" + licenselink + "' target='_blank'>Invalid License.</a></b>&nbsp;<span id='status_1_body'></span>&nbsp;&nbsp;<br></span></div></div>";
                    txtUserName.Enabled = false;
                    txtEmail.Enabled = false;
                    txtUsernameOrEmail.Enabled = false;
                    btnContinue1.Enabled = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Uses the same decoding and date rules as the server check, but matches field 1 against
        /// the current site collection's ID and never checks field 0. A current license hands the
        /// enable or disable decision to userCount, and every exception is swallowed with a false
        /// result.
        /// </summary>
        protected bool CheckSiteCollectionLicense(string str)
        {
            bool result = false;
            try
            {
                using (System.IDisposable impersonationContext = System.Security.Principal.WindowsIdentity.Impersonate(System.IntPtr.Zero))
                {
                    if (!string.IsNullOrEmpty(str))
                    {
                        string lstrBase64_user = Convert.ToString(frm.Properties[str]);
                        lsplit = null;
                        try
                        {
                            byte[] bytesToDecrypt = Convert.FromBase64String(lstrBase64_user);
                            byte[] decryptedData = null;
                            decryptedData = myRsa.PublicDecryption(bytesToDecrypt);
                            string strUTF = System.Text.Encoding.UTF8.GetString(decryptedData);
                            if (strUTF != lstrBase64_user)
                            {
                                lsplit = strUTF.Split(';');
                                if (lsplit.Length > 0)
                                {
                                    using (SPSite sc = new SPSite(SPContext.Current.Site.Url))
                                    {
                                        if (Convert.ToString(sc.ID).Replace("-", "") == lsplit[1])
                                        {
                                            licenseMatched = 1;
                                            #region Dates
                                            if (DateTime.Now < Convert.ToDateTime(lsplit[4]))
                                            {
                                                //not in range
                                                lblLicenseCheck.Value = "1";
                                                LicenseStatus.Visible = true;
                                                LicenseStatus.Text = "<div id='s4-statusbarcontainer'><div id='pageStatusBar' class='s4-status-s4' aria-live='polite' aria-relevant='all' style='display: block; '><span id='status_1' role='alert' title='Very Important' tabindex='0'><span id='status_1_hiddenPriMsg' class='ms-hidden'>Very Important Status</span><b><a href='" + licenselink + "' target='_blank'>Invalid License.</a></b>&nbsp;<span id='status_1_body'></span>&nbsp;&nbsp;<br></span></div></div>";
                                                txtUserName.Enabled = false;
                                                txtEmail.Enabled = false;
                                                txtUsernameOrEmail.Enabled = false;
                                                btnContinue1.Enabled = false;
                                                result = false;
                                            }
                                            else if (DateTime.Now < Convert.ToDateTime(lsplit[5]))
                                            {
                                                //not expired
                                                TimeSpan ts = Convert.ToDateTime(lsplit[5]).Subtract(DateTime.Now);
                                                TimeSpan time = new TimeSpan(1, 0, 0, 0, 0);
                                                ts = ts.Add(time);

                                                if (Math.Abs(ts.Days) <= 30 && Math.Abs(ts.Days) > 0)
                                                {
                                                    //within 30 days
                                                    LicenseStatus.Visible = true;
                                                    LicenseStatus.Text = "<div id='s4-statusbarcontainer'><div id='pageStatusBar' class='s4-status-s3' aria-live='polite' aria-relevant='all' style='display: block; '><span id='status_2' role='alert' title='Important' tabindex='0'><span id='status_2_hiddenPriMsg' class='ms-hidden'>Important Status</span><b><a href='" + licenselink + "' target='_blank'>Your site collection license for the product will expire in " + Math.Abs(ts.Days) + " day(s).</a></b>&nbsp;<span id='status_2_body'></span>&nbsp;&nbsp;<br></span></div></div>";
                                                }
                                                else
                                                {
                                                    LicenseStatus.Visible = false;
                                                }
                                                // userCount reads lsplit[2] from the parse just done
                                                // in this method.
                                                userCount();
                                                result = true;
                                            }
                                            else if (DateTime.Now > Convert.ToDateTime(lsplit[5]))
                                            {
                                                //date expired 
                                                lblLicenseCheck.Value = "1";
                                                LicenseStatus.Visible = true;
                                                LicenseStatus.Text = "<div id='s4-statusbarcontainer'><div id='pageStatusBar' class='s4-status-s4' aria-live='polite' aria-relevant='all' style='display: block; '><span id='status_1' role='alert' title='Very Important' tabindex='0'><span id='status_1_hiddenPriMsg' class='ms-hidden'>Very Important Status</span><b><a href='" + licenselink + "' target='_blank'>Your site collection license has been expired.</a></b>&nbsp;<span id='status_1_body'></span>&nbsp;&nbsp;<br></span></div></div>";
                                                txtUserName.Enabled = false;
                                                txtEmail.Enabled = false;
                                                txtUsernameOrEmail.Enabled = false;
                                                btnContinue1.Enabled = false;
                                                result = false;
                                            }
                                            #endregion
                                        }
                                        sc.Close();
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }

                }

            }
            catch (Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// Counts users of the web opened from the site collection URL, leaving out domain groups,
        /// site collection administrators and two built-in accounts, and compares the total with
        /// the limit in lsplit[2]. At or under the limit the entry controls are enabled, e.g. 50
        /// users against a limit of 50; 51 users disable them under a banner.
        /// </summary>
        protected void userCount()
        {
            int userCount = 0;
            using (System.IDisposable impersonationContext = System.Security.Principal.WindowsIdentity.Impersonate(System.IntPtr.Zero))
            {
                using (SPSite site = new SPSite(SPContext.Current.Site.Url))
                {
                    using (SPWeb web = site.OpenWeb())
                    {
                        SPUserCollection oUsers = web.AllUsers;

                        foreach (SPUser user in oUsers)
                        {
                            if (!user.IsDomainGroup && !user.IsSiteAdmin
                                && user.LoginName != "NT AUTHORITY\\LOCAL SERVICE"
                                && user.LoginName != "NT AUTHORITY\\authenticated users")
                            {
                                userCount = userCount + 1;
                            }
                        }
                        if (userCount <= Convert.ToInt32(lsplit[2]))
                        {
                            lblLicenseCheck.Value = "0";
                            txtUserName.Enabled = true;
                            txtEmail.Enabled = true;
                            txtUsernameOrEmail.Enabled = true;
                            btnContinue1.Enabled = true;
                        }
                        else
                        {
                            lblLicenseCheck.Value = "1";
                            LicenseStatus.Visible = true;
                            LicenseStatus.Text = "<div id='s4-statusbarcontainer'><div id='pageStatusBar' class='s4-status-s4' aria-live='polite' aria-relevant='all' style='display: block; '><span id='status_1' role='alert' title='Very Important' tabindex='0'><span id='status_1_hiddenPriMsg' class='ms-hidden'>Very Important Status</span><b><a href='" + licenselink + "' target='_blank'>No. of users in the site collection exceeded the limit.</a></b>&nbsp;<span id='status_1_body'></span>&nbsp;&nbsp;<br></span></div></div>";
                            txtUserName.Enabled = false;
                            txtEmail.Enabled = false;
                            txtUsernameOrEmail.Enabled = false;
                            btnContinue1.Enabled = false;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Same layout with field 0 "Farm" and field 1 the farm ID. A current farm license enables
        /// the controls and then calls userCount, which may disable them again when the user limit
        /// in field 2 is exceeded. There is no exception handling here, so a value that is not
        /// base64 or fails decryption throws to the caller.
        /// </summary>
        protected bool CheckFarmLicense(string str)
        {
            bool result = false;
            string lstrBase64_user = Convert.ToString(frm.Properties[str]);
            if (!string.IsNullOrEmpty(lstrBase64_user))
            {
                byte[] bytesToDecrypt = Convert.FromBase64String(lstrBase64_user);
                byte[] decryptedData = null;
                decryptedData = myRsa.PublicDecryption(bytesToDecrypt);
                string strUTF = System.Text.Encoding.UTF8.GetString(decryptedData);
                if (strUTF != lstrBase64_user)
                {
                    lsplit = strUTF.Split(';');
                    if (lsplit.Length > 0)
                    {
                        if (lsplit[0] == "Farm")
                        {
                            if (Convert.ToString(frm.Id).Replace("-", "") == Convert.ToString(lsplit[1]))
                            {
                                licenseMatched = 1;
                                #region Dates
                                if (DateTime.Now < Convert.ToDateTime(lsplit[4]))
                                {
                                    //not in range
                                    lblLicenseCheck.Value = "1";
                                    LicenseStatus.Visible = true;
                                    LicenseStatus.Text = "<div id='s4-statusbarcontainer'><div id='pageStatusBar' class='s4-status-s4' aria-live='polite' aria-relevant='all' style='display: block; '><span id='status_1' role='alert' title='Very Important' tabindex='0'><span id='status_1_hiddenPriMsg' class='ms-hidden'>Very Important Status</span><b><a href='" + licenselink + "' target='_blank'>Invalid License</a></b>&nbsp;<span id='status_1_body'></span>&nbsp;&nbsp;<br></span></div></div>";
                                    txtUserName.Enabled = false;
                                    txtEmail.Enabled = false;
                                    txtUsernameOrEmail.Enabled = false;
                                    btnContinue1.Enabled = false;
                                    result = false;
                                }
                                else if (DateTime.Now < Convert.ToDateTime(lsplit[5]))
                                {
                                    //not expired                         
                                    TimeSpan ts = Convert.ToDateTime(lsplit[5]).Subtract(DateTime.Now);
                                    TimeSpan time = new TimeSpan(1, 0, 0, 0, 0);
                                    ts = ts.Add(time);

                                    if (Math.Abs(ts.Days) <= 30 && Math.Abs(ts.Days) > 0)
                                    {
                                        //within 30 days
                                        LicenseStatus.Visible = true;
                                        LicenseStatus.Text = "<div id='s4-statusbarcontainer'><div id='pageStatusBar' class='s4-status-s3' aria-live='polite' aria-relevant='all' style='display: block; '><span id='status_2' role='alert' title='Important' tabindex='0'><span id='status_2_hiddenPriMsg' class='ms-hidden'>Important Status</span><b><a href='" + licenselink + "' target='_blank'>Your farm license for the product will expire in " + Math.Abs(ts.Days) + " day(s).</a></b>&nbsp;<span id='status_2_body'></span>&nbsp;&nbsp;<br></span></div></div>";
                                    }
                                    else
                                    {
                                        LicenseStatus.Visible = false;
                                    }
                                    lblLicenseCheck.Value = "0";
                                    txtUserName.Enabled = true;
                                    txtEmail.Enabled = true;
                                    txtUsernameOrEmail.Enabled = true;
                                    btnContinue1.Enabled = true;
                                    userCount();
                                    result = true;
                                }
                                else if (DateTime.Now > Convert.ToDateTime(lsplit[5]))
                                {
                                    //date expired 
                                    lblLicenseCheck.Value = "1";
                                    LicenseStatus.Visible = true;
                                    LicenseStatus.Text = "<div id='s4-statusbarcontainer'><div id='pageStatusBar' class='s4-status-s4' aria-live='polite' aria-relevant='all' style='display: block; '><span id='status_1' role='alert' title='Very Important' tabindex='0'><span id='status_1_hiddenPriMsg' class='ms-hidden'>Very Important Status</span><b><a href='" + licenselink + "' target='_blank'>Your farm license has been expired.</a></b>&nbsp;<span id='status_1_body'></span>&nbsp;&nbsp;<br></span></div></div>";
                                    txtUserName.Enabled = false;
                                    txtEmail.Enabled = false;
                                    txtUsernameOrEmail.Enabled = false;
                                    btnContinue1.Enabled = false;
                                    result = false;
                                }
                                #endregion
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Decodes the site collection license only for its start and end dates, fields 4 and 5,
        /// when field 0 is "SiteCollection" and field 1 is the current site's ID; otherwise, or on
        /// any error, both stay DateTime.MinValue. It overwrites lsplit as a side effect.
        /// </summary>
        protected void getSiteCollectionLicenseDates(string str, out DateTime sitecollectionSD, out DateTime sitecollectionED)
        {
            sitecollectionSD = DateTime.MinValue;
            sitecollectionED = DateTime.MinValue;
            try
            {
                string lstrBase64_user = Convert.ToString(frm.Properties[str]);
                if (!string.IsNullOrEmpty(lstrBase64_user))
                {
                    byte[] bytesToDecrypt = Convert.FromBase64String(lstrBase64_user);
                    byte[] decryptedData = null;
                    decryptedData = myRsa.PublicDecryption(bytesToDecrypt);
                    string strUTF = System.Text.Encoding.UTF8.GetString(decryptedData);
                    if (strUTF != lstrBase64_user)
                    {
                        lsplit = strUTF.Split(';');
                        if (lsplit.Length > 0)
                        {
                            if (lsplit[0] == "SiteCollection")
                            {
                                SPSite sc = new SPSite(SPContext.Current.Site.Url);
                                if (Convert.ToString(sc.ID).Replace("-", "") == Convert.ToString(lsplit[1]))
                                {
                                    sitecollectionSD = Convert.ToDateTime(lsplit[4]);
                                    sitecollectionED = Convert.ToDateTime(lsplit[5]);
                                }
                                sc.Close();
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reads the server license's start and end dates the same way, requiring field 0 "Server"
        /// and this server's ID; both stay DateTime.MinValue when the license does not match or
        /// fails to decode.
        /// </summary>
        protected void getServerLicenseDates(string str, out DateTime serverSD, out DateTime serverED)
        {
            serverSD = DateTime.MinValue;
            serverED = DateTime.MinValue;
            try
            {
                string lstrBase64_user = Convert.ToString(frm.Properties[str]);
                if (!string.IsNullOrEmpty(lstrBase64_user))
                {
                    byte[] bytesToDecrypt = Convert.FromBase64String(lstrBase64_user);
                    byte[] decryptedData = null;
                    decryptedData = myRsa.PublicDecryption(bytesToDecrypt);
                    string strUTF = System.Text.Encoding.UTF8.GetString(decryptedData);
                    if (strUTF != lstrBase64_user)
                    {
                        lsplit = strUTF.Split(';');
                        if (lsplit.Length > 0)
                        {
                            if (lsplit[0] == "Server")
                            {
                                SPServer srv = SPServer.Local;
                                if (Convert.ToString(srv.Id).Replace("-", "") == Convert.ToString(lsplit[1]))
                                {
                                    serverSD = Convert.ToDateTime(lsplit[4]);
                                    serverED = Convert.ToDateTime(lsplit[5]);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reads the farm license's start and end dates, requiring field 0 "Farm" and this farm's
        /// ID; both stay DateTime.MinValue when it does not match or fails to decode. CheckLicense
        /// uses these dates only to order its checks.
        /// </summary>
        protected void getFarmLicenseDates(string str, out DateTime farmSD, out DateTime farmED)
        {
            farmSD = DateTime.MinValue;
            farmED = DateTime.MinValue;
            try
            {

                string lstrBase64_user = Convert.ToString(frm.Properties[str]);
                if (!string.IsNullOrEmpty(lstrBase64_user))
                {
                    byte[] bytesToDecrypt = Convert.FromBase64String(lstrBase64_user);
                    byte[] decryptedData = null;
                    decryptedData = myRsa.PublicDecryption(bytesToDecrypt);
                    string strUTF = System.Text.Encoding.UTF8.GetString(decryptedData);
                    if (strUTF != lstrBase64_user)
                    {
                        lsplit = strUTF.Split(';');
                        if (lsplit.Length > 0)
                        {
                            if (lsplit[0] == "Farm")
                            {
                                if (Convert.ToString(frm.Id).Replace("-", "") == Convert.ToString(lsplit[1]))
                                {
                                    farmSD = Convert.ToDateTime(lsplit[4]);
                                    farmED = Convert.ToDateTime(lsplit[5]);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Chooses which stored license decides the entry controls. A server license is tried
        /// first. Without one, present farm and site collection licenses are tried, the later start
        /// date first, and if both fail the later-ending one is checked again so its banner stays.
        /// After a failed server license, farm then site are tried and the latest-ending of the
        /// three is rechecked. The trial check runs only when no license key exists.
        /// </summary>
        protected void CheckLicense()
        {
            using (System.IDisposable impersonationContext = System.Security.Principal.WindowsIdentity.Impersonate(System.IntPtr.Zero))
            {
                bool licenseValid = false;
                DateTime serverSD, serverED, farmSD, farmED, sitecollectionSD, sitecollectionED;
                serverSD = DateTime.MinValue;
                serverED = DateTime.MinValue;
                farmSD = DateTime.MinValue;
                farmED = DateTime.MinValue;
                sitecollectionSD = DateTime.MinValue;
                sitecollectionED = DateTime.MinValue;
                int siteLicensePresent = 0;
                int licensePresent = 0;
                SPServer srv = SPServer.Local;
                if (frm.Properties.ContainsKey("Jaldevex_070e294c-7929-4fc1-b904-d74bd7a0a021_Licenses_" + Convert.ToString(srv.Id)))
                {
                    licensePresent = 1;
                    getServerLicenseDates("Jaldevex_070e294c-7929-4fc1-b904-d74bd7a0a021_Licenses_" + Convert.ToString(srv.Id), out serverSD, out serverED);
                    licenseValid = CheckServerLicense("Jaldevex_070e294c-7929-4fc1-b904-d74bd7a0a021_Licenses_" + Convert.ToString(srv.Id));
                    // Set whenever the server key exists, valid or not; it steers which of the two
                    // branches below runs.
                    siteLicensePresent = 1;
                }
                if (siteLicensePresent == 0)
                {
                    SPSite site = SPContext.Current.Site;
                    if (frm.Properties.ContainsKey("Jaldevex_070e294c-7929-4fc1-b904-d74bd7a0a021_License") && frm.Properties.ContainsKey("Jaldevex_070e294c-7929-4fc1-b904-d74bd7a0a021_License_" + Convert.ToString(site.ID)))
                    {
                        licensePresent = 1;
                        getFarmLicenseDates("Jaldevex_070e294c-7929-4fc1-b904-d74bd7a0a021_License", out farmSD, out farmED);
                        getSiteCollectionLicenseDates("Jaldevex_070e294c-7929-4fc1-b904-d74bd7a0a021_License_" + Convert.ToString(site.ID), out sitecollectionSD, out sitecollectionED);
                        // For example, a farm start on day 10 and a site start on day 5 check the
                        // farm first; with the dates reversed the site goes first, and equal dates
                        // favour the farm.
                        if (farmSD >= sitecollectionSD)
                        {
                            licenseValid = CheckFarmLicense("Jaldevex_070e294c-7929-4fc1-b904-d74bd7a0a021_License");
                            if (!licenseValid)
                            {
                                licenseValid = CheckSiteCollectionLicense("Jaldevex_070e294c-7929-4fc1-b904-d74bd7a0a021_License_" + Convert.ToString(site.ID));
                            }
                            if (!licenseValid)
                            {
                                // Rerunning the later-ending license rewrites the banner and
                                // control state with that license's result.
                                if (farmED >= sitecollectionED)
                                    licenseValid = CheckFarmLicense("Jaldevex_070e294c-7929-4fc1-b904-d74bd7a0a021_License");
                                else licenseValid = CheckSiteCollectionLicense("Jaldevex_070e294c-7929-4fc1-b904-d74bd7a0a021_License_" + Convert.ToString(site.ID));
                            }
                        }
                        else
                        {
                            licenseValid = CheckSiteCollectionLicense("Jaldevex_070e294c-7929-4fc1-b904-d74bd7a0a021_License_" + Convert.ToString(site.ID));
                            if (!licenseValid)
                            {
                                licenseValid = CheckFarmLicense("Jaldevex_070e294c-7929-4fc1-b904-d74bd7a0a021_License");
                            }
                            if (!licenseValid)
                            {
                                if (farmED >= sitecollectionED)
                                    licenseValid = CheckFarmLicense("Jaldevex_070e294c-7929-4fc1-b904-d74bd7a0a021_License");
                                else licenseValid = CheckSiteCollectionLicense("Jaldevex_070e294c-7929-4fc1-b904-d74bd7a0a021_License_" + Convert.ToString(site.ID));
                            }

                        }
                    }
                    else if (frm.Properties.ContainsKey("Jaldevex_070e294c-7929-4fc1-b904-d74bd7a0a021_License"))
                    {
                        licensePresent = 1;
                        licenseValid = CheckFarmLicense("Jaldevex_070e294c-7929-4fc1-b904-d74bd7a0a021_License");
                    }
                    else if (frm.Properties.ContainsKey("Jaldevex_070e294c-7929-4fc1-b904-d74bd7a0a021_License_" + Convert.ToString(site.ID)))
                    {
                        licensePresent = 1;
                        licenseValid = CheckSiteCollectionLicense("Jaldevex_070e294c-7929-4fc1-b904-d74bd7a0a021_License_" + Convert.ToString(site.ID));
                    }
                }
                else if (siteLicensePresent == 1 && licenseValid == false)
                {
                    int siteCollectionChecked = 0;
                    SPSite site = SPContext.Current.Site;
                    if (frm.Properties.ContainsKey("Jaldevex_070e294c-7929-4fc1-b904-d74bd7a0a021_License"))
                    {
                        licensePresent = 1;
                        getFarmLicenseDates("Jaldevex_070e294c-7929-4fc1-b904-d74bd7a0a021_License", out farmSD, out farmED);
                        licenseValid = CheckFarmLicense("Jaldevex_070e294c-7929-4fc1-b904-d74bd7a0a021_License");
                        if (!licenseValid)
                        {
                            if (frm.Properties.ContainsKey("Jaldevex_070e294c-7929-4fc1-b904-d74bd7a0a021_License_" + Convert.ToString(site.ID)))
                            {
                                licensePresent = 1;
                                siteCollectionChecked = 1;
                                getSiteCollectionLicenseDates("Jaldevex_070e294c-7929-4fc1-b904-d74bd7a0a021_License_" + Convert.ToString(site.ID), out sitecollectionSD, out sitecollectionED);
                                licenseValid = CheckSiteCollectionLicense("Jaldevex_070e294c-7929-4fc1-b904-d74bd7a0a021_License_" + Convert.ToString(site.ID));
                            }
                        }
                        // Dates left at DateTime.MinValue lose every comparison, so a license
                        // whose dates could not be read is the last to be rechecked.
                        if (!licenseValid && siteCollectionChecked == 1)
                        {
                            if (serverED >= farmED && serverED >= sitecollectionED)
                                licenseValid = CheckServerLicense("Jaldevex_070e294c-7929-4fc1-b904-d74bd7a0a021_Licenses_" + Convert.ToString(srv.Id));
                            else if (farmED >= sitecollectionED)
                                licenseValid = CheckFarmLicense("Jaldevex_070e294c-7929-4fc1-b904-d74bd7a0a021_License");
                            else licenseValid = CheckSiteCollectionLicense("Jaldevex_070e294c-7929-4fc1-b904-d74bd7a0a021_License_" + Convert.ToString(site.ID));
                        }
                        else if (!licenseValid && siteCollectionChecked == 0)
                        {
                            if (serverED >= farmED)
                                licenseValid = CheckServerLicense("Jaldevex_070e294c-7929-4fc1-b904-d74bd7a0a021_Licenses_" + Convert.ToString(srv.Id));
                            else licenseValid = CheckFarmLicense("Jaldevex_070e294c-7929-4fc1-b904-d74bd7a0a021_License");
                        }
                    }
                    else if (frm.Properties.ContainsKey("Jaldevex_070e294c-7929-4fc1-b904-d74bd7a0a021_License_" + Convert.ToString(site.ID)))
                    {
                        getSiteCollectionLicenseDates("Jaldevex_070e294c-7929-4fc1-b904-d74bd7a0a021_License_" + Convert.ToString(site.ID), out sitecollectionSD, out sitecollectionED);
                        licenseValid = CheckSiteCollectionLicense("Jaldevex_070e294c-7929-4fc1-b904-d74bd7a0a021_License_" + Convert.ToString(site.ID));
                        if (!licenseValid)
                        {
                            if (serverED >= sitecollectionED)
                                licenseValid = CheckServerLicense("Jaldevex_070e294c-7929-4fc1-b904-d74bd7a0a021_Licenses_" + Convert.ToString(srv.Id));
                            else licenseValid = CheckSiteCollectionLicense("Jaldevex_070e294c-7929-4fc1-b904-d74bd7a0a021_License_" + Convert.ToString(site.ID));
                        }
                    }
                }
                // A present but failing license never falls back to the trial check.
                if (licensePresent == 0)
                {
                    licenseValid = CheckTrialLicense();
                }
            }
        }
        #endregion

        public RenlaLioUserControl()
        { }

        /// <summary>
        /// Callback that OpenUserWrapper runs with the located account inside the elevated block,
        /// before the wrapper and its principal context are disposed.
        /// </summary>
        private delegate void OpenUserWrapperHandler(UserWrapper user);
    }
}
