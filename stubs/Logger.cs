/*
 * Stand-in for Enterprise Library Logging's Logger, which is not served:
 * writes each entry to the program's trace listeners.
 */
using System.Diagnostics;

namespace Microsoft.Practices.EnterpriseLibrary.Logging
{
    public static class Logger
    {
        public static void Write(object _message)
        {
            Trace.WriteLine(_message);
        }
    }
}
