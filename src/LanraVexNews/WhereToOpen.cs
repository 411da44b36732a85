/*
 * Serializable pair of a tab ID and a module ID, with no logic.
 */
using System;

namespace EvriRen.Modules.LanraVexNews
{
    [Serializable]
    public class WhereToOpen
    {
        public int TabId { get; set; }
        public int ModuleId { get; set; }
    }
}
