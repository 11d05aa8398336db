using System;
using System.DirectoryServices;
using System.Globalization;
using System.Threading.Tasks;
using System.Web.Configuration;

namespace RenlaLio.Layouts.RenlaLio
{
    /// <summary>
    /// The password policy of the domain, read with the given account from the domain object at
    /// the directory's default naming context. The directory is found by a serverless bind, or,
    /// where there is none (Mono), at the host:port of the appSettings key
    /// RenlaLio.DefaultDirectoryServer in the site's config; there the account is bound by the DN
    /// of the entry whose sAMAccountName it is.
    /// </summary>
    public class DomainPolicy
    {
        private const string SETTING_DefaultDirectoryServer = "RenlaLio.DefaultDirectoryServer";

        private readonly TimeSpan _maxPasswordAge;

        public DomainPolicy(string adminName, string adminPassword)
        {
            string server = WebConfigurationManager.AppSettings[SETTING_DefaultDirectoryServer];
            string prefix = String.IsNullOrEmpty(server) ? "LDAP://" : "LDAP://" + server + "/";
            // Mono's DirectoryEntry finds no "RootDSE" object: there the root DSE is the empty
            // name of the named server, and a plain LDAP server's root DSE may only name its
            // naming contexts, the first of which is the domain.
            string rootDsePath = String.IsNullOrEmpty(server) ? "LDAP://RootDSE" : "LDAP://" + server;
            string namingContext = ReadValue(rootDsePath, null, null, "(objectClass=*)", SearchScope.Base, "defaultNamingContext")
                ?? ReadValue(rootDsePath, null, null, "(objectClass=*)", SearchScope.Base, "namingContexts");
            if (!String.IsNullOrEmpty(server))
            {
                // A plain LDAP server binds by DN: the account's DN is looked up anonymously by
                // its account name (a name that is no account name is bound as given).
                adminName = ReadValue(prefix + namingContext, null, null, "(sAMAccountName=" + adminName + ")", SearchScope.Subtree, "entryDN") ?? adminName;
            }
            string maxPwdAge = ReadValue(prefix + namingContext, adminName, adminPassword, "(objectClass=*)", SearchScope.Base, "maxPwdAge");
            if (maxPwdAge != null)
            {
                _maxPasswordAge = ToTimeSpan(Convert.ToInt64(maxPwdAge, CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// The first value of the attribute on the first entry the search finds, or null.
        /// </summary>
        private static string ReadValue(string path, string user, string password, string filter, SearchScope scope, string attribute)
        {
            DirectoryEntry entry = new DirectoryEntry(path, user, password);
            DirectorySearcher searcher = new DirectorySearcher(entry, filter, new string[] { attribute }, scope);
            try
            {
                SearchResult result = searcher.FindOne();
                // Mono gives no collection for an attribute the entry lacks.
                System.DirectoryServices.ResultPropertyValueCollection values = result == null ? null : result.Properties[attribute];
                return values != null && values.Count > 0 ? Convert.ToString(values[0], CultureInfo.InvariantCulture) : null;
            }
            finally
            {
                Close(searcher);
                Close(entry);
            }
        }

        /// <summary>
        /// Mono's LDAP client aborts its reader thread when it disconnects a live connection,
        /// which now and then crashes the runtime, and now and then throws NullReferenceException
        /// from Dispose; as in the AccountManagement replacement, the connection is closed once
        /// the server has closed it as idle, and that exception is ignored.
        /// </summary>
        private static void Close(IDisposable disposable)
        {
            Task.Delay(8000).ContinueWith(task =>
            {
                try
                {
                    disposable.Dispose();
                }
                catch (NullReferenceException)
                {
                }
            });
        }

        /// <summary>
        /// How long a password stays valid; TimeSpan.Zero when the domain sets no limit.
        /// </summary>
        public TimeSpan MaxPasswordAge
        {
            get { return _maxPasswordAge; }
        }

        /// <summary>
        /// The directory stores the age as negative 100-nanosecond ticks; the most negative value
        /// means "never expires".
        /// </summary>
        private static TimeSpan ToTimeSpan(long ticks)
        {
            return ticks == Int64.MinValue ? TimeSpan.Zero : TimeSpan.FromTicks(Math.Abs(ticks));
        }
    }
}
