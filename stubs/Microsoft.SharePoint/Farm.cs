// Stand-in for SharePoint's server object model: the farm. One in-memory farm with one server (this
// machine, Application role), one content web application whose root site collection is at the
// request's own URL, and a Central Administration web application on the same host. The farm's
// property bag and its feature definitions live in memory for the life of the process.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.Hosting;
using System.Xml;

namespace Microsoft.SharePoint.Administration
{
    public partial class SPFarm
    {
        private static readonly SPFarm LocalFarm = new SPFarm();
        private readonly Hashtable _properties = new Hashtable();
        private readonly SPFeatureDefinitionCollection _featureDefinitions = new SPFeatureDefinitionCollection();
        private readonly SPSolutionCollection _solutions = new SPSolutionCollection();

        private SPFarm()
        {
        }

        public static SPFarm Local
        {
            get { return LocalFarm; }
        }

        public Guid Id
        {
            get { return SPSite.StableId("farm " + Environment.MachineName); }
        }

        public Hashtable Properties
        {
            get { return _properties; }
        }

        /// <summary>The property bag is the farm's in-memory state itself, so there is nothing more to store.</summary>
        public void Update()
        {
        }

        public IEnumerable<SPServer> Servers
        {
            get { return new SPServer[] { SPServer.Local }; }
        }

        public IEnumerable<SPService> Services
        {
            get { return new SPService[] { SPWebService.ContentService }; }
        }

        public SPFeatureDefinitionCollection FeatureDefinitions
        {
            get { return _featureDefinitions; }
        }

        public SPSolutionCollection Solutions
        {
            get { return _solutions; }
        }

        /// <summary>Scheme, host and port of the current request; null outside a request.</summary>
        internal static string RequestRootUrl
        {
            get
            {
                HttpContext context = HttpContext.Current;
                return context == null ? null : context.Request.Url.GetLeftPart(UriPartial.Authority);
            }
        }
    }

    public partial class SPFeatureDefinitionCollection : IEnumerable
    {
        private readonly List<SPFeatureDefinition> _definitions = new List<SPFeatureDefinition>();

        /// <summary>
        /// Installs the feature whose manifest (Feature.xml) is at the path, relative to the site's
        /// folder when hosted. An installed feature of the same Id is replaced only with force.
        /// </summary>
        public SPFeatureDefinition Add(string relativePathToFeatureManifest, Guid solutionId, bool force)
        {
            XmlDocument manifest = new XmlDocument();
            manifest.Load(HostingEnvironment.IsHosted ? Path.Combine(HttpRuntime.AppDomainAppPath, relativePathToFeatureManifest) : relativePathToFeatureManifest);
            SPFeatureDefinition definition = new SPFeatureDefinition(manifest);
            lock (_definitions)
            {
                if (!force && _definitions.Exists(d => d.Id == definition.Id))
                {
                    throw new SPException(string.Format("The feature {0} is already installed in this farm.", definition.Id));
                }
                _definitions.RemoveAll(d => d.Id == definition.Id);
                _definitions.Add(definition);
            }
            return definition;
        }

        public SPFeatureDefinition this[Guid featureId]
        {
            get
            {
                lock (_definitions)
                {
                    return _definitions.Find(d => d.Id == featureId);
                }
            }
        }

        public IEnumerator GetEnumerator()
        {
            lock (_definitions)
            {
                return _definitions.ToArray().GetEnumerator();
            }
        }
    }

    /// <summary>No solution packages are deployed to the in-memory farm, so a lookup finds none.</summary>
    public partial class SPSolutionCollection
    {
        public SPSolution this[Guid id]
        {
            get { return null; }
        }
    }

    public partial class SPSolution
    {
    }

    public partial class SPServer
    {
        private static readonly SPServer LocalServer = new SPServer();

        public static SPServer Local
        {
            get { return LocalServer; }
        }

        public Guid Id
        {
            get { return SPSite.StableId("server " + Environment.MachineName); }
        }

        public string Name
        {
            get { return Environment.MachineName; }
        }

        public SPServerRole Role
        {
            get { return SPServerRole.Application; }
        }
    }

    public enum SPServerRole
    {
        Application = 2
    }

    public partial class SPService
    {
    }

    public partial class SPWebService : SPService
    {
        private static readonly SPWebService Content = new SPWebService();

        public static SPWebService ContentService
        {
            get { return Content; }
        }

        /// <summary>The content web application of the current request's host; none outside a request.</summary>
        public IEnumerable<SPWebApplication> WebApplications
        {
            get
            {
                string url = SPFarm.RequestRootUrl;
                return url == null ? new SPWebApplication[0] : new SPWebApplication[] { new SPWebApplication(url) };
            }
        }
    }

    public partial class SPWebApplication
    {
        private readonly string _rootUrl;

        internal SPWebApplication(string rootUrl)
        {
            _rootUrl = rootUrl;
        }

        /// <summary>The content web application serving the host of the URL.</summary>
        public static SPWebApplication Lookup(Uri requestUri)
        {
            return new SPWebApplication(requestUri.GetLeftPart(UriPartial.Authority));
        }

        public IEnumerable<SPAlternateUrl> AlternateUrls
        {
            get { return new SPAlternateUrl[] { new SPAlternateUrl(new Uri(_rootUrl + "/"), SPUrlZone.Default) }; }
        }

        /// <summary>The web application's one site collection, at its root.</summary>
        public SPSiteCollection Sites
        {
            get { return new SPSiteCollection(new SPSite(_rootUrl, this is SPAdministrationWebApplication)); }
        }

        /// <summary>The zone's settings, read from the site's web.config (see SPIisSettings).</summary>
        public SPIisSettings GetIisSettingsWithFallback(SPUrlZone zone)
        {
            return SPIisSettings.Zone;
        }
    }

    public partial class SPAdministrationWebApplication : SPWebApplication
    {
        internal SPAdministrationWebApplication(string rootUrl)
            : base(rootUrl)
        {
        }

        /// <summary>Central Administration on the current request's host (its pages under /_admin/); null outside a request.</summary>
        public static SPAdministrationWebApplication Local
        {
            get
            {
                string url = SPFarm.RequestRootUrl;
                return url == null ? null : new SPAdministrationWebApplication(url);
            }
        }
    }

    public partial class SPAlternateUrl
    {
        public SPAlternateUrl(Uri uri, SPUrlZone zone)
        {
            Uri = uri;
            UrlZone = zone;
        }

        public Uri Uri { get; private set; }

        public SPUrlZone UrlZone { get; private set; }
    }

    public enum SPUrlZone
    {
        Default = 0
    }

    public partial class SPSiteCollection : IEnumerable
    {
        private readonly SPSite _rootSite;

        internal SPSiteCollection(SPSite rootSite)
        {
            _rootSite = rootSite;
        }

        public SPSite this[int index]
        {
            get
            {
                if (index != 0)
                {
                    throw new ArgumentOutOfRangeException("index");
                }
                return _rootSite;
            }
        }

        public IEnumerator GetEnumerator()
        {
            return new SPSite[] { _rootSite }.GetEnumerator();
        }
    }

    public partial class SPWebConfigModification
    {
        public enum SPWebConfigModificationType
        {
            EnsureChildNode = 0,
            EnsureAttribute = 1,
            EnsureSection = 2
        }

        public string Name { get; set; }

        public string Owner { get; set; }

        public string Path { get; set; }

        public uint Sequence { get; set; }

        public string Value { get; set; }

        public SPWebConfigModificationType Type { get; set; }
    }
}
