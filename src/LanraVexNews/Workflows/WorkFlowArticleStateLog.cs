/*
 * A serializable record of one workflow state entry for an article, with an optional user, an edit
 * status and a finish time; it has no behaviour of its own.
 */
namespace EvriRen.Modules.LanraVexNews.Workflows
{
    [System.Serializable]
    public class WorkflowArticleStateLog
    {
        public int Id { set; get; }
        public int StateId { set; get; }
        public int ArticleId { set; get; }
        public int? UserId { set; get; }
        public ArticleWorkflowStateEditedStatus EditStatus { set; get; }
        public System.DateTime DateFinished { set; get; }
    }
}
