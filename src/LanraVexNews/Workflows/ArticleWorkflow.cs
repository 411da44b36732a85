/*
 * Declares serializable models for article workflow states. WorkflowState describes one state of a
 * workflow by its ids, title, position and type. WorkflowStateViewMeta extends it with usage
 * flags, an article status, an approval flag and a list of AsrticleStateItemUserEdit entries, each
 * recording when a state was finished, by whom and with what edit status.
 */
using System;
using System.Collections.Generic;
using System.Web;
using DotNetNuke.Entities.Users;


namespace EvriRen.Modules.LanraVexNews.Workflows
{
    [Serializable]
    public class AsrticleStateItemUserEdit
    {

        public DateTime DateCreate { get; set; }
        public string FinishedByUserDisplayName { get; set; }
        public string StateTitle { get; set; }
        public ArticleWorkflowStateEditedStatus EditStatus { get; set; }
    }

    [Serializable]
    public class WorkflowState
    {
        public int Id { get; set; }
        public int StateId { get; set; }
        public int WorkflowId { get; set; }
        public string Title { get; set; }
        public int Position { get; set; }
        public bool AllUserEdit { get; set; }
        public WorkflowStateType WorkflowStateType { get; set; }
    }

    [Serializable]
    public class WorkflowStateViewMeta : WorkflowState
    {

        public bool WorkflowInUse { get; set; }
        public bool WorkflowStateInUse { get; set; }
        public ArticleWorkflowStateStatus Status { get; set; }
        /// <summary>
        /// No constructor creates this list, so it is null until it is assigned.
        /// </summary>
        public List<AsrticleStateItemUserEdit> AsrticleStateItemUserEditList { get; set; }
        public bool CanuserApprove { get; set; }

    }


}
