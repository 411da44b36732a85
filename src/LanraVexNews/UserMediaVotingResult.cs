/*
 * Holds a media item's like count and the current user's vote; a new instance starts with userVote
 * 1 and mediaLikes 0.
 */
namespace EvriRen.Modules.LanraVexNews
{
    using DotNetNuke.Services.Localization;
    using EvriRen.Modules.LanraVexNews.FrameworkHelpers;
    using System.Web.Script.Serialization;
    using System.Web.UI.WebControls;

    public class UserMediaVotingResult
    {
        public int mediaLikes;
        public int userVote;

        public UserMediaVotingResult()
        {
            this.userVote = 1;
        }

    }
}
