// Stand-in for SharePoint's server object model: site collections. The in-memory farm has one root
// site collection per host (scheme, host and port): an SPSite made from any URL on that host is that
// collection, with ServerRelativeUrl "/" and an ID derived from the host, so every instance shares
// the same property bags. Central Administration's site sits on the same host with its own ID.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    public partial class SPSite : IDisposable
    {
        private static readonly Dictionary<Guid, SPSite> KnownSites = new Dictionary<Guid, SPSite>();
        private readonly string _url;
        private readonly bool _isAdministration;
        private readonly Guid _id;
        private SPWeb _rootWeb;

        public SPSite(string requestUrl)
            : this(new Uri(requestUrl).GetLeftPart(UriPartial.Authority), false)
        {
        }

        /// <summary>Opens a site collection an SPSite of this process has already been made for.</summary>
        public SPSite(Guid id)
        {
            SPSite known;
            lock (KnownSites)
            {
                if (!KnownSites.TryGetValue(id, out known))
                {
                    throw new FileNotFoundException(string.Format("The site with the id {0} could not be found.", id));
                }
            }
            _url = known._url;
            _isAdministration = known._isAdministration;
            _id = id;
        }

        internal SPSite(string rootUrl, bool isAdministration)
        {
            _url = rootUrl;
            _isAdministration = isAdministration;
            _id = StableId((isAdministration ? "admin " : "site ") + rootUrl);
            lock (KnownSites)
            {
                KnownSites[_id] = this;
            }
        }

        /// <summary>A GUID that stays the same for the same text in every process.</summary>
        internal static Guid StableId(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(text.ToLowerInvariant())));
            }
        }

        public Guid ID
        {
            get { return _id; }
        }

        /// <summary>Scheme, host and port, without a trailing slash.</summary>
        public string Url
        {
            get { return _url; }
        }

        public string ServerRelativeUrl
        {
            get { return "/"; }
        }

        public SPUrlZone Zone
        {
            get { return SPUrlZone.Default; }
        }

        public SPWeb RootWeb
        {
            get
            {
                if (_rootWeb == null)
                {
                    _rootWeb = OpenWeb();
                }
                return _rootWeb;
            }
        }

        public SPWebApplication WebApplication
        {
            get { return _isAdministration ? new SPAdministrationWebApplication(_url) : new SPWebApplication(_url); }
        }

        /// <summary>The collection holds only its root web.</summary>
        public SPWeb OpenWeb()
        {
            return new SPWeb(this, StableId("web " + _id));
        }

        /// <summary>A web with another ID does not exist here (its Exists is false).</summary>
        public SPWeb OpenWeb(Guid gWebId)
        {
            return new SPWeb(this, gWebId);
        }

        public string MakeFullUrl(string strUrl)
        {
            return strUrl.StartsWith("/", StringComparison.Ordinal) ? _url + strUrl : strUrl;
        }

        /// <summary>Nothing is held open in memory, so closing releases nothing.</summary>
        public void Close()
        {
        }

        public void Dispose()
        {
            Close();
        }
    }
}
