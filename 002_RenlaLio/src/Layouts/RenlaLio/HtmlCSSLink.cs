using System.Web.UI;
using System.Web.UI.HtmlControls;

namespace RenlaLio.Layouts.RenlaLio
{
    /// <summary>
    /// Control that renders a CSS link
    /// </summary>
    public class HtmlCSSLink : HtmlLink
    {
        /// <summary>
        /// Type and rel are fixed for every stylesheet link, so they are set once here.
        /// </summary>
        public HtmlCSSLink()
        {
            //Set the attributes for the CSS in the constructor
            //Sine these will remain the same whatever the case
            SetAttribute("type", "text/css");
            SetAttribute("rel", "Stylesheet");
        }

        /// <summary>
        /// Modify the rendering so that the link HREF appears first
        /// </summary>
        protected override void Render(HtmlTextWriter writer)
        {
            // Writes a self-closing tag with no child content, so nothing but the attributes is
            // rendered.
            writer.WriteBeginTag(TagName);
            RenderAttributes(writer);
            writer.Write(" />");
        }
    }
}
