/*
 * Loads one page of news items for a list request and returns it with the total item count that
 * the pager needs. ProcessArticles first turns the tag and category filter fields into nullable
 * values. In AND-by-category mode it also builds a list of the module's category IDs. It then
 * shortens the requested page size so the page does not run past the known total. A page query and
 * a count query follow, chosen by the content filter type.
 */
using System.Collections.Generic;
using System.Linq;
using EvriRen.Modules.LanraVexNews.Categories;
using EvriRen.Modules.LanraVexNews.ListHelpers;
using EvriRen.Modules.LanraVexNews.Widgets.LatestArticles;
using EvriRen.Modules.LanraVexnews.Library;

namespace EvriRen.Modules.LanraVexNews.ListContent.Services
{
    public partial class GetContentList : HttpHandlerBase, System.Web.SessionState.IRequiresSessionState
        {
    
        private NewsDataController.NewsArticles ProcessArticles(CalculateListArticlesFromTo calArticles, CommonModuleParameters parameters, ref int numberofItemsToSelect, LatestArticlesSettings LatestArticlesSettings) 
        {
            IList<Article> listArticles;
            int allItemsCount = 0;

            // A tag or category ID of zero or below means no filter, so it is passed on as null
            // rather than as a value.
            var tagIdNullable = filterTagId <= 0 ? (int?)null : filterTagId;
            var categoryIDNullable = filterCategoryId <= 0 ? (int?)null : filterCategoryId;
            // Stays null unless the module combines categories with AND, so the controller calls
            // receive no category list in that case.
            var categoryIDs = (string)null; 

            if (LatestArticlesSettings.UseANDOperatorByCategory)
            {
                IList<Category> listCategories = new CategoryController().GetCategories(portalSettings.PortalId, "", LatestArticlesSettings.ModuleId, LatestArticlesSettings.AutoAddChildCategories); 
                // Joins with "','" between IDs only, so IDs 3, 7 and 9 become 3','7','9 with no
                // outer quotes.
                categoryIDs = string.Join("','", listCategories.Select(c =>c.CategoryID).ToArray()); 
            }

             // Both branches apply the same clamp to the ref parameter, and the caller sees the
             // reduced count.
             if (calArticles.ItemsFrom > 1 ) //ak nie sme na zaciatku zoznamu
            {
                if (ItemsFrom <= calArticles.TotalNumberOfItems)
                {
                    // Example: with a total of 25, ItemsFrom 21 and 10 requested, 25 - 21 = 4 is
                    // below 10, so the count becomes 5 and the page covers items 21 to 25.
                    if ((calArticles.TotalNumberOfItems - ItemsFrom) < numberofItemsToSelect)
                        numberofItemsToSelect = (calArticles.TotalNumberOfItems - ItemsFrom ) + 1;
                }
                else
                {
                    // The start position lies past the last item, so nothing is selected.
                    numberofItemsToSelect = 0;
                }
            }
            else
            { 
                if (ItemsFrom <= calArticles.TotalNumberOfItems)
                {
                    if ((calArticles.TotalNumberOfItems - ItemsFrom) < numberofItemsToSelect)
                             numberofItemsToSelect =(calArticles.TotalNumberOfItems - ItemsFrom) + 1;
                }
             else
                        numberofItemsToSelect = 0;
            }

           
                switch (parameters.ContentFilterType)
                {
                    case ContentFilterType.AllContent:
                        // The end index is inclusive: with ItemsFrom 11 and 10 items the range is
                        // 11 to 20.
                        listArticles = (new ListContentController()).GetAll_NoPermissions(portalSettings, userInfo, parameters, ItemsFrom, ItemsFrom + numberofItemsToSelect - 1, categoryIDNullable, tagIdNullable, null, categoryIDs); //odpocitat -1 aby sme nepreskocili dalsi z listu
                        // The count query runs only when the page has rows; otherwise
                        // allItemsCount stays 0.
                        if (listArticles.Count > 0)
                        {
                            allItemsCount = (new ListContentController()).GetAll_NoPermissions_Count(portalSettings, userInfo, parameters, categoryIDNullable, tagIdNullable, null, categoryIDs);
                        }
                        break;

                    case ContentFilterType.Articles:
                        listArticles = (new ListContentController()).GetArticles_NoPermissions(portalSettings, userInfo, parameters, ItemsFrom, ItemsFrom + numberofItemsToSelect - 1, categoryIDNullable, tagIdNullable, null, categoryIDs);
                        if (listArticles.Count > 0)
                        {
                            allItemsCount = (new ListContentController()).GetArticles_NoPermissions_Count(portalSettings, userInfo, parameters, categoryIDNullable, tagIdNullable, null, categoryIDs);
                        }
                        break;

                    case ContentFilterType.Events:
                        listArticles = (new ListContentController()).GetEvents_NoPermissions(portalSettings, userInfo, parameters, ItemsFrom, ItemsFrom + numberofItemsToSelect - 1, categoryIDNullable, tagIdNullable, null, categoryIDs);
                        if (listArticles.Count > 0)
                        {
                            allItemsCount = (new ListContentController()).GetEvents_NoPermissions_Count(portalSettings, userInfo, parameters, categoryIDNullable, tagIdNullable, null, categoryIDs);
                        }
                        break;

                    default:
                        // Any other filter type yields an empty list, which leads to the empty
                        // result below.
                        listArticles = new List<Article>();
                        break;
                }

                if ((listArticles.Count > 0))
                {
                    var articles = new NewsDataController.NewsArticles();
                    // The cast needs the controller to return an actual List<Article>; any other
                    // IList implementation would throw InvalidCastException.
                    articles.listArticle = (List<Article>)listArticles;
                    articles.AllItemsCountForPageing = allItemsCount; 
                    return articles;
                }
            
            // Callers always get an object, never null, and an empty page carries no list or
            // count.
            return new NewsDataController.NewsArticles(); //vratime prazdny objekt namiesto nuly
        }
    }
}
