namespace EvriRen.Modules.LanraVexNews.Utilities
{
    /// <summary>
    /// Levels the widgets' data code passes with a logged exception.
    /// </summary>
    public static class ModuleErrorLogging
    {
        public enum ErrorLevel : byte
        {
            ERROR = 2
        }
    }
}
