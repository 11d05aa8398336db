/*
 * Numbers the steps of the password-reset flow in order, from the forgot-password link at 0 to the
 * success message at 6, with -1 meaning no view.
 */
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using System.Security;
using System.Security.Cryptography;
using System.Xml.Serialization;

namespace RenlaLio.RenlaLio {
	public enum EPasswordResetView : int {
		None = -1,
		ForgotPasswordLink = 0,
		FillInField = 1,
		SecureQuestions = 2,
		ConfirmationEmail = 3,
		ConfirmationFeedback = 4,
		NewPasswordSet = 5,
		SuccessMessage = 6
	}
}
