// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
// The host builds a task with a ScheduleHistoryItem and runs DoWork, as DNN's scheduler does; the
// task's notes and success flag stay on ScheduleHistoryItem for the host and tests to read.
using System;
using System.Diagnostics;

namespace DotNetNuke.Services.Scheduling
{
    public abstract class SchedulerClient
    {
        public ScheduleHistoryItem ScheduleHistoryItem { get; set; }

        public abstract void DoWork();

        /// <summary>Marks the run as started.</summary>
        public void Progressing()
        {
            Trace.TraceInformation("Scheduler task " + GetType().FullName + " progressing");
        }

        /// <summary>Marks the run as failed with this exception.</summary>
        public void Errored(ref Exception objException)
        {
            ScheduleHistoryItem.Succeeded = false;
            Trace.TraceError("Scheduler task " + GetType().FullName + " errored: " + objException);
        }
    }
}
