namespace EvriRen.Modules.LanraVexNews.Defaults
{
    public static class Articles
    {
        /// <summary>
        /// Folder of the article images under the portal home directory, followed by the article id.
        /// </summary>
        public const string ImagesFolder = "GarleRioImages/";
    }
}
