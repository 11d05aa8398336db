/*
 * Wraps SharePoint's elevated-privilege execution so that access-denied failures reach the caller
 * as UnauthorizedAccessException. The web and list overloads reopen their site, web and list by ID
 * inside the elevated block and pass the reopened objects to the caller's delegate. Every path
 * goes through RunWithoutAccessDenied, which turns off SPSecurity.CatchAccessDeniedException for
 * the duration of the call.
 */
using System;
using Microsoft.SharePoint.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using System.Web;
using System.Web.UI;
using System.Web.Caching;
using Microsoft.SharePoint.Utilities;

namespace RenlaLio.Layouts.RenlaLio
{
    public static class SecurityUtility
    {
        public delegate void RunWithElevatedPrivilegesOnList(SPList list);
        public delegate void RunWithElevatedPrivilegesOnWeb(SPWeb web);

        public static void RunWithElevatedPrivileges(SPSecurity.CodeToRunElevated secureCode)
        {
            RunWithoutAccessDenied(delegate { SPSecurity.RunWithElevatedPrivileges(secureCode); });
        }

        public static void RunWithElevatedPrivileges(SPList list, RunWithElevatedPrivilegesOnList secureCode)
        {
            RunWithElevatedPrivileges(list.ParentWeb, delegate(SPWeb _web)
            {
                // The list is looked up again by ID in the elevated web, so the delegate works on
                // an object opened with elevated rights.
                SPList _list = _web.Lists[list.ID];
                secureCode(_list);
            });
        }

        public static void RunWithElevatedPrivileges(SPWeb web, RunWithElevatedPrivilegesOnWeb secureCode)
        {
            RunWithElevatedPrivileges(delegate
            {
                // Objects opened before elevation keep the caller's rights, so the site and web
                // are reopened by ID here; both are disposed when the delegate returns.
                using (SPSite site = new SPSite(web.Site.ID))
                {
                    using (SPWeb _web = site.OpenWeb(web.ID))
                    {
                        secureCode(_web);
                    }
                }
            });
        }


        public delegate void CatchAccessDenied(UnauthorizedAccessException e);

        public static void RunWithoutAccessDenied(SPSecurity.CodeToRunElevated secureCode)
        {
            // The previous flag value is saved and restored in finally, so it is reset even when
            // the code throws.
            bool catchAccessDeniedException = SPSecurity.CatchAccessDeniedException;
            SPSecurity.CatchAccessDeniedException = false;
            try
            {
                secureCode();
            }
            finally
            {
                SPSecurity.CatchAccessDeniedException = catchAccessDeniedException;
            }
        }

        public static void RunWithoutAccessDenied(SPSecurity.CodeToRunElevated secureCode, CatchAccessDenied catchCode)
        {
            bool catchAccessDeniedException = SPSecurity.CatchAccessDeniedException;
            SPSecurity.CatchAccessDeniedException = false;
            try
            {
                secureCode();
            }
            catch (UnauthorizedAccessException ex)
            {
                // Only UnauthorizedAccessException is handed to catchCode; other exceptions
                // propagate to the caller.
                catchCode(ex);
            }
            finally
            {
                SPSecurity.CatchAccessDeniedException = catchAccessDeniedException;
            }
        }
    }
}
