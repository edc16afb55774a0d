// Stands in for Log.Logger, the product's logging library, which is not in the tree: only the
// methods AccessDbDataConnection calls. Messages go to the trace, under their level.
using System.Diagnostics;

namespace Log
{
    public static class Logger
    {
        public static void WriteLine(string message)
        {
            Trace.WriteLine(message, "Error");
        }

        public static void WriteLineInfo(string message)
        {
            Trace.WriteLine(message, "Info");
        }

        public static void WriteLineVerbose(string message)
        {
            Trace.WriteLine(message, "Verbose");
        }
    }
}
