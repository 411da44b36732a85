/*
 * Edit outcomes for an article workflow state: update, approve or reject.
 */
namespace EvriRen.Modules.LanraVexNews.Workflows
{
    public enum ArticleWorkflowStateEditedStatus : int
    {
        Update  = 0,
        Approve = 1,
        Reject  = 2
    }
}
