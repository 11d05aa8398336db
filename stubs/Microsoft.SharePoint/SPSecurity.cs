// Stand-in for SharePoint's server object model: elevation, exceptions and SharePoint's own
// resource strings. Code "run elevated" runs directly under the site's own process identity.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Microsoft.SharePoint
{
    public static partial class SPSecurity
    {
        public delegate void CodeToRunElevated();

        [ThreadStatic]
        private static bool? _catchAccessDeniedException;

        /// <summary>Runs the code directly: the stand-in has no lower-privileged account to leave.</summary>
        public static void RunWithElevatedPrivileges(CodeToRunElevated secureCode)
        {
            secureCode();
        }

        /// <summary>Per thread; true unless switched off.</summary>
        public static bool CatchAccessDeniedException
        {
            get { return _catchAccessDeniedException ?? true; }
            set { _catchAccessDeniedException = value; }
        }
    }

    public partial class SPException : Exception
    {
        public SPException()
        {
        }

        public SPException(string message)
            : base(message)
        {
        }

        public SPException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    public static partial class SPResource
    {
        /// <summary>The texts of the keys the product uses; other keys are used as their own text.</summary>
        private static readonly Dictionary<string, string> Texts = new Dictionary<string, string>
        {
            { "MissingRequiredField", "You must specify a value for this required field." },
            { "TooManyIndexedFieldsFromFldEdit", "This column cannot be indexed: a list can have at most {0} indexed columns." },
            { "PrependIdFormat", "{0}: {1}" },
            { "LookupFieldNoneOption", "(None)" }
        };

        public static string GetString(string strName, params object[] values)
        {
            string text;
            if (!Texts.TryGetValue(strName, out text))
            {
                text = strName;
            }
            return values == null || values.Length == 0 ? text : string.Format(CultureInfo.CurrentCulture, text, values);
        }
    }
}
