// Stand-in for SharePoint's server object model: Microsoft.SharePoint.WebPartPages (SharePoint's
// web part base and the tool parts of its tool pane).
using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Microsoft.SharePoint.WebPartPages
{
    public abstract partial class WebPart : System.Web.UI.WebControls.WebParts.WebPart
    {
        private ContentDirection _direction = ContentDirection.NotSet;

        /// <summary>Kept here: Mono's System.Web WebPart throws NotImplementedException for it.</summary>
        public override ContentDirection Direction
        {
            get { return _direction; }
            set { _direction = value; }
        }

        /// <summary>The tool parts the tool pane shows to edit this web part.</summary>
        public virtual ToolPart[] GetToolParts()
        {
            return new ToolPart[] { new WebPartToolPart() };
        }
    }

    /// <summary>A section of the tool pane that edits WebPartToEdit; ApplyChanges stores its values in the web part.
    /// A naming container, as SharePoint's (a Part) is, so its controls get their posted values.</summary>
    public abstract partial class ToolPart : Panel, INamingContainer
    {
        public string Title { get; set; }

        public WebPart WebPartToEdit { get; set; }

        public virtual void ApplyChanges()
        {
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            if (!string.IsNullOrEmpty(Title))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, "ms-TPHeader");
                writer.RenderBeginTag(HtmlTextWriterTag.Div);
                writer.WriteEncodedText(Title);
                writer.RenderEndTag();
            }
            base.RenderContents(writer);
        }
    }

    /// <summary>The tool part of SharePoint's common web part properties.</summary>
    public partial class WebPartToolPart : ToolPart
    {
    }

    public partial class WebPartPageUserException : Exception
    {
        public WebPartPageUserException(string message)
            : base(message)
        {
        }
    }
}
