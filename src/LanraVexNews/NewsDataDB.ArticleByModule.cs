/*
 * Reads one news article from SQL Server through a stored procedure and maps the returned row onto
 * an Article object. GetArticle gets a connection and an owner/qualifier prefix from
 * QuasaRiaConnectionManager. It binds the portal, module and article ids plus the optional locale
 * and sharing flags, then reads at most one row. Nullable columns are checked against DBNull and
 * dates are shifted from UTC into the portal's time zone. Locale and custom portal data are passed
 * on to SetLocaleProperties and SetCustomPortalField, and any exception is logged and gives null,
 * the same result as a missing row.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DotNetNuke;
using System.Web;
using System.Web.UI;
using DotNetNuke.Entities.Portals;
using System.Data.SqlTypes;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security.Roles;
using DotNetNuke.Common.Utilities;

namespace EvriRen.Modules.LanraVexNews
{
    /// <summary>
    /// Handles any interaction with the Data Store for the Extension.
    /// </summary>
    public static partial class NewsDataDB
    {
            /// <summary>
            /// Returns a single Article based on the requested Portal, Module and the ArticleID, or null if none is found.
            /// </summary>
            public static Article GetArticle(int moduleId, int articleId, string localeCode, bool isPortalSharing, PortalSettings portalSetting, bool DaylightSavingTime)
        {
                // Stays null unless the reader returns a row, so callers get null both for "not
                // found" and for any failure caught below.
                Article article = null;

                try
            {
                // The nested using blocks dispose the reader, command and connection in reverse
                // order, even when one of the casts below throws.
                using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The procedure name gets the owner and qualifier prefix, so the call reaches
                    // the procedure under whatever owner the connection manager reports.
                    using (SqlCommand command = new SqlCommand(QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexNews_Article_GetArticle", connection))
                    {
                        command.CommandType = CommandType.StoredProcedure;
                        // The portal id comes from portalSetting, not from a separate argument; a
                        // null portalSetting throws here and ends in the catch with a null result.
                        command.Parameters.Add("@PortalId", SqlDbType.Int).Value = portalSetting.PortalId;
                        command.Parameters.Add("@ModuleId", SqlDbType.Int).Value = moduleId;
                        command.Parameters.Add("@ArticleID", SqlDbType.Int).Value = articleId;
                        // For a null or empty locale the parameter is left off entirely, so the
                        // procedure gets no value for it rather than an empty string.
                        if (!String.IsNullOrEmpty(localeCode))
                            command.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = localeCode;
                        // Only a true flag is sent; for false the parameter is omitted, just as
                        // for a missing locale.
                        if(isPortalSharing) command.Parameters.Add("@IsPortalSharing", SqlDbType.Bit).Value = isPortalSharing;
                        // SingleRow asks the provider for one row only; if the procedure matched
                        // several, only the first is mapped.
                        using (SqlDataReader reader = command.ExecuteReader(CommandBehavior.SingleRow))
                        {
                            // HasRows guards the single Read, so an Article is created only when a
                            // row exists.
                            if (reader.HasRows)
                            {
                                article = new Article();

                                reader.Read();

                                // Columns read with a bare cast and no DBNull check must be
                                // non-NULL and of exactly the cast type, because unboxing NULL or
                                // a different numeric type throws InvalidCastException, which the
                                // catch turns into a null result.
                                article.ArticleID = (int)reader["ArticleID"];
                                article.PortalID = (int)reader["PortalID"];
                                if (reader["UserID"] != DBNull.Value)
                                    article.UserID = (int)reader["UserID"];
                                article.Title = (string)reader["Title"];
                                if (reader["SubTitle"] != DBNull.Value)
                                    article.SubTitle = (string)reader["SubTitle"];
                                if (reader["Summary"] != DBNull.Value)
                                    article.Summary = (string)reader["Summary"];
                                if (reader["ArticleText"] != DBNull.Value)
                                    article.ArticleText = (string)reader["ArticleText"];
                                if (reader["ArticleImage"] != DBNull.Value)
                                    article.ArticleImage = (string)reader["ArticleImage"];
                                // Example: ArticleImage "a.jpg" and OriginalArticleImage
                                // "a-orig.jpg" give "a-orig.jpg"; if the original is NULL or "",
                                // the value stays "a.jpg".
                                if (reader["OriginalArticleImage"] != DBNull.Value && !string.IsNullOrEmpty((string)reader["OriginalArticleImage"]))
                                    article.ArticleImage = (string)reader["OriginalArticleImage"];
                                // DateTimes are stored in UTC, so they are converted to the portal time zone
                                article.DateAdded = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)reader["DateAdded"], portalSetting.TimeZone);
                                // The same conversion is applied to all four dates, and none of
                                // these columns is checked for DBNull.
                                article.LastModified = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)reader["LastModified"], portalSetting.TimeZone);
                                article.PublishDate = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)reader["PublishDate"], portalSetting.TimeZone);       
                                article.ExpireDate = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)reader["ExpireDate"], portalSetting.TimeZone);
                                article.Approved = (bool)reader["Approved"];
                                article.Featured = (bool)reader["Featured"];
                                article.NumberOfViews = (int)reader["NumberOfViews"];
                                if (reader["RatingValue"] != DBNull.Value)
                                    article.RatingValue = (decimal)reader["RatingValue"];
                                article.RatingCount = (int)reader["RatingCount"];
                                article.AllowComments = (bool)reader["AllowComments"];                                
                                article.Active = (bool)reader["Active"];
                                // Unlike the neighbouring text columns, TitleLink has no DBNull
                                // check and must be non-NULL.
                                article.TitleLink = (string)reader["TitleLink"];
                                if (reader["DetailType"] != DBNull.Value)
                                    article.DetailType = (string)reader["DetailType"];
                                if(reader["DetailTypeData"] != DBNull.Value)
                                    article.DetailTypeData = (string)reader["DetailTypeData"];
                                if (reader["DetailTemplate"] != DBNull.Value)
                                    article.DetailsTemplate = (string)reader["DetailTemplate"];
                                if (reader["ThemeDetail"] != DBNull.Value)
                                    article.DetailsTheme = (string)reader["ThemeDetail"];
                                if (reader["ViewArticleGallery"] != DBNull.Value)
                                    article.GalleryPosition = (string)reader["ViewArticleGallery"];
                                if (reader["ViewGalleryStyle"] != DBNull.Value)
                                    article.GalleryDisplayType = (string)reader["ViewGalleryStyle"];
                                article.ShowMainImage = (bool)reader["ShowMainImage"];                                
                                article.ShowMainImageFront = (bool)reader["ShowMainImageFront"];
                                if (reader["ViewGalleryStyle"] != DBNull.Value)
                                    article.GalleryDisplayType = (string)reader["ViewGalleryStyle"];
                                if (reader["CommentTheme"] != DBNull.Value)
                                    article.CommentsTheme = (string)reader["CommentTheme"];
                                if (reader["ArticleImageFolder"] != DBNull.Value)
                                    article.ArticleImageFolder = (string)reader["ArticleImageFolder"];
                                // When NULL, NumberOfComments keeps whatever default Article gives
                                // it.
                                if (reader["NumberOfComments"] != DBNull.Value)
                                    article.NumberOfComments = (int)reader["NumberOfComments"];
                                article.ArticleImageSet = (bool)reader["ArticleImageSet"];
                                if (reader["MetaDescription"] != DBNull.Value)
                                    article.MetaDecription = (string)reader["MetaDescription"];
                                if (reader["MetaKeywords"] != DBNull.Value)
                                    article.MetaKeywords = (string)reader["MetaKeywords"];
                                if (reader["DisplayStyle"] != DBNull.Value)
                                    article.DisplayStyle = (string)reader["DisplayStyle"];
                                if (reader["CFGroupeID"] != DBNull.Value)
                                    article.CFGroupeID = (int)reader["CFGroupeID"];
                                if (reader["DetailTarget"] != DBNull.Value)
                                    article.DetailTarget = (string)reader["DetailTarget"];
                                if (reader["ArticleFromRSS"] != DBNull.Value)
                                    article.ArticleFromRSS = (bool)reader["ArticleFromRSS"];
                                article.HasPermissions = (bool)reader["HasPermissions"];
                                article.EventArticle = (bool)reader["EventArticle"];
                                // The edit flag is set only when the article belongs to the
                                // current portal. Example: PortalID 3 read while the current
                                // portal is 0 leaves UserCanEdit at the Article default, whatever
                                // the column holds.
                                if (reader["UserCanEdit"] != DBNull.Value && article.PortalID == portalSetting.PortalId)
                                    article.UserCanEdit = (int)reader["UserCanEdit"] == 1; //Check result, 1 = true, 0 = false
                                // ToString on DBNull gives an empty string, so SetLocaleProperties
                                // gets "" rather than null when no locale data is returned.
                                SetLocaleProperties(article, reader["ArticleLocale"].ToString());
                                // The value is compared as text. An int 1 prints "1" and gives
                                // true, while 0 or NULL (empty text) gives false.
                                article.UserCanApprove = reader["UserCanApprove"].ToString() == "1";
                                article.UserCanPublish = reader["UserCanPublish"].ToString() == "1";
                                if (reader["MediaType"] != DBNull.Value)
                                    article.DetailMediaType = (string)reader["MediaType"];
                                if (reader["MediaData"] != DBNull.Value)
                                    article.DetailMediaData = (string)reader["MediaData"];
                                if (reader["AuthorAliasName"] != DBNull.Value)
                                    article.AuthorAliasName = (string)reader["AuthorAliasName"];
                                article.ShowGallery = (bool)reader["ShowGallery"];
                                if (reader["MainImageTitle"] != DBNull.Value)
                                    article.MainImageTitle = (string)reader["MainImageTitle"];
                                if (reader["MainImageDescription"] != DBNull.Value)
                                    article.MainImageDescription = (string)reader["MainImageDescription"];
                                if (reader["ArticleGalleryID"] != DBNull.Value)
                                    article.ArticleGalleryID = (int)reader["ArticleGalleryID"];
                                if (reader["DetailsDocumentsTemplate"] != DBNull.Value)
                                    article.DetailsDocumentsTemplate = (String)reader["DetailsDocumentsTemplate"];

                                if (reader["DetailsLinksTemplate"] != DBNull.Value)
                                    article.DetailsLinksTemplate = (String)reader["DetailsLinksTemplate"];

                                if (reader["DetailsRelatedArticlesTemplate"] != DBNull.Value)
                                    article.DetailsRelatedArticlesTemplate = (String)reader["DetailsRelatedArticlesTemplate"];

                                //Article Contact Email
                                if (reader["ArticleContactEmail"] != DBNull.Value)
                                    article.ContactEmail = (string)reader["ArticleContactEmail"];

                                //Data to Support SEO Updates
                                if (reader["TitleTag"] != DBNull.Value)
                                    article.TitleTag = (string)reader["TitleTag"];
                                // Both meta tag columns are cast without a DBNull check, so the
                                // procedure must return non-NULL text for them.
                                article.OpenGraphMetaTags = (string)reader["OpenGraphMetaTags"];
                                article.TwitterCardMetaTags = (string)reader["TwitterCardMetaTags"];
                                if (reader["StructuredDataJSON"] != DBNull.Value)
                                    article.StructuredDataJSON = (string)reader["StructuredDataJSON"];
                                // The vote counts must be non-NULL ints for the unboxing casts to
                                // succeed.
                                article.GoodVotesCount = (int)reader["GoodVotesCount"];
                                article.BadVotesCount = (int)reader["BadVotesCount"];

                                // hide default locale
                                article.HideDefaultLocale = (bool)reader["HideDefaultLocale"];

                                // Convert.ToString also turns DBNull into an empty string, so
                                // SetCustomPortalField is never handed null from a NULL column.
                                SetCustomPortalField(article, Convert.ToString(reader["CustomPortalField"]));
                                if (reader["SimpleForumTopicID"] != DBNull.Value)
                                    article.SimpleForumTopicId = (int)reader["SimpleForumTopicID"];
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // The reset is needed because the exception may come after the Article was created
                // and partly filled; without it, a half-populated object would be returned.
                article = null;
                // Logging uses the portal settings from PortalController's current context rather
                // than the portalSetting argument.
                DataAccess.LogException(exc, "NewsDataDB.GetArticle", 1, PortalController.GetCurrentPortalSettings());
            }

            // Returns the mapped article, or null when no row matched or any step threw.
            return article;
        }
    }
}
