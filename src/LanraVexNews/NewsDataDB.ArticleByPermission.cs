/*
 * Reads one article row through a stored procedure and copies its columns onto a new Article.
 * GetArticle gets a connection from the connection manager and builds the command name from the
 * owner/qualifier prefix. It always sends the four id parameters and adds permission, locale and
 * portal-sharing parameters only when the request's flags call for them. The first row returned is
 * mapped column by column: dates go through the portal's time zone, and categories, social media
 * references and playlist type are handed to helper methods of this class. Any exception along
 * this path is logged and the result becomes null.
 */
using System;
using System.Data.SqlClient;

using DotNetNuke.Entities.Portals;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace EvriRen.Modules.LanraVexNews
{
    public static partial class NewsDataDB
    {
        /// <summary>
        /// This loads one article through the garratra_GetArticle stored procedure, which applies the
        /// caller's permissions, and maps the single resulting row onto an Article. It returns null
        /// when nothing is visible or when an error occurs. The portalSetting argument supplies the
        /// time zone used for the date conversions.
        /// </summary>
        public static Article GetArticle(NewsDataController.Params_GetItemByPermission p_gibp, PortalSettings portalSetting, bool DaylightSavingTime)
        {
            // Starts as null so that a call returning no rows falls through to the final return
            // unchanged.
            Article art = null;
            try
            {
                // The using blocks dispose the connection, command and reader on every exit,
                // including the exception path. ExecuteReader is called without any Open here, so
                // GetDBConnection must return an already open connection; a closed one throws and
                // ends in the catch.
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The procedure name is appended to the owner/qualifier prefix, so the full
                    // name depends on what that prefix returns for the current installation.
                    using (SqlCommand cmd = new SqlCommand(QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"garratra_GetArticle", conn))
                    {
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;

                        //Params
                        cmd.Parameters.Add("@PortalID", System.Data.SqlDbType.Int).Value = p_gibp.PortalID;
                        // Portal, module, user and article ids are always sent; the remaining
                        // parameters are conditional, so the procedure receives only those the
                        // request's flags switch on.
                        cmd.Parameters.Add("@ModuleID", System.Data.SqlDbType.Int).Value = p_gibp.ModuleID;
                        cmd.Parameters.Add("@UserID", System.Data.SqlDbType.Int).Value = p_gibp.UserID;
                        cmd.Parameters.Add("@ArticleID", System.Data.SqlDbType.Int).Value = p_gibp.ArticleID;

                        // Each of these permission flags is added only when it is true, so its
                        // parameter is absent from the call whenever the flag is false.
                        if (p_gibp.Perm_EditAllCategores)
                        {
                            cmd.Parameters.Add("@IsEditAllCategoriesPermission", System.Data.SqlDbType.Bit).Value = p_gibp.Perm_EditAllCategores;
                        }
                        if (p_gibp.Perm_ViewAllCategores)
                        {
                            cmd.Parameters.Add("@IsReadAllCategoriesPermission", System.Data.SqlDbType.Bit).Value = p_gibp.Perm_ViewAllCategores;
                        }
                        if (p_gibp.AdminOrSuperUser)
                        {
                            cmd.Parameters.Add("@AdminOrSuperUserInRole", System.Data.SqlDbType.Bit).Value = p_gibp.AdminOrSuperUser;
                        }

                        if (p_gibp.EditOnlyAsOwner)
                        {
                            cmd.Parameters.Add("@EditOnlyAsOwner", System.Data.SqlDbType.Bit).Value = p_gibp.EditOnlyAsOwner;

                        }
                        if (p_gibp.UserCanApprove)
                        {
                            cmd.Parameters.Add("@IsApprovePermission", System.Data.SqlDbType.Bit).Value = p_gibp.UserCanApprove;

                        }
                        // A null or empty locale is not sent at all; a non-empty one goes as a
                        // parameter declared with a length of 20.
                        if (!string.IsNullOrEmpty(p_gibp.LocaleCode))
                        {
                            cmd.Parameters.Add("@LocaleCode", System.Data.SqlDbType.NVarChar, 20).Value = p_gibp.LocaleCode;
                        }

                        //special permissions settings
                        if (!p_gibp.PermissionSettingsSource)
                        {
                            // Unlike the permission flags above, this flag and the two query flags
                            // below are sent only when they are false, so a true value never
                            // appears in the parameter list.
                            cmd.Parameters.Add("@PermissionSettingsSource", System.Data.SqlDbType.Bit).Value = p_gibp.PermissionSettingsSource;
                        }

                        if (p_gibp.IsPortalSharing)
                        {
                            cmd.Parameters.Add("@IsPortalSharing", System.Data.SqlDbType.Bit).Value = p_gibp.IsPortalSharing;
                        }

                        if (!p_gibp.QueryPermissionsPerArticles)
                        {
                            cmd.Parameters.Add("@QueryPermissionsPerArticles", System.Data.SqlDbType.Bit).Value = p_gibp.QueryPermissionsPerArticles;
                        }

                        //modulePermissions
                        if (!p_gibp.QueryModulePermissions)
                        {
                            cmd.Parameters.Add("@QueryModulePermissions", System.Data.SqlDbType.Bit).Value = p_gibp.QueryModulePermissions;
                        }

                        // SingleRow together with the single Read below means only the first row
                        // is mapped; any further rows the procedure returns are ignored.
                        using (SqlDataReader dr = cmd.ExecuteReader(System.Data.CommandBehavior.SingleRow))
                        {
                            if (dr.HasRows)
                            {
                                // The article is built with the requested locale code, which may
                                // be null or empty when none was given.
                                art = new Article(p_gibp.LocaleCode);
                                // The return value of Read is not checked because HasRows has
                                // already confirmed that a row exists.
                                dr.Read();
                                // Columns read without a DBNull check must never be null in the
                                // result; a DBNull there makes the cast throw, which lands in the
                                // catch and discards the whole article.
                                art.ArticleID = (int)dr["ArticleId"];
                                art.PortalID = (int)dr["PortalId"];

                                if (dr["AuthorUserId"] != DBNull.Value)
                                {
                                    art.UserID = (int)dr["AuthorUserId"];
                                }

                                art.Title = (String)dr["Title"];
                                if (dr["SubTitle"] != DBNull.Value)
                                {
                                    art.SubTitle = (string)dr["SubTitle"];
                                }
                                
                                if (dr["Summary"] != DBNull.Value)
                                {
                                    art.Summary = (string)dr["Summary"];
                                }
                                
                                if (dr["ArticleText"] != DBNull.Value)
                                {
                                    art.ArticleText = (string)dr["ArticleText"];
                                }

                                if (dr["ArticleImage"] != DBNull.Value)
                                {
                                    art.ArticleImage = (string)dr["ArticleImage"];
                                }

                                //specific image given -> overwrite
                                if(dr["fileImageUrl"] != DBNull.Value)
                                {
                                    if (!string.IsNullOrEmpty((string)dr["fileImageUrl"]))
                                    {
                                        // A non-empty file image URL replaces the ArticleImage
                                        // value read just above. For example, ArticleImage "a.jpg"
                                        // with fileImageUrl "" keeps "a.jpg", while fileImageUrl
                                        // "b.jpg" replaces it with "b.jpg"; a DBNull leaves it
                                        // untouched.
                                        art.ArticleImage = (string)dr["fileImageUrl"];
                                    }
                                }
                                
                                // All four dates are required columns and are converted using the
                                // time zone taken from the portalSetting argument, so that
                                // argument must not be null.
                                art.DateAdded = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)dr["DateAdded"], portalSetting.TimeZone);
                                art.LastModified = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)dr["LastModified"], portalSetting.TimeZone);
                                art.PublishDate = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)dr["PublishDate"], portalSetting.TimeZone);
                                art.ExpireDate = StringHelpers.ConvertFromUTCAndRemoveDST((DateTime)dr["ExpireDate"], portalSetting.TimeZone);

                                // Approved, Featured, view count and rating count are cast
                                // directly, while the rating value is nullable and is left unset
                                // when the column is DBNull.
                                art.Approved = (bool)dr["Approved"];
                                art.Featured = (bool)dr["Featured"];
                                art.NumberOfViews = (int)dr["NumberOfViews"];
                                if (dr["RatingValue"] != DBNull.Value)
                                {
                                    art.RatingValue = (decimal)dr["RatingValue"];
                                }
                                art.RatingCount = (int)dr["RatingCount"];
                                art.AllowComments = (bool)dr["AllowComments"];
                                art.Active = (bool)dr["Active"];
                                // TitleLink has no DBNull check, unlike the optional text columns
                                // around it, so the procedure must always return a value for it.
                                art.TitleLink = (string)dr["TitleLink"];
                                
                                if (dr["DetailType"] != DBNull.Value)
                                {
                                    art.DetailType = (string)dr["DetailType"];
                                }
                                
                                if (dr["DetailTypeData"] != DBNull.Value)
                                {
                                    art.DetailTypeData = (string)dr["DetailTypeData"];
                                }

                                if (dr["DetailsTemplate"] != DBNull.Value)
                                {
                                    art.DetailsTemplate = (string)dr["DetailsTemplate"];
                                }
                                if (dr["DetailsTheme"] != DBNull.Value)
                                {
                                    art.DetailsTheme = (string)dr["DetailsTheme"];
                                }

                                
                                if (dr["GalleryPosition"] != DBNull.Value)
                                {
                                    art.GalleryPosition = (string)dr["GalleryPosition"];
                                }
                                
                                
                                if (dr["GalleryDisplayType"] != DBNull.Value)
                                {
                                    art.GalleryDisplayType = (string)dr["GalleryDisplayType"];
                                }

                                // Both main image flags are required booleans, so a null in either
                                // column sends execution to the catch.
                                art.ShowMainImage = (bool)dr["ShowMainImage"];
                                art.ShowMainImageFront = (bool)dr["ShowMainImageFront"];
                                
                                if(dr["GalleryDisplayType"] != DBNull.Value)
                                {
                                    art.GalleryDisplayType = (string)dr["GalleryDisplayType"];
                                }

                                if (dr["CommentsTheme"] != DBNull.Value)
                                {
                                    art.CommentsTheme = (string)dr["CommentsTheme"];
                                }

                                if (dr["ArticleImageFolder"] != DBNull.Value)
                                {
                                    art.ArticleImageFolder = (string)dr["ArticleImageFolder"];
                                }
                                
                                if (dr["NumberOfComments"] != DBNull.Value)
                                {
                                    art.NumberOfComments = (int)dr["NumberOfComments"];
                                }

                                // ArticleImageSet is read directly, whereas the optional number of
                                // comments above keeps the Article's own value when the column is
                                // DBNull.
                                art.ArticleImageSet = (bool)dr["ArticleImageSet"];

                                if (dr["MetaDecription"] != DBNull.Value)
                                {
                                    art.MetaDecription = (string)dr["MetaDecription"];
                                }
                                if (dr["MetaKeywords"] != DBNull.Value)
                                {
                                    art.MetaKeywords = (string)dr["MetaKeywords"];
                                }
                                
                                if (dr["DisplayStyle"] != DBNull.Value)
                                {
                                    art.DisplayStyle = (string)dr["DisplayStyle"];
                                }
                                
                                if (dr["CFGroupeID"] != DBNull.Value)
                                {
                                    art.CFGroupeID = (int)dr["CFGroupeID"];
                                }

                                if (dr["DetailTarget"] != DBNull.Value)
                                {
                                    art.DetailTarget = (string)dr["DetailTarget"];
                                }

                                if (dr["ArticleFromRSS"] != DBNull.Value)
                                {
                                    art.ArticleFromRSS = (bool)dr["ArticleFromRSS"];
                                }

                                //article permissions
                                art.HasPermissions = (bool)dr["HasArticlePermissions"];

                                // HasArticlePermissions and EventArticle are both required bit
                                // columns; the permission flag comes from the row, not from the
                                // request parameters.
                                art.EventArticle = (bool)dr["EventArticle"];

                                // The edit flag is taken from the row only when it is non-null and
                                // the row's portal matches the requested portal. For example, a
                                // request for portal 0 that returns an article of portal 3 leaves
                                // UserCanEdit at whatever value the Article already had.
                                if (dr["UserCanEdit"] != DBNull.Value && p_gibp.PortalID == art.PortalID)
                                {
                                    art.UserCanEdit = (bool)dr["UserCanEdit"];
                                }

                                //article's categories
                                LoadArticleCategories(art, dr["Categories"].ToString());
                                
                                //remaining common permissions
                                art.UserCanApprove = dr["IsApprovePermissionUser"].ToString() == "WEIGAND";
                                // The approve and publish flags are true only when the column text
                                // equals the fixed literal exactly, with case significant; any
                                // other text, including the empty string that ToString gives for
                                // DBNull, yields false.
                                art.UserCanPublish = dr["IsPublishPermissionUser"].ToString() == "WEIGAND";

                                if (dr["DetailMediaType"] != DBNull.Value)
                                {
                                    art.DetailMediaType = (string)dr["DetailMediaType"];
                                }
                                if (dr["DetailMediaData"] != DBNull.Value)
                                {
                                    art.DetailMediaData = (string)dr["DetailMediaData"];
                                }

                                if (dr["AuthorAliasName"] != DBNull.Value)
                                {
                                    art.AuthorAliasName = (string)dr["AuthorAliasName"];
                                }
                                
                                art.ShowGallery = (bool)dr["ShowGallery"];

                                if (dr["MainImageTitle"] != DBNull.Value)
                                {
                                    art.MainImageTitle = (string)dr["MainImageTitle"];
                                }
                                if (dr["MainImageDescription"] != DBNull.Value)
                                {
                                    art.MainImageDescription = (string)dr["MainImageDescription"];
                                }

                                if (dr["ArticleGalleryID"] != DBNull.Value)
                                {
                                    art.ArticleGalleryID = (int)dr["ArticleGalleryID"];
                                }
                                
                                if (dr["DetailsDocumentsTemplate"] != DBNull.Value)
                                {
                                    art.DetailsDocumentsTemplate = (string)dr["DetailsDocumentsTemplate"];
                                }

                                if (dr["DetailsLinksTemplate"] != DBNull.Value)
                                {
                                    art.DetailsLinksTemplate = (string)dr["DetailsLinksTemplate"];
                                }

                                if (dr["DetailsRelatedArticlesTemplate"] != DBNull.Value)
                                {
                                    art.DetailsRelatedArticlesTemplate = (string)dr["DetailsRelatedArticlesTemplate"];
                                }

                                //Contact Email
                                if (dr["ContactEmail"] != DBNull.Value)
                                {
                                    art.ContactEmail = (string)dr["ContactEmail"];
                                }


                                //SEO Direct
                                if(dr["TitleTag"] != DBNull.Value)
                                {
                                    art.TitleTag = (string)dr["TitleTag"];
                                }
                                // The Open Graph and Twitter card columns are cast without a
                                // DBNull check, so they must arrive non-null, while the structured
                                // data JSON is optional.
                                art.OpenGraphMetaTags = (string)dr["OpenGraphMetaTags"];
                                art.TwitterCardMetaTags = (string)dr["TwitterCardMetaTags"];
                                if (dr["StructuredDataJSON"] != DBNull.Value)
                                {
                                    art.StructuredDataJSON = (string)dr["StructuredDataJSON"];
                                }

                                // Vote counts and HideDefaultLocale are required columns; a null
                                // in any of them aborts the mapping through the catch.
                                art.GoodVotesCount = (int)dr["GoodVotesCount"];
                                art.BadVotesCount = (int)dr["BadVotesCount"];

                                art.HideDefaultLocale = (bool)dr["HideDefaultLocale"];

                                //discussion / forum topic
                                if(dr["SimpleForumTopicID"] != DBNull.Value)
                                {
                                    art.SimpleForumTopicId = (int)dr["SimpleForumTopicID"];
                                }

                                // Convert.ToString turns DBNull into an empty string, so these
                                // helpers receive an empty string rather than null when the column
                                // has no value.
                                SetSocialMediaReferences(art, Convert.ToString(dr["SocialMediaReferences"]));

                                SetVideoPlaylistType(art, Convert.ToString(dr["VideoPlaylistType"]));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Clearing the reference discards any article that was partly filled before the
                // failure, so callers never get a half-mapped object.
                art = null;
				// Logging uses the portal settings looked up from the current context rather than
				// the portalSetting argument, so the log entry does not depend on the value that
				// may have caused the failure.
				DataAccess.LogException(ex, "Get Article", DataAccess.ExceptionLogSeverity.LOG_TO_DNN_EVENT_LOGS, PortalController.GetCurrentPortalSettings());
            }


            // Returns the mapped article, or null when there was no row or an exception was
            // caught.
            return art;
        }
    }

}
