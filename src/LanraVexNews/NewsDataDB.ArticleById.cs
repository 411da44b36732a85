/*
 * Loads one news article by its ID within a portal. It runs a single-row SELECT against a
 * table-valued database function and, when a row comes back, copies its columns into a new
 * Article. Properties are left at their defaults wherever a guarded nullable column holds DBNull.
 * Timestamps go through the portal time-zone helper only when portal settings are passed in. The
 * result is null when nothing matches, so callers must check for null before using it.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using System.Data.SqlTypes;
using DotNetNuke.Security.Roles;
using System.Net.Mail;
using DotNetNuke.Services.Mail;
using System.Dynamic;


namespace EvriRen.Modules.LanraVexNews
{
    public static partial class NewsDataDB
    {
        #region Article Functions

        /// <summary>
        /// Returns null when the function yields no row for the ArticleID and PortalID pair.
        /// PortalID filters the query, while portalSettings only decides whether the four date
        /// columns go through the time-zone helper.
        /// </summary>
        public static Article GetArticle(int ArticleID, int PortalID, DotNetNuke.Entities.Portals.PortalSettings portalSettings, bool DaylightSavingTime)
        {
            // Stays null unless a row is read, which is how a missing article reaches the caller.
            Article article = null;

            // The connection comes from the shared connection manager and is disposed when this
            // block ends. The command and reader inside it are disposed first, innermost first.
            using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
            {
                // The SQL text calls the article function with @ArticleID and @PortalID, and the
                // values go in through the @ArticleID and @PortalID parameters below, so
                // both need to stay in step with how that text refers to them.
                using (SqlCommand command = new SqlCommand("SELECT * FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "EasyDNN_Article_GetBy_ArticleID_PortalID(@ArticleID, @PortalID)", connection))
                {
                    // Typed Int parameters keep the two IDs out of the SQL text; only the
                    // owner-and-qualifier prefix is concatenated into it.
                    command.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
                    command.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;

                    // SingleRow lets the provider stop after the first row. Only one Read is done
                    // below, so any further rows the function produced would never be looked at.
                    using (SqlDataReader reader = command.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        // HasRows is false when there is no match, so the method falls through and
                        // returns null.
                        if (reader.HasRows)
                        {
                            article = new Article();

                            // Read moves the reader onto the first row and must come before any
                            // column is accessed.
                            reader.Read();

                            // ArticleID is taken from the argument rather than from the row, since
                            // the function was filtered by it; PortalID is read from the row.
                            article.ArticleID = ArticleID;
                            article.PortalID = (int)reader["PortalID"];
                            // Nullable columns follow one pattern: compare against DBNull.Value
                            // first and only then cast, so a NULL leaves the property at its
                            // default, which is null for string and int?. Unboxing the boxed int
                            // straight to int? works because the value is known not to be DBNull
                            // at that point.
                            if (reader["UserID"] != DBNull.Value)
                                article.UserID = (int?)reader["UserID"];
                            if (reader["Title"] != DBNull.Value)
                                article.Title = (string)reader["Title"];
                            if (reader["SubTitle"] != DBNull.Value)
                                article.SubTitle = (string)reader["SubTitle"];
                            if (reader["Summary"] != DBNull.Value)
                                article.Summary = (string)reader["Summary"];
                            if (reader["ArticleText"] != DBNull.Value)
                                article.ArticleText = (string)reader["ArticleText"];
                            if (reader["ArticleImage"] != DBNull.Value)
                                article.ArticleImage = (string)reader["ArticleImage"];
                            // With settings, each stored timestamp is passed through
                            // ConvertFromUTCAndRemoveDST together with the portal's TimeZone.
                            // Without settings, the raw database values are used unchanged.
                            if (portalSettings != null)
                            {
                                article.DateAdded = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)reader["DateAdded"], portalSettings.TimeZone);
                                article.LastModified = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)reader["LastModified"], portalSettings.TimeZone);
                                article.PublishDate = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)reader["PublishDate"], portalSettings.TimeZone);
                                article.ExpireDate = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)reader["ExpireDate"], portalSettings.TimeZone);
                            }
                            else
                            {
                                // Callers passing null settings get the date values exactly as
                                // stored, with no time-zone handling applied.
                                article.DateAdded = (DateTime)reader["DateAdded"];
                                article.LastModified = (DateTime)reader["LastModified"];
                                article.PublishDate = (DateTime)reader["PublishDate"];
                                article.ExpireDate = (DateTime)reader["ExpireDate"];
                            }
                            // These direct casts assume the columns are never NULL. A DBNull here
                            // would throw InvalidCastException, abort the whole load and unwind
                            // through the using blocks.
                            article.Approved = (bool)reader["Approved"];
                            article.Featured = (bool)reader["Featured"];
                            article.NumberOfViews = (int)reader["NumberOfViews"];
                            // The value is unboxed to decimal?, so the column must come back as a
                            // SQL decimal or numeric; another numeric type such as float would
                            // fail the cast.
                            if (reader["RatingValue"] != DBNull.Value)
                                article.RatingValue = (decimal?)reader["RatingValue"];
                            article.RatingCount = (int)reader["RatingCount"];
                            article.AllowComments = (bool)reader["AllowComments"];

                            article.Active = (bool)reader["Active"];

                            if (reader["TitleLink"] != DBNull.Value)
                                article.TitleLink = (string)reader["TitleLink"];

                            if (reader["DetailType"] != DBNull.Value)
                                article.DetailType = (string)reader["DetailType"];

                            if (reader["DetailTypeData"] != DBNull.Value)
                                article.DetailTypeData = (string)reader["DetailTypeData"];

                            if (reader["DetailsTemplate"] != DBNull.Value)
                                article.DetailsTemplate = (string)reader["DetailsTemplate"];

                            if (reader["DetailsTheme"] != DBNull.Value)
                                article.DetailsTheme = (string)reader["DetailsTheme"];

                            if (reader["GalleryPosition"] != DBNull.Value)
                                article.GalleryPosition = (string)reader["GalleryPosition"];

                            if (reader["GalleryDisplayType"] != DBNull.Value)
                                article.GalleryDisplayType = (string)reader["GalleryDisplayType"];

                            // ShowMainImage and ShowMainImageFront are read without a DBNull
                            // check, so the function must supply a value for both.
                            article.ShowMainImage = (bool)reader["ShowMainImage"];
                            article.ShowMainImageFront = (bool)reader["ShowMainImageFront"];

                            if (reader["GalleryDisplayType"] != DBNull.Value)
                                article.GalleryDisplayType = (string)reader["GalleryDisplayType"];

                            if (reader["CommentsTheme"] != DBNull.Value)
                                article.CommentsTheme = (string)reader["CommentsTheme"];

                            if (reader["ArticleImageFolder"] != DBNull.Value)
                                article.ArticleImageFolder = (string)reader["ArticleImageFolder"];

                            // NumberOfComments is nullable here, unlike RatingCount, so a NULL
                            // count leaves the property null rather than zero.
                            if (reader["NumberOfComments"] != DBNull.Value)
                                article.NumberOfComments = (int?)reader["NumberOfComments"];

                            article.ArticleImageSet = (bool)reader["ArticleImageSet"];

                            if (reader["MetaDecription"] != DBNull.Value)
                                article.MetaDecription = (string)reader["MetaDecription"];

                            if (reader["MetaKeywords"] != DBNull.Value)
                                article.MetaKeywords = (string)reader["MetaKeywords"];

                            if (reader["DisplayStyle"] != DBNull.Value)
                                article.DisplayStyle = (string)reader["DisplayStyle"];

                            if (reader["CFGroupeID"] != DBNull.Value)
                                article.CFGroupeID = (int?)reader["CFGroupeID"];

                            if (reader["DetailTarget"] != DBNull.Value)
                                article.DetailTarget = (string)reader["DetailTarget"];

                            // ArticleFromRSS has a DBNull guard even though it is a bool, so the
                            // property keeps its default when the column is NULL.
                            if (reader["ArticleFromRSS"] != DBNull.Value)
                                article.ArticleFromRSS = (bool)reader["ArticleFromRSS"];
                            if (reader["CleanArticleData"] != DBNull.Value)
                                article.CleanArticleData = (string)reader["CleanArticleData"];
                            // HasPermissions is copied as returned; this method does no permission
                            // check of its own against it.
                            article.HasPermissions = (bool)reader["HasPermissions"];

                            article.EventArticle = (bool)reader["EventArticle"];

                            if (reader["DetailMediaType"] != DBNull.Value)
                                article.DetailMediaType = (string)reader["DetailMediaType"];

                            if (reader["DetailMediaData"] != DBNull.Value)
                                article.DetailMediaData = (string)reader["DetailMediaData"];

                            if (reader["AuthorAliasName"] != DBNull.Value)
                                article.AuthorAliasName = (string)reader["AuthorAliasName"];

                            article.ShowGallery = (bool)reader["ShowGallery"];

                            if (reader["ArticleGalleryID"] != DBNull.Value)
                                article.ArticleGalleryID = (int?)reader["ArticleGalleryID"];

                            article.HideDefaultLocale = (bool)reader["HideDefaultLocale"];

                            if (reader["MainImageTitle"] != DBNull.Value)
                                article.MainImageTitle = (string)reader["MainImageTitle"];

                            if (reader["MainImageDescription"] != DBNull.Value)
                                article.MainImageDescription = (string)reader["MainImageDescription"];

                            if (reader["DetailsDocumentsTemplate"] != DBNull.Value)
                                article.DetailsDocumentsTemplate = (string)reader["DetailsDocumentsTemplate"];

                            if (reader["DetailsLinksTemplate"] != DBNull.Value)
                                article.DetailsLinksTemplate = (string)reader["DetailsLinksTemplate"];

                            if (reader["DetailsRelatedArticlesTemplate"] != DBNull.Value)
                                article.DetailsRelatedArticlesTemplate = (string)reader["DetailsRelatedArticlesTemplate"];

                            if (reader["ContactEmail"] != DBNull.Value)
                                article.ContactEmail = (string)reader["ContactEmail"];

                            if (reader["TitleTag"] != DBNull.Value)
                                article.TitleTag = (string)reader["TitleTag"];

                            // The two meta tag columns are cast without a DBNull check, so a NULL
                            // in either would throw. When an article is returned, both therefore
                            // hold strings taken from the row.
                            article.OpenGraphMetaTags = (string)reader["OpenGraphMetaTags"];
                            article.TwitterCardMetaTags = (string)reader["TwitterCardMetaTags"];

                            if (reader["StructuredDataJSON"] != DBNull.Value)
                                article.StructuredDataJSON = (string)reader["StructuredDataJSON"];

                            // The vote counts and RevisionHistoryEntryID are read as plain int, so
                            // the function must return values rather than NULL for these columns.
                            article.GoodVotesCount = (int)reader["GoodVotesCount"];
                            article.BadVotesCount = (int)reader["BadVotesCount"];

                            article.RevisionHistoryEntryID = (int)reader["RevisionHistoryEntryID"];

                            // WorkflowId stays null when the column is NULL, which lets callers
                            // tell "no workflow" apart from any real ID.
                            if (reader["WorkflowId"] != DBNull.Value)
                                article.WorkflowId = (int?)reader["WorkflowId"];

                            article.Published = (bool)reader["Published"];

                            if (reader["DetailsArticleImage"] != DBNull.Value)
                                article.DetailsArticleImage = (string)reader["DetailsArticleImage"];

                            // SimpleForumTopicId is the last column read. A column added to the
                            // function needs a matching assignment here, or it is silently
                            // ignored.
                            if (reader["SimpleForumTopicId"] != DBNull.Value)
                                article.SimpleForumTopicId = (int?)reader["SimpleForumTopicId"];

                        }
                    }
                }
            }

            // The reader, command and connection have all been disposed by now, and the returned
            // article holds only values copied out of the row.
            return article;
        }
    }
    #endregion
}
