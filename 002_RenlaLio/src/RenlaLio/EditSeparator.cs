/*
 * Renders an empty, full-width div with the UserDottedLine CSS class as a visual separator. The
 * class and style are queued before RenderBeginTag, which writes them onto the div.
 */
using Microsoft.SharePoint.WebControls;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace RenlaLio.RenlaLio
{
	/// <summary>
	/// Summary description for EditSeparator.
	/// </summary>
	public class EditSeparator : Control
	{
		protected override void Render(HtmlTextWriter output)
		{
			output.AddAttribute(HtmlTextWriterAttribute.Class, "UserDottedLine", false);
			output.AddStyleAttribute(HtmlTextWriterStyle.Width, "100%");
			output.RenderBeginTag(HtmlTextWriterTag.Div);
			output.RenderEndTag();
		}
	}
}
