// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
using System.Text.RegularExpressions;

namespace DotNetNuke.Security
{
    public class PortalSecurity
    {
        public enum FilterFlag
        {
            NoScripting
        }

        private static readonly Regex ScriptElements = new Regex(@"<\s*(script|object|applet|embed|iframe)[^>]*>.*?<\s*/\s*\1\s*>|<\s*/?\s*(script|object|applet|embed|iframe)[^>]*>",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex EventAttributes = new Regex(@"\son\w+\s*=\s*(""[^""]*""|'[^']*'|[^\s>]*)", RegexOptions.IgnoreCase);
        private static readonly Regex ScriptUrls = new Regex(@"(javascript|vbscript)\s*:", RegexOptions.IgnoreCase);

        /// <summary>NoScripting takes out script elements, event attributes and script URLs.</summary>
        public string InputFilter(string userInput, FilterFlag filterType)
        {
            if (string.IsNullOrEmpty(userInput))
            {
                return userInput;
            }
            string result = ScriptElements.Replace(userInput, "");
            result = EventAttributes.Replace(result, "");
            return ScriptUrls.Replace(result, "");
        }
    }
}
