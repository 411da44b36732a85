/*
 * Reads and writes LanraVexnews data in the portal database: the pages that hold news modules,
 * taxonomy terms and tags, per-module settings and sub-settings, and a table that pairs old module
 * ids with new ones. Results come back in one of three forms: XML built by SQL Server FOR XML,
 * typed lists or dictionaries, or DataSets. Most table names carry the owner/qualifier prefix from
 * QuasaRiaConnectionManager. InsertNewsModuleIDMapper fills the pairing table, and the mapper page
 * readers, the all-modules filter export and the where-to-open readers join through it. Each
 * Get…WhereToOpen reader pairs with an Update…WhereToOpen writer that rewrites named sub-setting
 * rows of one module.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Xml;
using System.Collections.Generic;
using DotNetNuke.Entities.Portals;

namespace EvriRen.Modules.LanraVexNews
{
    public partial class ImportExportDB
    {
        /// <summary>
        /// Builds one XML string that lists each placement of the four LanraVexnews module types on
        /// the portal's tabs, as Tab elements inside a Tabs root. The first query reads the module
        /// type from ModuleDefinitions. If anything in it throws, the catch runs a second query
        /// over the Modules, ModuleControls and ClientModules tables instead, and an exception
        /// there reaches the caller. The result is an empty string when the query yields no XML.
        /// </summary>
        public static string GetPagesWithLanraVexnewsXML(int portalId)
        {
            string result = string.Empty;
            // Owner/qualifier text from the connection manager, joined directly in front of each
            // platform table name in the query text. It is read once and shared by the main query
            // and the fallback query.
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            try
            {
                using (SqlConnection sqlconn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // Each '@'-aliased column becomes an attribute of a Tab element. A row for
                    // module 412 on tab 57 is written as a Tab with TabID 57 and ModuleId 412,
                    // plus TabName, ModuleType and ModuleTitle. Columns that are NULL produce no
                    // attribute. The portal filter is on Tabs.PortalID, so a module counts for the
                    // portal whose tab it sits on.
                    using (SqlCommand sqlcomm = new SqlCommand(@"
                    SELECT 
                        TabModules.TabID AS '@TabID',
                        TabModules.ModuleId AS '@ModuleId',
                        Tabs.TabName AS '@TabName',
                        ModuleDefinitions.FriendlyName AS '@ModuleType',           
                        TabModules.ModuleTitle AS '@ModuleTitle'
                    FROM 
                        " + owner + @"TabModules INNER JOIN
                        " + owner + @"ModuleDefinitions ON TabModules.ModuleDefID = ModuleDefinitions.ModuleDefID INNER JOIN
                        " + owner + @"Tabs ON TabModules.TabID = Tabs.TabID  
                    WHERE 
                        (ModuleDefinitions.FriendlyName IN ('LanraVexnews', 'LanraVexnewsSlider', 'LanraVexnewsFeed', 'LanraVexnewsClassifieds')) AND 
                        Tabs.PortalID= @PortalId 
	                    FOR XML PATH ('Tab'), ROOT('Tabs')", sqlconn))
                    {
                        // The portal id goes in as a typed int parameter; only the owner prefix is
                        // spliced into the text.
                        sqlcomm.Parameters.Add("@PortalId", SqlDbType.Int).Value = portalId;
                        // A FOR XML query returns its document as a stream, so it is read through
                        // an XmlReader rather than as rows.
                        XmlReader reader = sqlcomm.ExecuteXmlReader();

                        // MoveToContent skips to the first element. When the query produced no XML
                        // it reports None, and result stays the empty string.
                        if (reader.MoveToContent() != XmlNodeType.None)
                        {
                            // ReadOuterXml returns the Tabs root with all its Tab children as one
                            // string.
                            result = reader.ReadOuterXml();
                        }
                    }
                }

            }
            catch
            {
                // Runs when anything in the first try block threw. A second connection is taken
                // from the manager, since the first was disposed when its using block unwound.
                // Nothing in this block is caught, so a failure here leaves the method.
                using (SqlConnection sqlconn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The ModuleControls join requires both Modules.ModuleDefID and
                    // TabModules.ModuleDefID to equal the control's definition id. The module type
                    // is filtered on ClientModules.FriendlyName. The output keeps the same
                    // Tab/Tabs layout and attribute names as the first query.
                    using (SqlCommand sqlcomm = new SqlCommand(@"
                    SELECT 
                        TabModules.TabID AS '@TabID',
                        TabModules.ModuleId AS '@ModuleId',
                        Tabs.TabName AS '@TabName',
                        ClientModules.FriendlyName AS '@ModuleType',           
                        TabModules.ModuleTitle AS '@ModuleTitle'
                    FROM 
                        " + owner + @"TabModules INNER JOIN
                        " + owner + @"Modules ON TabModules.ModuleId = Modules.ModuleID INNER JOIN
                        " + owner + @"Tabs ON TabModules.TabID = Tabs.TabID INNER JOIN
                        " + owner + @"ModuleControls ON Modules.ModuleDefID = ModuleControls.ModuleDefID AND TabModules.ModuleDefID = ModuleControls.ModuleDefID INNER JOIN
                        " + owner + @"ClientModules ON ModuleControls.ClientModuleUniqueID = ClientModules.ClientModuleUniqueId
                    WHERE 
                        (ClientModules.FriendlyName IN ('LanraVexnews', 'LanraVexnewsSlider', 'LanraVexnewsFeed', 'LanraVexnewsClassifieds')) AND 
                        Tabs.PortalID= @PortalId 
	                    FOR XML PATH ('Tab'), ROOT('Tabs')", sqlconn))
                    {
                        // This is a new command object, so the portal parameter must be added to
                        // it again.
                        sqlcomm.Parameters.Add("@PortalId", SqlDbType.Int).Value = portalId;
                        XmlReader reader = sqlcomm.ExecuteXmlReader();

                        if (reader.MoveToContent() != XmlNodeType.None)
                        {
                            result = reader.ReadOuterXml();
                        }
                    }
                }
            }

            // Empty when the query that ran yielded no XML.
            return result;
        }

        /// <summary>
        /// One row of GetPagesWithLanraVexnews: the tab holding a news module, plus the module's id
        /// and title.
        /// </summary>
        public class TabNewsItem
        {
            private int _tabId;

            public int TabID
            {
                get { return _tabId; }
                set { _tabId = value; }
            }
            private string _tabName;

            public string TabName
            {
                get { return _tabName; }
                set { _tabName = value; }
            }
            private int _moduleId;

            public int ModuleID
            {
                get { return _moduleId; }
                set { _moduleId = value; }
            }

            private string _moduleTitle;

            public string ModuleTitle
            {
                get { return _moduleTitle; }
                set { _moduleTitle = value; }
            }

        }

        /// <summary>
        /// Same selection as GetPagesWithLanraVexnewsXML, returned as objects. The module type name
        /// is selected but not copied into the items. Returns an empty list, never null, when
        /// nothing matches.
        /// </summary>
        public static List<TabNewsItem> GetPagesWithLanraVexnews(int portalId)
        {

            string result = string.Empty;
            List<TabNewsItem> listTabsWithNews = new List<TabNewsItem>();
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            try
            {
                using (SqlConnection sqlconn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // Same joins and filter as the first query in GetPagesWithLanraVexnewsXML,
                    // returned as a plain row set so that each row maps to one TabNewsItem.
                    using (SqlCommand sqlcomm = new SqlCommand(@"
                    SELECT 
                        TabModules.TabID,
                        TabModules.ModuleId,
                        Tabs.TabName,
                        ModuleDefinitions.FriendlyName,           
                        TabModules.ModuleTitle
                    FROM 
                        " + owner + @"TabModules INNER JOIN
                        " + owner + @"ModuleDefinitions ON TabModules.ModuleDefID = ModuleDefinitions.ModuleDefID INNER JOIN
                        " + owner + @"Tabs ON TabModules.TabID = Tabs.TabID  
                    WHERE 
                        (ModuleDefinitions.FriendlyName IN ('LanraVexnews', 'LanraVexnewsSlider', 'LanraVexnewsFeed', 'LanraVexnewsClassifieds')) AND 
                        Tabs.PortalID= @PortalId", sqlconn))
                    {
                        sqlcomm.Parameters.Add("@PortalId", SqlDbType.Int).Value = portalId;

                        // SingleResult asks the provider for the first result set only; the
                        // statement produces just one.
                        using (SqlDataReader dr = sqlcomm.ExecuteReader(CommandBehavior.SingleResult))
                        {
                            if (dr.HasRows)
                            {
                                while (dr.Read())
                                {
                                    // Convert.ToInt32 throws InvalidCastException on a DBNull id.
                                    // ToString turns a NULL title or tab name into an empty
                                    // string, so a module with no title gives ModuleTitle "".
                                    listTabsWithNews.Add(new TabNewsItem()
                                    {
                                        TabID = Convert.ToInt32(dr["TabID"]),
                                        ModuleID = Convert.ToInt32(dr["ModuleId"]),
                                        ModuleTitle = dr["ModuleTitle"].ToString(),
                                        TabName = dr["TabName"].ToString()
                                    });
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                // Fallback over the ModuleControls/ClientModules tables, run when anything in the
                // try block threw. An exception here propagates to the caller.
                using (SqlConnection sqlconn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand sqlcomm = new SqlCommand(@"
                    SELECT 
                        TabModules.TabID,
                        TabModules.ModuleId,
                        Tabs.TabName,
                        ClientModules.FriendlyName,
                        TabModules.ModuleTitle
                    FROM 
                        " + owner + @"TabModules INNER JOIN
                        " + owner + @"Modules ON TabModules.ModuleId = Modules.ModuleID INNER JOIN
                        " + owner + @"Tabs ON TabModules.TabID = Tabs.TabID INNER JOIN
                        " + owner + @"ModuleControls ON Modules.ModuleDefID = ModuleControls.ModuleDefID AND TabModules.ModuleDefID = ModuleControls.ModuleDefID INNER JOIN
                        " + owner + @"ClientModules ON ModuleControls.ClientModuleUniqueID = ClientModules.ClientModuleUniqueId
                    WHERE 
                        (ClientModules.FriendlyName IN ('LanraVexnews', 'LanraVexnewsSlider', 'LanraVexnewsFeed', 'LanraVexnewsClassifieds')) AND 
                        Tabs.PortalID= @PortalId", sqlconn))
                    {
                        sqlcomm.Parameters.Add("@PortalId", SqlDbType.Int).Value = portalId;

                        using (SqlDataReader dr = sqlcomm.ExecuteReader(CommandBehavior.SingleResult))
                        {
                            if (dr.HasRows)
                            {
                                while (dr.Read())
                                {
                                    listTabsWithNews.Add(new TabNewsItem()
                                    {
                                        TabID = Convert.ToInt32(dr["TabID"]),
                                        ModuleID = Convert.ToInt32(dr["ModuleId"]),
                                        ModuleTitle = dr["ModuleTitle"].ToString(),
                                        TabName = dr["TabName"].ToString()
                                    });
                                }
                            }
                        }
                    }
                }
            }

            return listTabsWithNews;
        }


        /// <summary>
        /// One row of GetPagesWithLanraVexnewsAndModuleMapper: a tab that holds a news module, the
        /// module id found there, and the new id the mapper table pairs with it.
        /// </summary>
        public class TabNewsItemWithMapper
        {
            private int _tabId;

            public int TabID
            {
                get { return _tabId; }
                set { _tabId = value; }
            }

            private string _tabName;

            public string TabName
            {
                get { return _tabName; }
                set { _tabName = value; }
            }

            /// <summary>
            /// Module id as found in TabModules; it matched LanraVexnewsModuleMapper.OldModuleID.
            /// </summary>
            private int _oldModuleId;

            public int oldModuleID
            {
                get { return _oldModuleId; }
                set { _oldModuleId = value; }
            }

            /// <summary>
            /// LanraVexnewsModuleMapper.NewModuleID paired with that old module.
            /// </summary>
            private int _newModuleId;

            public int newModuleID
            {
                get { return _newModuleId; }
                set { _newModuleId = value; }
            }

            private string _moduleTitle;

            public string ModuleTitle
            {
                get { return _moduleTitle; }
                set { _moduleTitle = value; }
            }

        }

        /// <summary>
        /// Lists the news modules on the portal's tabs whose module id appears as an old id in
        /// LanraVexnewsModuleMapper, giving each its paired new id. The inner join drops modules
        /// that have no mapper row. An old id paired with two new ids yields two items. As in
        /// GetPagesWithLanraVexnews, a failed first query falls back to the ClientModules tables,
        /// and a failure there propagates.
        /// </summary>
        public static List<TabNewsItemWithMapper> GetPagesWithLanraVexnewsAndModuleMapper(int portalId)
        {

            string result = string.Empty;
            List<TabNewsItemWithMapper> listTabsWithNews = new List<TabNewsItemWithMapper>();
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            try
            {
                using (SqlConnection sqlconn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The mapper join is on TabModules.ModuleId = OldModuleID, so tab id, tab name
                    // and title all describe where the old module is placed.
                    using (SqlCommand sqlcomm = new SqlCommand(@"
                    SELECT 
                        TabModules.TabID,
                        TabModules.ModuleId as [oldModuleId],
                        LanraVexnewsModuleMapper.NewModuleID as [newModuleId],
                        Tabs.TabName,
                        ModuleDefinitions.FriendlyName,           
                        TabModules.ModuleTitle
                    FROM 
                        " + owner + @"TabModules INNER JOIN
                        " + owner + @"ModuleDefinitions ON TabModules.ModuleDefID = ModuleDefinitions.ModuleDefID INNER JOIN
                        " + owner + @"Tabs ON TabModules.TabID = Tabs.TabID inner join
                        LanraVexnewsModuleMapper ON TabModules.ModuleId = LanraVexnewsModuleMapper.OldModuleID
                    WHERE 
                        (ModuleDefinitions.FriendlyName IN ('LanraVexnews', 'LanraVexnewsSlider', 'LanraVexnewsFeed', 'LanraVexnewsClassifieds')) AND 
                        Tabs.PortalID= @PortalId", sqlconn))
                    {
                        sqlcomm.Parameters.Add("@PortalId", SqlDbType.Int).Value = portalId;

                        using (SqlDataReader dr = sqlcomm.ExecuteReader(CommandBehavior.SingleResult))
                        {
                            if (dr.HasRows)
                            {
                                while (dr.Read())
                                {
                                    // oldModuleId and newModuleId are the bracketed aliases from
                                    // the SELECT. Renaming them in the SQL text breaks these
                                    // lookups with an IndexOutOfRangeException.
                                    listTabsWithNews.Add(new TabNewsItemWithMapper()
                                    {
                                        TabID = Convert.ToInt32(dr["TabID"]),
                                        oldModuleID = Convert.ToInt32(dr["oldModuleId"]),
                                        newModuleID = Convert.ToInt32(dr["newModuleId"]),
                                        ModuleTitle = dr["ModuleTitle"].ToString(),
                                        TabName = dr["TabName"].ToString()
                                    });
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                // Fallback with the same OldModuleID mapper join over the ClientModules tables.
                using (SqlConnection sqlconn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand sqlcomm = new SqlCommand(@"
                    SELECT 
                        TabModules.TabID,
                        TabModules.ModuleId as [oldModuleId],
                        LanraVexnewsModuleMapper.NewModuleID as [newModuleId],
                        Tabs.TabName,
                        ClientModules.FriendlyName,
                        TabModules.ModuleTitle
                    FROM 
                        " + owner + @"TabModules INNER JOIN
                        " + owner + @"Modules ON TabModules.ModuleId = Modules.ModuleID INNER JOIN
                        " + owner + @"Tabs ON TabModules.TabID = Tabs.TabID INNER JOIN
                        " + owner + @"ModuleControls ON Modules.ModuleDefID = ModuleControls.ModuleDefID AND TabModules.ModuleDefID = ModuleControls.ModuleDefID INNER JOIN
                        " + owner + @"ClientModules ON ModuleControls.ClientModuleUniqueID = ClientModules.ClientModuleUniqueId inner join
                        LanraVexnewsModuleMapper ON TabModules.ModuleId = LanraVexnewsModuleMapper.OldModuleID
                    WHERE 
                        (ClientModules.FriendlyName IN ('LanraVexnews', 'LanraVexnewsSlider', 'LanraVexnewsFeed', 'LanraVexnewsClassifieds')) AND 
                        Tabs.PortalID= @PortalId", sqlconn))
                    {
                        sqlcomm.Parameters.Add("@PortalId", SqlDbType.Int).Value = portalId;

                        using (SqlDataReader dr = sqlcomm.ExecuteReader(CommandBehavior.SingleResult))
                        {
                            if (dr.HasRows)
                            {
                                while (dr.Read())
                                {
                                    listTabsWithNews.Add(new TabNewsItemWithMapper()
                                    {
                                        TabID = Convert.ToInt32(dr["TabID"]),
                                        oldModuleID = Convert.ToInt32(dr["oldModuleId"]),
                                        newModuleID = Convert.ToInt32(dr["newModuleId"]),
                                        ModuleTitle = dr["ModuleTitle"].ToString(),
                                        TabName = dr["TabName"].ToString()
                                    });
                                }
                            }
                        }
                    }
                }
            }

            return listTabsWithNews;
        }

        /// <summary>
        /// Value of GetPagesWithMappedOldNewLanraVexnews, keyed by the old module id. It holds
        /// where that module now lives: the new tab, the new module id, and their names.
        /// </summary>
        public class PageModuleMappings
        {

            private int _newTabId;

            public int NewTabID
            {
                get { return _newTabId; }
                set { _newTabId = value; }
            }

            private int _newModuleId;

            public int NewModuleID
            {
                get { return _newModuleId; }
                set { _newModuleId = value; }
            }

            private string _moduleTitle;

            public string ModuleTitle
            {
                get { return _moduleTitle; }
                set { _moduleTitle = value; }
            }

            private string _tabName;

            public string TabName
            {
                get { return _tabName; }
                set { _tabName = value; }
            }
        }

        /// <summary>
        /// The mapper join is on NewModuleID, so tab id, tab name and title come from the new
        /// module's TabModules row, while the dictionary key is the mapper's OldModuleID. Both
        /// queries follow the same try-then-fallback pattern as the other page readers, and a
        /// failure in the fallback propagates.
        /// </summary>
        public static Dictionary<int, PageModuleMappings> GetPagesWithMappedOldNewLanraVexnews(int portalId)
        {

            string result = string.Empty;
            Dictionary<int, PageModuleMappings> listTabsWithNews = new Dictionary<int, PageModuleMappings>();
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            try
            {
                using (SqlConnection sqlconn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // Only placements whose module id is a NewModuleID in the mapper survive the
                    // join. The old id does not have to be on any tab.
                    using (SqlCommand sqlcomm = new SqlCommand(@"
                    SELECT 
                        TabModules.TabID,
                        LanraVexnewsModuleMapper.OldModuleID as [oldModuleId],
                        LanraVexnewsModuleMapper.NewModuleID as [newModuleId],
                        Tabs.TabName,
                        ModuleDefinitions.FriendlyName,           
                        TabModules.ModuleTitle
                    FROM 
                        " + owner + @"TabModules INNER JOIN
                        " + owner + @"ModuleDefinitions ON TabModules.ModuleDefID = ModuleDefinitions.ModuleDefID INNER JOIN
                        " + owner + @"Tabs ON TabModules.TabID = Tabs.TabID inner join
                        LanraVexnewsModuleMapper ON TabModules.ModuleId = LanraVexnewsModuleMapper.NewModuleID
                    WHERE 
                        (ModuleDefinitions.FriendlyName IN ('LanraVexnews', 'LanraVexnewsSlider', 'LanraVexnewsFeed', 'LanraVexnewsClassifieds')) AND 
                        Tabs.PortalID= @PortalId", sqlconn))
                    {
                        sqlcomm.Parameters.Add("@PortalId", SqlDbType.Int).Value = portalId;

                        using (SqlDataReader dr = sqlcomm.ExecuteReader(CommandBehavior.SingleResult))
                        {
                            if (dr.HasRows)
                            {
                                while (dr.Read())
                                {
                                    // Keeps the first row for each old id. A new module placed on
                                    // two tabs gives two rows with the same old id. Only the row
                                    // the server returns first is stored, and the query has no
                                    // ORDER BY to fix which one that is.
                                    if (!listTabsWithNews.ContainsKey(Convert.ToInt32(dr["oldModuleId"])))
                                    {
                                        listTabsWithNews.Add(Convert.ToInt32(dr["oldModuleId"]), new PageModuleMappings()
                                        {
                                            NewTabID = Convert.ToInt32(dr["TabID"]),
                                            NewModuleID = Convert.ToInt32(dr["newModuleId"]),
                                            ModuleTitle = dr["ModuleTitle"].ToString(),
                                            TabName = dr["TabName"].ToString()
                                        });
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                // Fallback over the ClientModules tables with the same NewModuleID join and the
                // same first-row-wins rule.
                using (SqlConnection sqlconn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand sqlcomm = new SqlCommand(@"
                    SELECT 
                        TabModules.TabID,
                        LanraVexnewsModuleMapper.OldModuleID as [oldModuleId],
                        LanraVexnewsModuleMapper.NewModuleID as [newModuleId],
                        Tabs.TabName,
                        ClientModules.FriendlyName,
                        TabModules.ModuleTitle
                    FROM 
                        " + owner + @"TabModules INNER JOIN
                        " + owner + @"Modules ON TabModules.ModuleId = Modules.ModuleID INNER JOIN
                        " + owner + @"Tabs ON TabModules.TabID = Tabs.TabID INNER JOIN
                        " + owner + @"ModuleControls ON Modules.ModuleDefID = ModuleControls.ModuleDefID AND TabModules.ModuleDefID = ModuleControls.ModuleDefID INNER JOIN
                        " + owner + @"ClientModules ON ModuleControls.ClientModuleUniqueID = ClientModules.ClientModuleUniqueId inner join
                        LanraVexnewsModuleMapper ON TabModules.ModuleId = LanraVexnewsModuleMapper.NewModuleID
                    WHERE 
                        (ClientModules.FriendlyName IN ('LanraVexnews', 'LanraVexnewsSlider', 'LanraVexnewsFeed', 'LanraVexnewsClassifieds')) AND 
                        Tabs.PortalID= @PortalId", sqlconn))
                    {
                        sqlcomm.Parameters.Add("@PortalId", SqlDbType.Int).Value = portalId;

                        using (SqlDataReader dr = sqlcomm.ExecuteReader(CommandBehavior.SingleResult))
                        {
                            if (dr.HasRows)
                            {
                                while (dr.Read())
                                {
                                    if (!listTabsWithNews.ContainsKey(Convert.ToInt32(dr["oldModuleId"])))
                                    {
                                        listTabsWithNews.Add(Convert.ToInt32(dr["oldModuleId"]), new PageModuleMappings()
                                        {
                                            NewTabID = Convert.ToInt32(dr["TabID"]),
                                            NewModuleID = Convert.ToInt32(dr["newModuleId"]),
                                            ModuleTitle = dr["ModuleTitle"].ToString(),
                                            TabName = dr["TabName"].ToString()
                                        });
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return listTabsWithNews;
        }


        /// <summary>
        /// Exports taxonomy terms as Category elements under a Categories root, ordered by
        /// TermPath. The portalId argument is matched against Taxonomy_Terms.VocabularyID. When
        /// categoriesToExport is null or empty, every matching term is exported. Otherwise it is
        /// read as a comma-separated id list and only those terms are kept. Errors are logged and
        /// return an empty string.
        /// </summary>
        public static string GetNewsCategoriesXML(int portalId, string categoriesToExport)
        {

            string result = string.Empty;
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            // Rebuilt id list that is written into the SQL text. It stays empty when no filter was
            // given, and in that case the IN clause is not added at all.
            string safeCategoriesToExport = string.Empty;
            if (!string.IsNullOrEmpty(categoriesToExport))
            {
                List<string> categoryIds = new List<string>();
                // Each comma-separated token is trimmed and parsed in invariant culture. Tokens
                // that are not whole integers are dropped, and parsed ids are written back in
                // invariant form, so only integer literals reach the query text.
                foreach (string categoryId in categoriesToExport.Split(','))
                {
                    int parsedCategoryId;
                    if (int.TryParse(categoryId.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out parsedCategoryId))
                        categoryIds.Add(parsedCategoryId.ToString(CultureInfo.InvariantCulture));
                }
                // Example: " 3, x ,7" gives "3,7". "a,b" gives "NULL", and TermID IN(NULL) matches
                // no row, so a filter with no valid id exports no categories rather than all of
                // them.
                safeCategoriesToExport = categoryIds.Count > 0 ? string.Join(",", categoryIds) : "NULL";
            }

            try
            {

                using (SqlConnection sqlconn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // Each term becomes a Category with attributes for id, parent id, name,
                    // description and order, Level and TermPath from TermsView, and template, RSS,
                    // latest-news count and KML values from LanraVexnewsTermSettings. An image
                    // file name gets the prefix 'NewsCategoriesWithImages/', the same name as the
                    // table GetNewsCategoriesWithImages fills. The unaliased Template column
                    // becomes a child element. A nested FOR XML subquery adds Name and Description
                    // from vocabulary 2, chosen through ParentTermID, under a ParrentTerm root.
                    using (SqlCommand sqlcomm = new SqlCommand(@"


                    SELECT 
                        " + owner + @"Taxonomy_Terms.TermID AS [@id], 
                        " + owner + @"Taxonomy_Terms.ParentTermID AS [@pid], 
                        " + owner + @"Taxonomy_Terms.Name AS [@name], 
                        " + owner + @"Taxonomy_Terms.Description AS [@description], 
                        CASE WHEN Taxonomy_Terms.TermImageFileName IS NOT NULL THEN 'NewsCategoriesWithImages/' + Taxonomy_Terms.TermImageFileName ELSE NULL END AS [@termImageFileName],
                        " + owner + @"Taxonomy_Terms.Terms_Order AS [@termOrder],

                        TermsView.Level AS [@Level],
                        TermsView.TermPath AS [@TermPath],
                       
                        " + owner + @"LanraVexnewsTermSettings.TemplateTW AS [@templateTW], 
                        " + owner + @"LanraVexnewsTermSettings.TemplateFH AS [@templateFH],
                        " + owner + @"LanraVexnewsTermSettings.TemplateRSS AS [@templateRSS], 
                        " + owner + @"LanraVexnewsTermSettings.RSSImage AS [@RSSImage],
                        " + owner + @"LanraVexnewsTermSettings.RSSDescription AS [@RSSDescription],
                        " + owner + @"LanraVexnewsTermSettings.NumberOfLatestNews AS [@NumberOfLatestNews],
                        " + owner + @"LanraVexnewsTermSettings.KML_File AS [@KML_File],
                        
                        " + owner + @"LanraVexnewsTermSettings.Template,
                        (
                        SELECT 
                        Name, 
                        Description 
                        FROM " + owner + @"Taxonomy_Terms AS Item 
                        WHERE (VocabularyID = 2) AND
                        TermID IN (  SELECT ParentTermID FROM " + owner + @"Taxonomy_Terms WHERE TermID=" + owner + @"Taxonomy_Terms.TermID)
                        FOR XML AUTO, TYPE, ELEMENTS, ROOT ('ParrentTerm')
                        )
			
                    FROM 
                        " + owner + @"Taxonomy_Terms INNER JOIN
                        " + owner + @"LanraVexnewsTermSettings ON 
                        " + owner + @"Taxonomy_Terms.TermID = " + owner + @"LanraVexnewsTermSettings.TermID RIGHT OUTER JOIN
                        " + owner + @"TermsView ON " + owner + @"Taxonomy_Terms.TermID = " + owner + @"TermsView.TermID
                    WHERE Taxonomy_Terms.VocabularyID = @PortalId " + (string.IsNullOrEmpty(categoriesToExport) ? "" : "AND Taxonomy_Terms.TermID IN(" + safeCategoriesToExport + ")" ) +
                    " order by TermPath for XML PATH ('Category'), ROOT ('Categories')",
                sqlconn))
                    {
                        // Fills @PortalId, which the WHERE compares with
                        // Taxonomy_Terms.VocabularyID.
                        sqlcomm.Parameters.Add("@PortalId", SqlDbType.Int).Value = portalId;
                        XmlReader reader = sqlcomm.ExecuteXmlReader();

                        if (reader.MoveToContent() != XmlNodeType.None)
                        {
                            result = reader.ReadOuterXml();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a SQL error, is logged with the current portal's
                // settings. The method then returns whatever result held, which is normally the
                // empty string.
                DataAccess.LogException(ex, "LanraVexnews :: Get Categories Settings", 1, PortalController.GetCurrentPortalSettings());
            }

            return result;
        }


        /// <summary>
        /// Exports each term whose VocabularyID equals portalId as a Tag element with id, name and
        /// description attributes under a Tags root. The output has no ordering and carries no
        /// parent, level or settings data. Errors are logged and give an empty string.
        /// </summary>
        public static string GetNewsTagsXML(int portalId)
        {
            string result = string.Empty;
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            try
            {

                using (SqlConnection sqlconn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand sqlcomm = new SqlCommand(@"
                     SELECT 
                        " + owner + @"Taxonomy_Terms.TermID AS [@id],  
                        " + owner + @"Taxonomy_Terms.Name AS [@name], 
                        " + owner + @"Taxonomy_Terms.Description AS [@description]
                    FROM 
                        " + owner + @"Taxonomy_Terms 
                WHERE 
                      " + owner + @"Taxonomy_Terms.VocabularyID = @PortalId

                        FOR XML PATH ('Tag'), ROOT('Tags')
                    ", sqlconn))
                    {
                        sqlcomm.Parameters.Add("@PortalId", SqlDbType.Int).Value = portalId;
                        XmlReader reader = sqlcomm.ExecuteXmlReader();

                        if (reader.MoveToContent() != XmlNodeType.None)
                        {
                            result = reader.ReadOuterXml();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "LanraVexnews :: Get Tags Settings", 1, PortalController.GetCurrentPortalSettings());
            }

            return result;
        }

        /// <summary>
        /// Loads TermImageFileName and TermImages of the portal's terms that have an image file
        /// name into a DataSet table named NewsCategoriesWithImages. That name matches the path
        /// prefix GetNewsCategoriesXML writes. There is no catch here, so database errors reach the
        /// caller.
        /// </summary>
        public static DataSet GetNewsCategoriesWithImages(int portalId)
        {
            DataSet imageDataTable = new DataSet();

            using (SqlConnection sqlconn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand sqlcomm = new SqlCommand(@"
                    SELECT TermImageFileName, TermImages FROM 
                    " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + @"Taxonomy_Terms WHERE 
                    TermImageFileName IS NOT NULL AND VocabularyID = @PortalId", sqlconn))
                {
                    sqlcomm.Parameters.Add("@PortalId", SqlDbType.Int).Value = portalId;

                    using (SqlDataAdapter sqlData = new SqlDataAdapter(sqlcomm))
                    {
                        // Fill opens a closed connection for the read and closes it again, and
                        // gives the new table the name passed in.
                        sqlData.Fill(imageDataTable, "NewsCategoriesWithImages");
                    }
                }
            }

            return imageDataTable;
        }


        /// <summary>
        /// Exports one Item for each module in the portal that has a LanraVexnewsModuleSettings
        /// row. Each Item has the module id as an id attribute, the Category value as a
        /// CategoryName element, and the module's sub-settings as name/value pairs. A module also
        /// needs a ModuleSettings row and a Modules row in this portal to appear. Errors are logged
        /// and give an empty string.
        /// </summary>
        public static string GetNewsModuleCategoryFilterXML(int portalId)
        {
            string result = string.Empty;
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            try
            {
                using (SqlConnection sqlconn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The correlated subquery uses FOR XML with TYPE, so its SubSettings/Item
                    // nodes nest as real XML inside an Itemset element rather than as escaped
                    // text. Sub-settings are sorted by name. Values are copied as stored, with no
                    // old-to-new module id translation.
                    using (SqlCommand sqlcomm = new SqlCommand(@"
                    SELECT 
                        " + owner + @"LanraVexnewsModuleSettings.ModuleId AS [@id],
                        Category AS 'CategoryName',
                        (
                        SELECT 
                        " + owner + @"LanraVexnewsModuleSubSettings.ModuleSubSettingName AS [@settingName],
                        " + owner + @"LanraVexnewsModuleSubSettings.ModuleSubSettingValue AS [@settingValue]
                        FROM " + owner + @"LanraVexnewsModuleSubSettings where " + owner + @"LanraVexnewsModuleSubSettings.ModuleId=" + owner + @"LanraVexnewsModuleSettings.ModuleId order by ModuleSubSettingName
                        FOR XML PATH ('Item'), ROOT('SubSettings'), TYPE
                        ) as Itemset
                    FROM 
                        " + owner + @"LanraVexnewsModuleSettings INNER JOIN
                        " + owner + @"ModuleSettings ON " + owner + @"LanraVexnewsModuleSettings.ModuleId = " + owner + @"ModuleSettings.ModuleID INNER JOIN
                        " + owner + @"Modules ON " + owner + @"Modules.ModuleID = " + owner + @"LanraVexnewsModuleSettings.ModuleId
                    WHERE " + owner + @"Modules.PortalID= @PortalId
                    FOR XML PATH ('Item'), ROOT('Settings')
                        ", sqlconn))
                    {
                        sqlcomm.Parameters.Add("@PortalId", SqlDbType.Int).Value = portalId;
                        XmlReader reader = sqlcomm.ExecuteXmlReader();

                        if (reader.MoveToContent() != XmlNodeType.None)
                        {
                            result = reader.ReadOuterXml();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged under a shared module-filter label; the caller sees only the empty
                // string.
                DataAccess.LogException(ex, "LanraVexnews :: Get Module-Filter Settings", 1, PortalController.GetCurrentPortalSettings());
            }

            return result;

        }

        /// <summary>
        /// Returns the same XML as GetNewsModuleCategoryFilterXML. The query text, parameter and
        /// error handling all match, and nothing narrows the result to menu modules, so each
        /// LanraVexnews settings module of the portal is included.
        /// </summary>
        public static string GetMenuCategoryFilterXML(int portalId)
        {
            string result = string.Empty;
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            try
            {
                using (SqlConnection sqlconn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand sqlcomm = new SqlCommand(@"
                    SELECT 
                        " + owner + @"LanraVexnewsModuleSettings.ModuleId AS [@id],
                        Category AS 'CategoryName',
                        (
                        SELECT 
                        " + owner + @"LanraVexnewsModuleSubSettings.ModuleSubSettingName AS [@settingName],
                        " + owner + @"LanraVexnewsModuleSubSettings.ModuleSubSettingValue AS [@settingValue]
                        FROM " + owner + @"LanraVexnewsModuleSubSettings where " + owner + @"LanraVexnewsModuleSubSettings.ModuleId=" + owner + @"LanraVexnewsModuleSettings.ModuleId order by ModuleSubSettingName
                        FOR XML PATH ('Item'), ROOT('SubSettings'), TYPE
                        ) as Itemset
                    FROM 
                        " + owner + @"LanraVexnewsModuleSettings INNER JOIN
                        " + owner + @"ModuleSettings ON " + owner + @"LanraVexnewsModuleSettings.ModuleId = " + owner + @"ModuleSettings.ModuleID INNER JOIN
                        " + owner + @"Modules ON " + owner + @"Modules.ModuleID = " + owner + @"LanraVexnewsModuleSettings.ModuleId
                    WHERE " + owner + @"Modules.PortalID= @PortalId
                    FOR XML PATH ('Item'), ROOT('Settings')
                        ", sqlconn))
                    {
                        sqlcomm.Parameters.Add("@PortalId", SqlDbType.Int).Value = portalId;
                        XmlReader reader = sqlcomm.ExecuteXmlReader();

                        if (reader.MoveToContent() != XmlNodeType.None)
                        {
                            result = reader.ReadOuterXml();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "LanraVexnews :: Get Module-Filter Settings", 1, PortalController.GetCurrentPortalSettings());
            }

            return result;

        }

        /// <summary>
        /// Same query, parameter and error handling as GetNewsModuleCategoryFilterXML. No filter
        /// limits the result to calendar modules, so a calendar export carries every settings
        /// module of the portal with all of its sub-settings.
        /// </summary>
        public static string GetCalendarCategoryFilterXML(int portalId)
        {
            string result = string.Empty;
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            try
            {
                using (SqlConnection sqlconn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand sqlcomm = new SqlCommand(@"
                    SELECT 
                        " + owner + @"LanraVexnewsModuleSettings.ModuleId AS [@id],
                        Category AS 'CategoryName',
                        (
                        SELECT 
                        " + owner + @"LanraVexnewsModuleSubSettings.ModuleSubSettingName AS [@settingName],
                        " + owner + @"LanraVexnewsModuleSubSettings.ModuleSubSettingValue AS [@settingValue]
                        FROM " + owner + @"LanraVexnewsModuleSubSettings where " + owner + @"LanraVexnewsModuleSubSettings.ModuleId=" + owner + @"LanraVexnewsModuleSettings.ModuleId order by ModuleSubSettingName
                        FOR XML PATH ('Item'), ROOT('SubSettings'), TYPE
                        ) as Itemset
                    FROM 
                        " + owner + @"LanraVexnewsModuleSettings INNER JOIN
                        " + owner + @"ModuleSettings ON " + owner + @"LanraVexnewsModuleSettings.ModuleId = " + owner + @"ModuleSettings.ModuleID INNER JOIN
                        " + owner + @"Modules ON " + owner + @"Modules.ModuleID = " + owner + @"LanraVexnewsModuleSettings.ModuleId
                    WHERE " + owner + @"Modules.PortalID= @PortalId
                    FOR XML PATH ('Item'), ROOT('Settings')
                        ", sqlconn))
                    {
                        sqlcomm.Parameters.Add("@PortalId", SqlDbType.Int).Value = portalId;
                        XmlReader reader = sqlcomm.ExecuteXmlReader();

                        if (reader.MoveToContent() != XmlNodeType.None)
                        {
                            result = reader.ReadOuterXml();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "LanraVexnews :: Get Module-Filter Settings", 1, PortalController.GetCurrentPortalSettings());
            }

            return result;

        }

        /// <summary>
        /// Same query and result as GetNewsModuleCategoryFilterXML. Search modules are not singled
        /// out; each module with a LanraVexnewsModuleSettings row in the portal becomes an Item.
        /// </summary>
        public static string GetSearchCategoryFilterXML(int portalId)
        {
            string result = string.Empty;
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            try
            {
                using (SqlConnection sqlconn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand sqlcomm = new SqlCommand(@"
                    SELECT 
                        " + owner + @"LanraVexnewsModuleSettings.ModuleId AS [@id],
                        Category AS 'CategoryName',
                        (
                        SELECT 
                        " + owner + @"LanraVexnewsModuleSubSettings.ModuleSubSettingName AS [@settingName],
                        " + owner + @"LanraVexnewsModuleSubSettings.ModuleSubSettingValue AS [@settingValue]
                        FROM " + owner + @"LanraVexnewsModuleSubSettings where " + owner + @"LanraVexnewsModuleSubSettings.ModuleId=" + owner + @"LanraVexnewsModuleSettings.ModuleId order by ModuleSubSettingName
                        FOR XML PATH ('Item'), ROOT('SubSettings'), TYPE
                        ) as Itemset
                    FROM 
                        " + owner + @"LanraVexnewsModuleSettings INNER JOIN
                        " + owner + @"ModuleSettings ON " + owner + @"LanraVexnewsModuleSettings.ModuleId = " + owner + @"ModuleSettings.ModuleID INNER JOIN
                        " + owner + @"Modules ON " + owner + @"Modules.ModuleID = " + owner + @"LanraVexnewsModuleSettings.ModuleId
                    WHERE " + owner + @"Modules.PortalID= @PortalId
                    FOR XML PATH ('Item'), ROOT('Settings')
                        ", sqlconn))
                    {
                        sqlcomm.Parameters.Add("@PortalId", SqlDbType.Int).Value = portalId;
                        XmlReader reader = sqlcomm.ExecuteXmlReader();

                        if (reader.MoveToContent() != XmlNodeType.None)
                        {
                            result = reader.ReadOuterXml();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "LanraVexnews :: Get Module-Filter Settings", 1, PortalController.GetCurrentPortalSettings());
            }

            return result;

        }

        /// <summary>
        /// Same query and result as GetNewsModuleCategoryFilterXML, including the shared log label
        /// on failure. Tag-cloud modules are exported together with every other settings module of
        /// the portal.
        /// </summary>
        public static string GetTagCloudCategoryFilterXML(int portalId)
        {
            string result = string.Empty;
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            try
            {
                using (SqlConnection sqlconn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand sqlcomm = new SqlCommand(@"
                    SELECT 
                        " + owner + @"LanraVexnewsModuleSettings.ModuleId AS [@id],
                        Category AS 'CategoryName',
                        (
                        SELECT 
                        " + owner + @"LanraVexnewsModuleSubSettings.ModuleSubSettingName AS [@settingName],
                        " + owner + @"LanraVexnewsModuleSubSettings.ModuleSubSettingValue AS [@settingValue]
                        FROM " + owner + @"LanraVexnewsModuleSubSettings where " + owner + @"LanraVexnewsModuleSubSettings.ModuleId=" + owner + @"LanraVexnewsModuleSettings.ModuleId order by ModuleSubSettingName
                        FOR XML PATH ('Item'), ROOT('SubSettings'), TYPE
                        ) as Itemset
                    FROM 
                        " + owner + @"LanraVexnewsModuleSettings INNER JOIN
                        " + owner + @"ModuleSettings ON " + owner + @"LanraVexnewsModuleSettings.ModuleId = " + owner + @"ModuleSettings.ModuleID INNER JOIN
                        " + owner + @"Modules ON " + owner + @"Modules.ModuleID = " + owner + @"LanraVexnewsModuleSettings.ModuleId
                    WHERE " + owner + @"Modules.PortalID= @PortalId
                    FOR XML PATH ('Item'), ROOT('Settings')
                        ", sqlconn))
                    {
                        sqlcomm.Parameters.Add("@PortalId", SqlDbType.Int).Value = portalId;
                        XmlReader reader = sqlcomm.ExecuteXmlReader();

                        if (reader.MoveToContent() != XmlNodeType.None)
                        {
                            result = reader.ReadOuterXml();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "LanraVexnews :: Get Module-Filter Settings", 1, PortalController.GetCurrentPortalSettings());
            }

            return result;

        }

        /// <summary>
        /// Same query and result as GetNewsModuleCategoryFilterXML. The tree-view name does not
        /// change which modules are read; sub-setting values are exported without mapper
        /// translation.
        /// </summary>
        public static string GetTreeViewCategoryFilterXML(int portalId)
        {
            string result = string.Empty;
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            try
            {
                using (SqlConnection sqlconn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand sqlcomm = new SqlCommand(@"
                    SELECT 
                        " + owner + @"LanraVexnewsModuleSettings.ModuleId AS [@id],
                        Category AS 'CategoryName',
                        (
                        SELECT 
                        " + owner + @"LanraVexnewsModuleSubSettings.ModuleSubSettingName AS [@settingName],
                        " + owner + @"LanraVexnewsModuleSubSettings.ModuleSubSettingValue AS [@settingValue]
                        FROM " + owner + @"LanraVexnewsModuleSubSettings where " + owner + @"LanraVexnewsModuleSubSettings.ModuleId=" + owner + @"LanraVexnewsModuleSettings.ModuleId order by ModuleSubSettingName
                        FOR XML PATH ('Item'), ROOT('SubSettings'), TYPE
                        ) as Itemset
                    FROM 
                        " + owner + @"LanraVexnewsModuleSettings INNER JOIN
                        " + owner + @"ModuleSettings ON " + owner + @"LanraVexnewsModuleSettings.ModuleId = " + owner + @"ModuleSettings.ModuleID INNER JOIN
                        " + owner + @"Modules ON " + owner + @"Modules.ModuleID = " + owner + @"LanraVexnewsModuleSettings.ModuleId
                    WHERE " + owner + @"Modules.PortalID= @PortalId
                    FOR XML PATH ('Item'), ROOT('Settings')
                        ", sqlconn))
                    {
                        sqlcomm.Parameters.Add("@PortalId", SqlDbType.Int).Value = portalId;
                        XmlReader reader = sqlcomm.ExecuteXmlReader();

                        if (reader.MoveToContent() != XmlNodeType.None)
                        {
                            result = reader.ReadOuterXml();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "LanraVexnews :: Get Module-Filter Settings", 1, PortalController.GetCurrentPortalSettings());
            }

            return result;

        }

        /// <summary>
        /// Same query and result as GetNewsModuleCategoryFilterXML. Filter-menu modules are not
        /// separated from the rest, and errors are logged under the shared module-filter label.
        /// </summary>
        public static string GetFilterMenuCategoryFilterXML(int portalId)
        {
            string result = string.Empty;
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            try
            {
                using (SqlConnection sqlconn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand sqlcomm = new SqlCommand(@"
                    SELECT 
                        " + owner + @"LanraVexnewsModuleSettings.ModuleId AS [@id],
                        Category AS 'CategoryName',
                        (
                        SELECT 
                        " + owner + @"LanraVexnewsModuleSubSettings.ModuleSubSettingName AS [@settingName],
                        " + owner + @"LanraVexnewsModuleSubSettings.ModuleSubSettingValue AS [@settingValue]
                        FROM " + owner + @"LanraVexnewsModuleSubSettings where " + owner + @"LanraVexnewsModuleSubSettings.ModuleId=" + owner + @"LanraVexnewsModuleSettings.ModuleId order by ModuleSubSettingName
                        FOR XML PATH ('Item'), ROOT('SubSettings'), TYPE
                        ) as Itemset
                    FROM 
                        " + owner + @"LanraVexnewsModuleSettings INNER JOIN
                        " + owner + @"ModuleSettings ON " + owner + @"LanraVexnewsModuleSettings.ModuleId = " + owner + @"ModuleSettings.ModuleID INNER JOIN
                        " + owner + @"Modules ON " + owner + @"Modules.ModuleID = " + owner + @"LanraVexnewsModuleSettings.ModuleId
                    WHERE " + owner + @"Modules.PortalID= @PortalId
                    FOR XML PATH ('Item'), ROOT('Settings')
                        ", sqlconn))
                    {
                        sqlcomm.Parameters.Add("@PortalId", SqlDbType.Int).Value = portalId;
                        XmlReader reader = sqlcomm.ExecuteXmlReader();

                        if (reader.MoveToContent() != XmlNodeType.None)
                        {
                            result = reader.ReadOuterXml();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "LanraVexnews :: Get Module-Filter Settings", 1, PortalController.GetCurrentPortalSettings());
            }

            return result;

        }
        /// <summary>
        /// Uses the same Item/CategoryName/Itemset layout as GetNewsModuleCategoryFilterXML.
        /// Sub-setting values that name another module are turned back into old module ids through
        /// LanraVexnewsModuleMapper before export. Errors are logged under their own label and give
        /// an empty string.
        /// </summary>
        public static string GetAllNewsModulesCategoryFilterXML(int portalId)
        {
            string result = string.Empty;
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            try
            {
                using (SqlConnection sqlconn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // For moduleTabId, openDetailsIn, openArchiveIn, newsModuleId,
                    // newsSliderModuleId, openInTab, openInModule, searchModuleId and
                    // detailsModuleId, the value becomes the OldModuleID of the mapper row whose
                    // NewModuleID equals the value or ends it after a non-digit. Example with
                    // mapper row 33→120: '120' and '57-120' both become 33, and the '57-' part is
                    // dropped. '1120' does not match. No match gives NULL and the attribute is
                    // left out. Two matches make the scalar subquery fail, so the export is logged
                    // and comes back empty.
                    using (SqlCommand sqlcomm = new SqlCommand(@"
                    SELECT 
                        " + owner + @"LanraVexnewsModuleSettings.ModuleId AS [@id],
                        Category AS 'CategoryName',
                        (
                        SELECT 
                        " + owner + @"LanraVexnewsModuleSubSettings.ModuleSubSettingName AS [@settingName],
                        (CASE WHEN " + owner + @"LanraVexnewsModuleSubSettings.ModuleSubSettingName = 'moduleTabId' THEN (SELECT oldModuleID FROM LanraVexnewsModuleMapper WHERE " + owner + @"LanraVexnewsModuleSubSettings.ModuleSubSettingValue = CONVERT(nvarchar(max), newModuleId) OR " + owner + @"LanraVexnewsModuleSubSettings.ModuleSubSettingValue LIKE '%[^0-9]' + CONVERT(nvarchar(max), newModuleId)) WHEN " + owner + @"LanraVexnewsModuleSubSettings.ModuleSubSettingName = 'openDetailsIn' THEN (SELECT oldModuleID FROM LanraVexnewsModuleMapper WHERE " + owner + @"LanraVexnewsModuleSubSettings.ModuleSubSettingValue = CONVERT(nvarchar(max), newModuleId) OR " + owner + @"LanraVexnewsModuleSubSettings.ModuleSubSettingValue LIKE '%[^0-9]' + CONVERT(nvarchar(max), newModuleId)) WHEN " + owner + @"LanraVexnewsModuleSubSettings.ModuleSubSettingName = 'openArchiveIn' THEN (SELECT oldModuleID FROM LanraVexnewsModuleMapper WHERE " + owner + @"LanraVexnewsModuleSubSettings.ModuleSubSettingValue = CONVERT(nvarchar(max), newModuleId) OR " + owner + @"LanraVexnewsModuleSubSettings.ModuleSubSettingValue LIKE '%[^0-9]' + CONVERT(nvarchar(max), newModuleId)) WHEN " + owner + @"LanraVexnewsModuleSubSettings.ModuleSubSettingName = 'newsModuleId' THEN (SELECT oldModuleID FROM LanraVexnewsModuleMapper WHERE " + owner + @"LanraVexnewsModuleSubSettings.ModuleSubSettingValue = CONVERT(nvarchar(max), newModuleId) OR " + owner + @"LanraVexnewsModuleSubSettings.ModuleSubSettingValue LIKE '%[^0-9]' + CONVERT(nvarchar(max), newModuleId)) WHEN " + owner + @"LanraVexnewsModuleSubSettings.ModuleSubSettingName = 'newsSliderModuleId' THEN (SELECT oldModuleID FROM LanraVexnewsModuleMapper WHERE " + owner + @"LanraVexnewsModuleSubSettings.ModuleSubSettingValue = CONVERT(nvarchar(max), newModuleId) OR " + owner + @"LanraVexnewsModuleSubSettings.ModuleSubSettingValue LIKE '%[^0-9]' + CONVERT(nvarchar(max), newModuleId)) WHEN " + owner + @"LanraVexnewsModuleSubSettings.ModuleSubSettingName = 'openInTab' THEN (SELECT oldModuleID FROM LanraVexnewsModuleMapper WHERE " + owner + @"LanraVexnewsModuleSubSettings.ModuleSubSettingValue = CONVERT(nvarchar(max), newModuleId) OR " + owner + @"LanraVexnewsModuleSubSettings.ModuleSubSettingValue LIKE '%[^0-9]' + CONVERT(nvarchar(max), newModuleId)) WHEN " + owner + @"LanraVexnewsModuleSubSettings.ModuleSubSettingName = 'openInModule' THEN (SELECT oldModuleID FROM LanraVexnewsModuleMapper WHERE " + owner + @"LanraVexnewsModuleSubSettings.ModuleSubSettingValue = CONVERT(nvarchar(max), newModuleId) OR " + owner + @"LanraVexnewsModuleSubSettings.ModuleSubSettingValue LIKE '%[^0-9]' + CONVERT(nvarchar(max), newModuleId)) WHEN " + owner + @"LanraVexnewsModuleSubSettings.ModuleSubSettingName = 'searchModuleId' THEN (SELECT oldModuleID FROM LanraVexnewsModuleMapper WHERE " + owner + @"LanraVexnewsModuleSubSettings.ModuleSubSettingValue = CONVERT(nvarchar(max), newModuleId) OR " + owner + @"LanraVexnewsModuleSubSettings.ModuleSubSettingValue LIKE '%[^0-9]' + CONVERT(nvarchar(max), newModuleId)) WHEN " + owner + @"LanraVexnewsModuleSubSettings.ModuleSubSettingName = 'openDetailsIn' THEN (SELECT oldModuleID FROM LanraVexnewsModuleMapper WHERE " + owner + @"LanraVexnewsModuleSubSettings.ModuleSubSettingValue = CONVERT(nvarchar(max), newModuleId) OR " + owner + @"LanraVexnewsModuleSubSettings.ModuleSubSettingValue LIKE '%[^0-9]' + CONVERT(nvarchar(max), newModuleId)) WHEN " + owner + @"LanraVexnewsModuleSubSettings.ModuleSubSettingName = 'detailsModuleId' THEN (SELECT oldModuleID FROM LanraVexnewsModuleMapper WHERE " + owner + @"LanraVexnewsModuleSubSettings.ModuleSubSettingValue = CONVERT(nvarchar(max), newModuleId) OR " + owner + @"LanraVexnewsModuleSubSettings.ModuleSubSettingValue LIKE '%[^0-9]' + CONVERT(nvarchar(max), newModuleId))  ELSE " + owner + @"LanraVexnewsModuleSubSettings.ModuleSubSettingValue END) as [@settingValue]

                        FROM " + owner + @"LanraVexnewsModuleSubSettings where " + owner + @"LanraVexnewsModuleSubSettings.ModuleId=" + owner + @"LanraVexnewsModuleSettings.ModuleId order by ModuleSubSettingName
                        FOR XML PATH ('Item'), ROOT('SubSettings'), TYPE
                        ) as Itemset
                    FROM 
                        " + owner + @"LanraVexnewsModuleSettings INNER JOIN
                        " + owner + @"ModuleSettings ON " + owner + @"LanraVexnewsModuleSettings.ModuleId = " + owner + @"ModuleSettings.ModuleID INNER JOIN
                        " + owner + @"Modules ON " + owner + @"Modules.ModuleID = " + owner + @"LanraVexnewsModuleSettings.ModuleId
                    WHERE " + owner + @"Modules.PortalID= @PortalId
                    FOR XML PATH ('Item'), ROOT('Settings')
                        ", sqlconn))
                    {
                        sqlcomm.Parameters.Add("@PortalId", SqlDbType.Int).Value = portalId;
                        XmlReader reader = sqlcomm.ExecuteXmlReader();

                        if (reader.MoveToContent() != XmlNodeType.None)
                        {
                            result = reader.ReadOuterXml();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any SQL error, including a subquery with several matching mapper rows, is logged
                // here and returns the empty string.
                DataAccess.LogException(ex, "LanraVexnews :: Get All Module-Filter Settings", 1, PortalController.GetCurrentPortalSettings());
            }

            return result;

        }

        /// <summary>
        /// Custom-fields export for one module id; the worker receives a null portal id.
        /// </summary>
        public static string GetNewsModulesCustomFieldsFilterXMLByModuleId(int moduleId)
        {
            return GetNewsModulesCustomFieldsFilterXML(null, moduleId);
        }

        /// <summary>
        /// Custom-fields export for every qualifying module of a portal; the worker receives a null
        /// module id.
        /// </summary>
        public static string GetNewsModulesCustomFieldsFilterXMLByPortalId(int portalId)
        {
            return GetNewsModulesCustomFieldsFilterXML(portalId, null);
        }


        /// <summary>
        /// Builds the module-id subquery for whichever argument is set and splices it into an IN
        /// clause of the usual settings export. Only the matching parameter is bound. The output
        /// layout equals GetNewsModuleCategoryFilterXML's, and values are not translated through
        /// the mapper.
        /// </summary>
        private static string GetNewsModulesCustomFieldsFilterXML(int? portalId, int? moduleId)
        {
            // Exactly one selector must be given. (null, null) and (5, 12) both return "" without
            // touching the database.
            if ((portalId == null && moduleId == null) || (portalId != null && moduleId != null))
                return string.Empty;

            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            string whereCondition = string.Empty;

            // The INTERSECT keeps module ids that meet all four tests. The module is in the
            // portal, or has the given id. It has a 'NewsModuleType' setting row. It has some
            // setting row whose value is 'Custom Fields Module'. It has a
            // LanraVexnewsModuleSettings row. The two ModuleSettings tests are separate row sets,
            // not one name/value pair.
            if (portalId != null)
            {
                whereCondition = @"
                         SELECT " + owner + @"Modules.ModuleID FROM " + owner + @"Modules WHERE " + owner + @"Modules.PortalID= @PortalId" +
                @" INTERSECT
                        SELECT " + owner + @"ModuleSettings.ModuleID FROM " + owner + @"ModuleSettings WHERE " + owner + @"ModuleSettings.SettingName = 'NewsModuleType'" +
                @" INTERSECT
                        SELECT " + owner + @"ModuleSettings.ModuleID FROM " + owner + @"ModuleSettings WHERE " + owner + @"ModuleSettings.SettingValue = 'Custom Fields Module'" +
                @" INTERSECT
                        SELECT " + owner + @"LanraVexnewsModuleSettings.ModuleID FROM " + owner + @"LanraVexnewsModuleSettings";
            }
            else
            {
                // By module id, the first set holds at most that one id, so the INTERSECT yields
                // that id or nothing.
                whereCondition = @"
                         SELECT " + owner + @"Modules.ModuleID FROM " + owner + @"Modules WHERE " + owner + @"Modules.ModuleID= @ModuleId" +
                @" INTERSECT
                        SELECT " + owner + @"ModuleSettings.ModuleID FROM " + owner + @"ModuleSettings WHERE " + owner + @"ModuleSettings.SettingName = 'NewsModuleType'" +
                @" INTERSECT
                        SELECT " + owner + @"ModuleSettings.ModuleID FROM " + owner + @"ModuleSettings WHERE " + owner + @"ModuleSettings.SettingValue = 'Custom Fields Module'" +
                @" INTERSECT
                        SELECT " + owner + @"LanraVexnewsModuleSettings.ModuleID FROM " + owner + @"LanraVexnewsModuleSettings";
            }

            string result = string.Empty;

            try
            {
                using (SqlConnection sqlconn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand sqlcomm = new SqlCommand(@"
                    SELECT 
                        " + owner + @"LanraVexnewsModuleSettings.ModuleId AS [@id],
                        Category AS 'CategoryName',
                        (
                        SELECT 
                        " + owner + @"LanraVexnewsModuleSubSettings.ModuleSubSettingName AS [@settingName],
                        " + owner + @"LanraVexnewsModuleSubSettings.ModuleSubSettingValue AS [@settingValue]
                        FROM " + owner + @"LanraVexnewsModuleSubSettings where " + owner + @"LanraVexnewsModuleSubSettings.ModuleId=" + owner + @"LanraVexnewsModuleSettings.ModuleId order by ModuleSubSettingName
                        FOR XML PATH ('Item'), ROOT('SubSettings'), TYPE
                        ) as Itemset
                    FROM 
                        " + owner + @"LanraVexnewsModuleSettings INNER JOIN
                        " + owner + @"ModuleSettings ON " + owner + @"LanraVexnewsModuleSettings.ModuleId = " + owner + @"ModuleSettings.ModuleID INNER JOIN
                        " + owner + @"Modules ON " + owner + @"Modules.ModuleID = " + owner + @"LanraVexnewsModuleSettings.ModuleId
                    WHERE " + owner + @"Modules.ModuleID in (" + whereCondition + @") 
                    FOR XML PATH ('Item'), ROOT('Settings')
                        ", sqlconn))
                    {
                        // Only the parameter named in the chosen subquery is added; the other name
                        // does not appear in the command text.
                        if (portalId != null)
                            sqlcomm.Parameters.Add("@PortalId", SqlDbType.Int).Value = portalId;
                        else
                            sqlcomm.Parameters.Add("@ModuleId", SqlDbType.Int).Value = moduleId;

                        XmlReader reader = sqlcomm.ExecuteXmlReader();

                        if (reader.MoveToContent() != XmlNodeType.None)
                        {
                            result = reader.ReadOuterXml();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "LanraVexnews :: Get Module-Filter Settings", 1, PortalController.GetCurrentPortalSettings());
            }

            return result;

        }

        /// <summary>
        /// Reads every OldModuleID → NewModuleID row stored for the portal into a dictionary keyed
        /// by old id. With no rows the dictionary is empty. Errors are logged, and whatever was
        /// read so far is returned.
        /// </summary>
        public static Dictionary<int, int> GetNewsModuleIDMapper(int portalId)
        {
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            Dictionary<int, int> oldNewModuleId = new Dictionary<int, int>();

            try
            {
                using (SqlConnection sqlconn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand sqlcomm = new SqlCommand(@"
                    select OldModuleID, NewModuleID from " + owner + @"LanraVexnewsModuleMapper where portalId = @PortalId", sqlconn))
                    {


                        sqlcomm.Parameters.Add("@PortalId", SqlDbType.Int).Value = portalId;

                        using (SqlDataReader dr = sqlcomm.ExecuteReader(CommandBehavior.SingleResult))
                        {
                            if (dr.HasRows)
                            {
                                while (dr.Read())
                                {
                                    // Add throws ArgumentException on an old id that is already
                                    // present. The catch below logs it, and the entries read
                                    // before that row are still returned.
                                    oldNewModuleId.Add(Convert.ToInt32(dr["OldModuleID"]), Convert.ToInt32(dr["NewModuleID"]));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "LanraVexnews :: Get Old-New ModuleId Mapper", 1, PortalController.GetCurrentPortalSettings());
            }

            return oldNewModuleId;

        }


        /// <summary>
        /// Records that a module now exists under a new id, tagged with the portal. The insert runs
        /// only when the exact old/new pair is absent, so repeated calls with the same pair add
        /// nothing. A different new id for the same old id adds a second row. Errors are logged,
        /// not thrown.
        /// </summary>
        public static void InsertNewsModuleIDMapper(int portalId, int oldModuleId, int newModuleId)
        {
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            try
            {
                using (SqlConnection sqlconn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The existence test looks only at OldModuleID and NewModuleID, not PortalId.
                    // A pair already stored under another portal is therefore not inserted again.
                    using (SqlCommand sqlcomm = new SqlCommand(@"
                        IF NOT EXISTS(select 1 from " + owner + @"LanraVexnewsModuleMapper where OldModuleID = @OldModuleID and NewModuleID = @NewModuleID)
							INSERT INTO " + owner + @"LanraVexnewsModuleMapper (PortalId, OldModuleID, NewModuleID) values (@PortalId, @OldModuleID, @NewModuleID)", sqlconn))
                    {

                        sqlcomm.Parameters.Add("@PortalId", SqlDbType.Int).Value = portalId;
                        sqlcomm.Parameters.Add("@OldModuleID", SqlDbType.Int).Value = oldModuleId;
                        sqlcomm.Parameters.Add("@NewModuleID", SqlDbType.Int).Value = newModuleId;

                        sqlcomm.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "LanraVexnews :: Get Old-New ModuleId Mapper", 1, PortalController.GetCurrentPortalSettings());
            }
        }



        /// <summary>
        /// Sets the AutoAddChildCategories flag on one module's LanraVexnewsModuleSettings row, but
        /// only when moduleName is one of the recognised LanraVexnews module names. A module with
        /// no settings row is not inserted; the UPDATE just affects zero rows. Errors are logged,
        /// not thrown.
        /// </summary>
        public static void UpdateModuleFilterSettings(int moduleId, bool autoAddChildCategories, string moduleName)
        {
            try
            {
                using (SqlConnection sqlconn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    string query = string.Empty;

                    // Every listed case builds the same UPDATE, so the switch only decides whether
                    // one runs. Example: 'LanraVexnewsTreeView' updates the row.
                    // 'LanraVexnewsClassifieds', an empty string or null fall to default, and
                    // nothing is written.
                    switch (moduleName)
                    {
                        case "LanraVexnewsSlider":
                            query = @"UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnewsModuleSettings SET AutoAddChildCategories = @AutoAddChildCategories WHERE (ModuleId = @ModuleId)";
                            break;

                        case "LanraVexnews":
                            query = @"UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnewsModuleSettings SET AutoAddChildCategories = @AutoAddChildCategories WHERE (ModuleId = @ModuleId)";
                            break;

                        case "LanraVexnewsFeed":
                            query = @"UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnewsModuleSettings SET AutoAddChildCategories = @AutoAddChildCategories WHERE (ModuleId = @ModuleId)";
                            break;

                        case "LanraVexnewsCalendar":
                            query = @"UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnewsModuleSettings SET AutoAddChildCategories = @AutoAddChildCategories WHERE (ModuleId = @ModuleId)";
                            break;

                        case "LanraVexnewsMenu":
                            query = @"UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnewsModuleSettings SET AutoAddChildCategories = @AutoAddChildCategories WHERE (ModuleId = @ModuleId)";
                            break;

                        case "LanraVexnewsSearch":
                            query = @"UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnewsModuleSettings SET AutoAddChildCategories = @AutoAddChildCategories WHERE (ModuleId = @ModuleId)";
                            break;

                        case "LanraVexnewsTagCloud":
                            query = @"UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnewsModuleSettings SET AutoAddChildCategories = @AutoAddChildCategories WHERE (ModuleId = @ModuleId)";
                            break;

                        case "LanraVexnewsTreeView":
                            query = @"UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnewsModuleSettings SET AutoAddChildCategories = @AutoAddChildCategories WHERE (ModuleId = @ModuleId)";
                            break;

                        case "LanraVexnewsFilterMenu":
                            query = @"UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnewsModuleSettings SET AutoAddChildCategories = @AutoAddChildCategories WHERE (ModuleId = @ModuleId)";
                            break;

                        case "LanraVexnewsWidgets":
                            query = @"UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnewsModuleSettings SET AutoAddChildCategories = @AutoAddChildCategories WHERE (ModuleId = @ModuleId)";
                            break;

                        default:
                            break;
                    }

                    // An empty query means the name was not recognised. The connection was still
                    // obtained, but no command is sent.
                    if (query.Length > 0)
                    {
                        using (SqlCommand sqlcomm = new SqlCommand(query, sqlconn))
                        {
                            sqlcomm.Parameters.Add("@ModuleId", SqlDbType.Int).Value = moduleId;
                            // The bool is sent as a SQL bit: true as 1, false as 0.
                            sqlcomm.Parameters.Add("@AutoAddChildCategories", SqlDbType.Bit).Value = autoAddChildCategories;
                            sqlcomm.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "LanraVexnews :: Update Module Filter Settings", 1, PortalController.GetCurrentPortalSettings());
            }
        }


        /// <summary>
        /// Lists the portal's 'Category Content' modules that appear as new ids in the mapper, with
        /// their old id and the value of their openDetailsIn row in ModuleSubSettings. The rows go
        /// into a DataSet table named NewsSettings. Exceptions are not caught here.
        /// </summary>
        public static DataSet GetNewsModuleSettingsWhereToOpen(int portalId)
        {
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            DataSet dsSettings = new DataSet();
            using (SqlConnection sqlconn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // Every join is an inner join, so all conditions are required. A module without an
                // openInTab row in LanraVexnewsModuleSubSettings, or without openDetailsIn in
                // ModuleSubSettings, is left out, even though only openDetailsIn is selected.
                using (SqlCommand sqlcomm = new SqlCommand("Select Modules.ModuleId, LanraVexnewsModuleMapper.NewModuleID, LanraVexnewsModuleMapper.OldModuleID, ModuleSettings.SettingValue, ModuleSubSettings.ModuleSubSettingValue from " + owner + @"Modules 
join LanraVexnewsModuleMapper on " + owner + @"Modules.ModuleID = LanraVexnewsModuleMapper.NewModuleID
join LanraVexnewsModuleSettings on " + owner + @"Modules.ModuleId = LanraVexnewsModuleSettings.ModuleID
join " + owner + @"ModuleSettings on " + owner + @"Modules.ModuleId = ModuleSettings.ModuleID
join ModuleSubSettings on ModuleSubSettings.ModuleSubSettingName = 'openDetailsIn' and ModuleSubSettings.ModuleId = LanraVexnewsModuleSettings.ModuleId
JOIN LanraVexnewsModuleSubSettings ON LanraVexnewsModuleSubSettings.ModuleSubSettingName = 'openInTab' and LanraVexnewsModuleSubSettings.ModuleId = LanraVexnewsModuleSettings.ModuleId
where ModuleSettings.SettingName = 'NewsModuleType' and ModuleSettings.SettingValue = 'Category Content' and Modules.PortalId = @PortalId", sqlconn))
                {
                    sqlcomm.Parameters.Add("@PortalId", SqlDbType.Int).Value = portalId;
                    using (SqlDataAdapter sqlData = new SqlDataAdapter(sqlcomm))
                    {
                        sqlData.Fill(dsSettings, "NewsSettings");
                    }

                }
            }
            return dsSettings;
        }

        /// <summary>
        /// Overwrites the openInTab sub-setting of one module, the row
        /// GetNewsModuleSettingsWhereToOpen required to exist. No row is created if there is none,
        /// and exceptions reach the caller.
        /// </summary>
        public static void UpdateNewsModuleSettingsWhereToOpen(int moduleId, string openInTab)
        {
            using (SqlConnection sqlconn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand sqlcomm = new SqlCommand("UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnewsModuleSubSettings SET ModuleSubSettingValue = @ModuleSubSettingValue WHERE ModuleSubSettingName = 'openInTab' and ModuleId = @ModuleId", sqlconn))
                {
                    sqlcomm.Parameters.Add("@ModuleId", SqlDbType.Int).Value = moduleId;
                    // Sent as nvarchar with size 50; SqlClient cuts a longer string to 50
                    // characters.
                    sqlcomm.Parameters.Add("@ModuleSubSettingValue", SqlDbType.NVarChar, 50).Value = openInTab;
                    sqlcomm.ExecuteNonQuery();
                }
            }
        }


        /// <summary>
        /// Lists the portal's 'Calendar' modules that appear as new ids in the mapper, with their
        /// old id and their openDetailsIn value from ModuleSubSettings, in a table named
        /// CalendarSettings. Exceptions reach the caller.
        /// </summary>
        public static DataSet GetCalendarSettingsWhereToOpen(int portalId)
        {
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            DataSet dsSettings = new DataSet();
            using (SqlConnection sqlconn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // Extra aliased inner joins require openInTab, openEventDetailsIn,
                // monthlyArchiveModule and detailsModule rows in LanraVexnewsModuleSubSettings.
                // Three of these are the rows UpdateCalendarSettingsWhereToOpen rewrites. None of
                // their values is selected.
                using (SqlCommand sqlcomm = new SqlCommand("Select Modules.ModuleId, LanraVexnewsModuleMapper.NewModuleID, LanraVexnewsModuleMapper.OldModuleID, ModuleSubSettings.ModuleSubSettingValue from " + owner + @"Modules 
join LanraVexnewsModuleMapper on " + owner + @"Modules.ModuleID = LanraVexnewsModuleMapper.NewModuleID
join LanraVexnewsModuleSettings on " + owner + @"Modules.ModuleId = LanraVexnewsModuleSettings.ModuleID
join " + owner + @"ModuleSettings on " + owner + @"Modules.ModuleId = ModuleSettings.ModuleID
join ModuleSubSettings on ModuleSubSettings.ModuleSubSettingName = 'openDetailsIn' and ModuleSubSettings.ModuleId = LanraVexnewsModuleSettings.ModuleId
JOIN LanraVexnewsModuleSubSettings ON LanraVexnewsModuleSubSettings.ModuleSubSettingName = 'openInTab' and LanraVexnewsModuleSubSettings.ModuleId = LanraVexnewsModuleSettings.ModuleId

JOIN LanraVexnewsModuleSubSettings as [LanraVexnewsModuleSubSettings1] ON LanraVexnewsModuleSubSettings1.ModuleSubSettingName = 'openEventDetailsIn' and LanraVexnewsModuleSubSettings1.ModuleId = LanraVexnewsModuleSettings.ModuleId
JOIN LanraVexnewsModuleSubSettings as [LanraVexnewsModuleSubSettings2] ON LanraVexnewsModuleSubSettings2.ModuleSubSettingName = 'monthlyArchiveModule' and LanraVexnewsModuleSubSettings2.ModuleId = LanraVexnewsModuleSettings.ModuleId
JOIN LanraVexnewsModuleSubSettings as [LanraVexnewsModuleSubSettings3] ON LanraVexnewsModuleSubSettings3.ModuleSubSettingName = 'detailsModule' and LanraVexnewsModuleSubSettings3.ModuleId = LanraVexnewsModuleSettings.ModuleId

where ModuleSettings.SettingName = 'NewsModuleType' and ModuleSettings.SettingValue = 'Calendar' and Modules.PortalId = @PortalId", sqlconn))
                {
                    sqlcomm.Parameters.Add("@PortalId", SqlDbType.Int).Value = portalId;
                    using (SqlDataAdapter sqlData = new SqlDataAdapter(sqlcomm))
                    {
                        sqlData.Fill(dsSettings, "CalendarSettings");
                    }

                }
            }
            return dsSettings;
        }

        /// <summary>
        /// Rewrites three sub-settings of one calendar module in a single statement. Rows that do
        /// not exist are not created, other sub-settings are untouched, and exceptions reach the
        /// caller.
        /// </summary>
        public static void UpdateCalendarSettingsWhereToOpen(int moduleId, string openEventDetails, string monthlyArchiveModule, string detailsModule)
        {
            using (SqlConnection sqlconn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // The WHERE limits the update to the three names, and the CASE picks each row's
                // value by its name. detailsModule is reached only through ELSE, so a name added
                // to the IN list without its own WHEN would also receive @DetailsModule.
                using (SqlCommand sqlcomm = new SqlCommand("UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnewsModuleSubSettings SET ModuleSubSettingValue = CASE ModuleSubSettingName WHEN 'openEventDetailsIn' THEN @OpenEventDetailsIn WHEN 'monthlyArchiveModule' THEN @MonthlyArchiveModule ELSE @DetailsModule END WHERE ModuleSubSettingName IN ('openEventDetailsIn', 'monthlyArchiveModule', 'detailsModule') and ModuleId = @ModuleId", sqlconn))
                {
                    sqlcomm.Parameters.Add("@ModuleId", SqlDbType.Int).Value = moduleId;
                    sqlcomm.Parameters.Add("@OpenEventDetailsIn", SqlDbType.NVarChar, 50).Value = openEventDetails;
                    sqlcomm.Parameters.Add("@MonthlyArchiveModule", SqlDbType.NVarChar, 50).Value = monthlyArchiveModule;
                    sqlcomm.Parameters.Add("@DetailsModule", SqlDbType.NVarChar, 50).Value = detailsModule;
                    sqlcomm.ExecuteNonQuery();
                }
            }
        }


        /// <summary>
        /// Union of two row sets into "MenuSettings": 'Custom Fields Module' modules with a
        /// detailsModule sub-setting, and 'Category Content' modules with openDetailsIn. The join
        /// on LanraVexnewsModuleSettings1 keeps only modules whose old id still has a settings row.
        /// UNION also removes duplicate rows across the two parts.
        /// </summary>
        public static DataSet GetMenuSettingsWhereToOpen(int portalId)
        {
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            DataSet dsSettings = new DataSet();
            using (SqlConnection sqlconn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // Both halves select the same five columns, which UNION needs. SettingValue shows
                // each row's module type. ModuleSubSettingValue holds detailsModule for
                // custom-fields modules and openDetailsIn for category-content ones.
                using (SqlCommand sqlcomm = new SqlCommand("Select Modules.ModuleId, LanraVexnewsModuleMapper.NewModuleID, LanraVexnewsModuleMapper.OldModuleID, ModuleSettings.SettingValue, ModuleSubSettings.ModuleSubSettingValue from " + owner + @"Modules 
join LanraVexnewsModuleMapper on " + owner + @"Modules.ModuleID = LanraVexnewsModuleMapper.NewModuleID
join LanraVexnewsModuleSettings on " + owner + @"Modules.ModuleId = LanraVexnewsModuleSettings.ModuleID
join " + owner + @"ModuleSettings on " + owner + @"Modules.ModuleId = ModuleSettings.ModuleID
JOIN LanraVexnewsModuleSettings as [LanraVexnewsModuleSettings1] ON LanraVexnewsModuleSettings1.ModuleId = [LanraVexnewsModuleMapper].OldModuleID
join ModuleSubSettings on ModuleSubSettings.ModuleSubSettingName = 'detailsModule' and ModuleSubSettings.ModuleId = LanraVexnewsModuleSettings.ModuleId
where ModuleSettings.SettingName = 'NewsModuleType' and ModuleSettings.SettingValue = 'Custom Fields Module' and Modules.PortalId = @PortalId
union 
Select Modules.ModuleId, LanraVexnewsModuleMapper.NewModuleID, LanraVexnewsModuleMapper.OldModuleID, ModuleSettings.SettingValue, ModuleSubSettings.ModuleSubSettingValue from " + owner + @"Modules 
join LanraVexnewsModuleMapper on " + owner + @"Modules.ModuleID = LanraVexnewsModuleMapper.NewModuleID
join LanraVexnewsModuleSettings on " + owner + @"Modules.ModuleId = LanraVexnewsModuleSettings.ModuleID
join " + owner + @"ModuleSettings on " + owner + @"Modules.ModuleId = ModuleSettings.ModuleID
JOIN LanraVexnewsModuleSettings as [LanraVexnewsModuleSettings1] ON LanraVexnewsModuleSettings1.ModuleId = [LanraVexnewsModuleMapper].OldModuleID
join ModuleSubSettings on ModuleSubSettings.ModuleSubSettingName = 'openDetailsIn' and ModuleSubSettings.ModuleId = LanraVexnewsModuleSettings.ModuleId
where ModuleSettings.SettingName = 'NewsModuleType' and ModuleSettings.SettingValue = 'Category Content' and Modules.PortalId = @PortalId"
                    , sqlconn))
                {
                    sqlcomm.Parameters.Add("@PortalId", SqlDbType.Int).Value = portalId;
                    using (SqlDataAdapter sqlData = new SqlDataAdapter(sqlcomm))
                    {
                        // No catch: errors from the query reach the caller.
                        sqlData.Fill(dsSettings, "MenuSettings");
                    }

                }
            }
            return dsSettings;
        }

        /// <summary>
        /// Overwrites only the detailsModule sub-setting of the given module and changes no other
        /// name, whichever half of the menu reader listed it. No row is created, and exceptions
        /// reach the caller.
        /// </summary>
        public static void UpdateMenuSettingsWhereToOpen(int moduleId, string detailsModule)
        {
            using (SqlConnection sqlconn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand sqlcomm = new SqlCommand("UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnewsModuleSubSettings SET ModuleSubSettingValue = @ModuleSubSettingValue WHERE ModuleSubSettingName = 'detailsModule' and ModuleId = @ModuleId", sqlconn))
                {
                    sqlcomm.Parameters.Add("@ModuleId", SqlDbType.Int).Value = moduleId;
                    sqlcomm.Parameters.Add("@ModuleSubSettingValue", SqlDbType.NVarChar, 50).Value = detailsModule;
                    sqlcomm.ExecuteNonQuery();
                }
            }
        }


        /// <summary>
        /// Lists the portal's 'Search' modules that appear as new ids in the mapper, with their old
        /// id and their displayResults value from ModuleSubSettings, in a table named
        /// SearchSettings. There is no check that the old module still has a settings row.
        /// Exceptions reach the caller.
        /// </summary>
        public static DataSet GetSearchWhereToOpen(int portalId)
        {
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            DataSet dsSettings = new DataSet();
            using (SqlConnection sqlconn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand sqlcomm = new SqlCommand("Select Modules.ModuleId, LanraVexnewsModuleMapper.NewModuleID, LanraVexnewsModuleMapper.OldModuleID, ModuleSettings.SettingValue, ModuleSubSettings.ModuleSubSettingValue from " + owner + @"Modules 
join LanraVexnewsModuleMapper on " + owner + @"Modules.ModuleID = LanraVexnewsModuleMapper.NewModuleID
join LanraVexnewsModuleSettings on " + owner + @"Modules.ModuleId = LanraVexnewsModuleSettings.ModuleID
join " + owner + @"ModuleSettings on " + owner + @"Modules.ModuleId = ModuleSettings.ModuleID
join ModuleSubSettings on ModuleSubSettings.ModuleSubSettingName = 'displayResults' and ModuleSubSettings.ModuleId = LanraVexnewsModuleSettings.ModuleId
where ModuleSettings.SettingName = 'NewsModuleType' and ModuleSettings.SettingValue = 'Search' and Modules.PortalId = @PortalId", sqlconn))
                {
                    sqlcomm.Parameters.Add("@PortalId", SqlDbType.Int).Value = portalId;
                    using (SqlDataAdapter sqlData = new SqlDataAdapter(sqlcomm))
                    {
                        sqlData.Fill(dsSettings, "SearchSettings");
                    }

                }
            }
            return dsSettings;
        }

        /// <summary>
        /// Overwrites displayResults for one module, with the value sized at 50 like the other text
        /// writers. No row is created, and exceptions reach the caller.
        /// </summary>
        public static void UpdateSearchWhereToOpen(int moduleId, string displayResults)
        {
            using (SqlConnection sqlconn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand sqlcomm = new SqlCommand("UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnewsModuleSubSettings SET ModuleSubSettingValue = @ModuleSubSettingValue WHERE ModuleSubSettingName = 'displayResults' and ModuleId = @ModuleId", sqlconn))
                {
                    sqlcomm.Parameters.Add("@ModuleId", SqlDbType.Int).Value = moduleId;
                    sqlcomm.Parameters.Add("@ModuleSubSettingValue", SqlDbType.NVarChar, 50).Value = displayResults;
                    sqlcomm.ExecuteNonQuery();
                }
            }
        }


        /// <summary>
        /// Lists the portal's 'Tag Cloud' modules that appear as new ids in the mapper, with their
        /// old id and their openInModule value from ModuleSubSettings, in a table named
        /// TagCloudSettings. Exceptions reach the caller.
        /// </summary>
        public static DataSet GetTagCloudWhereToOpen(int portalId)
        {
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            DataSet dsSettings = new DataSet();
            using (SqlConnection sqlconn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // The aliased second LanraVexnewsModuleSettings join matches on the mapper's
                // OldModuleID. Mapped modules whose old id has no settings row are dropped.
                using (SqlCommand sqlcomm = new SqlCommand("Select Modules.ModuleId, LanraVexnewsModuleMapper.NewModuleID, LanraVexnewsModuleMapper.OldModuleID, ModuleSettings.SettingValue, ModuleSubSettings.ModuleSubSettingValue from " + owner + @"Modules 
join LanraVexnewsModuleMapper on " + owner + @"Modules.ModuleID = LanraVexnewsModuleMapper.NewModuleID
join LanraVexnewsModuleSettings on " + owner + @"Modules.ModuleId = LanraVexnewsModuleSettings.ModuleID
join " + owner + @"ModuleSettings on " + owner + @"Modules.ModuleId = ModuleSettings.ModuleID
JOIN LanraVexnewsModuleSettings as [LanraVexnewsModuleSettings1] ON LanraVexnewsModuleSettings1.ModuleId = [LanraVexnewsModuleMapper].OldModuleID
join ModuleSubSettings on ModuleSubSettings.ModuleSubSettingName = 'openInModule' and ModuleSubSettings.ModuleId = LanraVexnewsModuleSettings.ModuleId
where ModuleSettings.SettingName = 'NewsModuleType' and ModuleSettings.SettingValue = 'Tag Cloud' and Modules.PortalId = @PortalId", sqlconn))
                {
                    sqlcomm.Parameters.Add("@PortalId", SqlDbType.Int).Value = portalId;
                    using (SqlDataAdapter sqlData = new SqlDataAdapter(sqlcomm))
                    {
                        sqlData.Fill(dsSettings, "TagCloudSettings");
                    }

                }
            }
            return dsSettings;
        }

        /// <summary>
        /// Overwrites openInModule for one module. No row is created, and exceptions reach the
        /// caller.
        /// </summary>
        public static void UpdateTagCloudWhereToOpen(int moduleId, string openInModule)
        {
            using (SqlConnection sqlconn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand sqlcomm = new SqlCommand("UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnewsModuleSubSettings SET ModuleSubSettingValue = @ModuleSubSettingValue WHERE ModuleSubSettingName = 'openInModule' and ModuleId = @ModuleId", sqlconn))
                {
                    sqlcomm.Parameters.Add("@ModuleId", SqlDbType.Int).Value = moduleId;
                    sqlcomm.Parameters.Add("@ModuleSubSettingValue", SqlDbType.NVarChar, 50).Value = openInModule;
                    sqlcomm.ExecuteNonQuery();
                }
            }
        }


        /// <summary>
        /// Lists every mapped new module of the portal that has an openInModuleId row in
        /// ModuleSubSettings, in a table named EasyNnewsTreeViewSettings. No module type is
        /// required, and exceptions reach the caller.
        /// </summary>
        public static DataSet GetWidgetTreeViewWhereToOpen(int portalId)
        {
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            DataSet dsSettings = new DataSet();
            using (SqlConnection sqlconn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand sqlcomm = new SqlCommand("Select Modules.ModuleId, LanraVexnewsModuleMapper.NewModuleID, LanraVexnewsModuleMapper.OldModuleID, ModuleSubSettings.ModuleSubSettingValue from " + owner + @"Modules 
join LanraVexnewsModuleMapper on " + owner + @"Modules.ModuleID = LanraVexnewsModuleMapper.NewModuleID
join LanraVexnewsModuleSettings on " + owner + @"Modules.ModuleId = LanraVexnewsModuleSettings.ModuleID
join ModuleSubSettings on ModuleSubSettings.ModuleSubSettingName = 'openInModuleId' and ModuleSubSettings.ModuleId = LanraVexnewsModuleSettings.ModuleId
where Modules.PortalId = @PortalId", sqlconn))
                {
                    sqlcomm.Parameters.Add("@PortalId", SqlDbType.Int).Value = portalId;
                    using (SqlDataAdapter sqlData = new SqlDataAdapter(sqlcomm))
                    {
                        sqlData.Fill(dsSettings, "EasyNnewsTreeViewSettings");
                    }

                }
            }
            return dsSettings;
        }

        /// <summary>
        /// Writes a module id into the openInModuleId sub-setting of one module. Errors are logged
        /// instead of thrown.
        /// </summary>
        public static void UpdateWidgetsTreeViewWhereToOpen(int moduleId, int openInModuleId)
        {

            try
            {
                using (SqlConnection sqlconn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand sqlcomm = new SqlCommand("UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnewsModuleSubSettings SET ModuleSubSettingValue = @ModuleSubSettingValue WHERE ModuleSubSettingName = 'openInModuleId' and ModuleId = @ModuleId", sqlconn))
                    {
                        sqlcomm.Parameters.Add("@ModuleId", SqlDbType.Int).Value = moduleId;
                        // Bound as an int; the server converts it to text when storing it in
                        // ModuleSubSettingValue.
                        sqlcomm.Parameters.Add("@ModuleSubSettingValue", SqlDbType.Int).Value = openInModuleId;
                        sqlcomm.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "LanraVexnews :: Update Widgets Tree View Settings", 1, PortalController.GetCurrentPortalSettings());
            }
        }


        /// <summary>
        /// Lists mapped new modules of the portal that have both openInTabId and openInModuleId
        /// rows in ModuleSubSettings, in a table named EasyNnewsFilterMenuSettings. Exceptions
        /// reach the caller.
        /// </summary>
        public static DataSet GetWidgetFilterMenuWhereToOpen(int portalId)
        {
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            DataSet dsSettings = new DataSet();
            using (SqlConnection sqlconn = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand sqlcomm = new SqlCommand("Select Modules.ModuleId, LanraVexnewsModuleMapper.NewModuleID, LanraVexnewsModuleMapper.OldModuleID, ModuleSubSettings.ModuleSubSettingValue, ModuleSubSettings2.ModuleSubSettingValue from " + owner + @"Modules 
join LanraVexnewsModuleMapper on " + owner + @"Modules.ModuleID = LanraVexnewsModuleMapper.NewModuleID
join LanraVexnewsModuleSettings on " + owner + @"Modules.ModuleId = LanraVexnewsModuleSettings.ModuleID
join ModuleSubSettings on ModuleSubSettings.ModuleSubSettingName = 'openInTabId' and ModuleSubSettings.ModuleId = LanraVexnewsModuleSettings.ModuleId
join ModuleSubSettings as [ModuleSubSettings2] on ModuleSubSettings2.ModuleSubSettingName = 'openInModuleId' and ModuleSubSettings2.ModuleId = LanraVexnewsModuleSettings.ModuleId
where Modules.PortalId = @PortalId", sqlconn))
                {
                    sqlcomm.Parameters.Add("@PortalId", SqlDbType.Int).Value = portalId;
                    using (SqlDataAdapter sqlData = new SqlDataAdapter(sqlcomm))
                    {
                        // Both sub-setting columns are named ModuleSubSettingValue. The adapter
                        // keeps that name for the first column (openInTabId) and renames the
                        // second (openInModuleId) to ModuleSubSettingValue1.
                        sqlData.Fill(dsSettings, "EasyNnewsFilterMenuSettings");
                    }

                }
            }
            return dsSettings;
        }

        /// <summary>
        /// Sets openInTabId and openInModuleId of one module in one UPDATE. The CASE gives
        /// openInTabId the tab id and the other admitted name the module id; for example 81 and 402
        /// are stored as '81' and '402'. Errors are logged.
        /// </summary>
        public static void UpdateWidgetsFilterMenuWhereToOpen(int moduleId, int openInTabId, int openInModuleId)
        {

            try
            {
                using (SqlConnection sqlconn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand sqlcomm = new SqlCommand("UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnewsModuleSubSettings SET ModuleSubSettingValue = CASE ModuleSubSettingName WHEN 'openInTabId' THEN CONVERT(nvarchar(50), @OpenInTabId) ELSE CONVERT(nvarchar(50), @OpenInModuleId) END WHERE ModuleSubSettingName IN ('openInTabId', 'openInModuleId') and ModuleId = @ModuleId", sqlconn))
                    {
                        sqlcomm.Parameters.Add("@ModuleId", SqlDbType.Int).Value = moduleId;
                        sqlcomm.Parameters.Add("@OpenInTabId", SqlDbType.Int).Value = openInTabId;
                        sqlcomm.Parameters.Add("@OpenInModuleId", SqlDbType.Int).Value = openInModuleId;
                        sqlcomm.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "LanraVexnews :: Update Widgets Tree View Settings", 1, PortalController.GetCurrentPortalSettings());
            }
        }


        /// <summary>
        /// Builds one WhereToOpenModuleDetails for each mapped new module of the portal that has
        /// openDetailsIn in ModuleSubSettings and an openInTabId sub-setting on both itself and its
        /// old module. OpenInTabId comes from the old module's openInTabId, and OpenInModuleId from
        /// the mapper's NewModuleID, which the first join ties to this module. Exceptions reach the
        /// caller.
        /// </summary>
        public static List<WhereToOpenModuleDetails> GetWidgetLatestArticlesWhereToOpen(int portalId)
        {
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            List<WhereToOpenModuleDetails> oldNewModuleId = new List<WhereToOpenModuleDetails>();

            using (SqlConnection sqlconn = QuasaRiaConnectionManager.GetDBConnection())
            {

                using (SqlCommand sqlcomm = new SqlCommand("Select Modules.ModuleId, 	[LanraVexnewsModuleMapper].NewModuleID as [openInModuleId], 	OldOpenInTabId.ModuleSubSettingValue as [openInTabId] from " + owner + @"Modules 
join LanraVexnewsModuleMapper on " + owner + @"Modules.ModuleID = LanraVexnewsModuleMapper.NewModuleID
join LanraVexnewsModuleSettings on " + owner + @"Modules.ModuleId = LanraVexnewsModuleSettings.ModuleID
join ModuleSubSettings on ModuleSubSettings.ModuleSubSettingName = 'openDetailsIn' and ModuleSubSettings.ModuleId = LanraVexnewsModuleSettings.ModuleId
JOIN LanraVexnewsModuleSubSettings as [NewOpenInTabId] ON NewOpenInTabId.ModuleSubSettingName = 'openInTabId' and NewOpenInTabId.ModuleId = LanraVexnewsModuleSettings.ModuleId
JOIN LanraVexnewsModuleSubSettings as [OldOpenInTabId] ON OldOpenInTabId.ModuleSubSettingName = 'openInTabId' and OldOpenInTabId.ModuleId = LanraVexnewsModuleMapper.OldModuleID
where Modules.PortalId = @PortalId", sqlconn))
                {
                    sqlcomm.Parameters.Add("@PortalId", SqlDbType.Int).Value = portalId;
                    using (SqlDataReader dr = sqlcomm.ExecuteReader(CommandBehavior.SingleResult))
                    {
                        if (dr.HasRows)
                        {
                            while (dr.Read())
                            {
                                // openInTabId is stored text that Convert.ToInt32 parses: '57'
                                // gives 57. A non-numeric or NULL value throws and ends the read,
                                // and nothing here catches it.
                                oldNewModuleId.Add(new WhereToOpenModuleDetails()
                                {
                                    SettingsModuleId = Convert.ToInt32(dr["ModuleId"]),
                                    OpenInTabId = Convert.ToInt32(dr["openInTabId"]),
                                    OpenInModuleId = Convert.ToInt32(dr["openInModuleId"])
                                });
                            }
                        }
                    }
                }
            }

            return oldNewModuleId;
        }

        /// <summary>
        /// Writes the tab to 'openInTabId', the setting it was read from, and the module to
        /// 'openInModule'. Errors are logged, not thrown.
        /// </summary>
        public static void UpdateWidgetLatestArticlesWhereToOpen(WhereToOpenModuleDetails whereToOpenModuleDetails) {
            try
            {
                using (SqlConnection sqlconn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // Only 'openInTabId' receives the tab; the other admitted name,
                    // 'openInModule', receives the module id. If a module lacks one of the two
                    // rows, only the other row is updated.
                    using (SqlCommand sqlcomm = new SqlCommand("UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnewsModuleSubSettings SET ModuleSubSettingValue = CASE ModuleSubSettingName WHEN 'openInTabId' THEN CONVERT(nvarchar(50), @OpenInTabId) ELSE CONVERT(nvarchar(50), @OpenInModuleId) END WHERE ModuleSubSettingName IN ('openInTabId', 'openInModule') and ModuleId = @ModuleId", sqlconn))
                    {
                        sqlcomm.Parameters.Add("@ModuleId", SqlDbType.Int).Value = whereToOpenModuleDetails.SettingsModuleId;
                        sqlcomm.Parameters.Add("@OpenInTabId", SqlDbType.Int).Value = whereToOpenModuleDetails.OpenInTabId;
                        sqlcomm.Parameters.Add("@OpenInModuleId", SqlDbType.Int).Value = whereToOpenModuleDetails.OpenInModuleId;
                        sqlcomm.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "LanraVexnews :: Update Widgets latest articles settings", 1, PortalController.GetCurrentPortalSettings());
            }
        }


        /// <summary>
        /// Same shape as GetWidgetLatestArticlesWhereToOpen, but OpenInTabId comes from the old
        /// module's CommentsTabId sub-setting. No openDetailsIn row and no openInTabId row of its
        /// own are required.
        /// </summary>
        public static List<WhereToOpenModuleDetails> GetWidgetRecentCommentsWhereToOpen(int portalId)
        {
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            List<WhereToOpenModuleDetails> oldNewModuleId = new List<WhereToOpenModuleDetails>();

            using (SqlConnection sqlconn = QuasaRiaConnectionManager.GetDBConnection())
            {

                using (SqlCommand sqlcomm = new SqlCommand("Select Modules.ModuleId, 	[LanraVexnewsModuleMapper].NewModuleID as [openInModuleId], 	OldOpenInTabId.ModuleSubSettingValue as [openInTabId] from " + owner + @"Modules 
join LanraVexnewsModuleMapper on " + owner + @"Modules.ModuleID = LanraVexnewsModuleMapper.NewModuleID
join LanraVexnewsModuleSettings on " + owner + @"Modules.ModuleId = LanraVexnewsModuleSettings.ModuleID

JOIN LanraVexnewsModuleSubSettings as [OldOpenInTabId] ON OldOpenInTabId.ModuleSubSettingName = 'CommentsTabId' and OldOpenInTabId.ModuleId = LanraVexnewsModuleMapper.OldModuleID

where Modules.PortalId = @PortalId", sqlconn))
                {
                    sqlcomm.Parameters.Add("@PortalId", SqlDbType.Int).Value = portalId;
                    using (SqlDataReader dr = sqlcomm.ExecuteReader(CommandBehavior.SingleResult))
                    {
                        if (dr.HasRows)
                        {
                            while (dr.Read())
                            {
                                // Convert.ToInt32 parses the stored CommentsTabId text. An empty
                                // or non-numeric value throws and stops the whole list.
                                oldNewModuleId.Add(new WhereToOpenModuleDetails()
                                {
                                    SettingsModuleId = Convert.ToInt32(dr["ModuleId"]),
                                    OpenInTabId = Convert.ToInt32(dr["openInTabId"]),
                                    OpenInModuleId = Convert.ToInt32(dr["openInModuleId"])
                                });
                            }
                        }
                    }
                }
            }

            return oldNewModuleId;
        }

        /// <summary>
        /// Writes the tab id back to CommentsTabId, the setting the reader took it from, and the
        /// module id to openInModule, both as nvarchar(50). Rows that are absent stay absent, and
        /// errors are logged.
        /// </summary>
        public static void UpdateWidgetRecentCommentsWhereToOpen(WhereToOpenModuleDetails whereToOpenModuleDetails)
        {
            try
            {
                using (SqlConnection sqlconn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand sqlcomm = new SqlCommand("UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnewsModuleSubSettings SET ModuleSubSettingValue = CASE ModuleSubSettingName WHEN 'CommentsTabId' THEN CONVERT(nvarchar(50), @OpenInTabId) ELSE CONVERT(nvarchar(50), @OpenInModuleId) END WHERE ModuleSubSettingName IN ('CommentsTabId', 'openInModule') and ModuleId = @ModuleId", sqlconn))
                    {
                        sqlcomm.Parameters.Add("@ModuleId", SqlDbType.Int).Value = whereToOpenModuleDetails.SettingsModuleId;
                        sqlcomm.Parameters.Add("@OpenInTabId", SqlDbType.Int).Value = whereToOpenModuleDetails.OpenInTabId;
                        sqlcomm.Parameters.Add("@OpenInModuleId", SqlDbType.Int).Value = whereToOpenModuleDetails.OpenInModuleId;
                        sqlcomm.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "LanraVexnews :: Update Widgets recent comments settings", 1, PortalController.GetCurrentPortalSettings());
            }
        }


        /// <summary>
        /// Same shape as the other widget readers, taking OpenInTabId from the old module's
        /// SourceModuleTabId sub-setting. A non-numeric value makes the conversion throw, and
        /// exceptions reach the caller.
        /// </summary>
        public static List<WhereToOpenModuleDetails> GetWidgetContentBlocksWhereToOpen(int portalId)
        {
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            List<WhereToOpenModuleDetails> oldNewModuleId = new List<WhereToOpenModuleDetails>();

            using (SqlConnection sqlconn = QuasaRiaConnectionManager.GetDBConnection())
            {

                using (SqlCommand sqlcomm = new SqlCommand("Select Modules.ModuleId, 	[LanraVexnewsModuleMapper].NewModuleID as [openInModuleId], 	OldOpenInTabId.ModuleSubSettingValue as [openInTabId] from " + owner + @"Modules 
join LanraVexnewsModuleMapper on " + owner + @"Modules.ModuleID = LanraVexnewsModuleMapper.NewModuleID
join LanraVexnewsModuleSettings on " + owner + @"Modules.ModuleId = LanraVexnewsModuleSettings.ModuleID

JOIN LanraVexnewsModuleSubSettings as [OldOpenInTabId] ON OldOpenInTabId.ModuleSubSettingName = 'SourceModuleTabId' and OldOpenInTabId.ModuleId = LanraVexnewsModuleMapper.OldModuleID

where Modules.PortalId = @PortalId", sqlconn))
                {
                    sqlcomm.Parameters.Add("@PortalId", SqlDbType.Int).Value = portalId;
                    using (SqlDataReader dr = sqlcomm.ExecuteReader(CommandBehavior.SingleResult))
                    {
                        if (dr.HasRows)
                        {
                            while (dr.Read())
                            {
                                oldNewModuleId.Add(new WhereToOpenModuleDetails()
                                {
                                    SettingsModuleId = Convert.ToInt32(dr["ModuleId"]),
                                    OpenInTabId = Convert.ToInt32(dr["openInTabId"]),
                                    OpenInModuleId = Convert.ToInt32(dr["openInModuleId"])
                                });
                            }
                        }
                    }
                }
            }

            return oldNewModuleId;
        }

        /// <summary>
        /// Writes SourceModuleTabId and openInModule of one module in one UPDATE, by the same
        /// CASE-on-name pattern. Rows that do not exist stay absent, and errors are logged.
        /// </summary>
        public static void UpdateWidgetContentBlocksWhereToOpen(WhereToOpenModuleDetails whereToOpenModuleDetails)
        {
            try
            {
                using (SqlConnection sqlconn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand sqlcomm = new SqlCommand("UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnewsModuleSubSettings SET ModuleSubSettingValue = CASE ModuleSubSettingName WHEN 'SourceModuleTabId' THEN CONVERT(nvarchar(50), @OpenInTabId) ELSE CONVERT(nvarchar(50), @OpenInModuleId) END WHERE ModuleSubSettingName IN ('SourceModuleTabId', 'openInModule') and ModuleId = @ModuleId", sqlconn))
                    {
                        sqlcomm.Parameters.Add("@ModuleId", SqlDbType.Int).Value = whereToOpenModuleDetails.SettingsModuleId;
                        sqlcomm.Parameters.Add("@OpenInTabId", SqlDbType.Int).Value = whereToOpenModuleDetails.OpenInTabId;
                        sqlcomm.Parameters.Add("@OpenInModuleId", SqlDbType.Int).Value = whereToOpenModuleDetails.OpenInModuleId;
                        sqlcomm.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "LanraVexnews :: Update Widgets content blocks settings", 1, PortalController.GetCurrentPortalSettings());
            }
        }


        /// <summary>
        /// Renumbers image references inside one article's stored text, in both LanraVexnewsSource
        /// and LanraVexnewsGallery, to point at a new image id. Errors are logged, not thrown.
        /// </summary>
        public static void UpdateArticleGalleryToken(int articleId, int oldImageId, int newImageId)
        {

            try
            {
                using (SqlConnection sqlconn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The id is matched together with its parentheses, so only a whole token
                    // changes. Example: old 15, new 203 turns '(15)' into '(203)' but leaves
                    // '(115)' and a bare '15' alone. Both UPDATEs run in one batch with shared
                    // parameters, and nvarchar(20) fits any int, sign included.
                    string query = @"UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnewsSource SET Source = replace(Source, '(' + CONVERT(nvarchar(20), @OldImageId) + ')', '(' + CONVERT(nvarchar(20), @NewImageId) + ')') WHERE (ArticleId = @ArticleId) " +
                "UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexnewsGallery SET Source = replace(Source, '(' + CONVERT(nvarchar(20), @OldImageId) + ')', '(' + CONVERT(nvarchar(20), @NewImageId) + ')') WHERE (ArticleId = @ArticleId)";

                    using (SqlCommand sqlcomm = new SqlCommand(query, sqlconn))
                    {
                        sqlcomm.Parameters.Add("@ArticleId", SqlDbType.Int).Value = articleId;
                        sqlcomm.Parameters.Add("@OldImageId", SqlDbType.Int).Value = oldImageId;
                        sqlcomm.Parameters.Add("@NewImageId", SqlDbType.Int).Value = newImageId;
                        sqlcomm.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "LanraVexnews :: Update Article content Tokens settings", 1, PortalController.GetCurrentPortalSettings());
            }
        }
    }
}
