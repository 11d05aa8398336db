using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.WebPartPages;


namespace RenlaLio.RenlaLio
{
    /// <summary>
    /// Kept only so pages that still hold this web part load; it now shows just a notice asking to
    /// replace it.
    /// </summary>
    [ToolboxItemAttribute(false)]
    public class RenlaLio : WebPart
    {
        // Visual Studio might automatically update this path when you change the Visual Web Part project item.
        private const string _ascxPath = @"~/_CONTROLTEMPLATES/RenlaLio/RenlaLio/RenlaLioControl.ascx";

        protected override void CreateChildControls()
        {
            Label obsoleteControl = new Label
            {
                Text = "Remove this webpart and add a new one again."
            };
            Controls.Add(obsoleteControl);
        }
    }
}
