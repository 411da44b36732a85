// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
namespace DotNetNuke.Services.Log.EventLog
{
    public class ExceptionLogController
    {
        public enum ExceptionLogType
        {
            MODULE_LOAD_EXCEPTION
        }
    }
}
