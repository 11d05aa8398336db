/*
 * Describes where an email is stored as a list item: the web and list IDs, the content type, the
 * columns for subject, body and each recipient kind, and whether attachments are kept.
 */
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;

namespace RenlaLio.Layouts.RenlaLio {
	public interface IEmailStore {

		string StoreEmailListID { get; set; }
		string StoreEmailWebID { get; set; }
		string StoreEmailSubjectColumn { get; set; }
		string StoreEmailBodyColumn { get; set; }
		string StoreEmailCcColumn { get; set; }
		string StoreEmailBccColumn { get; set; }
		string StoreEmailToColumn { get; set; }
		string StoreEmailContentTypeID { get; set; }
		bool StoreEmailAttachment { get; set; }
	}
}
