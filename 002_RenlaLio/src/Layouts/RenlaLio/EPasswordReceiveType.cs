/*
 * Lists the three ways a reset password can be delivered to the user: the web part, email, or
 * manual entry.
 */
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using System.Security;
using System.Security.Cryptography;
using System.Xml.Serialization;

namespace RenlaLio.Layouts.RenlaLio {
	public enum EPasswordReceiveType {
		ViaWebPart = 0,
		ViaEmail = 1,
		EnableToManuallySet = 2,
	}
}
