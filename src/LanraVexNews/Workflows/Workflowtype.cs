/*
 * Workflow kinds, numbered 0 to 3, where 3 is UserDefind.
 */
namespace EvriRen.Modules.LanraVexNews.Workflows
{
    public enum Workflowtype
    {
        DirectPublish   = 0,
        ContentStaging  = 1,
        ContentApproval = 2,
        UserDefind      = 3
    }
}
