/*
 * Chooses which identifying fields a password-reset request must supply: username, email, both, or
 * either.
 */
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using System.Security;
using System.Security.Cryptography;
using System.Xml.Serialization;

namespace RenlaLio.Layouts.RenlaLio {
	public enum EPasswordResetRequiredFields {
		Username = 0,
		Email = 1,
		UsernameAndEmail = 2,
		UsernameOrEmail = 3,
	}
}
