/*
 * Loads and saves one module's content block settings in SQL Server, using the connection and the
 * owner/qualifier table prefix that QuasaRiaConnectionManager supplies. Get runs one batch of
 * SELECTs filtered by ModuleId. It maps the first row of the settings result onto a new
 * ContentBlockSettings, then fills that object's portal sharing id list from the next result.
 * CreateOrUpdate sends every settings field to one stored procedure. Both methods catch any
 * exception, log it through DataAccess.LogException with the current portal settings, and return
 * null or false instead of throwing.
 */
#region using

using System;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Security;
using System.Security.Principal;
using System.Web;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;

#endregion

namespace EvriRen.Modules.LanraVexNews.Widgets.ContentBlocks
{
    /// <summary>
    /// Reads and writes content block settings for one module, keyed by ModuleId, through the
    /// connection and owner/qualifier prefix given by QuasaRiaConnectionManager.
    /// </summary>
    public class ContentBolcksDB : IContentBolcksRepository
    {
        #region Methods

        /// <summary>
        /// Returns null both when no settings row exists for moduleId and when any step fails, so
        /// the result alone cannot tell a missing row from an error.
        /// </summary>
        public ContentBlockSettings Get(int moduleId)
        {
            ContentBlockSettings outValue = null;
            try
            {
                // The using block disposes the connection when it ends, including when an
                // exception leaves it for the outer catch.
                using (SqlConnection dbConnection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                    // Four SELECTs go out in one batch and share the single @ModuleID parameter;
                    // they come back as separate result sets in the order written here, which the
                    // NextResult call below depends on.
                    using (SqlCommand sqlCommand =
                        new SqlCommand(
                            @"SELECT * FROM " + ownerAndQualifier + "QuasaRia_CB_Settings " + "WHERE ModuleId = @ModuleID; " + "SELECT ItemId FROM " + ownerAndQualifier + "QuasaRia_CB_PortalSharing WHERE ModuleId = @ModuleID; " + "SELECT ItemId FROM " + ownerAndQualifier + "QuasaRia_CB_AuthorRolesFilter WHERE ModuleId = @ModuleID; " + "SELECT ItemId FROM " + ownerAndQualifier + "QuasaRia_CB_ArticleCategoriesFilter WHERE ModuleId = @ModuleID;",
                            dbConnection))
                    {
                        sqlCommand.Parameters.Add("@ModuleID", System.Data.SqlDbType.Int).Value = moduleId;
                        using (var r = sqlCommand.ExecuteReader())
                        {
                            // HasRows refers to the first result set only; when there is no
                            // settings row, the later result sets are never read and outValue
                            // stays null.
                            if (r.HasRows)
                            {
                                outValue = new ContentBlockSettings();

                                // Only the first row is read, so if several rows share the
                                // ModuleId the others are skipped.
                                r.Read();
                                // Convert.ToInt32 and Convert.ToBoolean throw on DBNull, so a NULL
                                // in any of these non-nullable columns sends control to the catch
                                // and the whole call returns null. Column names must match the
                                // table exactly as written, including DisplayAllAuhtors.
                                outValue.ModuleId = Convert.ToInt32(r["ModuleId"]);
                                // ToString on a DBNull value gives an empty string, so a NULL text
                                // column becomes "" rather than null.
                                outValue.Theme = r["Theme"].ToString();
                                outValue.ThemeStyle = r["ThemeStyle"].ToString();
                                outValue.ShowAllCategories = Convert.ToBoolean(r["ShowAllCategories"]);
                                outValue.AutoAddChildCategories = Convert.ToBoolean(r["AutoAddChildCategories"]);
                                outValue.OpenInTabId = Convert.ToInt32(r["OpenInTabId"]);
                                outValue.OpenInModuleId = Convert.ToInt32(r["OpenInModuleId"]);
                                outValue.DisplayAllAuthors = Convert.ToBoolean(r["DisplayAllAuhtors"]);
                                outValue.DisplayHeader = Convert.ToBoolean(r["DisplayHeader"]);
                                outValue.IsSocialInstance = Convert.ToBoolean(r["IsSocialInstance"]);
                                outValue.HideUnlocalizedItems = Convert.ToBoolean(r["HideUnlocalizedItems"]);
                                outValue.Imported = Convert.ToBoolean(r["Imported"]);
                                outValue.FilterByArticles = Convert.ToBoolean(r["FilterByArticles"]);
                                outValue.FilterByEvents = Convert.ToBoolean(r["FilterByEvents"]);
                                outValue.HtmlTemplate = r["HtmlTemplate"].ToString();
                                outValue.TemplateGroup = r["TemplateGroup"].ToString();

                                // Only FilterByEventsLimitByDays, OrderByCustomFieldId and
                                // RestrictionByDateRange are checked for DBNull; a NULL there
                                // leaves the property at its default value instead of failing the
                                // read.
                                if (r["FilterByEventsLimitByDays"] != DBNull.Value)
                                    outValue.FilterByEventsLimitByDays = Convert.ToInt32(r["FilterByEventsLimitByDays"]);

                                if (r["OrderByCustomFieldId"] != DBNull.Value)
                                    outValue.OrderByCustomFieldId = Convert.ToInt32(r["OrderByCustomFieldId"]);

                                outValue.ArticlesOrderBy = r["ArticlesOrderBy"].ToString();
                                outValue.ArticlesOrderByDirection = r["ArticlesOrderByDirection"].ToString();
                                outValue.FeaturedOnTop = Convert.ToBoolean(r["FeaturedOnTop"]);
                                outValue.FilterOnlyFeatured = Convert.ToBoolean(r["FilterOnlyFeatured"]);
                                outValue.ItemsPerPage = Convert.ToInt32(r["ItemsPerPage"]);

                                if (r["RestrictionByDateRange"] != DBNull.Value)
                                    outValue.RestrictionByDateRange = Convert.ToInt16(r["RestrictionByDateRange"]);

                                outValue.LoadContentOnHover = Convert.ToBoolean(r["LoadContentOnHover"]);
                                outValue.HtmlTemplateCategoryFilter = Convert.ToBoolean(r["HtmlTemplateCategoryFilter"]);
                                outValue.IsPaginationEnabled = Convert.ToBoolean(r["IsPaginationEnabled"]);
                                // Unboxing to byte requires the column to come back as a tinyint;
                                // any other SQL type throws InvalidCastException. For example, a
                                // stored 2 becomes (byte)2 and then the Visibility member whose
                                // value is 2.
                                outValue.Visibility = (Visibility) (byte) r["Visibility"];
                                outValue.EventsFilterType = (EventsFilterType) (byte) r["EventsFilterType"];
                                outValue.NumberOfStartingArticle = Convert.ToInt32(r["NumberOfStartingArticle"]);
                                outValue.ShowAllCategoriesButton = Convert.ToBoolean(r["ShowAllCategoriesButton"]);
                                outValue.UseANDOperatorByCategory = Convert.ToBoolean(r["UseANDOperatorByCategory"]);

                                // Moves to the second result set, the portal sharing item ids.
                                r.NextResult();
                                if (r.HasRows)
                                {
                                    while (r.Read())
                                    {
                                        // The cast unboxes directly, so ItemId must be an int
                                        // column. Each row adds one id, and an empty result leaves
                                        // the list as the settings object created it.
                                        outValue.PortalSharingIdList.Add((int) r["ItemId"]);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Drops any partly filled settings object, so a failure never returns half-mapped
                // data.
                outValue = null;
                DataAccess.LogException(ex, "LanraVexnewsContentBlockstoreProvider.GetSettings", 1,
                    PortalController.GetCurrentPortalSettings());
            }
            return outValue;
        }


        /// <summary>
        /// Returns true when the stored procedure runs without an exception and false after logging
        /// one.
        /// </summary>
        public bool CreateOrUpdate(ContentBlockSettings settings)
        {
            try
            {
                string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

                using (SqlConnection dbConnection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // EXEC passes its arguments by position, so the order of names in this text
                    // must match the procedure's parameter list; note that OpenInModuleId comes
                    // before OpenInTabId. The Parameters.Add calls below are bound by name, so
                    // their order does not matter.
                    using (SqlCommand sqlCommand = new SqlCommand(
                        @"EXEC " + ownerAndQualifier + "QuasaRia_CB_CreateUpdateSettings @ModuleId, @Theme, @ThemeStyle, @ShowAllCategories, @AutoAddChildCategories" +
                        ", @OpenInModuleId, @OpenInTabId, @DisplayAllAuthors, @DisplayHeader" +
                        ", @IsSocialInstance, @HideUnlocalizedItems, @Imported, @FilterByArticles" +
                        ", @FilterByEvents, @FilterByEventsLimitByDays, @OrderByCustomFieldId, @ArticlesOrderBy" +
                        ", @ArticlesOrderByDirection, @HtmlTemplate, @TemplateGroup, @FeaturedOnTop" +
                        ", @FilterOnlyFeatured, @ItemsPerPage, @RestrictionByDateRange, @LoadContentOnHover" +
                        ", @HtmlTemplateCategoryFilter" +
                        ", @IsPaginationEnabled, @Visibility, @EventsFilterType, @NumberOfStartingArticle" +
                        ", @ShowAllCategoriesButton, @UseANDOperatorByCategory",
                        dbConnection))
                    {
                        sqlCommand.Parameters.Add("@ModuleId", System.Data.SqlDbType.Int).Value = settings.ModuleId;
                        sqlCommand.Parameters.Add("@Theme", System.Data.SqlDbType.NVarChar, 250).Value = settings.Theme;
                        sqlCommand.Parameters.Add("@ThemeStyle", System.Data.SqlDbType.NVarChar, 250).Value = settings.ThemeStyle;
                        sqlCommand.Parameters.Add("@ShowAllCategories", System.Data.SqlDbType.Bit).Value = settings.ShowAllCategories;
                        sqlCommand.Parameters.Add("@AutoAddChildCategories", System.Data.SqlDbType.Bit).Value = settings.AutoAddChildCategories;
                        sqlCommand.Parameters.Add("@OpenInModuleId", System.Data.SqlDbType.Int).Value = settings.OpenInModuleId;
                        sqlCommand.Parameters.Add("@OpenInTabId", System.Data.SqlDbType.Int).Value = settings.OpenInTabId;
                        sqlCommand.Parameters.Add("@DisplayAllAuthors", System.Data.SqlDbType.Bit).Value = settings.DisplayAllAuthors;
                        sqlCommand.Parameters.Add("@DisplayHeader", System.Data.SqlDbType.Bit).Value = settings.DisplayHeader;
                        sqlCommand.Parameters.Add("@IsSocialInstance", System.Data.SqlDbType.Bit).Value = settings.IsSocialInstance;
                        sqlCommand.Parameters.Add("@HideUnlocalizedItems", System.Data.SqlDbType.Bit).Value = settings.HideUnlocalizedItems;
                        sqlCommand.Parameters.Add("@Imported", System.Data.SqlDbType.Bit).Value = settings.Imported;
                        sqlCommand.Parameters.Add("@FilterByArticles", System.Data.SqlDbType.Bit).Value = settings.FilterByArticles;
                        sqlCommand.Parameters.Add("@FilterByEvents", System.Data.SqlDbType.Bit).Value = settings.FilterByEvents;
                        // The ?? operator needs both operands typed as object, hence the cast. A
                        // null value sends DBNull.Value, while a value such as 30 is sent as a
                        // boxed 30.
                        sqlCommand.Parameters.Add("@FilterByEventsLimitByDays", System.Data.SqlDbType.Int).Value = settings.FilterByEventsLimitByDays ?? (object) DBNull.Value;
                        sqlCommand.Parameters.Add("@OrderByCustomFieldId", System.Data.SqlDbType.Int).Value = settings.OrderByCustomFieldId ?? (object) DBNull.Value;
                        sqlCommand.Parameters.Add("@ArticlesOrderBy", System.Data.SqlDbType.NVarChar, 50).Value = settings.ArticlesOrderBy;
                        sqlCommand.Parameters.Add("@ArticlesOrderByDirection", System.Data.SqlDbType.VarChar, 4).Value = settings.ArticlesOrderByDirection;
                        sqlCommand.Parameters.Add("@HtmlTemplate", System.Data.SqlDbType.NVarChar, 250).Value = settings.HtmlTemplate;
                        sqlCommand.Parameters.Add("@TemplateGroup", System.Data.SqlDbType.NVarChar, 150).Value = settings.TemplateGroup;
                        sqlCommand.Parameters.Add("@FeaturedOnTop", System.Data.SqlDbType.Bit).Value = settings.FeaturedOnTop;
                        sqlCommand.Parameters.Add("@FilterOnlyFeatured", System.Data.SqlDbType.Bit).Value = settings.FilterOnlyFeatured;
                        sqlCommand.Parameters.Add("@ItemsPerPage", System.Data.SqlDbType.Int).Value = settings.ItemsPerPage;
                        // Uses the same null-to-DBNull mapping as the lines above, written as a
                        // conditional; Get reads the value back through Convert.ToInt16.
                        sqlCommand.Parameters.Add("@RestrictionByDateRange", System.Data.SqlDbType.Int).Value = settings.RestrictionByDateRange == null
                            ? DBNull.Value
                            : (object) settings.RestrictionByDateRange.Value;
                        sqlCommand.Parameters.Add("@LoadContentOnHover", System.Data.SqlDbType.Bit).Value = settings.LoadContentOnHover;
                        sqlCommand.Parameters.Add("@HtmlTemplateCategoryFilter", System.Data.SqlDbType.Bit).Value = settings.HtmlTemplateCategoryFilter;
                        sqlCommand.Parameters.Add("@IsPaginationEnabled", System.Data.SqlDbType.Bit).Value = settings.IsPaginationEnabled;
                        // Enum values go straight into TinyInt parameters, and Get reads them back
                        // by unboxing a byte, so the stored values must lie between 0 and 255.
                        sqlCommand.Parameters.Add("@Visibility", System.Data.SqlDbType.TinyInt).Value = settings.Visibility;
                        sqlCommand.Parameters.Add("@EventsFilterType", System.Data.SqlDbType.TinyInt).Value = settings.EventsFilterType;
                        sqlCommand.Parameters.Add("@NumberOfStartingArticle", System.Data.SqlDbType.Int).Value = settings.NumberOfStartingArticle;
                        sqlCommand.Parameters.Add("@ShowAllCategoriesButton", System.Data.SqlDbType.Bit).Value = settings.ShowAllCategoriesButton;
                        sqlCommand.Parameters.Add("@UseANDOperatorByCategory", System.Data.SqlDbType.Bit).Value = settings.UseANDOperatorByCategory;
                        // The affected-row count is not checked; only an exception marks the save
                        // as failed.
                        sqlCommand.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                DataAccess.LogException(ex, "ContentBoxToreProvider.UpdateContentBlockSettings", 1,
                    PortalController.GetCurrentPortalSettings());
                return false;
            }

            // The result is true only when the save succeeded.
            return true;
        }

        #endregion
    }
}
