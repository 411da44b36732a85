/*
 * Holds one social media box item and reads a video's width and height out of a Flowplayer URL or
 * an HTML embed code. Both public setters find where each number starts and pass the two tails to
 * _setVideoDimensions. That method parses the leading digits and sets width and height only when
 * both parse.
 */
using System.Text.RegularExpressions;
namespace EvriRen.Modules.LanraVexNews.SocialMediaBoxLite
{
    public class Item
    {
       /// <summary>
       /// Nullable fields start as null, meaning no value has been set. Comments and likes are
       /// created up front, so neither is null on a new item.
       /// </summary>
       public int? id = null;
       public string type;
       public string src;
       public string title;
       public string socialUrl;
       public string source;
       public int? width = null;
       public int? height = null;
       public int? journalId = null;
       public string videoId;
        public ItemComment comments = new ItemComment();
        public ItemLikes likes = new ItemLikes();
        protected bool _setVideoDimensions(string startsWithWidth, string startsWithHeight)
        {
            // ^[0-9]* also matches zero digits, so Success is always true. An empty match fails
            // TryParse and the method returns false, leaving width and height unchanged. A number
            // too large for an int also fails TryParse.
            Match matchWidth = Regex.Match(startsWithWidth, @"^[0-9]*");
            Match matchHeight = Regex.Match(startsWithHeight, @"^[0-9]*");

            int intWidth;
            int intHeight;

            if (matchWidth.Success && matchHeight.Success && int.TryParse(matchWidth.Groups[0].Value, out intWidth) && int.TryParse(matchHeight.Groups[0].Value, out intHeight))
            {
                width = intWidth;
                height = intHeight;

                return true;
            }

            return false;

        }

        /// <summary>
        /// Width is read right after "?url=", and height right after the first "&amp;playerId="
        /// that follows it. For example, a source ending "?url=400&amp;playerId=300" gives width
        /// 400 and height 300.
        /// </summary>
        public bool setFlowplayerDimensions(string srcUrl)
        {
            // find url
            if (srcUrl.Contains("?url=") && srcUrl.Contains("&playerId="))
            {
                // get substring
                string startsWithWidth = srcUrl.Substring(srcUrl.IndexOf("?url=") + 5);
                string startsWithHeight = startsWithWidth.Substring(startsWithWidth.IndexOf("&playerId=") + 10);

                return _setVideoDimensions(startsWithWidth, startsWithHeight);
            }
            return false;
        }

        public bool setEmbeddedVideoDimensions(string embedCode)
        {
            // The searches are case-sensitive. For example, width="560" height="315" gives 560 and
            // 315, since the offsets 7 and 8 skip past width=" and height=".
            if (embedCode.Contains("width=\"") && embedCode.Contains("height=\""))
            {
                string startsWithWidth = embedCode.Substring(embedCode.IndexOf("width=\"") + 7);
                // Height is searched in the whole embed code, so it is found whether it comes
                // before or after the width.
                string startsWithHeight = embedCode.Substring(embedCode.IndexOf("height=\"") + 8);

                return _setVideoDimensions(startsWithWidth, startsWithHeight);
            }
            return false;
        }

    }
}
