/*
 * Renders an HTML style element declared with type text/css.
 */
namespace RenlaLio.Layouts.RenlaLio
{
    public class HtmlCSSStyle : System.Web.UI.HtmlControls.HtmlGenericControl
    {
        public HtmlCSSStyle()
            : base("style")
        {
            SetAttribute("type", "text/css");
        }
    }
}
