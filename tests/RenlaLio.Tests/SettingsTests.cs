using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Web;
using Xunit;

namespace RenlaLio.Tests
{
    /// <summary>
    /// The zone's settings page (/_layouts/RenlaLio/Settings.aspx) as an administrator uses it.
    /// </summary>
    public class SettingsTests
    {
        public const string SettingsUrl = "/_layouts/RenlaLio/Settings.aspx";
        public const string ResetUrl = "/_layouts/RenlaLio/PasswordReset.aspx";

        /// <summary>
        /// Opens the settings page (Source = the password reset page), chooses the claims provider, fills
        /// the values and presses Update, as a user does. Returns the page the site answered: on success
        /// the password reset page (Update goes back to Source), else the settings page with its message.
        /// provider: "Windows" or "Forms" (matched against the provider radio's label, case-insensitive)
        /// or the radio's value ("1" Windows, "2" forms); null keeps the current choice. Choosing another
        /// provider first posts the page back (the radio list has AutoPostBack), as the browser does.
        /// values: by the control's last ID part, e.g. TxtDomain, txtAdminName, txtAdminPassword,
        /// TxtSecurityQuestion1, TxtSecurityAnswer1, txtEmailFrom.
        /// - Radio button lists by their item VALUE: listRequiredFields "0" user name, "1" e-mail,
        ///   "2" both, "3" either; listEnabled "0" yes, "1" no.
        /// - Check boxes by their ID with "true" (checked) or "false" (unchecked): checkUseSecurityQuestions,
        ///   checkEnableConfirm, checkSendEmail_PswChanged, CheckUnlockAccount.
        /// - The receive-type radio buttons either by their ID with "true" (RadioReceiveTypeShowOnPage,
        ///   RadioReceive_SendEmail, RadioReceiveTypeManually), or by the group name with the ID as value:
        ///   { "PasswordReceiveType", "RadioReceive_SendEmail" }.
        /// Fields not given keep what the page shows, i.e. the settings saved last (maybe by another test):
        /// pass every value the test depends on. Fields of the directory section exist only with Windows.
        /// </summary>
        public static Page Save(Site site, string provider, IDictionary<string, string> values)
        {
            Page page = site.Get(SettingsUrl + "?Source=" + HttpUtility.UrlEncode(ResetUrl));
            if (provider != null)
            {
                string value = null;
                foreach (Match input in Regex.Matches(page.Html, "<input[^>]*RadioClaimsProviderTypes_\\d+[^>]*>\\s*<label[^>]*>([^<]*)</label>", RegexOptions.IgnoreCase))
                {
                    string item = Regex.Match(input.Value, "value=\"([^\"]*)\"").Groups[1].Value;
                    string label = input.Groups[1].Value.Trim();
                    // The Windows item is labelled "Window Authentication".
                    if (item == provider || label.IndexOf(provider, StringComparison.OrdinalIgnoreCase) >= 0
                        || provider.StartsWith(label.Split(' ')[0], StringComparison.OrdinalIgnoreCase))
                    {
                        value = item;
                    }
                }
                if (value == null)
                {
                    throw new InvalidOperationException("No claims provider " + provider + " on " + page.Url);
                }
                string name = page.Name("RadioClaimsProviderTypes");
                string current;
                if (!page.Fields.TryGetValue(name, out current) || current != value)
                {
                    page = site.Post(page, null, new Dictionary<string, string> { { "RadioClaimsProviderTypes", value } }, "RadioClaimsProviderTypes");
                }
            }
            var fields = new Dictionary<string, string>();
            foreach (var pair in values ?? new Dictionary<string, string>())
            {
                bool on = pair.Value == "true" || pair.Value == "on";
                // A radio button posts its ID as the value of its group.
                Match radio = Regex.Match(page.Html, "<input[^>]*type=\"radio\"[^>]*value=\"" + pair.Key + "\"[^>]*>", RegexOptions.IgnoreCase);
                if (radio.Success)
                {
                    if (on)
                    {
                        fields[Regex.Match(radio.Value, "name=\"([^\"]*)\"").Groups[1].Value] = pair.Key;
                    }
                    continue;
                }
                string name = page.Name(pair.Key);
                if (Regex.IsMatch(page.Html, "<input[^>]*type=\"checkbox\"[^>]*name=\"" + Regex.Escape(name) + "\"", RegexOptions.IgnoreCase))
                {
                    page.Fields.Remove(name);
                    if (on)
                    {
                        fields[pair.Key] = "on";
                    }
                }
                else
                {
                    fields[pair.Key] = pair.Value;
                }
            }
            return site.Post(page, "BtnUpdate", fields);
        }

        static readonly string Domain = "localhost:" + (Environment.GetEnvironmentVariable("LDAP_PORT") ?? "3389");

        /// <summary>A valid directory configuration; each test changes what it needs.</summary>
        static Dictionary<string, string> Directory(string emailFrom)
        {
            return new Dictionary<string, string>
            {
                { "TxtDomain", Domain }, { "txtAdminName", "pwadmin" }, { "txtAdminPassword", "Admin#Pass1" },
                { "listRequiredFields", "3" }, { "checkUseSecurityQuestions", "true" },
                { "TxtSecurityQuestion1", "Favourite colour?" }, { "TxtSecurityAnswer1", "extensionAttribute1" },
                { "TxtSecurityQuestion2", "" }, { "TxtSecurityAnswer2", "" }, { "TxtSecurityQuestion3", "" }, { "TxtSecurityAnswer3", "" },
                { "txtEmailFrom", emailFrom }
            };
        }

