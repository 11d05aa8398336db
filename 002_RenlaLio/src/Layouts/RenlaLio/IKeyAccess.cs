/*
 * Exposes read-only DES key and initialization vector bytes for activation codes, visible only
 * inside this assembly.
 */
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using System.Security;
using System.Security.Cryptography;
using System.Xml.Serialization;

namespace RenlaLio.Layouts.RenlaLio {
	internal interface IKeyAccess {
		byte[] ActivationCodeDESKey { get; }
		byte[] ActivationCodeDESIV { get; }
	}
}
