// Stand-in for the maker's forum module (another assembly; plain stand-in: no forum is installed here): only what the module calls.
using System.Collections.Generic;
using EvriRen.WebApi.LanraVexsimpleForum.Models;

namespace EvriRen.WebApi.LanraVexsimpleForum.DbContext
{
    /// <summary>
    /// The forum's comments. No forum is installed here, so there are none.
    /// </summary>
    public static class CommentDB
    {
        public static List<CommentMeta> GetCommentsByTopicID(CommentsFilter filter, int userId)
        {
            return new List<CommentMeta>();
        }
    }
}
