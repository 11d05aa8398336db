/*
 * Code-behind for a layouts page that anonymous users may open; it hosts PasswordResetWebPart as
 * PasswordReset1 and fills the title and header literals from Jaldevex_PasswordReset when the page
 * loads.
 */
using System;
using System.Web.UI.WebControls;
using System.Web;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;

namespace RenlaLio.Layouts.RenlaLio
{
    public class PasswordReset : UnsecuredLayoutsPageBase
    {
        protected Literal LiteralPageTitle;
        protected Literal LiteralPageHeader;
        protected global::RenlaLio.RenlaLio.PasswordResetWebPart PasswordReset1;

        protected override bool AllowAnonymousAccess
        {
             // Returning true lets the page serve users who are not signed in.
             get  { return true; }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            LiteralPageTitle.Text = Jaldevex_PasswordReset.Text_PasswordReset_PageTitle;
            LiteralPageHeader.Text = Jaldevex_PasswordReset.Text_PasswordReset_PageHeader;
        }


    }

}
