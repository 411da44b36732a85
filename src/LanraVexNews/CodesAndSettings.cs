namespace EvriRen.Modules.LanraVexNews
{
    /// <summary>
    /// Module-wide switches the data layer reads.
    /// </summary>
    public static class CodesAndSettings
    {
        /// <summary>
        /// When set, the list and search procedures are asked for the SQL they would run, which is
        /// logged through DataAccess.LogException, instead of for their rows. Off by default.
        /// </summary>
        public static bool DebugMode;
    }
}
