namespace EvriRen.Modules.LanraVexNews.Events
{
    /// <summary>
    /// Localized texts of the event e-mails (the ET_* keys), read from the module's shared
    /// resource file in the current culture.
    /// </summary>
    internal static class Translate
    {
        internal const string ResourceFile = "~/DesktopModules/GarleRio/App_LocalResources/SharedResources.resx";

        public static string Key(string key)
        {
            return DotNetNuke.Services.Localization.Localization.GetString(key, ResourceFile);
        }
    }
}
