// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
using System.Diagnostics;

namespace DotNetNuke.Services.Log.EventLog
{
    public class EventLogController
    {
        public enum EventLogType
        {
            HOST_ALERT
        }

        /// <summary>Writes the entry to the trace (the site's event log stands here).</summary>
        public void AddLog(string propertyName, string propertyValue, EventLogType logType)
        {
            Trace.TraceInformation(logType + ": " + propertyName + ": " + propertyValue);
        }
    }
}
