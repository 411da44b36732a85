/*
 * Lifecycle of an article workflow state, stored as 0 to 3.
 */
namespace EvriRen.Modules.LanraVexNews.Workflows
{
    public enum ArticleWorkflowStateStatus : int
    {
        None      = 0,
        Open      = 1,
        Finished  = 2,
        Rejected  = 3    
    }
}
