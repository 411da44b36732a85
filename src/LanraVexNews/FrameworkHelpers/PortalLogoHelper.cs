/*
 * Resolves a portal's configured logo file to a public URL through the DotNetNuke file manager,
 * returning an empty string whenever a step yields nothing.
 */
namespace EvriRen.Modules.LanraVexNews.FrameworkHelpers
{
    #region Using Statements


    using DotNetNuke.Entities.Portals;
    using DotNetNuke.Entities.Tabs;    
    using DotNetNuke.Services.FileSystem;

    #endregion

    public class PortalLogoHelper
    {
        /// <summary>
        /// Gets the portal logo URL.
        /// </summary>
        /// <param name="portalSettings">The portal settings.</param>
        /// <returns></returns>
        public static string GetPortalLogoURL(DotNetNuke.Entities.Portals.PortalSettings portalSettings)
        {
            if (!string.IsNullOrEmpty(portalSettings.LogoFile))
            {
                // The lookup uses the portal id plus the stored relative logo path. A null file
                // and an empty URL both fall through to the empty-string return, so callers must
                // test for empty, not null.
                IFileInfo logoFile = DotNetNuke.Services.FileSystem.FileManager.Instance.GetFile(portalSettings.PortalId, portalSettings.LogoFile);
                if (logoFile != null)
                {
                    string strURL = FileManager.Instance.GetUrl(logoFile);
                    if (!string.IsNullOrEmpty(strURL))
                        return strURL;
                }
            }
            return string.Empty;
        }       
    }
}
