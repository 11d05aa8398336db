using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using Microsoft.SharePoint.WebPartPages;

namespace RenlaLio.RenlaLio
{
    /// <summary>
    /// A common base class for tool parts: titled by Caption, built of head and body sections in
    /// the tool pane's own classes, with MainErrorText shown above them when it is set.
    /// </summary>
    public abstract class CommonToolPart : ToolPart
    {
        protected CommonToolPart()
            : base()
        {
        }

        protected abstract string Caption { get; }

        protected abstract string MainErrorText { get; }

        protected override void CreateChildControls()
        {
            base.CreateChildControls();

            this.Title = Caption;

            string errorText = MainErrorText;
            if (!string.IsNullOrEmpty(errorText))
            {
                HtmlGenericControl error = new HtmlGenericControl("div");
                error.Attributes["class"] = "ms-formvalidation";
                error.InnerText = errorText;
                this.Controls.Add(error);
            }
        }

        /// <summary>
        /// Adds a section title to the tool part.
        /// </summary>
        protected Control AddSectionHead(string title)
        {
            HtmlGenericControl head = new HtmlGenericControl("div");
            head.Attributes["class"] = "UserSectionHead";
            head.InnerText = title;
            this.Controls.Add(head);
            return head;
        }

        /// <summary>
        /// Adds an empty section body to the tool part; the caller fills it.
        /// </summary>
        protected Control AddSectionBody()
        {
            HtmlGenericControl body = new HtmlGenericControl("div");
            body.Attributes["class"] = "UserSectionBody";
            this.Controls.Add(body);
            return body;
        }
    }
}
