// Stand-in for SharePoint's server object model: webs, users and permissions. Each site collection
// holds one web. The web's property bag and its users are kept in memory per web ID, so every SPWeb
// instance of the same web sees them; changes to AllProperties are shared once Update() is called.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Principal;
using System.Web;

namespace Microsoft.SharePoint
{
    public partial class SPWeb : IDisposable
    {
        private static readonly Dictionary<Guid, Hashtable> PropertyBags = new Dictionary<Guid, Hashtable>();
        private static readonly Dictionary<Guid, List<string>> Users = new Dictionary<Guid, List<string>>();
        private readonly SPSite _site;
        private readonly Guid _id;
        private Hashtable _allProperties;

        internal SPWeb(SPSite site, Guid id)
        {
            _site = site;
            _id = id;
        }

        public Guid ID
        {
            get { return _id; }
        }

        /// <summary>The stand-in's webs are titled with their host name.</summary>
        public string Title
        {
            get { return new Uri(_site.Url).Host; }
        }

        public string Url
        {
            get { return _site.Url; }
        }

        public string ServerRelativeUrl
        {
            get { return "/"; }
        }

        public SPSite Site
        {
            get { return _site; }
        }

        public bool AllowUnsafeUpdates { get; set; }

        public bool Exists
        {
            get { return _id == _site.RootWeb.ID; }
        }

        /// <summary>This instance's copy of the web's property bag; Update() stores it for all instances.</summary>
        public Hashtable AllProperties
        {
            get
            {
                if (_allProperties == null)
                {
                    lock (PropertyBags)
                    {
                        Hashtable stored;
                        _allProperties = PropertyBags.TryGetValue(_id, out stored) ? (Hashtable)stored.Clone() : new Hashtable();
                    }
                }
                return _allProperties;
            }
        }

        public void Update()
        {
            if (_allProperties != null)
            {
                lock (PropertyBags)
                {
                    PropertyBags[_id] = (Hashtable)_allProperties.Clone();
                }
            }
        }

        /// <summary>The signed-in user of the current request (recorded in AllUsers), or null when anonymous.</summary>
        public SPUser CurrentUser
        {
            get
            {
                HttpContext context = HttpContext.Current;
                IPrincipal principal = context == null ? null : context.User;
                if (principal == null || !principal.Identity.IsAuthenticated)
                {
                    return null;
                }
                string loginName = principal.Identity.Name;
                lock (Users)
                {
                    List<string> logins = UsersOfWeb();
                    int index = logins.FindIndex(l => string.Equals(l, loginName, StringComparison.OrdinalIgnoreCase));
                    if (index < 0)
                    {
                        logins.Add(loginName);
                        index = logins.Count - 1;
                    }
                    return new SPUser(this, index + 1, logins[index]);
                }
            }
        }

        /// <summary>Every user who has signed in to this web.</summary>
        public SPUserCollection AllUsers
        {
            get
            {
                List<SPUser> result = new List<SPUser>();
                lock (Users)
                {
                    List<string> logins = UsersOfWeb();
                    for (int i = 0; i < logins.Count; i++)
                    {
                        result.Add(new SPUser(this, i + 1, logins[i]));
                    }
                }
                return new SPUserCollection(result);
            }
        }

        private List<string> UsersOfWeb()
        {
            List<string> logins;
            if (!Users.TryGetValue(_id, out logins))
            {
                logins = new List<string>();
                Users[_id] = logins;
            }
            return logins;
        }

        /// <summary>Signed-in users hold every right; anonymous visitors may view pages, forms and items.</summary>
        public bool DoesUserHavePermissions(SPBasePermissions permissionMask)
        {
            if (CurrentUser != null)
            {
                return true;
            }
            SPBasePermissions anonymous = SPBasePermissions.ViewListItems | SPBasePermissions.ViewFormPages | SPBasePermissions.Open | SPBasePermissions.ViewPages;
            return (permissionMask & ~anonymous) == 0;
        }

        public void Close()
        {
        }

        public void Dispose()
        {
            Close();
        }
    }

    public partial class SPUser
    {
        private readonly SPWeb _parentWeb;
        private readonly int _id;
        private readonly string _loginName;

        internal SPUser(SPWeb parentWeb, int id, string loginName)
        {
            _parentWeb = parentWeb;
            _id = id;
            _loginName = loginName;
        }

        public int ID
        {
            get { return _id; }
        }

        public string LoginName
        {
            get { return _loginName; }
        }

        public string Name
        {
            get { return _loginName; }
        }

        public SPWeb ParentWeb
        {
            get { return _parentWeb; }
        }

        /// <summary>Only individual signed-in users are recorded, never groups.</summary>
        public bool IsDomainGroup
        {
            get { return false; }
        }

        /// <summary>The stand-in keeps no site collection administrators.</summary>
        public bool IsSiteAdmin
        {
            get { return false; }
        }
    }

    public partial class SPUserCollection : IEnumerable
    {
        private readonly List<SPUser> _users;

        internal SPUserCollection(List<SPUser> users)
        {
            _users = users;
        }

        public IEnumerator GetEnumerator()
        {
            return _users.GetEnumerator();
        }
    }

    [Flags]
    public enum SPBasePermissions : ulong
    {
        ViewListItems = 0x1,
        ViewFormPages = 0x1000,
        Open = 0x10000,
        ViewPages = 0x20000,
        AddAndCustomizePages = 0x40000
    }
}
