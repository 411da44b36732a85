/*
 * A deleted flag with three stored values: 0, 1, and 2 for WaitingForApproval.
 */
namespace EvriRen.Modules.LanraVexNews.Events
{
    public enum IsDeletedStatus
    {
        NotDeleted         = 0,
        Deleted            = 1,
        WaitingForApproval = 2
    };
}
