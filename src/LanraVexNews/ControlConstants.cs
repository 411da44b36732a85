namespace EvriRen.Modules.LanraVexNews
{
    /// <summary>
    /// Paths of the module's controls: the resource files of the media comment control, to which
    /// the handlers add the culture and ".resx".
    /// </summary>
    public static class ControlConstants
    {
        public const string LocalResourceFileLocation = "App_LocalResources/EditMediaComment.ascx.";
    }
}
