/*
 * Declares a serializable Id and Name pair, plus three sealed subclasses that add no members, so
 * each one differs from Item only by its type.
 */
using System;


namespace EvriRen.Modules.LanraVexNews.CustomFields
{
    [Serializable]
    public class Item
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    [Serializable]
    public sealed class CfTemplateItem : Item
    {
        public CfTemplateItem() { }
  
    }

    [Serializable]
    public sealed class CustomFieldItem : Item
    {
        public CustomFieldItem() { }
    }
}
