namespace EvriRen.Modules.LanraVexNews.Categories
{
    /// <summary>
    /// Values of a menu's PermissionSource setting: DNN permissions, the module's portal-wide
    /// permissions, or those of one module instance (PermissionSourceID).
    /// </summary>
    public enum PermissionSources
    {
        DNNPermissions = 0,
        GarleRioModule = 1,
        GarleRioInstance = 2
    }
}
