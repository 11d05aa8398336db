/*
 * Runs a delegate in a try block, logs any exception's message and stack trace to the local
 * SharePoint diagnostics trace, then passes the exception to a catch delegate. The trace category
 * is named after the product attribute of the assembly declaring the delegate's method, or else
 * that assembly's simple name. Callers choose whether to rethrow or ignore.
 */
using System;
using System.Reflection;
using Microsoft.SharePoint.Administration;

namespace RenlaLio.Layouts.RenlaLio
{
    public static class TryCatch
    {
        public delegate void RunCode();
        public delegate void CatchCode(Exception e);

        private static string GetAssemblyProductAttribute(Assembly assembly)
        {
            string assemblyName = "";
            object[] productAttribute = assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false);
            if (productAttribute.Length > 0)
            {
                return ((AssemblyProductAttribute)productAttribute[0]).Product;
            }

            string fullName = assembly.FullName;
            if (!string.IsNullOrEmpty(fullName))
            {
                assemblyName = fullName.Split(',')[0];
            }
            return assemblyName;
        }

        public static void Run(RunCode runCode)
        {
            Run(runCode, ThrowException);
        }

        public static void Run(RunCode runCode, CatchCode catchCode)
        {
            try
            {
                runCode();
            }
            catch (Exception e)
            {
                // The trace is written before catchCode runs, so it is kept even when catchCode
                // rethrows.
                SPDiagnosticsService.Local.WriteTrace(0, new SPDiagnosticsCategory(GetAssemblyProductAttribute(runCode.Method.ReflectedType.Assembly), TraceSeverity.Monitorable, EventSeverity.ErrorCritical), TraceSeverity.High, e.Message + e.StackTrace);

                catchCode(e);
            }
        }

        public static void RunWithoutException(RunCode runCode)
        {
            Run(runCode, (e) => { });
        }

        public static void ThrowException(Exception e)
        {
            throw e;
        }
    }
}
