/*
 * Uploads a video stream to Vimeo over its HTTP API and fetches a video's thumbnail from its
 * public v2 endpoint. UploadFile drives the upload. GenerateUploadTicket obtains a ticket, the
 * stream is PUT in 1 MiB chunks to the ticket's upload_link_secure, and CompleteUpload sends the
 * ticket's complete_uri back and returns the video's location through a ref string. BuildURL and
 * GenerateQueryParams assemble addresses and form bodies from the Endpoints paths. Failures come
 * back as false, null or an empty string rather than as exceptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;

using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Newtonsoft.Json;


namespace EvriRen.Modules.LanraVexNews
{
    public class VimeoAPI
    {

        /// <summary>
        /// Prefixes path with the API host and adds '?' plus urlParams only when urlParams is
        /// non-empty. Path "/me/videos" with "a=1" gives the host followed by /me/videos?a=1, and
        /// with "" gives no '?'. Nothing is inserted between host and path, so path must begin with
        /// '/'.
        /// </summary>
        public static string BuildURL(string path, string urlParams)
        {

            return string.Format("https://api.vimeo.com{0}{1}", path,
                string.IsNullOrEmpty(urlParams) ? string.Empty : ("?" + urlParams));
        }
        /// <summary>
        /// URL-encodes each key and value and joins the pairs as key=value with '&amp;', in
        /// enumeration order and with no leading '&amp;'. {type: streaming} gives "type=streaming",
        /// and {a: "x y", b: "1"} gives "a=x+y&amp;b=1". An empty dictionary yields an empty
        /// string, and a null one throws at Count.
        /// </summary>
        public static string GenerateQueryParams(IDictionary<string, string> KeyValues)
        {
            if (KeyValues.Count == 0)
            {
                return string.Empty;
            }
            string query = string.Empty;

            foreach (KeyValuePair<string, string> keyValue in KeyValues)
            {
                if (!string.IsNullOrEmpty(query))
                {
                    query += '&';
                }
                query += string.Format("{0}={1}", HttpUtility.UrlEncode(keyValue.Key), HttpUtility.UrlEncode(keyValue.Value));
            }
            return query;
        }

        /// <summary>
        /// The field names match the JSON keys of the ticket reply, so JsonConvert fills them.
        /// UploadFile reads only upload_link_secure and complete_uri.
        /// </summary>
        public class UploadTicketResponse
        {
            public string uri;
            public string complete_uri;
            public string ticket_id;
            public UserResponse user;
            public string upload_link_secure;
        }
        public class UserResponse
        {
            public string uri;
            public string name;
        }
        /// <summary>
        /// POSTs the form body type=streaming to /me/videos with a bearer token and deserializes
        /// the JSON reply. Any exception returns null, including the WebException that GetResponse
        /// raises for an error status, and UploadFile treats null as failure.
        /// </summary>
        public static UploadTicketResponse GenerateUploadTicket(string accessToken)
        {
            HttpWebRequest request = WebRequest.CreateDefault(new Uri(BuildURL(Endpoints.UploadTicket, string.Empty))) as HttpWebRequest;
            request.Headers = new WebHeaderCollection() { { "Authorization", string.Format("bearer {0}", accessToken) } };
            request.Method = "POST";
            request.Accept = "application/json";
            request.ContentType = "application/x-www-form-urlencoded";
            request.KeepAlive = false;
            UploadTicketResponse response = null;
            try
            {
                var KeyValues = new Dictionary<string, string>() { { "type", "streaming" } };
                var query = GenerateQueryParams(KeyValues);
                var newData = Encoding.UTF8.GetBytes(query);
                // ContentLength has to be set before GetRequestStream and must equal the number of
                // UTF-8 bytes written.
                request.ContentLength = newData.Length;
                var streamOut = request.GetRequestStream();
                streamOut.Write(newData, 0, newData.Length);
                streamOut.Close();

                HttpWebResponse webResponse = request.GetResponse() as HttpWebResponse;
                var stream = webResponse.GetResponseStream();
                var streamReader = new StreamReader(stream);
                var responseContent = streamReader.ReadToEnd();
                streamReader.Close();
                stream.Close();
                webResponse.Close();

                response = JsonConvert.DeserializeObject<UploadTicketResponse>(responseContent);
            }
            catch
            {
                return null;
            }
            return response;
        }
        public static bool VerifyUpload(string uploadURL)
        {
            HttpStatusCode statusCode = HttpStatusCode.Unused;
            HttpWebRequest request = WebRequest.CreateDefault(new Uri(uploadURL)) as HttpWebRequest;
            request.Method = "PUT";
            request.Accept = "application/json";
            request.Headers = new WebHeaderCollection() { { "Content-Range", "bytes */*" } };
            request.ContentLength = 0;
            request.KeepAlive = false;
            HttpWebResponse webResponse = null;
            try
            {
                webResponse = request.GetResponse() as HttpWebResponse;
            }
            catch (System.Net.WebException wex)
            {
                webResponse = wex.Response as HttpWebResponse;
            }
            statusCode = webResponse.StatusCode;
            var stream = webResponse.GetResponseStream();
            var streamReader = new StreamReader(stream);
            var responseContent = streamReader.ReadToEnd();
            streamReader.Close();
            stream.Close();
            webResponse.Close();
            return statusCode == HttpStatusCode.OK || statusCode == (HttpStatusCode)308;
        }
        /// <summary>
        /// Sends DELETE to complete_uri, a path joined to the API host, with the bearer token. It
        /// copies the Location header into uploadedVideoUrl and returns true only for 201 Created.
        /// Any exception returns false.
        /// </summary>
        public static bool CompleteUpload(string completeUri, ref string uploadedVideoUrl, string accesToken)
        {
            string uploadCompleteURL = BuildURL(completeUri, string.Empty);
            HttpWebRequest request = WebRequest.CreateDefault(new Uri(uploadCompleteURL)) as HttpWebRequest;
            request.Headers = new WebHeaderCollection() { { "Authorization", string.Format("bearer {0}", accesToken) } };
            request.Method = "DELETE";
            request.Accept = "application/json";
            request.KeepAlive = false;
            var statusCode = HttpStatusCode.OK;
            try
            {
                HttpWebResponse webResponse = request.GetResponse() as HttpWebResponse;
                statusCode = webResponse.StatusCode;
                uploadedVideoUrl = webResponse.Headers["Location"];
                var stream = webResponse.GetResponseStream();
                var streamReader = new StreamReader(stream);
                var responseContent = streamReader.ReadToEnd();
                streamReader.Close();
                stream.Close();
                webResponse.Close();
            }
            catch
            {
                return false;
            }
            return statusCode == HttpStatusCode.Created;
        }
        /// <summary>
        /// Obtains a ticket, then PUTs fileSize bytes from inputStream chunk by chunk, each with
        /// its own Content-Range header, and returns CompleteUpload's result. Without a ticket it
        /// returns false before reading inputStream. After the last chunk, or when a chunk throws,
        /// inputStream is closed, so the caller cannot reuse it.
        /// </summary>
        public static bool UploadFile(string accesToken, Stream inputStream, long fileSize, ref string uploadedVideoUrl)
        {
            UploadTicketResponse uploadResponse = GenerateUploadTicket(accesToken);
            if (uploadResponse == null)
            {
                return false;
            }
            string uploadURL = uploadResponse.upload_link_secure;
            string uploadCompleteUri = uploadResponse.complete_uri;
            long chunkSize = 1048576;
            byte[] buffer = new byte[chunkSize];
            long start = 0;
            while (true)
            {
                // For fileSize 2,500,000 the ranges are 0–1,048,576, 1,048,576–2,097,152 and
                // 2,097,152–2,500,000, the last one being 402,848 bytes. When end reaches fileSize
                // the loop stops after the third PUT.
                long end = Math.Min(start + chunkSize, fileSize);
                long _ChunkSize = end - start;
                HttpWebRequest request = WebRequest.CreateDefault(new Uri(uploadURL)) as HttpWebRequest;
                request.Method = "PUT";
                request.Accept = "application/json";
                request.ContentType = "application/octet-stream";
                request.Headers = new WebHeaderCollection() { { "Content-Range", string.Format("bytes {0}-{1}/{2}", start, end, fileSize) } };
                request.KeepAlive = false;
                try
                {
                    // Read may return fewer bytes than asked, so it is repeated until the chunk
                    // is full or the stream ends.
                    int lengthRead = 0, n;
                    while (lengthRead < _ChunkSize && (n = inputStream.Read(buffer, lengthRead, (int)(_ChunkSize - lengthRead))) > 0)
                    {
                        lengthRead += n;
                    }
                    // ContentLength is the number of bytes actually read, which is below
                    // _ChunkSize if the stream ends early.
                    request.ContentLength = lengthRead;
                    var streamOut = request.GetRequestStream();
                    streamOut.Write(buffer, 0, lengthRead);
                    streamOut.Close();
                    HttpWebResponse webResponse = request.GetResponse() as HttpWebResponse;
                    var _statusCode = webResponse.StatusCode;
                    if (_statusCode != HttpStatusCode.OK)
                    {
                        return false;
                    }
                    var stream = webResponse.GetResponseStream();
                    var streamReader = new StreamReader(stream);
                    var responseContent = streamReader.ReadToEnd();
                    streamReader.Close();
                    stream.Close();
                    webResponse.Close();

                    // start moves by the planned chunk size, not by lengthRead, so the next range
                    // begins at this chunk's end.
                    start += _ChunkSize;
                    // This is tested after the PUT, so a fileSize of 0 still sends one empty chunk
                    // before completing.
                    if (end >= fileSize)
                    {
                        break;
                    }
                }
                catch
                {
                    // An exception from reading, from sending or from an error status closes
                    // inputStream and returns false without calling CompleteUpload.
                    inputStream.Close();
                    return false;
                }
            }
            inputStream.Close();
            return CompleteUpload(uploadCompleteUri, ref uploadedVideoUrl, accesToken);
        }
        /// <summary>
        /// Reads a video's JSON from the public v2 endpoint, using vimeoVideoId as given. When the
        /// JSON holds a thumbnail_url, it downloads that image to the server path mapped from
        /// folderToSaveThumbnailRelativePath. Returns that relative path on success, and "" when
        /// there is no thumbnail URL or anything throws.
        /// </summary>
        public static string DownloadVideoThumbnail(string folderToSaveThumbnailRelativePath, string vimeoVideoId)
        {
            try
            {
                try
                {
                    // Turns on TLS 1.2 and clears SSL 3 in the process-wide ServicePointManager
                    // setting, keeping any other protocols already enabled. The change affects
                    // later requests anywhere in the process. A failure here is ignored.
                    System.Net.ServicePointManager.SecurityProtocol = (System.Net.ServicePointManager.SecurityProtocol | SecurityProtocolType.Tls12) & ~SecurityProtocolType.Ssl3;
                }
                catch
                {
                }
                using (WebClient _WebClient = new WebClient())
                {
                    _WebClient.Proxy = null;
                    _WebClient.UseDefaultCredentials = true;
                    string json =
                         new WebClient().DownloadString("https://vimeo.com/api/v2/video/" + vimeoVideoId);

                    ViemeoVideoData data = JsonConvert.DeserializeObject<ViemeoVideoData>(json);
                    // Needs a parsed object and a thumbnail Uri with a non-empty absolute form;
                    // otherwise it returns "" and writes no file.
                    if (data != null && data.ThumbnailUrl != null && !string.IsNullOrEmpty(data.ThumbnailUrl.AbsoluteUri))
                    {
                        WebClient client = new WebClient();
                        string file = vimeoVideoId + ".jpg";
                        string localPath = System.Web.Hosting.HostingEnvironment.MapPath(folderToSaveThumbnailRelativePath);
                        client.DownloadFile(data.ThumbnailUrl.AbsoluteUri.Replace("http://", "https://"), localPath);
                        client.Dispose();
                        return folderToSaveThumbnailRelativePath;
                    }
                    return "";
                }
            }
            catch
            {
                return "";
            }
        }
        /// <summary>
        /// JsonProperty binds each property to its snake_case key, and only ThumbnailUrl is read in
        /// this file. If a value cannot be converted to the Uri, long or DateTimeOffset type,
        /// JsonConvert throws, and DownloadVideoThumbnail's catch turns that into "".
        /// </summary>
        public class ViemeoVideoData
        {

            [JsonProperty("type")]
            public string Type { get; set; }

            [JsonProperty("version")]
            public string Version { get; set; }

            [JsonProperty("provider_name")]
            public string ProviderName { get; set; }

            [JsonProperty("provider_url")]
            public Uri ProviderUrl { get; set; }

            [JsonProperty("title")]
            public string Title { get; set; }

            [JsonProperty("author_name")]
            public string AuthorName { get; set; }

            [JsonProperty("author_url")]
            public Uri AuthorUrl { get; set; }

            [JsonProperty("account_type")]
            public string AccountType { get; set; }

            [JsonProperty("html")]
            public string Html { get; set; }

            [JsonProperty("width")]
            public long Width { get; set; }

            [JsonProperty("height")]
            public long Height { get; set; }

            [JsonProperty("thumbnail_url")]
            public Uri ThumbnailUrl { get; set; }

            [JsonProperty("thumbnail_width")]
            public long ThumbnailWidth { get; set; }

            [JsonProperty("thumbnail_height")]
            public long ThumbnailHeight { get; set; }

            [JsonProperty("thumbnail_url_with_play_button")]
            public Uri ThumbnailUrlWithPlayButton { get; set; }

            [JsonProperty("upload_date")]
            public DateTimeOffset UploadDate { get; set; }

            [JsonProperty("video_id")]
            public long VideoId { get; set; }

            [JsonProperty("uri")]
            public string Uri { get; set; }
        }
        /// <summary>
        /// These paths are relative to the API host and are meant for BuildURL. Entries containing
        /// {0} or {1} are string.Format templates to fill in first. Only UploadTicket is used in
        /// this file.
        /// </summary>
        public static class Endpoints
        {
            public const string Authorize = "/oauth/authorize";
            public const string AccessToken = "/oauth/access_token";
            public const string UploadTicket = "/me/videos";
            public const string Me = "/me";
            public const string Video = "/videos/{0}";
            public const string Categories = "/categories";
            public const string ClipCategories = "{0}/categories";
            public const string ClipTags = "{0}/tags/{1}";
        }
    }
}
