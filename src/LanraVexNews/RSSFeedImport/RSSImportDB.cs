/*
 * Loads and saves feed import settings and records which articles each feed has already imported,
 * all through direct SQL against tables named with the owner and qualifier prefix. Settings rows
 * become RSSFeedImportSettings objects, and two of their columns hold XML fragments that are
 * parsed into the custom field mapping list and the category ID list. Saving a feed is split up:
 * the settings row is upserted on its own, while categories and custom field mappings are written
 * one row per call, with separate delete methods that clear a feed's rows. The article record ties
 * an imported article to its feed and to a check value, and the existence checks and ID lookup
 * compare against that value before importing again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Xml;

namespace EvriRen.Modules.LanraVexNews.RSSFeedImport
{
    /// <summary>
    /// Static data access for feed import settings, their custom field mappings and categories, and
    /// the record of which articles each feed imported. Every method opens its own connection from
    /// QuasaRiaConnectionManager and prefixes table names with its owner and qualifier.
    /// </summary>
    public static class RSSImportDB
    {
        /// <summary>
        /// Returns one settings object per row with Active = 1, and an empty list rather than null
        /// when no feed is active. Its row-to-object mapping and XML parsing match
        /// GetRSSFeedImportSettings, so a change to the column set or the XML format must be made
        /// in both places.
        /// </summary>
        public static List<RSSFeedImportSettings> GetAllActiveRSSFeeds()
        {
            string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            List<RSSFeedImportSettings> rssFeedImportSettingsList = new List<RSSFeedImportSettings>();
            
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("SELECT RSSID, PortalID, RSSURL, UserID, Active, " +
                    "PortalHomeDir, DownloadImages, LimitArticlesNumber, RSSType, SummaryLimit, RSSFeedCustomFields, CategoryIDs, UpdateICalEvents " +
                    "FROM " + ownerAndQualifier + "LanraVexNews_RSSFeedSettings " +
                    "WHERE Active = 1;", conn))
                {
                    // SingleResult tells the provider that only the first result set is wanted,
                    // which matches the single SELECT.
                    using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.SingleResult))
                    {
                        if (dr.HasRows)
                        {
                            while (dr.Read())
                            {
                                // The direct casts require these columns to be non-NULL, because
                                // unboxing DBNull throws InvalidCastException. The string columns
                                // use ToString, so a NULL there becomes an empty string instead of
                                // throwing.
                                RSSFeedImportSettings rssFeedImportSettings = new RSSFeedImportSettings()
                                {
                                    RSSID = (int)dr["RSSID"],
                                    PortalID = (int)dr["PortalID"],
                                    RSSURL = dr["RSSURL"].ToString(),
                                    UserID = (int)dr["UserID"],
                                    Active = (bool) dr["Active"],
                                    PortalHomeDir = dr["PortalHomeDir"].ToString(),
                                    DownloadImages = (bool)dr["DownloadImages"],
                                    LimitArticlesNumber = (int)dr["LimitArticlesNumber"],
                                    RSSType = dr["RSSType"].ToString(),
                                    SummaryLimit = (int)dr["SummaryLimit"],
                                    UpdateICalEvents = (bool)dr["UpdateICalEvents"]
                                };


                                // When the column is NULL, RSSFeedCustomFieldList is left as the
                                // constructor set it rather than being set to an empty list.
                                if (dr["RSSFeedCustomFields"] != DBNull.Value)
                                {
                                    rssFeedImportSettings.RSSFeedCustomFieldList = new List<RSSFeedCustomField>();

                                    XmlDocument doc = new XmlDocument();
                                    // With no resolver, DTDs or entities that the fragment
                                    // references are not fetched from outside.
                                    doc.XmlResolver = null;
                                    // The column holds sibling elements with no single parent, so
                                    // it is wrapped in a root element to form a well-formed
                                    // document. For example, two stored elements become two
                                    // children of root and therefore two list entries.
                                    doc.LoadXml("<root>" + dr["RSSFeedCustomFields"].ToString() + "</root>");
                                    XmlNode root = doc.DocumentElement;
                                    // Each child of the root is read through its attributes. A
                                    // missing attribute makes Attributes[...] null and throws
                                    // NullReferenceException, and a non-numeric value makes
                                    // Convert.ToInt32 throw FormatException, which aborts the
                                    // whole read.
                                    foreach (XmlNode node in root)
                                    {
                                        // RSSID here comes from the element's attribute, not from
                                        // the row's RSSID column.
                                        RSSFeedCustomField rssFeedCustomField = new RSSFeedCustomField()
                                        {
                                            RSSID = Convert.ToInt32(node.Attributes["RSSID"].Value),
                                            FieldsTemplateID = Convert.ToInt32(node.Attributes["FieldsTemplateID"].Value),
                                            CustomFieldID = Convert.ToInt32(node.Attributes["CustomFieldID"].Value),
                                            ControlTypeID = Convert.ToInt32(node.Attributes["ControlTypeID"].Value),
                                            RSSField = node.Attributes["RSSField"].Value
                                        };

                                        rssFeedImportSettings.RSSFeedCustomFieldList.Add(rssFeedCustomField);
                                    }
                                }


                                // Only the CategoryID attribute of each child is read, and the
                                // element name is ignored. For example, three children with
                                // CategoryID 4, 9 and 9 give the list [4, 9, 9], with the
                                // duplicate kept.
                                if (dr["CategoryIDs"] != DBNull.Value)
                                {
                                    rssFeedImportSettings.CategoryIDs = new List<int>();

                                    XmlDocument doc = new XmlDocument();
                                    doc.XmlResolver = null;
                                    doc.LoadXml("<root>" + dr["CategoryIDs"].ToString() + "</root>");

                                    XmlNode root = doc.DocumentElement;
                                    foreach (XmlNode node in root)
                                    {
                                        rssFeedImportSettings.CategoryIDs.Add(Convert.ToInt32(node.Attributes["CategoryID"].Value));
                                    }
                                }


                                rssFeedImportSettingsList.Add(rssFeedImportSettings);
                            }
                        }
                    }
                }
            }

            return rssFeedImportSettingsList;
        }



        /// <summary>
        /// Returns the settings for one feed. When no row matches, the newly constructed object is
        /// returned unfilled instead of null, so callers cannot detect a missing feed from a null
        /// check.
        /// </summary>
        public static RSSFeedImportSettings GetRSSFeedImportSettings(int RSSID)
        {
            string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            RSSFeedImportSettings rssFeedImportSettings = new RSSFeedImportSettings();

            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                SqlCommand cmd = new SqlCommand("SELECT RSSID, PortalID, RSSURL, UserID, Active, " +
                    "PortalHomeDir, DownloadImages, LimitArticlesNumber, RSSType, SummaryLimit, RSSFeedCustomFields, CategoryIDs, UpdateICalEvents " +
                    "FROM " + ownerAndQualifier + "LanraVexNews_RSSFeedSettings " +
                    "WHERE RSSID = @RSSID;", conn);
                cmd.Parameters.Add("RSSID", SqlDbType.Int).Value = RSSID;

                // SingleRow lets the reader stop after the first row, which fits RSSID identifying
                // a single feed.
                using (SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.SingleRow))
                {
                    if (dr.HasRows)
                    {
                        // HasRows is checked first, so this single Read always lands on an
                        // existing row.
                        dr.Read();

                        rssFeedImportSettings.RSSID = (int)dr["RSSID"];
                        rssFeedImportSettings.PortalID = (int)dr["PortalID"];
                        rssFeedImportSettings.RSSURL = dr["RSSURL"].ToString();
                        rssFeedImportSettings.UserID = (int)dr["UserID"];
                        rssFeedImportSettings.Active = (bool)dr["Active"];
                        rssFeedImportSettings.PortalHomeDir = dr["PortalHomeDir"].ToString();
                        rssFeedImportSettings.DownloadImages = (bool) dr["DownloadImages"];
                        rssFeedImportSettings.LimitArticlesNumber = (int)dr["LimitArticlesNumber"];
                        rssFeedImportSettings.RSSType = dr["RSSType"].ToString();
                        rssFeedImportSettings.SummaryLimit = (int)dr["SummaryLimit"];
                        rssFeedImportSettings.UpdateICalEvents = (bool)dr["UpdateICalEvents"];


                        // Same wrapping and attribute parsing as in GetAllActiveRSSFeeds, with the
                        // same exceptions on missing or non-numeric attributes.
                        if (dr["RSSFeedCustomFields"] != DBNull.Value)
                        {
                            rssFeedImportSettings.RSSFeedCustomFieldList = new List<RSSFeedCustomField>();

                            XmlDocument doc = new XmlDocument();
                            doc.XmlResolver = null;
                            doc.LoadXml("<root>" + dr["RSSFeedCustomFields"].ToString() + "</root>");
                            XmlNode root = doc.DocumentElement;
                            foreach (XmlNode node in root)
                            {
                                RSSFeedCustomField rssFeedCustomField = new RSSFeedCustomField()
                                {
                                    RSSID = Convert.ToInt32(node.Attributes["RSSID"].Value),
                                    FieldsTemplateID = Convert.ToInt32(node.Attributes["FieldsTemplateID"].Value),
                                    CustomFieldID = Convert.ToInt32(node.Attributes["CustomFieldID"].Value),
                                    ControlTypeID = Convert.ToInt32(node.Attributes["ControlTypeID"].Value),
                                    RSSField = node.Attributes["RSSField"].Value
                                };

                                rssFeedImportSettings.RSSFeedCustomFieldList.Add(rssFeedCustomField);
                            }
                        }


                        if (dr["CategoryIDs"] != DBNull.Value)
                        {
                            rssFeedImportSettings.CategoryIDs = new List<int>();

                            XmlDocument doc = new XmlDocument();
                            doc.XmlResolver = null;
                            doc.LoadXml("<root>" + dr["CategoryIDs"].ToString() + "</root>");

                            XmlNode root = doc.DocumentElement;
                            foreach (XmlNode node in root)
                            {
                                rssFeedImportSettings.CategoryIDs.Add(Convert.ToInt32(node.Attributes["CategoryID"].Value));
                            }
                        }
                    }
                }
            }

            return rssFeedImportSettings;
        }



        /// <summary>
        /// Returns the feed's article records in a DataSet table named "RSSItems". The inner join
        /// on the settings table means no rows come back once the feed's settings row has been
        /// deleted, even if article records remain.
        /// </summary>
        public static DataSet GetAllRSSFeedArticles(int RSSID)
        {
            DataSet dSet = new DataSet();
            string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("SELECT A.ArticleID, A.CreatedDate, A.CheckType, A.CheckData, A.CheckId, A.FeedType " +
                    "FROM " + ownerAndQualifier + "LanraVexNews_RSSFeedArticles A " +
                    "INNER JOIN " + ownerAndQualifier + "LanraVexNews_RSSFeedSettings B " +
                    "ON A.RSSID = B.RSSID " +
                    "WHERE A.RSSID = @RSSID;", conn))
                {
                    cmd.Parameters.Add("RSSID", SqlDbType.Int).Value = RSSID;

                    using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
                    {
                        // Fill opens and closes the connection itself if it is closed, and it
                        // names the resulting table so that callers can read Tables["RSSItems"].
                        adapter.Fill(dSet, "RSSItems");
                    }
                    cmd.Dispose();
                }
            }

            return dSet;
        }



        /// <summary>
        /// Upserts a feed's settings row and returns its RSSID: the passed RSSID when that row
        /// exists, or the new identity value when it does not. For example, RSSID 0 with no
        /// matching row inserts a row and returns its generated ID. The RSSFeedCustomFields and
        /// CategoryIDs columns read above are not written by this statement.
        /// </summary>
        public static int InsertUpdateRSSFeedImportSettings(RSSFeedImportSettings rssFeedImportSettings)
        {
            int id;
            string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // Both branches end in a SELECT, so the batch always yields exactly one scalar for
                // ExecuteScalar to return.
                SqlCommand cmd = new SqlCommand("IF EXISTS(SELECT RSSID FROM " + ownerAndQualifier + "LanraVexNews_RSSFeedSettings WHERE RSSID = @RSSID) BEGIN UPDATE " + ownerAndQualifier +
                    "LanraVexNews_RSSFeedSettings SET PortalID = @PortalID, UserID = @UserID, RSSURL = @RSSURL, Active = @Active, PortalHomeDir = @PortalHomeDir, DownloadImages = @DownloadImages, " +
                    "LimitArticlesNumber = @LimitArticlesNumber, RSSType = @RSSType, SummaryLimit = @SummaryLimit, UpdateICalEvents = @UpdateICalEvents WHERE RSSID = @RSSID; SELECT @RSSID END ELSE BEGIN " +
                    "INSERT INTO " + ownerAndQualifier + "LanraVexNews_RSSFeedSettings(PortalID, UserID, RSSURL, Active, PortalHomeDir, DownloadImages, LimitArticlesNumber, RSSType, SummaryLimit, UpdateICalEvents) " +
                    "VALUES(@PortalID, @UserID, @RSSURL, @Active, @PortalHomeDir, @DownloadImages, @LimitArticlesNumber, @RSSType, @SummaryLimit, @UpdateICalEvents); SELECT SCOPE_IDENTITY() END;", conn);
                cmd.Parameters.Add("RSSID", SqlDbType.Int).Value = rssFeedImportSettings.RSSID;
                cmd.Parameters.Add("PortalID", SqlDbType.Int).Value = rssFeedImportSettings.PortalID;
                cmd.Parameters.Add("UserID", SqlDbType.Int).Value = rssFeedImportSettings.UserID;
                // The declared sizes bound the strings sent: RSSURL and PortalHomeDir are limited
                // to 1000 characters and RSSType to 20, and longer values are cut to the parameter
                // size.
                cmd.Parameters.Add("RSSURL", SqlDbType.NVarChar, 1000).Value = rssFeedImportSettings.RSSURL;
                cmd.Parameters.Add("Active", SqlDbType.Bit).Value = rssFeedImportSettings.Active;
                cmd.Parameters.Add("PortalHomeDir", SqlDbType.NVarChar, 1000).Value = rssFeedImportSettings.PortalHomeDir;
                cmd.Parameters.Add("DownloadImages", SqlDbType.Bit).Value = rssFeedImportSettings.DownloadImages;
                cmd.Parameters.Add("LimitArticlesNumber", SqlDbType.Int).Value = rssFeedImportSettings.LimitArticlesNumber;
                cmd.Parameters.Add("RSSType", SqlDbType.NVarChar, 20).Value = rssFeedImportSettings.RSSType;
                cmd.Parameters.Add("SummaryLimit", SqlDbType.Int).Value = rssFeedImportSettings.SummaryLimit;
                cmd.Parameters.Add("UpdateICalEvents", SqlDbType.Bit).Value = rssFeedImportSettings.UpdateICalEvents;

                // SCOPE_IDENTITY() returns a numeric value rather than int, so Convert.ToInt32 is
                // used here instead of an unboxing cast, which would throw.
                id = Convert.ToInt32(cmd.ExecuteScalar());
                cmd.Dispose();
            }

            return id;
        }



        /// <summary>
        /// Records that an article came from a feed, with CreatedDate taken from the server clock
        /// by GETDATE(). CheckData is the value that CheckIfImportedFeedExists and
        /// GetImportedFeedArticleId later match on.
        /// </summary>
        public static void AddFeedArticle(int RSSID, int ArticleID, int PortalID, string CheckType, string CheckData, string FeedType, string CheckId = "")
        {
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                SqlCommand cmd = new SqlCommand("INSERT INTO " + QuasaRiaConnectionManager.GetOwnerAndQualifier() +
                    "LanraVexNews_RSSFeedArticles(ArticleID, RSSID, PortalID, CreatedDate, CheckType, CheckData, CheckId, FeedType) " +
                    "VALUES(@ArticleID, @RSSID, @PortalID, GETDATE(), @CheckType, @CheckData, @CheckId, @FeedType);", conn);
                cmd.Parameters.Add("RSSID", SqlDbType.Int).Value = RSSID;
                cmd.Parameters.Add("PortalID", SqlDbType.Int).Value = PortalID;
                cmd.Parameters.Add("ArticleID", SqlDbType.Int).Value = ArticleID;
                // CheckType is limited to 5 characters and FeedType to 10, so longer values are
                // cut at those lengths.
                cmd.Parameters.Add("CheckType", SqlDbType.NVarChar, 5).Value = CheckType;
                cmd.Parameters.Add("CheckData", SqlDbType.NVarChar, 1000).Value = CheckData;
                cmd.Parameters.Add("FeedType", SqlDbType.NVarChar, 10).Value = FeedType;

                // Both null and empty CheckId are stored as SQL NULL, so an empty string is never
                // written to that column.
                if (string.IsNullOrEmpty(CheckId))
                {
                    cmd.Parameters.Add("CheckId", SqlDbType.NVarChar, 250).Value = DBNull.Value;
                }
                else
                {
                    cmd.Parameters.Add("CheckId", SqlDbType.NVarChar, 250).Value = CheckId;
                }

                cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
        }


        /// <summary>
        /// Same rows and join as GetAllRSSFeedArticles, plus a RowNumber that counts from 1 in
        /// ascending ArticleID order. For example, ArticleIDs 40, 12 and 33 get RowNumbers 3, 1 and
        /// 2. With no outer ORDER BY, the rows themselves are not guaranteed to arrive in that
        /// order.
        /// </summary>
        public static DataSet GetAllRSSFeedArticlesWithRowNumber(int RSSID)
        {
            DataSet dSet = new DataSet();
            string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("SELECT ROW_NUMBER() OVER (ORDER BY A.ArticleID ASC) AS RowNumber, A.ArticleID, A.CreatedDate, A.CheckType, A.CheckData, A.CheckId, A.FeedType " +
                    "FROM " + ownerAndQualifier + "LanraVexNews_RSSFeedArticles A INNER JOIN " + ownerAndQualifier + "LanraVexNews_RSSFeedSettings B ON A.RSSID = B.RSSID WHERE A.RSSID = @RSSID;", conn))
                {
                    cmd.Parameters.Add("RSSID", SqlDbType.Int).Value = RSSID;

                    using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
                    {
                        adapter.Fill(dSet, "RSSItems");
                    }
                    cmd.Dispose();
                }
            }

            return dSet;
        }



        /// <summary>
        /// The batch holds two IF/SELECT statements. ExecuteScalar returns the first column of the
        /// first row of the first result set, which is the 1 or 0 from the
        /// LanraVexNews_RSSFeedArticles check.
        /// </summary>
        public static int CheckIfImportedFeedExists(int PortalID, int RSSID, string CheckData)
        {
            int exists = 0;

            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                SqlCommand cmd = new SqlCommand("IF EXISTS(SELECT ArticleID FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() +
                    "LanraVexNews_RSSFeedArticles WHERE PortalID = @PortalID AND RSSID = @RSSID AND CHECKDATA = @CheckData) SELECT 1 ELSE SELECT 0 " +
                    "IF EXISTS(SELECT ArticleID FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexNews_Articles WHERE PortalID = @PortalID " +
                    "AND LegacyArticleID = @CheckData) SELECT 1 ELSE SELECT 0", conn);
                cmd.Parameters.Add("PortalID", SqlDbType.Int).Value = PortalID;
                cmd.Parameters.Add("RSSID", SqlDbType.Int).Value = RSSID;
                cmd.Parameters.Add("CheckData", SqlDbType.NVarChar, 1000).Value = CheckData;

                // The SELECT 1 and SELECT 0 literals are SQL int values, so the unboxing cast to
                // int succeeds.
                exists = (int)cmd.ExecuteScalar();
                cmd.Dispose();
            }

            return exists;
        }


        /// <summary>
        /// Returns 1 when any article in the portal has LegacyArticleID equal to CheckId, and 0
        /// otherwise. The check is not limited to a single feed and does not consult the feed
        /// article records.
        /// </summary>
        public static int CheckIfEDSNewsImportedArticleExists(int PortalID, string CheckId)
        {
            int exists = 0;

            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                SqlCommand cmd = new SqlCommand("IF EXISTS(SELECT ArticleID FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexNews_Articles " +
                    "WHERE PortalID = @PortalID AND LegacyArticleID = @CheckId) SELECT 1 ELSE SELECT 0", conn);
                cmd.Parameters.Add("PortalID", SqlDbType.Int).Value = PortalID;
                cmd.Parameters.Add("CheckId", SqlDbType.NVarChar, 250).Value = CheckId;

                exists = (int)cmd.ExecuteScalar();
                cmd.Dispose();
            }

            return exists;
        }


        /// <summary>
        /// Returns the ArticleID recorded for this portal, feed and check value, which
        /// AddFeedArticle stored. A match must exist, because with no row ExecuteScalar yields null
        /// and the unboxing cast throws. With several matches, the first returned row wins, in no
        /// guaranteed order.
        /// </summary>
        public static int GetImportedFeedArticleId(int PortalID, int RSSID, string CheckData)
        {
            int ArticleID = 0;

            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                SqlCommand cmd = new SqlCommand("SELECT ArticleID FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() +
                    "LanraVexNews_RSSFeedArticles WHERE PortalID = @PortalID AND RSSID = @RSSID AND CHECKDATA = @CheckData", conn);
                cmd.Parameters.Add("PortalID", SqlDbType.Int).Value = PortalID;
                cmd.Parameters.Add("RSSID", SqlDbType.Int).Value = RSSID;
                cmd.Parameters.Add("CheckData", SqlDbType.NVarChar, 1000).Value = CheckData;

                ArticleID = (int)cmd.ExecuteScalar();
                cmd.Dispose();
            }

            return ArticleID;
        }


        /// <summary>
        /// Removes only the settings row. Category, custom field and article record rows for the
        /// feed are left in their own tables, and the article queries above stop returning those
        /// records because of their inner join.
        /// </summary>
        public static void DeleteRSSFeed(int RSSID)
        {
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                SqlCommand cmd = new SqlCommand("DELETE FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexNews_RSSFeedSettings WHERE RSSID = @RSSID", conn);
                cmd.Parameters.Add("RSSID", SqlDbType.Int).Value = RSSID;

                cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
        }


        /// <summary>
        /// Lists every feed in the portal, inactive ones included, newest RSSID first, in table
        /// "RSSItems". The XML columns are not selected, so this result has no custom field or
        /// category data.
        /// </summary>
        public static DataSet GetAllRSSFeedsInPortal(int PortalID)
        {
            DataSet dSet = new DataSet();
            string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();


            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("SELECT RSSID, PortalID, RSSURL, UserID, Active, PortalHomeDir, DownloadImages, LimitArticlesNumber, " +
                    "RSSType, SummaryLimit, UpdateICalEvents FROM " + ownerAndQualifier + "LanraVexNews_RSSFeedSettings WHERE PortalID = @PortalID ORDER BY RSSID DESC;", conn))
                {
                    cmd.Parameters.Add("PortalID", SqlDbType.Int).Value = PortalID;

                    using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
                    {
                        adapter.Fill(dSet, "RSSItems");
                    }
                    cmd.Dispose();
                }
            }

            return dSet;
        }


        /// <summary>
        /// Clears all of a feed's category rows under a table-level lock held for the statement.
        /// </summary>
        public static void DeleteRSSFeedCategories(int rssId)
        {
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("DELETE FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexNews_RSSFeedCategories WITH (TABLOCK) WHERE RSSID = @RSSID", conn))
                {
                    cmd.Parameters.Add("RSSID", SqlDbType.Int).Value = rssId;

                    cmd.ExecuteNonQuery();
                }
            }
        }


        /// <summary>
        /// Plain insert with no duplicate check, so calling it twice with the same pair stores two
        /// rows. Replacing a feed's categories therefore needs DeleteRSSFeedCategories first.
        /// </summary>
        public static void AddRSSFeedCategoriyItem(int rssId, int categoryId)
        {
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand cmd = new SqlCommand("INSERT INTO " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexNews_RSSFeedCategories (RSSID, CategoryID) " +
                    "VALUES(@RSSID, @CategoryID);", conn))
                {
                    cmd.Parameters.Add("RSSID", SqlDbType.Int).Value = rssId;
                    cmd.Parameters.Add("CategoryID", SqlDbType.Int).Value = categoryId;

                    cmd.ExecuteNonQuery();
                }
            }
        }


        /// <summary>
        /// Matches an existing mapping on RSSID, FieldsTemplateID, CustomFieldID and RSSField, so
        /// only ControlTypeID really changes on update, because RSSField is set to the value it was
        /// matched on. Giving an existing template and custom field a different RSSField inserts a
        /// second row instead of changing the first.
        /// </summary>
        public static void InsertUpdateRSSFeedCustomFeildItem(int rssID, int fieldsTemplateID, int customFieldID, int controlTypeID, string rssField)
        {
            string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // TABLOCK applies the table lock to the existence check only, not to the UPDATE or
                // INSERT that follows.
                SqlCommand cmd = new SqlCommand("IF EXISTS(SELECT RSSCustomFieldID FROM " + ownerAndQualifier + "LanraVexNews_RSSFeedCustomFields WITH (TABLOCK) WHERE RSSID = @RSSID AND FieldsTemplateID = @FieldsTemplateID AND CustomFieldID = @CustomFieldID AND RSSField = @RSSField) " +
                    "BEGIN UPDATE " + ownerAndQualifier + "LanraVexNews_RSSFeedCustomFields SET ControlTypeID = @ControlTypeID, RSSField = @RSSField WHERE RSSID = @RSSID AND FieldsTemplateID = @FieldsTemplateID AND CustomFieldID = @CustomFieldID AND RSSField = @RSSField; END ELSE BEGIN " +
                    "INSERT INTO " + ownerAndQualifier + "LanraVexNews_RSSFeedCustomFields(RSSID, FieldsTemplateID, CustomFieldID, ControlTypeID, RSSField) VALUES(@RSSID, @FieldsTemplateID, @CustomFieldID, @ControlTypeID, @RSSField); SELECT SCOPE_IDENTITY() END;", conn);
                cmd.Parameters.Add("RSSID", SqlDbType.Int).Value = rssID;
                cmd.Parameters.Add("FieldsTemplateID", SqlDbType.Int).Value = fieldsTemplateID;
                cmd.Parameters.Add("CustomFieldID", SqlDbType.Int).Value = customFieldID;
                cmd.Parameters.Add("ControlTypeID", SqlDbType.Int).Value = controlTypeID;
                cmd.Parameters.Add("RSSField", SqlDbType.NVarChar, 1000).Value = rssField;

                // The identity returned by the INSERT branch is discarded, and the UPDATE branch
                // returns no value.
                cmd.ExecuteScalar();
                cmd.Dispose();
            }
        }


        /// <summary>
        /// Removes every custom field mapping for the feed. InsertUpdateRSSFeedCustomFeildItem
        /// keeps mappings whose RSSField has changed, so this delete is what clears them.
        /// </summary>
        public static void DeleteRSSFeedCustomFeildItems(int RSSID)
        {
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                SqlCommand cmd = new SqlCommand("DELETE FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexNews_RSSFeedCustomFields WITH (TABLOCK) WHERE RSSID = @RSSID", conn);
                cmd.Parameters.Add("RSSID", SqlDbType.Int).Value = RSSID;

                cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
        }
    }
}
