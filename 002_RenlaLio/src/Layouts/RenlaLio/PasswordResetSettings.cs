/*
 * Stores password-reset configuration as named string properties through the WebCustomSettings
 * base, supplying defaults, a key prefix and typed accessors that convert enums, booleans and the
 * encrypted admin password. GetCurrent obtains an instance via EnsureSettings from the root web of
 * the root site collection when the current site collection is not at "/", and from the given web
 * otherwise. Validate adds its own checks to the base ones. When a domain or admin name is set, it
 * requires both and tests them by building an admin PrincipalContext under elevated privileges.
 * When AD security questions are on, it requires each filled question to name an answer field.
 * Message and email defaults carry $...$ tokens that TemplateKeysImpl maps to values.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Web.Security;
using Microsoft.SharePoint.Utilities;

namespace RenlaLio.Layouts.RenlaLio
{
    public class PasswordResetSettings : WebCustomSettings<PasswordResetSettings>
    {
        /// <summary>
        /// Names under which each value is stored; renaming one means values already stored under
        /// the old name are no longer read through it.
        /// </summary>
        private const string PROPERTY_AdminName = "AdminName";
        private const string PROPERTY_AdminPassword = "AdminPassword";
        private const string PROPERTY_Authentication = "Authentication";
        /// <summary>
        /// Typed defaults are turned into their stored string form by GetValueStringRepresentative
        /// when the DefaultValues table is built.
        /// </summary>
        private const EPasswordResetAuthentication PROPERTY_DEFAULT_Authentication = EPasswordResetAuthentication.Windows;
        private const string PROPERTY_DEFAULT_EmailBcc = "";
        private const string PROPERTY_DEFAULT_EmailFrom = "noreply@company.com";
        private const bool PROPERTY_DEFAULT_Enabled = true;
        private const EPasswordReceiveType PROPERTY_DEFAULT_PasswordReceiveType = EPasswordReceiveType.ViaEmail;
        private const string PROPERTY_DEFAULT_PasswordReceiveViaWebPart = "Your new password is: $NEWPASSWORD$";
        private const string PROPERTY_DEFAULT_PswChanged_EmailBody_Format = "<p>Greetings!</p>\r\n<p>Your password has been changed. If you did not change your password, please contact administrator immediately to avoid any security issues.</p>\r\n<p>You cannot reply to this email.<p>";
        private const string PROPERTY_DEFAULT_PswChanged_EmailSubject = "Password Changed";
        private const bool PROPERTY_DEFAULT_PswChanged_SendEmail = true;
        private const string PROPERTY_DEFAULT_PswConfirm_EmailBody_Format = "<p>Greetings!</p>\r\n<p>In order to reset your password, please click the link below. This link will be valid for 24 hours only.</p>\r\n<p><a href=\"$CONFIRMLINK$\">$CONFIRMLINK$</a></p>\r\n<p>You cannot reply to this email.<p>";
        private const string PROPERTY_DEFAULT_PswConfirm_EmailSubject = "Forgotten Password";
        private const bool PROPERTY_DEFAULT_PswConfirm_Enabled = true;
        private const string PROPERTY_DEFAULT_PswConfirm_Message = "\r\nAn email has been sent to <b>$USEREMAIL$</b> with a link to a page where you can change your password.<br/>\r\nYou must change your password within 24 hours. This link will be valid for 24 hours only.";
        private const string PROPERTY_DEFAULT_PswReset_EmailBody_Format = "<p>Greetings!</p>\r\n<p>Your new password is: $NEWPASSWORD$</p>\r\n<p>You cannot reply to this email.<p>";
        private const string PROPERTY_DEFAULT_PswReset_EmailSubject = "New Password";
        private const string PROPERTY_DEFAULT_PswReset_Message = "\r\nA new password has been generated and email has been sent to <b>$USEREMAIL$</b> with new password.";
        private const EPasswordResetRequiredFields PROPERTY_DEFAULT_RequiredFields = EPasswordResetRequiredFields.Username;
        private const string PROPERTY_DEFAULT_SecurityAnswer = "";
        private const string PROPERTY_DEFAULT_SecurityQuestion = "";
        private const bool PROPERTY_DEFAULT_UnlockAccountAutomatically = false;
        private const bool PROPERTY_DEFAULT_UseADSecurityQuestions = false;
        private const string PROPERTY_Domain = "Domain";
        private const string PROPERTY_EmailFrom = "EmailFrom";
        private const string PROPERTY_Enabled = "Enabled";
        /// <summary>
        /// The receive type is stored under the shorter name PswReceiveType, not the property name.
        /// </summary>
        private const string PROPERTY_PasswordReceiveType = "PswReceiveType";
        private const string PROPERTY_PasswordReceiveViaWebPart = "PasswordReceiveViaWebPart";
        private const string PROPERTY_PswChanged_EmailBcc = "PswChanged_EmailBcc";
        private const string PROPERTY_PswChanged_EmailBody = "PswChanged_EmailBody";
        private const string PROPERTY_PswChanged_EmailSubject = "PswChanged_EmailSubject";
        private const string PROPERTY_PswChanged_SendEmail = "PswChanged_SendEmail";
        private const string PROPERTY_PswConfirm_EmailBcc = "PswConfirm_EmailBcc";
        private const string PROPERTY_PswConfirm_EmailBody = "PswConfirm_EmailBody";
        private const string PROPERTY_PswConfirm_EmailSubject = "PswConfirm_EmailSubject";
        private const string PROPERTY_PswConfirm_Enabled = "PswConfirm_EmailEnabled";
        private const string PROPERTY_PswConfirm_Message = "PswConfirm_Message";
        private const string PROPERTY_PswReset_EmailBcc = "PswReset_EmailBcc";
        private const string PROPERTY_PswReset_EmailBody = "PswReset_EmailBody";
        private const string PROPERTY_PswReset_EmailSubject = "PswReset_EmailSubject";
        private const string PROPERTY_PswReset_Message = "PswReset_Message";
        private const string PROPERTY_RequiredFields = "RequiredFields";
        private const string PROPERTY_SecurityAnswer1 = "SecurityAnswer1";
        private const string PROPERTY_SecurityAnswer2 = "SecurityAnswer2";
        private const string PROPERTY_SecurityAnswer3 = "SecurityAnswer3";
        private const string PROPERTY_SecurityQuestion1 = "SecurityQuestion1";
        private const string PROPERTY_SecurityQuestion2 = "SecurityQuestion2";
        private const string PROPERTY_SecurityQuestion3 = "SecurityQuestion3";
        /// <summary>
        /// Automatic unlock is stored under the name UnlockAccount.
        /// </summary>
        private const string PROPERTY_UnlockAccountAutomatically = "UnlockAccount";
        private const string PROPERTY_UseADSecurityQuestions = "UseADSecurityQuestions";

        /// <summary>
        /// Built once per instance on the first access of DefaultValues.
        /// </summary>
        private Dictionary<string, string> _defaultValues;
        /// <summary>
        /// Set in the constructor from the site zone and returned by KEY.
        /// </summary>
        private string _propertyKey = "";

        //Adding Config properties below
        protected override Dictionary<string, string> DefaultValues
        {
            get
            {
                // Filled only once; Dictionary.Add throws on a repeated key, so each property name
                // may appear only once here. Each listed key gets a default string, with empty
                // strings for the domain, the admin name and password, and the security questions
                // and answers.
                if (_defaultValues == null)
                {
                    _defaultValues = new Dictionary<string, string>();
                    _defaultValues.Add(PROPERTY_Authentication, GetValueStringRepresentative(PROPERTY_DEFAULT_Authentication));
                    _defaultValues.Add(PROPERTY_Enabled, GetValueStringRepresentative(PROPERTY_DEFAULT_Enabled));
                    _defaultValues.Add(PROPERTY_Domain, String.Empty);
                    _defaultValues.Add(PROPERTY_AdminName, String.Empty);
                    _defaultValues.Add(PROPERTY_AdminPassword, String.Empty);
                    _defaultValues.Add(PROPERTY_RequiredFields, GetValueStringRepresentative(PROPERTY_DEFAULT_RequiredFields));
                    _defaultValues.Add(PROPERTY_EmailFrom, PROPERTY_DEFAULT_EmailFrom);
                    _defaultValues.Add(PROPERTY_UseADSecurityQuestions, GetValueStringRepresentative(PROPERTY_DEFAULT_UseADSecurityQuestions));
                    _defaultValues.Add(PROPERTY_SecurityQuestion1, PROPERTY_DEFAULT_SecurityQuestion);
                    _defaultValues.Add(PROPERTY_SecurityQuestion2, PROPERTY_DEFAULT_SecurityQuestion);
                    _defaultValues.Add(PROPERTY_SecurityQuestion3, PROPERTY_DEFAULT_SecurityQuestion);
                    _defaultValues.Add(PROPERTY_SecurityAnswer1, PROPERTY_DEFAULT_SecurityAnswer);
                    _defaultValues.Add(PROPERTY_SecurityAnswer2, PROPERTY_DEFAULT_SecurityAnswer);
                    _defaultValues.Add(PROPERTY_SecurityAnswer3, PROPERTY_DEFAULT_SecurityAnswer);
                    _defaultValues.Add(PROPERTY_PswReset_Message, PROPERTY_DEFAULT_PswReset_Message);
                    _defaultValues.Add(PROPERTY_PswReset_EmailBcc, PROPERTY_DEFAULT_EmailBcc);
                    _defaultValues.Add(PROPERTY_PswReset_EmailSubject, PROPERTY_DEFAULT_PswReset_EmailSubject);
                    // The reset-email and web-part defaults are inline literals, and both contain
                    // the $NEWPASSWORD$ token that TemplateKeysImpl fills.
                    _defaultValues.Add(PROPERTY_PswReset_EmailBody, "<p>Greetings!</p>\r\n<p>Your new password is: <b> $NEWPASSWORD$ </b></p>\r\n<p>You cannot reply to this email.<p>");
                    _defaultValues.Add(PROPERTY_PswConfirm_Enabled, GetValueStringRepresentative(PROPERTY_DEFAULT_PswConfirm_Enabled));
                    _defaultValues.Add(PROPERTY_PswConfirm_Message, PROPERTY_DEFAULT_PswConfirm_Message);
                    _defaultValues.Add(PROPERTY_PswConfirm_EmailBcc, PROPERTY_DEFAULT_EmailBcc);
                    _defaultValues.Add(PROPERTY_PswConfirm_EmailSubject, PROPERTY_DEFAULT_PswConfirm_EmailSubject);
                    _defaultValues.Add(PROPERTY_PswConfirm_EmailBody, PROPERTY_DEFAULT_PswConfirm_EmailBody_Format);

                    _defaultValues.Add(PROPERTY_PswChanged_SendEmail, GetValueStringRepresentative(PROPERTY_DEFAULT_PswChanged_SendEmail));
                    _defaultValues.Add(PROPERTY_PswChanged_EmailBcc, PROPERTY_DEFAULT_EmailBcc);
                    _defaultValues.Add(PROPERTY_PswChanged_EmailSubject, PROPERTY_DEFAULT_PswChanged_EmailSubject);
                    _defaultValues.Add(PROPERTY_PswChanged_EmailBody, PROPERTY_DEFAULT_PswChanged_EmailBody_Format);

                    _defaultValues.Add(PROPERTY_PasswordReceiveViaWebPart, "<p><font color='#0072BC'>Your new password is:</font><font color='#005F9C'><b> $NEWPASSWORD$ </b></font></p> <p><font color='#CC0000'>The old password is no longer valid</font></p>");
                    _defaultValues.Add(PROPERTY_PasswordReceiveType, GetValueStringRepresentative(PROPERTY_DEFAULT_PasswordReceiveType));

                    _defaultValues.Add(PROPERTY_UnlockAccountAutomatically, GetValueStringRepresentative(PROPERTY_DEFAULT_UnlockAccountAutomatically));
                }
                return _defaultValues;
            }
        }

        /// <summary>
        /// Overrides the base key with the zone-based prefix built in the constructor; it stays
        /// empty until then.
        /// </summary>
        protected override string KEY
        {
            get { return _propertyKey; }
        }

        #region Config Properties

        public string AdminName
        {
            get
            {
                return GetPropertyValue(PROPERTY_AdminName);
            }
            set
            {
                SetPropertyValue(PROPERTY_AdminName, value);
            }
        }
        /// <summary>
        /// Stored encrypted: the setter passes non-empty values through ADSecureString.Encrypt, and
        /// the getter decrypts non-empty stored values. Empty values skip both steps, so an unset
        /// password reads as empty.
        /// </summary>
        public string AdminPassword
        {
            get
            {
                string adminPassword = GetPropertyValue(PROPERTY_AdminPassword);
                if (!String.IsNullOrEmpty(adminPassword))
                {
                    adminPassword = ADSecureString.Decrypt(adminPassword);
                }
                return adminPassword;
            }
            set
            {
                if (!String.IsNullOrEmpty(value))
                {
                    value = ADSecureString.Encrypt(value);
                }
                SetPropertyValue(PROPERTY_AdminPassword, value);
            }
        }

        /// <summary>
        /// Three answer field names in the same order as ADSecurityQuestions; Validate pairs them
        /// by index, so question i is answered from field i. Each read builds a new array.
        /// </summary>
        internal string[] ADSecurityAnswerFields
        {
            get
            {
                return new string[] { SecurityAnswerField1, SecurityAnswerField2, SecurityAnswerField3};
            }
        }

        internal string[] ADSecurityQuestions
        {
            get
            {
                return new string[] { SecurityQuestion1, SecurityQuestion2, SecurityQuestion3 };
            }
        }

        /// <summary>
        /// Enums are stored as their int value; a stored number outside the enum's members still
        /// casts without error.
        /// </summary>
        public EPasswordResetAuthentication Authentication
        {
            get
            {
                return (EPasswordResetAuthentication)this.GetIntPropertyValue(PROPERTY_Authentication);
            }
            set
            {
                this.SetIntPropertyValue(PROPERTY_Authentication, (int)value);
            }
        }

        public string Domain
        {
            get
            {
                return GetPropertyValue(PROPERTY_Domain);
            }
            set
            {
                SetPropertyValue(PROPERTY_Domain, value);
            }
        }

        public string EmailFrom
        {
            get
            {
                return GetPropertyValue(PROPERTY_EmailFrom);
            }
            set
            {
                SetPropertyValue(PROPERTY_EmailFrom, value);
            }
        }

        /// <summary>
        /// When false, Validate runs only the base checks.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return GetBoolPropertyValue(PROPERTY_Enabled);
            }
            set
            {
                SetBoolPropertyValue(PROPERTY_Enabled, value);
            }
        }

        public EPasswordReceiveType PasswordReceiveType
        {
            get
            {
                return (EPasswordReceiveType)this.GetIntPropertyValue(PROPERTY_PasswordReceiveType);
            }
            set
            {
                this.SetIntPropertyValue(PROPERTY_PasswordReceiveType, (int)value);
            }
        }

        public string PasswordReceiveViaWebPartMessage
        {
            get
            {
                return GetPropertyValue(PROPERTY_PasswordReceiveViaWebPart);
            }
            set
            {
                SetPropertyValue(PROPERTY_PasswordReceiveViaWebPart, value);
            }
        }

        public string PswChanged_EmailBcc
        {
            get
            {
                return GetPropertyValue(PROPERTY_PswChanged_EmailBcc);
            }
            set
            {
                SetPropertyValue(PROPERTY_PswChanged_EmailBcc, value);
            }
        }

        public string PswChanged_EmailBody
        {
            get
            {
                return GetPropertyValue(PROPERTY_PswChanged_EmailBody);
            }
            set
            {
                SetPropertyValue(PROPERTY_PswChanged_EmailBody, value);
            }
        }

        public string PswChanged_EmailSubject
        {
            get
            {
                return GetPropertyValue(PROPERTY_PswChanged_EmailSubject);
            }
            set
            {
                SetPropertyValue(PROPERTY_PswChanged_EmailSubject, value);
            }
        }

        public bool PswChanged_SendEmail
        {
            get
            {
                return GetBoolPropertyValue(PROPERTY_PswChanged_SendEmail);
            }
            set
            {
                SetBoolPropertyValue(PROPERTY_PswChanged_SendEmail, value);
            }
        }

        public string PswConfirm_EmailBcc
        {
            get
            {
                return GetPropertyValue(PROPERTY_PswConfirm_EmailBcc);
            }
            set
            {
                SetPropertyValue(PROPERTY_PswConfirm_EmailBcc, value);
            }
        }

        public string PswConfirm_EmailBody
        {
            get
            {
                return GetPropertyValue(PROPERTY_PswConfirm_EmailBody);
            }
            set
            {
                SetPropertyValue(PROPERTY_PswConfirm_EmailBody, value);
            }
        }

        public string PswConfirm_EmailSubject
        {
            get
            {
                return GetPropertyValue(PROPERTY_PswConfirm_EmailSubject);
            }
            set
            {
                SetPropertyValue(PROPERTY_PswConfirm_EmailSubject, value);
            }
        }

        /// <summary>
        /// Stored under the name PswConfirm_EmailEnabled, not under its own property name.
        /// </summary>
        public bool PswConfirm_Enabled
        {
            get
            {
                return GetBoolPropertyValue(PROPERTY_PswConfirm_Enabled);
            }
            set
            {
                SetBoolPropertyValue(PROPERTY_PswConfirm_Enabled, value);
            }
        }

        public string PswConfirm_Message
        {
            get
            {
                return GetPropertyValue(PROPERTY_PswConfirm_Message);
            }
            set
            {
                SetPropertyValue(PROPERTY_PswConfirm_Message, value);
            }
        }

        public string PswReset_EmailBcc
        {
            get
            {
                return GetPropertyValue(PROPERTY_PswReset_EmailBcc);
            }
            set
            {
                SetPropertyValue(PROPERTY_PswReset_EmailBcc, value);
            }
        }

        public string PswReset_EmailBody
        {
            get
            {
                return GetPropertyValue(PROPERTY_PswReset_EmailBody);
            }
            set
            {
                SetPropertyValue(PROPERTY_PswReset_EmailBody, value);
            }
        }

        public string PswReset_EmailSubject
        {
            get
            {
                return GetPropertyValue(PROPERTY_PswReset_EmailSubject);
            }
            set
            {
                SetPropertyValue(PROPERTY_PswReset_EmailSubject, value);
            }
        }

        public string PswReset_Message
        {
            get
            {
                return GetPropertyValue(PROPERTY_PswReset_Message);
            }
            set
            {
                SetPropertyValue(PROPERTY_PswReset_Message, value);
            }
        }

        public EPasswordResetRequiredFields RequiredFields
        {
            get
            {
                return (EPasswordResetRequiredFields)this.GetIntPropertyValue(PROPERTY_RequiredFields);
            }
            set
            {
                this.SetIntPropertyValue(PROPERTY_RequiredFields, (int)value);
            }
        }

        public string SecurityAnswerField1
        {
            get
            {
                return GetPropertyValue(PROPERTY_SecurityAnswer1);
            }
            set
            {
                // Questions and answer field names are stored trimmed, so whitespace-only input
                // becomes empty and counts as unset in Validate; a null value throws before
                // anything is stored.
                SetPropertyValue(PROPERTY_SecurityAnswer1, value.Trim());
            }
        }

        public string SecurityAnswerField2
        {
            get
            {
                return GetPropertyValue(PROPERTY_SecurityAnswer2);
            }
            set
            {
                SetPropertyValue(PROPERTY_SecurityAnswer2, value.Trim());
            }
        }

        public string SecurityAnswerField3
        {
            get
            {
                return GetPropertyValue(PROPERTY_SecurityAnswer3);
            }
            set
            {
                SetPropertyValue(PROPERTY_SecurityAnswer3, value.Trim());
            }
        }

        public string SecurityQuestion1
        {
            get
            {
                return GetPropertyValue(PROPERTY_SecurityQuestion1);
            }
            set
            {
                SetPropertyValue(PROPERTY_SecurityQuestion1, value.Trim());
            }
        }

        public string SecurityQuestion2
        {
            get
            {
                return GetPropertyValue(PROPERTY_SecurityQuestion2);
            }
            set
            {
                SetPropertyValue(PROPERTY_SecurityQuestion2, value.Trim());
            }
        }

        public string SecurityQuestion3
        {
            get
            {
                return GetPropertyValue(PROPERTY_SecurityQuestion3);
            }
            set
            {
                SetPropertyValue(PROPERTY_SecurityQuestion3, value.Trim());
            }
        }

        public bool UnlockAccountAutomatically
        {
            get
            {
                return GetBoolPropertyValue(PROPERTY_UnlockAccountAutomatically);
            }
            set
            {
                SetBoolPropertyValue(PROPERTY_UnlockAccountAutomatically, value);
            }
        }

        public bool UseADSecurityQuestions
        {
            get
            {
                return GetBoolPropertyValue(PROPERTY_UseADSecurityQuestions);
            }
            set
            {
                SetBoolPropertyValue(PROPERTY_UseADSecurityQuestions, value);
            }
        }
        #endregion

        /// <summary>
        /// Requires an SPContext. The key combines the current site's zone with a fixed suffix, so
        /// settings saved under different zones use different keys.
        /// </summary>
        public PasswordResetSettings()
       {
           SPSite site = SPContext.Current.Site;

           _propertyKey = String.Format("{0}_Jaldevex_PasswordReset_", site.Zone);
       }

        /// <summary>
        /// Builds a PrincipalContext from Domain, AdminName and the decrypted AdminPassword and
        /// checks it with ADHelper.ValidatePrincipal. Any exception is swallowed and isValid stays
        /// false. The return is then null if creation failed, or the created context if validation
        /// threw. Disposal falls to the caller, as in Validate's using block.
        /// </summary>
        public PrincipalContext CreateAdminPrincipal(out bool isValid)
        {
            PrincipalContext adminPrincipal = null;
            isValid = false;
            try
            {
                adminPrincipal = ADHelper.CreateAdminPrincipal(Domain, AdminName, AdminPassword);
                isValid = ADHelper.ValidatePrincipal(adminPrincipal);
            }
            catch
            {
            }
            return adminPrincipal;
        }

        /// <summary>
        /// Uses SPContext.Current.Web, so it needs a request context.
        /// </summary>
        public static PasswordResetSettings GetCurrent()
        {
            return GetCurrent(SPContext.Current.Web);
        }

        public static PasswordResetSettings GetCurrent(SPWeb web)
        {
            // Users without the ViewFormPages permission on the web get the settings loaded with
            // privileges.
            bool loadWithPrivileges = !web.DoesUserHavePermissions(SPBasePermissions.ViewFormPages);
            return GetCurrent(web, loadWithPrivileges);
        }

        public static PasswordResetSettings GetCurrent(SPWeb web, bool loadWithPrivileges)
        {
            PasswordResetSettings result = null;

            SPSite site = web.Site;
            // Example: a site collection at /sites/hr is not at "/", so the settings come from the
            // root site collection of the same host; a root site collection reads from the given
            // web directly.
            if (!String.Equals(site.ServerRelativeUrl, "/", StringComparison.InvariantCultureIgnoreCase))
            {
                // MakeFullUrl("/") gives the absolute URL of the host root. The SPSite opened
                // there runs under elevated privileges and is disposed when the delegate ends, and
                // result is assigned inside the delegate.
                string rootSiteUrl = site.MakeFullUrl("/");
                SecurityUtility.RunWithElevatedPrivileges(delegate()
                {
                    using (SPSite siteColl = new SPSite(rootSiteUrl))
                    {
                        result = EnsureSettings(siteColl.RootWeb, false, true);
                    }
                });
            }
            else
            {
                result = EnsureSettings(web, loadWithPrivileges, false);
            }
            return result;
        }


        /// <summary>
        /// True when the provider exists and either allows password retrieval or does not require a
        /// question and answer; a null provider gives false.
        /// </summary>
        public static bool SupportConfirmationEmail(MembershipProvider provider)
        {
            return provider != null && (provider.EnablePasswordRetrieval || !provider.RequiresQuestionAndAnswer);
        }

        /// <summary>
        /// Applies the same provider test as SupportConfirmationEmail.
        /// </summary>
        public static bool SupportManuallySet(MembershipProvider provider)
        {
            return provider != null && (provider.EnablePasswordRetrieval || !provider.RequiresQuestionAndAnswer);
        }

        /// <summary>
        /// Runs the base checks first and adds its own only when the settings are enabled and still
        /// valid after them.
        /// </summary>
        public override void Validate()
        {
            base.Validate();
            if (Enabled && IsValid)
            {
                // Supplying either a domain or an admin name switches on the account check, which
                // needs both. IsValid is cleared first and set true again only when the admin
                // principal validates.
                if (!String.IsNullOrEmpty(Domain) || !String.IsNullOrEmpty(AdminName))
                {
                    IsValid = false;
                    if (String.IsNullOrEmpty(Domain))
                    {
                        ErrorMessage = Jaldevex_PasswordReset.Error_DomainShouldBeSpecified;
                    }
                    else if (String.IsNullOrEmpty(AdminName))
                    {
                        ErrorMessage = Jaldevex_PasswordReset.Error_AdminNameShouldBeSpecified;
                    }
                    else
                    {
                        // The principal is built and validated under elevated privileges; using
                        // accepts a null context and simply skips disposal.
                        SecurityUtility.RunWithElevatedPrivileges(delegate()
                        {
                            bool isValidPrincipal;
                            using (this.CreateAdminPrincipal(out isValidPrincipal))
                            {
                                if (!isValidPrincipal)
                                {
                                    this.ErrorMessage = Jaldevex_PasswordReset.Error_AdminAccountIsNotValid;
                                }
                                else
                                {
                                    this.IsValid = true;
                                }
                            }
                        });
                    }
                }
                // The security question checks run only if the account checks left the settings
                // valid.
                if (IsValid && UseADSecurityQuestions)
                {
                    string [] questions = ADSecurityQuestions;
                    string [] answerFields = ADSecurityAnswerFields;
                    // If the three questions joined together give an empty string, no question is
                    // set.
                    if (String.IsNullOrEmpty(Utility.JoinStrings("", questions)))
                    {
                        ErrorMessage = "At least one security question should be specified.";
                        IsValid = false;
                    }
                    else
                    {
                        // Stops at the first filled question that lacks an answer field. Example:
                        // questions ["", "Pet?", ""] with answer fields ["a", "", ""] fail at i =
                        // 1 and report question #2.
                        for (int i = 0; i < 3; ++i )
                        {
                            if (!String.IsNullOrEmpty(questions[i]) && String.IsNullOrEmpty(answerFields[i]))
                            {
                                ErrorMessage = String.Format("Active Directory User field name for answer to Security Question #{0} should be specified.", (i + 1));
                                IsValid = false;
                                return;
                            }
                        }
                    }
                }
            }
        }
    }
}
