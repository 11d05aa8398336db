using System;
using System.Collections.Generic;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace RenlaLio.Tests
{
    /// <summary>
    /// The licence: the web part's banner from the trial in the farm's property bag, and the licence
    /// page it links to, which refuses keys the product's public key does not open. The check stays in
    /// force: no key for the product is made; the tests run inside the example's trial and only move
    /// its start through the tests' hook (tests/site/TrialStart.aspx, laid into the site by tests/run), restoring it after.
    /// </summary>
    public class LicenceTests
    {
        const string ResetPage = "/_layouts/RenlaLio/PasswordReset.aspx";

        /// <summary>Sets the trial start (local time) and returns the start it had before (ISO).</summary>
        static string SetTrialStart(DateTime start)
        {
            return new Site().Get("/test/TrialStart.aspx?date=" + start.ToString("s")).Html.Trim();
        }

        static void AssertFormEnabled(Page page, bool enabled)
        {
            // The field asked for first depends on the saved settings; the button is always there.
            foreach (string name in new[] { "(txtUserName|txtEmail|txtUsernameOrEmail)", "btnContinue1" })
            {
                Match input = Regex.Match(page.Html, "<input[^>]*name=\"[^\"]*" + name + "\"[^>]*>");
                Assert.True(input.Success);
                Assert.Equal(enabled, !input.Value.Contains("disabled"));
            }
        }

        [Fact]
        public void BannerLinkOpensTheLicencePageWhichRefusesKeysNotMadeForTheProduct()
        {
            var site = new Site();
            Page reset = site.Get(ResetPage);
            Match link = Regex.Match(reset.Html, "<a href='([^']*/_admin/Jaldevex.PasswordResetPL/ProductLicense.aspx\\?fid=b44f57d2-1dd4-4a33-8df8-19204cbb3949&sid=([0-9a-f-]{36})&sv=[0-9a-f-]{36})'[^>]*>Your trial license");
            Assert.True(link.Success);
            string banner = Regex.Match(reset.Text, "Your trial license[^.]*\\.").Value;

            Page page = site.Get(link.Groups[1].Value);
            Assert.Contains("Product Name: Password Reset Version: 1.0.0.0 Description: Allow users to reset their own password", page.Text);
            Assert.Contains("No farm license. Server Licenses No server license. Site Collection Licenses No site collection license.", page.Text);
            Assert.DoesNotContain("ddlWebApplication", page.Html);

            Page answer = site.Post(page, "btnActivate", new Dictionary<string, string> { { "txtLicenseKey", "" } });
            Assert.Contains("Please enter license key", answer.Text);

            // A made-up farm key.
            answer = site.Post(page, "btnActivate", new Dictionary<string, string> { { "txtLicenseKey", Convert.ToBase64String(new byte[128]) } });
            Assert.Contains("message('NotRegistered')", answer.Html);

            // Site Collection shows the web application and its site collections.
            Page scPage = site.Post(page, null, new Dictionary<string, string> { { "ddlLicenseType", "Site Collection" } }, "ddlLicenseType");
            Assert.Matches("<select name=\"ddlWebApplication\"[^>]*>\\s*<option selected=\"selected\" value=\"" + Site.BaseUrl + "/\">", scPage.Html);
            Assert.Matches("<select name=\"ddlSiteCollection\"[^>]*>\\s*<option selected=\"selected\" value=\"/\">", scPage.Html);

            // A key for this site collection, current and well formed, but made with another key pair.
            string payload = "SiteCollection;" + link.Groups[2].Value.Replace("-", "") + ";10;x;" + DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd") + ";" + DateTime.Today.AddDays(365).ToString("yyyy-MM-dd");
            using (var pair = new RSACryptoServiceProvider(1024))
            {
                answer = site.Post(scPage, "btnActivate", new Dictionary<string, string> { { "txtLicenseKey", RuleTests.EncryptWithPrivateKey(pair.ExportParameters(true), payload) } });
            }
            Assert.Contains("message('NotRegistered')", answer.Html);
            Assert.DoesNotContain("message('Activated')", answer.Html);

            // Nothing was stored: the grids stay empty and the web part still runs on the trial.
            Assert.Contains("No farm license. Server Licenses No server license. Site Collection Licenses No site collection license.", site.Get(link.Groups[1].Value).Text);
            Assert.Contains(banner, new Site().Get(ResetPage).Text);
        }

        [Fact]
        public void BannerShowsTheTrialsDaysLeftAndDisablesTheFormWhenItIsOverOrNotBegun()
        {
            string original = SetTrialStart(DateTime.Now.AddDays(-10).AddHours(-1));
            try
            {
                Page page = new Site().Get(ResetPage);
                Assert.Contains("Your trial license for the product will expire in 20 day(s).", page.Text);
                AssertFormEnabled(page, true);

                SetTrialStart(DateTime.Now.AddDays(-31));
                page = new Site().Get(ResetPage);
                Assert.Contains("Trial license EXPIRED. Please, click here to manage license.", page.Text);
                Assert.DoesNotContain("will expire", page.Text);
                AssertFormEnabled(page, false);

                SetTrialStart(DateTime.Now.AddDays(2));
                page = new Site().Get(ResetPage);
                Assert.Contains("Invalid Trial License.", page.Text);
                AssertFormEnabled(page, false);
            }
            finally
            {
                SetTrialStart(DateTime.Parse(original));
            }
        }
    }
}
