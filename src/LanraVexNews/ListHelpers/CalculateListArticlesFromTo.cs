/*
 * Works out which 1-based, inclusive span of list items (ItemsFrom to ItemsTo) one page of a list
 * shows. The constructors differ in their inputs. Two of them read a page index from the query
 * string and apply the settings' starting article. One uses only the settings, and the last starts
 * at item 1. Where a total applies, the page size is shortened so ItemsTo never passes
 * TotalNumberOfItems.
 */
using EvriRen.Modules.LanraVexNews.ListContent;
using System;
using System.Collections.Specialized;

namespace EvriRen.Modules.LanraVexNews.ListHelpers
{
    /// <summary>
    /// Keeps data needed for pagination
    /// </summary>
    public sealed class CalculateListArticlesFromTo
    {
        #region Constructors

        public CalculateListArticlesFromTo(int moduleId, NameValueCollection queryString, IListContentPaging newsModuleSettings)
        {
            // A zero or negative post count falls back to 5 items per page.
            NumberOfItemsToList = newsModuleSettings.NumberOfPosts < 1 ? 5 : newsModuleSettings.NumberOfPosts;

            PagingIndex = 0;

            // The starting article is 1-based, and values below 1 become 1. It is both the first
            // item of the default page and the offset added to every later page.
            ItemsFrom = SettingsStartingArticle = newsModuleSettings.StaringArticle < 1 ? 1 : newsModuleSettings.StaringArticle;
            
            // Opening the first article caps the list at one item. A total of 0 means no limit.
            // Otherwise the last position is total + start - 1, so 20 posts starting at article 3
            // end at item 22.
            if (newsModuleSettings.OpenFirstArticle)
            {
                TotalNumberOfItems = 1;
            }
            else if (newsModuleSettings.TotalNumberOfPosts == 0)
            {
                TotalNumberOfItems = int.MaxValue;
            }
            else
            {
                TotalNumberOfItems = (newsModuleSettings.TotalNumberOfPosts + SettingsStartingArticle) - 1;
            }

            int getPagingIndex;

            // The index is used only when the query string names this module and parses as an
            // integer. Otherwise PagingIndex stays 0 and the page starts at the starting article.
            if (queryString[Key.Index] != null && queryString[Key.ModuleId] == moduleId.ToString()
                && int.TryParse(queryString[Key.Index], out getPagingIndex))
            {
                PagingIndex = getPagingIndex;

                // Pages are counted from 1. For page 3, 10 per page and start 5: (2 * 10) + 1 =
                // 21, then 21 + 4 = 25.
                ItemsFrom = ((PagingIndex - 1) * NumberOfItemsToList) + 1;
                ItemsFrom = ItemsFrom + (SettingsStartingArticle - 1);
            }

            // Trims the last page. With total 22, ItemsFrom 21 and 5 per page, 26 > 22, so the
            // count becomes 22 - 21 + 1 = 2 and ItemsTo is 22.
            if (ItemsFrom + NumberOfItemsToList > TotalNumberOfItems)
            {
                NumberOfItemsToList = TotalNumberOfItems - ItemsFrom + 1;
            }

            ItemsTo = (ItemsFrom + NumberOfItemsToList) - 1;
        }

        public CalculateListArticlesFromTo(int moduleId, NameValueCollection queryString, IListContentPagination listContentPagination)
        {
            NumberOfItemsToList = listContentPagination.ItemsPerPage < 1 ? 5 : listContentPagination.ItemsPerPage;

            PagingIndex = 0;

            ItemsFrom = SettingsStartingArticle = listContentPagination.NumberOfStartingArticle < 1 ? 1 : listContentPagination.NumberOfStartingArticle;

            // No total is known here, so the trim below only matters next to int.MaxValue.
            TotalNumberOfItems = int.MaxValue;

            #region Paging Index
            
            int getPagingIndex;

            if (queryString[Key.Index] != null && queryString[Key.ModuleId] == moduleId.ToString()
                && int.TryParse(queryString[Key.Index], out getPagingIndex))
            {
                PagingIndex = getPagingIndex;

                ItemsFrom = ((PagingIndex - 1) * NumberOfItemsToList) + 1;
                ItemsFrom = ItemsFrom + (SettingsStartingArticle - 1);
            }

            #endregion

            if (ItemsFrom + NumberOfItemsToList > TotalNumberOfItems)
            {
                NumberOfItemsToList = TotalNumberOfItems - ItemsFrom + 1;
            }

            ItemsTo = (ItemsFrom + NumberOfItemsToList) - 1;
        }

        /// <summary>
        /// Calculate list articles from to
        /// </summary>
        /// <param name="listPaging">List paging settings</param>
        public CalculateListArticlesFromTo(IListPaging listPaging)
        {
            // Ignores the query string, so this always describes the first page from the starting
            // article.
            NumberOfItemsToList = listPaging.ItemsPerPage < 1 ? 5 : listPaging.ItemsPerPage;

            PagingIndex = 0;

            //always get starting from condition.
            ItemsFrom = SettingsStartingArticle = listPaging.NumberOfStartingArticle < 1 ? 1 : listPaging.NumberOfStartingArticle;

            TotalNumberOfItems = int.MaxValue;

            if (ItemsFrom + NumberOfItemsToList > TotalNumberOfItems)
            {
                NumberOfItemsToList = TotalNumberOfItems - ItemsFrom + 1;
            }

            ItemsTo = (ItemsFrom + NumberOfItemsToList) - 1;
        }

        /// <summary>
        /// itemsPerPage is taken as given with no fallback, so the span is 1 to itemsPerPage.
        /// </summary>
        public CalculateListArticlesFromTo(int itemsPerPage)
        {
            ItemsFrom = 1;
            NumberOfItemsToList = itemsPerPage;
            PagingIndex = 0;
            SettingsStartingArticle = 1;
            TotalNumberOfItems = int.MaxValue;
            ItemsTo = (ItemsFrom + NumberOfItemsToList) - 1;
        }

        #endregion

        #region Public Properties

        public int NumberOfItemsToList { get; private set; }

        public int TotalNumberOfItems { get; private set; }

        public int ItemsFrom { get; private set; }

        public int ItemsTo { get; private set; }

        /// <summary>
        /// Stays 0 unless a matching index came from the query string.
        /// </summary>
        public int PagingIndex { get; private set; }

        public int SettingsStartingArticle { get; private set; }

        #endregion
    }
}
