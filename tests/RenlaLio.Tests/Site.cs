/*
 * Drives the running example site over HTTP the way a browser would, for xUnit tests. `Site` holds
 * one cookie jar, so a login on one request carries to the next. Each response becomes a `Page`
 * that reads the fields of its form. `Post` takes those fields, overrides some by short name, and
 * sends them back to the form's action. Static helpers read mails from the SMTP server's log,
 * build value dictionaries and test a bind against the LDAP directory, and the orderer makes
 * collections named `StartTests` run first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Linq;
using System.Web;
using Xunit;
using Xunit.Abstractions;

[assembly: TestCollectionOrderer("RenlaLio.Tests.FreshSiteFirst", "RenlaLio.Tests")]

namespace RenlaLio.Tests
{
    /// <summary>
    /// The site keeps its settings in memory for as long as it runs: the test of the freshly started
    /// site goes first, the others by name.
    /// </summary>
    public class FreshSiteFirst : ITestCollectionOrderer
    {
        /// <summary>
        /// The assembly attribute above points xUnit at this orderer, so it decides the order of
        /// every collection in the assembly.
        /// </summary>
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> collections)
        {
            // Collections whose display name ends in ".StartTests" get sort key 0 and all others
            // 1, so the first group runs first and each group runs in name order.
            return collections.OrderBy(c => c.DisplayName.EndsWith(".StartTests") ? 0 : 1).ThenBy(c => c.DisplayName);
        }
    }

    /// <summary>
    /// A browser for the running example site (tests/run starts it): keeps cookies, reads the form of
    /// a Web Forms page and posts it back with __VIEWSTATE and __EVENTVALIDATION.
    /// </summary>
    public class Site
    {
        /// <summary>
        /// `RENLALIO_URL` wins when set; otherwise the port comes from `HTTP_PORT`, with 8380 as
        /// the fallback.
        /// </summary>
        public static readonly string BaseUrl = Environment.GetEnvironmentVariable("RENLALIO_URL") ?? "http://localhost:" + (Environment.GetEnvironmentVariable("HTTP_PORT") ?? "8380");
        /// <summary>
        /// Without `RUN_DIR`, the path is resolved from the folder of the test assembly, so it
        /// depends on where the build puts that assembly.
        /// </summary>
        public static readonly string RunDir = Environment.GetEnvironmentVariable("RUN_DIR") ?? Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(Site).Assembly.Location), "../../../../../example/run"));
        /// <summary>
        /// Every request from this instance shares this container, so session and login cookies
        /// last as long as the `Site` object.
        /// </summary>
        readonly CookieContainer _cookies = new CookieContainer();

        public Page Get(string pathOrUrl)
        {
            // Anything starting with "http" is taken as a full URL; any other value is appended to
            // `BaseUrl` unchanged, so paths need a leading slash.
            return Send(pathOrUrl.StartsWith("http") ? pathOrUrl : BaseUrl + pathOrUrl, null);
        }

        /// <summary>Posts the page's form back: values are matched to field names by their last part ("txtUserName").</summary>
        public Page Post(Page page, string button, IDictionary<string, string> values = null, string eventTarget = null)
        {
            // Starts from a copy of the page's own fields, including the hidden __VIEWSTATE and
            // __EVENTVALIDATION, so the `Page` itself is left unchanged.
            var fields = new Dictionary<string, string>(page.Fields);
            if (values != null)
            {
                foreach (var pair in values)
                {
                    // `Name` turns a short key such as "txtUserName" into the full posted name,
                    // and throws if the page has no such field.
                    fields[page.Name(pair.Key)] = pair.Value;
                }
            }
            if (button != null)
            {
                // Web Forms raises a button's click only when the button's name is in the body;
                // `Fields` never holds submit buttons, so the value is "x" unless a field of that
                // name exists.
                fields[page.Name(button)] = page.Fields.ContainsKey(page.Name(button)) ? page.Fields[page.Name(button)] : "x";
            }
            if (eventTarget != null)
            {
                // Sets the control that __doPostBack would name, for postbacks raised by links or
                // autopostback controls rather than buttons.
                fields["__EVENTTARGET"] = page.Name(eventTarget);
            }
            var body = new StringBuilder();
            foreach (var pair in fields)
            {
                // Keys and values are URL-encoded and joined with "&", and a null value is sent as
                // an empty string.
                body.Append(body.Length == 0 ? "" : "&").Append(HttpUtility.UrlEncode(pair.Key)).Append('=').Append(HttpUtility.UrlEncode(pair.Value ?? ""));
            }
            return Send(new Uri(new Uri(page.Url), page.Action).AbsoluteUri, body.ToString());
        }

        Page Send(string url, string body)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.CookieContainer = _cookies;
            // The timeout is in milliseconds, so 120000 allows two minutes.
            request.Timeout = 120000;
            if (body != null)
            {
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                byte[] data = Encoding.UTF8.GetBytes(body);
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
            }
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                // Error statuses such as 404 or 500 arrive as a `WebException` that carries a
                // response, and they are returned as a normal `Page` so tests can check the
                // status; failures with no response still throw.
                response = (HttpWebResponse)ex.Response;
            }
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                // `ResponseUri` is the address after any redirects, so `Page.Url` and later
                // relative actions follow the final page.
                return new Page(response.ResponseUri.AbsoluteUri, (int)response.StatusCode, reader.ReadToEnd());
            }
        }

        /// <summary>Waits for a mail to the address in the SMTP server's output and returns it (headers and body).</summary>
        public static string WaitForMail(string to, string contains = null)
        {
            // 100 tries with a 100 ms pause come to about ten seconds of waiting before giving up
            // with null.
            for (int i = 0; i < 100; i++)
            {
                string[] mails = Mails();
                // Walks from the newest mail back to index 1; index 0 is the text before the first
                // mail marker, so it is never a mail.
                for (int m = mails.Length - 1; m > 0; m--)
                {
                    string mail = mails[m];
                    // The address may appear anywhere on a To or X-RcptTo header line, and the
                    // match ignores case.
                    if (Regex.IsMatch(mail, "(^|\\n)(X-RcptTo|To): [^\\n]*" + Regex.Escape(to), RegexOptions.IgnoreCase)
                        && (contains == null || Decode(mail).Contains(contains)))
                    {
                        return Decode(mail);
                    }
                }
                Thread.Sleep(100);
            }
            return null;
        }

        /// <summary>The SMTP server's output split at each mail: what precedes the first mail, then each mail.</summary>
        public static string[] Mails()
        {
            string log = Path.Combine(RunDir, "smtp.log");
            // A missing log yields a single empty element, which `WaitForMail` skips, so it keeps
            // polling.
            return Regex.Split(File.Exists(log) ? ReadShared(log) : "", "-+ MESSAGE FOLLOWS -+");
        }

        /// <summary>A dictionary of the name, value pairs.</summary>
        public static Dictionary<string, string> Values(params string[] pairs)
        {
            var values = new Dictionary<string, string>();
            // Arguments alternate name then value, so the count must be even; a later duplicate
            // name overwrites the earlier one.
            for (int i = 0; i < pairs.Length; i += 2)
            {
                values[pairs[i]] = pairs[i + 1];
            }
            return values;
        }

        /// <summary>The mail's headers and its body, decoded where the body is base64.</summary>
        static string Decode(string mail)
        {
            // The headers end at the first blank line after the first colon, which is taken to be
            // the first header line.
            int end = mail.IndexOf("\n\n", mail.IndexOf(':'));
            if (end < 0 || !Regex.IsMatch(mail.Substring(0, end), "Content-Transfer-Encoding: base64", RegexOptions.IgnoreCase))
            {
                return mail;
            }
            // The body runs up to the server's end marker; base64 allows line breaks, so all white
            // space is removed before decoding.
            string body = Regex.Replace(mail.Substring(end).Split(new[] { "------------ END MESSAGE" }, StringSplitOptions.None)[0], "\\s", "");
            return mail.Substring(0, end) + "\n\n" + Encoding.UTF8.GetString(Convert.FromBase64String(body));
        }

        static string ReadShared(string path)
        {
            // `FileShare.ReadWrite` lets the log be read while the SMTP server still has it open
            // for writing.
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>True when the directory accepts a bind as the user with the password.</summary>
        public static bool DirectoryBinds(string dn, string password)
        {
            // `ldapwhoami` with `-x` makes a simple bind as the given DN; the port comes from
            // `LDAP_PORT`, with 3389 as the fallback.
            var info = new ProcessStartInfo("ldapwhoami", "-x -H ldap://localhost:" + (Environment.GetEnvironmentVariable("LDAP_PORT") ?? "3389") + " -D \"" + dn + "\" -w \"" + password + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (var process = Process.Start(info))
            {
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // `ldapwhoami` exits with 0 only when the bind succeeded, so any other code means
                // the password or DN was refused.
                return process.ExitCode == 0;
            }
        }
    }

    /// <summary>One page the site answered, with the fields of its form.</summary>
    public class Page
    {
        public readonly string Url;
        public readonly int Status;
        public readonly string Html;
        public readonly string Action;
        public readonly Dictionary<string, string> Fields = new Dictionary<string, string>();

        public Page(string url, int status, string html)
        {
            Url = url;
            Status = status;
            Html = html;
            // Only the first form's action is read; a page with no action attribute posts back to
            // its own URL.
            Match form = Regex.Match(html, "<form[^>]*action=\"([^\"]*)\"", RegexOptions.IgnoreCase);
            Action = form.Success ? HttpUtility.HtmlDecode(form.Groups[1].Value) : url;
            foreach (Match input in Regex.Matches(html, "<input[^>]*>", RegexOptions.IgnoreCase))
            {
                string name = Attr(input.Value, "name");
                string type = (Attr(input.Value, "type") ?? "text").ToLowerInvariant();
                // Unnamed inputs and buttons are left out, so only the button passed to `Post` is
                // ever sent.
                if (name == null || type == "submit" || type == "button" || type == "image")
                {
                    continue;
                }
                // Unchecked boxes and radios are not posted, as in a browser; for a radio group,
                // the checked one sets the value.
                if ((type == "checkbox" || type == "radio") && !Regex.IsMatch(input.Value, "\\schecked", RegexOptions.IgnoreCase))
                {
                    continue;
                }
                // A checked box without a value attribute posts "on", which is the browser
                // default.
                Fields[name] = Attr(input.Value, "value") ?? (type == "checkbox" ? "on" : "");
            }
            foreach (Match select in Regex.Matches(html, "<select[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</select>", RegexOptions.IgnoreCase | RegexOptions.Singleline))
            {
                // Uses the selected option, and falls back to the first option, as a browser shows
                // a list that has none selected.
                Match option = Regex.Match(select.Groups[2].Value, "<option[^>]*selected[^>]*>", RegexOptions.IgnoreCase);
                if (!option.Success)
                {
                    option = Regex.Match(select.Groups[2].Value, "<option[^>]*>", RegexOptions.IgnoreCase);
                }
                if (option.Success)
                {
                    Fields[HttpUtility.HtmlDecode(select.Groups[1].Value)] = Attr(option.Value, "value");
                }
            }
            foreach (Match area in Regex.Matches(html, "<textarea[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</textarea>", RegexOptions.IgnoreCase | RegexOptions.Singleline))
            {
                // A single line break right after `<textarea>` is not part of its content in HTML,
                // so it is trimmed before entities are decoded.
                Fields[HttpUtility.HtmlDecode(area.Groups[1].Value)] = HttpUtility.HtmlDecode(area.Groups[2].Value.TrimStart('\r', '\n'));
            }
        }

        static string Attr(string tag, string name)
        {
            // Matches only double-quoted attributes that follow white space, so "name" does not
            // match inside "data-name".
            Match m = Regex.Match(tag, "\\s" + name + "=\"([^\"]*)\"", RegexOptions.IgnoreCase);
            return m.Success ? HttpUtility.HtmlDecode(m.Groups[1].Value) : null;
        }

        /// <summary>The full name of the form field or button whose name ends with the given part.</summary>
        public string Name(string part)
        {
            // Names beginning with "__", such as __EVENTARGUMENT, are taken as they are, even if
            // the page does not contain them.
            if (part.StartsWith("__"))
            {
                return part;
            }
            foreach (Match m in Regex.Matches(Html, "name=\"([^\"]*)\""))
            {
                string name = HttpUtility.HtmlDecode(m.Groups[1].Value);
                // The first `name` attribute in page order wins; "txtUserName" matches
                // "ctl00$Main$txtUserName" but not "ctl00$Main$oldtxtUserName".
                if (name == part || name.EndsWith("$" + part))
                {
                    return name;
                }
            }
            throw new InvalidOperationException("No field " + part + " on " + Url);
        }

        /// <summary>The page's text without tags, white space folded.</summary>
        public string Text
        {
            // Script and style blocks go first so their code isn't counted as text; tags become
            // spaces, and entities are decoded only after that, so a decoded "<" is not removed as
            // a tag.
            get { return Regex.Replace(HttpUtility.HtmlDecode(Regex.Replace(Regex.Replace(Html, "<(script|style)[^>]*>.*?</\\1>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase), "<[^>]*>", " ")), "\\s+", " "); }
        }
    }
}
