/*
 * Holds the settings that say where and how to save an email into a SharePoint list, and uses them
 * to write a new list item from a message. Copy moves all nine settings between two IEmailStore
 * instances, and CopyFrom and CopyTo wrap it with this on one side. The public SaveEmail overloads
 * turn a MailMessage or plain strings into one private SaveEmail call, run through
 * TryCatch.RunWithoutException. When a list ID is set, that call reopens the site with elevated
 * privileges and adds an item. It fills the mapped columns through SaveColumnValue and adds
 * attachments through StoreItemAttachments, then saves with a single Update.
 */
using System;
using System.Net.Mail;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.IO;
namespace RenlaLio.Layouts.RenlaLio
{
    /// <summary>
    /// Implementation of IEmailStore that has static methods
    /// </summary>
    public class EmailStoreImpl : IEmailStore
    {
        public EmailStoreImpl()
        {
            // Starts with empty strings and false, so nothing is saved until a list ID is set.
            ResetEmailStoreValues();
        }

        #region Static Copy From and To

        /// <summary>
        /// Copy From and To
        /// </summary>
        /// <param name="emailStoreFrom"></param>
        /// <param name="emailStoreTo"></param>
        public static void Copy(IEmailStore emailStoreFrom, IEmailStore emailStoreTo)
        {
            // Assigns each of the nine IEmailStore members from source to target, so the target
            // ends up with the same settings and nothing is merged; neither argument is checked
            // for null.
            emailStoreTo.StoreEmailWebID = emailStoreFrom.StoreEmailWebID;
            emailStoreTo.StoreEmailListID = emailStoreFrom.StoreEmailListID;
            emailStoreTo.StoreEmailContentTypeID = emailStoreFrom.StoreEmailContentTypeID;
            emailStoreTo.StoreEmailToColumn = emailStoreFrom.StoreEmailToColumn;
            emailStoreTo.StoreEmailCcColumn = emailStoreFrom.StoreEmailCcColumn;
            emailStoreTo.StoreEmailBccColumn = emailStoreFrom.StoreEmailBccColumn;
            emailStoreTo.StoreEmailSubjectColumn = emailStoreFrom.StoreEmailSubjectColumn;
            emailStoreTo.StoreEmailBodyColumn = emailStoreFrom.StoreEmailBodyColumn;
            emailStoreTo.StoreEmailAttachment = emailStoreFrom.StoreEmailAttachment;
        }

        /// <summary>
        /// Copies from.
        /// </summary>
        /// <param name="emailStoreFrom">The email store from.</param>
        public void CopyFrom(IEmailStore emailStoreFrom)
        {
            // Passes this as the destination, overwriting every setting of this instance.
            Copy(emailStoreFrom, this);
        }

        /// <summary>
        /// Copies to.
        /// </summary>
        /// <param name="emailStoreTo">The email store to.</param>
        public void CopyTo(IEmailStore emailStoreTo)
        {
            // Passes this as the source, overwriting every setting of the given store.
            Copy(this, emailStoreTo);
        }

        #endregion

        #region IEmailStore Members

        /// <summary>
        /// Takes effect only when the target list also has attachments enabled.
        /// </summary>
        public bool StoreEmailAttachment { get; set; }

        public string StoreEmailBccColumn { get; set; }

        public string StoreEmailBodyColumn { get; set; }

        public string StoreEmailCcColumn { get; set; }

        public string StoreEmailContentTypeID { get; set; }

        /// <summary>
        /// Empty disables saving; otherwise it must parse as a Guid, since SaveEmail builds one
        /// with new Guid.
        /// </summary>
        public string StoreEmailListID { get; set; }

        public string StoreEmailSubjectColumn { get; set; }

        public string StoreEmailToColumn { get; set; }

        /// <summary>
        /// Empty means the web passed to SaveEmail; otherwise it is parsed as a Guid.
        /// </summary>
        public string StoreEmailWebID { get; set; }

