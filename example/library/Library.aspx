<%@ Page Language="C#" %>
<%@ Import Namespace="System.IO" %>
<%@ Import Namespace="System.Net.Mail" %>
<%@ Import Namespace="System.Text" %>
<%@ Import Namespace="System.DirectoryServices.AccountManagement" %>
<%@ Import Namespace="Microsoft.SharePoint" %>
<%@ Import Namespace="RenlaLio.Layouts.RenlaLio" %>
<script runat="server">
    // The helper library's example: SPObject references of a web, list, folder and file resolved
    // through SPObjectCollection, a mail archived by EmailStoreImpl, and the signed-in directory
    // user's password expiry from ADHelper. The lists are what SharePoint would already hold.
    SPWeb web;
    SPList files;
    SPList mails;

    void Page_Load(object sender, EventArgs e)
    {
        web = SPContext.Current.Web;
        files = web.Lists.TryGetList("Example Files");
        if (files == null)
        {
            files = web.Lists[web.Lists.Add("Example Files", "", SPListTemplateType.DocumentLibrary)];
            files.RootFolder.SubFolders.Add("Reports").Files.Add("plan.docx", new byte[] { 80, 75 });
        }
        mails = web.Lists.TryGetList("Sent Mail");
        if (mails == null)
        {
            mails = web.Lists[web.Lists.Add("Sent Mail", "", SPListTemplateType.GenericList)];
            foreach (string name in new string[] { "MailTo", "MailCc", "MailBcc" })
            {
                mails.Fields.Add(name, SPFieldType.Text, false);
            }
            mails.Fields.Add("MailBody", SPFieldType.Note, false);
        }
        lblUser.Text = User.Identity.IsAuthenticated ? "Signed in as " + HttpUtility.HtmlEncode(User.Identity.Name) : "Not signed in";
        if (!IsPostBack)
        {
            txtDomain.Text = System.Web.Configuration.WebConfigurationManager.AppSettings["RenlaLio.DefaultDirectoryServer"];
            SPObjectFactory factory = new SPObjectFactory();
            SPFolder folder = files.RootFolder.SubFolders[0];
            SPObjectCollection samples = new SPObjectCollectionFactory().NewInstance(web.Site.ID);
            samples.Add(factory.NewInstance(web).Serialize());
            samples.Add(factory.NewInstance(files).Serialize());
            samples.Add(factory.NewInstance(folder).Serialize());
            samples.Add(factory.NewInstance(folder.Files[0]).Serialize());
            txtRefs.Text = samples.Serialize();
        }
    }

    // Signs in with a directory account checked by binding as it, under a Windows-style name.
    void SignIn(object sender, EventArgs e)
    {
        using (PrincipalContext ctx = ADHelper.CreateAdminPrincipal(txtDomain.Text, txtUser.Text, txtPassword.Text))
        {
            if (!ADHelper.ValidatePrincipal(ctx))
            {
                lblUser.Text = "Sign-in failed";
                return;
            }
        }
        // The name holds from the next request on, as after a Windows sign-in.
        FormsAuthentication.SetAuthCookie("EXAMPLE\\" + txtUser.Text, false);
        lblUser.Text = "Signed in as " + HttpUtility.HtmlEncode("EXAMPLE\\" + txtUser.Text);
    }

    void DaysLeft(object sender, EventArgs e)
    {
        int? days = ADHelper.GetPasswordExpirationDaysLeft(txtDomain.Text, txtAdmin.Text, txtAdminPassword.Text);
        lblDaysLeft.Text = days.HasValue ? "Password expires in " + days.Value + " day(s)" : "Password does not expire";
    }

    void Resolve(object sender, EventArgs e)
    {
        SPObjectCollection refs = new SPObjectCollectionFactory().NewInstance(web.Site.ID);
        refs.Deserialize(txtRefs.Text.Trim());
        StringBuilder text = new StringBuilder();
        try
        {
            foreach (string value in refs)
            {
                using (SPObject obj = SPObject.Deserialize(value, refs.SiteID))
                {
                    text.AppendLine(obj.IsValide ? obj.ObjectType + " '" + obj.Title + "' at " + obj.Url : "Not valid: " + value);
                }
            }
            lblScript.Text = HttpUtility.HtmlEncode(refs.ToJavaScriptArrayString());
        }
        catch (Exception ex)
        {
            text.AppendLine(ex.GetType().Name + ": " + ex.Message);
        }
        lblObjects.Text = HttpUtility.HtmlEncode(text.ToString());
    }

    void Archive(object sender, EventArgs e)
    {
        MailMessage mail = new MailMessage("noreply@example.com", txtTo.Text);
        if (txtCc.Text.Length > 0)
        {
            mail.CC.Add(txtCc.Text);
        }
        if (txtBcc.Text.Length > 0)
        {
            mail.Bcc.Add(txtBcc.Text);
        }
        mail.Subject = txtSubject.Text;
        mail.Body = txtBody.Text;
        if (txtAttachment.Text.Length > 0)
        {
            mail.Attachments.Add(new Attachment(new MemoryStream(Encoding.UTF8.GetBytes(txtAttachment.Text)), "note.txt"));
        }
        EmailStoreImpl store = new EmailStoreImpl();
        store.StoreEmailListID = mails.ID.ToString();
        store.StoreEmailContentTypeID = mails.ContentTypes[0].Id.ToString();
        store.StoreEmailSubjectColumn = "Title";
        store.StoreEmailToColumn = "MailTo";
        store.StoreEmailCcColumn = "MailCc";
        store.StoreEmailBccColumn = "MailBcc";
        store.StoreEmailBodyColumn = "MailBody";
        store.StoreEmailAttachment = true;
        EmailStoreImpl.SaveEmail(store, web, mail);

        SPListItemCollection items = mails.Items;
        StringBuilder text = new StringBuilder();
        if (items.Count > 0)
        {
            SPListItem item = items[items.Count - 1];
            text.AppendLine("Item " + item.ID);
            foreach (string name in new string[] { "ContentTypeId", "Title", "MailTo", "MailCc", "MailBcc", "MailBody", "Author", "Editor" })
            {
                text.AppendLine(name + ": " + item[name]);
            }
            foreach (string attachment in item.Attachments)
            {
                text.AppendLine("Attachment: " + attachment);
            }
        }
        lblItem.Text = HttpUtility.HtmlEncode(text.ToString());
    }
