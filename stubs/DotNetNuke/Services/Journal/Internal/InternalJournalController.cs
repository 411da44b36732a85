// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
using DotNetNuke.Framework;

namespace DotNetNuke.Services.Journal.Internal
{
    public class InternalJournalController : ServiceLocator<IInternalJournalController, InternalJournalController>, IInternalJournalController
    {
    }
}
