using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xunit;

namespace RenlaLio.Tests
{
    /// <summary>
    /// Web part editing on the example web part page: the tool pane shows the web part's tool parts,
    /// OK and Apply call ApplyChanges and the page keeps the web part's properties.
    /// </summary>
    public class ToolPartTests
    {
        const string PagePath = "/WebPartPage.aspx";

        static Page Apply(Site site, Page pane, string view, string caption, string button)
        {
            return site.Post(pane, button, new Dictionary<string, string> { { "RadioDefaultView", view }, { "txtLinkText", caption } });
        }

        [Fact]
        public void LinkWithItsCaptionIsShownKeptAndOpensTheForm()
        {
            var site = new Site();
            Page pane = site.Get(PagePath + "?edit=1");
            Assert.Contains("web part settings", pane.Text);
            Assert.Matches("href='http://localhost:\\d+/_admin/Jaldevex.PasswordResetPL/ProductLicense.aspx\\?fid=b44f57d2-1dd4-4a33-8df8-19204cbb3949&sid=[0-9a-f-]{36}&sv=[0-9a-f-]{36}'", pane.Html);
            Assert.Contains("href=\"/_layouts/RenlaLio/Settings.aspx\"", pane.Html);
            Assert.Contains("Remove this webpart and add a new one again.", pane.Text);

            // OK applies and leaves edit mode.
            Page page = Apply(site, pane, "radioShowLink", "Lost your password?", "OkButton");
            Assert.DoesNotContain("OkButton", page.Html);
            Assert.Matches("linkForgotPassword[^>]*>Lost your password\\?</a>", page.Html);
            Assert.DoesNotContain("btnContinue1", page.Html);

            // Another visitor gets the web part as it was set; the link opens the form.
            var visitor = new Site();
            page = visitor.Get(PagePath);
            Assert.Matches("linkForgotPassword[^>]*>Lost your password\\?</a>", page.Html);
            // The link posts back through __doPostBack, with no field of its own.
            string target = Regex.Match(page.Html, "__doPostBack\\(&#39;([^&]*linkForgotPassword)&#39;").Groups[1].Value;
            Page form = visitor.Post(page, null, new Dictionary<string, string> { { "__EVENTTARGET", target } });
            Assert.Contains("btnContinue1", form.Html);
        }

        [Fact]
        public void FormChosenAfterTheLinkIsShownAtOnce()
        {
            var site = new Site();
            // Apply stays in edit mode; an empty caption gives the default one.
            Page pane = Apply(site, site.Get(PagePath + "?edit=1"), "radioShowLink", "", "ApplyButton");
            Assert.Matches("linkForgotPassword[^>]*>Forgot Password\\?</a>", pane.Html);
            Assert.Contains("OkButton", pane.Html);

            Page form = Apply(site, pane, "radioShowResetForm", "Lost your password?", "ApplyButton");
            Assert.Contains("btnContinue1", form.Html);
            Assert.DoesNotContain("linkForgotPassword", form.Html);
            Assert.Contains("btnContinue1", new Site().Get(PagePath).Html);
        }
    }
}
