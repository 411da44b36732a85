/*
 * Looks up a scheduled task's ID by its type name, and builds a new, enabled schedule item whose
 * run and retry intervals are counted in minutes.
 */
using System;
using System.Web;
using DotNetNuke.Services.Scheduling;
using DotNetNuke.Entities.Host;
using System.Data.SqlClient;
using EvriRen.Modules.LanraVexNews;
using DotNetNuke;

namespace EvriRen.Modules.LanraVexNews
{
    public static class SchedulerHelper
    {
        public static int GetSchedulerId(string typeFullName)
        {
            int ScheduleID = 0;
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // The table name takes the owner and qualifier prefix, for example
                // "dbo.dnn_Schedule"; the type name goes in as a parameter, and null is sent as an
                // empty string.
                SqlCommand cmd = new SqlCommand("SELECT ScheduleID FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "Schedule where TypeFullName = @TypeFullName", cn);
                try
                {
                    cmd.CommandType = System.Data.CommandType.Text;
                    cmd.Parameters.AddWithValue("@TypeFullName", (object)typeFullName ?? string.Empty);
                    // ExecuteScalar returns null when no row matches and Convert.ToInt32(null)
                    // gives 0, so 0 means not found; with several matches the first row's ID is
                    // used.
                    ScheduleID = Convert.ToInt32(cmd.ExecuteScalar());
                }
                finally
                {
                    if (cmd != null)
                    {
                        cmd.Dispose();
                    }
                }
            }
            return ScheduleID;
        }

        public static ScheduleItem CreateScheduleItem(string typeFullName, string friendlyName, int timeLapse, int retryTimeLapse)
        {
            // Only builds the object and does not save it; a timeLapse of 30 with unit "m" means a
            // 30-minute interval, and 50 history entries are kept.
            ScheduleItem item = new ScheduleItem();
            item.TypeFullName = typeFullName;
            item.FriendlyName = friendlyName;
            item.TimeLapse = timeLapse;
            item.TimeLapseMeasurement = "m";
            item.RetryTimeLapse = retryTimeLapse;
            item.RetryTimeLapseMeasurement = "m";
            item.RetainHistoryNum = 50;
            item.Enabled = true;
            return item;
        }
    }
}
