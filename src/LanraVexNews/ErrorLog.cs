namespace EvriRen.Modules.LanraVexNews
{
    /// <summary>
    /// Log levels handed to DataAccess.LogException in its int argument.
    /// </summary>
    public static class ErrorLog
    {
        public static class ErrorLogType
        {
            public const int Error = 1;
        }
    }
}
