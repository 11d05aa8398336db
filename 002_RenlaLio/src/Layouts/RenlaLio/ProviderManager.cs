/*
 * Finds the forms-based membership provider and the IIS settings of a SharePoint web application.
 * An instance is built from either an SPSite or an HttpContext. IisSettings resolves the settings
 * from whichever one was given and caches them. EnsureMembershipProvider reads the provider name
 * from those settings, looks it up among the configured membership providers and caches the result
 * in _provider, which FBAProvider reads through.
 */
using System;
using System.Web.Security;
using Microsoft.SharePoint.Administration.Claims;
using Microsoft.SharePoint.Administration;
using System.Web.Configuration;
using Microsoft.SharePoint;
using System.Reflection;
using System.Web;

namespace RenlaLio.Layouts.RenlaLio
{
    public class ProviderManager
    {
        HttpContext _context = null;
        SPIisSettings _iisSettings = null;
        MembershipProvider _provider;
        SPSite _site = null;

        public ProviderManager(SPSite site)
        {
            _site = site;
        }

        public ProviderManager(System.Web.HttpContext context)
        {
            _context = context;
        }

        public bool EnsureMembershipProvider(bool force, out string errorMessage)
        {
            bool result = false;
            errorMessage = "";

            // The lookup runs only when forced or when no provider has been cached yet.
            if (force || _provider == null)
            {
                SPIisSettings settings = IisSettings;
                // A provider is looked up only when forms claims authentication is enabled;
                // otherwise an error message is set and false is returned.
                if (settings.UseFormsClaimsAuthenticationProvider)
                {
                    string providerName = settings.FormsClaimsAuthenticationProvider.MembershipProvider;
                    _provider = GetMembershipProvider(providerName);
                    if (_provider == null)
                    {
                        errorMessage = String.Format("Cannot find '{0}' membership provider.", providerName);
                        return result;
                    }
                    else
                        return true;
                }
                else
                    errorMessage = "Claims based authentication is not enabled for this Web applciation.";
            }
            return result;
        }

        public MembershipProvider EnsureMembershipProvider(bool force, out bool valid, out string errorMessage)
        {
            // valid reports whether this call found a provider; the returned provider is whatever
            // is cached, which may be null.
            valid = EnsureMembershipProvider(force, out errorMessage);
            return _provider;
        }


        public static SPIisSettings GetIisSettingsForContext(HttpContext context)
        {
            SPIisSettings settings = null;
            if (context != null)
            {
                // GetSettingsForContext is a non-public static member of SPClaimProviderManager
                // taking one Uri, and it is reached by reflection. If the method cannot be found,
                // or context is null, the result is null.
                Type type = typeof(SPClaimProviderManager);
                MethodInfo method = type.GetMethod("GetSettingsForContext",
                                                   BindingFlags.NonPublic | BindingFlags.Static,
                                                   null,
                                                   new Type[] { typeof(Uri) },
                                                   null);
                if (method != null)
                {
                    settings = method.Invoke(null, new object[] { context.Request.Url }) as SPIisSettings;
                }
            }
            return settings;
        }

        internal static MembershipProvider GetMembershipProvider(String providerName)
        {
            foreach (MembershipProvider provider in Membership.Providers)
            {
                // SPClaimsAuthMembershipProvider is not FBA provider
                if (!(provider is SPClaimsAuthMembershipProvider))
                {
                    // An empty name selects the first provider that is not a claims provider;
                    // otherwise names are compared case-insensitively. The method returns null
                    // when nothing matches.
                    if (String.IsNullOrEmpty(providerName) ||
                        String.Equals(providerName, provider.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        return provider;
                    }
                }
            }
            return null;
        }

        public AuthenticationMode AuthenticationMode
        {
            get { return this.IisSettings.AuthenticationMode; }
        }

        public MembershipProvider FBAProvider
        {
            get
            {
                string msg;
                // The success flag and message are discarded, so callers see null when no provider
                // was found.
                EnsureMembershipProvider(false, out msg);
                return _provider;
            }
        }

        public SPIisSettings IisSettings
        {
            get
            {
                if (_iisSettings == null)
                {
                    // Without a site, the settings come from the current request URL; with a site,
                    // they come from its web application's zone, with fallback.
                    if (_site == null)
                    {
                        _iisSettings = GetIisSettingsForContext(_context);
                    }
                    else
                    {
                        _iisSettings = _site.WebApplication.GetIisSettingsWithFallback(_site.Zone);
                    }
                }
                return _iisSettings;
            }
        }

        public bool UseClaimsAuthentication
        {
            get
            {
                SPIisSettings settings = this.IisSettings;
                // True only when forms authentication mode and claims are both enabled.
                return (settings.AuthenticationMode == AuthenticationMode.Forms &&
                        settings.UseClaimsAuthentication);
            }
        }

    }

}
