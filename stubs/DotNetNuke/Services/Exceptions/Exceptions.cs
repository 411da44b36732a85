// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
using System;
using System.Diagnostics;

namespace DotNetNuke.Services.Exceptions
{
    public static class Exceptions
    {
        /// <summary>Writes the exception to the trace (the site's event log stands here).</summary>
        public static void LogException(Exception exc)
        {
            Trace.TraceError("Exception: " + exc);
        }
    }
}
