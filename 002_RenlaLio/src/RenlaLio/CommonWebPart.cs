/*
 * Base class for SharePoint web parts that chooses tool parts and tells design, edit and preview
 * rendering apart. Subclasses override CreateToolPart to supply their own tool part and use
 * ContentControl to reach the first child control. Each helper runs its check inside TryCatch.Run
 * and keeps its false or null default if the delegate does not complete.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;
using RenlaLio.Layouts.RenlaLio;
using Microsoft.SharePoint.WebPartPages;

namespace RenlaLio.RenlaLio
{
    /// <summary>
    /// a common base class for web parts only - overriden methods/events exist
    /// </summary>
    public abstract class CommonWebPart : Microsoft.SharePoint.WebPartPages.WebPart
    {
        protected CommonWebPart()
            : base()
        {
        }

        protected virtual CommonToolPart CreateToolPart()
        {
            // Returning null keeps the base tool parts.
            return null;
        }

        public override ToolPart[] GetToolParts()
        {
            ToolPart[] result = null;
            TryCatch.Run(delegate
                {
                    CommonToolPart toolPart = CreateToolPart();
                    if (toolPart == null)
                    {
                        result = base.GetToolParts();
                    }
                    else
                    {
                        // The custom tool part is shown first, followed by the standard web part
                        // properties tool part.
                        result = new ToolPart[] { toolPart, new WebPartToolPart() };
                    }
                });
            return result;
        }

        public bool IsInDesignView()
        {
            bool result = false;
            TryCatch.Run(delegate
                {
                    if (WebPartManager != null)
                    {
                        System.Web.UI.WebControls.WebParts.WebPartDisplayMode displayMode = WebPartManager.DisplayMode;
                        // Both the design and the edit display modes count as design view.
                        result = (displayMode == System.Web.UI.WebControls.WebParts.WebPartManager.DesignDisplayMode ||
                                  displayMode == System.Web.UI.WebControls.WebParts.WebPartManager.EditDisplayMode);
                    }
                });
            return result;
        }

        public bool IsInPreviewView()
        {
            bool result = false;
            TryCatch.Run(delegate
                {
                    // Preview is detected only outside design mode and design view, by the request
                    // path containing WPPrevw.aspx in any casing.
                    if (!DesignMode && !this.IsInDesignView())
                    {
                        string path = this.Page.Request.Path;
                        result = !string.IsNullOrEmpty(path) && (-1 != path.IndexOf("WPPrevw.aspx", StringComparison.InvariantCultureIgnoreCase));
                    }
                });
            return result;
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
        }

        /// <summary>
        /// no function/entities/data can be accessed
        /// </summary>
        protected override void RenderContents(HtmlTextWriter writer)
        {
            base.RenderContents(writer);
        }

        protected virtual System.Web.UI.Control ContentControl
        {
            get
            {
                // Child controls are created first so Controls reflects them; the property returns
                // null when there are none.
                EnsureChildControls();
                if (0 < Controls.Count)
                    return Controls[0];
                else
                    return null;
            }
        }
    }
}
