/*
 * Reads a user's password expiry date from Active Directory through a PrincipalContext bound with
 * admin credentials. GetPasswordExpirationDate opens that context under elevated privileges and
 * checks that it reached a server. It then looks up the current login name through UserWrapper and
 * adds the domain's maximum password age to the user's last password change. The days-left
 * overloads build on that date, and every path yields null when the context, the user or the
 * policy data cannot be used.
 */
using System;
using System.DirectoryServices.AccountManagement;
using Microsoft.SharePoint;

namespace RenlaLio.Layouts.RenlaLio
{
    public static class ADHelper
    {
        public static PrincipalContext CreateAdminPrincipal( string domain, string adminName, string adminPassword )
        {
            // Binds with the given admin credentials, negotiating the authentication protocol and
            // sealing (encrypting) the traffic; the null container leaves the domain's default
            // container.
            return new PrincipalContext(ContextType.Domain, domain, null, ContextOptions.Negotiate | ContextOptions.Sealing, adminName, adminPassword);
        }

        public static DateTime? GetPasswordExpirationDate( string domainName, string adminName, string adminPassword )
        {
            DateTime? result = null;
            // result is only assigned inside the delegate, so it stays null when validation fails
            // or no expiry can be computed.
            SecurityUtility.RunWithElevatedPrivileges(() =>
            {
                using (var ctx = CreateAdminPrincipal(domainName, adminName, adminPassword))
                {
                    if (ValidatePrincipal(ctx))
                    {
                        string userName = AccountManager.GetUserLoginDisplayName();
                        using (var user = new UserWrapper(ctx, userName))
                        {
                            var domain = new DomainPolicy(adminName, adminPassword);

                            result = ADHelper.GetPaswordExpirationDate(domain, user);
                        }
                    }
                }
            });

            return result;
        }

        public static int GetPasswordExpirationDaysLeft( DateTime dtExpirationDate )
        {
            // TimeSpan.Days truncates toward zero: an expiry 36 hours ahead gives 1, and one
            // already past gives zero or a negative number.
            return ( dtExpirationDate - DateTime.UtcNow ).Days;

        }

        public static int? GetPasswordExpirationDaysLeft( string domainName, string adminName, string adminPassword )
        {
            int? result = null;
            DateTime? expDate = GetPasswordExpirationDate(domainName, adminName, adminPassword);
            if (expDate.HasValue)
            {
                result = GetPasswordExpirationDaysLeft(expDate.Value);
            }
            return result;

        }

        public static DateTime? GetPaswordExpirationDate( DomainPolicy domain, UserWrapper user )
        {
            DateTime? result = null;
            TimeSpan maxAge = domain.MaxPasswordAge;
            // A maximum age of one second or less counts as no expiry policy, and so do users that
            // were not found and accounts set to never expire.
            if (maxAge > TimeSpan.FromSeconds(1) && user.IsInitialized && !user.PasswordNeverExpires)
            {
                DateTime? dtLastSet = user.LastPasswordSet;
                if (dtLastSet.HasValue)
                {
                    // Example: a password last set on day 0 under a 42-day maximum age expires on
                    // day 42.
                    result = dtLastSet.Value + maxAge;
                }
            }
            return result;

        }

        public static bool ValidatePrincipal( PrincipalContext ctx )
        {
            bool result = false;

            try
            {
                // Any exception thrown while reading ConnectedServer is swallowed and reported as
                // false, as is an empty server name.
                if (!string.IsNullOrEmpty(ctx.ConnectedServer))
                {
                    result = true;
                }
            }
            catch
            {
            }

            return result;
        }
    }
}
