/*
 * Supplies the token-to-value table used to fill password-reset messages and emails. BuildKeys
 * maps $USERNAME$, $USEREMAIL$, $TODAY$, $CONFIRMLINK$ and $NEWPASSWORD$ to the values set on the
 * instance, and formats today's date with the web's settings. Callers set the properties before
 * building keys; unset ones map to empty strings.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;

namespace RenlaLio.RenlaLio
{
    using global::RenlaLio.Layouts.RenlaLio;

    class TemplateKeysImpl : CommonTemplateKey
    {


        private string _confirmLink;
        private string _newPassword;
        private string _userEmail;
        private string _userName;

        /// <summary>
        /// Has no web; GetKeysString uses this form only to list the tokens.
        /// </summary>
        public TemplateKeysImpl()
        {
            this._userName = "";
            this._userEmail = "";
            this._confirmLink = "";
            this._newPassword = "";
        }

        /// <summary>
        /// Passes the web to the base class; BuildKeys reads it back through Web to format $TODAY$.
        /// </summary>
        public TemplateKeysImpl(SPWeb web)
            : base(web)
        {
            this._userName = "";
            this._userEmail = "";
            this._confirmLink = "";
            this._newPassword = "";
        }

        public override Dictionary<string, string> BuildKeys()
        {
            SPWeb web = this.Web;
            string userDisplayName = AccountManager.GetUserLoginDisplayName();

            // Values are read at call time, so properties changed afterwards need a new BuildKeys
            // call; $TODAY$ is DateTime.Today in SPDateFormat.DateTime form.
            return new Dictionary<string, string>
			{
				{ "$USERNAME$", this.UserName },
				{ "$USEREMAIL$", this.UserEmail },
				{ "$TODAY$", SPUtility.FormatDate(web, DateTime.Today, SPDateFormat.DateTime) },
				{ "$CONFIRMLINK$", this.ConfirmationLink },
				{ "$NEWPASSWORD$", this.NewPassword }
			};
        }

        /// <summary>
        /// Lists the tokens from a blank instance through the base ToDisplayString.
        /// </summary>
        public static string GetKeysString()
        {
            TemplateKeysImpl keys = new TemplateKeysImpl();
            return keys.ToDisplayString();
        }

        #region Properties

        public string ConfirmationLink
        {
            get
            {
                return this._confirmLink;
            }
            set
            {
                this._confirmLink = value;
            }
        }

        public string NewPassword
        {
            get
            {
                return this._newPassword;
            }
            set
            {
                this._newPassword = value;
            }
        }


        public string UserEmail
        {
            get
            {
                return this._userEmail;
            }
            set
            {
                this._userEmail = value;
            }
        }

        public string UserName
        {
            get
            {
                return this._userName;
            }
            set
            {
                this._userName = value;
            }
        }
        #endregion
    }
}
