/*
 * Declares a serializable, sealed subtype of Item that adds no members.
 */
using System;


namespace EvriRen.Modules.LanraVexNews.CustomFields
{



    [Serializable]
    public sealed class CfOrderByItem : Item
    {
        public CfOrderByItem() { }
    }
}
