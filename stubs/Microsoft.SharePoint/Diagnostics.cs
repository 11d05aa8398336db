// Stand-in for SharePoint's server object model: the unified logging service. Traces go to
// System.Diagnostics.Trace and to the process's standard error instead of the ULS log files.
using System;
using System.Diagnostics;
using System.Globalization;

namespace Microsoft.SharePoint.Administration
{
    public partial class SPDiagnosticsService
    {
        private static readonly SPDiagnosticsService LocalService = new SPDiagnosticsService();

        public static SPDiagnosticsService Local
        {
            get { return LocalService; }
        }

        public void WriteTrace(uint id, SPDiagnosticsCategory category, TraceSeverity severity, string output, params object[] data)
        {
            string message = data == null || data.Length == 0 ? output : string.Format(CultureInfo.InvariantCulture, output, data);
            string line = string.Format(CultureInfo.InvariantCulture, "{0:u} {1} {2} {3}: {4}", DateTime.Now, category.Name, severity, id, message);
            Console.Error.WriteLine(line);
            try
            {
                Trace.WriteLine(line);
            }
            catch (NullReferenceException)
            {
                // Mono reads the trace settings through the web configuration, which fails in a
                // process that is not a hosted site but has an HttpContext of its own making.
            }
        }
    }

    public partial class SPDiagnosticsCategory
    {
        public SPDiagnosticsCategory(string name, TraceSeverity traceDefault, EventSeverity eventDefault)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public enum TraceSeverity
    {
        Monitorable = 15,
        High = 20
    }

    public enum EventSeverity
    {
        ErrorCritical = 30
    }
}
