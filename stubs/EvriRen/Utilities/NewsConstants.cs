// Stand-in for the maker's utilities library (another assembly of the maker, not served by any
// registry): only the theme folders that the module's settings controller lists.
namespace EvriRen.Utilities
{
    public static class NewsConstants
    {
        /// <summary>Shared themes, under the site root.</summary>
        public const string ThemesFolder = "/DesktopModules/LanraVexNews/Themes/";

        /// <summary>A portal's own themes, under the site root, followed by the portal id.</summary>
        public const string PortalThemesFolder = "/DesktopModules/LanraVexNews/PortalThemes/";
    }
}
