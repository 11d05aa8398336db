using System;
using System.Web.UI;

[assembly: WebResource("CysaRix.SharePoint.Common.Resources.lookupeditor.js", "text/javascript")]
[assembly: WebResource("CysaRix.SharePoint.Common.CommonLookup.Scripts.editlookup.js", "text/javascript")]

namespace RenlaLio.Layouts.RenlaLio
{
    /// <summary>
    /// Registers client script on the page of a control: embedded scripts (served through
    /// WebResource.axd), code that runs once the control is on the page, and startup script.
    /// </summary>
    public static class WebResourceManager
    {
        public static void RegisterScriptResource(Control c, Type t, string resourceName)
        {
            c.Page.ClientScript.RegisterClientScriptResource(t, resourceName);
        }

        /// <summary>
        /// The code runs at the end of the form, after the control's markup; it is registered once
        /// per control.
        /// </summary>
        public static void RegisterControlConstructionCode(Control c, Type t, string script)
        {
            RegisterStartupScript(c, t, "ControlConstruction_" + c.ClientID, script);
        }

        public static void RegisterStartupScript(Control c, Type t, string key, string script)
        {
            c.Page.ClientScript.RegisterStartupScript(t, key, script, true);
        }
    }
}
