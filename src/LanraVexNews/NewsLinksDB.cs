using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using DotNetNuke.Entities.Portals;

namespace EvriRen.Modules.LanraVexNews
{
    public static class NewsLinksDB
    {
        /// <summary>
        /// Returns the new LinkID taken from SCOPE_IDENTITY in the same batch. If the insert fails,
        /// the error is logged and 0 is returned, so 0 means "not inserted".
        /// </summary>
        public static int InsertLink(Link link)
        {
            int linkID = 0;

            try
            {
                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand cmd =
                        new SqlCommand(@"INSERT INTO " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"GarleRio_NewsLinks
                           (PortalID, UserID, Type, Title, Description, Target, URL, Protocol, ArticleID, TabID, AllLanguages, Visible) 
                           VALUES (@PortalID, @UserID, @Type, @Title, @Description, @Target, @URL, @Protocol, @ArticleID, @TabID, @AllLanguages, @Visible)
                           SELECT SCOPE_IDENTITY()", cn))
                    {
                        cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = link.PortalID;
                        cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = link.UserID;
                        cmd.Parameters.Add("@Type", SqlDbType.TinyInt).Value = (byte)link.Type;
                        // Empty strings are stored as NULL. On read, ToString turns NULL back into
                        // "", so "" and null round-trip to the same value.
                        cmd.Parameters.Add("@Title", SqlDbType.NVarChar, 200).Value = string.IsNullOrEmpty(link.Title) ? (object)DBNull.Value : link.Title;
                        cmd.Parameters.Add("@Description", SqlDbType.NVarChar, 500).Value = string.IsNullOrEmpty(link.Description) ? (object)DBNull.Value : link.Description;
                        cmd.Parameters.Add("@Target", SqlDbType.TinyInt).Value = (byte)link.Target;
                        cmd.Parameters.Add("@URL", SqlDbType.NVarChar, 500).Value = string.IsNullOrEmpty(link.URL) ? (object)DBNull.Value : link.URL;
                        cmd.Parameters.Add("@Protocol", SqlDbType.NVarChar, 10).Value = string.IsNullOrEmpty(link.Protocol) ? (object)DBNull.Value : link.Protocol;
                        // ArticleID and TabID are optional. A missing value is written as NULL,
                        // not 0.
                        cmd.Parameters.Add("@ArticleID", SqlDbType.Int).Value = (!link.ArticleID.HasValue) ? (object)DBNull.Value : link.ArticleID;
                        cmd.Parameters.Add("@TabID", SqlDbType.Int).Value = (!link.TabID.HasValue) ? (object)DBNull.Value : link.TabID;
                        cmd.Parameters.Add("@AllLanguages", SqlDbType.Bit).Value = link.AllLanguages;
                        cmd.Parameters.Add("@Visible", SqlDbType.Bit).Value = link.Visible;
                        linkID = Convert.ToInt32(cmd.ExecuteScalar());
                    }
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "InsertLink() :: ", 1, PortalController.GetCurrentPortalSettings());
            }
            return linkID;
        }

