/*
 * Serializable record pairing a category ID with one WhereToOpen tab and module pair.
 */
using System;

namespace EvriRen.Modules.LanraVexNews
{
    [Serializable]
    public class WhereToOpenCache
    {
        public int CategoryID { get; set; }
        public WhereToOpen WhereToOpen { get; set; }
    }
}
