/*
 * Plain data holder pairing a liked-by-user flag with a like count.
 */
namespace EvriRen.Modules.LanraVexNews.SocialMediaBoxLite
{
    public class ItemLikes
    {
        public bool likedByUser;
        public int numOfLikes;
    }
}
