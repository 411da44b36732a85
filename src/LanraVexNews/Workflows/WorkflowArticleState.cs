/*
 * Serializable record of one workflow state's status for an article, with an optional finishing
 * user and a finish date.
 */
using System;

namespace EvriRen.Modules.LanraVexNews.Workflows
{
    [Serializable]
    public class WorkflowArticleState
    {
        public int StateId { get; set; }

        public int ArticleId { get; set; }

        public ArticleWorkflowStateStatus Status { get; set; }

        public int? FinishedByUserId { get; set; }

        public DateTime DateFinished { get; set; }
    }
}
