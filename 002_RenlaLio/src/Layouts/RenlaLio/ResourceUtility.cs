/*
 * Looks up localised strings in the "wss" global resource file for the current UI culture and
 * fills in "%1", "%2" and similar placeholders with the given arguments.
 */
namespace RenlaLio.Layouts.RenlaLio
{
    using System;
    using System.Globalization;
    using System.Web;

    public class ResourceUtility
    {
        public static string GetResourceString(string strId)
        {
            return GetResourceString(strId, new object[0]);
        }

        public static string GetResourceString(string strId, params object[] values)
        {
            // A missing resource gives null, and SubstituteArgumentValues passes that null through
            // unchanged.
            string text = HttpContext.GetGlobalResourceObject("wss", strId, CultureInfo.CurrentUICulture) as string;
            return SubstituteArgumentValues(text, values);
        }

        /// <summary>
        /// Placeholder %n takes values[n-1], so "%1 of %2" with (3, 5) gives "3 of 5". A
        /// placeholder with no matching argument stays in the text.
        /// </summary>
        internal static string SubstituteArgumentValues(string format, params object[] values)
        {
            // From the last argument down, so "%1" does not also replace the start of "%10".
            for (int i = values.Length - 1; format != null && i >= 0; i--)
            {
                string substring = "%" + (i + 1).ToString(CultureInfo.InvariantCulture);
                format = format.Replace(substring, Convert.ToString(values[i]));
            }
            return format;
        }
    }
}
