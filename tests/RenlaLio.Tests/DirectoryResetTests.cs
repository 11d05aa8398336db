using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;
using Xunit;

namespace RenlaLio.Tests
{
    /// <summary>
    /// Job 1: an anonymous user resets a directory account's password on PasswordReset.aspx, with the
    /// zone set to Windows accounts on Settings.aspx; mails are read from the SMTP server's output and
    /// passwords checked by binding to slapd. Only the tests that reset a password change one, each
    /// its own user (alice, carol, bob).
    /// </summary>
    public class DirectoryResetTests
    {
        const string ResetPage = "/_layouts/RenlaLio/PasswordReset.aspx";
        const string Alice = "cn=Alice Smith,ou=Users,dc=example,dc=com";
        const string Bob = "cn=Bob Jones,ou=Users,dc=example,dc=com";
        const string Carol = "cn=Carol White,ou=Users,dc=example,dc=com";
        // Marks this run's mails apart from earlier ones in the SMTP log.
        static readonly string Run = Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// Saves Windows settings for the directory through Settings.aspx (SettingsTests.Save): one
        /// security question; confirmation, changed mail and unlock off; the password shown on the
        /// page, which needs the question or the confirmation; the given fields changed. Returns the
        /// reset page the update goes back to.
        /// </summary>
        static Page Configure(Site site, params string[] changes)
        {
            var values = Site.Values("TxtDomain", "localhost:" + Environment.GetEnvironmentVariable("LDAP_PORT"), "txtAdminName", "pwadmin",
                "txtAdminPassword", "Admin#Pass1", "listEnabled", "0", "listRequiredFields", "0", "checkUseSecurityQuestions", "on",
                "TxtSecurityQuestion1", "Favourite colour?", "TxtSecurityAnswer1", "extensionAttribute1", "TxtSecurityQuestion2", "",
                "TxtSecurityAnswer2", "", "TxtSecurityQuestion3", "", "TxtSecurityAnswer3", "", "checkEnableConfirm", "",
                "txtEmailSubject_Confirm", "Confirm " + Run + " $USERNAME$", "PasswordReceiveType", "RadioReceiveTypeShowOnPage",
                "checkSendEmail_PswChanged", "", "CheckUnlockAccount", "", "txtEmailFrom", "noreply@example.com");
            for (int i = 0; i < changes.Length; i += 2)
            {
                values[changes[i]] = changes[i + 1];
            }
            Page saved = SettingsTests.Save(site, "Windows", values);
            Assert.True(saved.Url.Contains(ResetPage), saved.Text);
            return saved;
        }

        /// <summary>Opens the reset page, fills the first view's fields and continues.</summary>
        static Page Identify(Site site, params string[] fields)
        {
            return site.Post(site.Get(ResetPage), "btnContinue1", Site.Values(fields));
        }

        /// <summary>Identifies the user by name and answers the security question.</summary>
        static Page Answer(Site site, string userName, string answer)
        {
            return site.Post(Identify(site, "txtUserName", userName), "BtnContinue2", Site.Values("TxtSecureAnswer1", answer));
        }

        static string NewPassword(string text, string before)
        {
            return Regex.Match(text, Regex.Escape(before) + "\\{([^}]*)\\}").Groups[1].Value;
        }

        /// <summary>One attribute of a directory entry, read anonymously with ldapsearch.</summary>
        static string Attribute(string dn, string name)
        {
            var info = new ProcessStartInfo("ldapsearch", "-x -LLL -H ldap://localhost:" + Environment.GetEnvironmentVariable("LDAP_PORT") + " -b \"" + dn + "\" -s base " + name)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (var process = Process.Start(info))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return Regex.Match(output, "\n" + name + ": (\\S*)").Groups[1].Value;
            }
        }

