/*
 * Enumerates the authentication modes a password reset can target, numbered 0 through 3 and
 * starting with none.
 */
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using System.Security;
using System.Security.Cryptography;
using System.Xml.Serialization;

namespace RenlaLio.Layouts.RenlaLio {
	public enum EPasswordResetAuthentication {
		None = 0,
		Windows = 1,
		FBA = 2,
        FBAwithLDAP = 3,
	}
}
