/*
 * Reads news articles and their category links from SQL Server for one portal. One method loads a
 * single article row and fills an Article field by field. When portal settings are given, it
 * passes the row's dates through a time-zone conversion for that portal. It then hands a
 * comma-joined list of the article's category IDs to AddCategoryToArticle. The other two methods
 * work as a pair over the Articles_and_Categories link table: one returns a page of ID and title
 * pairs for a category, and the other counts all rows that match the same category and portal
 * filter. Each query prefixes table names with the owner-and-qualifier string from
 * QuasaRiaConnectionManager. The single-article loader lets database errors reach the caller,
 * while the paging and counting methods log them and return what they have.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using DotNetNuke.Entities.Portals;

namespace EvriRen.Modules.LanraVexNews
{
    public static partial class NewsDataDB
    {
        #region Article

        /// <summary>
        /// Returns null when no row matches both ArticleID and PortalID, so an article stored under
        /// another portal is treated as not found. Exceptions from the query or from any cast below
        /// are not caught here and reach the caller.
        /// </summary>
        public static Article GetArticleWithCategories(int ArticleID, int PortalID, PortalSettings portalSettings, bool DaylightSavingTime)
        {
            Article myArticle = null;
            // The connection is used as returned, with no Open call in this method, so it must
            // already be open for ExecuteReader to succeed. The using block disposes it when the
            // method leaves.
            using (SqlConnection myConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                // The C_Names column comes from a correlated subquery. FOR XML PATH('')
                // concatenates ',' plus each CategorieID linked to the article into one string,
                // and STUFF then removes the first LEN(',') = 1 character. For linked IDs 3 and 7
                // the subquery yields ",3,7", which STUFF turns into "3,7". With no link rows the
                // inner result is NULL, so C_Names is NULL. Despite its alias, the column carries
                // category IDs.
                using (SqlCommand mySearchCommand = new SqlCommand($@"
                -- Get Article With Categories
                SELECT  
                        [ArticleID]
                        ,[PortalID] 
                        ,[UserID]
                        ,[Title]
                        ,[SubTitle]
                        ,[Summary]
                        ,[ArticleText]
                        ,[ArticleImage]
                        ,[DetailType]
                        ,[DetailTypeData]
                        ,[DateAdded]
                        ,[LastModified]
                        ,[PublishDate]
                        ,[ExpireDate]
                        ,[Approved]
                        ,[Featured]
                        ,[NumberOfViews]
                        ,[RatingValue]
                        ,[RatingCount]
                        ,[AllowComments]
                        ,[Active]
                        ,[TitleLink]
                        ,[ArticleImageFolder]
                        ,[DetailsTemplate]
                        ,[DetailsTheme]
                        ,[GalleryPosition]
                        ,[GalleryDisplayType]
                        ,[ShowMainImage]
                        ,[ShowMainImageFront]
                        ,[CommentsTheme]
                        ,[NumberOfComments]
                        ,[ArticleImageSet]
                        ,[MetaDecription]
                        ,[MetaKeywords]
                        ,[DisplayStyle]
                        ,[CFGroupeID]
                        ,[DetailTarget]
                        ,[ArticleFromRSS]
                        ,[CleanArticleData]
                        ,[HasPermissions]
                        ,[EventArticle]
                        ,[DetailMediaType]
                        ,[DetailMediaData]
                        ,[AuthorAliasName]
                        ,[ShowGallery]
                        ,[ArticleGalleryID]
                        ,[HideDefaultLocale]
                        ,[MainImageTitle]
                        ,[MainImageDescription]
                        ,[DetailsDocumentsTemplate]
                        ,[DetailsLinksTemplate]
                        ,[DetailsRelatedArticlesTemplate]
                        ,[ContactEmail]
                        ,[TitleTag]
                        ,[OpenGraphMetaTags]
                        ,[TwitterCardMetaTags]
                        ,[StructuredDataJSON]
                        ,[GoodVotesCount]
                        ,[BadVotesCount]
                        ,[RevisionHistoryEntryID]
                        ,[WorkflowId]
                        ,[Published]
                        ,[SimpleForumTopicId]
                        ,(SELECT STUFF((SELECT  ',' + CAST(XCC.CategorieID AS NVARCHAR(MAX))
                        FROM {QuasaRiaConnectionManager.GetOwnerAndQualifier()}Articles_and_Categories XCC where XCC.ArticleID = A.ArticleID
                                          FOR XML PATH('')), 1, LEN(','), '')
                        )  AS C_Names
                FROM {QuasaRiaConnectionManager.GetOwnerAndQualifier()}Articles A WHERE ArticleID=@ArticleID AND PortalID=@PortalID", myConnection)) {

                    // ArticleID and PortalID are bound as typed parameters; only the
                    // owner-and-qualifier prefix is spliced into the SQL text.
                    mySearchCommand.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
                    mySearchCommand.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;

                    // SingleRow tells the provider that only one row is wanted, and at most one is
                    // read below.
                    using (SqlDataReader myDataReader = mySearchCommand.ExecuteReader(CommandBehavior.SingleRow)) {
                        // HasRows guards the single Read, so a missing article leaves myArticle
                        // null instead of producing an empty Article.
                        if (myDataReader.HasRows) {
                            myArticle = new Article();
                            myDataReader.Read();
                            // The ID is copied from the argument rather than the reader; the WHERE
                            // clause makes the two equal.
                            myArticle.ArticleID = ArticleID;
                            myArticle.PortalID = (int)myDataReader["PortalID"];
                            // Nullable columns are copied only when they are not DBNull, so the
                            // matching Article properties keep their initial values. Columns cast
                            // without this check, such as PortalID, Approved or the four dates,
                            // must never be NULL, or the cast throws InvalidCastException.
                            if (myDataReader["UserID"] != DBNull.Value) {
                                myArticle.UserID = (int)myDataReader["UserID"];
                            }
                            if (myDataReader["Title"] != DBNull.Value) {
                                myArticle.Title = (string)myDataReader["Title"];
                            }

                            if (myDataReader["SubTitle"] != DBNull.Value) {
                                myArticle.SubTitle = (string)myDataReader["SubTitle"];
                            }
                            if (myDataReader["Summary"] != DBNull.Value) {
                                myArticle.Summary = (string)myDataReader["Summary"];
                            }
                            if (myDataReader["ArticleText"] != DBNull.Value) {
                                myArticle.ArticleText = (string)myDataReader["ArticleText"];
                            }
                            if (myDataReader["ArticleImage"] != DBNull.Value) {
                                myArticle.ArticleImage = (string)myDataReader["ArticleImage"];
                            }
                            // With portal settings, each of the four dates is passed through
                            // StringHelpers.ConvertFromUTCAndRemoveDST together with the portal's
                            // TimeZone. Without settings, the raw stored values are returned
                            // unchanged, so callers passing null get the times exactly as stored.
                            if (portalSettings != null) {
                                myArticle.DateAdded = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)myDataReader["DateAdded"], portalSettings.TimeZone);
                                myArticle.LastModified = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)myDataReader["LastModified"], portalSettings.TimeZone);
                                myArticle.PublishDate = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)myDataReader["PublishDate"], portalSettings.TimeZone);
                                myArticle.ExpireDate = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)myDataReader["ExpireDate"], portalSettings.TimeZone);
                            } else {
                                myArticle.DateAdded = (DateTime)myDataReader["DateAdded"];
                                myArticle.LastModified = (DateTime)myDataReader["LastModified"];
                                myArticle.PublishDate = (DateTime)myDataReader["PublishDate"];
                                myArticle.ExpireDate = (DateTime)myDataReader["ExpireDate"];
                            }
                            // These unboxing casts need the column's SQL type to map exactly (bit
                            // to bool, int to int); a column of bigint or tinyint would fail the
                            // cast.
                            myArticle.Approved = (bool)myDataReader["Approved"];
                            myArticle.Featured = (bool)myDataReader["Featured"];
                            myArticle.NumberOfViews = (int)myDataReader["NumberOfViews"];
                            if (myDataReader["RatingValue"] != DBNull.Value) {
                                // RatingValue is unboxed as decimal, so the column must be a
                                // decimal or numeric type.
                                myArticle.RatingValue = (decimal)myDataReader["RatingValue"];
                            }   
                            myArticle.RatingCount = (int)myDataReader["RatingCount"];
                            myArticle.AllowComments = (bool)myDataReader["AllowComments"];
                            myArticle.Active = (bool)myDataReader["Active"];
                            if (myDataReader["TitleLink"] != DBNull.Value) {
                                myArticle.TitleLink = (string)myDataReader["TitleLink"];
                            }
                            if (myDataReader["DetailType"] != DBNull.Value) {
                                myArticle.DetailType = (string)myDataReader["DetailType"];
                            }
                            if (myDataReader["DetailTypeData"] != DBNull.Value) {
                                myArticle.DetailTypeData = (string)myDataReader["DetailTypeData"];
                            }
                            if (myDataReader["DetailsTemplate"] != DBNull.Value) {
                                myArticle.DetailsTemplate = (string)myDataReader["DetailsTemplate"];
                            }
                            if (myDataReader["DetailsTheme"] != DBNull.Value) {
                                myArticle.DetailsTheme = (string)myDataReader["DetailsTheme"];
                            }
                            if (myDataReader["GalleryPosition"] != DBNull.Value) {
                                myArticle.GalleryPosition = (string)myDataReader["GalleryPosition"];
                            }
                            if (myDataReader["GalleryDisplayType"] != DBNull.Value) {
                                myArticle.GalleryDisplayType = (string)myDataReader["GalleryDisplayType"];
                            }
                            myArticle.ShowMainImage = (bool)myDataReader["ShowMainImage"];
                            myArticle.ShowMainImageFront = (bool)myDataReader["ShowMainImageFront"];                            
                            if (myDataReader["GalleryDisplayType"] != DBNull.Value) {
                                myArticle.GalleryDisplayType = (string)myDataReader["GalleryDisplayType"];
                            }
                            if (myDataReader["CommentsTheme"] != DBNull.Value) {
                                myArticle.CommentsTheme = (string)myDataReader["CommentsTheme"];
                            }
                            if (myDataReader["ArticleImageFolder"] != DBNull.Value) {
                                myArticle.ArticleImageFolder = (string)myDataReader["ArticleImageFolder"];
                            }
                            if (myDataReader["NumberOfComments"] != DBNull.Value) {
                                myArticle.NumberOfComments = (int)myDataReader["NumberOfComments"];
                            }
                            myArticle.ArticleImageSet = (bool)myDataReader["ArticleImageSet"];
                            if (myDataReader["MetaDecription"] != DBNull.Value) {
                                myArticle.MetaDecription = (string)myDataReader["MetaDecription"];
                            }
                            if (myDataReader["MetaKeywords"] != DBNull.Value) {
                                myArticle.MetaKeywords = (string)myDataReader["MetaKeywords"];
                            }
                            if (myDataReader["DisplayStyle"] != DBNull.Value) {
                                myArticle.DisplayStyle = (string)myDataReader["DisplayStyle"];
                            }
                            if (myDataReader["CFGroupeID"] != DBNull.Value) {
                                myArticle.CFGroupeID = (int)myDataReader["CFGroupeID"];
                            }
                            if (myDataReader["DetailTarget"] != DBNull.Value) {
                                myArticle.DetailTarget = (string)myDataReader["DetailTarget"];
                            }
                            if (myDataReader["ArticleFromRSS"] != DBNull.Value) {
                                myArticle.ArticleFromRSS = (bool)myDataReader["ArticleFromRSS"];
                            }
                            if (myDataReader["CleanArticleData"] != DBNull.Value) {
                                myArticle.CleanArticleData = (string)myDataReader["CleanArticleData"];
                            }
                            myArticle.HasPermissions = (bool)myDataReader["HasPermissions"];
                            myArticle.EventArticle = (bool)myDataReader["EventArticle"];
                            if (myDataReader["DetailMediaType"] != DBNull.Value) {
                                myArticle.DetailMediaType = (string)myDataReader["DetailMediaType"];
                            }
                            if (myDataReader["DetailMediaData"] != DBNull.Value) {
                                myArticle.DetailMediaData = (string)myDataReader["DetailMediaData"];
                            }
                            if (myDataReader["AuthorAliasName"] != DBNull.Value) {
                                myArticle.AuthorAliasName = (string)myDataReader["AuthorAliasName"];
                            }
                            myArticle.ShowGallery = (bool)myDataReader["ShowGallery"];
                            if (myDataReader["ArticleGalleryID"] != DBNull.Value) {
                                myArticle.ArticleGalleryID = (int)myDataReader["ArticleGalleryID"];
                            }
                            myArticle.HideDefaultLocale = (bool)myDataReader["HideDefaultLocale"];
                            if (myDataReader["MainImageTitle"] != DBNull.Value) {
                                myArticle.MainImageTitle = (string)myDataReader["MainImageTitle"];
                            }
                            if (myDataReader["MainImageDescription"] != DBNull.Value) {
                                myArticle.MainImageDescription = (string)myDataReader["MainImageDescription"];
                            }
                            if (myDataReader["DetailsDocumentsTemplate"] != DBNull.Value) {
                                myArticle.DetailsDocumentsTemplate = (string)myDataReader["DetailsDocumentsTemplate"];
                            }
                            if (myDataReader["DetailsLinksTemplate"] != DBNull.Value) {
                                myArticle.DetailsLinksTemplate = (string)myDataReader["DetailsLinksTemplate"];
                            }
                            if (myDataReader["DetailsRelatedArticlesTemplate"] != DBNull.Value) {
                                myArticle.DetailsRelatedArticlesTemplate = (string)myDataReader["DetailsRelatedArticlesTemplate"];
                            }
                            if (myDataReader["ContactEmail"] != DBNull.Value) {
                                myArticle.ContactEmail = (string)myDataReader["ContactEmail"];
                            }
                            if (myDataReader["TitleTag"] != DBNull.Value) {
                                myArticle.TitleTag = (string)myDataReader["TitleTag"];
                            }
                            // These two meta tag columns are read with no DBNull check, so a NULL
                            // in either throws here.
                            myArticle.OpenGraphMetaTags = (string)myDataReader["OpenGraphMetaTags"];
                            myArticle.TwitterCardMetaTags = (string)myDataReader["TwitterCardMetaTags"];
                            if (myDataReader["StructuredDataJSON"] != DBNull.Value) {
                                myArticle.StructuredDataJSON = (string)myDataReader["StructuredDataJSON"];
                            }
                            // Vote counts and RevisionHistoryEntryID are read as required ints
                            // with no DBNull check.
                            myArticle.GoodVotesCount = (int)myDataReader["GoodVotesCount"];
                            myArticle.BadVotesCount = (int)myDataReader["BadVotesCount"];
                            myArticle.RevisionHistoryEntryID = (int)myDataReader["RevisionHistoryEntryID"];
                            // Workflow
                            if (myDataReader["WorkflowId"] != DBNull.Value) {
                                myArticle.WorkflowId = (int)myDataReader["WorkflowId"];
                            }
                            myArticle.Published = (bool)myDataReader["Published"];
                            // SimpleForumTopicId
                            if (myDataReader["SimpleForumTopicId"] != DBNull.Value) {
                                myArticle.SimpleForumTopicId = (int)myDataReader["SimpleForumTopicId"];
                            }
                            // C_Names
                            AddCategoryToArticle(myArticle, myDataReader["C_Names"].ToString());
                        }
                    }
                }
            }
            return myArticle;
        }

        /// <summary>
        /// Returns one page of ID and title pairs for articles linked to CategoryID, ordered by
        /// highest ID first. itemsFrom and itemsTo are 1-based, inclusive row positions. The query
        /// has no conditions on permissions, Approved, Active or publish dates.
        /// </summary>
        public static List<NewsDataController.ArticleFilter> GetArticlesByCategoryWithoutPermissions(int PortalID, int itemsFrom, int itemsTo, int CategoryID, List<int> PortalSharingIdList)
        {
            // The sharing list is flattened into a string that is spliced directly into the SQL as
            // an IN list. A null or empty string switches the filter to the home portal alone.
            string PortalSharingIdList_string = StringHelpers.ToString(PortalSharingIdList, ',');
            // Computed before the try so the catch block can use it in the log message.
            string OwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            // Created outside the try, so a failure partway through reading returns the rows
            // already added rather than nothing.
            List<NewsDataController.ArticleFilter> result = new List<NewsDataController.ArticleFilter>();
            try {
                using (SqlConnection myConnection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // ROW_NUMBER numbers the joined rows by ArticleID descending, starting at 1,
                    // and the outer WHERE keeps the inclusive window. For itemsFrom 11 and itemsTo
                    // 20, the 11th through 20th highest article IDs come back. With sharing string
                    // "2,5" and PortalID 0, the portal clause reads (PortalID = @PortalID OR
                    // PortalID IN (2,5)). The outer ORDER BY is needed because the numbering
                    // inside the derived table does not fix the order of the final result. A
                    // duplicate link row for the same article and category would give that article
                    // two row numbers.
                    using (SqlCommand mySearchCommand = new SqlCommand($@"
                          -- Get Articles By Category
                        SELECT * FROM
                        (SELECT a.ArticleID, Title,ROW_NUMBER() OVER (ORDER BY a.ArticleID DESC)  AS RowNumber
                          FROM {OwnerAndQualifier}Articles a
                          INNER JOIN {OwnerAndQualifier}Articles_and_Categories ac ON ac.ArticleID = a.ArticleID
                          WHERE ac.CategorieID=@CategorieID AND
                          {(string.IsNullOrEmpty(PortalSharingIdList_string) ? @"PortalID = @PortalID" : $@"(PortalID = @PortalID OR PortalID IN ({PortalSharingIdList_string}))")})
                        AS RowConstrainedResult WHERE RowNumber >= @minItemIdNo AND RowNumber <= @maxItemIdNo
                        ORDER BY ArticleID DESC", myConnection)) {

                        mySearchCommand.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                        // If itemsFrom exceeds itemsTo, or both lie past the last row number, the
                        // window is empty and an empty list is returned.
                        mySearchCommand.Parameters.Add("@minItemIdNo", SqlDbType.Int).Value = itemsFrom;
                        mySearchCommand.Parameters.Add("@maxItemIdNo", SqlDbType.Int).Value = itemsTo;
                        mySearchCommand.Parameters.Add("@CategorieID", SqlDbType.Int).Value = CategoryID;

                        // SingleResult matches the one SELECT in this batch. Rows are added in the
                        // order the reader returns them, which the outer ORDER BY fixes.
                        using (SqlDataReader myDataReader = mySearchCommand.ExecuteReader(CommandBehavior.SingleResult))
                        {
                            if (myDataReader.HasRows)
                            {
                                while (myDataReader.Read())
                                {
                                    NewsDataController.ArticleFilter af = new NewsDataController.ArticleFilter();
                                    af.ArticleID = (int)myDataReader["ArticleID"];
                                    // ToString turns a NULL title into an empty string instead of
                                    // throwing.
                                    af.Title = myDataReader["Title"].ToString();
                                    result.Add(af);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)  {
                // Errors are logged against the prefixed Articles table name with the current
                // portal's settings and then swallowed. Callers cannot tell a failure from an
                // empty page.
                DataAccess.LogException(exc, $"{ OwnerAndQualifier }Articles", 1, PortalController.GetCurrentPortalSettings());
            }
            return result;
        }

        /// <summary>
        /// Counts articles linked to CategoryID in the home portal or any shared portal. It uses
        /// the same join and portal clause as GetArticlesByCategoryWithoutPermissions, so the total
        /// matches the rows that method can page through. Returns 0 both when nothing matches and
        /// when the query fails.
        /// </summary>
        public static int CountAllArticlesByCategoryWithoutPermissions(int PortalID, int CategoryID, List<int> PortalSharingIdList)
        {
            string PortalSharingIdList_string = StringHelpers.ToString(PortalSharingIdList, ',');
            // Despite its name, strCmdText holds only the owner-and-qualifier prefix placed before
            // each table name.
            string strCmdText = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            int tmpint = 0;

            try {
                using (SqlConnection myConnection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // COUNT over the join counts link rows. An article linked twice to the same
                    // category would be counted twice, matching how the paging query would list
                    // it.
                    using (SqlCommand mySearchCommand = new SqlCommand($@"
                          -- Count All Articles By Category Without Permissions
                          SELECT  COUNT(ar.ArticleID) 
                          FROM {strCmdText}Articles ar 
                          INNER JOIN {strCmdText}Articles_and_Categories ac ON ac.ArticleID = ar.ArticleID 
                          WHERE ac.CategorieID=@CategorieID  
                          AND  { (string.IsNullOrEmpty(PortalSharingIdList_string) ? @"PortalID = @PortalID" : $@"(PortalID = @PortalID OR PortalID IN ({PortalSharingIdList_string}))") }", myConnection)) {
                        mySearchCommand.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                        mySearchCommand.Parameters.Add("@CategorieID", SqlDbType.Int).Value = CategoryID;
                        // COUNT without GROUP BY always yields one int row, so ExecuteScalar
                        // returns a boxed int that unboxes directly. tmpint stays 0 if an
                        // exception occurs first.
                        tmpint = (int)mySearchCommand.ExecuteScalar();
                    }
                }
            }
            catch (Exception exc) {
                // The exception is logged and swallowed, and tmpint keeps its initial 0.
                DataAccess.LogException(exc, $"{ strCmdText }Articles", 1, PortalController.GetCurrentPortalSettings());
            }
            return tmpint;
        }

        #endregion
    }
}
