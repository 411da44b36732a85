// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
namespace DotNetNuke.Services.Journal
{
    public interface IJournalController
    {
        void SaveJournalItem(JournalItem journalItem, int tabId);
        JournalItem GetJournalItem(int portalId, int currentUserId, int journalId);
    }
}
