/*
 * Classifies why a password change failed: unspecified, a wrong current password, or a breach of
 * policy.
 */
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using System.Security;
using System.Security.Cryptography;
using System.Xml.Serialization;

namespace RenlaLio.RenlaLio {
	public enum EPasswordExceptionType {
		Unspecified = 0,
		IncorrectPassword = 1,
		DoesNotMeetPolicy = 2
	}
}
