using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xunit;

namespace RenlaLio.Tests
{
    /// <summary>
    /// The example site serves the anonymous layouts page with the web part (settings at their defaults).
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void AnonymousPageShowsTheFormUnderTheTrialBannerAndAsksForConfiguration()
        {
            var site = new Site();
            Page page = site.Get("/_layouts/RenlaLio/PasswordReset.aspx");
            Assert.Equal(200, page.Status);
            Assert.Matches("<title>\\s*Change the password of the", page.Html);
            // The header repeats the title in the page.
            Assert.Equal(2, Regex.Matches(page.Html, "Change the password of the").Count);
            Assert.Contains("Your trial license for the product will expire in 30 day(s).", page.Text);
            Assert.DoesNotContain("disabled", page.Html.Substring(page.Html.IndexOf("txtUserName") - 80, 200));

            Page answer = site.Post(page, "btnContinue1", new Dictionary<string, string> { { "txtUserName", "alice" } });
            Assert.Contains("not configured for this", answer.Text);
        }
    }
}
