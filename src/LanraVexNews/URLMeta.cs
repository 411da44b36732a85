/*
 * Pairs the tab id and module id of a news module; the constructor sets both, and either can be
 * reassigned later.
 */
namespace EvriRen.Modules.LanraVexNews
{
    public class UrlMeta
    {
        public UrlMeta(int newsModuleTabId, int newsModuleId)
        {
            NewsModuleTabId = newsModuleTabId;
            NewsModuleId = newsModuleId;
        }

        int _newsModuleTabId;
        public int NewsModuleTabId { get { return _newsModuleTabId; } set { _newsModuleTabId = value; } }

        int _newsModuleId;
        public int NewsModuleId { get { return _newsModuleId; } set { _newsModuleId = value; } }

    }
}
