namespace EvriRen.Modules.LanraVexNews.Defaults
{
    /// <summary>
    /// Folders of the module's files, relative to the site root.
    /// </summary>
    public static class Modules
    {
        /// <summary>Followed by the portal id: a portal's own themes stand in Portals/{id}/.</summary>
        public const string ThemesFolder = "Portals/";
    }
}
