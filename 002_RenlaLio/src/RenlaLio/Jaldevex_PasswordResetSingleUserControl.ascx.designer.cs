namespace RenlaLio.RenlaLio
{
    public partial class RenlaLioUserControl
    {
        protected global::System.Web.UI.WebControls.Literal LicenseStatus;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden lblLicenseCheck;
        protected global::System.Web.UI.WebControls.Label lblFailure;
        protected global::System.Web.UI.WebControls.MultiView multiView;
        protected global::System.Web.UI.WebControls.View viewForgotPasswordLink;
        protected global::System.Web.UI.WebControls.LinkButton linkForgotPassword;
        protected global::System.Web.UI.WebControls.View viewFillFields;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator1;
        protected global::System.Web.UI.HtmlControls.HtmlTableRow rowUsername;
        protected global::System.Web.UI.WebControls.Literal LiteralUserName;
        protected global::System.Web.UI.WebControls.TextBox txtUserName;
        protected global::System.Web.UI.HtmlControls.HtmlTableRow rowEmail;
        protected global::System.Web.UI.WebControls.Literal LiteralEmailAddress;
        protected global::System.Web.UI.WebControls.TextBox txtEmail;
        protected global::System.Web.UI.HtmlControls.HtmlTableRow rowUsernameOrEmail;
        protected global::System.Web.UI.WebControls.Literal LiteralUserNameOrEmail;
        protected global::System.Web.UI.WebControls.TextBox txtUsernameOrEmail;
        protected global::System.Web.UI.WebControls.Button btnContinue1;
        protected global::System.Web.UI.WebControls.View viewSecureQuestions;
        protected global::System.Web.UI.HtmlControls.HtmlTableRow rowQuestion1;
        protected global::System.Web.UI.WebControls.Literal Literal_SecureQuestion1Caption;
        protected global::System.Web.UI.WebControls.Literal Literal_SecureQuestion1;
        protected global::System.Web.UI.HtmlControls.HtmlTableRow rowAnswer1;
        protected global::System.Web.UI.WebControls.Literal Literal_SecureAnswer1Caption;
        protected global::System.Web.UI.WebControls.TextBox TxtSecureAnswer1;
        protected global::System.Web.UI.WebControls.CustomValidator ValidatorSecureAnswer1;
        protected global::System.Web.UI.HtmlControls.HtmlTableRow rowQuestion2;
        protected global::System.Web.UI.WebControls.Literal Literal_SecureQuestion2Caption;
        protected global::System.Web.UI.WebControls.Literal Literal_SecureQuestion2;
        protected global::System.Web.UI.HtmlControls.HtmlTableRow rowAnswer2;
        protected global::System.Web.UI.WebControls.Literal Literal_SecureAnswer2Caption;
        protected global::System.Web.UI.WebControls.TextBox TxtSecureAnswer2;
        protected global::System.Web.UI.WebControls.CustomValidator ValidatorSecureAnswer2;
        protected global::System.Web.UI.HtmlControls.HtmlTableRow rowQuestion3;
        protected global::System.Web.UI.WebControls.Literal Literal_SecureQuestion3Caption;
        protected global::System.Web.UI.WebControls.Literal Literal_SecureQuestion3;
        protected global::System.Web.UI.HtmlControls.HtmlTableRow rowAnswer3;
        protected global::System.Web.UI.WebControls.Literal Literal_SecureAnswer3Caption;
        protected global::System.Web.UI.WebControls.TextBox TxtSecureAnswer3;
        protected global::System.Web.UI.WebControls.CustomValidator ValidatorSecureAnswer3;
        protected global::System.Web.UI.WebControls.Button BtnContinue2;
        protected global::System.Web.UI.WebControls.View viewConfirmationEmail;
        protected global::System.Web.UI.WebControls.Label LblConfirmSuccess;
        protected global::System.Web.UI.WebControls.View viewConfirmationFeedback;
        protected global::System.Web.UI.WebControls.View viewSetOrGetNewPassword;
        protected global::System.Web.UI.WebControls.MultiView MultiPasswordReceive;
        protected global::System.Web.UI.WebControls.View viewReveiveViaWebPart;
        protected global::System.Web.UI.WebControls.Label LiteralPasswordReceiveViaWebPart;
        protected global::System.Web.UI.WebControls.View viewReveiveViaEmail;
        protected global::System.Web.UI.WebControls.Label LiteralPasswordReceiveViaEmail;
        protected global::System.Web.UI.WebControls.View viewManuallyPasswordSet;
        protected global::System.Web.UI.WebControls.Literal LiteralNewPasword;
        protected global::System.Web.UI.WebControls.TextBox txtNewPassword;
        protected global::System.Web.UI.WebControls.Literal LiteralNewPasswordConfirm;
        protected global::System.Web.UI.WebControls.TextBox txtNewPassword2;
        protected global::System.Web.UI.WebControls.Button btnSave;
        protected global::System.Web.UI.WebControls.View viewSuccessMessage;
        protected global::System.Web.UI.WebControls.Label lblSuccess;
    }
}
