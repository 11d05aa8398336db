// Stand-in for SharePoint's server object model: Microsoft.SharePoint.Utilities (URL, HTML and
// date helpers of the SharePoint host).
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Web;
using System.Web.UI;

namespace Microsoft.SharePoint.Utilities
{
    public static partial class SPUtility
    {
        /// <summary>Shows a UTC date in the web's time zone and locale.</summary>
        public static string FormatDate(SPWeb web, DateTime date, SPDateFormat format)
        {
            DateTime local = web.RegionalSettings.TimeZone.UTCToLocalTime(date);
            string pattern = format == SPDateFormat.DateOnly ? "d" : format == SPDateFormat.TimeOnly ? "t" : "g";
            return local.ToString(pattern, web.Locale);
        }

        /// <summary>Redirects and ends the response.</summary>
        public static bool Redirect(string url, SPRedirectFlags flags, HttpContext context)
        {
            context.Response.Redirect(url, true);
            return true;
        }

        /// <summary>Reads SharePoint's XML date format ("2010-01-31T13:45:00Z") as the time it names, without a zone shift.</summary>
        public static DateTime CreateSystemDateTimeFromXmlDataDateTimeFormat(string strDT)
        {
            DateTime result = DateTime.Parse(strDT, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
            return DateTime.SpecifyKind(result, DateTimeKind.Unspecified);
        }

        /// <summary>Only a single-value lookup to a list of its own web can enforce a relationship.</summary>
        public static bool DoesFieldSupportIsRelationship(SPFieldLookup field)
        {
            return field.ParentList != null && !field.AllowMultipleValues && field.LookupWebId == field.ParentList.ParentWeb.ID;
        }

        /// <summary>The icon of the web's template (every web here is a team site) and the template name.</summary>
        public static Pair MapWebToIcon(SPWeb web)
        {
            return new Pair("SharePointFoundation16.png", "STS");
        }

        /// <summary>The icon file name for a document, by its extension ("icdocx.gif"); "icgen.gif" without one.</summary>
        public static string MapToIcon(SPWeb web, string fileName, string progId)
        {
            string extension = Path.GetExtension(fileName ?? string.Empty).TrimStart('.').ToLowerInvariant();
            return extension.Length == 0 ? "icgen.gif" : "ic" + extension + ".gif";
        }
    }

    public static partial class SPUrlUtility
    {
        public static string CombineUrl(string baseUrlPath, string additionalNodes)
        {
            return baseUrlPath.TrimEnd('/') + "/" + additionalNodes.TrimStart('/');
        }
    }

    public static partial class SPHttpUtility
    {
        /// <summary>Escapes every character but ASCII letters and digits as %XX of its UTF-8 bytes.</summary>
        public static string UrlKeyValueEncode(string keyOrValueToEncode)
        {
            if (keyOrValueToEncode == null)
            {
                return null;
            }
            StringBuilder result = new StringBuilder();
            foreach (char c in keyOrValueToEncode)
            {
                if (c < 128 && char.IsLetterOrDigit(c))
                {
                    result.Append(c);
                }
                else
                {
                    foreach (byte b in Encoding.UTF8.GetBytes(c.ToString()))
                    {
                        result.AppendFormat(CultureInfo.InvariantCulture, "%{0:X2}", b);
                    }
                }
            }
            return result.ToString();
        }

        public static string UrlKeyValueEncode(Guid keyOrValueToEncode)
        {
            return UrlKeyValueEncode(keyOrValueToEncode.ToString("B").ToUpperInvariant());
        }
    }

    [Flags]
    public enum SPRedirectFlags
    {
        None = 0
    }

    public enum SPDateFormat
    {
        DateOnly = 0,
        DateTime = 1,
        TimeOnly = 2
    }

    public partial class DateOptions
    {
        public DateOptions(string lcid, SPCalendarType calendarType, string workWeek, string firstDayOfWeek, string hijriAdjustment, string timeZoneSpan, string selectedDate)
        {
            Lcid = lcid;
            CalendarType = calendarType;
            WorkWeek = workWeek;
            FirstDayOfWeek = firstDayOfWeek;
            HijriAdjustment = hijriAdjustment;
            TimeZoneSpan = timeZoneSpan;
            SelectedDate = selectedDate;
        }

        public string Lcid { get; private set; }

        public SPCalendarType CalendarType { get; private set; }

        public string WorkWeek { get; private set; }

        public string FirstDayOfWeek { get; private set; }

        public string HijriAdjustment { get; private set; }

        public string TimeZoneSpan { get; private set; }

        public string SelectedDate { get; private set; }
    }
}
