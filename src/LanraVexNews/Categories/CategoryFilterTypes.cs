namespace EvriRen.Modules.LanraVexNews.Categories
{
    /// <summary>
    /// Values of StoredProcedure_Parameters.CategoryFilterType, sent to the category menu
    /// procedures as @CategoryFilterType (same numbers as the CategoryFilterType enums).
    /// </summary>
    public static class CategoryFilterTypes
    {
        public const int All = 0;
        public const int Selected = 1;
        public const int Selected_Cascading = 2;
    }
}
