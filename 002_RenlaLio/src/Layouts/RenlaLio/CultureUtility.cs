/*
 * Resolves SharePoint regional settings, from an explicit web or else the current request context,
 * and turns them into a NumberFormatInfo or a DateOptions object. The parameterless and overloaded
 * helpers all pass through the most specific overload, so a null web falls back to
 * SPContext.Current, and a missing context yields null settings. DateOptions receives its values
 * as invariant-culture strings, and the time zone is passed as the current offset from UTC.
 */
using System;
using System.Globalization;

using System.Security;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using System.DirectoryServices;
using System.Security.Principal;
using System.DirectoryServices.AccountManagement;

namespace RenlaLio.Layouts.RenlaLio
{
    public static class CultureUtility
    {
        /// <summary>
        /// Gets the current number format info of current web.
        /// </summary>
        public static NumberFormatInfo GetCurrentNumberFormatInfo()
        {
            // Passing null makes GetCurrentRegionalSettings fall back to the settings of the
            // current request context.
            return GetCurrentNumberFormatInfo(null);
        }

        public static NumberFormatInfo GetCurrentNumberFormatInfo(SPWeb web)
        {
            var settings = GetCurrentRegionalSettings(web);
            if (settings == null)
            {
                // No web and no request context, so there is no locale to build a number format
                // from.
                return null;
            }

            // LocaleId is a Windows LCID, for example 1033, which CultureInfo.GetCultureInfo maps
            // to a cached, read-only culture.
            var culture = CultureInfo.GetCultureInfo((int)settings.LocaleId);
            return culture.NumberFormat;
        }

        /// <summary>
        /// Gets the current region settings.
        /// </summary>
        public static SPRegionalSettings GetCurrentRegionalSettings()
        {
            var spContext = SPContext.Current;
            if (spContext != null)
            {
                return spContext.RegionalSettings;
            }
            return null;
        }

        /// <summary>
        /// Gets the regional settings of the given web, or of the current context.
        /// </summary>
        public static SPRegionalSettings GetCurrentRegionalSettings(SPWeb web)
        {
            if (web != null)
            {
                return web.RegionalSettings;
            }
            return GetCurrentRegionalSettings();
        }

        public static DateOptions GetDateOptionsFromRegionalSettings(SPRegionalSettings regionalSettings)
        {
            // No selected date is passed; the string overload then takes the work days and
            // calendar type from the settings themselves.
            return GetDateOptionsFromRegionalSettings(regionalSettings, (string)null);
        }

        public static DateOptions GetDateOptionsFromRegionalSettings(SPRegionalSettings regionalSettings, SPCalendarType calendarType)
        {
            // WorkDays is written in base 2, so a mask of 62 becomes the string 111110; the
            // caller's calendar type replaces the site's own.
            return GetDateOptionsFromRegionalSettings(regionalSettings, null, Convert.ToString(regionalSettings.WorkDays, 2), calendarType);
        }

        public static DateOptions GetDateOptionsFromRegionalSettings(SPRegionalSettings regionalSettings, string selectedDate)
        {
            return GetDateOptionsFromRegionalSettings(regionalSettings, selectedDate, Convert.ToString(regionalSettings.WorkDays, 2), (SPCalendarType)regionalSettings.CalendarType);
        }

        public static DateOptions GetDateOptionsFromRegionalSettings(SPRegionalSettings regionalSettings, string selectedDate, string workDays, SPCalendarType calendarType)
        {
            // A negative FirstDayOfWeek or time zone ID is sent as null, and the offset is sent as
            // TimeSpan text, for example -05:00:00.
            return new DateOptions(regionalSettings.LocaleId.ToString(CultureInfo.InvariantCulture), calendarType, workDays, regionalSettings.FirstDayOfWeek >= 0 ? regionalSettings.FirstDayOfWeek.ToString(CultureInfo.InvariantCulture) : null, regionalSettings.AdjustHijriDays.ToString(CultureInfo.InvariantCulture), regionalSettings.TimeZone.ID >= 0 ? GetTimeSpanFromTimeZone(regionalSettings.TimeZone).ToString() : null, selectedDate);
        }

        private static System.TimeSpan GetTimeSpanFromTimeZone(SPTimeZone timeZone)
        {
            DateTime utcNow = System.DateTime.UtcNow;
            // The offset is measured at the current instant, so it reflects any daylight saving in
            // effect now; for example, local 14:00 against UTC 12:00 gives 02:00:00.
            return timeZone.UTCToLocalTime(utcNow).Subtract(utcNow);
        }
    }
}
