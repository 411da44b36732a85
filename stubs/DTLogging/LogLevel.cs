// Stand-in for the maker's logging library (plain stand-in): only what the module calls. The
// module hands a level to DataAccess.LogException in the place where its other callers pass 1.
namespace DTLogging
{
    public static class LogLevel
    {
        public const int Critical = 1;
    }
}
