/*
 * Shortens a URL by calling the Bitly v3 shorten endpoint, deserializing the JSON reply with
 * Json.NET into the nested private result classes and returning the short link. A reply whose
 * status_code is not 200 yields an empty string. Any exception is logged through
 * DataAccess.LogException, and the caller then gets the original URL back.
 */
using System;
using System.Net;
using System.Web;
using Newtonsoft.Json;

namespace EvriRen.Modules.LanraVexNews.ApiIntegration
{
    public static class BitlyUrlShortener
    {
        /// <summary>
        /// Shortens the URL.
        /// </summary>
        /// <param name="urlToShorten">The URL to shorten.</param>
        public static string ShortenUrl(string urlToShorten)
        {
            // Stays empty unless the service reports status 200, so a refused request returns an
            // empty string rather than the input.
            string shortenedUrl = string.Empty;
            try
            {

                using (WebClient wc = new WebClient())
                {
                    wc.Proxy = null;
                    wc.UseDefaultCredentials = true;
                    // The long URL is URL-encoded so that characters such as & or ? inside it
                    // cannot split the query string of the request.
                    var shortenedUrlResults = JsonConvert.DeserializeObject<BitlyUrlShortenerResults>(new WebClient().DownloadString("https://api-ssl.bitly.com/v3/shorten?access_token=YOUR_BITLY_ACCESS_TOKEN&longUrl=" + HttpUtility.UrlEncode(urlToShorten)));
                    if (shortenedUrlResults.StatusCode == 200)
                        shortenedUrl = shortenedUrlResults.UrlData.Url;
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "Service not avaliable for the time being, please try again. err: x043", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
                // Any failure, whether from the network, the JSON or a missing data section, still
                // leaves the caller with a usable link: the unshortened input.
                shortenedUrl = urlToShorten;
            }
            return shortenedUrl;
        }
        /// <summary>
        /// Mirrors the JSON envelope of the reply; the JsonProperty attributes map its snake_case
        /// keys onto these properties.
        /// </summary>
        private class BitlyUrlShortenerResults
        {
            [JsonProperty("status_code")]
            public long StatusCode { get; set; }

            [JsonProperty("status_txt")]
            public string StatusTxt { get; set; }

            [JsonProperty("data")]
            public Data UrlData { get; set; }
        }
        private class Data
        {
            [JsonProperty("url")]
            public string Url { get; set; }

            [JsonProperty("hash")]
            public string Hash { get; set; }

            [JsonProperty("global_hash")]
            public string GlobalHash { get; set; }

            [JsonProperty("long_url")]
            public string LongUrl { get; set; }

            [JsonProperty("new_hash")]
            public long NewHash { get; set; }
        }
    }
}