        /// <summary>
        /// Resets the email store values.
        /// </summary>
        public virtual void ResetEmailStoreValues()
        {
            // Empty strings rather than null keep the IsNullOrEmpty checks in SaveEmail and
            // SaveColumnValue uniform.
            StoreEmailWebID = "";
            StoreEmailListID = "";
            StoreEmailContentTypeID = "";

            StoreEmailToColumn = "";
            StoreEmailCcColumn = "";
            StoreEmailBccColumn = "";
            StoreEmailSubjectColumn = "";
            StoreEmailBodyColumn = "";
            StoreEmailAttachment = false;
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Save a value into a column/field
        /// </summary>
        /// <param name="item"></param>
        /// <param name="fieldInternalName"></param>
        /// <param name="columnValue"></param>
        private static void SaveColumnValue(SPListItem item, object columnValue, string fieldInternalName)
        {
            // A null value, such as a missing recipient list, leaves the column untouched.
            if (columnValue != null)
            {
                // Skips empty strings and empty field names; non-string values such as
                // SPContentTypeId or SPFieldUserValue pass straight through.
                if ((!(columnValue is string) || !string.IsNullOrEmpty((string)columnValue)) &&
                    !string.IsNullOrEmpty(fieldInternalName))
                {
                    // A column name that matches no field on the item is silently skipped.
                    SPField field = Utility.GetFieldByInternalName(item.Fields, fieldInternalName);
                    if (field != null)
                    {
                        string oldValue;
                        string newValue;

                        oldValue = item[field.Id] as string;
                        newValue = columnValue as string;
                        if (!string.IsNullOrEmpty(oldValue) && !string.IsNullOrEmpty(newValue))
                        {
                            columnValue = string.Format("{0}; {1}", oldValue, newValue);
                        }

                        // Ensure the value will not be larger than the column max length
                        // because SP API will throw an exception.
                        if ((columnValue is string) && (field.Type == SPFieldType.Text))
                        {
                            // Example: with MaxLength 255, a 300-character value keeps its first
                            // 255 characters; fields of other types get the value untrimmed.
                            SPFieldText fieldText = (SPFieldText)field;
                            int maxLength = fieldText.MaxLength;

                            string strValue = (string)columnValue;
                            if (strValue.Length > maxLength)
                            {
                                columnValue = strValue.Substring(0, maxLength);
                            }
                        }

                        // Written by field Id; it is only persisted when the caller runs
                        // item.Update.
                        item[field.Id] = columnValue;
                    }
                }
            }
        }

        /// <summary>
        /// Saves the email.
        /// </summary>
        /// <param name="emailStore">The email store.</param>
        /// <param name="web">The web.</param>
        /// <param name="mailMessage">The mail message.</param>
        public static void SaveEmail(IEmailStore emailStore, SPWeb web, MailMessage mailMessage)
        {
            // MailAddressCollection.ToString gives the addresses as one comma-separated string; a
            // null collection becomes null and is then skipped.
            string emailTo = mailMessage.To == null ? null : mailMessage.To.ToString();
            string emailCc = mailMessage.CC == null ? null : mailMessage.CC.ToString();
            string emailBcc = mailMessage.Bcc == null ? null : mailMessage.Bcc.ToString();
            // Addresses are read outside the lambda, while the whole save, attachments included,
            // runs inside RunWithoutException.
            TryCatch.RunWithoutException(()=>SaveEmail(emailStore, web, emailTo, emailCc, emailBcc, mailMessage.Subject, mailMessage.Body, mailMessage.Attachments));
        }

        /// <summary>
        /// Saves the email.
        /// </summary>
        /// <param name="emailStore">The email store.</param>
        /// <param name="web">The web.</param>
        /// <param name="emailTo">The email to.</param>
        /// <param name="emailCc">The email cc.</param>
        /// <param name="emailBcc">The email BCC.</param>
        /// <param name="emailSubject">The email subject.</param>
        /// <param name="emailBody">The email body.</param>
        public static void SaveEmail(IEmailStore emailStore, SPWeb web, string emailTo, string emailCc,
                                                    string emailBcc, string emailSubject, string emailBody)
        {
            // Passes null attachments, so StoreItemAttachments adds nothing for this overload.
            TryCatch.RunWithoutException(()=>SaveEmail(emailStore, web, emailTo, emailCc, emailBcc, emailSubject, emailBody, null));
        }

        /// <summary>
        /// Saves the email.
        /// </summary>
        /// <param name="emailStore">The email store.</param>
        /// <param name="web">The web.</param>
        /// <param name="emailTo">The email to.</param>
        /// <param name="emailCc">The email cc.</param>
        /// <param name="emailBcc">The email BCC.</param>
        /// <param name="emailSubject">The email subject.</param>
        /// <param name="emailBody">The email body.</param>
        /// <param name="emailAttachments">The email attachments.</param>
        private static void SaveEmail(IEmailStore emailStore, SPWeb web, string emailTo, string emailCc,
                                                    string emailBcc, string emailSubject, string emailBody,
                                                    AttachmentCollection emailAttachments)
        {
            // Without a list ID, the call is a no-op.
            if (!string.IsNullOrEmpty(emailStore.StoreEmailListID))
            {
                // Resolved before elevation, so the target web comes from the settings or from the
                // caller's web.
                Guid webId = string.IsNullOrEmpty(emailStore.StoreEmailWebID) ? web.ID : new Guid(emailStore.StoreEmailWebID);
                SecurityUtility.RunWithElevatedPrivileges(delegate()
                {
                    // In case we are running this feature from an anonymous web context
                    // we need to reopen the site as elevated (Anon context does have delete access)
                    using (SPSite elevatedSite = new SPSite(web.Site.ID))
                    {
                        // Site and web are opened by ID under the elevated context and disposed by
                        // the using blocks when the delegate ends.
                        using (SPWeb elevatedWeb = elevatedSite.OpenWeb(webId))
                        {
                            // Lets the item be written even when the request context would block
                            // updates, such as a GET request.
                            elevatedWeb.AllowUnsafeUpdates = true;

                            // A list ID that no longer matches a list in the web skips the save.
                            SPList list = Utility.GetListById(elevatedWeb.Lists, new Guid(emailStore.StoreEmailListID));
                            if (list != null)
                            {
                                // Creates an unsaved item; every SaveColumnValue call below only
                                // changes it in memory.
                                SPListItem item = list.Items.Add();

                                if (!string.IsNullOrEmpty(emailStore.StoreEmailContentTypeID))
                                {
                                    // The stored string is turned into an SPContentTypeId and
                                    // written to the item's ContentTypeId field.
                                    SPContentTypeId contentTypeId = new SPContentTypeId(emailStore.StoreEmailContentTypeID);
                                    SaveColumnValue(item, contentTypeId, "ContentTypeId");
                                }

                                // Each column is written only when both the value and the mapped
                                // column name are non-empty.
                                SaveColumnValue(item, emailTo, emailStore.StoreEmailToColumn);
                                SaveColumnValue(item, emailCc, emailStore.StoreEmailCcColumn);
                                SaveColumnValue(item, emailBcc, emailStore.StoreEmailBccColumn);
                                SaveColumnValue(item, emailSubject, emailStore.StoreEmailSubjectColumn);
                                SaveColumnValue(item, emailBody, emailStore.StoreEmailBodyColumn);

                                // Both the list setting and the store flag must be true.
                                if (list.EnableAttachments && emailStore.StoreEmailAttachment)
                                {
                                    StoreItemAttachments(item, emailAttachments);
                                }

                                // Read from the caller's web, not the elevated one, so the item
                                // records the requesting user rather than the elevated account;
                                // anonymous callers have no user and keep the defaults.
                                SPUser user = web.CurrentUser;
                                if (user != null)
                                {
                                    SPFieldUserValue userValue = new SPFieldUserValue(user.ParentWeb, user.ID, user.LoginName);
                                    SaveColumnValue(item, userValue, "Author");
                                    SaveColumnValue(item, userValue, "Editor");
                                }

                                // The single Update persists the content type, columns,
                                // attachments and author/editor together.
                                item.Update();
                            }
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Stores the item attachments.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="mailAttachments">The mail attachments.</param>
        private static void StoreItemAttachments(SPListItem item, AttachmentCollection mailAttachments)
        {
            // Null, as passed by the string-only overload, adds nothing.
            if (mailAttachments != null)
            {
                foreach (Attachment attachment in mailAttachments)
                {
                    Stream stream = attachment.ContentStream;
                    // The whole attachment is loaded into one byte array, whose size comes from
                    // the stream length cast to int.
                    int streamLength = (int)stream.Length;

                    byte[] attachmentContent = new Byte[streamLength];

                    // Rewinds first, so the full content is read even if the stream was already
                    // consumed, for example when the message was sent.
                    stream.Seek(0, SeekOrigin.Begin);
                    // Uses a single Read; if it returns fewer bytes than the length, that
                    // attachment is skipped.
                    if (stream.Read(attachmentContent, 0, streamLength) == streamLength)
                    {
                        // The attachment's Name becomes the file name on the list item.
                        item.Attachments.Add(attachment.Name, attachmentContent);
                    }
                }
            }
        }

        #endregion
    }
}
