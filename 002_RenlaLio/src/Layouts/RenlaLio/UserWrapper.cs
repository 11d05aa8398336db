/*
 * Wraps one Active Directory user, found by identity in a PrincipalContext, together with its
 * underlying DirectoryEntry. Most members read or change the account through the UserPrincipal and
 * return defaults (0, null, false or empty) when the user was not found. The account-control flags
 * are read from the raw directory entry and mapped onto UserAccountFlag. An instance owns both
 * objects and releases them in Dispose, so it belongs in a using block.
 */
using System;
using System.Linq;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Collections.Specialized;

namespace RenlaLio.Layouts.RenlaLio
{
    /// <summary>
    /// Bit values of the AD userAccountControl attribute, combinable as flags; the private flag
    /// properties cast the raw integer to this type.
    /// </summary>
    [Flags]
    public enum UserAccountFlag : int
    {
        None = 0,
        Script = 0x0001,
        Disabled = 0x0002,
        Homed_Dir_Required = 0x0008,
        Lockout = 0x0010,
        Passwd_Not_Able = 0x0020,
        Passwd_Can_Not_Change = 0x0040,
        Encrypted_Text_Password_Allowed = 0x0080,
        Temp_Duplcate_Account = 0x0100,
        Normal_Account = 0x0200,
        Interdomain_Trust_Account = 0x0800,
        Workstation_Trust_Account = 0x1000,
        Server_Trust_Account = 0x2000,
        DontExpirePasswd = 0x10000,
        MNS_Logon_Account = 0x20000,
        SmartCard_Required = 0x40000,
        Trusted_For_Delegation = 0x80000,
        Not_Delegated = 0x100000,
        Use_DES_Key_Only = 0x200000,
        Dont_Require_PreAuth = 0x400000,
        Password_Expired = 0x800000,
        Trusted_To_Authenticate_For_Delegation =0x1000000,
        PartialSecretsAccount = 0x04000000
    };

    public class UserWrapper : IDisposable
    {
        public UserWrapper( PrincipalContext ctx, string sUserName )
        {
            // FindByIdentity returns null when no user matches; both fields then stay null and
            // IsInitialized is false.
            m_principal = UserPrincipal.FindByIdentity(ctx, sUserName);
            if (null != m_principal)
            {
                m_entry = m_principal.GetUnderlyingObject() as DirectoryEntry;
            }
        }

        public void ChangePassword( string sOldPassword, string sNewPassword )
        {
            if (IsInitialized)
            {
                m_principal.ChangePassword(sOldPassword, sNewPassword);
                // Save commits the change to the directory; ChangePassword and SetPassword do
                // nothing for a user that was not found.
                m_principal.Save();
            }
        }

        public void Dispose()
        {
            if (null != m_entry)
            {
                m_entry.Dispose();
            }

            if (null != m_principal)
            {
                m_principal.Dispose();
            }
        }

        /// <summary>
        /// Needs an initialized wrapper, since m_entry is dereferenced without a check; a missing
        /// property or a null value gives an empty string.
        /// </summary>
        public string GetProperty( string fieldName )
        {
            string result = "";
            if (m_entry.Properties.Contains(fieldName))
            {
                object value = m_entry.Properties[fieldName].Value;
                if (null != value)
                { 
                    result = value.ToString();
                }
            }

            return result;
        }

        public void SetPassword( string sNewPassword )
        {
            if (IsInitialized)
            {
                m_principal.SetPassword(sNewPassword);
                m_principal.Save();
            }
        }

        public void Unlock()
        {
            if (IsInitialized && Lockout)
            {
                // Only a locked account is unlocked; IsInitialized is checked first because
                // Lockout dereferences m_principal directly.
                m_principal.UnlockAccount();
            }
        }

        public StringCollection AdditionalEmails
        {
            get
            {
                StringCollection addresses = new StringCollection();

                if (IsInitialized)
                {
                    PropertyValueCollection emails = m_entry.Properties["proxyaddresses"];

                    if (null == emails || 0 >= emails.Count)
                    {
                        return addresses;
                    }

                    foreach (string item in emails)
                    {
                        // Entries match on a case-insensitive 'smtp:' prefix, which is cut off, so
                        // 'SMTP:' followed by an address yields the bare address; other address
                        // types are ignored.
                        if (!string.IsNullOrEmpty(item) && item.ToLowerInvariant().StartsWith("smtp:"))
                        {
                            addresses.Add(item.Substring(5));
                        }
                    }
                }

                return addresses;
            }
        }

