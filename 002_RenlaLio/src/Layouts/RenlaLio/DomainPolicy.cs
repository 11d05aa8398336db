using System;
using System.DirectoryServices;
using System.Globalization;
using System.Web.Configuration;

namespace RenlaLio.Layouts.RenlaLio
{
    /// <summary>
    /// The password policy of the domain, read with the given account from the domain object at
    /// the directory's default naming context. The directory is found by a serverless bind, or,
    /// where there is none (Mono), at the host:port of the appSettings key
    /// RenlaLio.DefaultDirectoryServer in the site's config; there the account is bound as it is
    /// named, so it must be a name the directory binds with (a DN for a plain LDAP server).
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
            // name of the named server.
            string rootDsePath = String.IsNullOrEmpty(server) ? "LDAP://RootDSE" : "LDAP://" + server;

            using (DirectoryEntry rootDse = new DirectoryEntry(rootDsePath, adminName, adminPassword))
            {
                string namingContext = Convert.ToString(rootDse.Properties["defaultNamingContext"].Value);
                using (DirectoryEntry domain = new DirectoryEntry(prefix + namingContext, adminName, adminPassword))
                {
                    using (DirectorySearcher searcher = new DirectorySearcher(domain, "(objectClass=*)", new string[] { "maxPwdAge" }, SearchScope.Base))
                    {
                        SearchResult result = searcher.FindOne();
                        if (result != null && result.Properties["maxPwdAge"].Count > 0)
                        {
                            _maxPasswordAge = ToTimeSpan(Convert.ToInt64(result.Properties["maxPwdAge"][0], CultureInfo.InvariantCulture));
                        }
                    }
                }
            }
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
