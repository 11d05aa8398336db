/*
 * Implements a password-reset confirmation link whose token is a cache key.
 * SaveUserConfirmationData stores the user name under a new token in the ASP.NET cache, adding the
 * answer encrypted with ADSecureString when one is given. GenerateConfirmationLink puts that token
 * into the current URL as resetpassword. When the link is opened, EnsureConfirmationRedirect
 * redirects once to add a dt timestamp, and GetConfirmationLinkToken with expiration checking
 * accepts the token only shortly after that stamp.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Globalization;
using RenlaLio.Layouts.RenlaLio;

namespace RenlaLio.RenlaLio
{
    internal class ConfirmationLinkImpl
    {
        public static void EnsureConfirmationRedirect(HttpRequest request, HttpResponse response)
        {
            // check 'dt' parameter
            String dt = request.QueryString["dt"];
            // A request without dt is the first hit on the link, so it is redirected to the same
            // URL stamped with the current time; Redirect with true ends the response. A request
            // with no token is left alone.
            if (String.IsNullOrEmpty(dt))
            {
                // redirect
                String redirectUrl = GetConfirmationResponseUrl(request);
                if (!String.IsNullOrEmpty(redirectUrl))
                {
                    response.Redirect(redirectUrl, true);
                }
            }
        }

        public static string GenerateConfirmationLink(HttpRequest request, String token)
        {
            // Builds the link from the current request URL, dropping any old dt and resetpassword,
            // then appends the token after ? or &, depending on whether a query string already
            // exists.
            string urlResult = Utility.Url.RemoveQueryParameter(
                                    Utility.Url.RemoveQueryParameter(
                                        HttpContext.Current.Request.Url.AbsoluteUri,
                                        "dt"),
                                    "resetpassword");
            urlResult += (-1 == urlResult.IndexOf('?') ? "?" : "&");
            urlResult += String.Format("resetpassword={0}", token);
            return urlResult;
        }

        public static String GetConfirmationLinkToken(HttpRequest request, bool checkExpiration)
        {
            string token = request.QueryString["resetpassword"];
            String resultToken = token;
            if (!String.IsNullOrEmpty(token) && checkExpiration)
            {
                // With expiration checking, the token is returned only when dt parses as ticks and
                // the current time is at or after that stamp and less than 10 seconds later. For
                // example, stamped at T, a read at T+3s returns the token and a read at T+12s
                // returns empty. A missing or malformed dt leaves expirationDate null, which
                // yields an empty string.
                resultToken = String.Empty;
                String expirationDateParam = request.QueryString["dt"];
                DateTime? expirationDate = null;
                try
                {
                    expirationDate = new DateTime(Int64.Parse(expirationDateParam, CultureInfo.InvariantCulture));
                }
                catch { }
                if (expirationDate.HasValue)
                {
                    DateTime expirationDateValue = expirationDate.Value;
                    if (DateTime.Now >= expirationDateValue &&
                        expirationDateValue.AddSeconds(10) > DateTime.Now)
                    {
                        resultToken = token;
                    }
                }
            }
            return resultToken;
        }

        static String GetConfirmationResponseUrl(HttpRequest request)
        {
            String url = String.Empty;
            // No token means no redirect, signalled by an empty string.
            if (String.IsNullOrEmpty(GetConfirmationLinkToken(request, false)))
            {
                return url;
            }
            url = Utility.Url.RemoveQueryParameter(HttpContext.Current.Request.Url.AbsoluteUri, "dt");

            int indexOfQuestionMark = url.IndexOf('?');
            String appendParam = String.Format("dt={0}", DateTime.Now.Ticks.ToString(CultureInfo.InvariantCulture)); 
            if (-1 == indexOfQuestionMark)
            {
                return url + "?" + appendParam;
            }
            // dt is inserted right after ?, so /page.aspx?resetpassword=abc becomes
            // /page.aspx?dt=<ticks>&resetpassword=abc.
            String pathPart = url.Substring(0, indexOfQuestionMark + 1);
            String queryPart = url.Substring(indexOfQuestionMark + 1);
            return pathPart + appendParam + "&" + queryPart;
        }

        public static void GetSavedUserConfirmationData(String key, out String userName, out String answer)
        {
            userName = String.Empty;
            answer = String.Empty;
            object cachedEntry = HttpContext.Current.Cache[key];
            if (cachedEntry != null)
            {
                // A plain string holds only the user name. A two-element array holds the name and
                // the encrypted answer, which is decrypted here. A missing entry leaves both
                // outputs empty.
                if (cachedEntry is string)
                {
                    userName = (string)cachedEntry;
                }
                else if (cachedEntry is string[])
                {
                    string[] nameAndAnswer = (string[])cachedEntry;
                    userName = nameAndAnswer[0];
                    string encryptedAnswer = nameAndAnswer[1];
                    answer = string.IsNullOrEmpty(encryptedAnswer) ? string.Empty : ADSecureString.Decrypt(encryptedAnswer);
                }
            }
        }

        public static void RemoveUserConfirmationData(String token)
        {
            if (!String.IsNullOrEmpty(token))
            {
                HttpContext.Current.Cache.Remove(token);
            }
        }

        public static void RemoveUserConfirmationData(HttpRequest request)
        {
            RemoveUserConfirmationData(GetConfirmationLinkToken(request, false));
        }

        public static String SaveUserConfirmationData(String userName, String answer)
        {
            // The key is a new GUID written as 32 digits without hyphens, and it doubles as the
            // link token.
            string key = Guid.NewGuid().ToString("N");
            object value = null;
            if (string.IsNullOrEmpty(answer))
            {
                value = userName;
            }
            else
            {
                string encryptedAnswer = ADSecureString.Encrypt(answer);
                value = new string[] { userName, encryptedAnswer };
            }
            // Entries expire 24 hours after saving with no sliding renewal, and NotRemovable
            // priority keeps them from being evicted under memory pressure.
            HttpContext.Current.Cache.Add(key, value, null, DateTime.Now.AddHours(24.0), System.Web.Caching.Cache.NoSlidingExpiration, System.Web.Caching.CacheItemPriority.NotRemovable, null);
            return key;
        }
    }
}
