using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using System.Xml.Serialization;
using Microsoft.SharePoint;

namespace RenlaLio.Layouts.RenlaLio
{
    /// <summary>
    /// Modes to use the SQL database.
    /// </summary>
    public enum DatabaseMode
    {
        ReadOnly = 0,

        AllowEditing = 1
    }
}
