/*
 * Plain serializable data carriers for news workflows: a user and a role that can approve, a
 * workflow record, and a workflow record extended with an in-use flag and a state count.
 */
using System;

namespace EvriRen.Modules.LanraVexNews.Workflows
{
    [Serializable]
    public class ApproveUserData
    {
        public int UserID { get; set; }
        public string UserName { get; set; }
        public string DisplayName { get; set; }
    }

    [Serializable]
    public class ApproveRoleData
    {
        public int RoleId { get; set; }
        public string RoleName { get; set; }
        public bool Selected { get; set; }
    }

    [Serializable]
    public class Workflow
    {
        public int Id { get; set; }
        public int? PortalId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public DateTime CreatedDate { get; set; }
        public Workflowtype WorkflowType { get; set; }
    }

    [Serializable]
    public class WorkflowViewMeta : Workflow
    {
        public bool InUse { get; set; }

        public int NumberOfStates { get; set; }
    }
}
