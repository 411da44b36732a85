namespace EvriRen.Modules.LanraVexNews
{
    /// <summary>
    /// Path segment names of the module's friendly links.
    /// </summary>
    public static class MainItems
    {
        public const string TabID = "TabId";
    }
}