        [Fact]
        public void QuestionsConfirmationLinkAndPasswordShownResetTheDirectoryPassword()
        {
            var site = new Site();
            Configure(site, "TxtSecurityQuestion3", "First pet?", "TxtSecurityAnswer3", "extensionAttribute2",
                "checkEnableConfirm", "on", "txtEmailSubject_Confirm", "Reset " + Run + " for $USERNAME$",
                "txtEmailBody_Confirm", "Open <a href=\"$CONFIRMLINK$\">$CONFIRMLINK$</a> on $TODAY$ ($USEREMAIL$)",
                "txtMessage_Confirm", "Mail sent to $USEREMAIL$.", "TxtNewPassword", "New password for $USERNAME$: {$NEWPASSWORD$}");
            Page page = Identify(site, "txtUserName", "alice");
            Assert.Contains("Favourite colour?", page.Text);
            Assert.Contains("First pet?", page.Text);
            page = site.Post(page, "BtnContinue2", Site.Values("TxtSecureAnswer1", "blue", "TxtSecureAnswer3", " rex "));
            Assert.Contains("Mail sent to alice@example.com.", page.Text);
            string mail = Site.WaitForMail("alice@example.com", "Reset " + Run + " for alice");
            Assert.Contains("From: noreply@example.com", mail);
            Assert.Contains("Content-Type: text/html", mail);
            Assert.Matches(" on [^$(]*" + DateTime.Today.Year + "[^$(]* \\(alice@example.com\\)", mail);
            string link = Regex.Match(mail, "href=\"([^\"]*)\"").Groups[1].Value;
            Assert.Matches("\\?resetpassword=[0-9a-f]{32}$", link);

            // Opening the link is stamped with dt, resumes after the mail and shows the new password.
            Page shown = new Site().Get(link);
            Assert.Matches("\\?dt=[0-9]+&resetpassword=", shown.Url);
            string password = NewPassword(shown.Text, "New password for alice: ");
            Assert.Equal(14, password.Length);
            Assert.True(Site.DirectoryBinds(Alice, password));
            Assert.False(Site.DirectoryBinds(Alice, "Alice#Pass1"));
            // The token is used up.
            Assert.Contains("request has expired", new Site().Get(link).Text);
        }

        [Fact]
        public void EachRequiredFieldsModeFindsTheAccountTheMailGoesTo()
        {
            var site = new Site();
            // E-mail: the address is the account's userPrincipalName; the name comes from the directory.
            Configure(site, "listRequiredFields", "1", "checkEnableConfirm", "on");
            Page page = Identify(site, "txtEmail", "");
            Assert.Contains("No email address is associated with this username", page.Text);
            Assert.DoesNotContain("txtUserName", page.Html);
            page = Identify(site, "txtEmail", "carol@example.com");
            site.Post(page, "BtnContinue2", Site.Values("TxtSecureAnswer1", "Red"));
            Assert.NotNull(Site.WaitForMail("carol@example.com", "Confirm " + Run + " Carol White"));

            // Both: the e-mail may be any proxy address, compared without case, and must be the user's.
            Configure(site, "listRequiredFields", "2", "checkEnableConfirm", "on");
            page = Identify(site, "txtUserName", "alice", "txtEmail", "bob@example.com");
            Assert.Contains("The account and email address that you provided do not match.", page.Text);
            page = Identify(site, "txtUserName", "alice", "txtEmail", "alice.smith@example.com");
            site.Post(page, "BtnContinue2", Site.Values("TxtSecureAnswer1", "blue"));
            Assert.NotNull(Site.WaitForMail("alice.smith@example.com", "Confirm " + Run + " alice"));

            // Either: one field, a name without "@".
            Configure(site, "listRequiredFields", "3", "checkEnableConfirm", "on");
            page = Identify(site, "txtUsernameOrEmail", "bob");
            site.Post(page, "BtnContinue2", Site.Values("TxtSecureAnswer1", "green"));
            Assert.NotNull(Site.WaitForMail("bob@example.com", "Confirm " + Run + " bob"));
        }

