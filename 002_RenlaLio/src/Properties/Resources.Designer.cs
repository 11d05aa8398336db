namespace RenlaLio.Properties {
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("RenlaLio.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string Error_AdminAccountIsNotValid {
            get {
                return ResourceManager.GetString("Error_AdminAccountIsNotValid", resourceCulture);
            }
        }
        
        internal static string Error_AdminNameShouldBeSpecified {
            get {
                return ResourceManager.GetString("Error_AdminNameShouldBeSpecified", resourceCulture);
            }
        }
        
        internal static string Error_DomainShouldBeSpecified {
            get {
                return ResourceManager.GetString("Error_DomainShouldBeSpecified", resourceCulture);
            }
        }
        
        internal static string Error_ErrorOnSetProperties {
            get {
                return ResourceManager.GetString("Error_ErrorOnSetProperties", resourceCulture);
            }
        }
        
        internal static string Error_FBAMembershipProviderDoesNotSupportPasswordReset {
            get {
                return ResourceManager.GetString("Error_FBAMembershipProviderDoesNotSupportPasswordReset", resourceCulture);
            }
        }
        
        internal static string Error_IncorrectAnswer {
            get {
                return ResourceManager.GetString("Error_IncorrectAnswer", resourceCulture);
            }
        }
        
        internal static string ErrorMsg_IncorrectAnswer {
            get {
                return ResourceManager.GetString("ErrorMsg_IncorrectAnswer", resourceCulture);
            }
        }
        
        internal static string ErrorMsg_NoEmailAddress {
            get {
                return ResourceManager.GetString("ErrorMsg_NoEmailAddress", resourceCulture);
            }
        }
        
        internal static string ErrorMsg_NoUsername {
            get {
                return ResourceManager.GetString("ErrorMsg_NoUsername", resourceCulture);
            }
        }
        
        internal static string ErrorMsg_PasswordMismatch {
            get {
                return ResourceManager.GetString("ErrorMsg_PasswordMismatch", resourceCulture);
            }
        }
        
        internal static string ErrorMsg_PasswordMustMeetPolicy {
            get {
                return ResourceManager.GetString("ErrorMsg_PasswordMustMeetPolicy", resourceCulture);
            }
        }
        
        internal static string ErrorMsg_UserDoesNotExist {
            get {
                return ResourceManager.GetString("ErrorMsg_UserDoesNotExist", resourceCulture);
            }
        }
        
        internal static string ErrorMsg_UserEmailNotFound {
            get {
                return ResourceManager.GetString("ErrorMsg_UserEmailNotFound", resourceCulture);
            }
        }
        
        internal static string ErrorMsg_UsernameAndEmailAreNotMatch {
            get {
                return ResourceManager.GetString("ErrorMsg_UsernameAndEmailAreNotMatch", resourceCulture);
            }
        }
        
        internal static string license_Expired {
            get {
                return ResourceManager.GetString("license_Expired", resourceCulture);
            }
        }
        
        internal static string license_LicenseCenter_notdeployed {
            get {
                return ResourceManager.GetString("license_LicenseCenter_notdeployed", resourceCulture);
            }
        }
        
        internal static string license_LicenseCenter_notfound {
            get {
                return ResourceManager.GetString("license_LicenseCenter_notfound", resourceCulture);
            }
        }
        
        internal static string license_NotFound {
            get {
                return ResourceManager.GetString("license_NotFound", resourceCulture);
            }
        }
        
        internal static string license_NotFound_init {
            get {
                return ResourceManager.GetString("license_NotFound_init", resourceCulture);
            }
        }
        
        internal static string license_Trial {
            get {
                return ResourceManager.GetString("license_Trial", resourceCulture);
            }
        }
        
        internal static string license_Trial_short {
            get {
                return ResourceManager.GetString("license_Trial_short", resourceCulture);
            }
        }
        
        internal static string Link_PasswordSettingsPage {
            get {
                return ResourceManager.GetString("Link_PasswordSettingsPage", resourceCulture);
            }
        }
        
        internal static string Text_ADAccount {
            get {
                return ResourceManager.GetString("Text_ADAccount", resourceCulture);
            }
        }
        
        internal static string Text_ADAccount_desc {
            get {
                return ResourceManager.GetString("Text_ADAccount_desc", resourceCulture);
            }
        }
        
        internal static string Text_ADAccount_Name {
            get {
                return ResourceManager.GetString("Text_ADAccount_Name", resourceCulture);
            }
        }
        
        internal static string Text_ADAccount_Password {
            get {
                return ResourceManager.GetString("Text_ADAccount_Password", resourceCulture);
            }
        }
        
        internal static string Text_AdditionallSettings {
            get {
                return ResourceManager.GetString("Text_AdditionallSettings", resourceCulture);
            }
        }
        
        internal static string Text_AdditionalSettings_desc {
            get {
                return ResourceManager.GetString("Text_AdditionalSettings_desc", resourceCulture);
            }
        }
        
        internal static string Text_AuthenticationType {
            get {
                return ResourceManager.GetString("Text_AuthenticationType", resourceCulture);
            }
        }
        
        internal static string Text_ClaimsAuthenticationType {
            get {
                return ResourceManager.GetString("Text_ClaimsAuthenticationType", resourceCulture);
            }
        }
        
        internal static string Text_ConfirmationEmail {
            get {
                return ResourceManager.GetString("Text_ConfirmationEmail", resourceCulture);
            }
        }
        
        internal static string Text_ConfirmationEmail_desc {
            get {
                return ResourceManager.GetString("Text_ConfirmationEmail_desc", resourceCulture);
            }
        }
        
        internal static string Text_ConfirmationEmail_Enable {
            get {
                return ResourceManager.GetString("Text_ConfirmationEmail_Enable", resourceCulture);
            }
        }
        
        internal static string Text_Continue {
            get {
                return ResourceManager.GetString("Text_Continue", resourceCulture);
            }
        }
        
        internal static string Text_Domain {
            get {
                return ResourceManager.GetString("Text_Domain", resourceCulture);
            }
        }
        
        internal static string Text_EmailAddress {
            get {
                return ResourceManager.GetString("Text_EmailAddress", resourceCulture);
            }
        }
        
        internal static string Text_EmailBcc {
            get {
                return ResourceManager.GetString("Text_EmailBcc", resourceCulture);
            }
        }
        
        internal static string Text_EmailBody {
            get {
                return ResourceManager.GetString("Text_EmailBody", resourceCulture);
            }
        }
        
        internal static string Text_EmailFrom {
            get {
                return ResourceManager.GetString("Text_EmailFrom", resourceCulture);
            }
        }
        
        internal static string Text_EmailFromExamples {
            get {
                return ResourceManager.GetString("Text_EmailFromExamples", resourceCulture);
            }
        }
        
        internal static string Text_EmailSubject {
            get {
                return ResourceManager.GetString("Text_EmailSubject", resourceCulture);
            }
        }
        
        internal static string Text_EnablePasswordReset {
            get {
                return ResourceManager.GetString("Text_EnablePasswordReset", resourceCulture);
            }
        }
        
        internal static string Text_EnablePasswordReset_Question {
            get {
                return ResourceManager.GetString("Text_EnablePasswordReset_Question", resourceCulture);
            }
        }
        
        internal static string Text_NewPassword {
            get {
                return ResourceManager.GetString("Text_NewPassword", resourceCulture);
            }
        }
        
        internal static string Text_NewPasswordConfirm {
            get {
                return ResourceManager.GetString("Text_NewPasswordConfirm", resourceCulture);
            }
        }
        
        internal static string Text_No {
            get {
                return ResourceManager.GetString("Text_No", resourceCulture);
            }
        }
        
        internal static string Text_PasswordChangedSettings {
            get {
                return ResourceManager.GetString("Text_PasswordChangedSettings", resourceCulture);
            }
        }
        
        internal static string Text_PasswordChangedSettings_desc {
            get {
                return ResourceManager.GetString("Text_PasswordChangedSettings_desc", resourceCulture);
            }
        }
        
        internal static string Text_PasswordReceiveType {
            get {
                return ResourceManager.GetString("Text_PasswordReceiveType", resourceCulture);
            }
        }
        
        internal static string Text_PasswordReceiveType_desc {
            get {
                return ResourceManager.GetString("Text_PasswordReceiveType_desc", resourceCulture);
            }
        }
        
        internal static string Text_PasswordReceiveType_ManuallySet {
            get {
                return ResourceManager.GetString("Text_PasswordReceiveType_ManuallySet", resourceCulture);
            }
        }
        
        internal static string Text_PasswordReceiveType_ViaEmail {
            get {
                return ResourceManager.GetString("Text_PasswordReceiveType_ViaEmail", resourceCulture);
            }
        }
        
        internal static string Text_PasswordReceiveType_ViaWebPart {
            get {
                return ResourceManager.GetString("Text_PasswordReceiveType_ViaWebPart", resourceCulture);
            }
        }
        
        internal static string Text_PasswordReset_PageHeader {
            get {
                return ResourceManager.GetString("Text_PasswordReset_PageHeader", resourceCulture);
            }
        }
        
        internal static string Text_PasswordReset_PageTitle {
            get {
                return ResourceManager.GetString("Text_PasswordReset_PageTitle", resourceCulture);
            }
        }
        
        internal static string Text_PasswordResetSettingsPageTitle {
            get {
                return ResourceManager.GetString("Text_PasswordResetSettingsPageTitle", resourceCulture);
            }
        }
        
        internal static string Text_PasswordResetWebPartSettings {
            get {
                return ResourceManager.GetString("Text_PasswordResetWebPartSettings", resourceCulture);
            }
        }
        
        internal static string Text_RequiredFields {
            get {
                return ResourceManager.GetString("Text_RequiredFields", resourceCulture);
            }
        }
        
        internal static string Text_SaveChanges {
            get {
                return ResourceManager.GetString("Text_SaveChanges", resourceCulture);
            }
        }
        
        internal static string Text_SecurityQuestion_AnswerFormat {
            get {
                return ResourceManager.GetString("Text_SecurityQuestion_AnswerFormat", resourceCulture);
            }
        }
        
        internal static string Text_SecurityQuestion_QuestionFormat {
            get {
                return ResourceManager.GetString("Text_SecurityQuestion_QuestionFormat", resourceCulture);
            }
        }
        
        internal static string Text_SecurityQuestions {
            get {
                return ResourceManager.GetString("Text_SecurityQuestions", resourceCulture);
            }
        }
        
        internal static string Text_SecurityQuestions_desc {
            get {
                return ResourceManager.GetString("Text_SecurityQuestions_desc", resourceCulture);
            }
        }
        
        internal static string Text_SecurityQuestions_Enable {
            get {
                return ResourceManager.GetString("Text_SecurityQuestions_Enable", resourceCulture);
            }
        }
        
        internal static string Text_SendEmailOnPasswordChange {
            get {
                return ResourceManager.GetString("Text_SendEmailOnPasswordChange", resourceCulture);
            }
        }
        
        internal static string Text_SiteUrl {
            get {
                return ResourceManager.GetString("Text_SiteUrl", resourceCulture);
            }
        }
        
        internal static string Text_SiteZone {
            get {
                return ResourceManager.GetString("Text_SiteZone", resourceCulture);
            }
        }
        
        internal static string Text_Username {
            get {
                return ResourceManager.GetString("Text_Username", resourceCulture);
            }
        }
        
        internal static string Text_UsernameAndEmail {
            get {
                return ResourceManager.GetString("Text_UsernameAndEmail", resourceCulture);
            }
        }
        
        internal static string Text_UsernameOrEmail {
            get {
                return ResourceManager.GetString("Text_UsernameOrEmail", resourceCulture);
            }
        }
        
        internal static string Text_WebPartSettings {
            get {
                return ResourceManager.GetString("Text_WebPartSettings", resourceCulture);
            }
        }
        
        internal static string Text_Yes {
            get {
                return ResourceManager.GetString("Text_Yes", resourceCulture);
            }
        }
    }
}
