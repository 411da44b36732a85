/*
 * Persists and reads article snapshots in the LanraVexNewsArticleRevisions table, and points the
 * LanraVexNewsArticles row at a chosen snapshot. InsertUpdateArticleRevision writes the main
 * article fields as a new row and returns the RevisionHistoryEntryID that SQL Server reports for
 * it. That ID is the key every other per-revision method matches on, so the row has to be inserted
 * before the paired Update methods can change anything. Side data such as gallery images,
 * documents, links, tags, categories, maps, events, localization and custom fields is held in
 * separate text columns; each is written by an Update method and read back by a Select method that
 * returns an empty string when nothing is found. Every method gets its own connection from
 * QuasaRiaConnectionManager inside a using block, and only the insert catches exceptions.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DotNetNuke;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;

using EvriRen.Modules.LanraVexNews.CommonHelper;

namespace EvriRen.Modules.LanraVexNews.ArticleRevisions
{
    /// <summary>
    /// ArticleRevisionsDB provides management of article revisions.
    /// </summary>
    public static class ArticleRevisionsDB
    {

        /// <summary>
        /// Inserts one new revision row built from the article and returns the
        /// RevisionHistoryEntryID that the OUTPUT clause reports for it, or 0 if anything throws.
        /// The side text columns (GalleryImageRevisions, DocumetsRevisions and the rest) are not
        /// part of this insert, so callers fill them afterwards with the Update methods below,
        /// using the returned ID.
        /// </summary>
        public static int InsertUpdateArticleRevision(Article article, PortalSettings portalSettings)
        {
            // Stays 0 unless ExecuteScalar completes, and the catch also returns 0, so 0 is the
            // only failure signal callers receive.
            int retVal = 0;
            try
            {
                // Prefix placed directly in front of every table name in the command text.
                string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                // The connection comes from QuasaRiaConnectionManager, and the using block
                // disposes it when the method leaves, including when it leaves through the catch.
                using (SqlConnection sqlConnection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // RevisionDate is not a parameter: GETUTCDATE() stamps it on the server, so
                    // the stored time is the database server's UTC clock at insert time. OUTPUT
                    // inserted.RevisionHistoryEntryID hands back the column value of the new row
                    // as a one-row result, which ExecuteScalar reads below.
                    using (SqlCommand spExecuteCommand = new SqlCommand(
                        "INSERT INTO " + ownerAndQualifier +
                        "LanraVexNewsArticleRevisions(ArticleID, RevisionHistoryEntryID, PortalID, UserID, RevisionDate, Title, " +
                        " SubTitle, Summary, ArticleText, ArticleImage, LastModified, PublishDate, ExpireDate, TitleLink, " +
                        " DetailType, DetailTypeData, DetailsTemplate, DetailsTheme, GalleryPosition, GalleryDisplayType, " +
                        " CommentsTheme, ArticleImageFolder, RevisionNo, Featured, AllowComments, ShowMainImage, ArticleImageSet, " +
                        " ShowMainImageFront, ArticleGalleryID, ShowGallery, TitleTag, MetaDecription, MetaKeywords, OpenGraphMetaTags, " +
                        " TwitterCardMetaTags, StructuredDataJSON, EventArticle, MainImageTitle, MainImageDescription, HideDefaultLocale, " +
                        " CFGroupeID, DetailsArticleImage)" +
                        " OUTPUT inserted.RevisionHistoryEntryID " +
                        " VALUES (@ArticleID, @RevisionHistoryEntryID, @PortalID, @UserID, GETUTCDATE(), @Title, " +
                        " @SubTitle, @Summary, @ArticleText, @ArticleImage, @LastModified, @PublishDate, @ExpireDate, @TitleLink, " +
                        " @DetailType, @DetailTypeData, @DetailsTemplate, @DetailsTheme, @GalleryPosition, @GalleryDisplayType, " +
                        " @CommentsTheme, @ArticleImageFolder, @RevisionNo, @Featured, @AllowComments, @ShowMainImage, @ArticleImageSet, " +
                        " @ShowMainImageFront, @ArticleGalleryID, @ShowGallery, @TitleTag, @MetaDecription, @MetaKeywords, @OpenGraphMetaTags, " +
                        " @TwitterCardMetaTags, @StructuredDataJSON, @EventArticle, @MainImageTitle, @MainImageDescription, @HideDefaultLocale, " +
                        " @CFGroupeID, @DetailsArticleImage)",
                        sqlConnection))
                    {
                        // With portal settings, the three dates are converted by
                        // DateTimeHelper.ConvertDateTimeToUTC and written back onto the passed
                        // article, so the caller's object keeps the converted values after this
                        // call. With null settings the dates are stored exactly as given.
                        // GetArticleRevision does no reverse conversion, so it returns whatever
                        // was stored here.
                        if (portalSettings != null)
                        {
                            article.PublishDate = DateTimeHelper.ConvertDateTimeToUTC(article.PublishDate, portalSettings, null);
                            article.LastModified = DateTimeHelper.ConvertDateTimeToUTC(article.LastModified, portalSettings, null);
                            article.ExpireDate = DateTimeHelper.ConvertDateTimeToUTC(article.ExpireDate, portalSettings, null);
                        }
                        // RevisionHistoryEntryID is written explicitly from the article, alongside
                        // ArticleID and PortalID. The value this method returns comes from the
                        // inserted row, not from this parameter object.
                        spExecuteCommand.Parameters.Add("@ArticleID", SqlDbType.Int).Value = article.ArticleID;
                        spExecuteCommand.Parameters.Add("@RevisionHistoryEntryID", SqlDbType.Int).Value = article.RevisionHistoryEntryID;
                        spExecuteCommand.Parameters.Add("@PortalID", SqlDbType.Int).Value = article.PortalID;
                        // A missing user is stored as -1 rather than NULL, so rows written here
                        // never have a NULL UserID, and GetArticleRevision yields -1 (not null)
                        // for them.
                        spExecuteCommand.Parameters.Add("@UserID", SqlDbType.Int).Value = (article.UserID.HasValue) ? article.UserID.Value : -1;
                        // Plain string fields are assigned directly, with no DBNull mapping,
                        // unlike TitleTag and the later optional fields. SqlClient treats a null
                        // C# value on a SqlParameter as not supplied rather than as SQL NULL, so
                        // these properties need a non-null value for the insert to succeed. With
                        // an explicit size, longer strings are cut to that length when sent, for
                        // example 800 characters for Title.
                        spExecuteCommand.Parameters.Add("@Title", SqlDbType.NVarChar, 800).Value = article.Title;
                        spExecuteCommand.Parameters.Add("@SubTitle", SqlDbType.NVarChar, 4000).Value = article.SubTitle;
                        spExecuteCommand.Parameters.Add("@Summary", SqlDbType.NVarChar, 4000).Value = article.Summary;
                        // Size -1 declares nvarchar(max), so the article body has no client-side
                        // length cap.
                        spExecuteCommand.Parameters.Add("@ArticleText", SqlDbType.NVarChar, -1).Value = article.ArticleText;
                        spExecuteCommand.Parameters.Add("@ArticleImage", SqlDbType.NVarChar, 550).Value = article.ArticleImage;
                        spExecuteCommand.Parameters.Add("@LastModified", SqlDbType.DateTime).Value = article.LastModified;
                        spExecuteCommand.Parameters.Add("@PublishDate", SqlDbType.DateTime).Value = article.PublishDate;
                        spExecuteCommand.Parameters.Add("@ExpireDate", SqlDbType.DateTime).Value = article.ExpireDate;
                        spExecuteCommand.Parameters.Add("@TitleLink", SqlDbType.NVarChar, 800).Value = article.TitleLink;
                        spExecuteCommand.Parameters.Add("@DetailType", SqlDbType.VarChar, 10).Value = article.DetailType;
                        spExecuteCommand.Parameters.Add("@DetailTypeData", SqlDbType.NVarChar, 400).Value = article.DetailTypeData;
                        spExecuteCommand.Parameters.Add("@DetailsTemplate", SqlDbType.NVarChar, 50).Value = article.DetailsTemplate;
                        spExecuteCommand.Parameters.Add("@DetailsTheme", SqlDbType.NVarChar, 50).Value = article.DetailsTheme;
                        spExecuteCommand.Parameters.Add("@GalleryPosition", SqlDbType.NVarChar, 50).Value = article.GalleryPosition;
                        spExecuteCommand.Parameters.Add("@GalleryDisplayType", SqlDbType.NVarChar, 50).Value = article.GalleryDisplayType;
                        spExecuteCommand.Parameters.Add("@CommentsTheme", SqlDbType.NVarChar, 50).Value = article.CommentsTheme;
                        spExecuteCommand.Parameters.Add("@ArticleImageFolder", SqlDbType.NVarChar, 250).Value = article.ArticleImageFolder;
                        // RevisionNo is always 1 for every row written by this method, whatever
                        // revisions already exist for the article.
                        spExecuteCommand.Parameters.Add("@RevisionNo", SqlDbType.Int).Value = 1;
                        spExecuteCommand.Parameters.Add("@Featured", SqlDbType.Bit).Value = article.Featured;
                        spExecuteCommand.Parameters.Add("@AllowComments", SqlDbType.Bit).Value = article.AllowComments;
                        spExecuteCommand.Parameters.Add("@ShowMainImage", SqlDbType.Bit).Value = article.ShowMainImage;
                        spExecuteCommand.Parameters.Add("@ArticleImageSet", SqlDbType.Bit).Value = article.ArticleImageSet;
                        spExecuteCommand.Parameters.Add("@ShowMainImageFront", SqlDbType.Bit).Value = article.ShowMainImageFront;
                        // A missing gallery is stored as 0, and GetArticleRevision turns 0 back
                        // into null, so both null and 0 come back as null.
                        spExecuteCommand.Parameters.Add("@ArticleGalleryID", SqlDbType.Int).Value = (article.ArticleGalleryID.HasValue) ? article.ArticleGalleryID.Value : 0;
                        spExecuteCommand.Parameters.Add("@ShowGallery", SqlDbType.Bit).Value = article.ShowGallery;
                        // The SEO, social-card, structured-data and main-image text fields go
                        // through StringHelpers.ValueOrDBnull before being assigned, unlike the
                        // plain string fields above.
                        spExecuteCommand.Parameters.Add("@TitleTag", SqlDbType.NVarChar, 256).Value = StringHelpers.ValueOrDBnull(article.TitleTag);
                        spExecuteCommand.Parameters.Add("@MetaDecription", SqlDbType.NVarChar, 1000).Value = StringHelpers.ValueOrDBnull(article.MetaDecription);
                        spExecuteCommand.Parameters.Add("@MetaKeywords", SqlDbType.NVarChar, 500).Value = StringHelpers.ValueOrDBnull(article.MetaKeywords);
                        spExecuteCommand.Parameters.Add("@OpenGraphMetaTags", SqlDbType.NVarChar, 4000).Value = StringHelpers.ValueOrDBnull(article.OpenGraphMetaTags);
                        spExecuteCommand.Parameters.Add("@TwitterCardMetaTags", SqlDbType.NVarChar, 4000).Value = StringHelpers.ValueOrDBnull(article.TwitterCardMetaTags);
                        spExecuteCommand.Parameters.Add("@StructuredDataJSON", SqlDbType.NVarChar, 4000).Value = StringHelpers.ValueOrDBnull(article.StructuredDataJSON);
                        spExecuteCommand.Parameters.Add("@EventArticle", SqlDbType.Bit).Value = article.EventArticle;
                        spExecuteCommand.Parameters.Add("@MainImageTitle", SqlDbType.NVarChar, 500).Value = StringHelpers.ValueOrDBnull(article.MainImageTitle);
                        spExecuteCommand.Parameters.Add("@MainImageDescription", SqlDbType.NVarChar, 2000).Value = StringHelpers.ValueOrDBnull(article.MainImageDescription);
                        spExecuteCommand.Parameters.Add("@HideDefaultLocale", SqlDbType.Bit).Value = article.HideDefaultLocale;

                        // CFGroupeID is stored only when it has a value greater than zero; null, 0
                        // and negative values all become SQL NULL. Example: 5 is stored as 5,
                        // while 0 is stored as NULL and reads back through GetArticleRevision with
                        // CFGroupeID left unset. UpdateArticleCFGroupeIDRevision, by contrast,
                        // writes whatever int it is given.
                        if (article.CFGroupeID.HasValue)
                        {
                            if (article.CFGroupeID.Value > 0)
                            {
                                spExecuteCommand.Parameters.Add("@CFGroupeID", SqlDbType.Int).Value = article.CFGroupeID.Value;
                            }
                            else
                            {
                                spExecuteCommand.Parameters.Add("@CFGroupeID", SqlDbType.Int).Value = DBNull.Value;
                            }
                        }
                        else
                        {
                            spExecuteCommand.Parameters.Add("@CFGroupeID", SqlDbType.Int).Value = DBNull.Value;
                        }

                        // The cast to object lets the conditional expression mix a string and
                        // DBNull.Value. A null image becomes SQL NULL, while an empty string is
                        // stored as an empty string.
                        spExecuteCommand.Parameters.Add("@DetailsArticleImage", SqlDbType.NVarChar, 1000).Value = (article.DetailsArticleImage != null) ? article.DetailsArticleImage : (object)DBNull.Value;

                        // ExecuteScalar returns the first column of the first OUTPUT row. The int
                        // cast throws if no value comes back, and that exception is handled by the
                        // catch below like any other failure.
                        retVal = (int)spExecuteCommand.ExecuteScalar();
                    };
                }
            }
            catch (Exception ex)
            {
                // Every exception from building, sending or reading the command is logged through
                // DataAccess.LogException with its message and stack trace, then turned into a 0
                // result. portalSettings is passed on even when it is null.
                DataAccess.LogException(ex, ex.Message + Environment.NewLine + ex.StackTrace, 1, portalSettings);
                return 0;
            }

            return retVal;
        }

        /// <summary>
        /// Get the article data.
        /// </summary>
        /// <param name="ArticleID">The article ID.</param>
        /// <param name="RevisionHistoryEntryID">The revision identifier.</param>
        public static Article GetArticleRevision(int ArticleID, int RevisionHistoryEntryID, PortalSettings portalSettings)
        {
            // Stays null when no row matches both ArticleID and RevisionHistoryEntryID, and null
            // is what the method returns in that case. Unlike the insert, nothing here is caught,
            // so connection or cast errors reach the caller.
            Article xArticle = null;

            using (SqlConnection sqlConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand spExecuteCommand = new SqlCommand(
                    "SELECT TOP 1 * FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexNewsArticleRevisions " +
                    " WHERE ArticleID = @ArticleID AND RevisionHistoryEntryID = @RevisionHistoryEntryID", sqlConnection))
                {
                    spExecuteCommand.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
                    spExecuteCommand.Parameters.Add("@RevisionHistoryEntryID", SqlDbType.Int).Value = RevisionHistoryEntryID;
                    // SingleRow tells the provider that only one row is wanted, matching TOP 1 in
                    // the query; at most one row is read either way.
                    using (SqlDataReader sdr = spExecuteCommand.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        // HasRows is checked before the single Read so that an empty result leaves
                        // xArticle null instead of producing an empty Article.
                        if (sdr.HasRows)
                        {
                            xArticle = new Article();

                            sdr.Read();

                            // Columns read with a direct cast and no DBNull check (the revision
                            // ID, PortalID, the three dates and the bit flags) must be non-NULL in
                            // the row, or the cast throws InvalidCastException. Guarded text
                            // columns leave the property untouched when NULL.
                            xArticle.RevisionHistoryEntryID = (int)sdr["RevisionHistoryEntryID"];
                            // ArticleID comes from the argument, not from the row; the WHERE
                            // clause guarantees they are equal.
                            xArticle.ArticleID = ArticleID;
                            xArticle.PortalID = (int)sdr["PortalID"];
                            if (sdr["UserID"] != DBNull.Value)
                                xArticle.UserID = (int)sdr["UserID"];
                            if (sdr["Title"] != DBNull.Value)
                                xArticle.Title = (string)sdr["Title"];
                            if (sdr["SubTitle"] != DBNull.Value)
                                xArticle.SubTitle = (string)sdr["SubTitle"];
                            if (sdr["Summary"] != DBNull.Value)
                                xArticle.Summary = (string)sdr["Summary"];
                            if (sdr["ArticleText"] != DBNull.Value)
                                xArticle.ArticleText = (string)sdr["ArticleText"];
                            if (sdr["ArticleImage"] != DBNull.Value)
                                xArticle.ArticleImage = (string)sdr["ArticleImage"];
                            // Dates are returned as stored, with no conversion from UTC back to
                            // portal time.
                            xArticle.LastModified = (DateTime)sdr["LastModified"];
                            xArticle.PublishDate = (DateTime)sdr["PublishDate"];
                            xArticle.ExpireDate = (DateTime)sdr["ExpireDate"];
                            if (sdr["TitleLink"] != DBNull.Value)
                                xArticle.TitleLink = (string)sdr["TitleLink"];
                            if (sdr["DetailType"] != DBNull.Value)
                                xArticle.DetailType = (string)sdr["DetailType"];
                            if (sdr["DetailTypeData"] != DBNull.Value)
                                xArticle.DetailTypeData = (string)sdr["DetailTypeData"];
                            if (sdr["DetailsTemplate"] != DBNull.Value)
                                xArticle.DetailsTemplate = (string)sdr["DetailsTemplate"];
                            if (sdr["DetailsTheme"] != DBNull.Value)
                                xArticle.DetailsTheme = (string)sdr["DetailsTheme"];
                            if (sdr["GalleryPosition"] != DBNull.Value)
                                xArticle.GalleryPosition = (string)sdr["GalleryPosition"];
                            if (sdr["GalleryDisplayType"] != DBNull.Value)
                                xArticle.GalleryDisplayType = (string)sdr["GalleryDisplayType"];
                            if (sdr["CommentsTheme"] != DBNull.Value)
                                xArticle.CommentsTheme = (string)sdr["CommentsTheme"];
                            if (sdr["ArticleImageFolder"] != DBNull.Value)
                                xArticle.ArticleImageFolder = (string)sdr["ArticleImageFolder"];
                            xArticle.Featured = (bool)sdr["Featured"];
                            xArticle.AllowComments = (bool)sdr["AllowComments"];
                            xArticle.ShowMainImage = (bool)sdr["ShowMainImage"];
                            xArticle.ShowMainImageFront = (bool)sdr["ShowMainImageFront"];
                            xArticle.ArticleImageSet = (bool)sdr["ArticleImageSet"];
                            // ArticleGalleryID 0 is mapped to null and any other value is kept.
                            // For example, a stored 7 gives 7 and a stored 0 gives null, mirroring
                            // the insert, which writes 0 for null.
                            xArticle.ArticleGalleryID = (Convert.ToInt32(sdr["ArticleGalleryID"]) != 0) ? (int?)(Convert.ToInt32(sdr["ArticleGalleryID"])) : null;
                            xArticle.ShowGallery = (bool)sdr["ShowGallery"];
                            if (sdr["TitleTag"] != DBNull.Value)
                                xArticle.TitleTag = (string)sdr["TitleTag"];
                            if (sdr["MetaDecription"] != DBNull.Value)
                                xArticle.MetaDecription = (string)sdr["MetaDecription"];
                            if (sdr["MetaKeywords"] != DBNull.Value)
                                xArticle.MetaKeywords = (string)sdr["MetaKeywords"];
                            if (sdr["OpenGraphMetaTags"] != DBNull.Value)
                                xArticle.OpenGraphMetaTags = (string)sdr["OpenGraphMetaTags"];
                            if (sdr["TwitterCardMetaTags"] != DBNull.Value)
                                xArticle.TwitterCardMetaTags = (string)sdr["TwitterCardMetaTags"];
                            if (sdr["StructuredDataJSON"] != DBNull.Value)
                                xArticle.StructuredDataJSON = (string)sdr["StructuredDataJSON"];
                            if (sdr["MainImageTitle"] != DBNull.Value)
                                xArticle.MainImageTitle = (string)sdr["MainImageTitle"];
                            if (sdr["MainImageDescription"] != DBNull.Value)
                                xArticle.MainImageDescription = (string)sdr["MainImageDescription"];
                            xArticle.EventArticle = (bool)sdr["EventArticle"];
                            xArticle.HideDefaultLocale = (bool)sdr["HideDefaultLocale"];

                            // A NULL CFGroupeID leaves the property unchanged. Since the insert
                            // writes NULL for null, 0 and negative values, none of those come back
                            // as a number here.
                            if (sdr["CFGroupeID"] != DBNull.Value)
                                xArticle.CFGroupeID = (int)sdr["CFGroupeID"];

                            if (sdr["DetailsArticleImage"] != DBNull.Value)
                                xArticle.DetailsArticleImage = (string)sdr["DetailsArticleImage"];

                        }
                    };

                }
            }

            return xArticle;
        }
        /// <summary>
        /// Sets CurrentRevisionHistoryEntry on the article's row in LanraVexNewsArticles, not in
        /// the revisions table, to mark which revision is current. No check is made that the
        /// revision row exists or belongs to the article, and if no article row matches, the
        /// statement changes nothing and raises no error.
        /// </summary>
        public static void UpdateArticleRevision(int articleID, int revisionHistoryEntryID)
        {
            using (SqlConnection sqlConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand spExecuteCommand = new SqlCommand(
                    "UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexNewsArticles SET CurrentRevisionHistoryEntry = @revisionHistoryEntryID " +
                    " WHERE ArticleID = @ArticleID", sqlConnection))
                {
                    spExecuteCommand.Parameters.Add("@ArticleID", SqlDbType.Int).Value = articleID;
                    spExecuteCommand.Parameters.Add("@revisionHistoryEntryID", SqlDbType.Int).Value = revisionHistoryEntryID;
                    // The affected-row count is discarded, so callers are not told whether an
                    // article row was updated.
                    spExecuteCommand.ExecuteNonQuery();
                };
            }
        }
        /// <summary>
        /// Removes every revision row of the article in one statement, including all side text
        /// columns stored on those rows. CurrentRevisionHistoryEntry in LanraVexNewsArticles is not
        /// changed here, so it can still hold an ID whose row has been deleted.
        /// </summary>
        public static void DeleteArticleRevisions(int articleID)
        {
            using (SqlConnection sqlConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand spExecuteCommand = new SqlCommand(
                    "DELETE FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexNewsArticleRevisions " +
                    " WHERE ArticleID = @ArticleID", sqlConnection))
                {
                    spExecuteCommand.Parameters.Add("@ArticleID", SqlDbType.Int).Value = articleID;
                    // The affected-row count is ignored, so deleting an article that has no
                    // revisions completes without any signal.
                    spExecuteCommand.ExecuteNonQuery();
                };
            }
        }
        /// <summary>
        /// Looks up which article a revision belongs to; 0 means no row was found or the value
        /// could not be parsed.
        /// </summary>
        public static int SelectArticleIdByRevisionId(int revisionId)
        {
            int retVal = 0;
            using (SqlConnection sqlConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand spExecuteCommand = new SqlCommand(
                    "SELECT ArticleID FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexNewsArticleRevisions " +
                    " WHERE RevisionHistoryEntryID = @RevisionID", sqlConnection))
                {
                    spExecuteCommand.Parameters.Add("@RevisionID", SqlDbType.Int).Value = revisionId;
                    // ExecuteScalar gives null when no row matches. Convert.ToString turns null
                    // into an empty string, and TryParse then fails and sets retVal to 0. Example:
                    // revision 42 stored under article 9 gives "9" and then 9. When several rows
                    // share the revision ID, the first row returned is used.
                    int.TryParse(Convert.ToString(spExecuteCommand.ExecuteScalar()), out retVal);
                };
            }
            return retVal;
        }
        /// <summary>
        /// Returns the GalleryImageRevisions text of one revision, matched by revision ID only.
        /// </summary>
        public static string SelectGalleryImageRevisions(int revisionId)
        {
            string retVal = string.Empty;
            using (SqlConnection sqlConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand spExecuteCommand = new SqlCommand(
                    "SELECT GalleryImageRevisions FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexNewsArticleRevisions " +
                    " WHERE RevisionHistoryEntryID = @RevisionID", sqlConnection))
                {
                    spExecuteCommand.Parameters.Add("@RevisionID", SqlDbType.Int).Value = revisionId;
                    // Convert.ToString yields an empty string both when no row matches (null) and
                    // when the column is NULL (DBNull), so callers cannot tell the two cases
                    // apart. The initial string.Empty is always overwritten.
                    retVal = Convert.ToString(spExecuteCommand.ExecuteScalar());
                };
            }
            return retVal;
        }
        /// <summary>
        /// Overwrites GalleryImageRevisions on every row with this RevisionHistoryEntryID. Call it
        /// only after InsertUpdateArticleRevision has produced the ID; before that, the UPDATE
        /// matches no row and does nothing, with no error.
        /// </summary>
        public static void UpdateArticleRevisionGalleryImageRevisions(int HistoryEntryID, string GalleryImageRevisions)
        {
            using (SqlConnection sqlConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand spExecuteCommand = new SqlCommand(
                    "UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexNewsArticleRevisions SET GalleryImageRevisions = @GalleryImageRevisions " +
                    " WHERE RevisionHistoryEntryID = @HistoryEntryID", sqlConnection))
                {
                    spExecuteCommand.Parameters.Add("@HistoryEntryID", SqlDbType.Int).Value = HistoryEntryID;
                    // Declared as nvarchar(max), so the text is sent without truncation. The
                    // string is assigned directly, so a null argument is not turned into DBNull
                    // here.
                    spExecuteCommand.Parameters.Add("@GalleryImageRevisions", SqlDbType.NVarChar, -1).Value = GalleryImageRevisions;
                    spExecuteCommand.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// Uses the same write pattern for DocumetsRevisions: it replaces the whole column value
        /// for the given revision and changes nothing when the ID has no row.
        /// SelectDocumetsRevisions reads the value back.
        /// </summary>
        public static void UpdateArticleRevisionDocumetsRevisions(int HistoryEntryID, string DocumetsRevisions)
        {
            using (SqlConnection sqlConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand spExecuteCommand = new SqlCommand(
                    "UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexNewsArticleRevisions SET DocumetsRevisions = @DocumetsRevisions " +
                    " WHERE RevisionHistoryEntryID = @HistoryEntryID", sqlConnection))
                {
                    spExecuteCommand.Parameters.Add("@HistoryEntryID", SqlDbType.Int).Value = HistoryEntryID;
                    spExecuteCommand.Parameters.Add("@DocumetsRevisions", SqlDbType.NVarChar, -1).Value = DocumetsRevisions;
                    spExecuteCommand.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// Reads DocumetsRevisions for one revision ID; a missing row and a NULL column both come
        /// back as an empty string.
        /// </summary>
        public static string SelectDocumetsRevisions(int HistoryEntryID)
        {
            string retVal = string.Empty;
            using (SqlConnection sqlConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand spExecuteCommand = new SqlCommand(
                    "SELECT DocumetsRevisions FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexNewsArticleRevisions " +
                    " WHERE RevisionHistoryEntryID = @HistoryEntryID", sqlConnection))
                {
                    spExecuteCommand.Parameters.Add("@HistoryEntryID", SqlDbType.Int).Value = HistoryEntryID;
                    retVal = Convert.ToString(spExecuteCommand.ExecuteScalar());
                }
            }
            return retVal;
        }
        /// <summary>
        /// Stores LinksRevisions for the revision, replacing the previous value rather than merging
        /// with it.
        /// </summary>
        public static void UpdateArticleRevisionLinksRevisions(int HistoryEntryID, string LinksRevisions)
        {
            using (SqlConnection sqlConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand spExecuteCommand = new SqlCommand(
                    "UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexNewsArticleRevisions SET LinksRevisions = @LinksRevisions " +
                    " WHERE RevisionHistoryEntryID = @HistoryEntryID", sqlConnection))
                {
                    spExecuteCommand.Parameters.Add("@HistoryEntryID", SqlDbType.Int).Value = HistoryEntryID;
                    spExecuteCommand.Parameters.Add("@LinksRevisions", SqlDbType.NVarChar, -1).Value = LinksRevisions;
                    spExecuteCommand.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// Reads LinksRevisions by revision ID, returning an empty string for a missing row or a
        /// NULL column.
        /// </summary>
        public static string SelectLinksRevisions(int HistoryEntryID)
        {
            string retVal = string.Empty;
            using (SqlConnection sqlConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand spExecuteCommand = new SqlCommand(
                    "SELECT LinksRevisions FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexNewsArticleRevisions " +
                    " WHERE RevisionHistoryEntryID = @HistoryEntryID", sqlConnection))
                {
                    spExecuteCommand.Parameters.Add("@HistoryEntryID", SqlDbType.Int).Value = HistoryEntryID;
                    retVal = Convert.ToString(spExecuteCommand.ExecuteScalar());
                }
            }
            return retVal;
        }
        /// <summary>
        /// Replaces LocalizationRevisions for the revision ID; if no row matches, nothing changes
        /// and no error is raised.
        /// </summary>
        public static void UpdateArticleRevisionLocalizationRevisions(int HistoryEntryID, string LocalizationRevisions)
        {
            using (SqlConnection sqlConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand spExecuteCommand = new SqlCommand(
                    "UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexNewsArticleRevisions SET LocalizationRevisions = @LocalizationRevisions " +
                    " WHERE RevisionHistoryEntryID = @HistoryEntryID", sqlConnection))
                {
                    spExecuteCommand.Parameters.Add("@HistoryEntryID", SqlDbType.Int).Value = HistoryEntryID;
                    spExecuteCommand.Parameters.Add("@LocalizationRevisions", SqlDbType.NVarChar, -1).Value = LocalizationRevisions;
                    spExecuteCommand.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// Reads LocalizationRevisions; ExecuteScalar plus Convert.ToString map both a missing row
        /// and a NULL column to an empty string.
        /// </summary>
        public static string SelectLocalizationRevisions(int HistoryEntryID)
        {
            string retVal = string.Empty;
            using (SqlConnection sqlConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand spExecuteCommand = new SqlCommand(
                    "SELECT LocalizationRevisions FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexNewsArticleRevisions " +
                    " WHERE RevisionHistoryEntryID = @HistoryEntryID", sqlConnection))
                {
                    spExecuteCommand.Parameters.Add("@HistoryEntryID", SqlDbType.Int).Value = HistoryEntryID;
                    retVal = Convert.ToString(spExecuteCommand.ExecuteScalar());
                }
            }
            return retVal;
        }
        /// <summary>
        /// Changes only the HideDefaultLocale bit of the revision row and leaves the other columns
        /// written by the insert untouched. It does not touch LanraVexNewsArticles.
        /// </summary>
        public static void UpdateArticleHideDefaultLocaleOption(int HistoryEntryID, bool setValue)
        {
            using (SqlConnection sqlConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand spExecuteCommand = new SqlCommand(
                    "UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexNewsArticleRevisions SET HideDefaultLocale = @HideDefaultLocale " +
                    " WHERE RevisionHistoryEntryID = @HistoryEntryID", sqlConnection))
                {
                    spExecuteCommand.Parameters.Add("@HistoryEntryID", SqlDbType.Int).Value = HistoryEntryID;
                    spExecuteCommand.Parameters.Add("@HideDefaultLocale", SqlDbType.Bit).Value = setValue;
                    spExecuteCommand.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// Replaces MapsRevisions on the revision row; SelectArticleMapsRevisions reads it back.
        /// </summary>
        public static void UpdateArticleRevisionMapsRevisions(int HistoryEntryID, string MapsRevisions)
        {
            using (SqlConnection sqlConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand spExecuteCommand = new SqlCommand(
                    "UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexNewsArticleRevisions SET MapsRevisions = @MapsRevisions " +
                    " WHERE RevisionHistoryEntryID = @HistoryEntryID", sqlConnection))
                {
                    spExecuteCommand.Parameters.Add("@HistoryEntryID", SqlDbType.Int).Value = HistoryEntryID;
                    spExecuteCommand.Parameters.Add("@MapsRevisions", SqlDbType.NVarChar, -1).Value = MapsRevisions;
                    spExecuteCommand.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// Reads MapsRevisions by revision ID only, so the ArticleID is not checked; an unknown ID
        /// gives an empty string.
        /// </summary>
        public static string SelectArticleMapsRevisions(int HistoryEntryID)
        {
            string retVal = string.Empty;
            using (SqlConnection sqlConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand spExecuteCommand = new SqlCommand(
                    "SELECT MapsRevisions FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexNewsArticleRevisions " +
                    " WHERE RevisionHistoryEntryID = @HistoryEntryID", sqlConnection))
                {
                    spExecuteCommand.Parameters.Add("@HistoryEntryID", SqlDbType.Int).Value = HistoryEntryID;
                    retVal = Convert.ToString(spExecuteCommand.ExecuteScalar());
                }
            }
            return retVal;
        }
        /// <summary>
        /// Replaces TagsRevisions on the revision row matched by ID.
        /// </summary>
        public static void UpdateArticleRevisionTagsRevision(int HistoryEntryID, string TagsRevisions)
        {
            using (SqlConnection sqlConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand spExecuteCommand = new SqlCommand(
                    "UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexNewsArticleRevisions SET TagsRevisions = @TagsRevisions " +
                    " WHERE RevisionHistoryEntryID = @HistoryEntryID", sqlConnection))
                {
                    spExecuteCommand.Parameters.Add("@HistoryEntryID", SqlDbType.Int).Value = HistoryEntryID;
                    spExecuteCommand.Parameters.Add("@TagsRevisions", SqlDbType.NVarChar, -1).Value = TagsRevisions;
                    spExecuteCommand.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// Reads TagsRevisions; the result is an empty string when the ID is unknown or the column
        /// is NULL.
        /// </summary>
        public static string SelectArticleTagssRevisions(int HistoryEntryID)
        {
            string retVal = string.Empty;
            using (SqlConnection sqlConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand spExecuteCommand = new SqlCommand(
                    "SELECT TagsRevisions FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexNewsArticleRevisions " +
                    " WHERE RevisionHistoryEntryID = @HistoryEntryID", sqlConnection))
                {
                    spExecuteCommand.Parameters.Add("@HistoryEntryID", SqlDbType.Int).Value = HistoryEntryID;
                    retVal = Convert.ToString(spExecuteCommand.ExecuteScalar());
                }
            }
            return retVal;
        }
        /// <summary>
        /// Replaces CategoriesRevisions for the revision ID, using the same
        /// UPDATE-by-RevisionHistoryEntryID form as the other side columns.
        /// </summary>
        public static void UpdateArticleCategoriesRevision(int HistoryEntryID, string CategoriesRevisions)
        {
            using (SqlConnection sqlConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand spExecuteCommand = new SqlCommand(
                    "UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexNewsArticleRevisions SET CategoriesRevisions = @CategoriesRevisions " +
                    " WHERE RevisionHistoryEntryID = @HistoryEntryID", sqlConnection))
                {
                    spExecuteCommand.Parameters.Add("@HistoryEntryID", SqlDbType.Int).Value = HistoryEntryID;
                    spExecuteCommand.Parameters.Add("@CategoriesRevisions", SqlDbType.NVarChar, -1).Value = CategoriesRevisions;
                    spExecuteCommand.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// Reads CategoriesRevisions, returning an empty string for a missing row or a NULL column.
        /// </summary>
        public static string SelectArticleCategoriesRevisions(int HistoryEntryID)
        {
            string retVal = string.Empty;
            using (SqlConnection sqlConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand spExecuteCommand = new SqlCommand(
                    "SELECT CategoriesRevisions FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexNewsArticleRevisions " +
                    " WHERE RevisionHistoryEntryID = @HistoryEntryID", sqlConnection))
                {
                    spExecuteCommand.Parameters.Add("@HistoryEntryID", SqlDbType.Int).Value = HistoryEntryID;
                    retVal = Convert.ToString(spExecuteCommand.ExecuteScalar());
                }
            }
            return retVal;
        }
        /// <summary>
        /// Replaces EventRevisions on the revision row; SelectEventsDataRevisions is its reader.
        /// </summary>
        public static void UpdateArticleRevisionEventRevisions(int HistoryEntryID, string EventRevisions)
        {
            using (SqlConnection sqlConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand spExecuteCommand = new SqlCommand(
                    "UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexNewsArticleRevisions SET EventRevisions = @EventRevisions " +
                    " WHERE RevisionHistoryEntryID = @HistoryEntryID", sqlConnection))
                {
                    spExecuteCommand.Parameters.Add("@HistoryEntryID", SqlDbType.Int).Value = HistoryEntryID;
                    spExecuteCommand.Parameters.Add("@EventRevisions", SqlDbType.NVarChar, -1).Value = EventRevisions;
                    spExecuteCommand.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// Reads EventRevisions for the revision ID, returning an empty string when nothing is
        /// stored.
        /// </summary>
        public static string SelectEventsDataRevisions(int HistoryEntryID)
        {
            string retVal = string.Empty;
            using (SqlConnection sqlConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand spExecuteCommand = new SqlCommand(
                    "SELECT EventRevisions FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexNewsArticleRevisions " +
                    " WHERE RevisionHistoryEntryID = @HistoryEntryID", sqlConnection))
                {
                    spExecuteCommand.Parameters.Add("@HistoryEntryID", SqlDbType.Int).Value = HistoryEntryID;
                    retVal = Convert.ToString(spExecuteCommand.ExecuteScalar());
                }
            }
            return retVal;
        }
        /// <summary>
        /// Replaces IntegratedGalleries on the revision row with the given text.
        /// </summary>
        public static void UpdateArticleRevisionIntegratedGalleries(int HistoryEntryID, string IntegratedGalleries)
        {
            using (SqlConnection sqlConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand spExecuteCommand = new SqlCommand(
                    "UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexNewsArticleRevisions SET IntegratedGalleries = @IntegratedGalleries " +
                    " WHERE RevisionHistoryEntryID = @HistoryEntryID", sqlConnection))
                {
                    spExecuteCommand.Parameters.Add("@HistoryEntryID", SqlDbType.Int).Value = HistoryEntryID;
                    spExecuteCommand.Parameters.Add("@IntegratedGalleries", SqlDbType.NVarChar, -1).Value = IntegratedGalleries;
                    spExecuteCommand.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// Reads IntegratedGalleries by revision ID; a missing row and a NULL column both give an
        /// empty string.
        /// </summary>
        public static string SelectIntegratedGalleriesRevisions(int HistoryEntryID)
        {
            string retVal = string.Empty;
            using (SqlConnection sqlConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand spExecuteCommand = new SqlCommand(
                    "SELECT IntegratedGalleries FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexNewsArticleRevisions " +
                    " WHERE RevisionHistoryEntryID = @HistoryEntryID", sqlConnection))
                {
                    spExecuteCommand.Parameters.Add("@HistoryEntryID", SqlDbType.Int).Value = HistoryEntryID;
                    retVal = Convert.ToString(spExecuteCommand.ExecuteScalar());
                }
            }
            return retVal;
        }
        /// <summary>
        /// Replaces CustomFieldsRevisions on the revision row.
        /// </summary>
        public static void UpdateArticleCustomFieldsRevisions(int HistoryEntryID, string CustomFieldsRevisions)
        {
            using (SqlConnection sqlConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand spExecuteCommand = new SqlCommand(
                    "UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexNewsArticleRevisions SET CustomFieldsRevisions = @CustomFieldsRevisions " +
                    " WHERE RevisionHistoryEntryID = @HistoryEntryID", sqlConnection))
                {
                    spExecuteCommand.Parameters.Add("@HistoryEntryID", SqlDbType.Int).Value = HistoryEntryID;
                    spExecuteCommand.Parameters.Add("@CustomFieldsRevisions", SqlDbType.NVarChar, -1).Value = CustomFieldsRevisions;
                    spExecuteCommand.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// Reads CustomFieldsRevisions, returning an empty string when the ID has no row or the
        /// column is NULL.
        /// </summary>
        public static string SelectCustomFieldsRevisions(int HistoryEntryID)
        {
            string retVal = string.Empty;
            using (SqlConnection sqlConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand spExecuteCommand = new SqlCommand(
                    "SELECT CustomFieldsRevisions FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexNewsArticleRevisions " +
                    " WHERE RevisionHistoryEntryID = @HistoryEntryID", sqlConnection))
                {
                    spExecuteCommand.Parameters.Add("@HistoryEntryID", SqlDbType.Int).Value = HistoryEntryID;
                    retVal = Convert.ToString(spExecuteCommand.ExecuteScalar());
                }
            }
            return retVal;
        }
        /// <summary>
        /// Writes CFGroupeID on an existing revision row exactly as given. Unlike the insert, 0 or
        /// a negative number is stored as that number rather than NULL, and GetArticleRevision then
        /// returns it as a value instead of leaving CFGroupeID unset.
        /// </summary>
        public static void UpdateArticleCFGroupeIDRevision(int HistoryEntryID, int CFGroupeID)
        {
            using (SqlConnection sqlConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand spExecuteCommand = new SqlCommand(
                    "UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexNewsArticleRevisions SET CFGroupeID = @CFGroupeID " +
                    " WHERE RevisionHistoryEntryID = @HistoryEntryID", sqlConnection))
                {
                    spExecuteCommand.Parameters.Add("@HistoryEntryID", SqlDbType.Int).Value = HistoryEntryID;
                    spExecuteCommand.Parameters.Add("@CFGroupeID", SqlDbType.Int).Value = CFGroupeID;
                    spExecuteCommand.ExecuteNonQuery();
                }
            }
        }
    }
}
