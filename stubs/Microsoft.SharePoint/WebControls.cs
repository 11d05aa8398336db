// Stand-in for SharePoint's server object model: Microsoft.SharePoint.WebControls (the layouts page
// bases and the input form controls of SharePoint's application pages).
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace Microsoft.SharePoint.WebControls
{
    /// <summary>A page under /_layouts/ of the context's site.</summary>
    public partial class UnsecuredLayoutsPageBase : Page
    {
        protected virtual bool AllowAnonymousAccess
        {
            get { return false; }
        }

        public SPWeb Web
        {
            get { return SPContext.Current.Web; }
        }

        public new SPSite Site
        {
            get { return SPContext.Current.Site; }
        }
    }

    public partial class LayoutsPageBase : UnsecuredLayoutsPageBase
    {
    }

    public partial class CssRegistration
    {
        /// <summary>Adds a stylesheet link for the URL to the current page's head.</summary>
        public static void Register(string name)
        {
            Page page = HttpContext.Current.Handler as Page;
            if (page != null && page.Header != null)
            {
                HtmlLink link = new HtmlLink { Href = name };
                link.Attributes["rel"] = "stylesheet";
                link.Attributes["type"] = "text/css";
                page.Header.Controls.Add(link);
            }
        }
    }

    /// <summary>A section of an input form: its title and description, then the controls inside its tag.</summary>
    [ParseChildren(false)]
    public partial class InputFormSection : Control
    {
        public string Title { get; set; }

        public string Description { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "ms-inputformsection");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "ms-standardheader");
            writer.RenderBeginTag(HtmlTextWriterTag.H3);
            writer.Write(Title);
            writer.RenderEndTag();
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "ms-descriptiontext");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.Write(Description);
            writer.RenderEndTag();
            RenderChildren(writer);
            writer.RenderEndTag();
        }
    }

    /// <summary>One labelled input of an input form section: its label text, then the controls inside its tag.</summary>
    [ParseChildren(false)]
    public partial class InputFormControl : Control
    {
        public string LabelText { get; set; }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "ms-authoringcontrols");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "ms-inputformlabel");
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.Write(LabelText);
            writer.RenderEndTag();
            // The children start unindented: Mono's writer would put its tabs into a textarea's text.
            int indent = writer.Indent;
            writer.Indent = 0;
            RenderChildren(writer);
            writer.Indent = indent;
            writer.RenderEndTag();
        }
    }

    public partial class InputFormCustomValidator : CustomValidator
    {
    }
}
