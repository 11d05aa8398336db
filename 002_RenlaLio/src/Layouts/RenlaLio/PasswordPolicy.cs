/*
 * Bit flags for domain password properties. Each value is a distinct power of two, so several can
 * be combined and tested with a bitwise AND; for example, COMPLEX combined with NO_CLEAR_CHANGE
 * equals 5.
 */
using System;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using System.Security;
using System.Security.Cryptography;
using System.Xml.Serialization;

namespace RenlaLio.Layouts.RenlaLio {
	[Flags]
	public enum PasswordPolicy {
		DOMAIN_PASSWORD_COMPLEX = 0x0000001,
		DOMAIN_PASSWORD_NO_ANON_CHANGE= 0x0000002,
		DOMAIN_PASSWORD_NO_CLEAR_CHANGE = 0x0000004,
		DOMAIN_LOCKOUT_ADMINS = 0x0000008,
		DOMAIN_PASSWORD_STORE_CLEARTEXT = 0x0000010,
		DOMAIN_REFUSE_PASSWORD_CHANGE  = 0x0000020
	}
}
