<%@ Assembly Name="RenlaLio" %>
<%@ Control Language="C#" AutoEventWireup="true" Inherits="RenlaLio.RenlaLio.RenlaLioUserControl" %>
<asp:Literal ID="LicenseStatus" runat="server" />
<input type="hidden" id="lblLicenseCheck" runat="server" />
<div class="pr-control">
    <asp:Label ID="lblFailure" runat="server" CssClass="pr-failure" Visible="false" />
    <%-- The expired-link message posts back with __doPostBack, which SharePoint's pages always have. --%>
    <% Page.ClientScript.GetPostBackEventReference(this, ""); %>
    <asp:MultiView ID="multiView" runat="server">
        <asp:View ID="viewForgotPasswordLink" runat="server">
            <asp:LinkButton ID="linkForgotPassword" runat="server" CausesValidation="false" OnClick="linkForgotPassword_Click" />
        </asp:View>
        <asp:View ID="viewFillFields" runat="server">
            <table class="pr-table">
                <tr id="rowUsername" runat="server">
                    <td class="pr-label"><asp:Literal ID="LiteralUserName" runat="server" /></td>
                    <td>
                        <asp:TextBox ID="txtUserName" runat="server" CssClass="pr-input" />
                        <asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="txtUserName" Display="Dynamic" CssClass="pr-failure" Text="*" ErrorMessage="You must specify a Username." />
                    </td>
                </tr>
                <tr id="rowEmail" runat="server">
                    <td class="pr-label"><asp:Literal ID="LiteralEmailAddress" runat="server" /></td>
                    <td><asp:TextBox ID="txtEmail" runat="server" CssClass="pr-input" /></td>
                </tr>
                <tr id="rowUsernameOrEmail" runat="server">
                    <td class="pr-label"><asp:Literal ID="LiteralUserNameOrEmail" runat="server" /></td>
                    <td><asp:TextBox ID="txtUsernameOrEmail" runat="server" CssClass="pr-input" /></td>
                </tr>
                <tr>
                    <td></td>
                    <td><asp:Button ID="btnContinue1" runat="server" Text="Continue" OnClick="Continue_Click" /></td>
                </tr>
            </table>
        </asp:View>
        <asp:View ID="viewSecureQuestions" runat="server">
            <table class="pr-table">
                <tr id="rowQuestion1" runat="server">
                    <td class="pr-label"><asp:Literal ID="Literal_SecureQuestion1Caption" runat="server" /></td>
                    <td><asp:Literal ID="Literal_SecureQuestion1" runat="server" /></td>
                </tr>
                <tr id="rowAnswer1" runat="server">
                    <td class="pr-label"><asp:Literal ID="Literal_SecureAnswer1Caption" runat="server" /></td>
                    <td>
                        <asp:TextBox ID="TxtSecureAnswer1" runat="server" CssClass="pr-input" />
                        <asp:CustomValidator ID="ValidatorSecureAnswer1" runat="server" Display="Dynamic" CssClass="pr-failure" />
                    </td>
                </tr>
                <tr id="rowQuestion2" runat="server">
                    <td class="pr-label"><asp:Literal ID="Literal_SecureQuestion2Caption" runat="server" /></td>
                    <td><asp:Literal ID="Literal_SecureQuestion2" runat="server" /></td>
                </tr>
                <tr id="rowAnswer2" runat="server">
                    <td class="pr-label"><asp:Literal ID="Literal_SecureAnswer2Caption" runat="server" /></td>
                    <td>
                        <asp:TextBox ID="TxtSecureAnswer2" runat="server" CssClass="pr-input" />
                        <asp:CustomValidator ID="ValidatorSecureAnswer2" runat="server" Display="Dynamic" CssClass="pr-failure" />
                    </td>
                </tr>
                <tr id="rowQuestion3" runat="server">
                    <td class="pr-label"><asp:Literal ID="Literal_SecureQuestion3Caption" runat="server" /></td>
                    <td><asp:Literal ID="Literal_SecureQuestion3" runat="server" /></td>
                </tr>
                <tr id="rowAnswer3" runat="server">
                    <td class="pr-label"><asp:Literal ID="Literal_SecureAnswer3Caption" runat="server" /></td>
                    <td>
                        <asp:TextBox ID="TxtSecureAnswer3" runat="server" CssClass="pr-input" />
                        <asp:CustomValidator ID="ValidatorSecureAnswer3" runat="server" Display="Dynamic" CssClass="pr-failure" />
                    </td>
                </tr>
                <tr>
                    <td></td>
                    <td><asp:Button ID="BtnContinue2" runat="server" OnClick="Continue_Click" /></td>
                </tr>
            </table>
        </asp:View>
        <asp:View ID="viewConfirmationEmail" runat="server">
            <asp:Label ID="LblConfirmSuccess" runat="server" CssClass="pr-message" Visible="false" />
        </asp:View>
        <asp:View ID="viewConfirmationFeedback" runat="server">
        </asp:View>
        <asp:View ID="viewSetOrGetNewPassword" runat="server">
            <asp:MultiView ID="MultiPasswordReceive" runat="server">
                <asp:View ID="viewReveiveViaWebPart" runat="server">
                    <asp:Label ID="LiteralPasswordReceiveViaWebPart" runat="server" CssClass="pr-message" />
                </asp:View>
                <asp:View ID="viewReveiveViaEmail" runat="server">
                    <asp:Label ID="LiteralPasswordReceiveViaEmail" runat="server" CssClass="pr-message" Visible="false" />
                </asp:View>
                <asp:View ID="viewManuallyPasswordSet" runat="server">
                    <table class="pr-table">
                        <tr>
                            <td class="pr-label"><asp:Literal ID="LiteralNewPasword" runat="server" /></td>
                            <td><asp:TextBox ID="txtNewPassword" runat="server" TextMode="Password" CssClass="pr-input" /></td>
                        </tr>
                        <tr>
                            <td class="pr-label"><asp:Literal ID="LiteralNewPasswordConfirm" runat="server" /></td>
                            <td><asp:TextBox ID="txtNewPassword2" runat="server" TextMode="Password" CssClass="pr-input" /></td>
                        </tr>
                        <tr>
                            <td></td>
                            <td><asp:Button ID="btnSave" runat="server" OnClick="Continue_Click" /></td>
                        </tr>
                    </table>
                </asp:View>
            </asp:MultiView>
        </asp:View>
        <asp:View ID="viewSuccessMessage" runat="server">
            <asp:Label ID="lblSuccess" runat="server" CssClass="pr-message" />
        </asp:View>
    </asp:MultiView>
</div>
