<%@ Assembly Name="RenlaLio" %>
<%@ Page Language="C#" AutoEventWireup="true" ValidateRequest="false" Inherits="RenlaLio.Layouts.RenlaLio.Settings" %>
<%@ Register Tagprefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title><asp:Literal ID="Literal_PageTitle" runat="server" /></title>
    <link rel="stylesheet" type="text/css" href="/_layouts/RenlaLio/passwordreset.css" />
</head>
<body>
    <form id="form1" runat="server">
        <h1 class="pr-header"><asp:Literal ID="Literal_PageTitle2" runat="server" /></h1>
        <SharePoint:InputFormCustomValidator ID="ADValidator" runat="server" Display="Dynamic" CssClass="pr-failure" OnServerValidate="ValidateADSettings" />

        <SharePoint:InputFormSection ID="sectionAuth" runat="server">
            <SharePoint:InputFormControl ID="frmZone" runat="server">
                <asp:Literal ID="LiteralZone" runat="server" />
            </SharePoint:InputFormControl>
            <SharePoint:InputFormControl ID="frmSiteUrl" runat="server">
                <asp:Literal ID="LiteralSiteUrl" runat="server" />
            </SharePoint:InputFormControl>
            <SharePoint:InputFormControl ID="frmAuthMode" runat="server">
                <asp:Literal ID="LiteralAuthMode" runat="server" />
            </SharePoint:InputFormControl>
            <SharePoint:InputFormControl ID="frmClaimsAuth" runat="server">
                <asp:RadioButtonList ID="RadioClaimsProviderTypes" runat="server" AutoPostBack="true" />
            </SharePoint:InputFormControl>
        </SharePoint:InputFormSection>

        <SharePoint:InputFormSection ID="sectionEnable" runat="server">
            <SharePoint:InputFormControl ID="frmEnable" runat="server">
                <asp:RadioButtonList ID="listEnabled" runat="server" RepeatDirection="Horizontal" />
            </SharePoint:InputFormControl>
        </SharePoint:InputFormSection>

        <SharePoint:InputFormSection ID="sectionADAccount" runat="server">
            <SharePoint:InputFormControl ID="frmDomain" runat="server">
                <asp:TextBox ID="TxtDomain" runat="server" CssClass="pr-input" />
            </SharePoint:InputFormControl>
            <SharePoint:InputFormControl ID="frmAccountName" runat="server">
                <asp:TextBox ID="txtAdminName" runat="server" CssClass="pr-input" />
            </SharePoint:InputFormControl>
            <SharePoint:InputFormControl ID="frmAccountPassword" runat="server">
                <asp:TextBox ID="txtAdminPassword" runat="server" TextMode="Password" CssClass="pr-input" />
            </SharePoint:InputFormControl>
        </SharePoint:InputFormSection>

        <SharePoint:InputFormSection ID="sectionRequiredFields" runat="server">
            <SharePoint:InputFormControl ID="frmRequiredFields" runat="server">
                <asp:RadioButtonList ID="listRequiredFields" runat="server" />
            </SharePoint:InputFormControl>
        </SharePoint:InputFormSection>

        <SharePoint:InputFormSection ID="sectionADSecurityQuestions" runat="server">
            <SharePoint:InputFormControl ID="frmSecureQuestions" runat="server">
                <asp:CheckBox ID="checkUseSecurityQuestions" runat="server" />
            </SharePoint:InputFormControl>
            <div id="ContSecurityQuestions" runat="server">
                <SharePoint:InputFormControl ID="FormSecurityQuestion1" runat="server">
                    <asp:TextBox ID="TxtSecurityQuestion1" runat="server" CssClass="pr-input" />
                </SharePoint:InputFormControl>
                <SharePoint:InputFormControl ID="FormSecurityAnswer1" runat="server">
                    <asp:TextBox ID="TxtSecurityAnswer1" runat="server" CssClass="pr-input" />
                </SharePoint:InputFormControl>
                <SharePoint:InputFormControl ID="FormSecurityQuestion2" runat="server">
                    <asp:TextBox ID="TxtSecurityQuestion2" runat="server" CssClass="pr-input" />
                </SharePoint:InputFormControl>
                <SharePoint:InputFormControl ID="FormSecurityAnswer2" runat="server">
                    <asp:TextBox ID="TxtSecurityAnswer2" runat="server" CssClass="pr-input" />
                </SharePoint:InputFormControl>
                <SharePoint:InputFormControl ID="FormSecurityQuestion3" runat="server">
                    <asp:TextBox ID="TxtSecurityQuestion3" runat="server" CssClass="pr-input" />
                </SharePoint:InputFormControl>
                <SharePoint:InputFormControl ID="FormSecurityAnswer3" runat="server">
                    <asp:TextBox ID="TxtSecurityAnswer3" runat="server" CssClass="pr-input" />
                </SharePoint:InputFormControl>
            </div>
        </SharePoint:InputFormSection>

        <SharePoint:InputFormSection ID="sectionEmailConfirmation" runat="server">
            <SharePoint:InputFormControl ID="frmConfirmationEmail" runat="server">
                <asp:CheckBox ID="checkEnableConfirm" runat="server" />
            </SharePoint:InputFormControl>
            <SharePoint:InputFormControl ID="frmMessage_Confirm" runat="server" LabelText="Message">
                <asp:TextBox ID="txtMessage_Confirm" runat="server" TextMode="MultiLine" Rows="3" CssClass="pr-input" />
            </SharePoint:InputFormControl>
            <SharePoint:InputFormControl ID="frmEmailSubject_Confirm" runat="server">
                <asp:TextBox ID="txtEmailSubject_Confirm" runat="server" CssClass="pr-input" />
            </SharePoint:InputFormControl>
            <SharePoint:InputFormControl ID="frmEmailBody_Confirm" runat="server">
                <asp:TextBox ID="txtEmailBody_Confirm" runat="server" TextMode="MultiLine" Rows="6" CssClass="pr-input" />
            </SharePoint:InputFormControl>
            <SharePoint:InputFormControl ID="frmEmailBcc_Confirm" runat="server">
                <asp:TextBox ID="txtEmailBcc_Confirm" runat="server" CssClass="pr-input" />
            </SharePoint:InputFormControl>
        </SharePoint:InputFormSection>

        <SharePoint:InputFormSection ID="sectionReceiveType" runat="server">
            <SharePoint:InputFormControl ID="frmPswReceive" runat="server">
                <asp:RadioButton ID="RadioReceiveTypeShowOnPage" runat="server" GroupName="PasswordReceiveType" />
            </SharePoint:InputFormControl>
            <SharePoint:InputFormControl ID="InputFormControl1" runat="server" LabelText="Message">
                <asp:TextBox ID="TxtNewPassword" runat="server" TextMode="MultiLine" Rows="3" CssClass="pr-input" />
            </SharePoint:InputFormControl>
            <asp:RadioButton ID="RadioReceive_SendEmail" runat="server" GroupName="PasswordReceiveType" />
            <SharePoint:InputFormControl ID="frmMessage_NewPsw" runat="server" LabelText="Message">
                <asp:TextBox ID="TxtMessage_NewPsw" runat="server" TextMode="MultiLine" Rows="3" CssClass="pr-input" />
            </SharePoint:InputFormControl>
            <SharePoint:InputFormControl ID="frmEmailSubject_NewPsw" runat="server">
                <asp:TextBox ID="txtEmailSubject_NewPsw" runat="server" CssClass="pr-input" />
            </SharePoint:InputFormControl>
            <SharePoint:InputFormControl ID="frmEmailBody_NewPsw" runat="server">
                <asp:TextBox ID="txtEmailBody_NewPsw" runat="server" TextMode="MultiLine" Rows="6" CssClass="pr-input" />
            </SharePoint:InputFormControl>
            <SharePoint:InputFormControl ID="frmEmailBcc_NewPsw" runat="server">
                <asp:TextBox ID="txtEmailBcc_NewPsw" runat="server" CssClass="pr-input" />
            </SharePoint:InputFormControl>
            <asp:RadioButton ID="RadioReceiveTypeManually" runat="server" GroupName="PasswordReceiveType" />
            <asp:CheckBox ID="CheckAutoLogon" runat="server" Visible="false" />
        </SharePoint:InputFormSection>

        <SharePoint:InputFormSection ID="sectionPasswordChangedSettings" runat="server">
            <SharePoint:InputFormControl ID="frmEmail_PswChanged" runat="server">
                <asp:CheckBox ID="checkSendEmail_PswChanged" runat="server" />
            </SharePoint:InputFormControl>
            <SharePoint:InputFormControl ID="frmEmailSubject_PswChanged" runat="server">
                <asp:TextBox ID="txtEmailSubject_PswChanged" runat="server" CssClass="pr-input" />
            </SharePoint:InputFormControl>
            <SharePoint:InputFormControl ID="frmEmailBody_PswChanged" runat="server">
                <asp:TextBox ID="txtEmailBody_PswChanged" runat="server" TextMode="MultiLine" Rows="6" CssClass="pr-input" />
            </SharePoint:InputFormControl>
            <SharePoint:InputFormControl ID="frmEmailBcc_PswChanged" runat="server">
                <asp:TextBox ID="txtEmailBcc_PswChanged" runat="server" CssClass="pr-input" />
            </SharePoint:InputFormControl>
        </SharePoint:InputFormSection>

        <SharePoint:InputFormSection ID="sectionAdditionalSettings" runat="server">
            <asp:CheckBox ID="CheckUnlockAccount" runat="server" Text="Unlock the account when its password is reset" />
            <SharePoint:InputFormControl ID="frmEmailFrom" runat="server">
                <asp:TextBox ID="txtEmailFrom" runat="server" CssClass="pr-input" />
                <div class="pr-description"><asp:Literal ID="LiteralEmailFromDescription" runat="server" /></div>
            </SharePoint:InputFormControl>
        </SharePoint:InputFormSection>

        <div class="pr-buttons">
            <asp:Button ID="BtnReset" runat="server" Text="Reset" CausesValidation="false" OnClick="BtnReset_Click" />
            <asp:Button ID="BtnUpdate" runat="server" Text="Update" OnClick="BtnUpdate_Click" />
            <asp:Button ID="BtnCancel" runat="server" Text="Cancel" CausesValidation="false" OnClick="BtnCancel_Click" />
        </div>
    </form>
</body>
</html>
