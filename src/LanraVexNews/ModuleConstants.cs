namespace EvriRen.Modules.LanraVexNews
{
    /// <summary>
    /// The module's name, as its log entries give their source.
    /// </summary>
    public static class ModuleConstants
    {
        public const string PRODUCT_NAME = "LanraVexNews";
    }
}
