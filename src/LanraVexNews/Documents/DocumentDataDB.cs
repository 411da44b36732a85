using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Services.Log.EventLog;
using DotNetNuke.Entities.Portals;

namespace EvriRen.Modules.LanraVexNews.Documents
{
    /// <summary>
    /// Static and stateless: nothing is kept between calls, and each method fetches its prefix and
    /// connection again. Journal positions start at 0 for the first document linked to an article,
    /// or to an article and recurring ID. Text columns read through Convert.ToString come back as
    /// empty strings when they are NULL.
    /// </summary>
    public static class DocumentDataDB
    {

        #region Add article document

        /// <summary>
        /// Inserts one document row and returns its new DocumentID, taken from SCOPE_IDENTITY in
        /// the same batch, so the ID belongs to this insert's scope. SCOPE_IDENTITY yields a
        /// numeric value, which is why the result goes through Convert.ToInt32 and not a direct
        /// cast. DateUploaded and NumberOfDownloads are not in the column list, so they take
        /// whatever the table supplies. No article link is made here: that is a separate step done
        /// by InsertArticleDocumentItem or InsertRecurringEventDocumentItem.
        /// </summary>
        public static int InsertDocument(ArticleDocument document)
        {
            // Stays 0 when anything in the try block throws, so a 0 result means no new ID was
            // obtained.
            int res = 0;
            try
            {
                string OwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

                // Disposing the connection at the end of the using block closes it, so each call
                // works on its own short-lived connection.
                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand cmd = new SqlCommand("INSERT INTO " + OwnerAndQualifier + @"GARRATRA_Articles_Documents (PortalID, UserID, FilePath, Title, [Description], FileSize, AllLanguages, Visible, FileExtension, [FileName], Target, HasRolePermissions ) VALUES (@PortalID, @UserID, @FilePath, @Title, @Description, @FileSize, @AllLanguages, @Visible, @FileExtension, @FileName, @Target, @HasRolePermissions) SELECT SCOPE_IDENTITY()", cn))
                    {
                        cmd.Parameters.Add("PortalID", SqlDbType.Int).Value = document.PortalID;
                        cmd.Parameters.Add("UserID", SqlDbType.Int).Value = document.UserID;
                        cmd.Parameters.Add("FilePath", SqlDbType.NVarChar, 500).Value = document.FilePath;
                        cmd.Parameters.Add("Title", SqlDbType.NVarChar, 250).Value = document.Title;
                        // A null Description is sent as DBNull so the column stores SQL NULL; a
                        // parameter whose Value is plain null would be treated by SqlClient as not
                        // supplied.
                        cmd.Parameters.Add("Description", SqlDbType.NVarChar, 1500).Value = (document.Description == null ? DBNull.Value : (object)document.Description);
                        cmd.Parameters.Add("FileSize", SqlDbType.BigInt).Value = document.FileSize;
                        cmd.Parameters.Add("AllLanguages", SqlDbType.Bit).Value = document.AllLanguages;
                        cmd.Parameters.Add("Visible", SqlDbType.Bit).Value = document.Visible;
                        cmd.Parameters.Add("FileExtension", SqlDbType.NVarChar, 15).Value = document.FileExtension;
                        cmd.Parameters.Add("FileName", SqlDbType.NVarChar, 255).Value = document.FileName;
                        // The LinkTarget value is sent as its integer for a TINYINT column, so the
                        // enum's members must lie within 0 to 255.
                        cmd.Parameters.Add("Target", SqlDbType.TinyInt).Value = (int)document.Target;
                        cmd.Parameters.Add("HasRolePermissions", SqlDbType.Bit).Value = document.HasRolePermissions;

                        // ExecuteScalar returns the first column of the first result row, which
                        // here is the identity value selected after the INSERT.
                        res = Convert.ToInt32(cmd.ExecuteScalar());
                    }
                }
            }
            catch (Exception ex)
            {
                // The failure is logged against the current portal's settings and not rethrown;
                // the method then returns the starting 0.
                DataAccess.LogException(ex, " tt_error_empty_document_journal_database ", 1, PortalController.GetCurrentPortalSettings());
            }
            return res;
        }

        /// <summary>
        /// Links an existing document to the end of an article's list. The batch reads
        /// MAX(Position)+1 for the article and falls back to 0 when the article has no journal rows
        /// yet, because MAX over no rows is NULL; then it inserts the journal row. Example:
        /// positions 0, 1 and 2 already in use give the new row Position 3, and an empty article
        /// gives 0.
        /// </summary>
        public static int InsertArticleDocumentItem(int ArticleID, int DocumentID)
        {
            // Holds the row count that ExecuteNonQuery reports on success; when an exception is
            // caught it is returned unchanged as 3.
            int res = 3;
            try
            {
                string OwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand cmd = new SqlCommand(@"DECLARE @Position INT; SELECT @Position = ( SELECT MAX(Position)+1 FROM " + OwnerAndQualifier + @"GARRATRA_Articles_DocumentsJournal WHERE ArticleID = @ArticleID) IF @Position IS NULL SET @Position = 0 INSERT INTO " + OwnerAndQualifier + @"GARRATRA_Articles_DocumentsJournal (ArticleID, DocumentID, Position) VALUES (@ArticleID , @DocumentID , @Position)", cn))
                    {
                        cmd.Parameters.Add("ArticleID", SqlDbType.Int).Value = ArticleID;
                        cmd.Parameters.Add("DocumentID", SqlDbType.Int).Value = DocumentID;

                        // The batch returns no rows, so ExecuteNonQuery is used and only its
                        // affected-row count is kept.
                        res = cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, " tt_error_inserting_document_item ", 1, PortalController.GetCurrentPortalSettings());
            }
            return res;
        }

        /// <summary>
        /// Same append logic as InsertArticleDocumentItem but in the recurring-event journal, where
        /// a list and its positions belong to the pair of ArticleID and RecurringID. Example: one
        /// document linked to two recurring dates of the same article gets its own Position in each
        /// date's list, both computed independently.
        /// </summary>
        public static int InsertRecurringEventDocumentItem(int ArticleID, int RecurringID, int DocumentID)
        {
            int res = 3;
            try
            {
                string OwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand cmd = new SqlCommand(@"DECLARE @Position INT; SELECT @Position = ( SELECT MAX(Position)+1 FROM " + OwnerAndQualifier + @"GARRATRA_RecurringEvent_DocumentsJournal WHERE ArticleID = @ArticleID AND RecurringID = @RecurringID) IF @Position IS NULL SET @Position = 0 INSERT INTO " + OwnerAndQualifier + @"GARRATRA_RecurringEvent_DocumentsJournal (ArticleID, RecurringID, DocumentID, Position) VALUES (@ArticleID, @RecurringID, @DocumentID, @Position)", cn))
                    {
                        cmd.Parameters.Add("ArticleID", SqlDbType.Int).Value = ArticleID;
                        cmd.Parameters.Add("RecurringID", SqlDbType.Int).Value = RecurringID;
                        cmd.Parameters.Add("DocumentID", SqlDbType.Int).Value = DocumentID;

                        res = cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, " tt_error_inserting_document_item", 1, PortalController.GetCurrentPortalSettings());
            }
            return res;
        }
        #endregion Add article document

        #region Update article document
        /// <summary>
        /// Overwrites every editable column of the document with this DocumentID, including
        /// FilePath, DateUploaded and FileSize. The caller must therefore pass a fully populated
        /// ArticleDocument, such as one read with GetDocument, not one holding only the changed
        /// fields. PortalID, UserID and NumberOfDownloads are not part of the SET list and are left
        /// as stored.
        /// </summary>
        public static int UpdateArticleDocument(ArticleDocument document)
        {
            // Title is replaced with an empty string so the Title parameter always carries a
            // value; the change is made on the caller's object as well.
            if (document.Title == null)
                document.Title = "";

            // Set from the batch's scalar result on success; stays 0 when anything in the try
            // block throws.
            int res = 0;
            try
            {
                string OwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The WHERE clause matches on DocumentID alone, so an ID with no row updates
                    // nothing rather than raising an error from the UPDATE itself.
                    using (SqlCommand cmd = new SqlCommand(@"UPDATE " + OwnerAndQualifier + @"GARRATRA_Articles_Documents SET Title = @Title, Description = @Description, FilePath = @FilePath, DateUploaded = @DateUploaded, FileSize = @FileSize, AllLanguages = @AllLanguages, Visible = @Visible, FileExtension = @FileExtension, 
                    FileName = @FileName, Target = @Target, HasRolePermissions = @HasRolePermissions WHERE DocumentID = @DocumentID SELECT DocumentID", cn))
                    {
                        cmd.Parameters.Add("DocumentID", SqlDbType.Int).Value = document.DocumentID;
                        cmd.Parameters.Add("Title", SqlDbType.NVarChar, 250).Value = document.Title;
                        cmd.Parameters.Add("Description", SqlDbType.NVarChar, 1500).Value = (document.Description == null ? DBNull.Value : (object)document.Description);
                        cmd.Parameters.Add("FilePath", SqlDbType.NVarChar, 500).Value = document.FilePath;
                        // DateUploaded is written as given. An unset DateTime is
                        // DateTime.MinValue, which lies outside the SQL DATETIME range and makes
                        // SqlClient fail the command.
                        cmd.Parameters.Add("DateUploaded", SqlDbType.DateTime).Value = document.DateUploaded;
                        cmd.Parameters.Add("FileSize", SqlDbType.BigInt).Value = document.FileSize;
                        cmd.Parameters.Add("AllLanguages", SqlDbType.Bit).Value = document.AllLanguages;
                        cmd.Parameters.Add("Visible", SqlDbType.Bit).Value = document.Visible;
                        cmd.Parameters.Add("FileExtension", SqlDbType.NVarChar, 15).Value = document.FileExtension;
                        cmd.Parameters.Add("FileName", SqlDbType.NVarChar, 255).Value = document.FileName;
                        cmd.Parameters.Add("Target", SqlDbType.TinyInt).Value = (int)document.Target;
                        cmd.Parameters.Add("HasRolePermissions", SqlDbType.Bit).Value = document.HasRolePermissions;

                        res = (int)cmd.ExecuteScalar();
                    }
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, " tt_error_updating_document_failed", 1, PortalController.GetCurrentPortalSettings());
            }
            return res;
        }

        public static bool DeleteArticleDocument(int DocumentID, int ArticleID)
        {
            bool res = false;
            try
            {
                string OwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The batch runs in a fixed order: read the document's Position in this
                    // article, delete the link, shift the article's later rows down by one, then
                    // test for remaining links. Position must be read before the DELETE, because
                    // the row is gone afterwards.
                    using (SqlCommand cmd = new SqlCommand(@"DECLARE @Position INT, @Position_1 INT; SELECT @Position = ( SELECT Position FROM " + OwnerAndQualifier + @"GARRATRA_Articles_DocumentsJournal WHERE DocumentID = @DocumentID AND ArticleID = @ArticleID) DELETE FROM " + OwnerAndQualifier + @"GARRATRA_Articles_DocumentsJournal WHERE DocumentID = @DocumentID AND ArticleID = @ArticleID UPDATE " + OwnerAndQualifier + @"GARRATRA_Articles_DocumentsJournal SET Position = Position - 1 WHERE Position > @Position AND ArticleID = @ArticleID SELECT CAST(CASE WHEN EXISTS (SELECT DocumentID FROM " + OwnerAndQualifier + @"GARRATRA_Articles_DocumentsJournal WHERE DocumentID = @DocumentID) THEN 0 ELSE 1 END AS BIT)", cn))
                    {
                        cmd.Parameters.Add("DocumentID", SqlDbType.Int).Value = DocumentID;
                        cmd.Parameters.Add("ArticleID", SqlDbType.Int).Value = ArticleID;

                        // On any exception res keeps its starting value of false, so a failed
                        // delete reports the document as still referenced.
                        res = (bool)cmd.ExecuteScalar();
                    }
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, " tt_error_deleting_article_document_failed", 1, PortalController.GetCurrentPortalSettings());
            }
            return res;
        }

        /// <summary>
        /// Recurring-event counterpart of DeleteArticleDocument: it removes the link for one
        /// ArticleID and RecurringID pair and renumbers only that pair's list. The final existence
        /// test searches the recurring journal for the DocumentID across every article and date.
        /// True therefore means no recurring list references the document; links in the article
        /// journal are not looked at.
        /// </summary>
        public static bool DeleteRecurringEventDocument(int DocumentID, int ArticleID, int RecurringID)
        {
            bool res = false;
            try
            {
                string OwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // Same four steps as the article version, with every statement except the
                    // final existence test also filtered on RecurringID.
                    using (SqlCommand cmd = new SqlCommand(@"DECLARE @Position INT, @Position_1 INT; SELECT @Position = ( SELECT Position FROM " + OwnerAndQualifier + @"GARRATRA_RecurringEvent_DocumentsJournal WHERE DocumentID = @DocumentID AND ArticleID = @ArticleID AND RecurringID = @RecurringID ) DELETE FROM " + OwnerAndQualifier + @"GARRATRA_RecurringEvent_DocumentsJournal WHERE DocumentID = @DocumentID AND ArticleID = @ArticleID AND RecurringID = @RecurringID UPDATE " + OwnerAndQualifier + @"GARRATRA_RecurringEvent_DocumentsJournal SET Position = Position - 1 WHERE Position > @Position AND ArticleID = @ArticleID AND RecurringID = @RecurringID SELECT CAST(CASE WHEN EXISTS (SELECT DocumentID FROM " + OwnerAndQualifier + @"GARRATRA_RecurringEvent_DocumentsJournal WHERE DocumentID = @DocumentID) THEN 0 ELSE 1 END AS BIT)", cn))
                    {
                        cmd.Parameters.Add("DocumentID", SqlDbType.Int).Value = DocumentID;
                        cmd.Parameters.Add("ArticleID", SqlDbType.Int).Value = ArticleID;
                        cmd.Parameters.Add("RecurringID", SqlDbType.Int).Value = RecurringID;

                        res = (bool)cmd.ExecuteScalar();
                    }
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, " tt_error_deleting_recurringEvent_document_failed", 1, PortalController.GetCurrentPortalSettings());
            }
            return res;
        }
        #endregion Update article document

        #region Documents select

        /// <summary>
        /// Builds the public download list for an article, optionally merged with a recurring
        /// date's documents, filtered by locale and by role permission and ordered by journal
        /// Position. The query is built in three layers: a base part for all-language documents, a
        /// wrapper that unions the locale-specific parts into the DocumentsSelect CTE, and a final
        /// SELECT that computes CanDownload for each row. Returns an empty list when nothing
        /// matches or when the query fails, since failures are only logged.
        /// </summary>
        public static List<ArticleDocumentShortData> GetArticleDocumentsShortData(int articleId, int? recurringId, string localeCode, int userId)
        {
            // This call sits outside the try block, so an exception from it reaches the caller
            // instead of being logged.
            string OwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            List<ArticleDocumentShortData> list = new List<ArticleDocumentShortData>();
            try
            {
                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    string str_cmd;
                    string queryBase;
                    // userId selects the base filter. Any value other than -1 takes only
                    // all-language documents with Visible = 1, while -1 takes all-language
                    // documents whatever their Visible flag. Every locale-specific and recurring
                    // part added below requires Visible = 1 regardless of userId.
                    if (userId != -1)
                    {
                        queryBase = @"SELECT * FROM " + OwnerAndQualifier + @"GARRATRA_Articles_Documents docs INNER JOIN " + OwnerAndQualifier + @"GARRATRA_Articles_DocumentsJournal docs_j ON docs.DocumentID = docs_j.DocumentID INNER JOIN " + OwnerAndQualifier + @"Users u ON docs.UserID = u.UserID WHERE docs_j.ArticleID = @ArticleID AND docs.AllLanguages = 1 AND docs.Visible = 1";
                    }
                    else
                    {
                        queryBase = @"SELECT * FROM " + OwnerAndQualifier + @"GARRATRA_Articles_Documents docs INNER JOIN " + OwnerAndQualifier + @"GARRATRA_Articles_DocumentsJournal docs_j ON docs.DocumentID = docs_j.DocumentID INNER JOIN " + OwnerAndQualifier + @"Users u ON docs.UserID = u.UserID WHERE docs_j.ArticleID = @ArticleID AND docs.AllLanguages = 1";
                    }

                    // A null recurringId selects the plain article query. Only the recurring query
                    // text references @RecurringID, which is why that parameter is added under the
                    // same condition further down.
                    if (recurringId != null)
                    {
                        // With a recurring date, the article's own documents are merged with the
                        // date's documents. Documents listed in
                        // GARRATRA_RecurringEvent_DisabledDocuments for this date are left out of the
                        // article's locale-specific part. The date's own documents must be visible
                        // and either for all languages or tied to @lang.
                        str_cmd = @"WITH DocumentsSelect AS ( " + queryBase + @"
                                    UNION
                                    SELECT * FROM " + OwnerAndQualifier + @"GARRATRA_Articles_Documents docs INNER JOIN " + OwnerAndQualifier + @"GARRATRA_Articles_DocumentsJournal docs_j ON docs.DocumentID = docs_j.DocumentID INNER JOIN " + OwnerAndQualifier + @"Users u ON docs.UserID = u.UserID
	                                INNER JOIN " + OwnerAndQualifier + @"GARRATRA_Articles_Locales l ON docs.DocumentID = l.DocumentID
                                WHERE docs_j.ArticleID = @ArticleID AND docs.AllLanguages = 0 AND l.LocaleCode = @lang AND docs.Visible = 1 "
                            + @" ANd not exists (select RecurringDocumentID from " + OwnerAndQualifier + @"GARRATRA_RecurringEvent_DisabledDocuments where RecurringID = @RecurringID AND  DocumentID = docs.DocumentID )
                            )
                            UNION
                            SELECT * FROM " + OwnerAndQualifier + @"GARRATRA_RecurringEvent_Documents AS recurringdocs INNER JOIN " + OwnerAndQualifier + @"GARRATRA_Articles_DocumentsJournal docs_j ON recurringdocs.DocumentID = docs_j.DocumentID INNER JOIN " + OwnerAndQualifier + @"Users u ON recurringdocs.UserID = u.UserID WHERE recurringdocs.RecurringID = @RecurringID AND docs_j.ArticleID = @ArticleID AND recurringdocs.AllLanguages = 1 "
                            + @" AND recurringdocs.Visible = 1 "
                            + @"UNION
                            SELECT * FROM " + OwnerAndQualifier + @"GARRATRA_RecurringEvent_Documents AS recurringdocs INNER JOIN " + OwnerAndQualifier + @"GARRATRA_Articles_DocumentsJournal docs_j ON recurringdocs.DocumentID = docs_j.DocumentID INNER JOIN " + OwnerAndQualifier + @"Users u ON recurringdocs.UserID = u.UserID
	                        INNER JOIN " + OwnerAndQualifier + @"GARRATRA_Articles_Locales l ON recurringdocs.DocumentID = l.DocumentID
	                        WHERE recurringdocs.RecurringID = @RecurringID AND docs_j.ArticleID = @ArticleID AND recurringdocs.AllLanguages = 0 "
                            + @" AND recurringdocs.Visible = 1 "
                            + @"AND l.LocaleCode = @lang
                            )
                            SELECT DocumentID, DisplayName, DateUploaded, FilePath, Title, [Description], NumberOfDownloads, FileSize, FileExtension,
                            [FileName], Target, HasRolePermissions, CanDownload = CASE 
                            WHEN docs.HasRolePermissions = 1 AND EXISTS (SELECT * FROM " + OwnerAndQualifier + @"GARRATRA_Articles_DocumentsPermissions pr WHERE pr.DocumentID = docs.DocumentID AND pr.RoleID = @userroleid)
                            THEN 1 WHEN docs.HasRolePermissions = 1 AND NOT EXISTS (SELECT * FROM " + OwnerAndQualifier + @"GARRATRA_Articles_DocumentsPermissions pr WHERE pr.DocumentID = docs.DocumentID)
                            THEN 0 WHEN docs.HasRolePermissions = 0 THEN 1 ELSE 0 END 
                            FROM DocumentsSelect docs WHERE CanDownload = 1 ORDER BY Position";
                    }
                    else
                    {
                        // The first part of the union covers documents for all languages. The
                        // second covers visible documents tied to the requested locale through
                        // GARRATRA_Articles_Locales. UNION removes rows that appear in both.
                        str_cmd = @"WITH DocumentsSelect AS ( " + queryBase + @"
                                      UNION
	                                  SELECT * FROM " + OwnerAndQualifier + @"GARRATRA_Articles_Documents docs INNER JOIN " + OwnerAndQualifier + @"GARRATRA_Articles_DocumentsJournal docs_j ON docs.DocumentID = docs_j.DocumentID INNER JOIN " + OwnerAndQualifier + @"Users u ON docs.UserID = u.UserID
	                                  INNER JOIN " + OwnerAndQualifier + @"GARRATRA_Articles_Locales l ON docs.DocumentID = l.DocumentID
                                      WHERE docs_j.ArticleID = @ArticleID AND docs.AllLanguages = 0 AND l.LocaleCode = @lang AND docs.Visible = 1 " +
                        @")
                        SELECT DocumentID, DisplayName, DateUploaded, FilePath, Title, [Description],
                                        NumberOfDownloads, FileSize, FileExtension,
                                        FileName, Target, HasRolePermissions, 
                        CanDownload = CASE 
                            WHEN docs.HasRolePermissions = 1 AND EXISTS (SELECT * FROM " + OwnerAndQualifier + @"GARRATRA_Articles_DocumentsPermissions pr WHERE pr.DocumentID = docs.DocumentID AND pr.RoleID = @userroleid) THEN 1 WHEN docs.HasRolePermissions = 1 AND NOT EXISTS (SELECT * FROM " + OwnerAndQualifier + @"GARRATRA_Articles_DocumentsPermissions pr WHERE pr.DocumentID = docs.DocumentID) THEN 0 WHEN docs.HasRolePermissions = 0 THEN 1 ELSE 0 END FROM DocumentsSelect docs WHERE CanDownload = 1 ORDER BY Position";
                    }

                    // Both query texts end with the same CanDownload rule. A document with
                    // HasRolePermissions = 0 gets 1. A document with HasRolePermissions = 1 gets 1
                    // only when one of its permission rows has RoleID equal to @userroleid; it
                    // gets 0 when it has no permission rows, or only rows for other roles.
                    // Example: permission rows for roles 5 and 7 give 1 for a value of 5 and 0 for
                    // 9. The query then filters on CanDownload = 1 and orders by Position.
                    using (SqlCommand cmd = new SqlCommand(str_cmd, cn))
                    {
                        cmd.Parameters.Add("ArticleID", SqlDbType.Int).Value = articleId;
                        if (recurringId != null)
                        {
                            cmd.Parameters.Add("RecurringID", SqlDbType.Int).Value = recurringId;
                        }
                        // A null or empty localeCode becomes an empty string, so the
                        // locale-specific parts compare LocaleCode with '' instead of receiving
                        // NULL.
                        cmd.Parameters.Add("lang", SqlDbType.NVarChar, 20).Value = (string.IsNullOrEmpty(localeCode) ? string.Empty : localeCode);
                        // The userId argument is what fills @userroleid, the value compared with
                        // RoleID in the permission table.
                        cmd.Parameters.Add("userroleid", SqlDbType.Int).Value = userId;

                        using (SqlDataReader rdr = cmd.ExecuteReader(CommandBehavior.SingleResult))
                        {
                            if (rdr.HasRows)
                            {
                                // A conversion failure on any row jumps to the catch, so the
                                // returned list can still hold the rows that were read before it.
                                while (rdr.Read())
                                {
                                    // Extension has its dots removed, so ".pdf" becomes "pdf".
                                    // Target is unboxed as byte before the enum cast, which only
                                    // succeeds when the column comes back as a TINYINT; any other
                                    // boxed type throws InvalidCastException, which the catch
                                    // below logs.
                                    list.Add(new ArticleDocumentShortData
                                    {
                                        DocumentID = Convert.ToInt32(rdr["DocumentID"]),
                                        OwnerDisplayName = Convert.ToString(rdr["DisplayName"]),
                                        DateUploaded = Convert.ToDateTime(rdr["DateUploaded"]),
                                        FilePath = Convert.ToString(rdr["FilePath"]),
                                        Title = Convert.ToString(rdr["Title"]),
                                        Description = Convert.ToString(rdr["Description"]),
                                        NumberOfDownloads = Convert.ToInt32(rdr["NumberOfDownloads"]),
                                        FileSize = Convert.ToInt64(rdr["FileSize"]),
                                        Extension = rdr["FileExtension"].ToString().Replace(".", ""),
                                        FileName = rdr["FileName"].ToString(),
                                        Target = (LinkTarget)(byte)rdr["Target"],
                                        HasRolePermissions = Convert.ToBoolean(rdr["HasRolePermissions"]),
                                        CanDownload = Convert.ToBoolean(rdr["CanDownload"])
                                    });
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, " tt_error_get_documents_short_failed_database ", 1, PortalController.GetCurrentPortalSettings());
            }
            return list;
        }

        /// <summary>
        /// Reads one document's link fields together with a CanDownload flag computed by the same
        /// role rule as GetArticleDocumentsShortData, with no article or locale filter. CanDownload
        /// is returned, not filtered on, so the row comes back even when downloading is not
        /// allowed. The method never returns null. When no row matches or the query fails, the
        /// caller gets the object created at the start, holding only what its parameterless
        /// constructor sets.
        /// </summary>
        public static ArticleDocumentShortData GetDocumentShortDataByDocumentID(int documentId, int userId)
        {
            ArticleDocumentShortData reslut = new ArticleDocumentShortData();
            try
            {
                string OwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                
                string queryBase;
                // The visibility filter is the reverse of the one in GetArticleDocumentsShortData.
                // Any userId other than -1 reads the document whatever its Visible flag, and -1
                // requires Visible = 1.
                if (userId != -1)
                {
                    queryBase = @"SELECT * FROM " + OwnerAndQualifier + @"GARRATRA_Articles_Documents docs INNER JOIN " + OwnerAndQualifier + @"Users u ON docs.UserID = u.UserID WHERE docs.DocumentID = @DocumentID";
                }
                else
                {
                    queryBase = @"SELECT * FROM " + OwnerAndQualifier + @"GARRATRA_Articles_Documents docs INNER JOIN " + OwnerAndQualifier + @"Users u ON docs.UserID = u.UserID WHERE docs.DocumentID = @DocumentID AND docs.Visible = 1";
                }

                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The base query is wrapped as a derived table named docs so the CASE
                    // expression can refer to docs.HasRolePermissions and docs.DocumentID from
                    // either version of the base query.
                    using (SqlCommand cmd = new SqlCommand(@"SELECT DocumentID, FilePath, Title, Description,
                                            FileExtension, FileName, Target, HasRolePermissions,
                                            CanDownload = CASE 
                                                WHEN docs.HasRolePermissions = 1 AND EXISTS (SELECT * FROM " + OwnerAndQualifier + @"GARRATRA_Articles_DocumentsPermissions pr WHERE pr.DocumentID = docs.DocumentID AND pr.RoleID = @userroleid) THEN 1 WHEN docs.HasRolePermissions = 1 AND NOT EXISTS (SELECT * FROM " + OwnerAndQualifier + @"GARRATRA_Articles_DocumentsPermissions pr WHERE pr.DocumentID = docs.DocumentID) THEN 0 WHEN docs.HasRolePermissions = 0 THEN 1 
                                                ELSE 0 END FROM (" + queryBase + @") docs", cn))
                    {
                        cmd.Parameters.Add("DocumentID", SqlDbType.Int).Value = documentId;
                        cmd.Parameters.Add("userroleid", SqlDbType.Int).Value = userId;

                        // SingleRow matches the single-document lookup; at most the first row is
                        // read, whatever the query returns.
                        using (SqlDataReader rdr = cmd.ExecuteReader(CommandBehavior.SingleRow))
                        {
                            if (rdr.HasRows)
                            {
                                rdr.Read();
                                reslut.DocumentID = Convert.ToInt32(rdr["DocumentID"]);
                                reslut.FilePath = Convert.ToString(rdr["FilePath"]);
                                reslut.Title = Convert.ToString(rdr["Title"]);
                                reslut.Description = Convert.ToString(rdr["Description"]);
                                reslut.Extension = rdr["FileExtension"].ToString().Replace(".", "");
                                reslut.FileName = rdr["FileName"].ToString();
                                reslut.Target = (LinkTarget)(byte)rdr["Target"];
                                reslut.HasRolePermissions = Convert.ToBoolean(rdr["HasRolePermissions"]);
                                reslut.CanDownload = Convert.ToBoolean(rdr["CanDownload"]);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, " tt_error_documents_shortdata_fetch_failed ", 1, PortalController.GetCurrentPortalSettings());
            }

            return reslut;
        }
        /// <summary>
        /// Loads the full editable record of a document by ID, with no article, visibility or
        /// permission filter. Returns null when no row matches or the read fails, so callers must
        /// check for null. Columns guarded by IsDBNull keep the object's defaults when NULL.
        /// FileExtension is stored on the object as read, dot included, unlike in the short-data
        /// readers.
        /// </summary>
        public static ArticleDocument GetDocument(int documentId)
        {
            ArticleDocument document = null;
            try
            {
                string OwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand cmd = new SqlCommand(@"SELECT DocumentID, PortalID, UserID, DateUploaded, FilePath, Title, Description, NumberOfDownloads, FileSize, AllLanguages,
                                    [Visible], [FileExtension], [FileName], [Target], [HasRolePermissions] FROM " + OwnerAndQualifier + @"GARRATRA_Articles_Documents WHERE DocumentID = @DocumentID", cn))
                    {
                        cmd.Parameters.Add("DocumentID", SqlDbType.Int).Value = documentId;

                        using (SqlDataReader rdr = cmd.ExecuteReader(CommandBehavior.SingleRow))
                        {
                            // HasRows is checked before the object is created, which is how an
                            // unknown ID ends in a null result rather than an empty instance.
                            if (rdr.HasRows)
                            {
                                // The object is assigned before Read and the field conversions. If
                                // a later conversion throws, the catch logs it and the partly
                                // filled instance is what gets returned.
                                document = new ArticleDocument();

                                rdr.Read();
                                document.DocumentID = Convert.ToInt32(rdr["DocumentID"]);
                                if (!Convert.IsDBNull(rdr["PortalID"])) document.PortalID = Convert.ToInt32(rdr["PortalID"]);
                                if (!Convert.IsDBNull(rdr["UserID"])) document.UserID = Convert.ToInt32(rdr["UserID"]);
                                if (!Convert.IsDBNull(rdr["DateUploaded"])) document.DateUploaded = (DateTime)rdr["DateUploaded"];
                                document.FilePath = rdr["FilePath"].ToString();
                                if (!Convert.IsDBNull(rdr["Title"])) document.Title = rdr["Title"].ToString();
                                if (!Convert.IsDBNull(rdr["Description"])) document.Description = rdr["Description"].ToString();
                                document.NumberOfDownloads = Convert.ToInt32(rdr["NumberOfDownloads"]);
                                if (!Convert.IsDBNull(rdr["FileSize"])) document.FileSize = Convert.ToInt64(rdr["FileSize"]);
                                document.AllLanguages = Convert.ToBoolean(rdr["AllLanguages"]);
                                document.Visible = Convert.ToBoolean(rdr["Visible"]);
                                document.FileExtension = rdr["FileExtension"].ToString();
                                document.FileName = rdr["FileName"].ToString();
                                document.Target = (LinkTarget)(byte)rdr["Target"];
                                document.HasRolePermissions = Convert.ToBoolean(rdr["HasRolePermissions"]);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, " tt_error_documents_short_fetch_failed ", 1, PortalController.GetCurrentPortalSettings());
            }

            return document;
        }
        /// <summary>
        /// Same mapping as GetDocument(int), but the document is found only through its journal row
        /// for articleId, and Position is filled from that row. A document that exists but is not
        /// linked to articleId yields null.
        /// </summary>
        public static ArticleDocument GetDocument(int articleId, int documentId)
        {
            ArticleDocument document = null;
            try
            {
                string OwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand cmd = new SqlCommand(@"SELECT docs.DocumentID, docs.PortalID, docs.UserID, DateUploaded, FilePath, Title, docs.Description, NumberOfDownloads, FileSize, AllLanguages, [Visible], [FileExtension], [FileName], [Target], [HasRolePermissions], docs_j.Position FROM " + OwnerAndQualifier + @"GARRATRA_Articles_Documents docs INNER JOIN " + OwnerAndQualifier + @"GARRATRA_Articles_DocumentsJournal docs_j ON docs.DocumentID = docs_j.DocumentID WHERE docs.DocumentID = @DocumentID AND docs_j.ArticleID = @ArticleID", cn))
                    {
                        cmd.Parameters.Add("DocumentID", SqlDbType.Int).Value = documentId;
                        cmd.Parameters.Add("ArticleID", SqlDbType.Int).Value = articleId;

                        using (SqlDataReader rdr = cmd.ExecuteReader(CommandBehavior.SingleRow))
                        {
                            if (rdr.HasRows)
                            {
                                document = new ArticleDocument();

                                rdr.Read();
                                document.DocumentID = Convert.ToInt32(rdr["DocumentID"]);
                                if (!Convert.IsDBNull(rdr["PortalID"])) document.PortalID = Convert.ToInt32(rdr["PortalID"]);
                                if (!Convert.IsDBNull(rdr["UserID"])) document.UserID = Convert.ToInt32(rdr["UserID"]);
                                if (!Convert.IsDBNull(rdr["DateUploaded"])) document.DateUploaded = (DateTime)rdr["DateUploaded"];
                                document.FilePath = rdr["FilePath"].ToString();
                                if (!Convert.IsDBNull(rdr["Title"])) document.Title = rdr["Title"].ToString();
                                if (!Convert.IsDBNull(rdr["Description"])) document.Description = rdr["Description"].ToString();
                                document.NumberOfDownloads = Convert.ToInt32(rdr["NumberOfDownloads"]);
                                if (!Convert.IsDBNull(rdr["FileSize"])) document.FileSize = Convert.ToInt64(rdr["FileSize"]);
                                document.AllLanguages = Convert.ToBoolean(rdr["AllLanguages"]);
                                document.Visible = Convert.ToBoolean(rdr["Visible"]);
                                document.FileExtension = rdr["FileExtension"].ToString();
                                document.FileName = rdr["FileName"].ToString();
                                document.Target = (LinkTarget)(byte)rdr["Target"];
                                document.HasRolePermissions = Convert.ToBoolean(rdr["HasRolePermissions"]);
                                document.Position = Convert.ToInt32(rdr["Position"]);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, " tt_error_documents_short_fetch_failed ", 1, PortalController.GetCurrentPortalSettings());
            }

            return document;
        }
        /// <summary>
        /// Recurring-event variant: it reads from GARRATRA_RecurringEvent_Documents joined to the
        /// recurring journal, matches on DocumentID, ArticleID and RecurringID, and fills Position
        /// from that date's list. It searches a different document table from the other two
        /// overloads, so the ID must exist in the recurring documents table to be found.
        /// </summary>
        public static ArticleDocument GetDocument(int articleId, int recurringId, int documentId)
        {
            ArticleDocument document = null;
            try
            {
                string OwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand cmd = new SqlCommand(@"SELECT docs.DocumentID, docs.PortalID, docs.UserID, DateUploaded, FilePath, Title, docs.Description, NumberOfDownloads, FileSize, AllLanguages, [Visible], [FileExtension], [FileName], [Target], [HasRolePermissions], docs_j.Position FROM " + OwnerAndQualifier + @"GARRATRA_RecurringEvent_Documents docs INNER JOIN " + OwnerAndQualifier + @"GARRATRA_RecurringEvent_DocumentsJournal docs_j ON docs.DocumentID = docs_j.DocumentID WHERE docs.DocumentID = @DocumentID AND docs_j.ArticleID = @ArticleID AND docs_j.RecurringID = @RecurringID", cn))
                    {
                        cmd.Parameters.Add("DocumentID", SqlDbType.Int).Value = documentId;
                        cmd.Parameters.Add("ArticleID", SqlDbType.Int).Value = articleId;
                        cmd.Parameters.Add("RecurringID", SqlDbType.Int).Value = recurringId;

                        using (SqlDataReader rdr = cmd.ExecuteReader(CommandBehavior.SingleRow))
                        {
                            if (rdr.HasRows)
                            {
                                document = new ArticleDocument();

                                rdr.Read();
                                document.DocumentID = Convert.ToInt32(rdr["DocumentID"]);
                                if (!Convert.IsDBNull(rdr["PortalID"])) document.PortalID = Convert.ToInt32(rdr["PortalID"]);
                                if (!Convert.IsDBNull(rdr["UserID"])) document.UserID = Convert.ToInt32(rdr["UserID"]);
                                if (!Convert.IsDBNull(rdr["DateUploaded"])) document.DateUploaded = (DateTime)rdr["DateUploaded"];
                                document.FilePath = rdr["FilePath"].ToString();
                                if (!Convert.IsDBNull(rdr["Title"])) document.Title = rdr["Title"].ToString();
                                if (!Convert.IsDBNull(rdr["Description"])) document.Description = rdr["Description"].ToString();
                                document.NumberOfDownloads = Convert.ToInt32(rdr["NumberOfDownloads"]);
                                if (!Convert.IsDBNull(rdr["FileSize"])) document.FileSize = Convert.ToInt64(rdr["FileSize"]);
                                document.AllLanguages = Convert.ToBoolean(rdr["AllLanguages"]);
                                document.Visible = Convert.ToBoolean(rdr["Visible"]);
                                document.FileExtension = rdr["FileExtension"].ToString();
                                document.FileName = rdr["FileName"].ToString();
                                document.Target = (LinkTarget)(byte)rdr["Target"];
                                document.HasRolePermissions = Convert.ToBoolean(rdr["HasRolePermissions"]);
                                document.Position = Convert.ToInt32(rdr["Position"]);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, " tt_error_documents_short_fetch_failed ", 1, PortalController.GetCurrentPortalSettings());
            }

            return document;
        }

        #endregion Documents select

        #region Document downloads

        /// <summary>
        /// Records one download as a new row whose time comes from GETDATE(), so the stored date
        /// follows the database server's clock, not the web server's. Nothing in this batch changes
        /// the NumberOfDownloads column that the readers return.
        /// </summary>
        public static void InsertDocumentDownloadInfo(DocumentDownloadInfo ddi)
        {
            try
            {
                string OwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand cmd = new SqlCommand(@"INSERT INTO " + OwnerAndQualifier + @"GARRATRA_Articles_DocumentsDownloads ( DocumentID, UserID, [DownloadDate], [DownloadIP]) VALUES ( @DocumentID, @UserID, GETDATE(), @DownloadIP )", cn))
                    {
                        // DocEntryID is the value stored in the DocumentID column.
                        cmd.Parameters.Add("DocumentID", SqlDbType.Int).Value = ddi.DocEntryID;
                        // A UserID without a value is written as NULL, since a null Value would
                        // leave the parameter unsupplied.
                        cmd.Parameters.Add("UserID", SqlDbType.Int).Value = (!ddi.UserID.HasValue ? DBNull.Value : (object)ddi.UserID);
                        cmd.Parameters.Add("DownloadIP", SqlDbType.NVarChar, 50).Value = ddi.DownloadIP;

                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, " tt_error_document_downloadinfo_failed_database ", 1, PortalController.GetCurrentPortalSettings());
            }
        }
        #endregion Document downloads

        #region Document Locales
        /// <summary>
        /// Adds one locale code to a document. Documents with AllLanguages = 0 appear in the
        /// locale-filtered listings only for codes stored this way. There is no try block here, so
        /// database errors reach the caller.
        /// </summary>
        public static void InsertDocumentLocale(DocumentLocale al)
        {
            string OwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand(@"INSERT INTO " + OwnerAndQualifier + @"GARRATRA_Articles_Locales (DocumentID, LocaleCode) VALUES (@DocumentID, @LocaleCode)", cn))
                {
                    cmd.Parameters.Add("DocumentID", SqlDbType.Int).Value = al.DocumentID;
                    cmd.Parameters.Add("LocaleCode", SqlDbType.NVarChar, 20).Value = al.LocaleCode;

                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Removes every locale row of the document. Followed by InsertDocumentLocale calls, this
        /// lets a caller replace a document's whole set of locales. Exceptions are not caught here.
        /// </summary>
        public static void DeleteDocumentLocales(int DocumentID)
        {
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand(@"DELETE FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"GARRATRA_Articles_Locales WHERE DocumentID = @DocumentID", cn))
                {
                    cmd.Parameters.Add("DocumentID", SqlDbType.Int).Value = DocumentID;

                    cmd.ExecuteNonQuery();
                }
            }
        }
        #endregion Document locales

        #region Document RolePermission
        /// <summary>
        /// Grants a role access to a document, adding the pair only when it is not already stored,
        /// so calling it twice with the same values leaves one row. A null roleId is stored as a
        /// row with RoleID NULL, which the edit listings show as 0 through ISNULL.
        /// </summary>
        public static void InsertDocumentRolePermission(int documentId, int? roleId)
        {
            try
            {
                string OwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                string queryBase;
                // Two query texts are needed because equality with NULL is never true in SQL: the
                // null case matches existing rows with RoleID IS NULL instead. The @roleId
                // parameter is added only for the text that uses it.
                if (roleId != null)
                {
                    // SOURCE is a one-row derived table built from the parameters, and WHEN NOT
                    // MATCHED inserts it only when no row with the same DocumentID and RoleID
                    // exists. SQL Server requires a MERGE statement to end with a semicolon, which
                    // the text includes.
                    queryBase = @"MERGE " + OwnerAndQualifier + @"GARRATRA_Articles_DocumentsPermissions AS TARGET USING (SELECT @DocumentID AS DocumentID , @roleId AS RoleID) AS SOURCE ON (TARGET.DocumentID = SOURCE.DocumentID AND TARGET.RoleID = SOURCE.RoleID) WHEN NOT MATCHED THEN INSERT (DocumentID, RoleID) VALUES (SOURCE.DocumentID, SOURCE.RoleID);";
                }
                else
                {
                    queryBase = @"MERGE " + OwnerAndQualifier + @"GARRATRA_Articles_DocumentsPermissions AS TARGET USING (SELECT @DocumentID AS DocumentID , NULL AS RoleID) AS SOURCE ON (TARGET.DocumentID = SOURCE.DocumentID AND TARGET.RoleID IS NULL) WHEN NOT MATCHED THEN INSERT (DocumentID, RoleID) VALUES (SOURCE.DocumentID, SOURCE.RoleID);";
                }
                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand cmd = new SqlCommand(queryBase, cn))
                    {
                        cmd.Parameters.Add("DocumentID", SqlDbType.Int).Value = documentId;
                        if (roleId != null)
                        {
                            cmd.Parameters.Add("roleId", SqlDbType.Int).Value = roleId;
                        }

                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, " tt_error_documents_insert_rolepermission_failed ", 1, PortalController.GetCurrentPortalSettings());
            }
        }
        /// <summary>
        /// Removes all role permission rows for the document and leaves HasRolePermissions on the
        /// document row as it is. If that flag stays 1 with no rows left, the read queries give
        /// CanDownload 0 for every role until new rows are inserted. Exceptions are not caught.
        /// </summary>
        public static void DeleteDocumentRolePermissions(int documentId)
        {
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand(@"DELETE FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"GARRATRA_Articles_DocumentsPermissions WHERE DocumentID = @DocumentID", cn))
                {
                    cmd.Parameters.Add("DocumentID", SqlDbType.Int).Value = documentId;

                    cmd.ExecuteNonQuery();
                }
            }
        }
        #endregion Document RolePermission

        #region Documents Select for edit
        /// <summary>
        /// Lists every document linked to an article for editing, in Position order, with no
        /// visibility, locale or permission filter. Each row carries comma lists built with STUFF
        /// over FOR XML PATH. For locales en-US and de-DE the inner query yields ", en-US, de-DE",
        /// and STUFF removes the first two characters to give "en-US, de-DE". A document with no
        /// locale rows gets NULL, which Convert.ToString turns into an empty string. Exceptions are
        /// not caught.
        /// </summary>
        public static List<DocumentTemp> GetArticleDocumentsForEdit(int articleId)
        {
            List<DocumentTemp> list = new List<DocumentTemp>();

            string OwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // InUseByAnotherDocument is 1 when the document also has at least one row in the
                // recurring-event journal for this article: MAX over no rows is NULL, and any row
                // makes it non-NULL. The role list turns a NULL RoleID into "0" before joining.
                using (SqlCommand cmd = new SqlCommand(@"SELECT DocumentID, Title, [Description], DateUploaded, FileSize, FilePath, [FileName], FileExtension, Position, SelectedLocalesField = STUFF ((SELECT ', ' + LocaleCode FROM " + OwnerAndQualifier + @"GARRATRA_Articles_Locales loc WHERE loc.DocumentID = docs.DocumentID FOR XML PATH('')),1,2,''), Visible, InUseByAnotherDocument = CASE WHEN (SELECT MAX([Position])+1 FROM " + OwnerAndQualifier + @"GARRATRA_RecurringEvent_DocumentsJournal WHERE ArticleID = @ArticleID AND DocumentID = docs.DocumentID) IS NULL THEN 0 ELSE 1 END, DisplayName, NumberOfDownloads, Target, HasRolePermissions, SelectedRolePermissionsField = STUFF ((SELECT ', ' + CAST(ISNULL(RoleID,0) AS VarChar(10)) FROM " + OwnerAndQualifier + @"GARRATRA_Articles_DocumentsPermissions per WHERE per.DocumentID = docs.DocumentID FOR XML PATH('')),1,2,'')
                 FROM " + OwnerAndQualifier + @"GARRATRA_Articles_Documents docs INNER JOIN " + OwnerAndQualifier + @"GARRATRA_Articles_DocumentsJournal docs_j ON docs.DocumentID = docs_j.DocumentID INNER JOIN " + OwnerAndQualifier + @"Users u ON docs.UserID = u.UserID WHERE docs_j.ArticleID = @ArticleID ORDER BY Position", cn))
                {
                    cmd.Parameters.Add("ArticleID", SqlDbType.Int).Value = articleId;
                    using (SqlDataReader rdr = cmd.ExecuteReader(CommandBehavior.SingleResult))
                    {
                        if (rdr.HasRows)
                        {
                            while (rdr.Read())
                            {
                                // DateUploaded falls back to the current UTC time when NULL. The
                                // direct casts for FileSize, Position, Visible, NumberOfDownloads
                                // and Target need BIGINT, INT, BIT, INT and TINYINT values, and
                                // they throw when the value is NULL.
                                list.Add(new DocumentTemp
                                {
                                    DocEntryID = Convert.ToString(rdr["DocumentID"]),
                                    Title = Convert.ToString(rdr["Title"]),
                                    Description = Convert.ToString(rdr["Description"]),
                                    DateUploaded = (rdr["DateUploaded"] == DBNull.Value ? DateTime.UtcNow : (DateTime)rdr["DateUploaded"]),
                                    FileSize = (long)rdr["FileSize"],
                                    FilePath = Convert.ToString(rdr["FilePath"]),
                                    FileName = Convert.ToString(rdr["FileName"]),
                                    FileExtension = Convert.ToString(rdr["FileExtension"]),
                                    Position = (int)rdr["Position"],
                                    SelectedLocales = Convert.ToString(rdr["SelectedLocalesField"]),
                                    Visible = (bool)rdr["Visible"],
                                    InUseByOther = Convert.ToBoolean(rdr["InUseByAnotherDocument"]),
                                    DisplayName = Convert.ToString(rdr["DisplayName"]),
                                    NumberOfDownloads = (int)rdr["NumberOfDownloads"],
                                    Target = (byte)rdr["Target"],
                                    HasRolePermissions = Convert.ToBoolean(rdr["HasRolePermissions"]),
                                    SelectedRolePermissions = Convert.ToString(rdr["SelectedRolePermissionsField"])
                                });
                            }
                        }
                    }
                }
            }

            return list;
        }
        /// <summary>
        /// Runs the same query as GetArticleDocumentsForEdit but returns the raw rows in a DataSet
        /// table named "tbl", with the in-use column named InUseByOther. SqlDataAdapter.Fill opens
        /// a closed connection itself and closes it again afterwards.
        /// </summary>
        public static System.Data.DataSet GetDataSetArticleDocumentsForEdit(int articleId)
        {
            DataSet ds = new DataSet();
            string OwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand(@"SELECT DocumentID, Title, [Description], DateUploaded, FileSize, FilePath, [FileName], FileExtension, Position, SelectedLocalesField = STUFF ((SELECT ', ' + LocaleCode FROM " + OwnerAndQualifier + @"GARRATRA_Articles_Locales loc WHERE loc.DocumentID = docs.DocumentID FOR XML PATH('')),1,2,''), Visible, InUseByOther = CASE WHEN (SELECT MAX([Position])+1 FROM " + OwnerAndQualifier + @"GARRATRA_RecurringEvent_DocumentsJournal WHERE ArticleID = @ArticleID AND DocumentID = docs.DocumentID) IS NULL THEN 0 ELSE 1 END, DisplayName, NumberOfDownloads, Target, HasRolePermissions, SelectedRolePermissionsField = STUFF ((SELECT ', ' + CAST(ISNULL(RoleID,0) AS VarChar(10)) FROM " + OwnerAndQualifier + @"GARRATRA_Articles_DocumentsPermissions per WHERE per.DocumentID = docs.DocumentID FOR XML PATH('')),1,2,'')
                 FROM " + OwnerAndQualifier + @"GARRATRA_Articles_Documents docs INNER JOIN " + OwnerAndQualifier + @"GARRATRA_Articles_DocumentsJournal docs_j ON docs.DocumentID = docs_j.DocumentID INNER JOIN " + OwnerAndQualifier + @"Users u ON docs.UserID = u.UserID WHERE docs_j.ArticleID = @ArticleID ORDER BY Position", cn))
                {
                    cmd.Parameters.Add("ArticleID", SqlDbType.Int).Value = articleId;
                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        da.Fill(ds, "tbl");
                    }
                }
            }
            return ds;
        }
        /// <summary>
        /// Pages the edit listing. ROW_NUMBER numbers the article's documents by Position starting
        /// at 1, and the outer filter keeps ROW &gt; From and ROW &lt;= To. Example: From 10 and To
        /// 20 return rows 11 to 20, the second page of ten, and From 0 with To 10 returns the first
        /// page.
        /// </summary>
        public static System.Data.DataSet GetArticleDocumentsForEditWithPageing(int ArticleID, int From, int To)
        {
            DataSet ds = new DataSet();
            string OwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // ROW_NUMBER is computed inside the derived table X because SQL Server does not
                // allow a window function result to be filtered in the WHERE clause of the same
                // SELECT.
                using (SqlCommand cmd = new SqlCommand(@"SELECT * FROM (SELECT ROW_NUMBER() OVER (ORDER BY Position) AS ROW, DocumentID, Title, [Description], DateUploaded, FileSize, FilePath, [FileName], FileExtension, Position, SelectedLocalesField = STUFF ((SELECT ', ' + LocaleCode   FROM " + OwnerAndQualifier + @"GARRATRA_Articles_Locales loc WHERE loc.DocumentID = docs.DocumentID FOR XML PATH('')),1,2,''), Visible, InUseByOther = CASE WHEN (SELECT MAX([Position])+1 FROM " + OwnerAndQualifier + @"GARRATRA_RecurringEvent_DocumentsJournal WHERE ArticleID = @ArticleID AND DocumentID = docs.DocumentID) IS NULL THEN 0 ELSE 1 END, DisplayName, NumberOfDownloads, Target, HasRolePermissions, SelectedRolePermissionsField = STUFF ((SELECT ', ' + CAST(ISNULL(RoleID,0) AS VarChar(10)) FROM " + OwnerAndQualifier + @"GARRATRA_Articles_DocumentsPermissions per WHERE per.DocumentID = docs.DocumentID FOR XML PATH('')),1,2,'')
                 FROM " + OwnerAndQualifier + @"GARRATRA_Articles_Documents docs INNER JOIN " + OwnerAndQualifier + @"GARRATRA_Articles_DocumentsJournal docs_j ON docs.DocumentID = docs_j.DocumentID INNER JOIN " + OwnerAndQualifier + @"Users u ON docs.UserID = u.UserID WHERE docs_j.ArticleID = @ArticleID) AS X WHERE ROW > @From AND ROW <= @To", cn))
                {
                    cmd.Parameters.Add("ArticleID", SqlDbType.Int).Value = ArticleID;
                    cmd.Parameters.Add("From", SqlDbType.Int).Value = From;
                    cmd.Parameters.Add("To", SqlDbType.Int).Value = To;
                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        da.Fill(ds, "tbl");
                    }
                }
            }
            return ds;
        }
        /// <summary>
        /// Edit listing for one recurring date. Documents come from
        /// GARRATRA_RecurringEvent_Documents through the recurring journal for the ArticleID and
        /// RecurringID pair, ordered by that list's Position and returned in a DataSet table named
        /// "tbl". Exceptions are not caught.
        /// </summary>
        public static System.Data.DataSet GetRecurringEventDocumentsForEdit(int ArticleID, int RecurringId)
        {
            DataSet ds = new DataSet();
            string OwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand(@"SELECT DocumentID, Title, [Description], DateUploaded, FileSize, FilePath, [FileName], FileExtension, Position, SelectedLocalesField = STUFF ((SELECT ', ' + LocaleCode  FROM " + OwnerAndQualifier + @"GARRATRA_Articles_Locales loc WHERE loc.DocumentID = docs.DocumentID FOR XML PATH('')),1,2,'') , Visible, InUseByOther = CASE WHEN (SELECT MAX([Position])+1 FROM " + OwnerAndQualifier + @"GARRATRA_RecurringEvent_DocumentsJournal WHERE ArticleID = @ArticleID AND RecurringID = @RecurringID AND DocumentID = docs.DocumentID) IS NULL THEN 0 ELSE 1 END, DisplayName, NumberOfDownloads, Target, HasRolePermissions, SelectedRolePermissionsField = STUFF ((SELECT ', ' + CAST(ISNULL(RoleID,0) AS VarChar(10)) FROM " + OwnerAndQualifier + @"GARRATRA_Articles_DocumentsPermissions per WHERE per.DocumentID = docs.DocumentID FOR XML PATH('')),1,2,'') FROM " + OwnerAndQualifier + @"GARRATRA_RecurringEvent_Documents docs INNER JOIN " + OwnerAndQualifier + @"GARRATRA_RecurringEvent_DocumentsJournal docs_j ON docs.DocumentID = docs_j.DocumentID  INNER JOIN " + OwnerAndQualifier + @"Users u ON docs.UserID = u.UserID WHERE docs_j.ArticleID = @ArticleID AND docs_j.RecurringID = @RecurringID ORDER BY Position", cn))
                {
                    cmd.Parameters.Add("ArticleID", SqlDbType.Int).Value = ArticleID;
                    cmd.Parameters.Add("RecurringID", SqlDbType.Int).Value = RecurringId;
                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        da.Fill(ds, "tbl");
                    }
                }
            }
            return ds;
        }

        #endregion Documents Select for edit

        #region Documents Exchange positions
        /// <summary>
        /// Moves a document one place up in an article's list by swapping Position with the row
        /// before it. The neighbour is moved first, found by position, and the document second,
        /// found by DocumentID. In the reverse order the position-based update would also catch the
        /// document just moved. Example: A, B and C at 0, 1 and 2 with C chosen: B goes to 2, then
        /// C takes 1. A ComandType other than 0 or 1 changes nothing.
        /// </summary>
        public static void ExchangeArticleDocumentsPositions(int ArticleID, int DocumentID, byte ComandType)
        {
            string OwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // With consecutive positions both types act alike, and at the top of the list
                // neither changes anything; they differ after a gap. Example: positions 0 and 2
                // with the document at 2: type 0 finds no row at 1 and does nothing, while type 1
                // sees minimum 0 below 2, moves no neighbour and sets the document to 1.
                using (SqlCommand cmd = new SqlCommand(@"IF @ComandType = 0 BEGIN DECLARE @Position INT SELECT @Position = ( SELECT Position FROM " + OwnerAndQualifier + @"GARRATRA_Articles_DocumentsJournal WHERE DocumentID = @DocumentID AND ArticleID = @ArticleID) IF (SELECT Position FROM " + OwnerAndQualifier + @"GARRATRA_Articles_DocumentsJournal WHERE Position = @Position-1 AND ArticleID = @ArticleID) IS NOT NULL BEGIN UPDATE " + OwnerAndQualifier + @"GARRATRA_Articles_DocumentsJournal SET Position = @Position WHERE Position = @Position-1 AND ArticleID = @ArticleID UPDATE " + OwnerAndQualifier + @"GARRATRA_Articles_DocumentsJournal SET Position = @Position-1 WHERE DocumentID = @DocumentID AND ArticleID = @ArticleID END END IF @ComandType = 1 BEGIN DECLARE  @Position_1 INT, @Start_1 INT SELECT @Position_1 = ( SELECT Position FROM " + OwnerAndQualifier + @"GARRATRA_Articles_DocumentsJournal WHERE DocumentID = @DocumentID AND ArticleID = @ArticleID) SELECT @Start_1 = ( SELECT MIN(Position) FROM " + OwnerAndQualifier + @"GARRATRA_Articles_DocumentsJournal WHERE ArticleID = @ArticleID) IF @Start_1 < @Position_1 BEGIN UPDATE " + OwnerAndQualifier + @"GARRATRA_Articles_DocumentsJournal SET Position = @Position_1 WHERE Position = @Position_1-1 AND ArticleID = @ArticleID UPDATE " + OwnerAndQualifier + @"GARRATRA_Articles_DocumentsJournal SET Position = @Position_1-1 WHERE DocumentID = @DocumentID AND ArticleID = @ArticleID END END", cn))
                {
                    cmd.Parameters.Add("ArticleID", SqlDbType.Int).Value = ArticleID;
                    cmd.Parameters.Add("DocumentID", SqlDbType.Int).Value = DocumentID;
                    cmd.Parameters.Add("ComandType", SqlDbType.TinyInt).Value = ComandType;

                    cmd.ExecuteNonQuery();
                }
            }
        }
        /// <summary>
        /// Same swap for a recurring date's list, with every lookup and update also restricted to
        /// RecurringID, so the lists of the article's other dates stay untouched.
        /// </summary>
        public static void ExchangeRecurringEventDocumentsPositions(int ArticleID, int RecurringID, int DocumentID, byte ComandType)
        {
            string OwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand(@"IF @ComandType = 0 BEGIN DECLARE @Position INT SELECT @Position = ( SELECT Position FROM " + OwnerAndQualifier + @"GARRATRA_RecurringEvent_DocumentsJournal WHERE DocumentID = @DocumentID AND ArticleID = @ArticleID AND RecurringID = @RecurringID) IF (SELECT Position FROM " + OwnerAndQualifier + @"GARRATRA_RecurringEvent_DocumentsJournal WHERE Position = @Position-1 AND ArticleID = @ArticleID AND RecurringID = @RecurringID) IS NOT NULL BEGIN UPDATE " + OwnerAndQualifier + @"GARRATRA_RecurringEvent_DocumentsJournal SET Position = @Position WHERE Position = @Position-1 AND ArticleID = @ArticleID AND RecurringID = @RecurringID UPDATE " + OwnerAndQualifier + @"GARRATRA_RecurringEvent_DocumentsJournal SET Position = @Position-1 WHERE DocumentID = @DocumentID AND ArticleID = @ArticleID AND RecurringID = @RecurringID END END IF @ComandType = 1 BEGIN DECLARE  @Position_1 INT, @Start_1 INT SELECT @Position_1 = ( SELECT Position FROM " + OwnerAndQualifier + @"GARRATRA_RecurringEvent_DocumentsJournal WHERE DocumentID = @DocumentID AND ArticleID = @ArticleID AND RecurringID = @RecurringID ) SELECT @Start_1 = ( SELECT MIN(Position) FROM " + OwnerAndQualifier + @"GARRATRA_RecurringEvent_DocumentsJournal WHERE ArticleID = @ArticleID AND RecurringID = @RecurringID) IF @Start_1 < @Position_1 BEGIN UPDATE " + OwnerAndQualifier + @"GARRATRA_RecurringEvent_DocumentsJournal SET Position = @Position_1 WHERE Position = @Position_1-1 AND ArticleID = @ArticleID AND RecurringID = @RecurringID UPDATE " + OwnerAndQualifier + @"GARRATRA_RecurringEvent_DocumentsJournal SET Position = @Position_1-1 WHERE DocumentID = @DocumentID AND ArticleID = @ArticleID AND RecurringID = @RecurringID END END", cn))
                {
                    cmd.Parameters.Add("ArticleID", SqlDbType.Int).Value = ArticleID;
                    cmd.Parameters.Add("RecurringID", SqlDbType.Int).Value = RecurringID;
                    cmd.Parameters.Add("DocumentID", SqlDbType.Int).Value = DocumentID;
                    cmd.Parameters.Add("ComandType", SqlDbType.TinyInt).Value = ComandType;

                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Moves a document to wantedPosition and shifts the rows in between by one so positions
        /// stay distinct. Moving down from 1 to 3 in a list 0 to 4: rows at 2 and 3 drop to 1 and
        /// 2, then the document takes 3. Moving up from 3 to 1: rows at 1 and 2 rise to 2 and 3,
        /// then the document takes 1. An equal position, or a document not linked to the article,
        /// changes nothing because the comparison is false or NULL.
        /// </summary>
        public static void SetCustomPositionAndReOrder(int articleId, int documentId, int wantedPosition)
        {
            try
            {
                string OwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The shift ranges use strict > and <, so the document's own row is left out.
                    // The subqueries read its current Position while it is still unchanged,
                    // because the UPDATE that sets @WantedPosition runs last.
                    using (SqlCommand cmd = new SqlCommand(@"IF (SELECT Position FROM " + OwnerAndQualifier + @"GARRATRA_Articles_DocumentsJournal WHERE ArticleID = @ArticleID AND DocumentID = @DocumentID) < @WantedPosition BEGIN UPDATE " + OwnerAndQualifier + @"GARRATRA_Articles_DocumentsJournal SET Position = Position - 1 WHERE ArticleID = @ArticleID AND Position > (SELECT Position FROM " + OwnerAndQualifier + @"GARRATRA_Articles_DocumentsJournal WHERE ArticleID = @ArticleID AND DocumentID = @DocumentID) AND Position <= @WantedPosition UPDATE " + OwnerAndQualifier + @"GARRATRA_Articles_DocumentsJournal SET Position = @WantedPosition WHERE ArticleID = @ArticleID AND DocumentID = @DocumentID END ELSE IF (SELECT Position FROM " + OwnerAndQualifier + @"GARRATRA_Articles_DocumentsJournal WHERE ArticleID = @ArticleID AND DocumentID = @DocumentID) > @WantedPosition BEGIN UPDATE " + OwnerAndQualifier + @"GARRATRA_Articles_DocumentsJournal SET Position = Position + 1 WHERE ArticleID = @ArticleID AND Position < (SELECT Position FROM " + OwnerAndQualifier + @"GARRATRA_Articles_DocumentsJournal WHERE ArticleID = @ArticleID AND DocumentID = @DocumentID) AND Position >= @WantedPosition UPDATE " + OwnerAndQualifier + @"GARRATRA_Articles_DocumentsJournal SET Position = @WantedPosition WHERE ArticleID = @ArticleID AND DocumentID = @DocumentID END", cn))
                    {
                        cmd.Parameters.Add("ArticleID", SqlDbType.Int).Value = articleId;
                        cmd.Parameters.Add("DocumentID", SqlDbType.Int).Value = documentId;
                        cmd.Parameters.Add("WantedPosition", SqlDbType.Int).Value = wantedPosition;

                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (System.Exception ex)
            {
                DataAccess.LogException(ex, " tt_error_documents_insert_position_failed ", 1, PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Recurring-date overload with the same shifting rule, applied only inside the list of the
        /// given ArticleID and RecurringID pair.
        /// </summary>
        public static void SetCustomPositionAndReOrder(int articleID, int recurringID, int documentID, int wantedPosition)
        {
            try
            {
                string OwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand cmd = new SqlCommand(@"IF (SELECT Position FROM " + OwnerAndQualifier + @"GARRATRA_RecurringEvent_DocumentsJournal WHERE ArticleID = @ArticleID AND RecurringID = @RecurringID AND DocumentID = @DocumentID) < @WantedPosition BEGIN UPDATE " + OwnerAndQualifier + @"GARRATRA_RecurringEvent_DocumentsJournal SET Position = Position - 1 WHERE ArticleID = @ArticleID AND RecurringID = @RecurringID AND Position > (SELECT Position FROM " + OwnerAndQualifier + @"GARRATRA_RecurringEvent_DocumentsJournal WHERE ArticleID = @ArticleID AND RecurringID = @RecurringID AND DocumentID = @DocumentID) AND Position <= @WantedPosition UPDATE " + OwnerAndQualifier + @"GARRATRA_RecurringEvent_DocumentsJournal SET Position = @WantedPosition WHERE ArticleID = @ArticleID AND RecurringID = @RecurringID AND DocumentID = @DocumentID END ELSE IF (SELECT Position FROM " + OwnerAndQualifier + @"GARRATRA_RecurringEvent_DocumentsJournal WHERE ArticleID = @ArticleID AND RecurringID = @RecurringID AND DocumentID = @DocumentID) > @WantedPosition BEGIN UPDATE " + OwnerAndQualifier + @"GARRATRA_RecurringEvent_DocumentsJournal SET Position = Position + 1 WHERE ArticleID = @ArticleID AND RecurringID = @RecurringID AND Position < (SELECT Position FROM " + OwnerAndQualifier + @"GARRATRA_RecurringEvent_DocumentsJournal WHERE ArticleID = @ArticleID AND RecurringID = @RecurringID AND DocumentID = @DocumentID) AND Position >= @WantedPosition UPDATE " + OwnerAndQualifier + @"GARRATRA_RecurringEvent_DocumentsJournal SET Position = @WantedPosition WHERE ArticleID = @ArticleID AND RecurringID = @RecurringID AND DocumentID = @DocumentID END", cn))
                    {
                        cmd.Parameters.Add("ArticleID", SqlDbType.Int).Value = articleID;
                        cmd.Parameters.Add("RecurringID", SqlDbType.Int).Value = recurringID;
                        cmd.Parameters.Add("DocumentID", SqlDbType.Int).Value = documentID;
                        cmd.Parameters.Add("WantedPosition", SqlDbType.Int).Value = wantedPosition;

                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (System.Exception ex)
            {
                DataAccess.LogException(ex, " tt_error_documents_insert_position_failed ", 1, PortalController.GetCurrentPortalSettings());
            }
        }
        #endregion Documents Exchange positions

        #region Documents Search

        /// <summary>
        /// Searches one user's documents within a portal using a full-text condition on Title and
        /// Description, and returns the matches in a DataSet table named "tbl". Users are joined to
        /// articles through author_id and articles to documents through ArticleID; results are
        /// limited to the portal and to documents whose UserID is the given user. SearchCondition
        /// goes straight to CONTAINSTABLE, so it must follow SQL Server full-text condition syntax,
        /// and the table needs a full-text index.
        /// </summary>
        public static System.Data.DataSet SearchDocumentsByUser(int UserID, int PortalID, string SearchCondition)
        {
            System.Data.DataSet ds = new System.Data.DataSet();
            try
            {
                QuasaRiaConnectionManager.GetOwnerAndQualifier();
                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // A row is returned only when the full-text search on Title and Description
                    // matches that document. Results are sorted
                    // with the most downloaded first.
                    using (SqlCommand cmd = new SqlCommand(@"SELECT * FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"Users AS _users INNER JOIN " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"GARRATRA_Article AS _arts ON _users.UserID = _arts.author_id INNER JOIN " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"GARRATRA_Articles_Documents AS _docs ON _arts.itemid = _docs.ArticleID WHERE _users.PortalID = @PortalID AND _docs.UserID = @UserID AND (SELECT COUNT(*) FROM CONTAINSTABLE(" + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"GARRATRA_Articles_Documents, (Title, [Description]), @searchCondition) AS Key_TBL WHERE Key_TBL.[KEY] = _docs.DocumentID) > 0 ORDER BY _docs.NumberOfDownloads DESC", cn))
                    {
                        cmd.Parameters.Add("UserID", SqlDbType.Int).Value = UserID;
                        cmd.Parameters.Add("PortalID", SqlDbType.Int).Value = PortalID;
                        cmd.Parameters.Add("searchCondition", SqlDbType.NVarChar, 300).Value = SearchCondition;

                        using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                        {
                            da.Fill(ds, "tbl");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure the DataSet also gets an empty table named "error", so callers can
                // tell a failed search from an empty one by looking for that table name.
                ds.Tables.Add("error");
                DataAccess.LogException(ex, " tt_error_documents_search_database ", 1, PortalController.GetCurrentPortalSettings());
            }

            return ds;
        }

        #endregion Documents Search

        #region Documents files info
        /// <summary>
        /// Collects the file path and file name of documents tied to an article that no other
        /// article references. The file name is the name plus extension, so "report" and ".pdf"
        /// give "report.pdf". Three unioned parts cover documents in the article journal for this
        /// article, recurring-event documents under this ArticleID, and recurring-event documents
        /// whose RecurringID is an article with ParentItemID equal to this one. Each part drops a
        /// document that its journal links to another article, and UNION removes duplicate path and
        /// name pairs.
        /// </summary>
        public static List<DocumentDeleteInfo> GetDocumentPathForDocumentDelete(int ArticleID)
        {
            List<DocumentDeleteInfo> list = new List<DocumentDeleteInfo>();
            try
            {
                string OwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand cmd = new SqlCommand(@"SELECT docs.FilePath, [FileName] = docs.[FileName] + docs.FileExtension FROM " + OwnerAndQualifier + @"GARRATRA_Articles_Documents docs LEFT OUTER JOIN " + OwnerAndQualifier + @"GARRATRA_Articles_DocumentsJournal docs_j ON docs.DocumentID = docs_j.DocumentID WHERE docs_j.ArticleID = @ArticleID AND NOT EXISTS (SELECT * FROM " + OwnerAndQualifier + @"GARRATRA_Articles_DocumentsJournal j JOIN " + OwnerAndQualifier + @"GARRATRA_Articles_Article a on j.ArticleID=a.ItemId WHERE a.ItemID <> @ArticleID and j.DocumentID=docs.DocumentID) UNION SELECT DISTINCT docs2.FilePath, [FileName] = docs2.[FileName] + docs2.FileExtension FROM " + OwnerAndQualifier + @"GARRATRA_RecurringEvent_Documents docs2 LEFT OUTER JOIN " + OwnerAndQualifier + @"GARRATRA_RecurringEvent_DocumentsJournal docs_j2 ON docs2.DocumentID = docs_j2.DocumentID WHERE docs_j2.ArticleID = @ArticleID AND NOT EXISTS (SELECT * FROM " + OwnerAndQualifier + @"GARRATRA_RecurringEvent_DocumentsJournal j JOIN " + OwnerAndQualifier + @"GARRATRA_Articles_Article a on j.ArticleID=a.ItemId WHERE a.ItemID <> @ArticleID and j.DocumentID=docs2.DocumentID) UNION SELECT DISTINCT docs3.FilePath, [FileName] = docs3.[FileName] + docs3.FileExtension FROM " + OwnerAndQualifier + @"GARRATRA_RecurringEvent_Documents docs3 LEFT OUTER JOIN " + OwnerAndQualifier + @"GARRATRA_RecurringEvent_DocumentsJournal docs_j3 ON docs3.DocumentID = docs_j3.DocumentID LEFT OUTER JOIN " + OwnerAndQualifier + @"GARRATRA_Articles_Article artic ON docs_j3.RecurringID = artic.ItemID WHERE artic.ParentItemID = @ArticleID AND NOT EXISTS (SELECT * FROM " + OwnerAndQualifier + @"GARRATRA_RecurringEvent_DocumentsJournal j JOIN " + OwnerAndQualifier + @"GARRATRA_Articles_Article a on j.ArticleID=a.ItemId WHERE a.ItemID <> @ArticleID and j.DocumentID=docs3.DocumentID)", cn))
                    {
                        cmd.Parameters.Add("ArticleID", SqlDbType.Int).Value = ArticleID;
                        using (SqlDataReader rdr = cmd.ExecuteReader(CommandBehavior.SingleResult))
                        {
                            if (rdr.HasRows)
                            {
                                while (rdr.Read())
                                {
                                    DocumentDeleteInfo ddi = new DocumentDeleteInfo();
                                    ddi.filePath = rdr["FilePath"].ToString();
                                    ddi.documentName = rdr["FileName"].ToString();
                                    list.Add(ddi);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, " tt_error_document_filepath_info_database ", 1, PortalController.GetCurrentPortalSettings());
            }
            return list;
        }
        /// <summary>
        /// Variant for one recurring date. The first part takes recurring-event documents in this
        /// ArticleID and RecurringID list that no other article, and no other non-NULL RecurringID,
        /// references in the recurring journal. The second part adds documents from this article's
        /// journal unless the recurring journal links them to another article. File names are
        /// combined with their extensions as in the one-argument overload, and failures return
        /// whatever was collected so far.
        /// </summary>
        public static List<DocumentDeleteInfo> GetDocumentPathForDocumentDelete(int ArticleID, int RecurringID)
        {
            List<DocumentDeleteInfo> list = new List<DocumentDeleteInfo>();
            try
            {
                string OwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand cmd = new SqlCommand(@"SELECT docs.FilePath, [FileName] = docs.[FileName] + docs.FileExtension FROM " + OwnerAndQualifier + @"GARRATRA_RecurringEvent_Documents docs LEFT OUTER JOIN " + OwnerAndQualifier + @"GARRATRA_RecurringEvent_DocumentsJournal docs_j ON docs.DocumentID = docs_j.DocumentID WHERE docs_j.ArticleID = @ArticleID AND docs_j.RecurringID = @RecurringID AND NOT EXISTS (SELECT * FROM " + OwnerAndQualifier + @"GARRATRA_RecurringEvent_DocumentsJournal j JOIN " + OwnerAndQualifier + @"GARRATRA_Articles_Article a ON j.ArticleID=a.ItemId WHERE j.DocumentID=docs.DocumentID AND (a.ItemID <> @ArticleID OR (j.RecurringID IS NOT NULL AND j.RecurringID <> @RecurringID))) UNION SELECT docs2.FilePath, [FileName] = docs2.[FileName] + docs2.FileExtension FROM " + OwnerAndQualifier + @"GARRATRA_Articles_Documents docs2 LEFT OUTER JOIN " + OwnerAndQualifier + @"GARRATRA_Articles_DocumentsJournal docs_j2 ON docs2.DocumentID = docs_j2.DocumentID WHERE docs_j2.ArticleID = @ArticleID AND NOT EXISTS (SELECT * FROM " + OwnerAndQualifier + @"GARRATRA_RecurringEvent_DocumentsJournal j JOIN " + OwnerAndQualifier + @"GARRATRA_Articles_Article a on j.ArticleID=a.ItemId WHERE a.ItemID <> @ArticleID and j.DocumentID=docs2.DocumentID)", cn))
                    {
                        cmd.Parameters.Add("ArticleID", SqlDbType.Int).Value = ArticleID;
                        cmd.Parameters.Add("RecurringID", SqlDbType.Int).Value = RecurringID;
                        using (SqlDataReader rdr = cmd.ExecuteReader(CommandBehavior.SingleResult))
                        {
                            if (rdr.HasRows)
                            {
                                while (rdr.Read())
                                {
                                    DocumentDeleteInfo ddi = new DocumentDeleteInfo();
                                    ddi.filePath = rdr["FilePath"].ToString();
                                    ddi.documentName = rdr["FileName"].ToString();
                                    list.Add(ddi);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, " tt_error_document_filepath_info_database ", 1, PortalController.GetCurrentPortalSettings());
            }
            return list;
        }

        /// <summary>
        /// Counts locale rows rather than documents: each document with AllLanguages = 0 linked to
        /// the article adds one for every locale row it has. Example: one document with locales
        /// en-US and de-DE plus one all-language document gives 2. COUNT returns an INT, which the
        /// direct cast expects. Exceptions are not caught.
        /// </summary>
        public static int GetArticleDocumentsCount(int ArticleID)
        {
            string OwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            int res = 0;
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand(@"SELECT Count(A.DocumentID) FROM " + OwnerAndQualifier + @"GARRATRA_Articles_Documents A INNER JOIN " + OwnerAndQualifier + @"GARRATRA_Articles_DocumentsJournal B ON A.DocumentID = B.DocumentID INNER JOIN " + OwnerAndQualifier + @"GARRATRA_Articles_Locales C ON A.DocumentID = C.DocumentID WHERE A.AllLanguages = 0 AND B.ArticleID = @ArticleID", cn))
                {
                    cmd.Parameters.Add("ArticleID", SqlDbType.Int).Value = ArticleID;

                    res = (int)cmd.ExecuteScalar();
                }
            }
            return res;
        }
        /// <summary>
        /// Same count for a recurring date's list. It joins the recurring journal to
        /// GARRATRA_Articles_Documents, so only IDs present in that table are counted, once for
        /// each locale row.
        /// </summary>
        public static int GetRecurringEventDocumentsCount(int ArticleID, int RecurringID)
        {
            string OwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            int res = 0;
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand(@"SELECT Count(A.DocumentID) FROM " + OwnerAndQualifier + @"GARRATRA_Articles_Documents A INNER JOIN " + OwnerAndQualifier + @"GARRATRA_RecurringEvent_DocumentsJournal B ON A.DocumentID = B.DocumentID INNER JOIN " + OwnerAndQualifier + @"GARRATRA_Articles_Locales C ON A.DocumentID = C.DocumentID WHERE A.AllLanguages = 0 AND B.ArticleID = @ArticleID AND B.RecurringID = @RecurringID", cn))
                {
                    cmd.Parameters.Add("ArticleID", SqlDbType.Int).Value = ArticleID;
                    cmd.Parameters.Add("RecurringID", SqlDbType.Int).Value = RecurringID;

                    res = (int)cmd.ExecuteScalar();
                }
            }
            return res;
        }
        /// <summary>
        /// Returns the ArticleID from a journal row for the document; when several articles link
        /// it, ExecuteScalar takes the first row the server returns. The document needs at least
        /// one journal row: with none the scalar is null, and the unboxing cast throws to the
        /// caller, since nothing here catches it.
        /// </summary>
        public static int GetDocumentArticleId(int DocumentID)
        {
            string OwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            int articleId = 0;
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand(@"SELECT ArticleID FROM " + OwnerAndQualifier + @"GARRATRA_Articles_DocumentsJournal WHERE DocumentID = @DocumentID", cn))
                {
                    cmd.Parameters.Add("DocumentID", SqlDbType.Int).Value = DocumentID;
                    articleId = (int)cmd.ExecuteScalar();
                }
            }
            return articleId;
        }

        #endregion Documents files info
    }
}
