/*
 * Reads and writes the Latest Articles widget settings for one module in SQL Server, with table
 * names prefixed by the owner and qualifier from QuasaRiaConnectionManager. Get runs one batch of
 * four SELECTs and maps the first row of the settings set, plus the portal sharing ids, into a
 * LatestArticlesSettings; it returns null if no row exists or anything throws. CreateOrUpdate
 * sends a single IF NOT EXISTS batch that inserts a new row or updates the existing one, keyed by
 * ModuleId. Both methods log exceptions through DataAccess.LogException with the current portal
 * settings instead of letting them escape.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using DotNetNuke.Entities.Portals;

namespace EvriRen.Modules.LanraVexNews.Widgets.LatestArticles
{
    /// <summary>
    /// Holds no state of its own, so each call gets its own connection from
    /// QuasaRiaConnectionManager and disposes it through the using blocks.
    /// </summary>
    public class LatestArticlesDB : ILatestArticlesRepository
    {
        /// <summary>
        /// Geting settings for a given module id.
        /// </summary>
        /// <param name="moduleId">Module id</param>
        public LatestArticlesSettings Get(int moduleId)
        {
            // Stays null unless the first result set has a row, so callers get null both for a
            // module with no saved settings and for a failed read.
            LatestArticlesSettings settings = null;
            try
            {
                using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // Four SELECTs run in one round trip and come back as four result sets in this
                    // order: settings, filter categories, filter authors, portal sharing ids. The
                    // reader must walk them in that same order, so adding or reordering a SELECT
                    // means changing the NextResult calls below.
                    using (SqlCommand cmd = new SqlCommand("SELECT * FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "EasyDNNNewsWidget_LatestArticlesSettings WHERE ModuleId = @ModuleId; " +
                        "SELECT * FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "EasyDNNNewsWidget_LatestArticlesFilterCategories WHERE ModuleId = @ModuleId; " +
                        "SELECT * FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "EasyDNNNewsWidget_LatestArticlesFilterAuthors WHERE ModuleId = @ModuleId; " +
                        "SELECT * FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "EasyDNNNewsWidget_LatestArticlesPortalSharingIdList WHERE ModuleId = @ModuleId;", con))
                    {
                        // One parameter feeds all four WHERE clauses, because every statement in
                        // the batch shares the command's parameters.
                        cmd.Parameters.Add("@ModuleId", SqlDbType.Int).Value = moduleId;
                        using (SqlDataReader dr = cmd.ExecuteReader())
                        {
                            // HasRows here only looks at the first result set; with no settings
                            // row the other three sets are never read, even if they hold rows.
                            if (dr.HasRows)
                            {
                                settings = new LatestArticlesSettings();
                                // Only the first row is read; if more than one row matched the
                                // module id, only the first would be mapped.
                                dr.Read();
                                // Convert.To* calls accept any compatible numeric or bit column
                                // but throw InvalidCastException on DBNull, which lands in the
                                // catch and turns the whole result into null.
                                settings.ModuleId = Convert.ToInt32(dr["ModuleID"]);
                                // ToString on a DBNull column gives an empty string, so NULL text
                                // columns become empty strings rather than null.
                                settings.TemplatesFolder = dr["TemplateFolder"].ToString();
                                settings.ThemeStyle = dr["ThemeStyle"].ToString();
                                settings.HtmlTemplate = dr["HtmlTemplate"].ToString();
                                settings.ListDocumentsTemplate = dr["ListDocumentsTemplate"].ToString();
                                settings.ListLinksTemplate = dr["ListLinksTemplate"].ToString();
                                settings.ListRelatedArticlesTemplate = dr["ListRelatedArticlesTemplate"].ToString();
                                settings.ListCommentsTemplate = dr["ListCommentsTemplate"].ToString();
                                settings.ShowAllCategories = Convert.ToBoolean(dr["ShowAllCategories"]);
                                settings.AutoAddChildCategories = Convert.ToBoolean(dr["AutoAddChildCategories"]);
                                settings.OpenInTabId = Convert.ToInt32(dr["OpenInTabId"]);
                                settings.OpenInModuleId = Convert.ToInt32(dr["OpenInModuleId"]);
                                settings.DisplayAllAuthors = Convert.ToBoolean(dr["DisplayAllAuthors"]);
                                settings.IsSocialInstance = Convert.ToBoolean(dr["IsSocialInstance"]);
                                settings.HideUnlocalizedItems = Convert.ToBoolean(dr["HideUnlocalizedItems"]);
                                settings.Imported = Convert.ToBoolean(dr["Imported"]);
                                settings.FilterByArticles = Convert.ToBoolean(dr["FilterByArticles"]);
                                settings.FilterByEvents = Convert.ToBoolean(dr["FilterByEvents"]);
                                // Nullable columns are checked against DBNull first; when NULL,
                                // the property keeps whatever value LatestArticlesSettings starts
                                // with.
                                if (dr["FilterByEventsLimitByDays"] != DBNull.Value)
                                {
                                    settings.FilterByEventsLimitByDays = Convert.ToInt32(dr["FilterByEventsLimitByDays"]);
                                }
                                if (dr["OrderByCustomFieldId"] != DBNull.Value)
                                {
                                    settings.OrderByCustomFieldId = Convert.ToInt32(dr["OrderByCustomFieldId"]);
                                }
                                // Order field and direction are kept as raw text; nothing here
                                // checks them against known values.
                                settings.ArticlesOrderBy = dr["ArticlesOrderBy"].ToString();
                                settings.ArticlesOrderByDirection = dr["ArticlesOrderByDirection"].ToString();
                                settings.FeaturedOnTop = Convert.ToBoolean(dr["FeaturedOnTop"]);
                                settings.FilterOnlyFeatured = Convert.ToBoolean(dr["FilterOnlyFeatured"]);
                                settings.ItemsPerPage = Convert.ToInt32(dr["ItemsPerPage"]);
                                if (dr["RestrictionByDateRange"] != DBNull.Value)
                                {
                                    // Read as a 16-bit value here but written back through an Int
                                    // parameter in CreateOrUpdate; a stored value outside the
                                    // short range, for example 40000, throws OverflowException and
                                    // makes Get return null.
                                    settings.RestrictionByDateRange = Convert.ToInt16(dr["RestrictionByDateRange"]);
                                }
                                // From here on values are unboxed with direct casts, which only
                                // succeed when the column's SQL type maps exactly to the cast
                                // type: tinyint to byte, int to int, bit to bool. A column of
                                // another type, or a NULL, throws InvalidCastException and the
                                // read returns null.
                                settings.ArticleImageJpegQuality = (byte)dr["ArticleImageJpegQuality"];
                                settings.ThumbImageWidth = (int)dr["ThumbImageWidth"];
                                settings.ThumbImageHeight = (int)dr["ThumbImageHeight"];
                                // Enum columns are stored as tinyint, so each value is unboxed to
                                // byte and then converted to the enum; a byte with no matching
                                // named member still converts without error.
                                settings.ResizeMethod = (ResizeMethod)(byte)dr["ResizeMethod"];
                                settings.CropResizeMode = (CropResizeMode)(byte)dr["CropResizeMode"];
                                settings.IsPaginationEnabled = (bool)dr["IsPaginationEnabled"];
                                settings.MainNewsPaginationType = (MainNewsPaginationType)(byte)dr["MainNewsPaginationType"];
                                settings.NumberOfPaginationLinks = (int)dr["NumberOfPaginationLinks"];
                                settings.TitleCharactersLimit = (int)dr["TitleCharactersLimit"];
                                settings.SubtitleCharactersLimit = (int)dr["SubtitleCharactersLimit"];
                                settings.SummaryCharactersLimit = (int)dr["SummaryCharactersLimit"];
                                settings.ArticleCharactersLimit = (int)dr["ArticleCharactersLimit"];
                                settings.TemplateGroup = dr["TemplateGroup"].ToString();
                                settings.Visibility = (Visibility)(byte)dr["Visibility"];
                                settings.EventsFilterType = (EventsFilterType)(byte)dr["EventsFilterType"];
                                settings.NumberOfStartingArticle = (int)dr["NumberOfStartingArticle"];
                                settings.UseANDOperatorByCategory = Convert.ToBoolean(dr["UseANDOperatorByCategory"]);

                                // This moves past the filter categories and filter authors to the
                                // fourth result set, the portal sharing ids, and PortalId is read
                                // from it; the category, author and portal sharing sets are read
                                // in that order by the batch.
                                dr.NextResult();
                                dr.NextResult();
                                dr.NextResult();
                                // HasRows now refers to the portal sharing set, the current one;
                                // an empty set leaves the list as it was.
                                if (dr.HasRows)
                                {
                                    while (dr.Read())
                                    {
                                        // Each row appends one id in the order the server returns
                                        // them; the query has no ORDER BY, so that order is not
                                        // fixed.
                                        settings.PortalSharingIdList.Add((int)dr["PortalId"]);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Discards any half-filled object, so a failure midway never returns partly mapped
                // settings.
                settings = null;
                // The exception is logged and swallowed, so callers see a failure only as a null
                // result.
                DataAccess.LogException(ex, "Exception in ActiveModulesDB.GetByResultId", 1, PortalController.GetCurrentPortalSettings());
            }

            return settings;
        }

        /// <summary>
        /// Creating or Updating settings for Latest Articles in DB.
        /// </summary>
        /// <param name="settings">Settings for Latest Articles widget</param>
        public bool CreateOrUpdate(LatestArticlesSettings settings)
        {
            try
            {
                // Fetched once and reused for every table name in the batch.
                string qualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                using (SqlConnection con = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The existence check and the write run as one batch in one round trip: an
                    // absent ModuleId gets an INSERT, and an existing one gets an UPDATE of every
                    // column except ModuleID, which stays the key. The INSERT has no column list,
                    // so its VALUES are matched to the table's columns by position and must follow
                    // the table's column order exactly.
                    using (SqlCommand cmd = new SqlCommand("IF NOT EXISTS (SELECT * FROM " + qualifier + "EasyDNNNewsWidget_LatestArticlesSettings WHERE ModuleId = @ModuleId) " +
                        "INSERT INTO " + qualifier + "EasyDNNNewsWidget_LatestArticlesSettings VALUES (@ModuleId,@TemplateFolder,@ThemeStyle,@ShowAllCategories," +
                        "@AutoAddChildCategories,@OpenInModuleId,@OpenInTabId,@DisplayAllAuthors,@IsSocialInstance,@HideUnlocalizedItems,@Imported,@FilterByArticles,@FilterByEvents,@FilterByEventsLimitByDays,@OrderByCustomFieldId,@ArticlesOrderBy,@ArticlesOrderByDirection,@HtmlTemplate, " +
                        "@FeaturedOnTop, @FilterOnlyFeatured, @ItemsPerPage,@RestrictionByDateRange,@ArticleImageJpegQuality,@ThumbImageWidth,@ThumbImageHeight,@ResizeMethod,@CropResizeMode,@IsPaginationEnabled," +
                        "@MainNewsPaginationType,@ListDocumentsTemplate,@ListLinksTemplate,@ListRelatedArticlesTemplate,@ListCommentsTemplate,@TitleCharactersLimit,@SubtitleCharactersLimit,@SummaryCharactersLimit,@ArticleCharactersLimit,@TemplateGroup,@Visibility,@EventsFilterType,@NumberOfPaginationLinks,@NumberOfStartingArticle,@UseANDOperatorByCategory) " +
                        "ELSE BEGIN " +
                        "UPDATE " + qualifier + "EasyDNNNewsWidget_LatestArticlesSettings SET TemplateFolder = @TemplateFolder, ThemeStyle = @ThemeStyle, ShowAllCategories = @ShowAllCategories, AutoAddChildCategories = @AutoAddChildCategories, " +
                        "OpenInModuleId = @OpenInModuleId, OpenInTabId = @OpenInTabId, DisplayAllAuthors = @DisplayAllAuthors, IsSocialInstance = @IsSocialInstance, HideUnlocalizedItems = @HideUnlocalizedItems, " +
                        "Imported = @Imported, FilterByArticles = @FilterByArticles, FilterByEvents = @FilterByEvents, FilterByEventsLimitByDays = @FilterByEventsLimitByDays, OrderByCustomFieldId = @OrderByCustomFieldId, ArticlesOrderBy = @ArticlesOrderBy, ArticlesOrderByDirection = @ArticlesOrderByDirection, " +
                        "HtmlTemplate = @HtmlTemplate, FeaturedOnTop = @FeaturedOnTop, FilterOnlyFeatured = @FilterOnlyFeatured, ItemsPerPage = @ItemsPerPage, RestrictionByDateRange = @RestrictionByDateRange, ArticleImageJpegQuality = @ArticleImageJpegQuality, ThumbImageWidth = @ThumbImageWidth, ThumbImageHeight = @ThumbImageHeight, ResizeMethod = @ResizeMethod, " +
                        "CropResizeMode = @CropResizeMode, IsPaginationEnabled = @IsPaginationEnabled,  MainNewsPaginationType = @MainNewsPaginationType, ListDocumentsTemplate = @ListDocumentsTemplate, ListLinksTemplate = @ListLinksTemplate, " +
                        "ListRelatedArticlesTemplate = @ListRelatedArticlesTemplate, ListCommentsTemplate = @ListCommentsTemplate, TitleCharactersLimit=@TitleCharactersLimit, SubtitleCharactersLimit=@SubtitleCharactersLimit, SummaryCharactersLimit=@SummaryCharactersLimit, ArticleCharactersLimit=@ArticleCharactersLimit, TemplateGroup = @TemplateGroup, Visibility = @Visibility, EventsFilterType = @EventsFilterType, " +
                        "NumberOfPaginationLinks = @NumberOfPaginationLinks, NumberOfStartingArticle = @NumberOfStartingArticle, UseANDOperatorByCategory = @UseANDOperatorByCategory WHERE ModuleID = @ModuleId END", con))

                    {
                        // SqlClient matches parameters by name, so the order they are added in
                        // does not matter; each one is bound once and shared by the INSERT and
                        // UPDATE branches.
                        cmd.Parameters.Add("@ModuleId", SqlDbType.Int).Value = settings.ModuleId;
                        // With an explicit size, such as NVarChar 250 here, a longer string is cut
                        // to that size by SqlParameter rather than rejected.
                        cmd.Parameters.Add("@TemplateFolder", SqlDbType.NVarChar, 250).Value = settings.TemplatesFolder;
                        // The string.Empty fallback stores an empty string for a null style, which
                        // matches how Get turns NULL text back into empty strings.
                        cmd.Parameters.Add("@ThemeStyle", SqlDbType.NVarChar, 250).Value = settings.ThemeStyle ?? string.Empty;
                        cmd.Parameters.Add("@ShowAllCategories", SqlDbType.Bit).Value = settings.ShowAllCategories;
                        cmd.Parameters.Add("@AutoAddChildCategories", SqlDbType.Bit).Value = settings.AutoAddChildCategories;
                        cmd.Parameters.Add("@OpenInModuleId", SqlDbType.Int).Value = settings.OpenInModuleId;
                        cmd.Parameters.Add("@OpenInTabId", SqlDbType.Int).Value = settings.OpenInTabId;
                        cmd.Parameters.Add("@DisplayAllAuthors", SqlDbType.Bit).Value = settings.DisplayAllAuthors;
                        cmd.Parameters.Add("@IsSocialInstance", SqlDbType.Bit).Value = settings.IsSocialInstance;
                        cmd.Parameters.Add("@HideUnlocalizedItems", SqlDbType.Bit).Value = settings.HideUnlocalizedItems;
                        cmd.Parameters.Add("@Imported", SqlDbType.Bit).Value = settings.Imported;
                        cmd.Parameters.Add("@FilterByArticles", SqlDbType.Bit).Value = settings.FilterByArticles;
                        cmd.Parameters.Add("@FilterByEvents", SqlDbType.Bit).Value = settings.FilterByEvents;
                        // Nullable settings go out as DBNull.Value when they have no value; the
                        // cast to object is needed because the two branches of the conditional
                        // have different types.
                        cmd.Parameters.Add("@FilterByEventsLimitByDays", SqlDbType.Int).Value = settings.FilterByEventsLimitByDays == null ? (object)DBNull.Value : settings.FilterByEventsLimitByDays;
                        cmd.Parameters.Add("@OrderByCustomFieldId", SqlDbType.Int).Value = settings.OrderByCustomFieldId == null ? (object)DBNull.Value : settings.OrderByCustomFieldId;
                        cmd.Parameters.Add("@ArticlesOrderBy", SqlDbType.NVarChar, 50).Value = settings.ArticlesOrderBy;
                        // VarChar of size 4 fits a direction such as "DESC"; anything longer is
                        // truncated.
                        cmd.Parameters.Add("@ArticlesOrderByDirection", SqlDbType.VarChar, 4).Value = settings.ArticlesOrderByDirection;
                        cmd.Parameters.Add("@HtmlTemplate", SqlDbType.NVarChar, 250).Value = settings.HtmlTemplate;
                        cmd.Parameters.Add("@FeaturedOnTop", SqlDbType.Bit).Value = settings.FeaturedOnTop;
                        cmd.Parameters.Add("@FilterOnlyFeatured", SqlDbType.Bit).Value = settings.FilterOnlyFeatured;
                        cmd.Parameters.Add("@ItemsPerPage", SqlDbType.Int).Value = settings.ItemsPerPage;
                        cmd.Parameters.Add("@RestrictionByDateRange", SqlDbType.Int).Value = settings.RestrictionByDateRange == null ? (object)DBNull.Value : settings.RestrictionByDateRange.Value;
                        cmd.Parameters.Add("@ArticleImageJpegQuality", SqlDbType.TinyInt).Value = settings.ArticleImageJpegQuality;
                        cmd.Parameters.Add("@ThumbImageWidth", SqlDbType.Int).Value = settings.ThumbImageWidth;
                        cmd.Parameters.Add("@ThumbImageHeight", SqlDbType.Int).Value = settings.ThumbImageHeight;
                        // Enums are cast to byte to fit the TinyInt columns that Get reads back
                        // with byte casts.
                        cmd.Parameters.Add("@ResizeMethod", SqlDbType.TinyInt).Value = (byte)settings.ResizeMethod;
                        cmd.Parameters.Add("@CropResizeMode", SqlDbType.TinyInt).Value = (byte)settings.CropResizeMode;
                        cmd.Parameters.Add("@IsPaginationEnabled", SqlDbType.Bit).Value = settings.IsPaginationEnabled;
                        cmd.Parameters.Add("@MainNewsPaginationType", SqlDbType.TinyInt).Value = (byte)settings.MainNewsPaginationType;
                        cmd.Parameters.Add("@NumberOfPaginationLinks", SqlDbType.Int).Value = settings.NumberOfPaginationLinks;
                        cmd.Parameters.Add("@TitleCharactersLimit", SqlDbType.Int).Value = settings.TitleCharactersLimit;
                        cmd.Parameters.Add("@SubtitleCharactersLimit", SqlDbType.Int).Value = settings.SubtitleCharactersLimit;
                        cmd.Parameters.Add("@SummaryCharactersLimit", SqlDbType.Int).Value = settings.SummaryCharactersLimit;
                        cmd.Parameters.Add("@ArticleCharactersLimit", SqlDbType.Int).Value = settings.ArticleCharactersLimit;
                        cmd.Parameters.Add("@ListDocumentsTemplate", SqlDbType.NVarChar, 250).Value = settings.ListDocumentsTemplate ?? string.Empty;
                        cmd.Parameters.Add("@ListLinksTemplate", SqlDbType.NVarChar, 250).Value = settings.ListLinksTemplate ?? string.Empty;
                        cmd.Parameters.Add("@ListRelatedArticlesTemplate", SqlDbType.NVarChar, 250).Value = settings.ListRelatedArticlesTemplate ?? string.Empty;
                        cmd.Parameters.Add("@ListCommentsTemplate", SqlDbType.NVarChar, 250).Value = settings.ListCommentsTemplate ?? string.Empty;
                        cmd.Parameters.Add("@TemplateGroup", SqlDbType.NVarChar, 150).Value = settings.TemplateGroup ?? string.Empty;
                        cmd.Parameters.Add("@Visibility", SqlDbType.TinyInt).Value = settings.Visibility;
                        cmd.Parameters.Add("@EventsFilterType", SqlDbType.TinyInt).Value = settings.EventsFilterType;
                        cmd.Parameters.Add("@NumberOfStartingArticle", SqlDbType.Int).Value = settings.NumberOfStartingArticle;
                        cmd.Parameters.Add("@UseANDOperatorByCategory", SqlDbType.Bit).Value = settings.UseANDOperatorByCategory;
                        // The row count returned by ExecuteNonQuery is not checked.
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged with the current portal settings and reaches the caller
                // only as false.
                DataAccess.LogException(ex, "Exception in ActiveModulesDB.GetByResultId", 1, PortalController.GetCurrentPortalSettings());
                return false;
            }

            // Returns true only when no exception was logged.
            return true;
        }
    }
}
