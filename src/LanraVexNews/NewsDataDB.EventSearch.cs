/*
 * Runs a paged events search through a stored procedure and turns each returned row into an
 * Article inside a NewsArticles result. SearchEventsListData reads every filter from a
 * Params_SearchEvents object. It adds most parameters only when they differ from a neutral value,
 * so the procedure's own defaults apply otherwise, then reads the single result set row by row.
 * Timestamps are shifted with the caller's portal time zone, categories and additional fields go
 * to AddCategoryToArticle and AddAdditionalFields, and the Count column feeds the paging total.
 * Any exception is logged and whatever was gathered so far is returned.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Common;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Security.Roles;
using DotNetNuke.Services.Localization;
using Newtonsoft.Json;
using DotNetNuke.Common.Utilities;
using System.Web.Services;
using System.Web;
using System.Data.Sql;
using System.Data.SqlTypes;
using DotNetNuke.Services.FileSystem;


namespace EvriRen.Modules.LanraVexNews
{
    public static partial class NewsDataDB
    {
        
        #region New Methods December 01 2016

        /// <summary>
        /// Returns a NewsArticles whose listArticle holds the rows the procedure returns for the
        /// ItemsFrom..ItemsTo window, in the order they are read, with AllItemsCountForPageing
        /// taken from the rows' Count column. portalSettings must be non-null whenever a row is
        /// read, because its TimeZone is dereferenced for each date. p_ifld is dereferenced before
        /// the query runs, so a null p_ifld ends in the catch with an empty result. Callers cannot
        /// tell a failed query from an empty page, since both return the object created below.
        /// </summary>
        public static NewsDataController.NewsArticles SearchEventsListData(NewsDataController.Params_SearchEvents p_ifld, PortalSettings portalSettings)
        {
            // Created outside the try so that the catch path can still return it; articles added
            // before an exception stay in it.
            NewsDataController.NewsArticles results = new NewsDataController.NewsArticles();

            try
            {
                // The command is executed without calling Open, so the connection returned by
                // QuasaRiaConnectionManager.GetDBConnection has to be open already. Both objects
                // are disposed when the block exits, including through an exception. The procedure
                // name is prefixed with the owner and qualifier string from the same manager.
                using (System.Data.SqlClient.SqlConnection l_conn = QuasaRiaConnectionManager.GetDBConnection())
                using (System.Data.SqlClient.SqlCommand l_comm = new System.Data.SqlClient.SqlCommand(QuasaRiaConnectionManager.GetOwnerAndQualifier() + "GetEventsListDataForModuleWithPagging", l_conn))
                {
                l_comm.CommandType = System.Data.CommandType.StoredProcedure;
                // A timeout of zero lets the command run with no time limit, so a slow search
                // holds the request until the database answers.
                l_comm.CommandTimeout = 0;

                // PortalID, ModuleID, UserID, the sort column and direction, and the
                // ItemsFrom/ItemsTo window are always sent; every other parameter below is added
                // only under a condition.
                l_comm.Parameters.Add("@PortalID", System.Data.SqlDbType.Int).Value = p_ifld.PortalID;
                l_comm.Parameters.Add("@ModuleID", System.Data.SqlDbType.Int).Value = p_ifld.ModuleID;
                l_comm.Parameters.Add("@UserID", System.Data.SqlDbType.Int).Value = p_ifld.UserID;
                l_comm.Parameters.Add("@OrderByColumnName", System.Data.SqlDbType.NVarChar, 30).Value = p_ifld.OrderByColumnName;
                l_comm.Parameters.Add("@OrderByDirection", System.Data.SqlDbType.NVarChar, 4).Value = p_ifld.OrderByDirection;
                // Sent only when the nullable has a value; with no value the procedure default
                // decides the custom-field sort.
                if (p_ifld.OrderByCustomFieldID != null)
                {
                    l_comm.Parameters.Add("@OrderByCustomFieldID", System.Data.SqlDbType.Int).Value = p_ifld.OrderByCustomFieldID.Value;
                }
                
                // ItemsFrom and ItemsTo are passed exactly as given, with no range or order check
                // here.
                l_comm.Parameters.Add("@ItemsFrom", System.Data.SqlDbType.Int).Value = p_ifld.ItemsFrom;
                l_comm.Parameters.Add("@ItemsTo", System.Data.SqlDbType.Int).Value = p_ifld.ItemsTo;

                // AllEvents is expressed by leaving the parameter out, which leaves the range type
                // to the procedure's default.
                if (p_ifld.EventsDateRangeType != EventsDateRangeType.AllEvents)
                {
                    l_comm.Parameters.Add("@EventsDateRangeType", System.Data.SqlDbType.TinyInt).Value = p_ifld.EventsDateRangeType;
                }

                // The explicit bounds are sent only for FromToDateTime; for any other range type
                // FromDate and ToDate are not sent even when set.
                if (p_ifld.EventsDateRangeType == EventsDateRangeType.FromToDateTime)
                {
                    l_comm.Parameters.Add("@FromDate", System.Data.SqlDbType.DateTime).Value = p_ifld.FromDate;
                    l_comm.Parameters.Add("@ToDate", System.Data.SqlDbType.DateTime).Value = p_ifld.ToDate;
                }

                // Zero means no outer module and is left out. The same pattern of skipping zero,
                // false, null or empty values applies to most filters below.
                if (p_ifld.OuterModuleID != 0)
                {
                    l_comm.Parameters.Add("@OuterModuleID", System.Data.SqlDbType.Int).Value = p_ifld.OuterModuleID;
                }                

                if (p_ifld.OnlyOneCategory != null)
                {
                    l_comm.Parameters.Add("@OnlyOneCategory", System.Data.SqlDbType.Int).Value = p_ifld.OnlyOneCategory.Value;
                }
                
                // Flags like this one are added only when true, so the procedure never receives an
                // explicit false for them and falls back to its default instead.
                if (p_ifld.Featured)
                {
                    l_comm.Parameters.Add("@Featured", System.Data.SqlDbType.Bit).Value = p_ifld.Featured;
                }
                
                // Inverted compared with the other flags: the parameter is added only when
                // ShowAllAuthors is false, so true is expressed by omission.
                if (p_ifld.ShowAllAuthors == false)
                {
                    l_comm.Parameters.Add("@ShowAllAuthors", System.Data.SqlDbType.Int).Value = p_ifld.ShowAllAuthors;
                }

                if (p_ifld.FilterByAuthor != 0)
                {
                    l_comm.Parameters.Add("@FilterByAuthor", System.Data.SqlDbType.Int).Value = p_ifld.FilterByAuthor;
                }

                if (p_ifld.FilterByGroupID != 0)
                {
                    l_comm.Parameters.Add("@FilterByGroupID", System.Data.SqlDbType.Int).Value = p_ifld.FilterByGroupID;
                }

                if (p_ifld.FilterByTags)
                {
                    l_comm.Parameters.Add("@FilterByTags", System.Data.SqlDbType.Bit).Value = p_ifld.FilterByTags;
                }

                if (p_ifld.FilterByDNNUserID != 0)
                {
                    l_comm.Parameters.Add("@FilterByDNNUserID", System.Data.SqlDbType.Int).Value = p_ifld.FilterByDNNUserID;
                }

                if (p_ifld.FilterByDNNGroupID != 0)
                {
                    l_comm.Parameters.Add("@FilterByDNNGroupID", System.Data.SqlDbType.Int).Value = p_ifld.FilterByDNNGroupID;
                }

                if (p_ifld.EditOnlyAsOwner)
                {
                    l_comm.Parameters.Add("@EditOnlyAsOwner", System.Data.SqlDbType.Bit).Value = p_ifld.EditOnlyAsOwner;
                }

                if (p_ifld.UserCanApprove)
                {
                    l_comm.Parameters.Add("@UserCanApprove", System.Data.SqlDbType.Bit).Value = p_ifld.UserCanApprove;
                }

                // An empty locale code is treated the same as null and is not sent.
                if (String.IsNullOrEmpty(p_ifld.LocaleCode) == false)
                {
                    l_comm.Parameters.Add("@LocaleCode", System.Data.SqlDbType.NVarChar, 20).Value = p_ifld.LocaleCode;
                }
                
                if (p_ifld.IsSocialInstance)
                {
                    l_comm.Parameters.Add("@IsSocialInstance", System.Data.SqlDbType.Bit).Value = p_ifld.IsSocialInstance;
                }

                if (String.IsNullOrEmpty(p_ifld.FirstOrderBy) == false)
                {
                    l_comm.Parameters.Add("@FirstOrderBy", System.Data.SqlDbType.NVarChar, 20).Value = p_ifld.FirstOrderBy;
                }

                if (p_ifld.Perm_ViewAllCategores)
                {
                    l_comm.Parameters.Add("@Perm_ViewAllCategores", System.Data.SqlDbType.Bit).Value = p_ifld.Perm_ViewAllCategores;
                }

                if (p_ifld.Perm_EditAllCategores)
                {
                    l_comm.Parameters.Add("@Perm_EditAllCategores", System.Data.SqlDbType.Bit).Value = p_ifld.Perm_EditAllCategores;
                }

                if (p_ifld.AdminOrSuperUser)
                {
                    l_comm.Parameters.Add("@AdminOrSuperUser", System.Data.SqlDbType.Bit).Value = p_ifld.AdminOrSuperUser;
                }

                // The value 1 is the case left out; any other value, including 0, is sent as a
                // TinyInt.
                if (p_ifld.CategoryFilterType != 1)
                {
                    l_comm.Parameters.Add("@CategoryFilterType", System.Data.SqlDbType.TinyInt).Value = p_ifld.CategoryFilterType;
                }

                if (p_ifld.PermissionSettingsSource)
                {
                    l_comm.Parameters.Add("@PermissionSettingsSource", System.Data.SqlDbType.Bit).Value = p_ifld.PermissionSettingsSource;
                }

                if (p_ifld.FillterSettingsSource)
                {
                    l_comm.Parameters.Add("@FillterSettingsSource", System.Data.SqlDbType.Bit).Value = p_ifld.FillterSettingsSource;
                }

                // StartDate is sent as given; unlike the dates read back from rows, no time zone
                // conversion is applied on the way in.
                if (p_ifld.StartDate != null)
                {
                    l_comm.Parameters.Add("@StartDate", System.Data.SqlDbType.DateTime).Value = p_ifld.StartDate.Value;
                }
                if (p_ifld.HideUnlocalizedItems)
                {
                    l_comm.Parameters.Add("@HideUnlocalizedItems", System.Data.SqlDbType.Bit).Value = p_ifld.HideUnlocalizedItems;
                }

                if (p_ifld.ListArchive)
                {
                    l_comm.Parameters.Add("@ListArchive", System.Data.SqlDbType.Bit).Value = p_ifld.ListArchive;
                }

                // Each of these three filter strings is passed as one text value of up to 1000
                // characters; any list format inside them is interpreted by the procedure, not
                // here.
                if (String.IsNullOrEmpty(p_ifld.NewsFilterCategories) == false)
                {
                    l_comm.Parameters.Add("@NewsFilterCategories", System.Data.SqlDbType.NVarChar, 1000).Value = p_ifld.NewsFilterCategories;
                }

                if (String.IsNullOrEmpty(p_ifld.NewsFilterAuthors) == false)
                {
                    l_comm.Parameters.Add("@NewsFilterAuthors", System.Data.SqlDbType.NVarChar, 1000).Value = p_ifld.NewsFilterAuthors;
                }

                if (String.IsNullOrEmpty(p_ifld.NewsFilterGroups) == false)
                {
                    l_comm.Parameters.Add("@NewsFilterGroups", System.Data.SqlDbType.NVarChar, 1000).Value = p_ifld.NewsFilterGroups;
                }

                if (p_ifld.FilterByTagID != null)
                {
                    l_comm.Parameters.Add("@FilterByTagID", System.Data.SqlDbType.Int).Value = p_ifld.FilterByTagID.Value;
                }

                if (p_ifld.RestrictionByDateRange != null)
                {
                    l_comm.Parameters.Add("@RestrictionByDateRange", System.Data.SqlDbType.SmallInt).Value = p_ifld.RestrictionByDateRange.Value;
                }

                if (p_ifld.AdminFuturePostsVisible)
                {
                    l_comm.Parameters.Add("@AdminFuturePostsVisible", System.Data.SqlDbType.Bit).Value = p_ifld.AdminFuturePostsVisible;
                }

                if (p_ifld.UseAndOperator)
                {
                    l_comm.Parameters.Add("@UseAndOperator", System.Data.SqlDbType.Bit).Value = p_ifld.UseAndOperator;
                }

                // The enum is cast to byte to match the TinyInt parameter; None is expressed by
                // omission.
                if (p_ifld.GoogleMapsFilter != GoogleMapsFilter.None)
                {
                    l_comm.Parameters.Add("@GoogleMapsFilter", System.Data.SqlDbType.TinyInt).Value = (byte)p_ifld.GoogleMapsFilter;
                }

                if (p_ifld.OrderByID != null)
                {
                    l_comm.Parameters.Add("@OrderByID", System.Data.SqlDbType.Int).Value = p_ifld.OrderByID.Value;
                }

                // SearchOnlySelectedCFGroup is added only inside this branch, so with no fields
                // template it is never sent even when true.
                if (p_ifld.FieldsTemplateID != null)
                {
                    l_comm.Parameters.Add("@FieldsTemplateID", System.Data.SqlDbType.Int).Value = p_ifld.FieldsTemplateID.Value;

                    if (p_ifld.SearchOnlySelectedCFGroup)
                    {
                        l_comm.Parameters.Add("@SearchOnlySelectedCFGroup", System.Data.SqlDbType.Bit).Value = p_ifld.SearchOnlySelectedCFGroup;
                    }
                }

                
                // A size of -1 declares nvarchar(max), so the parameter puts no length cap on the
                // custom-field text.
                if (String.IsNullOrEmpty(p_ifld.CFGeneratedSQL) == false)
                {
                    l_comm.Parameters.Add("@CFGeneratedSQL", System.Data.SqlDbType.NVarChar, -1).Value = p_ifld.CFGeneratedSQL;
                }

                // A non-empty search text sends up to three values: the condition itself, the
                // SearchNewsFields selector cast to byte, and, when the text reads as a whole
                // number, an ArticleID.
                if (String.IsNullOrEmpty(p_ifld.SimpleSearchFindCondition) == false)
                {
                    l_comm.Parameters.Add("@SearchCondition", System.Data.SqlDbType.NVarChar, 2048).Value = p_ifld.SimpleSearchFindCondition;
                    l_comm.Parameters.Add("@SearchCriteria", System.Data.SqlDbType.TinyInt).Value = (byte)p_ifld.SearchNewsFields;
                    int intValue = 0;
                    // Double quotes are trimmed from both ends first, then whitespace. For
                    // "\"42\"" this gives "42" and ArticleID 42 is added. For " 42 " int.TryParse
                    // accepts the surrounding spaces and also yields 42. For " \"42\" " the outer
                    // spaces stop the quote trim, so "\"42\"" fails to parse and only the text
                    // search runs.
                    if (int.TryParse(p_ifld.SimpleSearchFindCondition.Trim(new char[] { '"' }).Trim(), out intValue))
                    {
                        l_comm.Parameters.Add("@ArticleID", System.Data.SqlDbType.Int).Value = intValue;
                    }
                }

                if (String.IsNullOrEmpty(p_ifld.SysDatesWhereCondition) == false)
                {
                    l_comm.Parameters.Add("@SysDatesWhereCondition", System.Data.SqlDbType.NVarChar, 300).Value = p_ifld.SysDatesWhereCondition;
                }

                if (p_ifld.IsPortalSharing)
                {
                    l_comm.Parameters.Add("@IsPortalSharing", System.Data.SqlDbType.Bit).Value = p_ifld.IsPortalSharing;
                }

                if (p_ifld.CanEditAllContent)
                {
                    l_comm.Parameters.Add("@CanEditAllContent", System.Data.SqlDbType.Bit).Value = p_ifld.CanEditAllContent;
                }

                // Like ShowAllAuthors, these two permission switches are sent only when false;
                // true is left to the procedure's default.
                if (p_ifld.QueryPermissionsPerArticles == false)
                {
                    l_comm.Parameters.Add("@QueryPermissionsPerArticles", System.Data.SqlDbType.Bit).Value = p_ifld.QueryPermissionsPerArticles;
                }

                if (p_ifld.QueryModulePermissions == false)
                {
                    l_comm.Parameters.Add("@QueryModulePermissions", System.Data.SqlDbType.Bit).Value = p_ifld.QueryModulePermissions;
                }

                // Both letter-navigation values are skipped when null or empty.
                if (!String.IsNullOrEmpty(p_ifld.ByLetter))
                {
                    l_comm.Parameters.Add("@ByLetter", System.Data.SqlDbType.NVarChar, 20).Value = p_ifld.ByLetter;
                }
                if (!String.IsNullOrEmpty(p_ifld.Alphabet))
                {
                    l_comm.Parameters.Add("@Alphabet", System.Data.SqlDbType.NVarChar, 2000).Value = p_ifld.Alphabet;
                }
                // SingleResult asks the provider for the first result set only. The reader is
                // disposed in the finally below even if mapping a row throws.
                SqlDataReader l_dr = l_comm.ExecuteReader(CommandBehavior.SingleResult);
                try
                {


                    // With no rows the loop is skipped and AllItemsCountForPageing keeps whatever
                    // value NewsArticles starts with.
                    if (l_dr.HasRows)
                    {
                        while (l_dr.Read())
                        {
                            Article l_ad = new Article();

                            // A column read with a direct cast and no DBNull check throws
                            // InvalidCastException when it is NULL. The outer catch then logs the
                            // error, and only the rows mapped before it stay in the result. A
                            // column guarded by a DBNull test leaves the Article's own default in
                            // place when it is NULL.
                            l_ad.ArticleID = (int)l_dr["ArticleID"];
                            
                            if (l_dr["RecurringID"] != DBNull.Value)
                            {
                                l_ad.RecurringID = (int)l_dr["RecurringID"];
                            }
                            l_ad.PortalID = (int)l_dr["PortalID"];
                            
                            if (l_dr["UserID"] != DBNull.Value)
                            {
                                l_ad.UserID = (int)l_dr["UserID"];
                            }
                            
                            l_ad.Title = (String)l_dr["Title"];

                            if (l_dr["SubTitle"] != DBNull.Value)
                            {
                                l_ad.SubTitle = (String)l_dr["SubTitle"];
                            }

                            if (l_dr["Summary"] != DBNull.Value)
                            {
                                l_ad.Summary = (String)l_dr["Summary"];
                            }

                            if (l_dr["ArticleText"] != DBNull.Value)
                            {
                                l_ad.ArticleText = (String)l_dr["ArticleText"];
                            }

                            if (l_dr["ArticleImage"] != DBNull.Value)
                            {
                                l_ad.ArticleImage = (String)l_dr["ArticleImage"];
                            }

                            // Each of the four timestamps is passed, together with the portal's
                            // TimeZone, through StringHelpers.ConvertFromUTCAndRemoveDST before it
                            // is assigned. A NULL in any of them throws as described above.
                            l_ad.DateAdded = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)l_dr["DateAdded"], portalSettings.TimeZone);
                            l_ad.LastModified = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)l_dr["LastModified"], portalSettings.TimeZone);
                            l_ad.PublishDate = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)l_dr["PublishDate"], portalSettings.TimeZone);
                            l_ad.ExpireDate = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)l_dr["ExpireDate"], portalSettings.TimeZone);

                            l_ad.Approved = (bool)l_dr["Approved"];
                            l_ad.Featured = (bool)l_dr["Featured"];

                            l_ad.NumberOfViews = (int)l_dr["NumberOfViews"];

                            if (l_dr["RatingValue"] != DBNull.Value)
                            {
                                // The unboxing cast to Decimal succeeds only when the column comes
                                // back as a SQL decimal or numeric value; a float or int value
                                // makes it throw.
                                l_ad.RatingValue = (Decimal)l_dr["RatingValue"];
                            }

                            l_ad.RatingCount = (int)l_dr["RatingCount"];
                            l_ad.AllowComments = (bool)l_dr["AllowComments"];
                            l_ad.Active = (bool)l_dr["Active"];
                            l_ad.TitleLink = (String)l_dr["TitleLink"];
                            if (l_dr["DetailType"] != DBNull.Value)
                            {
                                l_ad.DetailType = (String)l_dr["DetailType"];
                            }

                            if (l_dr["DetailTypeData"] != DBNull.Value)
                            {
                                l_ad.DetailTypeData = (String)l_dr["DetailTypeData"];
                            }

                            if (l_dr["DetailsTemplate"] != DBNull.Value)
                            {
                                l_ad.DetailsTemplate = (String)l_dr["DetailsTemplate"];
                            }

                            if (l_dr["DetailsTheme"] != DBNull.Value)
                            {
                                l_ad.DetailsTheme = (String)l_dr["DetailsTheme"];
                            }

                            if (l_dr["GalleryPosition"] != DBNull.Value)
                            {
                                l_ad.GalleryPosition = (String)l_dr["GalleryPosition"];
                            }

                            if (l_dr["GalleryDisplayType"] != DBNull.Value)
                            {
                                l_ad.GalleryDisplayType = (String)l_dr["GalleryDisplayType"];
                            }

                            l_ad.ShowMainImage = (bool)l_dr["ShowMainImage"];
                            l_ad.ShowMainImageFront = (bool)l_dr["ShowMainImageFront"];

                            if(l_dr["GalleryDisplayType"] != DBNull.Value)
                            {
                                l_ad.GalleryDisplayType = (String)l_dr["GalleryDisplayType"];
                            }

                            if (l_dr["CommentsTheme"] != DBNull.Value)
                            {
                                l_ad.CommentsTheme = (String)l_dr["CommentsTheme"];
                            }

                            if (l_dr["ArticleImageFolder"] != DBNull.Value)
                            {
                                l_ad.ArticleImageFolder = (String)l_dr["ArticleImageFolder"];
                            }

                            if (l_dr["NumberOfComments"] != DBNull.Value)
                            {
                                l_ad.NumberOfComments = (int)l_dr["NumberOfComments"];
                            }
                            l_ad.ArticleImageSet = (bool)l_dr["ArticleImageSet"];
                            if (l_dr["MetaDesc"] != DBNull.Value)
                            {
                                l_ad.MetaDecription = (String)l_dr["MetaDesc"];
                            }

                            if (l_dr["MetaKeywords"] != DBNull.Value)
                            {
                                l_ad.MetaKeywords = (String)l_dr["MetaKeywords"];
                            }

                            if (l_dr["DisplayStyle"] != DBNull.Value)
                            {
                                l_ad.DisplayStyle = (String)l_dr["DisplayStyle"];
                            }

                            if (l_dr["CFGroupeID"] != DBNull.Value)
                            {
                                l_ad.CFGroupeID = (int)l_dr["CFGroupeID"];
                            }

                            if (l_dr["DetailTarget"] != DBNull.Value)
                            {
                                l_ad.DetailTarget = (String)l_dr["DetailTarget"];
                            }
                            l_ad.ArticleFromRSS = (bool)l_dr["ArticleFromRSS"];
                            l_ad.HasPermissions = (bool)l_dr["HasPermissions"];

                            l_ad.EventArticle = (bool)l_dr["EventArticle"];

                            l_ad.DetailMediaType = (String)l_dr["DetailMediaType"];
                            if (l_dr["DetailMediaData"] != DBNull.Value)
                            {
                                l_ad.DetailMediaData = (String)l_dr["DetailMediaData"];
                            }

                            if (l_dr["AuthorAliasName"] != DBNull.Value)
                            {
                                l_ad.AuthorAliasName = (String)l_dr["AuthorAliasName"];
                            }
                            
                            l_ad.ShowGallery = (bool)l_dr["ShowGallery"];
                            if (l_dr["ArticleGalleryID"] != DBNull.Value)
                            {
                                l_ad.ArticleGalleryID = (int)l_dr["ArticleGalleryID"];
                            }

                            if (l_dr["MainImageTitle"] != DBNull.Value)
                            {
                                l_ad.MainImageTitle = (String)l_dr["MainImageTitle"];
                            }

                            if (l_dr["MainImageDescription"] != DBNull.Value)
                            {
                                l_ad.MainImageDescription = (String)l_dr["MainImageDescription"];
                            }
                            // Count is read twice per row: once into the article and once into
                            // AllItemsCountForPageing below.
                            l_ad.Count = (int)l_dr["Count"];
                            // These permission columns are compared as text with "1". A NULL
                            // becomes an empty string and gives false, and a bit value would read
                            // as "True" and also give false, so only a numeric 1 or the string "1"
                            // yields true.
                            l_ad.UserCanApprove = l_dr["UserCanApprove"].ToString() == "1";
                            l_ad.UserCanPublish = l_dr["UserCanPublish"].ToString() == "1";
                            // ToString turns a NULL CategoryIDs into an empty string, and
                            // Convert.ToString does the same for a NULL AdditionalFields. Both
                            // helpers therefore receive a non-null string.
                            AddCategoryToArticle(l_ad, l_dr["CategoryIDs"].ToString());
                            AddAdditionalFields(l_ad,Convert.ToString(l_dr["AdditionalFields"]));
                            l_ad.UserCanEdit = l_dr["UserCanEdit"].ToString() == "1";
                            if (l_dr["ContactEmail"] != DBNull.Value)
                            {
                                l_ad.ContactEmail = (String)l_dr["ContactEmail"];
                            }
                            if (l_dr["DetailsArticleImage"] != DBNull.Value)
                            {
                                l_ad.DetailsArticleImage = (String)l_dr["DetailsArticleImage"];
                            }

                            // Each row overwrites the paging total, so the last row read decides
                            // it; if rows carried different values, the last one would win.
                            results.AllItemsCountForPageing = (int)l_dr["Count"];
                            results.listArticle.Add(l_ad);
                        }
                    }
                }
                finally
                {
                    // The using blocks cover only the connection and the command, so the reader is
                    // disposed here explicitly.
                    if (l_dr != null) l_dr.Dispose();
                }
                }
            }
            catch (Exception exc)
            {
                // The error is logged under this method's name with the current request's portal
                // settings, not the portalSettings argument, and is then swallowed. Nothing is
                // rethrown, so execution continues to the return below.
                DataAccess.LogException(exc, "NewsDataDB::SearchEventsListData", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }

            // The same object comes back on success and on failure; after a failure it holds any
            // articles mapped before the exception.
            return results;
        }
        #endregion


    }
}
