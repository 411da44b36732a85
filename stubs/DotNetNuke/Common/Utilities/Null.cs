// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
using System;

namespace DotNetNuke.Common.Utilities
{
    public class Null
    {
        public const int NullInteger = -1;
        public const string NullString = "";

        public static DateTime NullDate
        {
            get { return DateTime.MinValue; }
        }
    }
}
