/*
 * Contract for looking up resource text. Each GetString overload adds one argument to the previous
 * one, ending with a flag that disables showing missing keys. Two further methods return a whole
 * resource file for a portal and locale as a string-to-string dictionary.
 */
using System.Collections.Generic;
using DotNetNuke.Entities.Portals;

namespace EvriRen.Modules.LanraVexnews.Library
{
    public interface ILocalizationProvider
    {
        string GetString(string key,string resourceFileRoot);
        string GetString(string key, string resourceFileRoot, string language);
        string GetString(string key, string resourceFileRoot, string language, PortalSettings portalSettings);
        string GetString(string key, string resourceFileRoot, string language, PortalSettings portalSettings, bool disableShowMissingKeys);

        Dictionary<string, string> GetCompiledResourceFile(PortalSettings portalSettings, string resourceFile, string locale);
        Dictionary<string, string> Geti18n(PortalSettings portalSettings, string resourceFile, string currentLocale);
    }
}