</script>
<html>
<head><title>Helper library example</title></head>
<body>
<form runat="server">
    <h2>Directory sign-in</h2>
    <p><asp:Label ID="lblUser" runat="server" /></p>
    Domain <asp:TextBox ID="txtDomain" runat="server" />
    User <asp:TextBox ID="txtUser" runat="server" />
    Password <asp:TextBox ID="txtPassword" TextMode="Password" runat="server" />
    <asp:Button ID="btnSignIn" Text="Sign in" OnClick="SignIn" runat="server" />
    <h2>Password expiry (ADHelper)</h2>
    Admin <asp:TextBox ID="txtAdmin" runat="server" />
    Password <asp:TextBox ID="txtAdminPassword" TextMode="Password" runat="server" />
    <asp:Button ID="btnDaysLeft" Text="Days left" OnClick="DaysLeft" runat="server" />
    <p><asp:Label ID="lblDaysLeft" runat="server" /></p>
    <h2>Object references (SPObjectCollection)</h2>
    <asp:TextBox ID="txtRefs" TextMode="MultiLine" Columns="100" Rows="4" runat="server" />
    <asp:Button ID="btnResolve" Text="Resolve" OnClick="Resolve" runat="server" />
    <pre><asp:Literal ID="lblObjects" runat="server" /></pre>
    <pre><asp:Literal ID="lblScript" runat="server" /></pre>
    <h2>Archive a sent mail (EmailStoreImpl)</h2>
    To <asp:TextBox ID="txtTo" runat="server" /> Cc <asp:TextBox ID="txtCc" runat="server" />
    Bcc <asp:TextBox ID="txtBcc" runat="server" /> Subject <asp:TextBox ID="txtSubject" runat="server" /><br />
    Body <asp:TextBox ID="txtBody" TextMode="MultiLine" runat="server" />
    Attachment text <asp:TextBox ID="txtAttachment" runat="server" />
    <asp:Button ID="btnArchive" Text="Archive" OnClick="Archive" runat="server" />
    <pre><asp:Literal ID="lblItem" runat="server" /></pre>
</form>
</body>
</html>
