using System;
using System.Net.Mail;
using System.Text;
using System.Web;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebControls;

namespace RenlaLio.Layouts.RenlaLio
{
    /// <summary>
    /// Small list, field, URL and e-mail helpers. The lookups return null when the object is
    /// missing instead of throwing, so callers test the result.
    /// </summary>
    public static class Utility
    {
        public static string JoinStrings(string separator, string[] values)
        {
            return String.Join(separator, values);
        }

        /// <summary>
        /// Compares the way SharePoint compares form values such as "on": ordinal, ignoring case.
        /// </summary>
        public static bool StsCompareStrings(string a, string b)
        {
            return String.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        public static void GoToAllFields(SPFieldCollection fields, Action<SPField> action)
        {
            foreach (SPField field in fields)
            {
                action(field);
            }
        }

        public static SPField GetFieldByInternalName(SPFieldCollection fields, string internalName)
        {
            foreach (SPField field in fields)
            {
                if (String.Equals(field.InternalName, internalName, StringComparison.Ordinal))
                {
                    return field;
                }
            }
            return null;
        }

        public static SPField GetFieldById(SPFieldCollection fields, Guid id)
        {
            foreach (SPField field in fields)
            {
                if (field.Id == id)
                {
                    return field;
                }
            }
            return null;
        }

        /// <summary>
        /// The field's value in the item as the text SharePoint shows for it; "" when it is empty.
        /// </summary>
        public static string GetItemValueAsText(SPListItem item, SPField field)
        {
            object value = item[field.Id];
            return value == null ? "" : field.GetFieldValueAsText(value);
        }

        /// <summary>
        /// The collection indexer throws for an unknown ID; that case gives null here.
        /// </summary>
        public static SPList GetListById(SPListCollection lists, Guid id)
        {
            try
            {
                return lists[id];
            }
            catch (SPException)
            {
                return null;
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        public static SPListItem GetListItemById(SPList list, int id)
        {
            foreach (SPListItem item in list.Items)
            {
                if (item.ID == id)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// The site content type named by the "ctype" query parameter, as the field pages of a
        /// content type pass it; null when there is none.
        /// </summary>
        public static SPContentType GetCurrentContentType(HttpRequest request)
        {
            string contentTypeId = request.QueryString["ctype"];
            if (String.IsNullOrEmpty(contentTypeId))
            {
                return null;
            }
            return SPContext.Current.Web.AvailableContentTypes[new SPContentTypeId(contentTypeId)];
        }

        public static class Url
        {
            /// <summary>
            /// Removes every occurrence of the parameter (name compared without case) from the
            /// query; the "?" goes too when no parameter is left.
            /// </summary>
            public static string RemoveQueryParameter(string url, string name)
            {
                int indexOfQuestionMark = url.IndexOf('?');
                if (-1 == indexOfQuestionMark)
                {
                    return url;
                }
                StringBuilder query = new StringBuilder();
                foreach (string parameter in url.Substring(indexOfQuestionMark + 1).Split('&'))
                {
                    string parameterName = parameter.Split('=')[0];
                    if (parameter.Length > 0 && !String.Equals(parameterName, name, StringComparison.OrdinalIgnoreCase))
                    {
                        query.Append(query.Length == 0 ? "?" : "&").Append(parameter);
                    }
                }
                return url.Substring(0, indexOfQuestionMark) + query.ToString();
            }

            /// <summary>
            /// Goes back to the page named by the Source query parameter, or to the settings page
            /// of the current web when there is no Source.
            /// </summary>
            public static void RedirectToWebSettingsPage(HttpContext context)
            {
                string url = context.Request.QueryString["Source"];
                if (String.IsNullOrEmpty(url))
                {
                    url = SPUrlUtility.CombineUrl(SPControl.GetContextWeb(context).ServerRelativeUrl, "_layouts/settings.aspx");
                }
                SPUtility.Redirect(url, SPRedirectFlags.None, context);
            }

            /// <summary>
            /// The list form of the given type through _layouts/listform.aspx, which finds the
            /// list's own form; absolute when fullUrl is true, else server-relative.
            /// </summary>
            public static string GetListFormUrl(SPWeb web, SPList list, PAGETYPE pageType, bool fullUrl)
            {
                string webUrl = fullUrl ? web.Url : web.ServerRelativeUrl;
                return String.Format("{0}?PageType={1}&ListId={2}",
                                     SPUrlUtility.CombineUrl(webUrl, "_layouts/listform.aspx"),
                                     (int)pageType,
                                     list.ID.ToString("B"));
            }
        }

        public static class Email
        {
            /// <summary>
            /// Sends an HTML mail through the SMTP server of the site's configuration
            /// (system.net/mailSettings). An empty from sends from the recipient's own address.
            /// Returns false, after tracing the error, when the mail cannot be sent.
            /// </summary>
            public static bool SendEmail(string to, string cc, string bcc, string subject, string body, string from, SPWeb web)
            {
                bool result = false;
                TryCatch.RunWithoutException(delegate
                {
                    using (MailMessage message = new MailMessage())
                    {
                        message.From = new MailAddress(String.IsNullOrEmpty(from) ? to : from);
                        message.To.Add(to.Replace(';', ','));
                        if (!String.IsNullOrEmpty(cc))
                        {
                            message.CC.Add(cc.Replace(';', ','));
                        }
                        if (!String.IsNullOrEmpty(bcc))
                        {
                            message.Bcc.Add(bcc.Replace(';', ','));
                        }
                        message.Subject = subject;
                        message.SubjectEncoding = Encoding.UTF8;
                        message.Body = body;
                        message.BodyEncoding = Encoding.UTF8;
                        message.IsBodyHtml = true;

                        using (SmtpClient client = new SmtpClient())
                        {
                            client.Send(message);
                        }
                        result = true;
                    }
                });
                return result;
            }
        }
    }
}
