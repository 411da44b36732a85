/*
 * Builds the site-relative URL of the OAuth profile picture handler. It picks the newer or the
 * legacy .ashx from the platform version and edition, then caches that choice in a static field so
 * the check runs once per process.
 */
namespace EvriRen.Modules.LanraVexNews.FrameworkHelpers
{
    using System;

    public class ProfilePictureHandler
    {
        /// <summary>
        /// Cached handler path shared by all callers. It stays null until a version check succeeds,
        /// so a failed check is tried again on the next call.
        /// </summary>
        private static string _oauthProfilePictureHandlerStr;

        public static string GetProfilePictureHandler()
        {
            // The ApplicationPath is "/" at the site root, so no second slash is added. The path
            // "/app" becomes "/app/"; the trailing slash is trimmed before the handler path is
            // appended.
            string applicationPath = System.Web.HttpContext.Current.Request.ApplicationPath + (System.Web.HttpContext.Current.Request.ApplicationPath.Length == 1 ? string.Empty : "/");

            int majorVersion, minorVersion, buildVersion, revision;

            if (_oauthProfilePictureHandlerStr == null)
            {
                if (DNNVersion.SafeDNNVersion(out majorVersion, out minorVersion, out buildVersion, out revision))
                {
                    // If the edition description contains "evoq", this needs major ≥ 8 and minor ≥
                    // 3 (8.3 qualifies, 8.1 does not). Other editions need only major ≥ 8.
                    if ((DotNetNuke.Application.DotNetNukeContext.Current.Application.Description.ToLowerInvariant().Contains("evoq") && (majorVersion >= 8 && minorVersion >= 3)) ||
                        (!DotNetNuke.Application.DotNetNukeContext.Current.Application.Description.ToLowerInvariant().Contains("evoq") && majorVersion >= 8))
                        _oauthProfilePictureHandlerStr = "/DesktopModules/LanraVexnews/portableAldeZa_OAuthPictureHandler.ashx";
                    else
                        _oauthProfilePictureHandlerStr = "/DesktopModules/LanraVexnews/portableAldeZa_OAuthPictureHandlerLegacy.ashx";
                }
            }

            return applicationPath.TrimEnd('/') + _oauthProfilePictureHandlerStr;
        }
    }
}
