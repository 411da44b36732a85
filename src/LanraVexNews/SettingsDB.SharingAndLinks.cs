/*
 * Reads and writes portal-sharing rows, lists the news module instances on a portal, and reads
 * category link and redirect rows and SEO URL character replacements. Every method that queries
 * the database opens its own connection through QuasaRiaConnectionManager.GetDBConnection. It
 * prefixes each table name with the owner and qualifier string, binds ids as int parameters, and
 * copies the rows into a list, a dictionary or a single object. The write methods store a
 * comma-joined list of portal ids as text in OwnerID, and an empty list turns the write into a
 * delete. Some methods catch exceptions, log them through DataAccess.LogException and return
 * whatever they hold, while the others let exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Data;
using System.Data.SqlClient;
using System.Web.UI.WebControls;

using DotNetNuke.Entities.Portals;

using EvriRen.Modules.LanraVexNews.Common.Settings;

namespace EvriRen.Modules.LanraVexNews
{
    public static partial class SettingsDB
    {
        //***********  PortalSharing  ***********

        public static void InsertPortalSharing(int PortalID, List<int> SharingPortalList)
        {
            // The sharing portal ids are joined with a comma separator, for example [3, 7] gives
            // "3,7", and this text is what the batch below writes into OwnerID.
            string PortalListStr = StringHelpers.ToString(SharingPortalList, ',');
            // An empty joined string means there is nothing to share, so the existing sharing rows
            // for the portal are removed instead and no insert or update runs.
            if (string.IsNullOrEmpty(PortalListStr)) { DeletePortalSharing(PortalID); return; }
            // The owner and qualifier prefix is placed in front of every table name in the batch,
            // so a single value covers all the statements.
            string owner_Qualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            // Failures while opening the connection or running the batch are logged with the
            // current portal settings and swallowed, so the caller gets no error back.
            try
            {
                using (var conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The batch runs as a single command whose IF/ELSE branches test @@ROWCOUNT
                    // after the first SELECT: a count of 0 leads to the INSERT, 1 leads to the
                    // UPDATE, and any other count leads to the DELETE, which is followed by an
                    // INSERT only when the DELETE affected rows.
                    var mySqlCommand =
                        new SqlCommand("BEGIN SELECT OwnerID FROM " + owner_Qualifier + "QuasaRia_PortalSharing WHERE OwnerID is NULL; "
                        + "IF @@ROWCOUNT = 0 INSERT INTO " + owner_Qualifier + "QuasaRia_PortalSharing (OwnerID) VALUES ('" + PortalListStr + "'); "
                        + "ELSE IF @@ROWCOUNT = 1 UPDATE " + owner_Qualifier + "QuasaRia_PortalSharing SET OwnerID='" + PortalListStr + "' WHERE OwnerID is NULL; "
                        + "ELSE DELETE FROM " + owner_Qualifier + "QuasaRia_PortalSharing WHERE OwnerID is NULL AND OwnerID<>'" + PortalListStr + "'; "
                        + "IF @@ROWCOUNT > 0 INSERT INTO " + owner_Qualifier + "QuasaRia_PortalSharing (OwnerID) VALUES ('" + PortalListStr + "'); "
                        + "END;"
                        , conn);
                    try
                    {
                        mySqlCommand.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                        // ExecuteNonQuery sends the whole multi-statement batch in one round trip,
                        // and the finally block below disposes the command even if the batch
                        // fails.
                        mySqlCommand.ExecuteNonQuery();
                    }
                    finally { if (mySqlCommand != null) mySqlCommand.Dispose(); }
                }
            }
            catch (Exception e) { DataAccess.LogException(e, "InsertPortalSharing()", 1, PortalController.GetCurrentPortalSettings()); }
            return;
        }

        /// <summary>
        /// Looks up the portal-sharing rows from the sharing side: it matches SharingPortalID
        /// against the given portal and returns their OwnerID values, which is the reverse of
        /// GetPortalSharingIDs. There is no try/catch here, so database errors reach the caller.
        /// </summary>
        public static List<int> GetPortalsWhereSharingIsEnabled(int PortalID)
        {
            string owner_Qualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            List<int> PortalIDs = new List<int>();
            using (var conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                var mySqlCommand =
                    new SqlCommand("SELECT OwnerID FROM " + owner_Qualifier + "QuasaRia_PortalSharing WHERE SharingPortalID=@PortalID"
                    + " AND OwnerID is not null;", conn);
                try
                {
                    mySqlCommand.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                    // SingleResult tells the provider that only one result set is expected from
                    // the command.
                    SqlDataReader dr = mySqlCommand.ExecuteReader(CommandBehavior.SingleResult);
                    try
                    {
                        // Each OwnerID is converted with Convert.ToInt32, and when the query
                        // returns no rows the method returns an empty list, not null.
                        if (dr.HasRows) while (dr.Read()) { PortalIDs.Add(Convert.ToInt32(dr["OwnerID"]));}
                    }
                    finally { if (dr != null)   ((IDisposable)dr).Dispose(); }
                }
                finally { if (mySqlCommand != null)   mySqlCommand.Dispose(); }
            }
            return PortalIDs;
        }

        /// <summary>
        /// Returns the SharingPortalID values of every row owned by the given portal, skipping rows
        /// with a null SharingPortalID. Errors propagate to the caller.
        /// </summary>
        public static List<int> GetPortalSharingIDs(int PortalID)
        {
            string owner_Qualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            List<int> PortalIDs = new List<int>();
            using (var conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                var mySqlCommand =
                    new SqlCommand("SELECT SharingPortalID FROM " + owner_Qualifier + "QuasaRia_PortalSharing WHERE OwnerID=@PortalID"
                    + " AND SharingPortalID is not null;", conn);
                try
                {
                    mySqlCommand.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                    SqlDataReader dr = mySqlCommand.ExecuteReader(CommandBehavior.SingleResult);
                    try
                    {
                        // The HasRows check means a portal with no sharing rows yields an empty
                        // list.
                        if (dr.HasRows) while (dr.Read()) { PortalIDs.Add(Convert.ToInt32(dr["SharingPortalID"])); }
                    }
                    finally { if (dr != null) ((IDisposable)dr).Dispose(); }
                }
                finally { if (mySqlCommand != null) mySqlCommand.Dispose(); }
            }
            return PortalIDs;
        }

        //***********  PortalSharing Module Settings  ***********

        public static void DeletePortalSharingModuleSettings(int ModuleID)
        {
            // Removes every portal-sharing row tied to the module id, whatever its OwnerID. The
            // connection and the command are both disposed by using blocks, and exceptions are not
            // caught.
            using (var conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (var com = new SqlCommand("DELETE FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "QuasaRia_PortalSharing WHERE ModuleId=@ModuleId", conn))
                {
                    com.Parameters.Add("@ModuleId", SqlDbType.Int).Value = ModuleID;
                    com.ExecuteNonQuery();
                }
            }
            return;
        }

        public static void InsertUpdatePortalSharingModuleSettings(int PortalID, int ModuleID, List<int> SharingPortalList)
        {
            string PortalListStr = StringHelpers.ToString(SharingPortalList, ',');
            // An empty list clears the module's sharing rows through
            // DeletePortalSharingModuleSettings and returns early.
            if (string.IsNullOrEmpty(PortalListStr)) { DeletePortalSharingModuleSettings(ModuleID); return; }
            string owner_Qualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            try
            {
                using (var conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    var mySqlCommand =
                        new SqlCommand("BEGIN SELECT OwnerID FROM " + owner_Qualifier + "QuasaRia_PortalSharing WHERE ModuleId=@ModuleId; "
                        + "IF @@ROWCOUNT = 0 INSERT INTO " + owner_Qualifier + "QuasaRia_PortalSharing (OwnerID, ModuleId) VALUES ('" + PortalListStr + "',@ModuleId); "
                        + "ELSE IF @@ROWCOUNT = 1 UPDATE " + owner_Qualifier + "QuasaRia_PortalSharing SET OwnerID='" + PortalListStr + "' WHERE ModuleId=@ModuleId; "
                        + "ELSE DELETE FROM " + owner_Qualifier + "QuasaRia_PortalSharing WHERE ModuleId=@ModuleId AND OwnerID<>'" + PortalListStr + "'; "
                        + "IF @@ROWCOUNT > 0 INSERT INTO " + owner_Qualifier + "QuasaRia_PortalSharing (OwnerID, ModuleId) VALUES ('" + PortalListStr + "',@ModuleId); "
                        + "END;", conn);
                    try
                    {
                        mySqlCommand.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                        // @ModuleId is used by the SELECT, INSERT, UPDATE and DELETE statements of
                        // the batch, so it must be bound before execution.
                        mySqlCommand.Parameters.Add("@ModuleId", SqlDbType.Int).Value = ModuleID;
                        mySqlCommand.ExecuteNonQuery();
                    }
                    finally
                    {
                         if (mySqlCommand != null)  mySqlCommand.Dispose();
                    }
                }
            }
            catch (Exception e) { DataAccess.LogException(e, "InsertUpdatePortalSharingModuleSettings()", 1, PortalController.GetCurrentPortalSettings()); }
            return;
        }

        //***********  PortalSharing NEWS *************

        public static List<WhereToOpenInfo> GetNewsInstances(int portalId)
        {
            // Passes null as the sharing list and delegates to the overload below.
            return GetNewsInstances(portalId, null);
        }

        /// <summary>
        /// Lists the LanraVexNews module instances placed on tabs of a portal, with module id, tab
        /// id, module title and culture name, in ModuleOrder order. When a sharing list is given,
        /// the result is narrowed to modules whose portal-sharing row matches that list.
        /// </summary>
        public static List<WhereToOpenInfo> GetNewsInstances(int portalId, List<int> sharingPortalList)
        {
            string PortalListStr = StringHelpers.ToString(sharingPortalList, ',');

            List<WhereToOpenInfo> moduleInstances = new List<WhereToOpenInfo>();

            string owner_Qualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            try
            {
                using (SqlConnection myConnection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // Modules are joined to TabModules and to ModuleDefinitions filtered to
                    // DefinitionName 'LanraVexNews'. Locales is left-joined, so a module with no
                    // matching culture still appears. The sharing joins and the filter are added
                    // only when PortalListStr is non-empty.
                    SqlCommand mySqlCommand = new SqlCommand(
                        "SELECT m.ModuleID, p.TabID, p.ModuleTitle, l.CultureName "
                        + "FROM " + owner_Qualifier + "Modules m "
                        + "inner join " + owner_Qualifier + "TabModules p on p.ModuleID=m.ModuleID "
                        + "inner join " + owner_Qualifier + "ModuleDefinitions d on (m.ModuleDefID=d.ModuleDefID and DefinitionName='LanraVexNews') "
                        + (string.IsNullOrEmpty(PortalListStr) ? "" : "left outer join " + owner_Qualifier + "QuasaRia_PortalSharing s on s.ModuleId=m.ModuleId "
                        + "left join " + owner_Qualifier + "Portals P on P.PortalId=m.PortalID ")
                        + "LEFT OUTER JOIN " + owner_Qualifier + "Locales l on l.LanguageID=m.CultureCode WHERE m.PortalID=@PortalId "
                        + (string.IsNullOrEmpty(PortalListStr) ? "" : "and (s.[OwnerID] = '" + PortalListStr + "' or (((len(s.[OwnerID])-len(replace(s.[OwnerID],',',''))+1)="
                        + sharingPortalList.Count + ") and ',' + s.[OwnerID] + ',' like '%,'+cast(P.[PortalID] as varchar(20))+',%'))")
                        + " ORDER BY m.ModuleOrder;", myConnection);
                    try
                    {

                        mySqlCommand.Parameters.Add("@PortalID", SqlDbType.Int).Value = portalId;
                        SqlDataReader myReader = mySqlCommand.ExecuteReader(CommandBehavior.SingleResult);
                        try
                        {
                            // ModuleId and TabId are cast straight to int, while a NULL
                            // CultureName from the outer join becomes an empty string through
                            // DBNull.ToString.
                            if (myReader.HasRows) while (myReader.Read()) moduleInstances.Add(new WhereToOpenInfo((int)myReader["ModuleId"], myReader["ModuleTitle"].ToString(), (int)myReader["TabId"], myReader["CultureName"].ToString()));
                        }
                        finally { if (myReader != null) ((IDisposable)myReader).Dispose(); }
                    }
                    finally { if (mySqlCommand != null) mySqlCommand.Dispose(); }
                }
            }
            catch
            {
                // This retry path runs after any exception in the first attempt. Its connection is
                // not in a using block, so the finally at the end disposes it, and exceptions
                // thrown here are not caught.
                SqlConnection myConnection = QuasaRiaConnectionManager.GetDBConnection();
                try
                {
                    // The query matches the first attempt except that TabModules is also joined on
                    // p.TabID=m.TabID.
                    SqlCommand mySqlCommand = new SqlCommand(
                        "SELECT m.ModuleID, p.TabID, p.ModuleTitle, l.CultureName "
                        + "FROM " + owner_Qualifier + "Modules m "
                        + "inner join " + owner_Qualifier + "TabModules p on p.TabID=m.TabID and p.ModuleID=m.ModuleID "
                        + "inner join " + owner_Qualifier + "ModuleDefinitions d on (m.ModuleDefID=d.ModuleDefID and DefinitionName='LanraVexNews') "
                        + (string.IsNullOrEmpty(PortalListStr) ? "" : "left outer join " + owner_Qualifier + "QuasaRia_PortalSharing s on s.ModuleId=m.ModuleId "
                        + "left join " + owner_Qualifier + "Portals P on P.PortalId=m.PortalID ")
                        + "LEFT OUTER JOIN " + owner_Qualifier + "Locales l on l.LanguageID=m.CultureCode WHERE m.PortalID=@PortalId "
                        + (string.IsNullOrEmpty(PortalListStr) ? "" : "and (s.[OwnerID] = '" + PortalListStr + "' or (((len(s.[OwnerID])-len(replace(s.[OwnerID],',',''))+1)="
                        + sharingPortalList.Count + ") and ',' + s.[OwnerID] + ',' like '%,'+cast(P.[PortalID] as varchar(20))+',%'))")
                        + " ORDER BY m.ModuleOrder;", myConnection);
                    try
                    {
                        mySqlCommand.Parameters.Add("@PortalID", SqlDbType.Int).Value = portalId;
                        SqlDataReader myReader = mySqlCommand.ExecuteReader(CommandBehavior.SingleResult);
                        try
                        {
                            if (myReader.HasRows) while (myReader.Read()) moduleInstances.Add(new WhereToOpenInfo((int)myReader["ModuleId"], myReader["ModuleTitle"].ToString(), (int)myReader["TabId"], myReader["CultureName"].ToString()));
                        }
                        finally { if (myReader != null) ((IDisposable)myReader).Dispose(); }
                    }
                    finally { if (mySqlCommand != null) mySqlCommand.Dispose(); }
                }
                finally { if (myConnection != null) myConnection.Dispose(); }
            }
            return moduleInstances;
        }

        /// <summary>
        /// Reads the category links whose AssociatedModuleId is the given module. Each row gives a
        /// category id and the news module and tab it points to.
        /// </summary>
        public static List<NewsCategoryLink> GetNewsCategoryLinks(int moduleId)
        {
            List<NewsCategoryLink> newsPermittedPortals = new List<NewsCategoryLink>();

            using (var conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (var com = new SqlCommand("SELECT CategoryId, NewsModuleId, NewsModuleTabId FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "QuasaRia_Category_Module_Link WHERE AssociatedModuleId=@ModuleId", conn))
                {
                    com.Parameters.Add("@ModuleID", SqlDbType.Int).Value = moduleId;

                    // The reader is disposed by the using block, and a module with no links yields
                    // an empty list. Exceptions reach the caller.
                    using (var dr = com.ExecuteReader(CommandBehavior.SingleResult))
                        if (dr.HasRows)
                            while (dr.Read()) newsPermittedPortals.Add(new NewsCategoryLink() { CategoryId = (int)dr["CategoryId"], NewsModuleId = (int)dr["NewsModuleId"], NewsModuleTabId = (int)dr["NewsModuleTabId"] });
                }
            }

            return newsPermittedPortals;
        }

        /// <summary>
        /// Portal-wide variant of GetNewsCategoryLinks that selects link rows by AssociatedPortalID
        /// instead of by module.
        /// </summary>
        public static List<NewsCategoryLink> GetPortalNewsCategoryLinks(int portalId)
        {
            List<NewsCategoryLink> newsPermittedPortals = new List<NewsCategoryLink>();

            using (var conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                var com = new SqlCommand("SELECT CategoryId, NewsModuleId, NewsModuleTabId FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier()
                    + "QuasaRia_Category_Module_Link WHERE AssociatedPortalID=@PortalID", conn);
                com.Parameters.Add("@PortalID", SqlDbType.Int).Value = portalId;

                using (var dr = com.ExecuteReader(CommandBehavior.SingleResult))
                    if (dr.HasRows)
                        while (dr.Read()) newsPermittedPortals.Add(new NewsCategoryLink() { CategoryId = (int)dr["CategoryId"], NewsModuleId = (int)dr["NewsModuleId"], NewsModuleTabId = (int)dr["NewsModuleTabId"] });
            }

            return newsPermittedPortals;
        }

        /// <summary>
        /// Reads category redirect rows for a module from QuasaRia_Category_Module_Redirect and
        /// returns them in the same NewsCategoryLink shape as the link methods.
        /// </summary>
        public static List<NewsCategoryLink> GetNewsCategoryRedirectLinks(int moduleId)
        {
            List<NewsCategoryLink> newsPermittedPortals = new List<NewsCategoryLink>();

            using (var conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (var com = new SqlCommand("SELECT CategoryId, RedirectModuleId, RedirectModuleTabId FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier()
                    + "QuasaRia_Category_Module_Redirect WHERE AssociatedModuleId=@ModuleId", conn))
                {
                    com.Parameters.Add("@ModuleID", SqlDbType.Int).Value = moduleId;

                    using (var dr = com.ExecuteReader(CommandBehavior.SingleResult))
                        if (dr.HasRows)
                            while (dr.Read())
                                newsPermittedPortals.Add(new NewsCategoryLink()
                                {
                                    CategoryId = (int)dr["CategoryId"],
                                    NewsModuleId = (int)dr["RedirectModuleId"],
                                    NewsModuleTabId = (int)dr["RedirectModuleTabId"]
                                });
                }
            }

            return newsPermittedPortals;
        }

        /// <summary>
        /// Portal-wide variant of GetNewsCategoryRedirectLinks that selects rows by
        /// AssociatedPortalID.
        /// </summary>
        public static List<NewsCategoryLink> GetPortalNewsCategoryRedirectLinks(int portalId)
        {
            List<NewsCategoryLink> newsPermittedPortals = new List<NewsCategoryLink>();

            using (var conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                var com = new SqlCommand("SELECT CategoryId, RedirectModuleId, RedirectModuleTabId FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier()
                    + "QuasaRia_Category_Module_Redirect WHERE AssociatedPortalID=@PortalID", conn);
                com.Parameters.Add("@PortalID", SqlDbType.Int).Value = portalId;

                using (var dr = com.ExecuteReader(CommandBehavior.SingleResult))
                    if (dr.HasRows)
                        while (dr.Read())
                                newsPermittedPortals.Add(new NewsCategoryLink()
                                {
                                    CategoryId = (int)dr["CategoryId"],
                                    NewsModuleId = (int)dr["RedirectModuleId"],
                                    NewsModuleTabId = (int)dr["RedirectModuleTabId"]
                                });
            }

            return newsPermittedPortals;
        }

        /// <summary>
        /// Builds a map from source text to replacement text for the portal's SEO-friendly URL
        /// characters, read in DisplayOrder order.
        /// </summary>
        public static Dictionary<string, string> GetSEOReplaceCharacters(int PortalID)
        {
            var replaceDict = new Dictionary<string, string>();

            using (var conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (var com = new SqlCommand("SELECT SrcDesc, TagetDesc FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier()
                    + "QuasaRia_SEO_FriendlyUrlCharacters WHERE PortalID=@PortalID ORDER BY DisplayOrder", conn))
                {
                    com.Parameters.Add("@PortalID", System.Data.SqlDbType.Int).Value = PortalID;

                    using (var dr = com.ExecuteReader(CommandBehavior.SingleResult))
                        if (dr.HasRows)
                            while (dr.Read())
                                if (!replaceDict.ContainsKey(dr["SrcDesc"].ToString())) replaceDict.Add(dr["SrcDesc"].ToString(), dr["TagetDesc"].ToString());
                }
            }

            return replaceDict;
        }

        /// <summary>
        /// Returns the OwnerID values of sharing rows whose SharingPortalID is the given portal,
        /// without the null check used by GetPortalsWhereSharingIsEnabled. Errors are logged, and
        /// the ids gathered before the failure are returned.
        /// </summary>
        public static List<int> GetSharedOnPortals(int PortalID)
        {
            List<int> OnPortalsID = new List<int>();
            try
            {
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (var mySqlCommand = new SqlCommand("SELECT [OwnerID] FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier()
                        + "[QuasaRia_PortalSharing] WHERE [SharingPortalID]=@PortalID", conn))
                    {
                        mySqlCommand.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;

                        using (SqlDataReader dr = mySqlCommand.ExecuteReader(CommandBehavior.SingleResult))
                            if (dr.HasRows)
                                while (dr.Read()) OnPortalsID.Add(Convert.ToInt32(dr["OwnerID"]));
                    }
                }
            }
            catch (Exception e) { DataAccess.LogException(e, "GetSharedOnPortals()", 1, PortalController.GetCurrentPortalSettings()); }
            return OnPortalsID;
        }

        //***********  PortalSharing NEWS CATEGORY *************

        public static WhereToOpen GetModuleCategoryNewsLink(int sourceModuleId, int categoryId)
        {
            WhereToOpen newsLink = null;
            string owner_Qualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (var conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (var com = new SqlCommand("SELECT l.NewsModuleTabId, l.NewsModuleId FROM " + owner_Qualifier + "QuasaRia_Category_Module_Link l "
                    + "WHERE l.AssociatedModuleID=@ModuleID and l.CategoryID=@CategoryID", conn))
                {
                    com.Parameters.Add("@ModuleID", SqlDbType.Int).Value = sourceModuleId;
                    com.Parameters.Add("@CategoryID", SqlDbType.Int).Value = categoryId;

                    // SingleRow reads at most one row, so if several link rows match the module
                    // and category, only the first one the server returns is used.
                    using (var dr = com.ExecuteReader(CommandBehavior.SingleRow))
                        if (dr.HasRows)
                        {
                            // The single Read is safe to leave unchecked because HasRows has
                            // already confirmed that a row exists.
                            dr.Read();
                            newsLink = new WhereToOpen() { TabId = (int)dr["NewsModuleTabId"], ModuleId = (int)dr["NewsModuleId"] };
                        }
                }
            }

            return newsLink;
        }
    }

}
