namespace EvriRen.Modules.LanraVexNews
{
    /// <summary>
    /// The EXIF data of an uploaded photo, kept as JSON with the gallery item.
    /// </summary>
    public class ExifMetaData
    {
        public string Make { get; set; }
        public string Model { get; set; }
        public string DateTaken { get; set; }
        /// <summary>The EXIF orientation, 1 (upright) to 8.</summary>
        public string Orientation { get; set; }
    }
}
