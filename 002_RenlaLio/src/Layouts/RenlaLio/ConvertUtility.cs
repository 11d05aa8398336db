/*
 * Converts between numbers, dates, GUID text and the strings users see or type. The double and
 * percent conversions take an optional SPWeb, which selects the number format through
 * CultureUtility; the overloads without one pass null. Percent text ends in '%' and stands for a
 * fraction, so parsing divides by 100 and formatting multiplies by 100. Integer conversions use
 * the invariant culture. The Try and default-value methods turn parse failures into false or a
 * fallback value instead of throwing.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;

namespace RenlaLio.Layouts.RenlaLio
{
    public static class ConvertUtility
    {
        /// <summary>
        /// Client can change the number as a double (e.g., 1/7 is 0.142857142857143), 
        /// or a percentage (e.g., 1/7 is 14.2857142857143%). 
        /// </summary>
        public static double ConvertClientTextToDouble( string text )
        {
            return ConvertClientTextToDouble( null, text );
        }

        /// <summary>
        /// Client can change the number as a double (e.g., 1/7 is 0.142857142857143), 
        /// or a percentage (e.g., 1/7 is 14.2857142857143%). 
        /// </summary>
        public static double ConvertClientTextToDouble( SPWeb web, string text )
        {
            // Percent handling is chosen from the text itself: '25%' parses as 0.25, while '25'
            // parses as 25.
            return ConvertClientTextToDouble( web, text, IsInPercentageFormat( text ) );
        }

        /// <summary>
        /// Client can change the number as a double (e.g., 1/7 is 0.142857142857143), 
        /// or a percentage (e.g., 1/7 is 14.2857142857143%). 
        /// </summary>
        public static double ConvertClientTextToDouble( string text, bool percentage )
        {
            return ConvertClientTextToDouble( null, text, percentage );
        }

        /// <summary>
        /// Client can change the number as a double (e.g., 1/7 is 0.142857142857143), 
        /// or a percentage (e.g., 1/7 is 14.2857142857143%). 
        /// </summary>
        public static double ConvertClientTextToDouble( SPWeb web, string text, bool percentage )
        {
            // Remove % sign if required.

            if (percentage && !string.IsNullOrEmpty( text ) && text.EndsWith( "%", StringComparison.Ordinal ))
            {
                // Only one trailing '%' is removed; when percentage is false, a '%' is left in the
                // text and double.Parse throws.
                text = text.Substring( 0, text.Length - 1 );
            }

            // double.Parse throws on null, empty or malformed text; callers that must not throw
            // use TryConvertClientTextToDouble.
            double val = double.Parse( text, CultureUtility.GetCurrentNumberFormatInfo( web ) );

            if (percentage)
            {
                // Example: '14.5%' in a culture that uses '.' as the decimal separator becomes
                // 14.5 and then 0.145.
                val = val / 100;
            }

            return val;
        }

        public static string ConvertDoubleToClientText( double value )
        {
            return ConvertDoubleToClientText(null, value);
        }

        public static string ConvertDoubleToClientText( SPWeb web, double value )
        {
            return value.ToString( CultureUtility.GetCurrentNumberFormatInfo( web ) );
        }

        public static string ConvertDoubleToClientText( double value, string format )
        {
            return ConvertDoubleToClientText(null, value, format);
        }

        public static string ConvertDoubleToClientText( SPWeb web, double value, string format )
        {
            var format_info = CultureUtility.GetCurrentNumberFormatInfo( web );
            // A null or empty format falls back to the culture's default formatting instead of
            // passing an empty format string.
            return string.IsNullOrEmpty( format ) ? value.ToString( format_info ) : value.ToString( format, format_info );
        }

        public static string ConvertIntegerToString( int value )
        {
            return value.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        public static string ConvertPercentToClientText( double value )
        {
            return ConvertPercentToClientText(null, value);
        }

        public static string ConvertPercentToClientText( SPWeb web, double value )
        {
            // Example: 0.25 becomes 25, formatted for the web's culture; no '%' sign is added.
            return ConvertDoubleToClientText( web, value * 100 );
        }

        public static double ConvertPercentToDouble( string percentText )
        {
            return ConvertPercentToDouble(null, percentText);
        }

        public static double ConvertPercentToDouble( SPWeb web, string percentText )
        {
            // Always parses as a percentage, so the text may end in '%' or not: both '50' and
            // '50%' give 0.5.
            return ConvertClientTextToDouble( web, percentText, true );
        }

        public static int ConvertStringToInteger( string value, int defValue )
        {
            int result;

            // NumberStyles.Number accepts surrounding whitespace, a sign and group separators, so
            // '1,234' gives 1234; empty, overflowing or malformed text returns defValue.
            if (!string.IsNullOrEmpty(value) && int.TryParse( value,
                System.Globalization.NumberStyles.Number,
                System.Globalization.CultureInfo.InvariantCulture,
                out result ))
            {
                return result;
            }

            return defValue;
        }

        public static DateTime ConvertToDateTime( object datetime, DateTime defValue )
        {
            DateTime result;

            // Falls back to defValue whenever TryDateTimeParse fails, for example on null or
            // unparseable input.
            if (!TryDateTimeParse( datetime, out result ))
            {
                result = defValue;
            }

            return result;
        }

        public static bool IsGuid( string strId )
        {
            if (string.IsNullOrEmpty(strId))
            {
                return false;
            }

            strId = strId.Trim();

            // Every accepted form has at least 32 hex digits, so shorter trimmed text is rejected
            // before any regex runs.
            if (strId.Length < 32)
            {
                return false;
            }

            if (strId.Contains("x") || strId.Contains("X"))
            {
                // Spaces are dropped only for the hex-initializer form, so spaces after its commas
                // still match.
                strId = strId.Replace(" ", "");
                // Matches the hex-initializer form: an outer brace, 0x-prefixed groups of 8, 4 and
                // 4 hex digits, then an inner brace holding eight 0x-prefixed two-digit bytes.
                return Regex.IsMatch(strId,
                    @"^\{0[x|X][a-fA-F\d]{8}" + // Data1
                        @",(0[x|X][a-fA-F\d]{4}," + // Data2
                        @"){2}" + // Data3
                        @"\{" + // Start 
                        @"(0[x|X][a-fA-F\d]{2},){7}" + // Data 4
                        @"0[x|X][a-fA-F\d]{2}" + // Data4
                        @"\}" + // End
                    @"\}$", RegexOptions.Compiled);
            }

            // Accepts 8-4-4-4-12 digits bare, in parentheses or in braces, or 32 digits with no
            // dashes; the anchors require the whole string to match.
            return Regex.IsMatch(strId,
                @"^([a-fA-F\d]{8}-([a-fA-F\d]{4}-){3}[a-fA-F\d]{12}" + // 32 digits with dashes (********-****-****-****-************)
                    @"|" +
                    @"\([a-fA-F\d]{8}-([a-fA-F\d]{4}-){3}[a-fA-F\d]{12}\)" + // 32 digits with dashes and brackets ((********-****-****-****-************))
                    @"|" +
                    @"\{[a-fA-F\d]{8}-([a-fA-F\d]{4}-){3}[a-fA-F\d]{12}\}" + // 32 digits with dashes and braces
                    @"|" +
                    @"[a-fA-F\d]{32}" + // 32 digits (********************************)
                @")$", RegexOptions.Compiled);
        }

        public static bool IsInPercentageFormat( string text )
        {
            // Ordinal check on the very last character, so a trailing space makes the text count
            // as not percent.
            return !string.IsNullOrEmpty( text ) && text.EndsWith( "%", StringComparison.Ordinal );
        }
        
        /// <summary>
        /// Parses the string value as the client expects it.
        /// </summary>
        public static bool TryConvertClientTextToDouble( string text, out double val )
        {
            return TryConvertClientTextToDouble( null, text, out val );
        }

        /// <summary>
        /// Parses the string value as the client expects it.
        /// </summary>
        public static bool TryConvertClientTextToDouble( SPWeb web, string text, out double val )
        {
            // NaN marks failure: it stays NaN if parsing throws, and text that parses to NaN
            // itself also yields false.
            val = double.NaN;

            try
            {
                val = ConvertClientTextToDouble( web, text );
            }
            catch 
            {}

            return !double.IsNaN( val );
        }

        public static bool TryDateTimeParse( object datetime, out DateTime value )
        {
            bool result = false;
            // MinValue is what callers get whenever false is returned, including for null input.
            value = DateTime.MinValue;
            if (null != datetime)
            {
                // DateTime
                if (datetime is DateTime)
                {
                    value = (DateTime)datetime;
                    return true;
                }
                else if (datetime is DateTime?)
                {
                    DateTime? valueNullable = ( datetime as DateTime? );
                    if (valueNullable.HasValue)
                    {
                        value = valueNullable.Value;
                        result = true;
                    }
                    
                    return result;
                }
                else
                {
                    // The prefix is stripped only when it starts the text.
                    string prefix = "datetime;#";
                    string text = datetime.ToString();
                    if (!string.IsNullOrEmpty(text) && text.IndexOf( prefix ) == 0)
                    {
                        text = text.Substring( prefix.Length );
                    }

                    try
                    {
                        // The SharePoint XML date-time format is tried first; an exception from it
                        // only moves on to the fallback below.
                        value = Microsoft.SharePoint.Utilities.SPUtility.CreateSystemDateTimeFromXmlDataDateTimeFormat( text );
                        result = true;
                    }
                    catch
                    {
                    }

                    if (!result)
                    {
                        // The fallback uses the current thread culture; if it also fails, TryParse
                        // leaves value at DateTime.MinValue.
                        if (DateTime.TryParse( text, out value ))
                        {
                            result = true;
                        }
                    }

                    return result;
                }
            }
            return result;
        }
    }
}
