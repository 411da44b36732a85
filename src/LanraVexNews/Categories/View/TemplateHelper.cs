namespace EvriRen.Modules.LanraVexNews.Categories.View
{
    /// <summary>
    /// Markers and tokens of the category tree template that TreeView renders, and the classes it
    /// writes. A template holds a header, one block a level and a footer between loop markers;
    /// tokens read [CategoryMenu:Name], [CategoryMenu:Image:Width:100:Height:100:Resize:Crop], …
    /// </summary>
    internal static class TemplateHelper
    {
        // Loop, header, level and footer blocks.
        public const string FullLoopStartExp = "[CategoryMenu:Loop]";
        public const string FullLoopEndExp = "[CategoryMenu:EndLoop]";
        /// <summary>17 characters: TreeView skips the header by that length.</summary>
        public const string Header = "[CategoryHeader:]";
        public const string HeaderEndCat = "[CategoryHeader:EndCat]";
        /// <summary>17 characters: TreeView skips the footer by that length.</summary>
        public const string Footer = "[CategoryFooter:]";
        public const string FooterEndCat = "[CategoryFooter:EndCat]";
        /// <summary>14 characters, followed by the level number and StartCatClose: [CategoryLevel0:]</summary>
        public const string LevelStart = "[CategoryLevel";
        public const string StartCatClose = ":]";
        public const string LevelEndCat = "[CategoryLevel:EndCat]";

        // Tokens.
        public const string DotTokenStart = "[CategoryMenu:";
        public const string TokenClose = "]";
        public const string CategoryMenu = "CategoryMenu";
        public const string CategoryMenuNewLevel = "CategoryMenuNewLevel";
        public const string EndCat = "EndCat";
        public const string Name = "Name";
        public const string Text = "Text";
        public const string Description = "Description";
        public const string URL = "URL";
        public const string Count = "[CategoryMenu:Count]";
        public const string Image = "Image";
        public const string Link = "Link";
        public const string LinkURL = "LinkURL";
        public const string LinkOpen = "LinkOpen";
        public const string TokenStart_Name = "[CategoryMenu:Name]";
        public const string TokenStart_Text = "[CategoryMenu:Text]";
        public const string TokenStart_Description = "[CategoryMenu:Description]";
        public const string TokenStart_URL = "[CategoryMenu:URL]";
        public const string TokenStart_Link = "[CategoryMenu:Link]";
        public const string TokenStart_Image = "[CategoryMenu:Image";
        /// <summary>Content kept only for categories with a URL: [CategoryMenu:LinkURL:…]</summary>
        public const string TokenStart_LinkClose = "[CategoryMenu:LinkURL:";
        /// <summary>Content kept only for categories without a URL: [CategoryMenu:LinkOpen:…]</summary>
        public const string TokenStart_LinkOpen = "[CategoryMenu:LinkOpen:";
        public const string CollapsedToken = "[CategoryMenu:Collapsed]";

        // Image token options.
        public const string Width = "Width:";
        public const string Height = "Height:";
        public const string Resize = "Resize:";
        public const string Crop = "Crop";
        public const string Proportional = "Proportional";
        public const string ImageWebpExtension = ".webp";

        // Classes of the written nodes.
        public const string treeNode = "treeNode level";
        public const string treeNodeArticle = "treeArticles";
        public const string Active = " active";
        public const string Expanded = "expanded";
        public const string Collapsed = "collapsed";

        // Query-string parts of the article links.
        public const string CategoryID = "&cat=";
        public const string CategoryName = "&CategoryName=";
    }
}
