/*
 * Reads and writes the tag-cloud module's per-module settings and the tag data it shows, using
 * inline SQL. Table names get the owner/qualifier prefix from QuasaRiaConnectionManager, which
 * also supplies each connection. Settings are upserted and read by ModuleID. Cloud tags come in
 * three orders (popularity, name, last change), each cut to one page of rows by a ROW_NUMBER
 * window between From and To; wrapper methods turn a start index and page size into those bounds.
 * The remaining methods read one tag, resolve base or localized tag names, add or delete localized
 * names, list an article's tags and search tags by prefix. Each method opens its own connection in
 * a using block, so no state is shared between calls.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.Linq;

using DotNetNuke;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;

namespace EvriRen.Modules.LanraVexNews
{
    public static class TagCloudDB
    {
        /// <summary>
        /// Creates the settings row for tagCloudSettings.ModuleID or overwrites it, so one call
        /// covers both first save and later edits. Any failure is logged and swallowed, so callers
        /// get no exception and no success flag.
        /// </summary>
        public static void InsertUpdateSettings(TagCloudController.TagCloudSettings tagCloudSettings)
        {
            // The prefix is pasted straight in front of each table name in both the update and the
            // insert, so it must already include any trailing separator the qualifier needs.
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            try
            {
                using (SqlConnection oConnection = QuasaRiaConnectionManager.GetDBConnection())
                {

                    // One batch sends an update first and an insert only if the update matched no
                    // row (@@ROWCOUNT = 0). Both statements share the same parameters, so every
                    // column added to one list must be added to the other and given a parameter
                    // below.
                    using (SqlCommand oCommand = new SqlCommand("update " + owner + "LanraVexNews_TagCloud set ShowTagCount = @ShowTagCount, TagsByCategory = @TagsByCategory, " +
                        "DisplayAllAuthors = @DisplayAllAuthors, DisplayHeader = @DisplayHeader, " +
                        "PermissionSourceID = @PermissionSourceID, PermissionSource = @PermissionSource, DisplayStyle = @DisplayStyle, AutoAddChildCategories = @AutoAddChildCategories, WhereToOpen = @WhereToOpen, NumberOfTags = @NumberOfTags, Sorting = @Sorting, " +
                        "OpenInModule = @OpenInModule, TagsTheme = @TagsTheme, ShowAllCategories = @ShowAllCategories, IsSocialInstance = @IsSocialInstance, " +
                        "HtmTemplate = @HtmTemplate, HideUnlocalizedItems = @HideUnlocalizedItems, Imported = @Imported, TemplateGroup = @TemplateGroup, FilterByArticles = @FilterByArticles, FilterByEvents = @FilterByEvents, FilterByEventsLimitByDays = @FilterByEventsLimitByDays, Visibility = @Visibility, EventsFilterType=@EventsFilterType Where ModuleId = @ModuleID; IF @@ROWCOUNT=0 insert Into " + owner + "LanraVexNews_TagCloud (ModuleID,ShowTagCount,TagsByCategory,DisplayAllAuthors,DisplayHeader,PermissionSourceID,PermissionSource,DisplayStyle,AutoAddChildCategories,WhereToOpen,NumberOfTags,Sorting,OpenInModule,TagsTheme,ShowAllCategories,IsSocialInstance,HtmTemplate,HideUnlocalizedItems,Imported,TemplateGroup,FilterByArticles,FilterByEvents,FilterByEventsLimitByDays,Visibility,EventsFilterType) Values (@ModuleID,@ShowTagCount,@TagsByCategory,@DisplayAllAuthors,@DisplayHeader,@PermissionSourceID,@PermissionSource,@DisplayStyle,@AutoAddChildCategories,@WhereToOpen,@NumberOfTags,@Sorting,@OpenInModule,@TagsTheme,@ShowAllCategories,@IsSocialInstance,@HtmTemplate,@HideUnlocalizedItems,@Imported,@TemplateGroup,@FilterByArticles,@FilterByEvents,@FilterByEventsLimitByDays,@Visibility,@EventsFilterType);", oConnection))
                    {
                        // ModuleID is both the key in the update's WHERE clause and the first
                        // value inserted, so it decides which row is written.
                        oCommand.Parameters.Add("@ModuleID", System.Data.SqlDbType.Int).Value = tagCloudSettings.ModuleID;
                        oCommand.Parameters.Add("@ShowTagCount", System.Data.SqlDbType.Bit).Value = tagCloudSettings.ShowTagCount;
                        oCommand.Parameters.Add("@TagsByCategory", System.Data.SqlDbType.Bit).Value = tagCloudSettings.TagsByCategory;
                        oCommand.Parameters.Add("@DisplayAllAuthors", System.Data.SqlDbType.Bit).Value = tagCloudSettings.DisplayAllAuthors;
                        oCommand.Parameters.Add("@DisplayHeader", System.Data.SqlDbType.Bit).Value = tagCloudSettings.DisplayHeader;
                        oCommand.Parameters.Add("@PermissionSourceID", System.Data.SqlDbType.Int).Value = tagCloudSettings.PermissionSourceID;
                        oCommand.Parameters.Add("@PermissionSource", System.Data.SqlDbType.Int).Value = tagCloudSettings.PermissionSource;
                        oCommand.Parameters.Add("@DisplayStyle", System.Data.SqlDbType.NVarChar, 50).Value = tagCloudSettings.DisplayStyle;
                        oCommand.Parameters.Add("@AutoAddChildCategories", System.Data.SqlDbType.Bit).Value = tagCloudSettings.AutoAddChildCategories;
                        oCommand.Parameters.Add("@WhereToOpen", System.Data.SqlDbType.NVarChar, 50).Value = tagCloudSettings.WhereToOpen;
                        oCommand.Parameters.Add("@NumberOfTags", System.Data.SqlDbType.Int).Value = tagCloudSettings.NumberOfTags;
                        oCommand.Parameters.Add("@Sorting", System.Data.SqlDbType.NVarChar, 50).Value = tagCloudSettings.Sorting;
                        oCommand.Parameters.Add("@OpenInModule", System.Data.SqlDbType.NVarChar, 50).Value = tagCloudSettings.OpenInModule;
                        oCommand.Parameters.Add("@TagsTheme", System.Data.SqlDbType.NVarChar, 50).Value = tagCloudSettings.TagsTheme;
                        oCommand.Parameters.Add("@ShowAllCategories", System.Data.SqlDbType.Bit).Value = tagCloudSettings.ShowAllCategories;
                        oCommand.Parameters.Add("@IsSocialInstance", System.Data.SqlDbType.Bit).Value = tagCloudSettings.IsSocialInstance;
                        oCommand.Parameters.Add("@HtmTemplate", System.Data.SqlDbType.NVarChar, 50).Value = tagCloudSettings.HtmTemplate;
                        oCommand.Parameters.Add("@HideUnlocalizedItems", System.Data.SqlDbType.Bit).Value = tagCloudSettings.HideUnlocalizedItems;
                        oCommand.Parameters.Add("@Imported", System.Data.SqlDbType.Bit).Value = tagCloudSettings.Imported;
                        // A null TemplateGroup is stored as SQL NULL rather than failing.
                        // GetTagCloudSettings mirrors this by leaving the property unset when it
                        // reads NULL back.
                        oCommand.Parameters.Add("@TemplateGroup", System.Data.SqlDbType.NVarChar, 150).Value = (object)tagCloudSettings.TemplateGroup ?? DBNull.Value;
                        oCommand.Parameters.Add("@FilterByArticles", System.Data.SqlDbType.Bit).Value = tagCloudSettings.FilterByArticles;
                        oCommand.Parameters.Add("@FilterByEvents", System.Data.SqlDbType.Bit).Value = tagCloudSettings.FilterByEvents;
                        // A null day limit becomes SQL NULL, so "no limit" survives the round
                        // trip; the reader skips the assignment on DBNull.
                        oCommand.Parameters.Add("@FilterByEventsLimitByDays", System.Data.SqlDbType.Int).Value = (object)tagCloudSettings.FilterByEventsLimitByDays ?? DBNull.Value;
                        // Both enums are stored as their byte value in TinyInt columns and cast
                        // back from Convert.ToByte on read, so their numeric values must stay
                        // within 0–255 and must not be renumbered once rows exist.
                        oCommand.Parameters.Add("@Visibility", System.Data.SqlDbType.TinyInt).Value = (byte)tagCloudSettings.Visibility;
                        oCommand.Parameters.Add("@EventsFilterType", System.Data.SqlDbType.TinyInt).Value = (byte)tagCloudSettings.EventsFilterType;
                        oCommand.ExecuteNonQuery();
                    }

                }
            }
            catch (Exception exc)
            {
                // The exception ends here after logging, so a failed save looks the same as a
                // successful one to the caller.
                DataAccess.LogException(exc, "CreateQuery(XXX)", 1, PortalController.GetCurrentPortalSettings());
            }
        }
        /// <summary>
        /// Returns null when no row exists for ModuleID, so callers must handle null before using
        /// any setting. Any other failure, such as a connection or conversion error, propagates to
        /// the caller.
        /// </summary>
        public static TagCloudController.TagCloudSettings GetTagCloudSettings(int ModuleID)
        {
            TagCloudController.TagCloudSettings tagCloudSettings = null;
            using (SqlConnection oConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand oCommand = new SqlCommand("select * from " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "LanraVexNews_TagCloud where ModuleId = @ModuleID", oConnection))
                {
                    oCommand.Parameters.Add("@ModuleID", System.Data.SqlDbType.Int).Value = ModuleID;

                    // SingleRow lets the reader stop after the first row; ModuleId is expected to
                    // identify at most one row.
                    using (SqlDataReader dr = oCommand.ExecuteReader(System.Data.CommandBehavior.SingleRow))
                    {
                        // Read is called only after HasRows confirms a row, so the single Read
                        // always lands on data.
                        if (dr.HasRows != false)
                        {
                            tagCloudSettings = new TagCloudController.TagCloudSettings();
                            dr.Read();
                            // Convert.ToInt32 and Convert.ToBoolean throw on DBNull, so every
                            // column read without a DBNull check must be NOT NULL in the table.
                            tagCloudSettings.ModuleID = Convert.ToInt32(dr["ModuleID"]);
                            tagCloudSettings.ShowTagCount = Convert.ToBoolean(dr["ShowTagCount"]);
                            tagCloudSettings.TagsByCategory = Convert.ToBoolean(dr["TagsByCategory"]);
                            tagCloudSettings.DisplayAllAuthors = Convert.ToBoolean(dr["DisplayAllAuthors"]);
                            tagCloudSettings.DisplayHeader = Convert.ToBoolean(dr["DisplayHeader"]);
                            tagCloudSettings.PermissionSourceID = Convert.ToInt32(dr["PermissionSourceID"]);
                            tagCloudSettings.PermissionSource = Convert.ToInt32(dr["PermissionSource"]);
                            tagCloudSettings.DisplayStyle = dr["DisplayStyle"].ToString();
                            tagCloudSettings.AutoAddChildCategories = Convert.ToBoolean(dr["AutoAddChildCategories"]);
                            tagCloudSettings.WhereToOpen = dr["WhereToOpen"].ToString();
                            tagCloudSettings.NumberOfTags = Convert.ToInt32(dr["NumberOfTags"]);
                            tagCloudSettings.Sorting = dr["Sorting"].ToString();
                            tagCloudSettings.OpenInModule = dr["OpenInModule"].ToString();
                            tagCloudSettings.TagsTheme = dr["TagsTheme"].ToString();
                            tagCloudSettings.ShowAllCategories = Convert.ToBoolean(dr["ShowAllCategories"]);
                            tagCloudSettings.IsSocialInstance = Convert.ToBoolean(dr["IsSocialInstance"]);
                            tagCloudSettings.HtmTemplate = dr["HtmTemplate"].ToString();
                            tagCloudSettings.HideUnlocalizedItems = Convert.ToBoolean(dr["HideUnlocalizedItems"]);
                            tagCloudSettings.Imported = Convert.ToBoolean(dr["Imported"]);
                            // TemplateGroup and FilterByEventsLimitByDays are the two nullable
                            // columns. On NULL they keep whatever the new TagCloudSettings object
                            // starts with.
                            if(dr["TemplateGroup"] != DBNull.Value)
                                tagCloudSettings.TemplateGroup = dr["TemplateGroup"].ToString();
                            tagCloudSettings.FilterByArticles = Convert.ToBoolean(dr["FilterByArticles"]);
                            tagCloudSettings.FilterByEvents = Convert.ToBoolean(dr["FilterByEvents"]);
                            if(dr["FilterByEventsLimitByDays"] != DBNull.Value)
                                tagCloudSettings.FilterByEventsLimitByDays = Convert.ToInt32(dr["FilterByEventsLimitByDays"]);
                            // The byte is cast to the enum without a range check, so a stored
                            // value with no matching member still becomes an enum value.
                            tagCloudSettings.Visibility = (Visibility)Convert.ToByte(dr["Visibility"]);
                            tagCloudSettings.EventsFilterType = (EventsFilterType)Convert.ToByte(dr["EventsFilterType"]);
                        }
                    }
                }
            }
            return tagCloudSettings;
        }
        /// <summary>
        /// Same query as the four-argument overload, limited to the single portal PortalID because
        /// no sharing list is given.
        /// </summary>
        public static DataSet GetCloudTagsSortByPopular(int PortalID, int From, int To)
        {
            return GetCloudTagsSortByPopular(PortalID, From, To, null);
        }
        /// <summary>
        /// Turns a zero-based start index and a page size into the 1-based RowNumber bounds the
        /// query uses. For example, From = 20 and To = 10 become rows 21 to 30. With From = 0
        /// nothing changes: To = 10 gives "between 0 and 10", which returns rows 1 to 10 because
        /// ROW_NUMBER starts at 1.
        /// </summary>
        public static DataSet odsGetCloudTagsSortByPopular(int PortalID, int From, int To)
        {
            if (From != 0)
            {
                To = To + From;
                From = From + 1;
            }
            return GetCloudTagsSortByPopular(PortalID, From, To, null);
        }
        /// <summary>
        /// Returns one page of tags ordered by how many TagLinks rows each NurlKey/DetailItemID
        /// pair has, most first, in a DataSet table named "Tags". The columns are TagID and
        /// NurlKey; the name- and modified-sorted variants return Name instead. From and To are
        /// inclusive 1-based row numbers.
        /// </summary>
        public static DataSet GetCloudTagsSortByPopular(int PortalID, int From, int To, List<int> PortalSharingIdList)
        {
            DataSet ds = new DataSet();
            
            // When PortalSharingIdList yields a non-empty comma-joined string, the query filters
            // on that list of portals and ignores PortalID. Otherwise it filters on the single
            // PortalID.
            string PortalIdStr = StringHelpers.ToString(PortalSharingIdList, ',');

            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection oConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                // The innermost select groups tag links per NurlKey and DetailItemID and counts
                // them as Popularity. The middle select numbers those groups by descending
                // Popularity. The outer select keeps only the rows numbered From through To.
                using (SqlCommand oCommand = new SqlCommand("select DetailItemID as TagID, NurlKey from (select ROW_NUMBER() over (order by Popularity desc) as RowNumber, t.DetailItemID,t.NurlKey from (select Tag.DetailItemId,Tag.NurlKey,count(*) as Popularity " +
                        "from " + owner + "DNNrocketModules as pm inner join " + owner + "DNNrocket_TagLinks Tag " +
                        "on pm.PortalId = Tag.PortalId " + (string.IsNullOrEmpty(PortalIdStr) ? "where pm.PortalId = @PortalID " : "where pm.PortalID in (" + PortalIdStr + ")") +
                        "group by Tag.NurlKey, Tag.DetailItemID) t ) " +
                        "AS TagSelect where RowNumber between @From and @To; ", oConnection))
                {
                    // @PortalID is declared only when the single-portal WHERE text was chosen,
                    // matching the condition used to build the SQL. In the shared-portal case the
                    // ids are already written into the IN list.
                    if (string.IsNullOrEmpty(PortalIdStr))
                        oCommand.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                    oCommand.Parameters.Add("@From", SqlDbType.Int).Value = From;
                    oCommand.Parameters.Add("@To", SqlDbType.Int).Value = To;

                    using (SqlDataAdapter da = new SqlDataAdapter(oCommand))
                    {
                        // Fill opens and closes the connection itself if it is not already open,
                        // and it names the result table "Tags", which callers read by that name.
                        da.Fill(ds, "Tags");
                    }
                }
            }
            return ds;
        }
        /// <summary>
        /// Single-portal form of the name-sorted page.
        /// </summary>
        public static DataSet GetCloudTagsSortByName(int PortalID, int From, int To)
        {
            return GetCloudTagsSortByName(PortalID, From, To, null);
        }
        /// <summary>
        /// Same index-to-row conversion as odsGetCloudTagsSortByPopular: a start of 40 and page
        /// size of 20 become rows 41 to 60.
        /// </summary>
        public static DataSet odsGetCloudTagsSortByName(int PortalID, int From, int To)
        {
            if (From != 0)
            {
                To = To + From;
                From = From + 1;
            }
            return GetCloudTagsSortByName(PortalID, From, To, null);
        }
        /// <summary>
        /// Returns one page of tags ordered alphabetically by NurlKey, with ties broken by each
        /// group's latest InfoDateTime ascending. The columns are TagID and Name, in table "Tags".
        /// </summary>
        public static DataSet GetCloudTagsSortByName(int PortalID, int From, int To, List<int> PortalSharingIdList)
        {
            DataSet ds = new DataSet();
            
            string PortalIdStr = StringHelpers.ToString(PortalSharingIdList, ',');

            
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();            
            using (SqlConnection oConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                // max(InfoDateTime) collapses each NurlKey/DetailItemId group into one row with
                // its most recent time, so a tag appears once per page however many links it has.
                using (SqlCommand oCommand = new SqlCommand("select DetailItemId as TagID, NurlKey as Name from (select ROW_NUMBER() over (order by NurlKey,InfoDateTime asc) as RowNumber, t.NurlKey,t.DetailItemId from (select Tag.DetailItemId, Tag.NurlKey, max(InfoDateTime) as InfoDateTime " +
                     "from " + owner + "DNNrocketModules as pm inner join " + owner + "DNNrocket_TagLinks Tag " +
                     "on pm.PortalId = Tag.PortalId " + (string.IsNullOrEmpty(PortalIdStr) ? "where pm.PortalId = @PortalID " : "where pm.PortalID in (" + PortalIdStr + ")") +
                     "group by Tag.NurlKey, Tag.DetailItemID) t ) " +
                    "AS TagSelect where RowNumber between @From and @To;", oConnection))
                {
                    if (string.IsNullOrEmpty(PortalIdStr))
                        oCommand.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                    oCommand.Parameters.Add("@From", SqlDbType.Int).Value = From;
                    oCommand.Parameters.Add("@To", SqlDbType.Int).Value = To;

                    using (SqlDataAdapter da = new SqlDataAdapter(oCommand))
                    {
                        da.Fill(ds, "Tags");
                    }
                }
            }
            return ds;
        }
        /// <summary>
        /// Single-portal form of the most-recently-changed page.
        /// </summary>
        public static DataSet GetCloudTagsSortByModified(int PortalID, int From, int To)
        {
            return GetCloudTagsSortByModified(PortalID, From, To, null);
        }
        /// <summary>
        /// Same conversion again: From = 10, To = 5 become rows 11 to 15.
        /// </summary>
        public static DataSet odsGetCloudTagsSortByModified(int PortalID, int From, int To)
        {
            if (From != 0)
            {
                To = To + From;
                From = From + 1;
            }
            return GetCloudTagsSortByModified(PortalID, From, To, null);
        }
        /// <summary>
        /// Returns one page of tags ordered by each group's latest InfoDateTime, newest first. The
        /// columns are TagID and Name, in table "Tags".
        /// </summary>
        public static DataSet GetCloudTagsSortByModified(int PortalID, int From, int To, List<int> PortalSharingIdList)
        {
            DataSet ds = new DataSet();
            
            string PortalIdStr = StringHelpers.ToString(PortalSharingIdList, ',');

            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection oConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand oCommand = new SqlCommand("select DetailItemID as TagID, NurlKey as Name from (select ROW_NUMBER() over (order by InfoDateTime desc) as RowNumber, t.DetailItemID, t.NurlKey from (select Tag.DetailItemId,Tag.NurlKey,max(InfoDateTime) as InfoDateTime " +
                     "from " + owner + "DNNrocketModules as pm inner join " + owner + "DNNrocket_TagLinks Tag " +
                     "on pm.PortalId = Tag.PortalId " + (string.IsNullOrEmpty(PortalIdStr) ? "where pm.PortalId = @PortalID " : "where pm.PortalID in (" + PortalIdStr + ")") +
                     "group by Tag.NurlKey, Tag.DetailItemID) t ) " +
                     "AS TagSelect where RowNumber between @From and @To;", oConnection))
                {
                    if(string.IsNullOrEmpty(PortalIdStr))
                        oCommand.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                    oCommand.Parameters.Add("@From", SqlDbType.Int).Value = From;
                    oCommand.Parameters.Add("@To", SqlDbType.Int).Value = To;

                    using (SqlDataAdapter da = new SqlDataAdapter(oCommand))
                    {
                        da.Fill(ds, "Tags");
                    }
                }
            }
            return ds;
        }
        /// <summary>
        /// Single-portal form of the tag-link count.
        /// </summary>
        public static int GetCloudTagsSortByNameCount(int PortalID, int From, int To)
        {
            return GetCloudTagsSortByNameCount(PortalID,From,To,null);
        }
        /// <summary>
        /// Counts TagLinks rows for the portal or shared portals directly, without the module join
        /// or the grouping the page queries use. The result can therefore differ from the number of
        /// distinct rows those queries can page through.
        /// </summary>
        public static int GetCloudTagsSortByNameCount(int PortalID, int From, int To, List<int> PortalSharingIdList)
        {
            int tagCount = 0;

            string PortalIdStr = StringHelpers.ToString(PortalSharingIdList, ',');
            
            using (SqlConnection oConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand oCommand = new SqlCommand("select count(Tag.DetailItemID) from " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "DNNrocket_TagLinks Tag " +
                         (string.IsNullOrEmpty(PortalIdStr) ? "where Tag.PortalId = @PortalID " : "where Tag.PortalID in (" + PortalIdStr + ")"), oConnection))
                {

                    if (string.IsNullOrEmpty(PortalIdStr))
                        oCommand.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;

                    // count() returns an int in SQL Server, so the direct cast of the scalar
                    // holds. Zero rows gives 0, not null.
                    tagCount = (int)oCommand.ExecuteScalar();
                }
            }
            return tagCount;
        }
        /// <summary>
        /// Loads one tag by ItemId from DNNrocket_Tags, or returns null when no row matches.
        /// </summary>
        public static TagItem GetTag(int tagId)
        {
            TagItem tagItem = null;
            using (SqlConnection oConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand oCommand = new SqlCommand("select * from " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "DNNrocket_Tags where ItemId = @ItemId", oConnection))
                {
                    oCommand.Parameters.Add("@ItemID", System.Data.SqlDbType.Int).Value = tagId;

                    // As with the settings reader, HasRows guards the single Read. CreatedDate and
                    // PortalId must be non-null, or the Convert calls throw.
                    using (SqlDataReader dr = oCommand.ExecuteReader(System.Data.CommandBehavior.SingleRow))
                    {
                        if (dr.HasRows != false)
                        {
                            tagItem = new TagItem();
                            dr.Read();
                            tagItem.TagId = Convert.ToInt32(dr["ItemId"]);
                            tagItem.Name = dr["Name"].ToString();
                            tagItem.PortalId = Convert.ToInt32(dr["PortalId"]);
                            tagItem.DateCreated = Convert.ToDateTime(dr["CreatedDate"]);
                        }
                    }
                }
            }
            return tagItem;
        }
        /// <summary>
        /// With no locale, returns the base tag name. With a locale, returns the localized name
        /// when one exists and is not empty, and the base name otherwise. A missing tag yields an
        /// empty string, because Convert.ToString turns null or DBNull into "".
        /// </summary>
        public static string GetTagName(int tagId, string localeCode)
        {
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            string tagName = string.Empty;
            if (string.IsNullOrEmpty(localeCode))
            {
                using (SqlConnection oConnection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand oCommand = new SqlCommand("select Name from " + owner + "DNNrocket_Tags where ItemId = @ItemId", oConnection))
                    {
                        oCommand.Parameters.Add("@ItemID", System.Data.SqlDbType.Int).Value = tagId;

                        // ExecuteScalar returns null when the ItemId does not exist;
                        // Convert.ToString makes that "".
                        tagName = Convert.ToString(oCommand.ExecuteScalar());
                    }
                }
            }
            else
            {
                using (SqlConnection oConnection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The left join keeps the base tag even without a localized row. In that case
                    // Tag2.Name is NULL, "NULL != ''" is not true, and the CASE falls back to
                    // Tag.Name. An empty localized name also falls back.
                    using (SqlCommand oCommand = new SqlCommand("select Case When Tag2.Name != '' Then Tag2.Name Else Tag.Name End From " + owner + "DNNrocket_Tags Tag left outer join " + owner + "DNNrocket_TagsView Tag2 on Tag.ItemId = Tag2.ItemId And Tag2.CultureCode = @CultureCode Where Tag.ItemId = @ItemId", oConnection))
                    {
                        oCommand.Parameters.Add("@ItemID", System.Data.SqlDbType.Int).Value = tagId;
                        oCommand.Parameters.Add("@CultureCode", System.Data.SqlDbType.NVarChar, 20).Value = localeCode;

                        tagName = Convert.ToString(oCommand.ExecuteScalar());
                    }
                }
            }
            return tagName;
        }
        /// <summary>
        /// Reads from the localization view only, with no fallback to the base name. When no row
        /// matches ItemId and CultureCode, the result is an empty string.
        /// </summary>
        public static string GetLocalizedTagName(int tagId, string localeCode)
        {

            string tagName = string.Empty;
            using (SqlConnection oConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand oCommand = new SqlCommand("select * from " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "DNNrocket_TagsView where ItemId = @ItemId and CultureCode = @CultureCode", oConnection))
                {
                    oCommand.Parameters.Add("@ItemID", System.Data.SqlDbType.Int).Value = tagId;
                    oCommand.Parameters.Add("@CultureCode", System.Data.SqlDbType.NVarChar, 20).Value = localeCode;

                    tagName = Convert.ToString(oCommand.ExecuteScalar());
                }
            }
            return tagName;
        }
        /// <summary>
        /// Saves a localized name for one tag and culture: it updates the existing row, or inserts
        /// one if none matched. The name is trimmed before saving, and errors are logged and
        /// swallowed.
        /// </summary>
        public static void IUTagLocalization(int tagId, string localeCode, string name)
        {
            // A blank or whitespace-only name returns before any write, so this method cannot
            // clear a translation; DeleteTagLocalizationByLocalCode removes one instead.
            if (string.IsNullOrEmpty(name.Trim())) { return; }
            try
            {
                string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                using (SqlConnection oConnection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The same update-then-insert pattern as the settings upsert, keyed on ItemId
                    // and CultureCode, so repeated calls leave one row per tag and culture.
                    using (SqlCommand oCommand = new SqlCommand("update " + owner + "DNNrocket_TagsView set Name = @Name where ItemId = @ItemId and CultureCode = @CultureCode; " +
                        "IF @@ROWCOUNT=0 insert Into " + owner + "DNNrocket_TagsView(ItemId,CultureCode,Name) values(@ItemId,@CultureCode,@Name)", oConnection))
                    {
                        oCommand.Parameters.Add("@ItemID", System.Data.SqlDbType.Int).Value = tagId;
                        oCommand.Parameters.Add("@CultureCode", System.Data.SqlDbType.NVarChar, 20).Value = localeCode;
                        oCommand.Parameters.Add("@Name", System.Data.SqlDbType.NVarChar, 50).Value = name.Trim();

                        oCommand.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception exc)
            {
                DataAccess.LogException(exc, "CreateQuery(XXX)", 1, PortalController.GetCurrentPortalSettings());
            }
        }
        /// <summary>
        /// Removes the localized name for one tag and culture. Errors are not caught here and reach
        /// the caller, and deleting a row that does not exist affects nothing.
        /// </summary>
        public static void DeleteTagLocalizationByLocalCode(int tagId, string localeCode)
        {

            using (SqlConnection oConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand oCommand = new SqlCommand("Delete " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "DNNrocket_TagsView where ItemId = @ItemId and CultureCode = @CultureCode", oConnection))
                {
                    oCommand.Parameters.Add("@ItemID", System.Data.SqlDbType.Int).Value = tagId;
                    oCommand.Parameters.Add("@CultureCode", System.Data.SqlDbType.NVarChar, 20).Value = localeCode;

                    oCommand.ExecuteNonQuery();
                }
            }

        }
        /// <summary>
        /// Lists the tags linked to an article through DNNrocket_Relationships, where the tag is
        /// ParentItemId and the article is ChildItemId. An empty locale gives base names. Otherwise
        /// the localized name is used where present and not empty, with the same CASE fallback as
        /// GetTagName. No match gives an empty list, never null.
        /// </summary>
        public static List<Tag> GetArticleTags(int articleId, string localeCode)
        {
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            List<Tag> tagList = new List<Tag>();
            if (string.IsNullOrEmpty(localeCode))
            {
                using (SqlConnection oConnection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand oCommand = new SqlCommand("select Tag.ItemId, Tag.Name " +
                    "from " + owner + "DNNrocket_Relationships Links inner join " + owner + "DNNrocket_Tags Tag " +
                    "on Tag.ItemId = Links.ParentItemId " +
                    "where ChildItemID =@ChildItemID ", oConnection))
                    {
                        oCommand.Parameters.Add("@ChildItemID", System.Data.SqlDbType.Int).Value = articleId;

                        // SingleResult tells the reader only one result set is expected. Each row
                        // becomes a Tag, read by column name, so the different column order of the
                        // localized query does not matter.
                        using (SqlDataReader dr = oCommand.ExecuteReader(System.Data.CommandBehavior.SingleResult))
                        {
                            if (dr.HasRows != false)
                            {
                                while (dr.Read())
                                {
                                    tagList.Add(new Tag { TagId = (int)dr["ItemId"], Name = dr["Name"].ToString() });
                                }
                            }
                        }
                    }

                }
            }
            else
            {
                using (SqlConnection oConnection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // Links.ParentItemId equals Tag.ItemId through the inner join, so it serves as
                    // the tag id. The localized join is a left join so that tags without a
                    // translation still appear.
                    using (SqlCommand oCommand = new SqlCommand("select Case When LTag.Name != '' Then LTag.Name Else Tag.Name End as Name,Links.ParentItemId as ItemId " +
                    "from " + owner + "DNNrocket_Relationships Links inner join " + owner + "DNNrocket_Tags Tag " +
                    " on Tag.ItemId = Links.ParentItemId " +
                    " left outer join " + owner + "DNNrocket_TagsView as LTag on Links.ParentItemId = LTag.ItemId and CultureCode=@CultureCode" +
                    " where ChildItemId = @ChildItemID ", oConnection))
                    {
                        oCommand.Parameters.Add("@ChildItemID", System.Data.SqlDbType.Int).Value = articleId;
                        oCommand.Parameters.Add("@CultureCode", System.Data.SqlDbType.NVarChar, 20).Value = localeCode;

                        using (SqlDataReader dr = oCommand.ExecuteReader(System.Data.CommandBehavior.SingleResult))
                        {
                            if (dr.HasRows != false)
                            {
                                while (dr.Read())
                                {
                                    // The (int) unbox requires ItemId to come back as a SQL int; a
                                    // different numeric column type would throw here.
                                    tagList.Add(new Tag { TagId = (int)dr["ItemId"], Name = dr["Name"].ToString() });
                                }
                            }
                        }
                    }
                }
            }
               
            return tagList;
        }
        /// <summary>
        /// Finds tags whose base name, or any localized name in any culture, starts with searcTerm.
        /// The results have base names only, and each tag appears once because the localized match
        /// is an IN subquery.
        /// </summary>
        public static List<Tag> SearchTags(int portalId, string searcTerm)
        {
            List<Tag> tags = new List<Tag>();
            string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection oConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                SqlCommand oCommand = new SqlCommand("select * from "+ owner+"DNNrocket_Tags where (PortalId = @PortalId or @PortalId is null) and (Name like @SearchTerm or ItemId in (select ItemId from " + owner + "DNNrocket_TagsView where Name like @SearchTerm))", oConnection);
                oCommand.Parameters.Add("@PortalId", System.Data.SqlDbType.Int).Value = portalId;
                // Appending "%" makes a prefix match. Any % or _ inside searcTerm also acts as a
                // LIKE wildcard.
                oCommand.Parameters.AddWithValue("@SearchTerm", searcTerm + "%");
                SqlDataReader dr4 = oCommand.ExecuteReader();
                if (dr4.HasRows)
                    while (dr4.Read())
                        tags.Add(new Tag { TagId = (int)dr4["ItemId"], Name = (string)dr4["Name"] });

                // The connection is disposed by the using block. The command is disposed here.
                oCommand.Dispose();
            }
            return tags;
        }
    }
}
