// Replaces System.DirectoryServices.AccountManagement's PrincipalContext, ContextType and
// ContextOptions, which Mono lacks: only the members the code calls, over Mono's
// System.DirectoryServices (LDAP). A domain context names its server as "host:port" and binds
// with a simple LDAP bind as the account whose sAMAccountName, userPrincipalName, cn or DN is the
// given user name. MonoEntry works around a race in Mono's LDAP client.
using System;
using System.Security.Authentication;
using System.Text;
using System.Threading.Tasks;

namespace System.DirectoryServices.AccountManagement
{
    public enum ContextType
    {
        Domain = 1
    }

    [Flags]
    public enum ContextOptions
    {
        Negotiate = 1,
        Sealing = 16
    }

    public class PrincipalContext : IDisposable
    {
        private readonly string server;
        private readonly string userName;
        private readonly string password;
        private string container;
        private string bindDn;

        public PrincipalContext(ContextType contextType, string name, string container, ContextOptions options, string userName, string password)
        {
            this.server = name;
            this.container = container;
            this.userName = userName;
            this.password = password;
        }

        /// <summary>
        /// Binds as the context's account and names the server; throws when the bind fails.
        /// </summary>
        public string ConnectedServer
        {
            get
            {
                using (DirectoryEntry entry = Entry(Container))
                {
                    entry.RefreshCache(new string[] { "objectClass" });
                }
                return server;
            }
        }

        /// <summary>
        /// The base DN: the given container, else the server's first naming context.
        /// </summary>
        internal string Container
        {
            get
            {
                if (container == null)
                {
                    using (DirectoryEntry rootDse = new MonoEntry("LDAP://" + server))
                    {
                        DirectorySearcher searcher = new DirectorySearcher(rootDse, "(objectClass=*)", new string[] { "namingContexts" }, SearchScope.Base);
                        try
                        {
                            container = (string)searcher.FindOne().Properties["namingContexts"][0];
                        }
                        finally
                        {
                            MonoEntry.Close(searcher);
                        }
                    }
                }
                return container;
            }
        }

        /// <summary>
        /// An entry bound as the context's account.
        /// </summary>
        internal DirectoryEntry Entry(string dn)
        {
            if (bindDn == null && !string.IsNullOrEmpty(userName))
            {
                bindDn = FindDn(userName, true);
            }
            return Entry(dn, bindDn, password);
        }

        /// <summary>
        /// An entry bound as user. Mono's bind with an empty password is anonymous and would
        /// succeed, so no user or no password is refused as a bind as the user would be.
        /// </summary>
        internal DirectoryEntry Entry(string dn, string user, string userPassword)
        {
            if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(userPassword))
            {
                throw new AuthenticationException("The user name or password is incorrect.");
            }
            return new MonoEntry("LDAP://" + server + "/" + dn, user, userPassword);
        }

        /// <summary>
        /// The DN of the user (an entry of class adUser, see stubs/ldap/ad-lite.schema) whose
        /// sAMAccountName, userPrincipalName, cn or DN is identity, or null; searched anonymously
        /// (to find the account to bind as) or as the context's account.
        /// </summary>
        internal string FindDn(string identity, bool anonymous)
        {
            string value = Escape(identity);
            string filter = "(&(objectClass=adUser)(|(sAMAccountName=" + value + ")(userPrincipalName=" + value
                + ")(cn=" + value + ")(entryDN=" + value + ")))";
            using (DirectoryEntry root = anonymous ? new MonoEntry("LDAP://" + server + "/" + Container) : Entry(Container))
            {
                DirectorySearcher searcher = new DirectorySearcher(root, filter, new string[] { "entryDN" });
                try
                {
                    SearchResult result = searcher.FindOne();
                    return result == null ? null : (string)result.Properties["entryDN"][0];
                }
                finally
                {
                    MonoEntry.Close(searcher);
                }
            }
        }

        /// <summary>
        /// The context holds no connection: each entry it hands out opens and closes its own.
        /// </summary>
        public void Dispose()
        {
        }

        private static string Escape(string value)
        {
            StringBuilder result = new StringBuilder();
            foreach (char c in value)
            {
                if (c == '\\' || c == '*' || c == '(' || c == ')' || c == '\0')
                {
                    result.AppendFormat("\\{0:x2}", (int)c);
                }
                else
                {
                    result.Append(c);
                }
            }
            return result.ToString();
        }
    }

    /// <summary>
    /// Mono's LDAP client (Novell.Directory.Ldap) aborts its reader thread when it disconnects a
    /// live connection, and now and then the Mono runtime crashes on that abort; closed right after
    /// a reply, the reader may also read the closed stream, which ends the process. So entries and
    /// searchers of this assembly are closed 8 s later, after the directory server has closed the
    /// idle connection (idletimeout 4 in stubs/ldap/slapd.conf), when the reader thread has ended by
    /// itself; the NullReferenceException the client now and then throws from Dispose is ignored.
    /// </summary>
    internal class MonoEntry : DirectoryEntry
    {
        public MonoEntry(string path)
            : base(path)
        {
        }

        public MonoEntry(string path, string username, string password)
            : base(path, username, password)
        {
        }

        internal static void Close(IDisposable disposable)
        {
            Later(disposable.Dispose);
        }

        protected override void Dispose(bool disposing)
        {
            Later(() => base.Dispose(disposing));
        }

        private static void Later(Action close)
        {
            Task.Delay(8000).ContinueWith(task =>
            {
                try
                {
                    close();
                }
                catch (NullReferenceException)
                {
                }
            });
        }
    }
}