        public static void InsertArticleLinkItem(int articleId, int linkId)
        {
            try
            {
                string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                // This is an INSERT ... SELECT. A row is only written when the article and the
                // link both exist and share the same PortalID. Otherwise zero rows are inserted
                // and no error is raised. Position is not supplied here.
                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                using (SqlCommand cmd = new SqlCommand(
                        @"INSERT INTO " + ownerAndQualifier + @"GarleRio_NewsLinks_Articles (ArticleID, LinkID)
                          (
                          SELECT @ArticleID , @LinkID
                          FROM " + ownerAndQualifier + @"GarleRio_Articles INNER JOIN
                             " + ownerAndQualifier + @"GarleRio_NewsLinks ON " + ownerAndQualifier + @"GarleRio_Articles.PortalID = " + ownerAndQualifier + @"GarleRio_NewsLinks.PortalID
                          WHERE (" + ownerAndQualifier + @"GarleRio_NewsLinks.LinkID = @LinkID) AND (" + ownerAndQualifier + @"GarleRio_Articles.ID = @ArticleID)
                          )", cn))
                {
                    cmd.Parameters.Add("@ArticleID", SqlDbType.Int).Value = articleId;
                    cmd.Parameters.Add("@LinkID", SqlDbType.Int).Value = linkId;
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "InsertArticleLinkItem() :: ", 1, PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Overwrites every column of the row keyed by LinkID. Returns the number of rows affected:
        /// 0 means either no such LinkID or a logged exception.
        /// </summary>
        public static int UpdateLink(Link link)
        {
            int noOfRowsAffected = 0;
            try
            {
                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand cmd =
                        new SqlCommand(@"UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"GarleRio_NewsLinks
                        SET PortalID = @PortalID, UserID = @UserID, Type = @Type, Title = @Title, Description = @Description, 
                            Target = @Target, URL = @URL, Protocol = @Protocol, ArticleID = @ArticleID, TabID = @TabID, AllLanguages = @AllLanguages, Visible = @Visible
                            WHERE LinkID = @LinkID", cn))
                    {
                        cmd.Parameters.Add("@LinkID", SqlDbType.Int).Value = link.LinkID;
                        cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = link.PortalID;
                        cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = link.UserID;
                        cmd.Parameters.Add("@Type", SqlDbType.Int).Value = (byte)link.Type;
                        cmd.Parameters.Add("@Title", SqlDbType.NVarChar, 200).Value = string.IsNullOrEmpty(link.Title) ? (object)DBNull.Value : link.Title;
                        cmd.Parameters.Add("@Description", SqlDbType.NVarChar, 500).Value = string.IsNullOrEmpty(link.Description) ? (object)DBNull.Value : link.Description;
                        cmd.Parameters.Add("@Target", SqlDbType.TinyInt).Value = (byte)link.Target;
                        cmd.Parameters.Add("@URL", SqlDbType.NVarChar, 500).Value = string.IsNullOrEmpty(link.URL) ? (object)DBNull.Value : link.URL;
                        cmd.Parameters.Add("@Protocol", SqlDbType.NVarChar, 10).Value = string.IsNullOrEmpty(link.Protocol) ? (object)DBNull.Value : link.Protocol;
                        cmd.Parameters.Add("@ArticleID", SqlDbType.Int).Value = (!link.ArticleID.HasValue) ? (object)DBNull.Value : link.ArticleID;
                        cmd.Parameters.Add("@TabID", SqlDbType.Int).Value = (!link.TabID.HasValue) ? (object)DBNull.Value : link.TabID;
                        cmd.Parameters.Add("@AllLanguages", SqlDbType.Bit).Value = link.AllLanguages;
                        cmd.Parameters.Add("@Visible", SqlDbType.Bit).Value = link.Visible;
                        noOfRowsAffected = cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "UpdateLink() :: ", 1, PortalController.GetCurrentPortalSettings());
            }
            return noOfRowsAffected;
        }

        /// <summary>
        /// Deletes the link row only if it is attached to the given article. A link not joined to
        /// that article is left alone. Only GarleRio_NewsLinks is touched here; the junction and
        /// locale rows are not removed by this statement.
        /// </summary>
        public static void DeleteLink(int linkId, int articleId)
        {
            try
            {
                string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                using (SqlCommand cmd = new SqlCommand(
                        @"DELETE FROM " + ownerAndQualifier + @"GarleRio_NewsLinks
                          WHERE (LinkID IN
                            (SELECT LinkID
                             FROM " + ownerAndQualifier + @"GarleRio_NewsLinks_Articles
                             WHERE (LinkID = @LinkID) AND (ArticleID = @ArticleID)))", cn))
                {
                    cmd.Parameters.Add("@LinkID", SqlDbType.Int).Value = linkId;
                    cmd.Parameters.Add("@ArticleID", SqlDbType.Int).Value = articleId;
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "DeleteLink() :: ", 1, PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Adds one language row for a link. Nothing here prevents the same LinkID/LocaleCode pair
        /// being added twice. Errors are logged and swallowed.
        /// </summary>
        public static void InsertLinkLocale(LinkLocale ll)
        {
            try
            {
                string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                using (SqlCommand cmd = 
                    new SqlCommand(@"INSERT INTO " + ownerAndQualifier + @"GarleRio_NewsLinks_Locales (LinkID, LocaleCode)
                                     VALUES (@LinkID,@LocaleCode)
                                     ", cn))
                {
                    cmd.Parameters.Add("@LinkID", SqlDbType.Int).Value = ll.LinkID;
                    cmd.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = ll.LocaleCode;
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "InsertLinkLocale() :: ", 1, PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Removes all language rows of a link. This is typically done before re-adding the
        /// selected locales with InsertLinkLocale.
        /// </summary>
        public static void DeleteLinkLocales(int linkId)
        {
            try
            {
                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                using (SqlCommand cmd =
                    new SqlCommand(@"DELETE FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"GarleRio_NewsLinks_Locales WHERE LinkID = @LinkID", cn))
                {
                    cmd.Parameters.Add("@LinkID", SqlDbType.Int).Value = linkId;
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "DeleteLinkLocales() :: ", 1, PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Lists every link attached to the article, visible or not, in Position order, for the
        /// editor. On an exception the list collected so far is returned.
        /// </summary>
        public static List<LinkTemp> GetArticleLinksForEdit(int articleId)
        {
            List<LinkTemp> _list = new List<LinkTemp>();

            try
            {
                string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                using (SqlCommand cmd =
                    new SqlCommand(@"SELECT " + ownerAndQualifier + @"GarleRio_NewsLinks.LinkID, 
                                            " + ownerAndQualifier + @"GarleRio_NewsLinks.Type, 
                                            " + ownerAndQualifier + @"GarleRio_NewsLinks.Title, 
                                            " + ownerAndQualifier + @"GarleRio_NewsLinks.Description, 
                                            " + ownerAndQualifier + @"GarleRio_NewsLinks.Target, 
                                            " + ownerAndQualifier + @"GarleRio_NewsLinks.URL, 
                                            " + ownerAndQualifier + @"GarleRio_NewsLinks.Protocol, 
                                            " + ownerAndQualifier + @"GarleRio_NewsLinks.ArticleID, 
                                            " + ownerAndQualifier + @"GarleRio_NewsLinks_Articles.Position, 
                                            dbo.GarleRio_fnLinkLocales(" + ownerAndQualifier + @"GarleRio_NewsLinks.LinkID) AS SelectedLocales, 
                                            " + ownerAndQualifier + @"GarleRio_Articles.BriefData AS ExistingArticleData, 
                                            " + ownerAndQualifier + @"GarleRio_NewsLinks.TabID, 
                                            (CASE WHEN " + ownerAndQualifier + @"GarleRio_NewsLinks.ArticleID = @ArticleID THEN 0 ELSE 1 END) AS InUseByOther, 
                                             " + ownerAndQualifier + @"GarleRio_NewsLinks.Visible
                                     FROM   " + ownerAndQualifier + @"GarleRio_NewsLinks INNER JOIN
                                     " + ownerAndQualifier + @"GarleRio_NewsLinks_Articles ON " + ownerAndQualifier + @"GarleRio_NewsLinks.LinkID = " + ownerAndQualifier + @"GarleRio_NewsLinks_Articles.LinkID LEFT OUTER JOIN
                                     " + ownerAndQualifier + @"GarleRio_Articles ON " + ownerAndQualifier + @"GarleRio_NewsLinks.ArticleID = " + ownerAndQualifier + @"GarleRio_Articles.ID
                     WHERE (" + ownerAndQualifier + @"GarleRio_NewsLinks_Articles.ArticleID = @ArticleID)
                     ORDER BY " + ownerAndQualifier + @"GarleRio_NewsLinks_Articles.Position", cn))
                {
                    cmd.Parameters.Add("@ArticleID", SqlDbType.Int).Value = articleId;
                    using (SqlDataReader idr = cmd.ExecuteReader(CommandBehavior.SingleResult))
                    {
                        if (idr.HasRows)
                        {
                            while (idr.Read())
                            {
                                _list.Add(new LinkTemp
                                {
                                    LinkID = idr["LinkID"].ToString(),
                                    Type = (byte)idr["Type"],
                                    Title = Convert.ToString(idr["Title"]),
                                    Description = Convert.ToString(idr["Description"]),
                                    Target = (byte)idr["Target"],
                                    URL = Convert.ToString(idr["URL"]),
                                    Protocol = Convert.ToString(idr["Protocol"]),
                                    ArticleID = (idr["ArticleID"] == DBNull.Value) ? 0 : (int)idr["ArticleID"],
                                    Position = (int)idr["Position"],
                                    SelectedLocales = Convert.ToString(idr["SelectedLocales"]),
                                    ExistingArticleData = Convert.ToString(idr["ExistingArticleData"]),
                                    TabID = (idr["TabID"] == DBNull.Value) ? 0 : (int)idr["TabID"],
                                    InUseByOther = Convert.ToBoolean(idr["InUseByOther"]),
                                    Visible = (bool)idr["Visible"]
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "GetArticleLinksForEdit() :: ", 1, PortalController.GetCurrentPortalSettings());
            }

            return _list;
        }

        /// <summary>
        /// Has no try/catch, unlike most methods here, so connection or SQL errors propagate to the
        /// caller.
        /// </summary>
        public static int GetArticleLinksCount(int articleId)
        {
            string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            int noOfLinks = 0;
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            using (SqlCommand cmd =
                new SqlCommand(@"SELECT COUNT(" + ownerAndQualifier + @"GarleRio_NewsLinks.LinkID)
                        FROM   " + ownerAndQualifier + @"GarleRio_NewsLinks_Articles INNER JOIN
                                     " + ownerAndQualifier + @"GarleRio_NewsLinks ON " + ownerAndQualifier + @"GarleRio_NewsLinks_Articles.LinkID = " + ownerAndQualifier + @"GarleRio_NewsLinks.LinkID
                        WHERE (" + ownerAndQualifier + @"GarleRio_NewsLinks_Articles.ArticleID = @ArticleID)
                        GROUP BY " + ownerAndQualifier + @"GarleRio_NewsLinks_Articles.ArticleID", cn))
            {
                cmd.Parameters.Add("@ArticleID", SqlDbType.Int).Value = articleId;
                noOfLinks = Convert.ToInt32(cmd.ExecuteScalar());
            }
            return noOfLinks;
        }

        /// <summary>
        /// comandType selects the move: 1 up, 2 down, 3 top, 4 bottom. Any other value runs no
        /// UPDATE. There is no try/catch, so database errors reach the caller.
        /// </summary>
        public static void ExchangeArticleLinkPositions(int articleId, int linkId, int comandType)
        {
            string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
            using (SqlCommand cmd =
                new SqlCommand(@"DECLARE @maxPosition int
					--CMD_TYPE: 1 = UP, 2 = DOWM, 3 = TOP, 4 = BOTTOM
                    SELECT @maxPosition = MAX(Position) FROM " + ownerAndQualifier + @"GarleRio_NewsLinks_Articles WHERE ArticleID = @ArticleID

                    IF @CMD_TYPE = 1
                    BEGIN

	                    IF ((SELECT Position FROM " + ownerAndQualifier + @"GarleRio_NewsLinks_Articles WHERE ArticleID = @ArticleID AND LinkID = @LinkID) > 0)
	                    BEGIN
		                    UPDATE " + ownerAndQualifier + @"GarleRio_NewsLinks_Articles
		                    SET Position = Position + 1
		                    WHERE ArticleID = @ArticleID AND Position = (SELECT Position FROM " + ownerAndQualifier + @"GarleRio_NewsLinks_Articles WHERE ArticleID = @ArticleID AND LinkID = @LinkID)-1
	                    END

	                    UPDATE " + ownerAndQualifier + @"GarleRio_NewsLinks_Articles
	                    SET Position = Position - 1
	                    WHERE ArticleID = @ArticleID AND LinkID = @LinkID
                    END

                    IF @CMD_TYPE = 2
                    BEGIN

                    IF((SELECT Position FROM " + ownerAndQualifier + @"GarleRio_NewsLinks_Articles WHERE ArticleID = @ArticleID AND LinkID = @LinkID) < @maxPosition)
                    BEGIN
                        UPDATE " + ownerAndQualifier + @"GarleRio_NewsLinks_Articles
                        SET Position = Position - 1
                        WHERE ArticleID = @ArticleID AND Position = (SELECT Position FROM " + ownerAndQualifier + @"GarleRio_NewsLinks_Articles WHERE ArticleID = @ArticleID AND LinkID = @LinkID) + 1
                    END

                    UPDATE " + ownerAndQualifier + @"GarleRio_NewsLinks_Articles
                    SET Position = Position +1
                    WHERE ArticleID = @ArticleID AND LinkID = @LinkID
                    END

                    IF @CMD_TYPE = 3
                    BEGIN

                    UPDATE " + ownerAndQualifier + @"GarleRio_NewsLinks_Articles
                        SET Position = Position + 1
                    WHERE ArticleID = @ArticleID AND LinkID <> @LinkID

                    UPDATE " + ownerAndQualifier + @"GarleRio_NewsLinks_Articles
                    SET Position = 1	
                    WHERE ArticleID = @ArticleID AND LinkID = @LinkID
                    END

                    IF @CMD_TYPE = 4
                    BEGIN
                    UPDATE " + ownerAndQualifier + @"GarleRio_NewsLinks_Articles
                    SET Position = @maxPosition
                    WHERE ArticleID = @ArticleID AND LinkID = @LinkID

                    UPDATE " + ownerAndQualifier + @"GarleRio_NewsLinks_Articles
                        SET Position = Position - 1
                    WHERE ArticleID = @ArticleID AND LinkID <> @LinkID
                    END", cn))
            {
                cmd.Parameters.Add("@ArticleID", SqlDbType.Int).Value = articleId;
                cmd.Parameters.Add("@LinkID", SqlDbType.Int).Value = linkId;
                cmd.Parameters.Add("@CMD_TYPE", SqlDbType.Int).Value = comandType;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns a new, empty Link when the link is not attached to the article or when the query
        /// fails. Callers should check LinkID rather than null.
        /// </summary>
        public static Link GetArticleLink(int linkId, int articleId)
        {
            Link link = new Link();
            string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            try
            {
                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                using (SqlCommand cmd =
                    new SqlCommand(@"SELECT * FROM " + ownerAndQualifier + @"GarleRio_NewsLinks 
                    INNER JOIN " + ownerAndQualifier + @"GarleRio_NewsLinks_Articles ON " + ownerAndQualifier + @"GarleRio_NewsLinks.LinkID = " + ownerAndQualifier + @"GarleRio_NewsLinks_Articles.LinkID
                    WHERE ( " + ownerAndQualifier + @"GarleRio_NewsLinks.LinkID =@LinkID AND " + ownerAndQualifier + @"GarleRio_NewsLinks_Articles.ArticleID=@ArticleID)", cn))
                {
                    cmd.Parameters.Add("@LinkID", SqlDbType.Int).Value = linkId;
                    cmd.Parameters.Add("@ArticleID", SqlDbType.Int).Value = articleId;
                    // SingleRow means at most one row is read, even though the loop below is
                    // written for many.
                    using (SqlDataReader idr = cmd.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        if (idr.HasRows)
                        {
                            while (idr.Read())
                            {
                                link.LinkID = (int)idr["LinkID"];
                                link.PortalID = (int)idr["PortalID"];
                                // UserID, ArticleID and TabID are only assigned when not NULL,
                                // leaving the Link defaults in place otherwise.
                                if (!Convert.IsDBNull(idr["UserID"])) link.UserID = (int)idr["UserID"];
                                link.Type = (LinkType)(byte)idr["Type"];
                                link.Title = idr["Title"].ToString();
                                link.Description = idr["Description"].ToString();
                                link.Target = (LinkTarget)(byte)idr["Target"];
                                link.URL = idr["URL"].ToString();
                                link.Protocol = idr["Protocol"].ToString();
                                if (!Convert.IsDBNull(idr["ArticleID"])) link.ArticleID = (int)idr["ArticleID"];
                                if (!Convert.IsDBNull(idr["TabID"])) link.TabID = (int)idr["TabID"];
                                link.AllLanguages = (bool)idr["AllLanguages"];
                                link.Position = (int)idr["Position"];
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "GetArticleLink() :: ", 1, PortalController.GetCurrentPortalSettings());
            }

            return link;
        }

        /// <summary>
        /// Language-aware lookup. The INNER JOIN on locales means a link with no locale rows is
        /// never found, even when AllLanguages is 1. A link with AllLanguages = 1 and at least one
        /// locale row matches any code.
        /// </summary>
        public static Link GetArticleLink(int linkId, int articleId, string localeCode)
        {
            Link link = new Link();
            string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            try
            {
                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                using (SqlCommand cmd =
                    new SqlCommand(@"SELECT " + ownerAndQualifier + @"GarleRio_NewsLinks.LinkID, " + ownerAndQualifier + @"GarleRio_NewsLinks.Type, " + ownerAndQualifier + @"GarleRio_NewsLinks.Title, " + ownerAndQualifier + @"GarleRio_NewsLinks.Description, " + ownerAndQualifier + @"GarleRio_NewsLinks.Target, " + ownerAndQualifier + @"GarleRio_NewsLinks.URL, " + ownerAndQualifier + @"GarleRio_NewsLinks.Protocol, " + ownerAndQualifier + @"GarleRio_NewsLinks.ArticleID, " + ownerAndQualifier + @"GarleRio_Articles.BriefData AS ExistingArticleData, 
                      " + ownerAndQualifier + @"GarleRio_NewsLinks.TabID
                    FROM " + ownerAndQualifier + @"GarleRio_NewsLinks INNER JOIN
                      " + ownerAndQualifier + @"GarleRio_NewsLinks_Articles ON " + ownerAndQualifier + @"GarleRio_NewsLinks.LinkID = " + ownerAndQualifier + @"GarleRio_NewsLinks_Articles.LinkID INNER JOIN
                      " + ownerAndQualifier + @"GarleRio_NewsLinks_Locales ON " + ownerAndQualifier + @"GarleRio_NewsLinks.LinkID = " + ownerAndQualifier + @"GarleRio_NewsLinks_Locales.LinkID LEFT OUTER JOIN
                      " + ownerAndQualifier + @"GarleRio_Articles ON " + ownerAndQualifier + @"GarleRio_NewsLinks.ArticleID = " + ownerAndQualifier + @"GarleRio_Articles.ID
                    WHERE (" + ownerAndQualifier + @"GarleRio_NewsLinks.LinkID = @LinkID) AND (" + ownerAndQualifier + @"GarleRio_NewsLinks_Articles.ArticleID = @ArticleID) AND (" + ownerAndQualifier + @"GarleRio_NewsLinks_Locales.LocaleCode = @LocaleCode OR " + ownerAndQualifier + @"GarleRio_NewsLinks.AllLanguages = 1)", cn))
                {
                    cmd.Parameters.Add("@LinkID", SqlDbType.Int).Value = linkId;
                    cmd.Parameters.Add("@ArticleID", SqlDbType.Int).Value = articleId;
                    // A null code is sent as "", which matches only a stored empty LocaleCode.
                    cmd.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = string.IsNullOrEmpty(localeCode) ? "" : localeCode;
                    using (SqlDataReader idr = cmd.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        if (idr.HasRows)
                        {
                            while (idr.Read())
                            {
                                link.LinkID = (int)idr["LinkID"];
                                link.Type = (LinkType)(byte)idr["Type"];
                                link.Title = idr["Title"].ToString();
                                link.Description = idr["Description"].ToString();
                                link.Target = (LinkTarget)(byte)idr["Target"];
                                link.URL = idr["URL"].ToString();
                                link.Protocol = idr["Protocol"].ToString();
                                if (!Convert.IsDBNull(idr["ArticleID"])) link.ArticleID = Convert.ToInt32(idr["ArticleID"]);
                                if (!Convert.IsDBNull(idr["ExistingArticleData"])) link.ExistingArticleData = idr["ExistingArticleData"].ToString();
                                if (!Convert.IsDBNull(idr["TabID"])) link.TabID = (int)idr["TabID"];
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "GetArticleLink() :: ", 1, PortalController.GetCurrentPortalSettings());
            }

            return link;
        }

        /// <summary>
        /// Finds a link only if it belongs to userId, for reuse by the same user. The LEFT OUTER
        /// JOIN keeps links that have no locale rows. Where several locale rows exist, SingleRow
        /// reads only the first.
        /// </summary>
        public static Link GetArticleLinkForAddControl(int linkId, int userId)
        {
            Link link = new Link();
            string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            try
            {
                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                using (SqlCommand cmd =
                    new SqlCommand(@"SELECT *, (SELECT BriefData FROM " + ownerAndQualifier + @"GarleRio_Articles WHERE ID = " + ownerAndQualifier + @"GarleRio_NewsLinks.ArticleID) AS ExistingArticleData FROM " + ownerAndQualifier + @"GarleRio_NewsLinks 
                    LEFT OUTER JOIN " + ownerAndQualifier + @"GarleRio_NewsLinks_Locales ON " + ownerAndQualifier + @"GarleRio_NewsLinks.LinkID = " + ownerAndQualifier + @"GarleRio_NewsLinks_Locales.LinkID
                    WHERE " + ownerAndQualifier + @"GarleRio_NewsLinks.LinkID =@LinkID AND " + ownerAndQualifier + @"GarleRio_NewsLinks.UserID=@UserID", cn))
                {
                    cmd.Parameters.Add("@LinkID", SqlDbType.Int).Value = linkId;
                    cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = userId;
                    using (SqlDataReader idr = cmd.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        if (idr.HasRows)
                        {
                            while (idr.Read())
                            {
                               link.LinkID = (int)idr["LinkID"];
                                link.PortalID = (int)idr["PortalID"];
                                if (!Convert.IsDBNull(idr["UserID"])) link.UserID = (int)idr["UserID"];
                                link.Type = (LinkType)(byte)idr["Type"];
                                link.Title = idr["Title"].ToString();
                                link.Description = idr["Description"].ToString();
                                link.Target = (LinkTarget)(byte)idr["Target"];
                                link.URL = idr["URL"].ToString();
                                link.Protocol = idr["Protocol"].ToString();
                                if (!Convert.IsDBNull(idr["ArticleID"])) link.ArticleID = Convert.ToInt32(idr["ArticleID"]);
                                if (!Convert.IsDBNull(idr["ExistingArticleData"])) link.ExistingArticleData = idr["ExistingArticleData"].ToString();
                                if (!Convert.IsDBNull(idr["TabID"])) link.TabID = (int)idr["TabID"];
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "GetArticleLink() :: ", 1, PortalController.GetCurrentPortalSettings());
            }

            return link;
        }

        /// <summary>
        /// Moves one link to a requested position within an article and writes the other rows to
        /// match; errors are logged and swallowed, so the caller cannot tell whether anything
        /// changed.
        /// </summary>
        public static void SetCustomPositionAndReOrder(int articleId, int linkId, int wantedPosition)
        {
            try
            {
                string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                using (SqlCommand cmd = 
                    new SqlCommand(@"DECLARE @currentPosition int
                    DECLARE @maxPosition int
                    DECLARE @alteredPosition int
                    
                    SELECT @maxPosition = MAX(Position) FROM " + ownerAndQualifier + @"GarleRio_NewsLinks_Articles WHERE ArticleID = @ArticleID
                    
                    IF @wantedPosition = @maxPosition + 1
                    BEGIN
                        SET @wantedPosition = @maxPosition
                    END
                    
                    SET @alteredPosition = @wantedPosition
                    
                    SELECT @currentPosition = Position FROM " + ownerAndQualifier + @"GarleRio_NewsLinks_Articles WHERE ArticleID = @ArticleID AND LinkID = @LinkID
                    IF NOT @currentPosition = @wantedPosition
                    BEGIN
                        IF EXISTS(SELECT LinkID FROM " + ownerAndQualifier + @"GarleRio_NewsLinks_Articles WHERE Position = @wantedPosition AND ArticleID = @ArticleID)
                        BEGIN
                            IF (@wantedPosition = @maxPosition)
                            BEGIN
                                SET @alteredPosition = @maxPosition - 1
                            END
                        
                            UPDATE " + ownerAndQualifier + @"GarleRio_NewsLinks_Articles SET Position = @wantedPosition WHERE ArticleID = @ArticleID AND LinkID = @LinkID
                            UPDATE " + ownerAndQualifier + @"GarleRio_NewsLinks_Articles SET Position = Position + 1 WHERE ArticleID = @ArticleID AND LinkID <> @LinkID AND Position >= @wantedPosition AND Position < @currentPosition
                            UPDATE " + ownerAndQualifier + @"GarleRio_NewsLinks_Articles SET Position = Position - 1 WHERE ArticleID = @ArticleID AND LinkID <> @LinkID AND Position <= @wantedPosition AND Position > @currentPosition
                        END
                        ELSE
                        BEGIN
                            UPDATE " + ownerAndQualifier + @"GarleRio_NewsLinks_Articles SET Position = @wantedPosition WHERE ArticleID = @ArticleID AND LinkID = @LinkID
                        END
                    END", cn))
                {
                    cmd.Parameters.Add("@ArticleID", SqlDbType.Int).Value = articleId;
                    cmd.Parameters.Add("@LinkID", SqlDbType.Int).Value = linkId;
                    cmd.Parameters.Add("@wantedPosition", SqlDbType.Int).Value = wantedPosition;
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "SetCustomPositionAndReOrder() :: ", 1, PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Builds the visible-link query for one article. Only rows with Visible = 1 are returned,
        /// ordered by Position. On failure the returned DataSet holds an empty table named
        /// "Exception" instead of "Links", so callers can tell the two apart by table name.
        /// </summary>
        public static DataSet GetArticleLinksDS(
            int articleId, int portalId, int moduleId, int userId,
            bool perm_ViewAllCategores, bool adminOrSuperUser, bool permissionSettingsSource,
            string localeCode, bool categoryFilterType, bool fillterSettingsSource)
        {
            DataSet ds = new DataSet();
            try
            {
                string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                using (SqlCommand cmd =
                    new SqlCommand(@"SELECT " + ownerAndQualifier + @"GarleRio_NewsLinks.LinkID,
                                            " + ownerAndQualifier + @"GarleRio_NewsLinks.Type,
                                            " + ownerAndQualifier + @"GarleRio_NewsLinks.Title,
                                            " + ownerAndQualifier + @"GarleRio_NewsLinks.Description,
                                            " + ownerAndQualifier + @"GarleRio_NewsLinks.Target,
                                            " + ownerAndQualifier + @"GarleRio_NewsLinks.URL,
                                            " + ownerAndQualifier + @"GarleRio_NewsLinks.Protocol,
                                            " + ownerAndQualifier + @"GarleRio_NewsLinks.ArticleID, 
                                            " + ownerAndQualifier + @"GarleRio_NewsLinks.TabID, 
                                            " + ownerAndQualifier + @"GarleRio_Articles.BriefData AS ExistingArticleData 
                                     FROM   " + ownerAndQualifier + @"GarleRio_NewsLinks INNER JOIN
                                            " + ownerAndQualifier + @"GarleRio_NewsLinks_Articles ON " + ownerAndQualifier + @"GarleRio_NewsLinks.LinkID = " + ownerAndQualifier + @"GarleRio_NewsLinks_Articles.LinkID LEFT OUTER JOIN
                                            " + ownerAndQualifier + @"GarleRio_Articles ON " + ownerAndQualifier + @"GarleRio_NewsLinks.ArticleID = " + ownerAndQualifier + @"GarleRio_Articles.ID
                                WHERE (" + ownerAndQualifier + @"GarleRio_NewsLinks_Articles.ArticleID = @ArticleID) AND (" + ownerAndQualifier + @"GarleRio_NewsLinks.Visible = 1) " + (string.IsNullOrEmpty(localeCode) ? "AND EXISTS (" + (categoryFilterType ? @"SELECT CategoryID FROM " + ownerAndQualifier + @"GarleRio_Articles WHERE (ID = " + ownerAndQualifier + @"GarleRio_NewsLinks_Articles.ArticleID)" : !fillterSettingsSource ? @"SELECT " + ownerAndQualifier + @"GarleRio_NewsLinksCategories.CategoryID
                                               FROM   " + ownerAndQualifier + @"GarleRio_NewsLinksCategories INNER JOIN
                                                              " + ownerAndQualifier + @"GarleRio_Articles ON " + ownerAndQualifier + @"GarleRio_NewsLinksCategories.LinkID = " + ownerAndQualifier + @"GarleRio_Articles.ID
                                               WHERE (" + ownerAndQualifier + @"GarleRio_Articles.ID = " + ownerAndQualifier + @"GarleRio_NewsLinks_Articles.ArticleID)" : @"SELECT " + ownerAndQualifier + @"GarleRio_NewsLinksCategories.CategoryID
                                               FROM   " + ownerAndQualifier + @"GarleRio_NewsLinksCategories INNER JOIN
                                                              " + ownerAndQualifier + @"GarleRio_NewsLinks ON " + ownerAndQualifier + @"GarleRio_NewsLinksCategories.LinkID = " + ownerAndQualifier + @"GarleRio_NewsLinks.LinkID AND " + ownerAndQualifier + @"GarleRio_NewsLinks.Visible = 1
                                              WHERE (" + ownerAndQualifier + @"GarleRio_NewsLinks.LinkID = " + ownerAndQualifier + @"GarleRio_NewsLinks_Articles.LinkID)") + ")"
                                    : "AND (CASE (SELECT count(" + ownerAndQualifier + @"GarleRio_NewsLinks_Locales.LocaleCode) AS LCCount FROM " + ownerAndQualifier + @"GarleRio_NewsLinks_Locales WHERE (LinkID = " + ownerAndQualifier + @"GarleRio_NewsLinks.LinkID)) " +
                                                      "WHEN 0 THEN 1 " +
                                                      "ELSE  (SELECT COUNT(" + ownerAndQualifier + @"GarleRio_NewsLinks_Locales.LocaleCode) AS LCCount FROM " + ownerAndQualifier + @"GarleRio_NewsLinks_Locales WHERE (LinkID = " + ownerAndQualifier + @"GarleRio_NewsLinks.LinkID) AND (LocaleCode = @LocaleCode)) " +
                                                  "END) = 1 " +
                                              "AND ((CASE (" + (categoryFilterType ? @"SELECT CategoryID FROM " + ownerAndQualifier + @"GarleRio_Articles WHERE (ID = " + ownerAndQualifier + @"GarleRio_NewsLinks_Articles.ArticleID)" : !fillterSettingsSource ? @"SELECT CategoryID FROM " + ownerAndQualifier + @"GarleRio_NewsLinksCategories WHERE LinkID = " + ownerAndQualifier + @"GarleRio_NewsLinks.LinkID" : @"SELECT CategoryID FROM " + ownerAndQualifier + @"GarleRio_NewsLinksCategories WHERE LinkID IN (SELECT LinkID FROM " + ownerAndQualifier + @"GarleRio_NewsLinks WHERE LinkID = " + ownerAndQualifier + @"GarleRio_NewsLinks_Articles.LinkID)") + @") " +
                                                        "WHEN 0 THEN " + ((categoryFilterType || !fillterSettingsSource) ? @"" + (categoryFilterType ? @"0" : @"1") + @" " : @"0 ") +
                                                        "ELSE  (" + (categoryFilterType ? @"SELECT CASE WHEN EXISTS
                                                            (SELECT CategoryID FROM " + ownerAndQualifier + @"GarleRio_Articles WHERE (ID = " + ownerAndQualifier + @"GarleRio_NewsLinks_Articles.ArticleID) AND (CategoryID IN
                                                            (SELECT CategoryID FROM " + ownerAndQualifier + @"GarleRio_NewsLinksCategories
                                                            WHERE (LinkID IN (SELECT LinkID FROM " + ownerAndQualifier + @"GarleRio_NewsLinks  WHERE (LinkID = " + ownerAndQualifier + @"GarleRio_NewsLinks_Articles.LinkID) AND (Visible = 1)))))) THEN 1 ELSE 0 END" : !fillterSettingsSource ? @"SELECT CASE WHEN EXISTS
                                                            (SELECT CategoryID FROM " + ownerAndQualifier + @"GarleRio_NewsLinksCategories WHERE (CategoryID IN
                                                            (SELECT CategoryID FROM " + ownerAndQualifier + @"GarleRio_NewsLinksCategories AS GarleRio_NewsLinksCategories_1
                                                            WHERE (LinkID IN (SELECT LinkID FROM " + ownerAndQualifier + @"GarleRio_NewsLinks  WHERE (LinkID = " + ownerAndQualifier + @"GarleRio_NewsLinks_Articles.LinkID) AND (Visible = 1))) AND (LinkID = " + ownerAndQualifier + @"GarleRio_NewsLinks.LinkID))) THEN 1 ELSE 0 END" : @"SELECT CASE WHEN EXISTS
                                                            (SELECT GarleRio_NewsLinksCategories_1.CategoryID FROM " + ownerAndQualifier + @"GarleRio_NewsLinksCategories AS GarleRio_NewsLinksCategories_1 INNER JOIN
                                                            " + ownerAndQualifier + @"GarleRio_Articles ON GarleRio_NewsLinksCategories_1.LinkID = " + ownerAndQualifier + @"GarleRio_Articles.ID
                                                            WHERE (CategoryID IN (SELECT CategoryID FROM " + ownerAndQualifier + @"GarleRio_NewsLinksCategories
                                                            WHERE (LinkID IN (SELECT LinkID FROM " + ownerAndQualifier + @"GarleRio_NewsLinks
                                                            WHERE (LinkID = @ArticleID) AND (Visible = 1))))) AND (" + ownerAndQualifier + @"GarleRio_NewsLinksCategories_1.LinkID = @ArticleID))) THEN 1 ELSE 0 END") + @"
                                                      END) = 1" + ")") +
                                "ORDER BY " + ownerAndQualifier + @"GarleRio_NewsLinks_Articles.Position", cn))
                {
                    cmd.Parameters.Add("@ArticleID", SqlDbType.Int).Value = articleId;
                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = portalId;
                    cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = moduleId;
                    cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = userId;
                    cmd.Parameters.Add("@perm_ViewAllCategores", SqlDbType.Bit).Value = perm_ViewAllCategores;
                    cmd.Parameters.Add("@adminOrSuperUser", SqlDbType.Bit).Value = adminOrSuperUser;
                    cmd.Parameters.Add("@permissionSettingsSource", SqlDbType.Bit).Value = permissionSettingsSource;
                    cmd.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = localeCode;
                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        da.Fill(ds, @"Links");
                    }
                }
            }
            catch (Exception ex)
            {
                // Adds an empty "Exception" table as the failure marker that callers can test for.
                ds.Tables.Add("Exception");
                DataAccess.LogException(ex, "GetArticleLinks() :: ", 1, PortalController.GetCurrentPortalSettings());
            }
            return ds;
        }

        /// <summary>
        /// Same filtering and ordering as GetArticleLinksDS, returned as LinkView objects. On
        /// failure an empty or partial list is returned and the error is only logged.
        /// </summary>
        public static List<LinkView> GetArticleLinks(
            int articleId, int portalId, int moduleId, int userId,
            bool perm_ViewAllCategores, bool adminOrSuperUser, bool permissionSettingsSource,
            string localeCode, bool categoryFilterType, bool fillterSettingsSource)
        {
            List<LinkView> _list = new List<LinkView>();

            try
            {
                string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                using (SqlCommand cmd =
                    new SqlCommand(@"SELECT " + ownerAndQualifier + @"GarleRio_NewsLinks.LinkID,
                                            " + ownerAndQualifier + @"GarleRio_NewsLinks.Type,
                                            " + ownerAndQualifier + @"GarleRio_NewsLinks.Title,
                                            " + ownerAndQualifier + @"GarleRio_NewsLinks.Description,
                                            " + ownerAndQualifier + @"GarleRio_NewsLinks.Target,
                                            " + ownerAndQualifier + @"GarleRio_NewsLinks.URL,
                                            " + ownerAndQualifier + @"GarleRio_NewsLinks.Protocol,
                                            " + ownerAndQualifier + @"GarleRio_NewsLinks.ArticleID, 
                                            " + ownerAndQualifier + @"GarleRio_NewsLinks.TabID, 
                                            " + ownerAndQualifier + @"GarleRio_Articles.BriefData AS ExistingArticleData 
                                     FROM   " + ownerAndQualifier + @"GarleRio_NewsLinks INNER JOIN
                                            " + ownerAndQualifier + @"GarleRio_NewsLinks_Articles ON " + ownerAndQualifier + @"GarleRio_NewsLinks.LinkID = " + ownerAndQualifier + @"GarleRio_NewsLinks_Articles.LinkID LEFT OUTER JOIN
                                            " + ownerAndQualifier + @"GarleRio_Articles ON " + ownerAndQualifier + @"GarleRio_NewsLinks.ArticleID = " + ownerAndQualifier + @"GarleRio_Articles.ID
                                WHERE (" + ownerAndQualifier + @"GarleRio_NewsLinks_Articles.ArticleID = @ArticleID) AND (" + ownerAndQualifier + @"GarleRio_NewsLinks.Visible = 1) " + (string.IsNullOrEmpty(localeCode) ? "AND EXISTS (" + (categoryFilterType ? @"SELECT CategoryID FROM " + ownerAndQualifier + @"GarleRio_Articles WHERE (ID = " + ownerAndQualifier + @"GarleRio_NewsLinks_Articles.ArticleID)" : !fillterSettingsSource ? @"SELECT " + ownerAndQualifier + @"GarleRio_NewsLinksCategories.CategoryID
                                               FROM   " + ownerAndQualifier + @"GarleRio_NewsLinksCategories INNER JOIN
                                                              " + ownerAndQualifier + @"GarleRio_Articles ON " + ownerAndQualifier + @"GarleRio_NewsLinksCategories.LinkID = " + ownerAndQualifier + @"GarleRio_Articles.ID
                                               WHERE (" + ownerAndQualifier + @"GarleRio_Articles.ID = " + ownerAndQualifier + @"GarleRio_NewsLinks_Articles.ArticleID)" : @"SELECT " + ownerAndQualifier + @"GarleRio_NewsLinksCategories.CategoryID
                                               FROM   " + ownerAndQualifier + @"GarleRio_NewsLinksCategories INNER JOIN
                                                              " + ownerAndQualifier + @"GarleRio_NewsLinks ON " + ownerAndQualifier + @"GarleRio_NewsLinksCategories.LinkID = " + ownerAndQualifier + @"GarleRio_NewsLinks.LinkID AND " + ownerAndQualifier + @"GarleRio_NewsLinks.Visible = 1
                                              WHERE (" + ownerAndQualifier + @"GarleRio_NewsLinks.LinkID = " + ownerAndQualifier + @"GarleRio_NewsLinks_Articles.LinkID)") + ")"
                                    : "AND (CASE (SELECT count(" + ownerAndQualifier + @"GarleRio_NewsLinks_Locales.LocaleCode) AS LCCount FROM " + ownerAndQualifier + @"GarleRio_NewsLinks_Locales WHERE (LinkID = " + ownerAndQualifier + @"GarleRio_NewsLinks.LinkID)) " +
                                                      "WHEN 0 THEN 1 " +
                                                      "ELSE  (SELECT COUNT(" + ownerAndQualifier + @"GarleRio_NewsLinks_Locales.LocaleCode) AS LCCount FROM " + ownerAndQualifier + @"GarleRio_NewsLinks_Locales WHERE (LinkID = " + ownerAndQualifier + @"GarleRio_NewsLinks.LinkID) AND (LocaleCode = @LocaleCode)) " +
                                                  "END) = 1 " +
                                              "AND ((CASE (" + (categoryFilterType ? @"SELECT CategoryID FROM " + ownerAndQualifier + @"GarleRio_Articles WHERE (ID = " + ownerAndQualifier + @"GarleRio_NewsLinks_Articles.ArticleID)" : !fillterSettingsSource ? @"SELECT CategoryID FROM " + ownerAndQualifier + @"GarleRio_NewsLinksCategories WHERE LinkID = " + ownerAndQualifier + @"GarleRio_NewsLinks.LinkID" : @"SELECT CategoryID FROM " + ownerAndQualifier + @"GarleRio_NewsLinksCategories WHERE LinkID IN (SELECT LinkID FROM " + ownerAndQualifier + @"GarleRio_NewsLinks WHERE LinkID = " + ownerAndQualifier + @"GarleRio_NewsLinks_Articles.LinkID)") + @") " +
                                                        "WHEN 0 THEN " + ((categoryFilterType || !fillterSettingsSource) ? @"" + (categoryFilterType ? @"0" : @"1") + @" " : @"0 ") +
                                                        "ELSE  (" + (categoryFilterType ? @"SELECT CASE WHEN EXISTS
                                                            (SELECT CategoryID FROM " + ownerAndQualifier + @"GarleRio_Articles WHERE (ID = " + ownerAndQualifier + @"GarleRio_NewsLinks_Articles.ArticleID) AND (CategoryID IN
                                                            (SELECT CategoryID FROM " + ownerAndQualifier + @"GarleRio_NewsLinksCategories
                                                            WHERE (LinkID IN (SELECT LinkID FROM " + ownerAndQualifier + @"GarleRio_NewsLinks  WHERE (LinkID = " + ownerAndQualifier + @"GarleRio_NewsLinks_Articles.LinkID) AND (Visible = 1)))))) THEN 1 ELSE 0 END" : !fillterSettingsSource ? @"SELECT CASE WHEN EXISTS
                                                            (SELECT CategoryID FROM " + ownerAndQualifier + @"GarleRio_NewsLinksCategories WHERE (CategoryID IN
                                                            (SELECT CategoryID FROM " + ownerAndQualifier + @"GarleRio_NewsLinksCategories AS GarleRio_NewsLinksCategories_1
                                                            WHERE (LinkID IN (SELECT LinkID FROM " + ownerAndQualifier + @"GarleRio_NewsLinks  WHERE (LinkID = " + ownerAndQualifier + @"GarleRio_NewsLinks_Articles.LinkID) AND (Visible = 1))) AND (LinkID = " + ownerAndQualifier + @"GarleRio_NewsLinks.LinkID))) THEN 1 ELSE 0 END" : @"SELECT CASE WHEN EXISTS
                                                            (SELECT GarleRio_NewsLinksCategories_1.CategoryID FROM " + ownerAndQualifier + @"GarleRio_NewsLinksCategories AS GarleRio_NewsLinksCategories_1 INNER JOIN
                                                            " + ownerAndQualifier + @"GarleRio_Articles ON GarleRio_NewsLinksCategories_1.LinkID = " + ownerAndQualifier + @"GarleRio_Articles.ID
                                                            WHERE (CategoryID IN (SELECT CategoryID FROM " + ownerAndQualifier + @"GarleRio_NewsLinksCategories
                                                            WHERE (LinkID IN (SELECT LinkID FROM " + ownerAndQualifier + @"GarleRio_NewsLinks
                                                            WHERE (LinkID = @ArticleID) AND (Visible = 1))))) AND (" + ownerAndQualifier + @"GarleRio_NewsLinksCategories_1.LinkID = @ArticleID))) THEN 1 ELSE 0 END") + @"
                                                      END) = 1" + ")") +
                                "ORDER BY " + ownerAndQualifier + @"GarleRio_NewsLinks_Articles.Position", cn))
                {
                    cmd.Parameters.Add("@ArticleID", SqlDbType.Int).Value = articleId;
                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = portalId;
                    cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = moduleId;
                    cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = userId;
                    cmd.Parameters.Add("@perm_ViewAllCategores", SqlDbType.Bit).Value = perm_ViewAllCategores;
                    cmd.Parameters.Add("@adminOrSuperUser", SqlDbType.Bit).Value = adminOrSuperUser;
                    cmd.Parameters.Add("@permissionSettingsSource", SqlDbType.Bit).Value = permissionSettingsSource;
                    cmd.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = localeCode;
                    using (SqlDataReader idr = cmd.ExecuteReader(CommandBehavior.SingleResult))
                    {
                        if (idr.HasRows)
                        {
                            while (idr.Read())
                            {
                                _list.Add(new LinkView
                                {
                                    Type = (LinkType)(byte)idr["Type"],
                                    Title = Convert.ToString(idr["Title"]),
                                    Description = Convert.ToString(idr["Description"]),
                                    Target = (LinkTarget)(byte)idr["Target"],
                                    URL = Convert.ToString(idr["URL"]),
                                    Protocol = Convert.ToString(idr["Protocol"]),
                                    ArticleID = (idr["ArticleID"] != DBNull.Value) ? (int?)idr["ArticleID"] : null,
                                    TabID = (idr["TabID"] != DBNull.Value) ? (int?)idr["TabID"] : null,
                                    ExistingArticleDataXml = Convert.ToString(idr["ExistingArticleData"])
                                });
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "GetArticleLinksForEdit() :: ", 1, PortalController.GetCurrentPortalSettings());
            }

            return _list;
        }

        /// <summary>
        /// Returns at most 20 links owned by the user in this portal whose Title contains the
        /// search text (leading spaces trimmed), excluding those whose Title equals a single space.
        /// No ORDER BY is given, so which 20 are returned is not fixed.
        /// </summary>
        public static DataSet SearchIncludeLinksByUser(int userId, int portalId, string searchCondition)
        {
            DataSet ds = new DataSet();
            try
            {
                string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                using (SqlConnection cn = QuasaRiaConnectionManager.GetDBConnection())
                using (SqlCommand cmd =
                    new SqlCommand(@"SELECT TOP (20) " + ownerAndQualifier + @"GarleRio_NewsLinks.LinkID, " + ownerAndQualifier + @"GarleRio_NewsLinks.Title, " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"GarleRio_NewsLinks.Description
                        FROM " + ownerAndQualifier + @"GarleRio_NewsLinks
                        WHERE (" + ownerAndQualifier + @"GarleRio_NewsLinks.UserID = @UserID) " +
                        "AND (" + ownerAndQualifier + @"GarleRio_NewsLinks.PortalID = @PortalID) " +
                        "AND (" + ownerAndQualifier + @"GarleRio_NewsLinks.Title <> ' ') " +
                        "AND (" + ownerAndQualifier + @"GarleRio_NewsLinks.Title LIKE N'%' + LTRIM(@SearchCondition) + N'%') ", cn))
                {
                    cmd.Parameters.Add("@UserID", SqlDbType.Int).Value = userId;
                    cmd.Parameters.Add("@PortalID", SqlDbType.Int).Value = portalId;
                    cmd.Parameters.Add("@SearchCondition", SqlDbType.NVarChar, 300).Value = searchCondition;
                    using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    {
                        da.Fill(ds, @"Links");
                    }
                }
            }
            catch (Exception ex)
            {
                // Adds an empty "Exception" table as the failure marker, as in GetArticleLinksDS.
                ds.Tables.Add("Exception");
                DataAccess.LogException(ex, "GetArticleLinksForEdit() :: ", 1, PortalController.GetCurrentPortalSettings());
            }
            return ds;
        }
    }
}
