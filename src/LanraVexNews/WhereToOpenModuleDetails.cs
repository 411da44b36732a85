/*
 * Value type carrying three int IDs, each defaulting to 0.
 */
namespace EvriRen.Modules.LanraVexNews
{
    public struct WhereToOpenModuleDetails
    {
        public int SettingsModuleId { get; set; }
        public int OpenInTabId { get; set; }
        public int OpenInModuleId { get; set; }
    }
}
