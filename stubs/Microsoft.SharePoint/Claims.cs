// Stand-in for SharePoint's server object model: a zone's authentication settings and the claims
// membership wrapper. SharePoint keeps these per zone in its configuration database, where Central
// Administration changes them; the stand-in keeps them in its in-memory farm, first read from the
// site's own web.config:
//   system.web/authentication mode          -> SPIisSettings.AuthenticationMode
//   appSettings "SharePoint.ClaimsAuthentication"        true/false: the zone uses claims
//   appSettings "SharePoint.WindowsClaimsProvider"       true/false: Windows claims provider on
//   appSettings "SharePoint.TrustedClaimsProvider"       true/false: a trusted identity provider on
//   appSettings "SharePoint.FormsClaimsMembershipProvider" membership provider name: forms claims
//                                                         provider on when not empty
// The claims providers count only when claims authentication is on.
using System;
using System.Web.Configuration;
using System.Web.Security;
using Microsoft.SharePoint.Administration.Claims;

namespace Microsoft.SharePoint.Administration
{
    public partial class SPIisSettings
    {
        private static SPIisSettings _zone;

        /// <summary>The settings of the farm's one zone, read once from web.config.</summary>
        internal static SPIisSettings Zone
        {
            get { return _zone ?? (_zone = new SPIisSettings()); }
        }

        private SPIisSettings()
        {
            AuthenticationSection authentication = (AuthenticationSection)WebConfigurationManager.GetWebApplicationSection("system.web/authentication");
            AuthenticationMode = authentication.Mode;
            UseClaimsAuthentication = AppSetting("SharePoint.ClaimsAuthentication");
            UseWindowsClaimsAuthenticationProvider = UseClaimsAuthentication && AppSetting("SharePoint.WindowsClaimsProvider");
            UseTrustedClaimsAuthenticationProvider = UseClaimsAuthentication && AppSetting("SharePoint.TrustedClaimsProvider");
            string membershipProvider = WebConfigurationManager.AppSettings["SharePoint.FormsClaimsMembershipProvider"];
            if (UseClaimsAuthentication && !string.IsNullOrEmpty(membershipProvider))
            {
                FormsClaimsAuthenticationProvider = new SPFormsAuthenticationProvider(membershipProvider);
            }
        }

        private static bool AppSetting(string key)
        {
            bool value;
            return bool.TryParse(WebConfigurationManager.AppSettings[key], out value) && value;
        }

        public AuthenticationMode AuthenticationMode { get; private set; }

        public bool UseClaimsAuthentication { get; private set; }

        public bool UseWindowsClaimsAuthenticationProvider { get; private set; }

        public bool UseTrustedClaimsAuthenticationProvider { get; private set; }

        public bool UseFormsClaimsAuthenticationProvider
        {
            get { return FormsClaimsAuthenticationProvider != null; }
        }

        /// <summary>The zone's forms claims provider; null when it has none.</summary>
        public SPFormsAuthenticationProvider FormsClaimsAuthenticationProvider { get; set; }
    }

    public partial class SPFormsAuthenticationProvider
    {
        public SPFormsAuthenticationProvider(string membershipProvider)
        {
            MembershipProvider = membershipProvider;
        }

        public string MembershipProvider { get; private set; }
    }
}

namespace Microsoft.SharePoint.Administration.Claims
{
    public partial class SPClaimProviderManager
    {
        /// <summary>The settings of the zone serving the URL; SharePoint keeps this method non-public.</summary>
        internal static SPIisSettings GetSettingsForContext(Uri context)
        {
            return SPWebApplication.Lookup(context).GetIisSettingsWithFallback(SPUrlZone.Default);
        }
    }

    /// <summary>
    /// SharePoint's claims wrapper around the zone's forms membership provider: every call goes to
    /// the zone's forms membership provider (see SPIisSettings).
    /// </summary>
    public partial class SPClaimsAuthMembershipProvider : MembershipProvider
    {
        private static MembershipProvider Inner
        {
            get { return Membership.Providers[SPIisSettings.Zone.FormsClaimsAuthenticationProvider.MembershipProvider]; }
        }

        public override string ApplicationName
        {
            get { return Inner.ApplicationName; }
            set { Inner.ApplicationName = value; }
        }

        public override bool EnablePasswordReset => Inner.EnablePasswordReset;
        public override bool EnablePasswordRetrieval => Inner.EnablePasswordRetrieval;
        public override int MaxInvalidPasswordAttempts => Inner.MaxInvalidPasswordAttempts;
        public override int MinRequiredNonAlphanumericCharacters => Inner.MinRequiredNonAlphanumericCharacters;
        public override int MinRequiredPasswordLength => Inner.MinRequiredPasswordLength;
        public override int PasswordAttemptWindow => Inner.PasswordAttemptWindow;
        public override MembershipPasswordFormat PasswordFormat => Inner.PasswordFormat;
        public override string PasswordStrengthRegularExpression => Inner.PasswordStrengthRegularExpression;
        public override bool RequiresQuestionAndAnswer => Inner.RequiresQuestionAndAnswer;
        public override bool RequiresUniqueEmail => Inner.RequiresUniqueEmail;

        public override bool ChangePassword(string username, string oldPassword, string newPassword) => Inner.ChangePassword(username, oldPassword, newPassword);
        public override bool ChangePasswordQuestionAndAnswer(string username, string password, string newPasswordQuestion, string newPasswordAnswer) => Inner.ChangePasswordQuestionAndAnswer(username, password, newPasswordQuestion, newPasswordAnswer);
        public override MembershipUser CreateUser(string username, string password, string email, string passwordQuestion, string passwordAnswer, bool isApproved, object providerUserKey, out MembershipCreateStatus status) => Inner.CreateUser(username, password, email, passwordQuestion, passwordAnswer, isApproved, providerUserKey, out status);
        public override bool DeleteUser(string username, bool deleteAllRelatedData) => Inner.DeleteUser(username, deleteAllRelatedData);
        public override MembershipUserCollection FindUsersByEmail(string emailToMatch, int pageIndex, int pageSize, out int totalRecords) => Inner.FindUsersByEmail(emailToMatch, pageIndex, pageSize, out totalRecords);
        public override MembershipUserCollection FindUsersByName(string usernameToMatch, int pageIndex, int pageSize, out int totalRecords) => Inner.FindUsersByName(usernameToMatch, pageIndex, pageSize, out totalRecords);
        public override MembershipUserCollection GetAllUsers(int pageIndex, int pageSize, out int totalRecords) => Inner.GetAllUsers(pageIndex, pageSize, out totalRecords);
        public override int GetNumberOfUsersOnline() => Inner.GetNumberOfUsersOnline();
        public override string GetPassword(string username, string answer) => Inner.GetPassword(username, answer);
        public override MembershipUser GetUser(object providerUserKey, bool userIsOnline) => Inner.GetUser(providerUserKey, userIsOnline);
        public override MembershipUser GetUser(string username, bool userIsOnline) => Inner.GetUser(username, userIsOnline);
        public override string GetUserNameByEmail(string email) => Inner.GetUserNameByEmail(email);
        public override string ResetPassword(string username, string answer) => Inner.ResetPassword(username, answer);
        public override bool UnlockUser(string userName) => Inner.UnlockUser(userName);
        public override void UpdateUser(MembershipUser user) => Inner.UpdateUser(user);
        public override bool ValidateUser(string username, string password) => Inner.ValidateUser(username, password);
    }
}
