// Replaces System.DirectoryServices.AccountManagement's UserPrincipal (with the members of
// Principal and AuthenticablePrincipal the code calls), which Mono lacks, over Mono's
// System.DirectoryServices (LDAP). Each member reads or writes the attribute that holds it in
// Active Directory; the password is userPassword, checked by binding as the user. Mono's
// DirectoryEntry hands every value over as a string.
using System;
using System.Globalization;

namespace System.DirectoryServices.AccountManagement
{
    public class UserPrincipal : IDisposable
    {
        private const int DontExpirePassword = 0x10000;

        private readonly PrincipalContext context;
        private readonly string dn;
        private readonly DirectoryEntry entry;

        private UserPrincipal(PrincipalContext context, string dn)
        {
            this.context = context;
            this.dn = dn;
            entry = context.Entry(dn);
        }

        /// <summary>
        /// Finds the user by sAMAccountName, userPrincipalName, cn or DN; null when none matches.
        /// </summary>
        public static UserPrincipal FindByIdentity(PrincipalContext context, string identityValue)
        {
            string dn = context.FindDn(identityValue, false);
            return dn == null ? null : new UserPrincipal(context, dn);
        }

        public int BadLogonCount
        {
            get { return (int)ReadLong("badPwdCount"); }
        }

        public string EmailAddress
        {
            get { return (string)entry.Properties["mail"].Value; }
        }

        public DateTime? LastBadPasswordAttempt
        {
            get { return ReadFileTime("badPasswordTime"); }
        }

        public DateTime? LastPasswordSet
        {
            get { return ReadFileTime("pwdLastSet"); }
        }

        public string Name
        {
            get { return (string)entry.Properties["cn"].Value; }
        }

        public bool PasswordNeverExpires
        {
            get { return (ReadLong("userAccountControl") & DontExpirePassword) != 0; }
        }

        /// <summary>
        /// Checks the old password by binding as the user with it, then sets the new one.
        /// </summary>
        public void ChangePassword(string oldPassword, string newPassword)
        {
            using (DirectoryEntry self = context.Entry(dn, dn, oldPassword))
            {
                self.RefreshCache(new string[] { "objectClass" });
            }
            SetPassword(newPassword);
        }

        public void Dispose()
        {
            entry.Dispose();
        }

        public object GetUnderlyingObject()
        {
            return entry;
        }

        public bool IsAccountLockedOut()
        {
            return ReadLong("lockoutTime") != 0;
        }

        public void Save()
        {
            entry.CommitChanges();
        }

        /// <summary>
        /// Writes the password and, as the domain controller would, the time it was set.
        /// </summary>
        public void SetPassword(string newPassword)
        {
            entry.Properties["userPassword"].Value = newPassword;
            entry.Properties["pwdLastSet"].Value = DateTime.UtcNow.ToFileTimeUtc().ToString(CultureInfo.InvariantCulture);
            entry.CommitChanges();
        }

        public void UnlockAccount()
        {
            entry.Properties["lockoutTime"].Value = "0";
            entry.CommitChanges();
        }

        private long ReadLong(string attribute)
        {
            object value = entry.Properties[attribute].Value;
            return value == null ? 0 : long.Parse((string)value, CultureInfo.InvariantCulture);
        }

        private DateTime? ReadFileTime(string attribute)
        {
            long value = ReadLong(attribute);
            return value == 0 ? (DateTime?)null : DateTime.FromFileTimeUtc(value);
        }
    }
}
