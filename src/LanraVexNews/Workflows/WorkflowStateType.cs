/*
 * Workflow state kinds: draft, publish, approve and user-defined, stored as 0 to 3.
 */
using System;

namespace EvriRen.Modules.LanraVexNews.Workflows
{
    [Serializable]
    public enum WorkflowStateType
    {
        Draft       = 0,
        Publish     = 1,
        Approve     = 2,
        UserDefind  = 3
    };
}