        public int BadLogonCount
        {
            get
            {
                int result = 0;

                if (IsInitialized)
                {
                    result = m_principal.BadLogonCount;
                }
                
                return result;
            }
        }

        public bool Disabled
        {
            get
            {
                // Reads the stored userAccountControl bits: for example, 0x202 has the 0x2
                // Disabled bit set along with Normal_Account.
                return (UserAccountFlags & UserAccountFlag.Disabled) != 0;
            }
        }

        public string Email
        {
            get
            {
                string sEmail = null;

                if (IsInitialized)
                {
                    sEmail = m_principal.EmailAddress;
                }

                return sEmail;
            }
        }

        public bool Exist
        {
            get
            {
                return IsInitialized;
            }
        }

        internal bool IsInitialized
        {
            get
            {
                // Both objects are required, so a principal whose underlying object is not a
                // DirectoryEntry also counts as not found.
                return (null != m_principal) && (null != m_entry);
            }
        }

        public DateTime? LastPasswordSet
        {
            get
            {
                DateTime? dt = null;

                if (IsInitialized)
                {
                    dt = m_principal.LastPasswordSet;
                }

                return dt;
            }
        }

        public bool Lockout
        {
            get
            {
                // Unlike most members, this does not check IsInitialized and needs a user that was
                // found.
                return m_principal.IsAccountLockedOut();
            }
        }

        public bool LockoutOnBadPasswordAttempt
        {
            // Use this property to check if the user account was locked out because consecutive
            // bad password attempts before submitting a new password or some other information.

            get
            {
                bool result = false;

                if (Lockout)
                {
                    DateTime? dtLastBad = m_principal.LastBadPasswordAttempt;
                    // Counts as a bad-password lockout only if the last bad attempt was less than
                    // one minute before DateTime.UtcNow; a lockout with no recorded attempt
                    // returns false.
                    if (dtLastBad.HasValue && ((DateTime.UtcNow - dtLastBad.Value) < TimeSpan.FromMinutes(1)))
                    {
                        result = true;
                    }
                }
                return result;
            }
        }

        public string Name
        {
            // Needs a user that was found; m_principal is dereferenced without a check.
            get { return m_principal.Name; }
        }

        public bool PasswordExpired
        {
            get
            {
                // Uses the computed flags, because password expiry is reported there and not in
                // the stored userAccountControl.
                return (UserAccountComputedFlags & UserAccountFlag.Password_Expired) != 0;
            }
        }

        public bool PasswordNeverExpires
        {
            get
            {
                bool result = false;
                if (IsInitialized)
                {
                    result = m_principal.PasswordNeverExpires;
                }

                return result;
            }
        }

        private UserAccountFlag UserAccountComputedFlags
        {
            get
            {
                int nAccountFlags = 0;

                if (IsInitialized)
                {
                    // The computed attribute is only returned when requested explicitly, so the
                    // cache is refreshed for just that property before it is read.
                    m_entry.RefreshCache(new string[] { c_sADProperty_MSDSUserAccountControlComputed });
                    PropertyValueCollection pvc = null;

                    if (null != (pvc = m_entry.Properties[c_sADProperty_MSDSUserAccountControlComputed]) && (null != pvc.Value))
                    {
                        // The unboxing cast expects the directory to return an int; a missing
                        // value leaves the flags at None.
                        nAccountFlags = (int)pvc.Value;
                    }
                }

                return (UserAccountFlag)nAccountFlags;
            }
        }

        private UserAccountFlag UserAccountFlags
        {
            get
            {
                PropertyValueCollection pvc = null;
                int nAccountFlags = 0;
                if (IsInitialized && (pvc = m_entry.Properties[c_sADProperty_UserAccountControl]) != null && pvc.Value != null)
                {
                    nAccountFlags = (int)pvc.Value;
                }

                return (UserAccountFlag)nAccountFlags;
            }
        }

        private const string c_sADProperty_UserAccountControl = "userAccountControl";
        private const string c_sADProperty_MSDSUserAccountControlComputed = "msDS-User-Account-Control-Computed";

        private DirectoryEntry m_entry;
        private UserPrincipal m_principal;
    }
}