        [Fact]
        public void NewPasswordIsMailedOrTypedTwiceAndTheChangeIsMailed()
        {
            var site = new Site();
            // E-mailed, from the user's own address when From is empty, then the "changed" mail.
            Configure(site, "checkUseSecurityQuestions", "", "PasswordReceiveType", "RadioReceive_SendEmail", "txtEmailFrom", "", "txtEmailSubject_NewPsw", "New " + Run + " $USERNAME$",
                "txtEmailBody_NewPsw", "Password {$NEWPASSWORD$}", "TxtMessage_NewPsw", "Sent to $USEREMAIL$.",
                "checkSendEmail_PswChanged", "on", "txtEmailSubject_PswChanged", "Changed " + Run + " $USERNAME$");
            Page page = Identify(site, "txtUserName", "carol");
            Assert.Contains("Sent to carol@example.com.", page.Text);
            string mail = Site.WaitForMail("carol@example.com", "New " + Run + " carol");
            Assert.Contains("From: carol@example.com", mail);
            Assert.True(Site.DirectoryBinds(Carol, NewPassword(mail, "Password ")));
            Assert.NotNull(Site.WaitForMail("carol@example.com", "Changed " + Run + " carol"));

            // Typed twice and saved.
            Configure(site, "PasswordReceiveType", "RadioReceiveTypeManually");
            page = Answer(site, "carol", "red");
            page = site.Post(page, "btnSave", Site.Values("txtNewPassword", "Typed#" + Run, "txtNewPassword2", "Typed#" + Run));
            Assert.Contains("Your password has been changed.", page.Text);
            Assert.True(Site.DirectoryBinds(Carol, "Typed#" + Run));
        }

        [Fact]
        public void LockedAccountIsUnlockedOnlyWhenSetSo()
        {
            var site = new Site();
            Configure(site, "TxtNewPassword", "{$NEWPASSWORD$}");
            Assert.NotEqual("0", Attribute(Bob, "lockoutTime"));
            Page page = Answer(site, "bob", "Green");
            Assert.True(Site.DirectoryBinds(Bob, NewPassword(page.Text, "")));
            Assert.NotEqual("0", Attribute(Bob, "lockoutTime"));

            Configure(site, "TxtNewPassword", "{$NEWPASSWORD$}", "CheckUnlockAccount", "on");
            page = Answer(site, "bob", "Green");
            Assert.True(Site.DirectoryBinds(Bob, NewPassword(page.Text, "")));
            Assert.Equal("0", Attribute(Bob, "lockoutTime"));
        }

        [Fact]
        public void WrongInputExpiredLinksFailedMailAndRefusedPasswordsAreReported()
        {
            var site = new Site();
            // A From that is no address makes the confirmation mail fail.
            Configure(site, "checkEnableConfirm", "on", "txtEmailFrom", "no address");
            Assert.Contains("You must specify a Username.", Identify(site, "txtUserName", "").Text);
            Assert.Contains("The user account does not exist.", Identify(site, "txtUserName", "nobody").Text);
            Page page = Identify(site, "txtUserName", "carol");
            page = site.Post(page, "BtnContinue2", Site.Values("TxtSecureAnswer1", "Blue"));
            Assert.Contains("Incorrect username or answer", page.Text);
            page = site.Post(page, "BtnContinue2", Site.Values("TxtSecureAnswer1", "red"));
            Assert.Contains("Confirmation e-mail cannot be sent.", page.Text);

            // An unknown (or timed-out) token; its link starts a new request.
            page = site.Get(ResetPage + "?resetpassword=" + Guid.NewGuid().ToString("N"));
            Assert.Contains("Your forgotten password request has expired.", page.Text);
            Assert.Matches("__doPostBack = function|function __doPostBack", page.Html);
            page = site.Post(page, null, Site.Values("__EVENTARGUMENT", "ResetPassword"));
            Assert.Contains("txtUserName", page.Html);

            // Typed passwords: different, empty, refused by the directory (shorter than 6).
            Configure(site, "PasswordReceiveType", "RadioReceiveTypeManually");
            page = Answer(site, "carol", "red");
            page = site.Post(page, "btnSave", Site.Values("txtNewPassword", "Typed#One1", "txtNewPassword2", "Typed#Two2"));
            Assert.Contains("Password and Confirm Password don't match", page.Text);
            page = site.Post(page, "btnSave", Site.Values("txtNewPassword", "", "txtNewPassword2", ""));
            Assert.Contains("The new password must meet the requirements of the password policy.", page.Text);
            page = site.Post(page, "btnSave", Site.Values("txtNewPassword", "abc", "txtNewPassword2", "abc"));
            Assert.Contains("Constraint Violation", page.Text);
            Assert.False(Site.DirectoryBinds(Carol, "abc"));
        }
    }
}
