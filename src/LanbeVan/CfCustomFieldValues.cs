namespace LanbeVan
{
    /// <summary>
    /// One feed value mapped to a custom field of the article being imported.
    /// </summary>
    public class CfCustomFieldValues
    {
        public int CFGroupeId { get; set; }
        public int CFId { get; set; }
        public int CFTypeId { get; set; }
        public string CFValue { get; set; }
    }
}
