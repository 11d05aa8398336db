/*
 * Turns .NET values into JavaScript literal text for embedding in scripts. Serialize handles null,
 * Boolean, lists (recursively), Int32/UInt32 and DateTime directly. Any other value goes through
 * ToString and QuoteString and is wrapped in single quotes. QuoteString escapes control
 * characters, quotes, backslashes and angle brackets. It copies runs of ordinary characters in
 * bulk and returns the input unchanged when nothing needs escaping.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Text;
using System.Web;

namespace RenlaLio.Layouts.RenlaLio
{
    public class JavaScriptSerializer
    {
        public static string Serialize(object value)
        {
            string result = "";

            if (value == null)
            {
                return "null";
            }
            else if (value is Boolean)
            {
                // Boolean.ToString yields "True" or "False"; this lowercases it to the JavaScript
                // keyword.
                return ((Boolean)value).ToString() == "True" ? "true" : "false";
            }
            else if
                (
                    value is IList
                )
            {
                // Elements are serialized recursively and joined with commas, without spaces. A
                // list of 1, "a" and true gives [1,'a',true]; an empty list gives [].
                result += "[";

                IList list = (IList)value;

                for (int i = 0; i < list.Count; i++)
                {
                    object child = list[i];

                    if (0 != i)
                    {
                        result += ",";
                    }

                    result += JavaScriptSerializer.Serialize(child);
                }
                return result + "]";
            }
            else if
                (
                    value is Int32
                        ||
                    value is UInt32
                )
            {
                // Only these two integer types stay unquoted. A long 5 or a double 1.5 falls
                // through and becomes '5' or '1.5'.
                return value.ToString();
            }
            else if
                (
                    value is DateTime
                )
            {
                DateTime date = (DateTime)value;

                // The month is reduced by one because JavaScript Date months start at zero, so
                // March is written as 2. Seconds and milliseconds are dropped, and no time-zone
                // conversion is made.
                return string.Format
                                (
                                    "new Date({0},{1},{2},{3},{4})",
                                    date.Year,
                                    date.Month - 1,
                                    date.Day,
                                    date.Hour,
                                    date.Minute
                                );
            }

            // The value can no longer be null here. An empty ToString result produces ''.
            if (null != value)
            {
                string jsString = JavaScriptSerializer.JavaScriptString.QuoteString(value.ToString());

                result = string.Format("'{0}'", jsString);
            }

            return result;
        }

        public static class JavaScriptString
        {
            public static void AppendCharAsUnicode(StringBuilder builder, char c)
            {
                builder.Append(@"\u");
                builder.AppendFormat(CultureInfo.InvariantCulture, "{0:x4}", (int)c);
            }

            public static string QuoteString(string value)
            {
                // Created only when the first character that needs escaping is met.
                StringBuilder stringBuilder = null;

                if (string.IsNullOrEmpty(value))
                {
                    return string.Empty;
                }

                // startIndex and count describe the run of ordinary characters seen but not yet
                // copied to the builder.
                int startIndex = 0;
                int count = 0;

                for (int i = 0; i < value.Length; i++)
                {
                    char c = value[i];

                    // On a special character, the pending run is flushed and the run restarts
                    // after this character. The c < ' ' test also catches control characters not
                    // listed above.
                    if (
                        (c == '\r') ||
                        (c == '\t') ||
                        (c == '"') ||
                        (c == '\'') ||
                        (c == '<') ||
                        (c == '>') ||
                        (c == '\\') ||
                        (c == '\n') ||
                        (c == '\b') ||
                        (c == '\f') ||
                        (c < ' '))
                    {
                        if (stringBuilder == null)
                        {
                            stringBuilder = new StringBuilder(value.Length + 5);
                        }

                        if (count > 0)
                        {
                            stringBuilder.Append(value, startIndex, count);
                        }

                        startIndex = i + 1;
                        count = 0;
                    }

                    // Every case except default is reached only after the check above has created
                    // the builder. Default only lengthens the pending run for ordinary characters.
                    switch (c)
                    {
                        case '\t':
                            {
                                stringBuilder.Append(@"\t");
                                break;
                            }
                        case '\n':
                            {
                                stringBuilder.Append(@"\n");
                                break;
                            }
                        case '\r':
                            {
                                stringBuilder.Append(@"\r");
                                break;
                            }
                        case '\f':
                            {
                                stringBuilder.Append(@"\f");
                                break;
                            }
                        case '\b':
                            {
                                stringBuilder.Append(@"\b");
                                break;
                            }
                        // Writing these as unicode escapes keeps them from ending a single-quoted
                        // literal or forming markup inside a script block.
                        case '\'':
                        case '<':
                        case '>':
                            {
                                AppendCharAsUnicode(stringBuilder, c);
                                break;
                            }
                        case '"':
                            {
                                stringBuilder.Append("\\\"");
                                break;
                            }
                        case '\\':
                            {
                                stringBuilder.Append(@"\\");
                                break;
                            }
                        default:
                            {
                                if (c < ' ')
                                {
                                    AppendCharAsUnicode(stringBuilder, c);
                                }
                                else
                                {
                                    count++;
                                }
                                break;
                            }
                    }
                }

                // Nothing needed escaping, so the original string is returned as is.
                if (stringBuilder == null)
                {
                    return value;
                }

                if (count > 0)
                {
                    stringBuilder.Append(value, startIndex, count);
                }

                return stringBuilder.ToString();
            }

            public static string QuoteString(string value, bool addQuotes)
            {
                string quoteString = QuoteString(value);

                if (addQuotes)
                {
                    // Any double quotes inside have already been escaped as \", so the wrapped
                    // result stays a valid literal.
                    quoteString = '"' + quoteString + '"';
                }

                return quoteString;
            }
        }
    }
}
