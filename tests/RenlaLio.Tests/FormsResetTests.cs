using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace RenlaLio.Tests
{
    /// <summary>
    /// Job 2: a forms (FBA) account's password reset on the web part, through the zone's membership
    /// provider (Mono's SQLite provider over $RUN_DIR/membership.sqlite). The zone's provider is
    /// one of example/web.config's (one per configuration the web part branches on), chosen through
    /// the tests' hook; the settings are saved through Settings.aspx.
    /// </summary>
    public class FormsResetTests : IDisposable
    {
        const string ResetPage = "/_layouts/RenlaLio/PasswordReset.aspx";

        [Fact]
        public void FormsUserResetsItsPasswordByEmailAddressAndAnswer()
        {
            var site = Setup("SqliteMembership", "RadioReceiveTypeShowOnPage", "3");
            string old = Password("formsuser");
            int mails = MailCount();

            Page question = site.Post(site.Get(ResetPage), "btnContinue1", Site.Values("txtUsernameOrEmail", "formsuser@example.com"));
            Assert.Contains("Security Question: Favourite colour?", question.Text);
            Page done = site.Post(question, "BtnContinue2", Site.Values("TxtSecureAnswer1", "blue"));

            // The provider now holds the password the page shows, not the old one.
            string shown = Shown(done);
            Assert.NotEqual("", shown);
            Assert.Equal(shown, Password("formsuser"));
            Assert.NotEqual(old, shown);
            Assert.Matches("To: formsuser@example.com\\s+Subject: Password Changed", MailsAfter(mails));
        }

        [Fact]
        public void QuestionProviderRetrievesThenChangesOrResetsAtTheAnswer()
        {
            // Retrieval on: the answer is checked with GetPassword, the typed password set with ChangePassword.
            var site = Setup("SqliteMembership", "RadioReceiveTypeManually", "3");
            Page form = site.Post(Question(site, "formsuser"), "BtnContinue2", Site.Values("TxtSecureAnswer1", "blue"));
            Page done = site.Post(form, "btnSave", Site.Values("txtNewPassword", "Typed#Pass2", "txtNewPassword2", "Typed#Pass2"));
            Assert.Contains("Your password has been changed.", done.Text);
            Assert.Equal("Typed#Pass2", Password("formsuser"));

            // Reset only: the settings page offers neither confirmation nor typing, and the answer resets the password at once.
            site = Setup("SqliteResetOnly", "RadioReceive_SendEmail", "3");
            Page settings = site.Get("/_layouts/RenlaLio/Settings.aspx");
            Assert.Matches("id=\"checkEnableConfirm\"[^>]*disabled", settings.Html);
            Assert.Matches("id=\"RadioReceiveTypeManually\"[^>]*disabled", settings.Html);
            done = site.Post(Question(site, "formsuser"), "BtnContinue2", Site.Values("TxtSecureAnswer1", "blue"));
            Assert.Contains("Your password has been changed.", done.Text);
            string mail = Site.WaitForMail("formsuser@example.com", "Your new password is");
            Assert.Contains("<b> " + Password("formsuser") + " </b>", mail);
            Assert.NotEqual("Typed#Pass2", Password("formsuser"));
        }

        [Fact]
        public void ProviderWithoutQuestionResetsOrRetrievesAndChanges()
        {
            // Without question and confirmation the new password can only go by e-mail: reset.
            var site = Setup("SqliteNoQuestion", "RadioReceiveTypeShowOnPage", "0");
            string old = Password("formsuser");
            Page done = site.Post(site.Get(ResetPage), "btnContinue1", Site.Values("txtUserName", "formsuser"));
            Assert.DoesNotContain("Security Question", done.Text);
            Assert.NotEqual(old, Password("formsuser"));
            Assert.NotNull(Site.WaitForMail("formsuser@example.com", "<b> " + Password("formsuser") + " </b>"));

            // With the confirmation link the page shows it: retrieved, then changed to a generated one.
            site = Setup("SqliteNoQuestionRetrievalOnly", "RadioReceiveTypeShowOnPage", "0", confirm: true);
            old = Password("formsuser");
            Page sent = site.Post(site.Get(ResetPage), "btnContinue1", Site.Values("txtUserName", "formsuser"));
            Assert.Contains("An email has been sent to formsuser@example.com", sent.Text);
            Assert.Equal(old, Password("formsuser"));
            string link = Regex.Match(Site.WaitForMail("formsuser@example.com", "resetpassword="), "href=\"([^\"]+)\"").Groups[1].Value;
            string shown = Shown(site.Get(link));
            Assert.Equal(shown, Password("formsuser"));
            Assert.NotEqual(old, shown);
        }

        [Fact]
        public void UnknownUserAndWrongAnswerAreRefused()
        {
            var site = Setup("SqliteMembership", "RadioReceiveTypeShowOnPage", "3");
            string old = Password("formsuser");
            foreach (string unknown in new[] { "nobody", "nobody@example.com" })
            {
                Page refused = site.Post(site.Get(ResetPage), "btnContinue1", Site.Values("txtUsernameOrEmail", unknown));
                Assert.Contains("The user account does not exist.", refused.Text);
            }
            // A wrong answer (the provider refuses it) and one over 249 characters (refused before the provider).
            foreach (string answer in new[] { "green", new string('b', 250) })
            {
                Page wrong = site.Post(Question(site, "formsuser"), "BtnContinue2", Site.Values("TxtSecureAnswer1", answer));
                Assert.Contains("Incorrect username or answer", wrong.Text);
                Assert.Contains("Favourite colour?", wrong.Text);
            }
            Assert.Equal(old, Password("formsuser"));
        }

        [Fact]
        public void ResetUnlocksWhenSetButTheProviderRefusesALockedAccount()
        {
            var site = Setup("SqliteMembership", "RadioReceiveTypeShowOnPage", "3", unlock: true);
            Db("UPDATE Users SET LastLockedOutDate = '2000-01-01 00:00:00' WHERE Username = 'formsuser'");
            Page done = site.Post(Question(site, "formsuser"), "BtnContinue2", Site.Values("TxtSecureAnswer1", "blue"));
            Assert.Contains("Your new password is:", done.Text);
            // The provider's UnlockUser ran after the reset (it stamps LastLockedOutDate).
            Assert.DoesNotContain("2000-01-01", Db("SELECT LastLockedOutDate FROM Users WHERE Username = 'formsuser'"));

            // Mono's provider (as ASP.NET's SQL one) refuses GetPassword/ResetPassword/ChangePassword
            // for a locked account before the web part gets to UnlockUser.
            Db("UPDATE Users SET IsLockedOut = 1 WHERE Username = 'lockeduser'");
            string locked = Db("SELECT IsLockedOut, Password FROM Users WHERE Username = 'lockeduser'");
            Page refused = site.Post(Question(site, "lockeduser"), "BtnContinue2", Site.Values("TxtSecureAnswer1", "rex"));
            Assert.Contains("Incorrect username or answer", refused.Text);
            Assert.Equal(locked, Db("SELECT IsLockedOut, Password FROM Users WHERE Username = 'lockeduser'"));
        }

        /// <summary>Puts the example's provider back for the tests that follow.</summary>
        public void Dispose()
        {
            UseProvider("SqliteMembership");
        }

        // Helpers: the zone's provider, the settings saved through the page, the DB read with sqlite3.

        static Page Question(Site site, string user)
        {
            Page question = site.Post(site.Get(ResetPage), "btnContinue1", Site.Values("txtUsernameOrEmail", user));
            Assert.Contains("Security Question:", question.Text);
            return question;
        }

        /// <summary>
        /// Picks the zone's provider, then saves the forms settings through the settings page, with
        /// the texts the tests read (other tests may have saved others).
        /// </summary>
        static Site Setup(string provider, string receiveType, string requiredFields, bool confirm = false, bool unlock = false)
        {
            UseProvider(provider);
            var values = Site.Values("listEnabled", "0", "listRequiredFields", requiredFields, "PasswordReceiveType", receiveType,
                "checkEnableConfirm", confirm.ToString().ToLowerInvariant(), "CheckUnlockAccount", unlock.ToString().ToLowerInvariant(),
                "TxtNewPassword", "Your new password is: <b> $NEWPASSWORD$ </b>", "txtEmailBody_NewPsw", "Your new password is: <b> $NEWPASSWORD$ </b>",
                "checkSendEmail_PswChanged", "true", "txtEmailSubject_PswChanged", "Password Changed",
                "txtMessage_Confirm", "An email has been sent to $USEREMAIL$", "txtEmailBody_Confirm", "<a href=\"$CONFIRMLINK$\">link</a>");
            Page saved = SettingsTests.Save(new Site(), "Forms", values);
            Assert.EndsWith(ResetPage, saved.Url);
            return new Site();
        }

        /// <summary>Makes the provider the zone's, as Central Administration does (the tests' hook tests/site/ZoneProvider.aspx).</summary>
        static void UseProvider(string name)
        {
            Assert.Equal(name, new Site().Get("/test/ZoneProvider.aspx?name=" + name).Html.Trim());
        }

        /// <summary>The new password as the page shows it (written into the markup as it is).</summary>
        static string Shown(Page page)
        {
            return Regex.Match(page.Html, "Your new password is:.*?<b> (.+?) </b>", RegexOptions.Singleline).Groups[1].Value;
        }

        static int MailCount()
        {
            return Site.Mails().Length - 1;
        }

        /// <summary>The raw text of the mails sent after the first <paramref name="count"/> ones.</summary>
        static string MailsAfter(int count)
        {
            string[] mails = new string[0];
            for (int i = 0; i < 50 && mails.Length <= count + 1; i++)
            {
                Thread.Sleep(100);
                mails = Site.Mails();
            }
            return string.Join("\n", mails, count + 1, Math.Max(0, mails.Length - count - 1));
        }

        static string Password(string user)
        {
            return Db("SELECT Password FROM Users WHERE Username = '" + user + "'");
        }

        static string Db(string sql)
        {
            var info = new ProcessStartInfo("sqlite3", Path.Combine(Site.RunDir, "membership.sqlite") + " \"" + sql + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (var process = Process.Start(info))
            {
                string output = process.StandardOutput.ReadToEnd().Trim();
                process.WaitForExit();
                return output;
            }
        }
    }
}
