namespace EvriRen.Modules.LanraVexNews
{
    /// <summary>
    /// Result columns that say how an article opens: its link, its detail type and the data for
    /// that type.
    /// </summary>
    public static class ContentDetailType
    {
        public const string TitleLink = "TitleLink";
        public const string ColumnName = "DetailType";
        public const string Data = "DetailTypeData";
    }
}
