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
            string strObj = HttpContext.GetGlobalResourceObject("wss", strId, CultureInfo.CurrentUICulture) as string;
            return SubstituteArgumentValues(strObj, values);
        }

        internal static string SubstituteArgumentValues(string format, params object[] values)
        {
            for (int i = 0; i < values.Length; i++)
            {
                string substring = "%" + (i + 1).ToString(CultureInfo.InvariantCulture);
                format = format.Replace(substring, values[i].ToString());
            }
            return format;
        }
    }
}
