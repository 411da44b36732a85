/*
 * Declares a comment selection mode, a generic per-module settings contract and the recent
 * comments repository. The repository's three GetReacentComments overloads return nothing, and the
 * one that runs is chosen by the argument's static type.
 */
using EvriRen.Modules.LanraVexNews.Comments;

namespace EvriRen.Modules.LanraVexNews.Widgets.RecentComments
{
    public enum CommentsSelectType
    {
        AllComments        = 0,
        CommentPerArticle  = 1
    }

    public interface IModuleSettings<T>
    {
        T GetSettings(int portalId, int moduleId);
        void SaveSettings(int portalId, T settings);
    }

    public interface IRecentCommentsRepository
    {
        RecentCommentsSettings Get(int id);
        bool CreateOrUpdate(RecentCommentsSettings recentCommentsSettings);

        void GetReacentComments(CommentsByArticles commentsByArticles);
        void GetReacentComments(CommentsByEvents commentsByEvents);
        void GetReacentComments(CommentsByAllContent commentsByAllContent);
    }
}
