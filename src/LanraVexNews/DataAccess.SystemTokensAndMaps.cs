/*
 * Reads and writes the module's token, calendar, map and comment-count tables through ad hoc SQL
 * built by prefixing each table name with the owner and qualifier string from
 * QuasaRiaConnectionManager. Each method opens its own connection and command inside using blocks
 * and passes row values as typed parameters, so no connection or state is shared between calls.
 * Read methods return either a DataSet filled into a named table or a single scalar. Only
 * SelectSystemTokenContent keeps data between calls, through the DotNetNuke cache. Some writers
 * catch every exception, either logging it or ignoring it, while the rest let SQL errors reach the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Globalization;

namespace EvriRen.Modules.LanraVexNews
{
    public static partial class DataAccess
    {
        /// <summary>
        /// Returns every row of the system tokens table, sorted by SystemTokenTitle, in a DataSet
        /// table named "SystemToken"; an empty table still yields a DataSet with that table and no
        /// rows.
        /// </summary>
        public static DataSet GetAllSystemTokens()
        {
            DataSet ds = new DataSet();
            using (SqlConnection myConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand myCommand = new SqlCommand("SELECT * FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnewsSystemTokens ORDER BY [SystemTokenTitle]", myConnection))
                {
                    using (SqlDataAdapter myDataAdapter = new SqlDataAdapter(myCommand))
                    {
                        myDataAdapter.Fill(ds, "SystemToken");
                    }
                }
            }
            return ds;
        }

        /// <summary>
        /// Looks up the content of a portal-specific token, matching both title and portal.
        /// ExecuteScalar returns the first column of the first row, and Convert.ToString turns both
        /// "no row" (null) and a NULL column (DBNull) into an empty string, so callers never
        /// receive null.
        /// </summary>
        public static string SelectTokenContent(string TokenTitle, int PortalID)
        {
            string TokenContent = "";
            using (SqlConnection myConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand myCommand = new SqlCommand("SELECT [TokenContent] FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnewsTokens WHERE [TokenTitle] = @TokenTitle AND [PortalID] = @PortalID", myConnection))
                {
                    // Title is sent as nvarchar(250); a longer value is cut to that size by the
                    // parameter rather than matched in full.
                    myCommand.Parameters.Add("@TokenTitle", SqlDbType.NVarChar, 250).Value = TokenTitle;
                    myCommand.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                    TokenContent = Convert.ToString(myCommand.ExecuteScalar());
                }
            }
            return TokenContent;
        }

        /// <summary>
        /// Returns a system token's content, which is not tied to a portal, using the DotNetNuke
        /// data cache under the key "SystemToken" plus the title. On a miss it reads the database
        /// and stores whatever it got, including an empty string when no row matches.
        /// </summary>
        public static string SelectSystemTokenContent(string TokenTitle)
        {
            string CacheKey = "SystemToken" + TokenTitle;
            string TokenContent = (string)DotNetNuke.Common.Utilities.DataCache.GetCache(CacheKey);
            // A cached empty string counts as a miss, so a token whose content is empty or missing
            // is queried again on every call instead of being served from the cache.
            if (string.IsNullOrEmpty(TokenContent))
            {
                using (SqlConnection myConnection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand myCommand = new SqlCommand("SELECT [SystemTokenContent] FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnewsSystemTokens WHERE [SystemTokenTitle] = @TokenTitle", myConnection))
                    {
                        myCommand.Parameters.Add("@TokenTitle", SqlDbType.NVarChar, 250).Value = TokenTitle;
                        TokenContent = Convert.ToString(myCommand.ExecuteScalar());
                    }
                }
                // The value is cached only after the query succeeds; if the query throws, nothing
                // is stored.
                edsCacheManager.SetCache(CacheKey, TokenContent);
            }
            return TokenContent;
        }

        /// <summary>
        /// Fills the rows of the system tokens table whose EntryID matches into a "SystemToken"
        /// table, giving zero rows or one row per matching entry.
        /// </summary>
        public static DataSet SelectSystemTokenContentByEntryID(int EntryID)
        {
            DataSet ds = new DataSet();
            using (SqlConnection myConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand myCommand = new SqlCommand("SELECT * FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnewsSystemTokens WHERE [EntryID] = @EntryID", myConnection))
                {
                    myCommand.Parameters.Add("@EntryID", SqlDbType.Int).Value = EntryID;
                    using (SqlDataAdapter myDataAdapter = new SqlDataAdapter(myCommand))
                    {
                        myDataAdapter.Fill(ds, "SystemToken");
                    }
                }
            }
            return ds;
        }

        /// <summary>
        /// Deletes the portal token row whose EntryID equals TokenID. A missing id affects no rows
        /// and raises no error.
        /// </summary>
        public static void DeleteToken(int TokenID)
        {
            using (SqlConnection myConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand myCommand = new SqlCommand("DELETE FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnewsTokens WHERE [EntryID] = @EntryID", myConnection))
                {
                    myCommand.Parameters.Add("@EntryID", SqlDbType.Int).Value = TokenID;
                    myCommand.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Overwrites the title and content of the portal token identified by EntryID; no row is
        /// inserted when the id does not exist.
        /// </summary>
        public static void UpdateToken(int TokenID, string TokenTitle, string TokenContent)
        {
            // A SqlParameter whose Value is null is treated as not supplied and makes the command
            // fail, so null content is stored as an empty string.
            if (TokenContent == null) { TokenContent = ""; }
            using (SqlConnection myConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand myCommand = new SqlCommand("UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnewsTokens SET [TokenTitle]=@TokenTitle, [TokenContent]=@TokenContent WHERE [EntryID] = @EntryID", myConnection))
                {
                    myCommand.Parameters.Add("@EntryID", SqlDbType.Int).Value = TokenID;
                    myCommand.Parameters.Add("@TokenTitle", SqlDbType.NVarChar, 250).Value = TokenTitle;
                    // Content is sized nvarchar(4000); anything longer is truncated to that length
                    // by the parameter.
                    myCommand.Parameters.Add("@TokenContent", SqlDbType.NVarChar, 4000).Value = TokenContent;
                    myCommand.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Clears the AllowRotatorIntegration flag on a single article. Any exception, including a
        /// connection failure, is caught and dropped, so the caller cannot tell whether the update
        /// happened.
        /// </summary>
        public static void UpdateRotatorIntegration(int ArticleID)
        {
            try
            {
                using (SqlConnection myConnection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand myCommand = new SqlCommand("UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnewsArticles SET [AllowRotatorIntegration]=0 WHERE [EntryID] = @ArticleID", myConnection))
                    {
                        myCommand.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
                        myCommand.ExecuteNonQuery();
                    }
                }
            }
            catch
            { 
            }
        }

        /// <summary>
        /// Builds the calendar feed for a portal by joining calendar instances to their articles.
        /// Only articles with AllowCalendarDisplay = 1 in the given portal are included, ordered by
        /// EventStartTime, and the result goes into the table name used in both Fill calls.
        /// </summary>
        public static DataSet GetCalendarInstances(int PortalID)
        {
            DataSet ds = new DataSet();
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            try
            {
                using (SqlConnection myConnection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The first attempt also returns CalendarInstanceID and keeps only instances
                    // that start no earlier than one month before the current server time.
                    // Example: run on the 15th of a month, it keeps events starting on or after
                    // the 15th of the previous month.
                    using (SqlCommand myCommand = new SqlCommand("SELECT " + owner + "LanraVexnewsArticles.*, " + owner + "LanraVexnewsArticleCalendarInstances.[CalendarInstanceID]," + owner + "LanraVexnewsArticleCalendarInstances.[EventStartTime]," + owner + "LanraVexnewsArticleCalendarInstances.[EventEndTime] FROM (" + owner + "LanraVexnewsArticleCalendarInstances INNER JOIN " + owner + "LanraVexnewsArticles ON " + owner + "LanraVexnewsArticles.[EntryID]=" + owner + "LanraVexnewsArticleCalendarInstances.[EntryID]) WHERE (" + owner + "LanraVexnewsArticleCalendarInstances.[EventStartTime] >= DATEADD(month, -1, CURRENT_TIMESTAMP)) AND (" + owner + "LanraVexnewsArticles.[AllowCalendarDisplay] = 1) AND (" + owner + "LanraVexnewsArticles.[PortalID] = @PortalID) ORDER BY " + owner + "LanraVexnewsArticleCalendarInstances.[EventStartTime]", myConnection))
                    {
                        myCommand.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                        using (SqlDataAdapter myDataAdapter = new SqlDataAdapter(myCommand))
                        {
                            myDataAdapter.Fill(ds, "i_e2moduleID_e2t27_");
                        }
                    }
                }
            }
            catch
            {
                // When the first query throws for any reason, this second query runs instead. It
                // has no CalendarInstanceID column and no one-month date limit, so every past
                // instance is returned as well. Callers must cope with either column set.
                using (SqlConnection myConnection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand myCommand = new SqlCommand("SELECT " + owner + "LanraVexnewsArticles.*, " + owner + "LanraVexnewsArticleCalendarInstances.[EventStartTime]," + owner + "LanraVexnewsArticleCalendarInstances.[EventEndTime] FROM (" + owner + "LanraVexnewsArticleCalendarInstances INNER JOIN " + owner + "LanraVexnewsArticles ON " + owner + "LanraVexnewsArticles.[EntryID]=" + owner + "LanraVexnewsArticleCalendarInstances.[EntryID]) WHERE (" + owner + "LanraVexnewsArticles.[AllowCalendarDisplay] = 1) AND (" + owner + "LanraVexnewsArticles.[PortalID] = @PortalID) ORDER BY " + owner + "LanraVexnewsArticleCalendarInstances.[EventStartTime]", myConnection))
                    {
                        myCommand.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                        using (SqlDataAdapter myDataAdapter = new SqlDataAdapter(myCommand))
                        {
                            myDataAdapter.Fill(ds, "i_e2moduleID_e2t27_");
                        }
                    }
                }
            }
            return ds;
        }

        /// <summary>
        /// Updates the per-portal maps settings row with the user-location flag and the API key; a
        /// portal with no row is left unchanged.
        /// </summary>
        public static void UpdateGooglemapsSettings(int PortalID, string GoogleAPIKey, bool MapsUserLocationRequest)
        {
            using (SqlConnection myConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand myCommand = new SqlCommand("UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnewsGeneral SET [MapsUserLocationRequest] = @MapsUserLocationRequest, [MapsApiKey] = @GoogleAPIKey WHERE [PortalID] = @PortalID", myConnection))
                {
                    myCommand.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                    myCommand.Parameters.Add("@MapsUserLocationRequest", SqlDbType.Bit).Value = MapsUserLocationRequest;
                    // An empty or null key is stored as database NULL rather than as an empty
                    // string.
                    if (string.IsNullOrEmpty(GoogleAPIKey))
                    {
                        myCommand.Parameters.Add("@GoogleAPIKey", SqlDbType.NVarChar, 300).Value = DBNull.Value;
                    }
                    else
                    {
                        myCommand.Parameters.Add("@GoogleAPIKey", SqlDbType.NVarChar, 300).Value = GoogleAPIKey;
                    }
                    myCommand.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Upserts the single map record for an article in one SQL batch and returns that record's
        /// EntryID. If no row has this ArticleID, it inserts one with creation and modification
        /// stamps from CURRENT_TIMESTAMP and returns SCOPE_IDENTITY cast to int. Otherwise it
        /// updates every row with that ArticleID and then selects their EntryID.
        /// </summary>
        public static int InsertUpdateGoogleMapData(int PortalID, int UserID, int ArticleID, int Global, string Latitude, string Longitude, string MapType, int MapZoom, string Scrollwheel, int MapWidth, int MapHeight, string PointData, string FullToken)
        {
            int MapID = 0;
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection myConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                // The existence check and the insert are separate statements in one batch.
                // ExecuteScalar reads only the first column of the first result row, so if several
                // rows share the ArticleID, only one id is returned.
                using (SqlCommand myCommand = new SqlCommand("IF NOT EXISTS (SELECT [EntryID] FROM " + owner + "LanraVexnewsArticleGoogleMaps WHERE [ArticleID] = @ArticleID) BEGIN INSERT INTO " + owner + "LanraVexnewsArticleGoogleMaps ([MapData], [FullToken], [PortalID], [CreatedByUserID], [LastModifiedByUserID], [ArticleID], [Global], [Latitude], [Longitude], [MapType], [MapZoom], [Scrollwheel], [CreatedDate], [LastModifiedDate], [MapWidth], [MapHeight]) VALUES (@PointData, @FullToken, @PortalID, @UserID, @UserID, @ArticleID, @Global, @Latitude, @Longitude, @MapType, @MapZoom, @Scrollwheel, CURRENT_TIMESTAMP, CURRENT_TIMESTAMP, @MapWidth, @MapHeight) SELECT CAST(SCOPE_IDENTITY() AS int); END ELSE BEGIN UPDATE " + owner + "LanraVexnewsArticleGoogleMaps SET [Global]=@Global, [Latitude]=@Latitude, [Longitude]=@Longitude, [LastModifiedDate]=CURRENT_TIMESTAMP, [MapType]=@MapType, [MapData]=@PointData, [FullToken]=@FullToken, [LastModifiedByUserId]=@UserID, [ArticleID]=@ArticleID, [MapZoom] = @MapZoom, [Scrollwheel] = @Scrollwheel, [MapWidth] = @MapWidth, [MapHeight] = @MapHeight WHERE [ArticleID]=@ArticleID; SELECT [EntryID] FROM " + owner + "LanraVexnewsArticleGoogleMaps WHERE [ArticleID]=@ArticleID; END ", myConnection))
                {
                    myCommand.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                    myCommand.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;
                    myCommand.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
                    // Global arrives as an int but is sent as a bit parameter.
                    myCommand.Parameters.Add("@Global", SqlDbType.Bit).Value = Global;
                    myCommand.Parameters.Add("@Latitude", SqlDbType.NVarChar, 50).Value = Latitude;
                    myCommand.Parameters.Add("@Longitude", SqlDbType.NVarChar, 50).Value = Longitude;
                    myCommand.Parameters.Add("@MapType", SqlDbType.NVarChar, 20).Value = MapType;
                    myCommand.Parameters.Add("@MapZoom", SqlDbType.Int).Value = MapZoom;
                    myCommand.Parameters.Add("@Scrollwheel", SqlDbType.NVarChar, 10).Value = Scrollwheel;
                    myCommand.Parameters.Add("@MapWidth", SqlDbType.Int).Value = MapWidth;
                    myCommand.Parameters.Add("@MapHeight", SqlDbType.Int).Value = MapHeight;
                    // A size of -1 declares nvarchar(max), so point data and the full token are
                    // not truncated.
                    myCommand.Parameters.Add("@PointData", SqlDbType.NVarChar, -1).Value = PointData;
                    myCommand.Parameters.Add("@FullToken", SqlDbType.NVarChar, -1).Value = FullToken;
                    // The direct (int) cast expects a non-null int from either branch; the
                    // SCOPE_IDENTITY cast in the insert branch makes that branch return int.
                    MapID = (int)myCommand.ExecuteScalar();
                }
            }
            return MapID;
        }

        /// <summary>
        /// Removes an article's map in one batch: it first sets the article's AllowMaps flag to 0,
        /// then deletes all of its map rows. Both statements run in the same command, with no
        /// explicit transaction.
        /// </summary>
        public static void DeleteArticleGoogleMap(int ArticleID)
        {
            try
            {
                string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                using (SqlConnection myConnection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand myCommand = new SqlCommand("UPDATE " + owner + "LanraVexnewsArticles SET [AllowMaps] = 0 WHERE [EntryID] = @ArticleID DELETE FROM " + owner + "LanraVexnewsArticleGoogleMaps WHERE [ArticleID] = @ArticleID", myConnection))
                    {
                        myCommand.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
                        myCommand.ExecuteNonQuery();
                    }
                }
            }
            catch(Exception exc)
            {
                // Failures are logged under the label "DELETE ARTICLE COORDINATES" with the
                // current portal's settings and are not rethrown, so the caller continues as if
                // the delete succeeded.
                LogException(exc, "DELETE ARTICLE COORDINATES", 1, DotNetNuke.Entities.Portals.PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Returns an article's non-global map rows that have a FullToken, newest EntryID first, in
        /// a DataSet table named "Maps".
        /// </summary>
        public static DataSet SelectArticleGoogleMap(int ArticleID)
        {
            DataSet ds = new DataSet();
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection myConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand myCommand = new SqlCommand("SELECT * FROM " + owner + "LanraVexnewsArticleGoogleMaps WHERE " + owner + "LanraVexnewsArticleGoogleMaps.[ArticleID] = @ArticleID AND " + owner + "LanraVexnewsArticleGoogleMaps.[Global] = 0 AND " + owner + "LanraVexnewsArticleGoogleMaps.[FullToken] IS NOT NULL ORDER BY [EntryID] DESC", myConnection))
                {
                    myCommand.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
                    using (SqlDataAdapter myDataAdapter = new SqlDataAdapter(myCommand))
                    {
                        myDataAdapter.Fill(ds, "Maps");
                    }
                }
            }
            return ds;
        }

        /// <summary>
        /// Applies the same filter and ordering as SelectArticleGoogleMap and also fills a "Maps"
        /// table. Because it selects only that table's columns from a single table, the column set
        /// is the same.
        /// </summary>
        public static DataSet SelectAllArticleGoogleMapData(int ArticleID)
        {
            DataSet ds = new DataSet();
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection myConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand myCommand = new SqlCommand("SELECT " + owner + "LanraVexnewsArticleGoogleMaps.* FROM " + owner + "LanraVexnewsArticleGoogleMaps WHERE " + owner + "LanraVexnewsArticleGoogleMaps.[ArticleID] = @ArticleID AND " + owner + "LanraVexnewsArticleGoogleMaps.[Global] = 0 AND " + owner + "LanraVexnewsArticleGoogleMaps.[FullToken] IS NOT NULL ORDER BY [EntryID] DESC", myConnection))
                {
                    myCommand.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
                    using (SqlDataAdapter myDataAdapter = new SqlDataAdapter(myCommand))
                    {
                        myDataAdapter.Fill(ds, "Maps");
                    }
                }
            }
            return ds;
        }

        /// <summary>
        /// Returns MapData from the newest qualifying map row of the article (highest EntryID,
        /// non-global, FullToken present), or an empty string when there is no such row or MapData
        /// is NULL.
        /// </summary>
        public static string SelectArticleGoogleMapPointData(int ArticleID)
        {
            string PointData = string.Empty;
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection myConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand myCommand = new SqlCommand("SELECT [MapData] FROM " + owner + "LanraVexnewsArticleGoogleMaps WHERE [ArticleID] = @ArticleID AND [Global] = 0 AND [FullToken] IS NOT NULL ORDER BY [EntryID] DESC", myConnection))
                {
                    myCommand.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
                    PointData = Convert.ToString(myCommand.ExecuteScalar());
                }
            }
            return PointData;
        }

        /// <summary>
        /// Uses the same newest-row rule to return the FullToken. Because the filter excludes NULL
        /// tokens, an empty result means no qualifying row was found.
        /// </summary>
        public static string SelectArticleGoogleMapFullToken(int ArticleID)
        {
            string FullToken;
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection myConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand myCommand = new SqlCommand("SELECT [FullToken] FROM " + owner + "LanraVexnewsArticleGoogleMaps WHERE [ArticleID] = @ArticleID AND [Global] = 0 AND [FullToken] IS NOT NULL ORDER BY [EntryID] DESC", myConnection))
                {
                    myCommand.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
                    FullToken = Convert.ToString(myCommand.ExecuteScalar());
                }
            }
            return FullToken;
        }

        /// <summary>
        /// Counts comments whose portal equals the portal of their article, optionally filtered by
        /// approval state, by category and by one portal or a list of portals.
        /// </summary>
        public static int SelectTotalNumberOfComments(int portalId, string portalIds, int maximumRows, int startRowIndex, int categoryId, int approved)
        {
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            int CommentsCount = 0;
            string SE = "";
            // approved maps to a filter as follows: 1 adds Approved = 0, 2 adds Approved = 1, and
            // -1 or any other value adds no approval condition.
            if (approved != -1)
            {
                if (approved == 1)
                {
                    SE = "AND " + owner + "LanraVexnewsArticleComments.[Approved] = 0";
                }
                else if (approved == 2)
                {
                    SE = "AND " + owner + "LanraVexnewsArticleComments.[Approved] = 1";
                }
            }
            // portalIds is inlined into an IN list rather than sent as a parameter, so each
            // comma-separated part is trimmed and parsed, and only parts that parse as int are
            // kept, rewritten with invariant culture. Example: "3, x,5" becomes "3,5".
            string safePortalIds = string.Empty;
            if (!string.IsNullOrEmpty(portalIds))
            {
                List<string> validPortalIds = new List<string>();
                foreach (string portalIdPart in portalIds.Split(','))
                {
                    int parsedPortalId;
                    if (int.TryParse(portalIdPart.Trim(), out parsedPortalId))
                    {
                        validPortalIds.Add(parsedPortalId.ToString(CultureInfo.InvariantCulture));
                    }
                }
                // If no part parses, the list becomes IN(NULL), which matches no rows, so the
                // count is 0.
                safePortalIds = validPortalIds.Count > 0 ? string.Join(",", validPortalIds) : "NULL";
            }
            using (SqlConnection myConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                // A categoryId of -1 means no category filter. Any other value limits the count to
                // articles listed under that category in the article-categories table.
                using (SqlCommand myCommand = new SqlCommand("SELECT COUNT(*) FROM " + owner + "LanraVexnewsArticleComments INNER JOIN " + owner + "LanraVexnewsArticles ON " + owner + "LanraVexnewsArticleComments.[ArticleID]=" + owner + "LanraVexnewsArticles.[EntryID] WHERE " + owner + "LanraVexnewsArticles.[PortalID]=" + owner + "LanraVexnewsArticleComments.[PortalID] " + ((categoryId != -1) ? "AND " + owner + "LanraVexnewsArticles.[EntryID] IN (SELECT [ArticleID] FROM " + owner + "LanraVexnewsArticleCategories WHERE " + owner + "LanraVexnewsArticleCategories.[CategoryID] = @CategoryID)" : "") + " " + SE + " " + ((categoryId != -1) ? "AND " + owner + "LanraVexnewsArticles.[EntryID] IN (SELECT [ArticleID] FROM " + owner + "LanraVexnewsArticleCategories WHERE " + owner + "LanraVexnewsArticleCategories.[CategoryID] = @CategoryID)" : "") + " " + ((string.IsNullOrEmpty(portalIds)) ? "AND " + owner + "LanraVexnewsArticleComments.[PortalID] = @PortalID" : "AND " + owner + "LanraVexnewsArticleComments.[PortalID] IN(" + safePortalIds + ")"), myConnection))
                {
                    myCommand.Parameters.Add("@CategoryID", SqlDbType.Int).Value = categoryId;
                    // @PortalID is added only when no portal list was given, which is the only
                    // case in which the SQL text references it.
                    if (string.IsNullOrEmpty(portalIds))
                    {
                        myCommand.Parameters.Add("@PortalID", SqlDbType.Int).Value = portalId;
                    }
                    // COUNT(*) returns an int, so the direct cast matches the scalar's type.
                    CommentsCount = (int)myCommand.ExecuteScalar();
                }
            }
            return CommentsCount;
        }

        /// <summary>
        /// Counts approved comments (Approved = 1) on articles in one category, requiring only that
        /// each comment's portal equals its article's portal, so comments from every portal are
        /// included.
        /// </summary>
        public static int SelectTotalNumberOfCommentsByCategoryID(int CategoryID, int maximumRows, int startRowIndex)
        {
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            int EntriesCount = 0;
            using (SqlConnection myConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand myCommand = new SqlCommand("SELECT COUNT(*) FROM " + owner + "LanraVexnewsArticleComments INNER JOIN " + owner + "LanraVexnewsArticles ON " + owner + "LanraVexnewsArticleComments.[ArticleID]=" + owner + "LanraVexnewsArticles.[EntryID] WHERE " + owner + "LanraVexnewsArticles.[PortalID]=" + owner + "LanraVexnewsArticleComments.[PortalID] AND " + owner + "LanraVexnewsArticles.[EntryID] IN (SELECT [ArticleID] FROM " + owner + "LanraVexnewsArticleCategories WHERE " + owner + "LanraVexnewsArticleCategories.[CategoryID] = @CategoryID) AND " + owner + "LanraVexnewsArticleComments.[Approved] = 1", myConnection))
                {
                    myCommand.Parameters.Add("@CategoryID", SqlDbType.Int).Value = CategoryID;
                    EntriesCount = (int)myCommand.ExecuteScalar();
                }
            }
            return EntriesCount;
        }
    }
}
