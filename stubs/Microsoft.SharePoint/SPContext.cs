// Stand-in for SharePoint's server object model: the request context. The site of a request is the
// root site collection at the request's own scheme, host and port; one instance per request.
using System.Web;

namespace Microsoft.SharePoint
{
    public partial class SPContext
    {
        private const string ItemKey = "Microsoft.SharePoint.SPContext";
        private readonly HttpContext _context;
        private SPSite _site;

        private SPContext(HttpContext context)
        {
            _context = context;
        }

        /// <summary>The context of the current request; null outside a request.</summary>
        public static SPContext Current
        {
            get
            {
                HttpContext context = HttpContext.Current;
                if (context == null)
                {
                    return null;
                }
                SPContext result = context.Items[ItemKey] as SPContext;
                if (result == null)
                {
                    result = new SPContext(context);
                    context.Items[ItemKey] = result;
                }
                return result;
            }
        }

        public SPSite Site
        {
            get
            {
                if (_site == null)
                {
                    _site = new SPSite(_context.Request.Url.AbsoluteUri);
                }
                return _site;
            }
        }

        /// <summary>The site collection holds a single web, so the request's web is its root web.</summary>
        public SPWeb Web
        {
            get { return Site.RootWeb; }
        }
    }
}
