/*
 * Exposes the news module's workflow operations as static calls, and every method except
 * CanApproverEdit passes its arguments to WorkflowsDB and returns that result unchanged. These
 * calls cover workflows, their states, the role and user permissions of each state, and an
 * article's progress through the states together with its log. CanApproverEdit fetches an
 * article's workflow states for a user and decides, from the last open or finished state, whether
 * that user may edit as an approver. No argument is checked here, so any id is forwarded as given.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using EvriRen.Modules.LanraVexNews.CommonHelper;

namespace EvriRen.Modules.LanraVexNews.Workflows
{
    /// <summary>
    /// Public Static Class
    /// </summary>
    public static class WorkflowsController
    {
        /// <summary>
        /// Get All Workflows
        /// </summary>
        public static List<WorkflowViewMeta> GetAllWorkflows(int PortalId)
        {
            return WorkflowsDB.GetAllWorkflows(PortalId);
        }

        /// <summary>
        /// Delete Workflow.
        /// </summary>
        public static void DeleteWorkflow(int Id)
        {
            WorkflowsDB.DeleteWorkflow(Id);
        }

        /// <summary>
        /// Update Workflow.
        /// </summary>
        public static void UpdateWorkflow(int id, string name, string description)
        {
            WorkflowsDB.UpdateWorkflow(id, name, description);
        }

        /// <summary>
        /// Insert a new workflow.
        /// </summary>
        public static int InsertWorkflow(EvriRen.Modules.LanraVexNews.Workflows.Workflow workflow)
        {
            // Returns whatever integer WorkflowsDB produces for the inserted workflow.
            return WorkflowsDB.InsertWorkflow(workflow);
        }

        /// <summary>
        /// Get workflow.
        /// </summary>
        /// <returns>Returns a WorkflowViewMeta.</returns>
        public static WorkflowViewMeta GetWorkflowViewMeta(int id)
        {
            return WorkflowsDB.GetWorkflowViewMeta(id);
        }

        /// <summary>
        /// Get All Workflow States.
        /// </summary>
        public static List<WorkflowStateViewMeta> GetAllWorkflowStates(int WorkflowId)
        {
            return WorkflowsDB.GetAllWorkflowStates(WorkflowId);
        }

        /// <summary>
        /// Update Workflow State.
        /// </summary>
        public static void UpdateWorkflowState(int StateId, string Title)
        {
            WorkflowsDB.UpdateWorkflowState(StateId, Title);
        }

        /// <summary>
        /// Delete Workflow State.
        /// </summary>
        public static void DeleteWorkflowState(int StateId)
        {
            WorkflowsDB.DeleteWorkflowState(StateId);
        }

        /// <summary>
        /// Insert a new workflow State.
        /// </summary>
        public static int InsertWorkflowState(EvriRen.Modules.LanraVexNews.Workflows.WorkflowState workflow)
        {
            return WorkflowsDB.InsertWorkflowState(workflow);
        }

        /// <summary>
        /// Get workFlow.
        /// </summary>
        public static Workflow GetWorkflow(int Workflow)
        {
            return WorkflowsDB.GetWorkflow(Workflow);
        }

        /// <summary>
        /// Insert Update Article Workflow State.
        /// </summary>
        public static int InsertUpdateArticleWorkflowState(WorkflowArticleState workflowArticleState)
        {
            // One call covers both inserting and updating an article's state, and the returned
            // integer comes from WorkflowsDB unchanged.
            return WorkflowsDB.InsertUpdateArticleWorkflowState(workflowArticleState);
        }

        /// <summary>
        /// Delete All Article Workflow State.
        /// </summary>
        public static void DeleteAllArticleWorkflowStates(int articleId)
        {
            WorkflowsDB.DeleteAllArticleWorkflowStates(articleId);
        }

        /// <summary>
        /// Insert Article Workflow StateLog.
        /// </summary>
        public static int InsertArticleWorkflowStateLog(WorkflowArticleStateLog workflowArticleStateLog)
        {
            return WorkflowsDB.InsertArticleWorkflowStateLog(workflowArticleStateLog);
        }

        /// <summary>
        /// UpdateArticleWorkflowId.
        /// </summary>
        public static void UpdateArticleWorkflowId(int articleId, int workflowId)
        {
            WorkflowsDB.UpdateArticleWorkflowId(articleId, workflowId);
        }

        /// <summary>
        /// Get Article Workflow States.
        /// </summary>
        public static List<WorkflowStateViewMeta> GetArticleWorkflowStates(int wotkflowId, int articleid, int userid)
        {
            // The user id travels with the workflow and article ids; CanApproverEdit relies on
            // this call for the Status, type and permission flags of each state.
            return WorkflowsDB.GetArticleWorkflowStates(wotkflowId, articleid, userid);
        }

        /// <summary>
        /// Copy Article Workflow States to the log.
        /// </summary>
        public static void CopyFromArticleWorkflowStateToLog(int articleId)
        {
            WorkflowsDB.CopyFromArticleWorkflowStateToLog(articleId);
        }

        /// <summary>
        /// Delete ArticleWorkflowState.
        /// </summary>
        public static void DeleteArticleWorkflowState(int articleId, int stateId)
        {
            WorkflowsDB.DeleteArticleWorkflowState(articleId, stateId);
        }

        /// <summary>
        /// InsertArticleWorkflowStateUserEdit.
        /// </summary>
        public static void InsertArticleWorkflowStateUserEdit(int AsrticleStateItemId, int UserId, ArticleWorkflowStateEditedStatus articleWorkflowStateEditedStatus)
        {
            // Records the edited status, as an ArticleWorkflowStateEditedStatus value, for one
            // article state item and one user.
            WorkflowsDB.InsertArticleWorkflowStateUserEdit(AsrticleStateItemId, UserId, articleWorkflowStateEditedStatus);
        }

        /// <summary>
        /// Insert Workflow State Role Permission.
        /// </summary>
        public static void InsertWorkflowStateRolePermission(int stateId, int roleId)
        {
            // Adds one role per call; assigning several roles needs one call for each.
            WorkflowsDB.InsertWorkflowStateRolePermission(stateId, roleId);
        }

        /// <summary>
        /// Insert Workflow State User Permission.
        /// </summary>
        public static void InsertWorkflowStateUserPermission(int stateId, int userId)
        {
            WorkflowsDB.InsertWorkflowStateUserPermission(stateId, userId);
        }

        /// <summary>
        /// GetWorkflowStateRolePermissions.
        /// </summary>
        public static List<ApproveRoleData> GetWorkflowStateRolePermissions(int stateId)
        {
            return WorkflowsDB.GetWorkflowStateRolePermissions(stateId);
        }

        /// <summary>
        /// GetWorkflowStateUserPermissions.
        /// </summary>
        public static List<ApproveUserData> GetWorkflowStateUserPermissions(int stateId)
        {
            return WorkflowsDB.GetWorkflowStateUserPermissions(stateId);
        }

        /// <summary>
        /// Get Workflow State.
        /// </summary>
        public static WorkflowStateViewMeta GetWorkflowState(int stateId)
        {
            return WorkflowsDB.GetWorkflowState(stateId);
        }

        /// <summary>
        /// Update Workflow State Title.
        /// </summary>
        public static void UpdateWorkflowStateTitle(int stateid, string title, bool allRolesApprove)
        {
            // Besides the title, this stores the flag that says whether all roles must approve the
            // state.
            WorkflowsDB.UpdateWorkflowStateTitle(stateid, title, allRolesApprove);
        }

        /// <summary>
        /// Delete State Role and User Permissions.
        /// </summary>
        public static void DeleteStateRoleAndUserPermissions(int stateId)
        {
            // Removes both the role and the user permission entries of one state in a single call,
            // whereas the insert calls above add them one id at a time.
            WorkflowsDB.DeleteStateRoleAndUserPermissions(stateId);
        }

        /// <summary>
        /// Get CanApproverEdit flag.
        /// </summary>
        public static bool CanApproverEdit(PortalSettings portalSettings, PermissionsController.Permissions permissions, int articleId, int articleWorkFlowId, UserInfo userInfo)
        {
            // Starts false, so any condition not met below, including an article with no states,
            // denies editing.
            bool CanApproverEdit = false;
            WorkflowStateViewMeta curState = null;
            // userInfo must not be null, because its UserID is read here and it is queried again
            // below.
            List<WorkflowStateViewMeta> workflowStates = WorkflowsController.GetArticleWorkflowStates(articleWorkFlowId, articleId, userInfo.UserID);
            // Keeps only the states with a Finished or Open status, in the order WorkflowsDB
            // returned them.
            List<WorkflowStateViewMeta> openStates = (from items in workflowStates where items.Status == ArticleWorkflowStateStatus.Finished || items.Status == ArticleWorkflowStateStatus.Open select items).ToList<WorkflowStateViewMeta>();
            if ((openStates != null) && (openStates.Count > 0))
            {
                // The last kept state counts as current, so the result depends on the list order;
                // for example, if Finished, Finished and Open come back in that order, the Open
                // state is judged.
                curState = openStates.Last<WorkflowStateViewMeta>();
            }
            // All of these must hold: the current state is of Approve or UserDefind type, the user
            // is neither a superuser nor in the portal's administrator role, the user has the
            // ApproveArticles permission, and the state has AllUserEdit or CanuserApprove set.
            // Superusers and administrators therefore always get false here.
            if (((curState != null) && ((curState.WorkflowStateType == WorkflowStateType.Approve) || (curState.WorkflowStateType == WorkflowStateType.UserDefind))) && ((!userInfo.IsSuperUser && !userInfo.IsInRole(portalSettings.AdministratorRoleName)) && (permissions.ApproveArticles && (curState.AllUserEdit || curState.CanuserApprove))))
            {
                CanApproverEdit = true;
            }
            return CanApproverEdit;
        }
    }
}
