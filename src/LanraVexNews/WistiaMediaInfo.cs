/*
 * Plain data object whose lower-case, underscore property names match the fields of an oEmbed
 * media response, so they can be filled by name.
 */
namespace EvriRen.Modules.LanraVexNews
{
    public class WistiaMediaInfo
    {
        public string type { get; set; }
        public string html { get; set; }
        public int width { get; set; }
        public int height { get; set; }
        public string provider_name { get; set; }
        public string provider_url { get; set; }
        public string title { get; set; }
        public string thumbnail_url { get; set; }
        public int thumbnail_width { get; set; }
        public int thumbnail_height { get; set; }
        /// <summary>
        /// Held as a double, so fractional durations are kept.
        /// </summary>
        public double duration { get; set; }
    }
}
