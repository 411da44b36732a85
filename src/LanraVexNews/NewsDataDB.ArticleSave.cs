/*
 * Saves news articles and their per-locale translations to SQL Server, and sets one per-article
 * display flag. Each method gets a connection from QuasaRiaConnectionManager and builds a T-SQL
 * batch with the owner/qualifier prefix pasted into the table names. It binds the values as typed
 * parameters and runs the batch once. The article save checks for the row, then runs UPDATE or
 * INSERT in the same batch, reads back the ID and writes it onto the Article object. Localization
 * rows are keyed on ArticleId and LocaleCode, so they depend on that ID. The two save methods log
 * and swallow failures, while the flag update lets exceptions reach its caller.
 */
using System.Data.SqlClient;
using System.Data;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Security.Roles;
using System.Data.Common;
using System;

namespace EvriRen.Modules.LanraVexNews
{
    public static partial class NewsDataDB
	{
        /// <summary>
        /// Writes every article column in a single UPDATE keyed on ArticleID, or INSERTs the article
        /// when no row has that ID. The permissions only decide whether the UPDATE includes
        /// ExpireDate. It returns the saved article's ID, or 0 when the call fails.
        /// </summary>
        public static int ArticleInsertUpdate(Article article, PermissionsController.Permissions permissions) {
            // The prefix is concatenated into the SQL text because table names cannot be passed as
            // parameters; only column values travel as parameters.
            string strOwnserQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            // Stays 0 unless ExecuteScalar completes, so 0 is what callers get for any failure
            // caught below.
            int result = 0;
            try {
                // The using block disposes the connection on every exit, including when an
                // exception jumps to the catch.
                using (SqlConnection myConnection = QuasaRiaConnectionManager.GetDBConnection()) {
                    string sql = "";
                    // @ResultID is set by whichever branch runs and is returned by the final
                    // SELECT, so both paths report an ID the same way.
                    sql += "DECLARE @ResultID int ";
                    // The UPDATE writes ExpireDate only when no permissions are given or the caller
                    // may set expiry. Otherwise the stored expiry date is left as it is, even though
                    // @ExpireDate is still added below.
                    sql += "IF EXISTS (SELECT ArticleID FROM " + strOwnserQualifier + "LanraVexnewsArticle WHERE ArticleID = @ArticleID) BEGIN UPDATE " + strOwnserQualifier + "LanraVexnewsArticle SET UserID = @UserID,Title = @Title,SubTitle = @SubTitle,Summary = @Summary,ArticleText = @ArticleText,ArticleImage = @ArticleImage,DateAdded = @DateAdded,LastModified = @LastModified,PublishDate = @PublishDate" + (permissions == null || permissions.PublishExpire ? ",ExpireDate = @ExpireDate" : "") + ",NumberOfViews = @NumberOfViews,Rating = @Rating,RatingCount = @RatingCount,TitleLink = @TitleLink,DetailType = @DetailType,DetailTypeData = @DetailTypeData,DetailsTemplate = @DetailsTemplate,DetailsTheme = @DetailsTheme,GalleryPosition = @GalleryPosition,GalleryDisplayType = @GalleryDisplayType,CommentsTheme = @CommentsTheme,ArticleImageFolder = @ArticleImageFolder,NumberOfComments = @NumberOfComments,TitleTag = @TitleTag,MetaDecription = @MetaDecription,MetaKeywords = @MetaKeywords,DisplayStyle = @DisplayStyle,DetailTarget = @DetailTarget,CleanArticleData = @CleanArticleData,ArticleFromRSS = @ArticleFromRSS,HasPermissions = @HasPermissions,EventArticle = @EventArticle,DetailMediaType = @DetailMediaType,DetailMediaData = @DetailMediaData,AuthorAliasName = @AuthorAliasName,ShowGallery = @ShowGallery ,ArticleGalleryID = @ArticleGalleryID,MainImageTitle  = @MainImageTitle,MainImageDescription = @MainImageDescription,Featured = @Featured ,Approved = @Approved ,AllowComments = @AllowComments ,Active = @Active ,ShowMainImage = @ShowMainImage ,ShowMainImageFront = @ShowMainImageFront ,ArticleImageSet = @ArticleImageSet ,CFGroupeID = @CFGroupeID ,DetailsDocumentsTemplate = @DetailsDocumentsTemplate ,DetailsLinksTemplate =@DetailsLinksTemplate,DetailsRelatedArticlesTemplate =@DetailsRelatedArticlesTemplate ,ContactEmail=@ContactEmail ,OpenGraphMetaTags=@OpenGraphMetaTags ,TwitterCardMetaTags=@TwitterCardMetaTags ,StructuredDataJSON=@StructuredDataJSON,WorkflowId=@WorkflowId,Published=@Published,DetailsArticleImage=@DetailsArticleImage,PortalID=@PortalID WHERE (ArticleID = @ArticleID); SET @ResultID = @ArticleID END ";
                    // A new article, whose ID is not in the table yet, is inserted and gets its ID from
                    // the table; the batch returns the saved article's ID.
                    sql += "ELSE BEGIN INSERT INTO " + strOwnserQualifier + "LanraVexnewsArticle (UserID,Title,SubTitle,Summary,ArticleText,ArticleImage,DateAdded,LastModified,PublishDate,ExpireDate,NumberOfViews,Rating,RatingCount,TitleLink,DetailType,DetailTypeData,DetailsTemplate,DetailsTheme,GalleryPosition,GalleryDisplayType,CommentsTheme,ArticleImageFolder,NumberOfComments,TitleTag,MetaDecription,MetaKeywords,DisplayStyle,DetailTarget,CleanArticleData,ArticleFromRSS,HasPermissions,EventArticle,DetailMediaType,DetailMediaData,AuthorAliasName,ShowGallery,ArticleGalleryID,MainImageTitle,MainImageDescription,Featured,Approved,AllowComments,Active,ShowMainImage,ShowMainImageFront,ArticleImageSet,CFGroupeID,DetailsDocumentsTemplate,DetailsLinksTemplate,DetailsRelatedArticlesTemplate,ContactEmail,OpenGraphMetaTags,TwitterCardMetaTags,StructuredDataJSON,WorkflowId,Published,DetailsArticleImage,PortalID) "
                        + "VALUES (@UserID,@Title,@SubTitle,@Summary,@ArticleText,@ArticleImage,@DateAdded,@LastModified,@PublishDate,@ExpireDate,@NumberOfViews,@Rating,@RatingCount,@TitleLink,@DetailType,@DetailTypeData,@DetailsTemplate,@DetailsTheme,@GalleryPosition,@GalleryDisplayType,@CommentsTheme,@ArticleImageFolder,@NumberOfComments,@TitleTag,@MetaDecription,@MetaKeywords,@DisplayStyle,@DetailTarget,@CleanArticleData,@ArticleFromRSS,@HasPermissions,@EventArticle,@DetailMediaType,@DetailMediaData,@AuthorAliasName,@ShowGallery,@ArticleGalleryID,@MainImageTitle,@MainImageDescription,@Featured,@Approved,@AllowComments,@Active,@ShowMainImage,@ShowMainImageFront,@ArticleImageSet,@CFGroupeID,@DetailsDocumentsTemplate,@DetailsLinksTemplate,@DetailsRelatedArticlesTemplate,@ContactEmail,@OpenGraphMetaTags,@TwitterCardMetaTags,@StructuredDataJSON,@WorkflowId,@Published,@DetailsArticleImage,@PortalID); SET @ResultID = SCOPE_IDENTITY() END "
                        + "SELECT @ResultID;";

                    // Every placeholder in the batch text must get a parameter of the same name
                    // below. A missing one makes SQL Server reject the whole batch, and the catch
                    // turns that into a 0 result.
                    using (SqlCommand myCommand = new SqlCommand(sql, myConnection)) {
                        // @ArticleID drives the EXISTS test and the UPDATE's WHERE. The INSERT
                        // column list has no ArticleID, so for a new article (for example ID 0,
                        // matching no row) this value is only looked up and never stored.
                        myCommand.Parameters.Add("@ArticleID", System.Data.SqlDbType.Int).Value = article.ArticleID;
                        myCommand.Parameters.Add("@PortalID", System.Data.SqlDbType.Int).Value = article.PortalID;
                        // A null UserID is stored as NULL rather than being sent as a default
                        // number.
                        myCommand.Parameters.Add("@UserID", System.Data.SqlDbType.Int).Value = article.UserID.HasValue ? (object)article.UserID.Value : System.DBNull.Value;
                        // For these variable-length parameters the given Size is the most
                        // characters sent. A longer Title than 800 characters is cut to 800 rather
                        // than raising an error.
                        myCommand.Parameters.Add("@Title", System.Data.SqlDbType.NVarChar, 800).Value = article.Title;
                        myCommand.Parameters.Add("@SubTitle", System.Data.SqlDbType.NVarChar, 4000).Value = article.SubTitle;
                        myCommand.Parameters.Add("@Summary", System.Data.SqlDbType.NVarChar, 4000).Value = article.Summary;
                        // Size -1 binds the parameter as nvarchar(max), so the article body has no
                        // length cap here.
                        myCommand.Parameters.Add("@ArticleText", System.Data.SqlDbType.NVarChar, -1).Value = article.ArticleText;
                        myCommand.Parameters.Add("@ArticleImage", System.Data.SqlDbType.NVarChar, 550).Value = article.ArticleImage;
                        // SqlDbType.DateTime only accepts dates from the year 1753 on. An earlier
                        // value, such as an unset DateTime, fails the command, which the catch
                        // turns into a 0 result.
                        myCommand.Parameters.Add("@DateAdded", System.Data.SqlDbType.DateTime).Value = article.DateAdded;
                        myCommand.Parameters.Add("@LastModified", System.Data.SqlDbType.DateTime).Value = article.LastModified;
                        myCommand.Parameters.Add("@PublishDate", System.Data.SqlDbType.DateTime).Value = article.PublishDate;
                        // The INSERT branch always writes this value, whatever the permissions
                        // say. The permission check only shapes the UPDATE.
                        myCommand.Parameters.Add("@ExpireDate", System.Data.SqlDbType.DateTime).Value = article.ExpireDate;
                        myCommand.Parameters.Add("@NumberOfViews", System.Data.SqlDbType.Int).Value = article.NumberOfViews;
                        // A missing rating is stored as 0, not NULL, so a rating column read back
                        // never holds NULL for articles saved here.
                        if (article.RatingValue.HasValue) {
                            myCommand.Parameters.Add("@Rating", System.Data.SqlDbType.Decimal).Value = article.RatingValue;
                        } else {
                            myCommand.Parameters.Add("@Rating", System.Data.SqlDbType.Decimal).Value = 0;
                        }
                        // RatingCount is bound as it is, with no null handling like the rating
                        // above.
                        myCommand.Parameters.Add("@RatingCount", System.Data.SqlDbType.Int).Value = article.RatingCount;
                        myCommand.Parameters.Add("@TitleLink", System.Data.SqlDbType.NVarChar, 800).Value = article.TitleLink;
                        myCommand.Parameters.Add("@DetailType", System.Data.SqlDbType.VarChar, 10).Value = article.DetailType;
                        myCommand.Parameters.Add("@DetailTypeData", System.Data.SqlDbType.NVarChar, 400).Value = article.DetailTypeData;
                        myCommand.Parameters.Add("@DetailsTemplate", System.Data.SqlDbType.NVarChar, 50).Value = article.DetailsTemplate;
                        myCommand.Parameters.Add("@DetailsTheme", System.Data.SqlDbType.NVarChar, 50).Value = article.DetailsTheme;                        
                        myCommand.Parameters.Add("@GalleryPosition", System.Data.SqlDbType.NVarChar, 50).Value = article.GalleryPosition;                        
                        myCommand.Parameters.Add("@GalleryDisplayType", System.Data.SqlDbType.NVarChar, 50).Value = article.GalleryDisplayType;                        
                        myCommand.Parameters.Add("@CommentsTheme", System.Data.SqlDbType.NVarChar, 50).Value = article.CommentsTheme;                        
                        myCommand.Parameters.Add("@ArticleImageFolder", System.Data.SqlDbType.NVarChar, 250).Value = article.ArticleImageFolder;
                        // A null comment count is saved as 0, the same as the rating above.
                        if (article.NumberOfComments.HasValue) {
                            myCommand.Parameters.Add("@NumberOfComments", System.Data.SqlDbType.Int).Value = article.NumberOfComments.Value;
                        } else {
                            myCommand.Parameters.Add("@NumberOfComments", System.Data.SqlDbType.Int).Value = 0;
                        }
                        // TitleTag and ContactEmail go through StringHelpers.ValueOrDBnull, while
                        // most other strings here are bound directly.
                        myCommand.Parameters.Add("@TitleTag", System.Data.SqlDbType.NVarChar, 256).Value = StringHelpers.ValueOrDBnull(article.TitleTag);                        
                        myCommand.Parameters.Add("@MetaDecription", System.Data.SqlDbType.NVarChar, 1000).Value = article.MetaDecription;                        
                        myCommand.Parameters.Add("@MetaKeywords", System.Data.SqlDbType.NVarChar, 500).Value = article.MetaKeywords;                        
                        myCommand.Parameters.Add("@DisplayStyle", System.Data.SqlDbType.NVarChar, 50).Value = article.DisplayStyle;
                        myCommand.Parameters.Add("@DetailTarget", System.Data.SqlDbType.NVarChar, 20).Value = article.DetailTarget;                        
                        myCommand.Parameters.Add("@CleanArticleData", System.Data.SqlDbType.NVarChar, -1).Value = article.CleanArticleData;                        
                        myCommand.Parameters.Add("@ArticleFromRSS", System.Data.SqlDbType.Bit).Value = article.ArticleFromRSS;
                        myCommand.Parameters.Add("@HasPermissions", System.Data.SqlDbType.Bit).Value = article.HasPermissions;                        
                        myCommand.Parameters.Add("@EventArticle", System.Data.SqlDbType.Bit).Value = article.EventArticle;                        
                        myCommand.Parameters.Add("@DetailMediaType", System.Data.SqlDbType.NVarChar, 30).Value = article.DetailMediaType;                        
                        myCommand.Parameters.Add("@DetailMediaData", System.Data.SqlDbType.NVarChar, 1000).Value = article.DetailMediaData;                        
                        myCommand.Parameters.Add("@AuthorAliasName", System.Data.SqlDbType.NVarChar, 100).Value = article.AuthorAliasName;                        
                        myCommand.Parameters.Add("@ShowGallery", System.Data.SqlDbType.Bit).Value = article.ShowGallery;
                        // A missing gallery ID becomes NULL, unlike the rating and comment count,
                        // which fall back to 0.
                        if (article.ArticleGalleryID.HasValue) {
                            myCommand.Parameters.Add("@ArticleGalleryID", System.Data.SqlDbType.Int).Value = article.ArticleGalleryID.Value;
                        } else {
                            myCommand.Parameters.Add("@ArticleGalleryID", System.Data.SqlDbType.Int).Value = System.DBNull.Value;
                        }
                        myCommand.Parameters.Add("@MainImageTitle", System.Data.SqlDbType.NVarChar, 500).Value = article.MainImageTitle;                        
                        myCommand.Parameters.Add("@MainImageDescription", System.Data.SqlDbType.NVarChar, 2000).Value = article.MainImageDescription;                        
                        myCommand.Parameters.Add("@Featured", System.Data.SqlDbType.Bit).Value = article.Featured;
                        myCommand.Parameters.Add("@Approved", System.Data.SqlDbType.Bit).Value = article.Approved;
                        myCommand.Parameters.Add("@AllowComments", System.Data.SqlDbType.Bit).Value = article.AllowComments;
                        myCommand.Parameters.Add("@Active", System.Data.SqlDbType.Bit).Value = article.Active;
                        myCommand.Parameters.Add("@ShowMainImage", System.Data.SqlDbType.Bit).Value = article.ShowMainImage;                        
                        myCommand.Parameters.Add("@ShowMainImageFront", System.Data.SqlDbType.Bit).Value = article.ShowMainImageFront;                   
                        myCommand.Parameters.Add("@ArticleImageSet", System.Data.SqlDbType.Bit).Value = article.ArticleImageSet;                        
                        // Null, zero and negative group IDs all end up as NULL. For example, 0 is
                        // stored as NULL and 5 is stored as 5.
                        if (article.CFGroupeID.HasValue) {
                            if (article.CFGroupeID.Value > 0) {
                                myCommand.Parameters.Add("@CFGroupeID", System.Data.SqlDbType.Int).Value = article.CFGroupeID.Value;
                            } else {
                                myCommand.Parameters.Add("@CFGroupeID", System.Data.SqlDbType.Int).Value = System.DBNull.Value;
                            }
                        } else {
                            myCommand.Parameters.Add("@CFGroupeID", System.Data.SqlDbType.Int).Value = System.DBNull.Value;
                        }
                        // Null or empty template names are stored as NULL, so an empty string
                        // never reaches these three columns.
                        myCommand.Parameters.Add("@DetailsDocumentsTemplate", System.Data.SqlDbType.NVarChar, 250).Value = (!String.IsNullOrEmpty(article.DetailsDocumentsTemplate) ? (object)article.DetailsDocumentsTemplate : System.DBNull.Value);                        
                        myCommand.Parameters.Add("@DetailsLinksTemplate", System.Data.SqlDbType.NVarChar, 250).Value = (!String.IsNullOrEmpty(article.DetailsLinksTemplate) ? (object)article.DetailsLinksTemplate : System.DBNull.Value);                        
                        myCommand.Parameters.Add("@DetailsRelatedArticlesTemplate", System.Data.SqlDbType.NVarChar, 250).Value = (!String.IsNullOrEmpty(article.DetailsRelatedArticlesTemplate) ? (object)article.DetailsRelatedArticlesTemplate : System.DBNull.Value);                        
                        myCommand.Parameters.Add("@ContactEmail", System.Data.SqlDbType.NVarChar, 256).Value = StringHelpers.ValueOrDBnull(article.ContactEmail);
                        // Null meta-tag strings become empty strings rather than NULL. This
                        // differs from StructuredDataJSON and DetailsArticleImage below, which
                        // stay NULL.
                        myCommand.Parameters.Add("@OpenGraphMetaTags", System.Data.SqlDbType.NVarChar, 4000).Value = (article.OpenGraphMetaTags ?? "");                 
                        myCommand.Parameters.Add("@TwitterCardMetaTags", System.Data.SqlDbType.NVarChar, 4000).Value = (article.TwitterCardMetaTags ?? "");                        
                        // The cast to object lets ?? pick between a string and DBNull.Value, which
                        // share no other common type.
                        myCommand.Parameters.Add("@StructuredDataJSON", System.Data.SqlDbType.NVarChar, -1).Value = ((object)article.StructuredDataJSON ?? System.DBNull.Value);                        
                        // WorkflowId is an Int parameter but is also passed through
                        // StringHelpers.ValueOrDBnull.
                        myCommand.Parameters.Add("@WorkflowId", System.Data.SqlDbType.Int).Value = StringHelpers.ValueOrDBnull(article.WorkflowId);
                        myCommand.Parameters.Add("@Published", System.Data.SqlDbType.Bit).Value = article.Published;                        
                        myCommand.Parameters.Add("@DetailsArticleImage", System.Data.SqlDbType.NVarChar, 550).Value = ((object)article.DetailsArticleImage ?? System.DBNull.Value);
                        // ExecuteScalar returns the single value from SELECT @ResultID. The UPDATE
                        // path yields the incoming ID, and the INSERT path yields
                        // SCOPE_IDENTITY(), a numeric that Convert.ToInt32 narrows to int. A
                        // DBNull result would throw inside this try, leaving result at 0.
                        result = Convert.ToInt32(myCommand.ExecuteScalar());
                        // Only a positive ID is written back, so a failed save leaves
                        // article.ArticleID as it was. For example, a new article with ID 0 that
                        // is inserted as 57 ends up holding 57, and the method returns 57.
                        if (result > 0) {
                            article.ArticleID = result;
                        }
                    }
                }
            } catch (Exception exc) {
                // The exception is logged with the current portal's settings and not rethrown.
                // Callers learn of the failure only through the 0 return value.
                DataAccess.LogException(
                    exc,
                    "NewsDataDB.cs",
                    1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }
            // A value greater than 0 is the saved article's ID. A value of 0 means the save failed
            // or produced no ID.
            return result;
        }

        /// <summary>
        /// Passing null permissions makes the UPDATE branch always overwrite ExpireDate.
        /// </summary>
        public static int InsertUpdateArticle(Article article)
        {
            // Returns the same ID-or-0 result and writes back the ID the same way as the call it
            // wraps.
            return ArticleInsertUpdate(article, null);
        }//InsertUpdateArticle

      
        /// <summary>
        /// Upserts one translation of an article, with one row per ArticleId and LocaleCode pair.
        /// The article must already have its ID, since that ID is the key here.
        /// </summary>
        public static void InsertUpdateArticleLocalization(ArticleLocalization articleLocalization)
        {
            // A blank Title or TitleLink (only whitespace) returns without saving or logging. A
            // null Title or TitleLink throws here, before the try block, so that exception reaches
            // the caller.
            if (articleLocalization.Title.Trim().Length == 0 || articleLocalization.TitleLink.Trim().Length == 0)
                return;

            String ownerQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            try {
                using (SqlConnection myConnection = QuasaRiaConnectionManager.GetDBConnection()) {
                    string sql = "";
                    sql += "DECLARE @ResultID int ";
                    // A count of 0 means this article has no row for this locale yet, so the batch
                    // inserts. Otherwise it updates the existing row.
                    sql += "IF ((SELECT Count(*) FROM " + ownerQualifier + "LanraVexnewsArticleLocalization WHERE (ArticleId = @ArticleId) AND (LocaleCode=@LocaleCode)) <= 0) ";
                    sql += "INSERT INTO " + ownerQualifier + "LanraVexnewsArticleLocalization (ArticleId,LocaleCode,LocaleString,Title,SubTitle,Summary,Article,DetailType,DetailTypeData,TitleLink,TitleTag,MetaDecription,MetaKeywords,MainImageTitle,MainImageDescription,CleanArticleData ) ";
                    sql += "VALUES (@ArticleId,@LocaleCode,@LocaleString,@Title,@SubTitle,@Summary,@Article,@DetailType,@DetailTypeData,@TitleLink,@TitleTag,@MetaDecription,@MetaKeywords,@MainImageTitle,@MainImageDescription,@CleanArticleData) ";
                    sql += "ELSE ";
                    // The UPDATE sets ArticleId and LocaleCode to the same values its WHERE
                    // matches on, so the key columns do not change. Every row with that pair is
                    // rewritten.
                    sql += "UPDATE " + ownerQualifier + "LanraVexnewsArticleLocalization SET ArticleId = @ArticleId,LocaleCode = @LocaleCode,LocaleString = @LocaleString,Title = @Title,SubTitle = @SubTitle,Summary = @Summary,Article = @Article,DetailType = @DetailType,DetailTypeData = @DetailTypeData,TitleLink = @TitleLink,TitleTag=@TitleTag,MetaDecription=@MetaDecription,MetaKeywords=@MetaKeywords,MainImageTitle=@MainImageTitle,MainImageDescription=@MainImageDescription,CleanArticleData=@CleanArticleData WHERE (ArticleId = @ArticleId) AND (LocaleCode = @LocaleCode);";

                    using (SqlCommand myCommand = new SqlCommand(sql, myConnection)) {
                        // ArticleId and LocaleCode are the pair used both to find the row and as
                        // the stored key.
                        myCommand.Parameters.Add("@ArticleId", System.Data.SqlDbType.Int).Value = articleLocalization.ArticleId;
                        myCommand.Parameters.Add("@LocaleCode", System.Data.SqlDbType.NVarChar, 20).Value = articleLocalization.LocaleCode;
                        myCommand.Parameters.Add("@LocaleString", System.Data.SqlDbType.NVarChar, 150).Value = articleLocalization.LocaleString;
                        myCommand.Parameters.Add("@Title", System.Data.SqlDbType.NVarChar, 800).Value = articleLocalization.Title;
                        myCommand.Parameters.Add("@SubTitle", System.Data.SqlDbType.NVarChar, 4000).Value = articleLocalization.SubTitle;
                        myCommand.Parameters.Add("@Summary", System.Data.SqlDbType.NVarChar, 4000).Value = articleLocalization.Summary;
                        // Size -1 makes the translated body nvarchar(max), like ArticleText in the
                        // article save.
                        myCommand.Parameters.Add("@Article", System.Data.SqlDbType.NVarChar, -1).Value = articleLocalization.Article;
                        // DetailType is NVarChar 50 here but VarChar 10 in the article save, so
                        // the two tables accept different lengths for the same setting.
                        myCommand.Parameters.Add("@DetailType", System.Data.SqlDbType.NVarChar, 50).Value = articleLocalization.DetailType;
                        myCommand.Parameters.Add("@DetailTypeData", System.Data.SqlDbType.NVarChar, 400).Value = articleLocalization.DetailTypeData;
                        myCommand.Parameters.Add("@TitleLink", System.Data.SqlDbType.NVarChar, 800).Value = articleLocalization.TitleLink;
                        myCommand.Parameters.Add("@TitleTag", System.Data.SqlDbType.NVarChar, 256).Value = StringHelpers.ValueOrDBnull(articleLocalization.TitleTag);
                        myCommand.Parameters.Add("@MetaDecription", System.Data.SqlDbType.NVarChar, 1000).Value = articleLocalization.MetaDecription;
                        myCommand.Parameters.Add("@MetaKeywords", System.Data.SqlDbType.NVarChar, 500).Value = articleLocalization.MetaKeywords;
                        myCommand.Parameters.Add("@MainImageTitle", System.Data.SqlDbType.NVarChar, 500).Value = articleLocalization.MainImageTitle;
                        myCommand.Parameters.Add("@MainImageDescription", System.Data.SqlDbType.NVarChar, 2000).Value = articleLocalization.MainImageDescription;
                        myCommand.Parameters.Add("@CleanArticleData", System.Data.SqlDbType.NVarChar, -1).Value = articleLocalization.CleanArticleData;
                        // Nothing is returned, so callers cannot tell whether the row was
                        // inserted, updated or left unsaved after a logged failure.
                        myCommand.ExecuteNonQuery();
                    }
                }
            } catch (Exception exc) {
                // As in the article save, the failure is logged and swallowed.
                DataAccess.LogException(
                    exc,
                    "NewsDataDB.cs",
                    1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }
        }//InsertUpdateArticleLocalization

        /// <summary>
        /// Sets one flag on a single article without touching any other column. It has no
        /// try/catch, so connection or SQL errors reach the caller.
        /// </summary>
        public static void UpdateArticleHideDefaultLocaleOption(int ArticleID, bool setValue)
        {
            using (System.Data.SqlClient.SqlConnection myConnection = QuasaRiaConnectionManager.GetDBConnection()) {
                // If no row has the given ArticleID, the UPDATE changes nothing and raises no
                // error.
                string sql = "UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnewsArticle SET HideDefaultLocale = @HideDefaultLocale WHERE (ArticleID = @ArticleID);";

                using (SqlCommand myCommand = new SqlCommand(sql, myConnection)) {
                    myCommand.Parameters.Add("@ArticleID", System.Data.SqlDbType.Int).Value = ArticleID;
                    // A true setValue is stored as bit 1, and false as 0.
                    myCommand.Parameters.Add("@HideDefaultLocale", System.Data.SqlDbType.Bit).Value = setValue;

                    myCommand.ExecuteNonQuery();
                }
            }
        }
        //UpdateArticleHideDefaultLocaleOption

        static bool IsColumnExists(SqlDataReader dr, string key)
        {
            // Checks the reader's columns in order and stops at the first match. Names are
            // compared ignoring case under the invariant culture, so "articleid" matches
            // "ArticleID". A reader with no fields returns false.
            for (int i = 0; i < dr.FieldCount; i++)
            {
                if (dr.GetName(i).Equals(key, StringComparison.InvariantCultureIgnoreCase))
                    return true;
            }
            return false;
        }//IsColumnExists
      
    }// public class NewsDataDB
}//namespace EvriRen.Modules.LanraVexNews