        [Fact]
        public void SavedDirectorySettingsAreFoundAgainAndConfigureTheWebPart()
        {
            var site = new Site();
            Page first = site.Get(SettingsUrl);
            Assert.Contains("Site Zone Default", first.Text);
            Assert.Contains("Site URL " + Site.BaseUrl, first.Text);
            Assert.Contains("Window Authentication", first.Text);
            Assert.Contains("Forms Based Authentication", first.Text);

            var values = Directory("helpdesk@example.com");
            values["TxtSecurityQuestion2"] = "First pet?";
            values["TxtSecurityAnswer2"] = "extensionAttribute2";
            values["checkEnableConfirm"] = "true";
            values["txtEmailSubject_Confirm"] = "Confirm your reset";
            values["RadioReceiveTypeShowOnPage"] = "true";
            values["CheckUnlockAccount"] = "true";
            values["checkSendEmail_PswChanged"] = "true";
            values["txtEmailSubject_PswChanged"] = "Your password changed";
            Page saved = Save(site, "Windows", values);
            Assert.EndsWith(ResetUrl, saved.Url);

            Page again = site.Get(SettingsUrl + "?Source=" + HttpUtility.UrlEncode(ResetUrl));
            Assert.Equal("1", again.Fields[again.Name("RadioClaimsProviderTypes")]);
            foreach (string name in new[] { "TxtDomain", "txtAdminName", "listRequiredFields", "TxtSecurityQuestion1", "TxtSecurityAnswer1",
                "TxtSecurityQuestion2", "TxtSecurityAnswer2", "txtEmailSubject_Confirm", "txtEmailSubject_PswChanged", "txtEmailFrom" })
            {
                Assert.Equal(values[name], again.Fields[name]);
            }
            Assert.Equal("********", again.Fields["txtAdminPassword"]);
            Assert.DoesNotContain("Admin#Pass1", again.Html);
            foreach (string name in new[] { "checkUseSecurityQuestions", "checkEnableConfirm", "CheckUnlockAccount", "checkSendEmail_PswChanged" })
            {
                Assert.True(again.Fields.ContainsKey(name), name);
            }
            Assert.Equal("RadioReceiveTypeShowOnPage", again.Fields["PasswordReceiveType"]);

            // Saved again unchanged, the masked password stays the stored one (the account still binds).
            Assert.EndsWith(ResetUrl, site.Post(again, "BtnUpdate").Url);

            // The web part reads what was saved: it asks for user name or e-mail, then the question.
            Page form = site.Get(ResetUrl);
            Page answer = site.Post(form, "btnContinue1", new Dictionary<string, string> { { "txtUsernameOrEmail", "alice" } });
            Assert.DoesNotContain("not configured", answer.Text);
            Assert.Contains("Favourite colour?", answer.Text);
        }

        [Fact]
        public void InvalidSettingsShowTheirMessageAndSaveNothing()
        {
            var site = new Site();
            Assert.EndsWith(ResetUrl, Save(site, "Windows", Directory("saved@example.com")).Url);
            var cases = new Dictionary<string, KeyValuePair<string, string>>
            {
                { "Error: Admin account is not valid.", new KeyValuePair<string, string>("txtAdminPassword", "Wrong#Pass1") },
                { "Please specify Domain.", new KeyValuePair<string, string>("TxtDomain", "") },
                { "Please specify Administrator Account.", new KeyValuePair<string, string>("txtAdminName", "") },
                { "At least one security question should be specified.", new KeyValuePair<string, string>("TxtSecurityQuestion1", "") },
                { "Active Directory User field name for answer to Security Question #1 should be specified.", new KeyValuePair<string, string>("TxtSecurityAnswer1", "") },
            };
            foreach (var pair in cases)
            {
                var values = Directory("changed@example.com");
                values[pair.Value.Key] = pair.Value.Value;
                Page page = Save(site, "Windows", values);
                Assert.EndsWith(SettingsUrl, new Uri(page.Url).AbsolutePath);
                Assert.Contains(pair.Key, page.Text);
                Assert.Equal("saved@example.com", site.Get(SettingsUrl).Fields["txtEmailFrom"]);
            }
        }

        [Fact]
        public void ResetShowsTheDefaultsAndCancelGoesBackToSource()
        {
            var site = new Site();
            Assert.EndsWith(ResetUrl, Save(site, "Windows", Directory("saved@example.com")).Url);
            Page page = site.Get(SettingsUrl + "?Source=" + HttpUtility.UrlEncode(ResetUrl));
            Page reset = site.Post(page, "BtnReset");
            Assert.Equal("", reset.Fields["TxtDomain"]);
            Assert.Equal("", reset.Fields["txtAdminPassword"]);
            Assert.Equal("noreply@company.com", reset.Fields["txtEmailFrom"]);
            Assert.False(reset.Fields.ContainsKey("checkUseSecurityQuestions"));
            Assert.Equal("RadioReceive_SendEmail", reset.Fields["PasswordReceiveType"]);
            Assert.EndsWith(ResetUrl, site.Post(reset, "BtnCancel").Url);
            Assert.Equal("saved@example.com", site.Get(SettingsUrl).Fields["txtEmailFrom"]);
        }
    }
}
