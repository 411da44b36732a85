/*
 * Holds one article's data for a category tree view: its ids, title and link, detail type, a
 * count, and the news module and tab it belongs to.
 */
using System;
using System.Web;

namespace EvriRen.Modules.LanraVexnews.Categories.View
{
    [Serializable]
    public class TreeViewArticleInfo
    {
        public int ArticleID { get; set; }
        public int CategoryID { get; set; }
        public String Title { get; set; }
        public int? RecurringID { get; set; }
        public String TitleLink { get; set; }
        public String DetailType { get; set; }
        public String DetailTypeData { get; set; }
        public int Count { get; set; }
        public int NewsModuleID { get; set; }
        public int TabID { get; set; }

        public TreeViewArticleInfo()
        {
            // Detail fields start as empty strings, not null.
            DetailType = String.Empty;
            DetailTypeData = String.Empty;
        }
    }
}
