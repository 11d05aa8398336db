using System;
using System.DirectoryServices;

using System.Security;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using System.Security.Principal;
using System.DirectoryServices.AccountManagement;
using System.Text.RegularExpressions;
using Microsoft.SharePoint.Security;

namespace RenlaLio.Layouts.RenlaLio
{
	/// <summary>
	/// Bits combine, so Owner|Dacl is 5. None is 0 and selects no part of the descriptor.
	/// </summary>
	[Flags]
    public enum SecurityMasks
    {
        None = 0, // no options
        Owner = 1, // the owner information in the specified WIN32_SECURITY_DESCRIPTOR
        Group = 2, // the group information in the specified WIN32_SECURITY_DESCRIPTOR
        Dacl = 4, // the discretionary access control list information in the specified WIN32_SECURITY_DESCRIPTOR
        Sacl = 8 // the system access control list information in the specified WIN32_SECURITY_DESCRIPTOR
    }
}
