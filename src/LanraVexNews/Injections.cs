namespace EvriRen.Modules.LanraVexNews
{
    /// <summary>
    /// The condition markers of article templates, the same as those of the custom-field
    /// templates (CFTokenReplacer).
    /// </summary>
    public static class Injections
    {
        public const string TemplateTokenBegin = "[IF ";
        public const string TemplateTokenEnd = "[/IF]";
    }
}
