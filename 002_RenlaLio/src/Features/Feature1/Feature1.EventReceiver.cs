using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Workflow;
using System.Security;
using System.DirectoryServices;
using System.Security.Principal;
using System.DirectoryServices.AccountManagement;

namespace RenlaLio.Features.Feature1
{
    /// <summary>
    /// This class handles events raised during feature activation, deactivation, installation, uninstallation, and upgrade.
    /// </summary>
    /// <remarks>
    /// The GUID attached to this class may be used during packaging and should not be modified.
    /// </remarks>

    [Guid("15417550-7c0f-425b-928c-cb999a959511")]
    public class Feature1EventReceiver : SPFeatureReceiver
    {
        /// <summary>
        /// Runs elevated so the farm property bag can be written. Only the first activation stores
        /// the date, and later activations leave it unchanged.
        /// </summary>
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            try
            {
                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    SPFarm farm = SPFarm.Local;
                    if (!farm.Properties.ContainsKey("Jaldevex_070e294c-7929-4fc1-b904-d74bd7a0a021_Date"))
                    {
                        // DateTime.Now is stored as a string in the server's local time and
                        // current culture format.
                        farm.Properties.Add("Jaldevex_070e294c-7929-4fc1-b904-d74bd7a0a021_Date", Convert.ToString(DateTime.Now));
                        farm.Update();
                    }
                });
            }
            catch (Exception)
            {
            }
        }
    }
}
