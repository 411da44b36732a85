// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
// The journal lives in DNN's database, which is not here: saving does nothing and a lookup finds
// nothing.
using DotNetNuke.Framework;

namespace DotNetNuke.Services.Journal
{
    public class JournalController : ServiceLocator<IJournalController, JournalController>, IJournalController
    {
        public void SaveJournalItem(JournalItem journalItem, int tabId)
        {
        }

        public JournalItem GetJournalItem(int portalId, int currentUserId, int journalId)
        {
            return null;
        }
    }
}
