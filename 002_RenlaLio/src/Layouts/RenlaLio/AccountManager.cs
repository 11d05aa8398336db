/*
 * Works out who the signed-in user of the current web request is and what kind of account they
 * have. GetUserLoginName takes the login from the SharePoint context's current user, falls back to
 * the HTTP principal, and returns an empty string for unauthenticated requests. The other string
 * helpers strip a backslash domain prefix or a pipe-delimited forms-based prefix from such names.
 * GetMembershipProviderType classifies the login. One backslash means Windows; a colon plus three
 * pipe-separated parts means a forms-based login whose middle part names a membership provider,
 * which is then looked up and checked by type.
 */
using System;
using System.Security.Principal;
using System.Web;
using System.Web.Security;
using Microsoft.SharePoint;

namespace RenlaLio.Layouts.RenlaLio
{
    public class AccountManager
    {
        public enum MembershipProviderType
        {
            Windows,

            LDAP,

            AD,

            SQL,

            Others
        }

        public static bool DoesUserNameContainsFBAAccountName(string userName)
        {
            // True when the name contains a colon anywhere, which is the only test used here for a
            // forms-based login.
            return !(-1 == userName.IndexOf(':'));
        }

        public static SPUser GetCurrentUser()
        {
            SPUser user = null;
            // Outside a SharePoint request this stays null, and GetUserLoginName then falls back
            // to the HTTP principal.
            if (SPContext.Current != null && SPContext.Current.Web != null)
            {
                user = SPContext.Current.Web.CurrentUser;
            }

            return user;
        }

        public static AccountManager.MembershipProviderType
    GetMembershipProviderType(out MembershipUser membershipUser)
        {
            // The out value stays null unless a provider is found and its GetUser call succeeds;
            // exceptions from that lookup are swallowed.
            membershipUser = null;
            AccountManager.MembershipProviderType membershipProviderType 
                = AccountManager.MembershipProviderType.Others;
            string userLoginName = GetUserLoginName();
            //check if logon user is from windows
            if (2 == userLoginName.Split('\\').Length)
            {
                return AccountManager.MembershipProviderType.Windows;
            }
            else if (AccountManager.DoesUserNameContainsFBAAccountName(userLoginName))
            {
                string[] fbaMembershipInfo = userLoginName.Split('|');
                // A forms-based name must give exactly three parts; "x:y|prov|jane" yields
                // provider "prov" and user "jane", while any other count yields Others with no
                // user.
                if (fbaMembershipInfo.Length != 3)
                {
                    return membershipProviderType;
                }

                string providerName = fbaMembershipInfo[1];
                string fbaUserName = fbaMembershipInfo[2];
                MembershipProvider membershipProvider = null;
                if (!string.IsNullOrEmpty(providerName) && !string.IsNullOrEmpty(fbaUserName))
                {
                    membershipProvider = ProviderManager.GetMembershipProvider(providerName);
                    if (null != membershipProvider)
                    {
                        try
                        {
                            membershipUser = membershipProvider.GetUser(fbaUserName, false);
                        }
                        catch { }
                    }
                }

                // An empty provider or user part, or a provider name that is not found, ends here
                // as Others.
                if (null == membershipProvider)
                {
                    return membershipProviderType;
                }

                // The AD result is not returned at once and can still be replaced by the LDAP name
                // check below, whereas SQL returns immediately.
                if (membershipProvider is ActiveDirectoryMembershipProvider)
                {
                    membershipProviderType = MembershipProviderType.AD;
                }

                if (membershipProvider is SqlMembershipProvider)
                {
                    return MembershipProviderType.SQL;
                }

                // LDAP providers are recognised by their type name only, compared without regard
                // to case.
                if (string.Equals(membershipProvider.GetType().Name, "LdapMembershipProvider", StringComparison.InvariantCultureIgnoreCase))
                {
                    membershipProviderType = MembershipProviderType.LDAP;
                }

            }

            return membershipProviderType;
        }
        /// <summary>
        /// Returns null for a null or empty name or when the provider throws; the provider must be
        /// non-null whenever the name is not empty.
        /// </summary>
        public static MembershipUser GetUserByName(MembershipProvider provider, string userName)
        {
            MembershipUser user = null;
            if (!string.IsNullOrEmpty(userName))
            {
                try
                {
                    user = provider.GetUser(userName, false);
                }
                catch { }
            }

            return user;
        }

        public static string GetUserLoginDisplayName()
        {
            // "x:y|prov|dom\jane" becomes "jane", because ParseWindowLogin removes the forms-based
            // prefix before splitting off the domain.
            return GetUserNameWithoutFBA(GetUserNameWithoutDomain(GetUserLoginName()));
        }

        public static string GetUserLoginDisplayName(SPUser user)
        {
            if (user == null)
            {
                throw new ArgumentNullException("user");
            }

            return GetUserNameWithoutFBA(GetUserNameWithoutDomain(user.LoginName));
        }

        public static string GetUserLoginName()
        {
            string user = "";
            // Unauthenticated requests yield an empty string, which GetMembershipProviderType
            // classifies as Others.
            if (!IsAuthorizedAccess())
            {
                return user;
            }

            SPUser currentUser = GetCurrentUser();
            if (null == currentUser)
            {
                IPrincipal currentHttpUser = HttpContext.Current.User;
                if (null != currentHttpUser)
                {
                    user = currentHttpUser.Identity.Name;
                }

                return user;
            }
            return currentUser.LoginName;
        }

        public static string GetUserNameWithoutDomain(string userFullName)
        {
            string domain;
            string account;
            string userNameWithoutDomain = userFullName;
            if (ParseWindowLogin(userFullName, out domain, out account))
            {
                userNameWithoutDomain = account;
            }

            return userNameWithoutDomain;
        }

        public static string GetUserNameWithoutFBA(string userFullName)
        {
            string accountName = userFullName;
            if (DoesUserNameContainsFBAAccountName(accountName))
            {
                // Keeps the text after the last pipe, so "x:y|prov|jane" gives "jane"; a colon
                // name without any pipe is returned unchanged.
                int index = accountName.LastIndexOf('|');
                if (-1 != index)
                {
                    accountName = accountName.Substring(index + 1);
                }
            }

            return accountName;
        }

        public static bool IsAuthorizedAccess()
        {
            // Needs an active HTTP request, since HttpContext.Current is used without a null
            // check.
            IPrincipal principal = HttpContext.Current.User;
            return principal != null && principal.Identity.IsAuthenticated;
        }

        public static bool ParseWindowLogin(string loginName, out string domain, out string account)
        {
            bool succeeded = false;
            domain = "";
            account = "";
            if (!string.IsNullOrEmpty(loginName))
            {
                loginName = GetUserNameWithoutFBA(loginName);
                string[] parts = loginName.Split(new char[] { '\\' });
                // Succeeds only for one backslash with text on both sides; "\jane" fills the out
                // values but returns false, so GetUserNameWithoutDomain keeps the whole name.
                if (2 == parts.Length)
                {
                    domain = parts[ 0 ];
                    account = parts[ 1 ];
                    succeeded = !string.IsNullOrEmpty(domain) && !string.IsNullOrEmpty(account);
                }
            }

            return succeeded;
        }
    }
}
