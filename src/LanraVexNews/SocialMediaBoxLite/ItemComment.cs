/*
 * Pairs a comment count with a backend string that starts empty, not null.
 */
using System.Web;

namespace EvriRen.Modules.LanraVexNews.SocialMediaBoxLite
{
    public class ItemComment
    {
        public string backend;
        public int count;
        public ItemComment()
        {
            backend = "";
        }
    }
}
