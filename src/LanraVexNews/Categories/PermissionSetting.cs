namespace EvriRen.Modules.LanraVexNews.Categories
{
    /// <summary>
    /// Values of StoredProcedure_Parameters.PermissionSettingsSource, sent to the category menu
    /// procedures as @PermissionSettingsSource (same numbers as SatellitePermissionsSource).
    /// </summary>
    public static class PermissionSetting
    {
        public const int None = 0;
        public const int DNNRoles = 1;
        public const int GarleRioModuleInstance = 2;
    }
}
