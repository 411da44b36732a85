/*
 * Reads and writes the SQL Server rows behind a gallery module: per-scope display settings, the
 * list of gallery module instances in a portal, article-linked picture lists, gallery details,
 * thumbnail-creation records, and per-user ratings and likes. Each public static method gets its
 * own connection from QuasaRiaConnectionManager, builds table names by prefixing them with that
 * manager's owner/qualifier strings, and runs parameterized SQL. The only state shared between
 * calls is the data cache used by the article-content and gallery-info readers. Settings rows are
 * keyed by portal plus a nullable module id and a nullable article id, and InsertUpdateSettings
 * and LoadSettings match them with the same null-aware WHERE clause. Rating and like writes each
 * run as one batched IF EXISTS statement, so the existence check and the write go to the server in
 * a single command.
 */
namespace EvriRen.Modules.LanraVexNews
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Security.Cryptography;
    using DotNetNuke.Common.Utilities;
    using System.Data;
    using System.Data.SqlClient;
    using Argotic.Syndication;

    /// <summary>
    /// Stateless static data-access class. Nothing is kept between calls, so each method can be
    /// called on its own in any order, apart from the cache entries the two cached readers leave
    /// behind.
    /// </summary>
    public class GravityGalleryDB
    {

        /// <summary>
        /// Saves a settings row for one scope (portal, optional module, optional article). It
        /// updates the row when the scope exists and inserts one otherwise. A second save for the
        /// same scope therefore overwrites the first rather than adding a duplicate.
        /// </summary>
        public static void InsertUpdateSettings(GravityGallerySettings gravityGallerySettings)
        {
            // The owner/qualifier prefix is fetched once and reused for all three table references
            // in the batch below. All of them must name the same table, or the existence check and
            // the write would look at different objects.
            string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            // The command runs without an Open call here, so the connection is used as it comes
            // back from the manager. The using block closes it even if execution throws.
            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // A plain "ModuleId = @ModuleId" is never true when both sides are NULL in SQL, so
                // each nullable key carries a companion IsNull flag. For example, ModuleID null
                // sends @ModuleIdIsNull = 1, which matches rows whose ModuleId IS NULL. ModuleID 5
                // sends flag 0, which matches only ModuleId = 5. The UPDATE writes ModuleId and
                // ArticleId back with the same values that selected the row.
                SqlCommand cmd = new SqlCommand("IF EXISTS (SELECT Id From " + ownerAndQualifier + "GravityGalleryConfiguration WHERE (PortalId = @PortalId AND (ModuleId = @ModuleId OR (@ModuleIdIsNull = 1 AND ModuleId IS NULL)) AND (ArticleId = @ArticleId OR (@ArticleIdIsNull = 1 AND ArticleId IS NULL)))) "
                                                + "UPDATE " + ownerAndQualifier + "GravityGalleryConfiguration SET ModuleId = @ModuleId, ArticleId = @ArticleId, DisplayTitle = @DisplayTitle, DisplayDescription = @DisplayDescription, DisplayTitleInLightbox = @DisplayTitleInLightbox, DisplayDescriptionInLightbox = @DisplayDescriptionInLightbox, ThumbnailWidth = @ThumbnailWidth, ThumbnailHeight = @ThumbnailHeight, ItemsPerPage = @ItemsPerPage, ThumbnailResizeMethod = @ThumbnailResizeMethod, GalleryLightbox = @GalleryLightbox, Template = @Template, EnablePagination = @EnablePagination, ShowLinkToGravityGallery = @ShowLinkToGravityGallery, GravityModuleTabId = @GravityModuleTabId, GravityModuleModuleId = @GravityModuleModuleId, JpegQuality = @JpegQuality WHERE (PortalId = @PortalId AND (ModuleId = @ModuleId OR (@ModuleIdIsNull = 1 AND ModuleId IS NULL)) AND (ArticleId = @ArticleId OR (@ArticleIdIsNull = 1 AND ArticleId IS NULL))) "
                                                + "ELSE "
                                                + "INSERT INTO " + ownerAndQualifier + "GravityGalleryConfiguration (PortalId, ModuleId, ArticleId, ThumbnailWidth, ThumbnailHeight, ItemsPerPage, Template, DisplayTitle, DisplayDescription, DisplayTitleInLightbox, DisplayDescriptionInLightbox, ThumbnailResizeMethod, GalleryLightbox, EnablePagination, ShowLinkToGravityGallery, GravityModuleTabId, GravityModuleModuleId, JpegQuality) VALUES (@PortalId, @ModuleId, @ArticleId, @ThumbnailWidth, @ThumbnailHeight, @ItemsPerPage, @Template, @DisplayTitle, @DisplayDescription, @DisplayTitleInLightbox, @DisplayDescriptionInLightbox, @ThumbnailResizeMethod, @GalleryLightbox, @EnablePagination, @ShowLinkToGravityGallery, @GravityModuleTabId, @GravityModuleModuleId, @JpegQuality)",
                    conn);
                cmd.Parameters.Add("@PortalId", SqlDbType.Int).Value = gravityGallerySettings.PortalID;
                // Both the value and its IsNull flag have to be set together. A null id with flag
                // 0 would match nothing, so the batch would fall through to INSERT and create a
                // duplicate scope row.
                if (gravityGallerySettings.ModuleID == null)
                {
                    cmd.Parameters.Add("@ModuleId", SqlDbType.Int).Value = DBNull.Value;
                    cmd.Parameters.Add("@ModuleIdIsNull", SqlDbType.Int).Value = 1;
                }
                else
                {
                    cmd.Parameters.Add("@ModuleId", SqlDbType.Int).Value = gravityGallerySettings.ModuleID;
                    cmd.Parameters.Add("@ModuleIdIsNull", SqlDbType.Int).Value = 0;
                }
                if (gravityGallerySettings.ArticleID == null)
                {
                    cmd.Parameters.Add("@ArticleId", SqlDbType.Int).Value = DBNull.Value;
                    cmd.Parameters.Add("@ArticleIdIsNull", SqlDbType.Int).Value = 1;
                }
                else
                {
                    cmd.Parameters.Add("@ArticleId", SqlDbType.Int).Value = gravityGallerySettings.ArticleID;
                    cmd.Parameters.Add("@ArticleIdIsNull", SqlDbType.Int).Value = 0;
                }
                // The enums are narrowed to byte for TinyInt columns. LoadSettings and
                // LoadSettingsByControl unbox these columns straight to byte, so the column type
                // and this cast must stay tinyint/byte together.
                cmd.Parameters.Add("@ThumbnailResizeMethod", SqlDbType.TinyInt).Value = (byte)gravityGallerySettings.ThumbnailResizeMethod;
                cmd.Parameters.Add("@GalleryLightbox", SqlDbType.TinyInt).Value = (byte)gravityGallerySettings.GalleryLightbox;
                cmd.Parameters.Add("@Template", SqlDbType.NVarChar, 250).Value = gravityGallerySettings.Template;
                cmd.Parameters.Add("@ThumbnailWidth", SqlDbType.Int).Value = gravityGallerySettings.ThumbnailWidth;
                cmd.Parameters.Add("@ThumbnailHeight", SqlDbType.Int).Value = gravityGallerySettings.ThumbnailHeight;
                cmd.Parameters.Add("@ItemsPerPage", SqlDbType.Int).Value = gravityGallerySettings.ItemsPerPage;
                cmd.Parameters.Add("@DisplayTitle", SqlDbType.Bit).Value = gravityGallerySettings.DisplayTitle;
                cmd.Parameters.Add("@DisplayDescription", SqlDbType.Bit).Value = gravityGallerySettings.DisplayDescription;
                cmd.Parameters.Add("@DisplayTitleInLightbox", SqlDbType.Bit).Value = gravityGallerySettings.DisplayTitleInLightbox;
                cmd.Parameters.Add("@DisplayDescriptionInLightbox", SqlDbType.Bit).Value = gravityGallerySettings.DisplayDescriptionInLightbox;
                cmd.Parameters.Add("@EnablePagination", SqlDbType.Bit).Value = gravityGallerySettings.EnablePagination;
                cmd.Parameters.Add("@ShowLinkToGravityGallery", SqlDbType.Bit).Value = gravityGallerySettings.ShowLinkToGravityGallery;
                // The gravity module tab and module ids are optional links. A null becomes DBNull,
                // and the loaders leave the property unset when they read it back.
                if (gravityGallerySettings.GravityModuleTabId != null)
                {
                    cmd.Parameters.Add("@GravityModuleTabId", SqlDbType.Int).Value = gravityGallerySettings.GravityModuleTabId;
                }
                else
                {
                    cmd.Parameters.Add("@GravityModuleTabId", SqlDbType.Int).Value = DBNull.Value;
                }
                if (gravityGallerySettings.GravityModuleModuleId != null)
                {
                    cmd.Parameters.Add("@GravityModuleModuleId", SqlDbType.Int).Value = gravityGallerySettings.GravityModuleModuleId;
                }
                else
                {
                    cmd.Parameters.Add("@GravityModuleModuleId", SqlDbType.Int).Value = DBNull.Value;
                }
                cmd.Parameters.Add("@JpegQuality", SqlDbType.Int).Value = gravityGallerySettings.JpegQuality;
                // The batch returns no result set the code uses; ExecuteScalar is used only to run
                // it, and its return value is discarded.
                cmd.ExecuteScalar();
                cmd.Dispose();
            }
        }

        /// <summary>
        /// Loads the settings row for an exact scope, with the same null-to-null matching as
        /// InsertUpdateSettings. It returns null when no row exists. A null ModuleID or ArticleID
        /// matches only rows where that column is NULL, not any value.
        /// </summary>
        public static GravityGallerySettings LoadSettings(int PortalID, int? ModuleID, int? ArticleID)
        {
            // The object is created before the query runs. Nullable columns that come back as
            // DBNull are skipped, so those properties keep whatever a new GravityGallerySettings
            // holds.
            GravityGallerySettings gravityGallerySettings = new GravityGallerySettings();

            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                SqlCommand cmd = new SqlCommand("SELECT * FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "GravityGalleryConfiguration " +
                                                "WHERE (PortalId = @PortalId AND (ModuleId = @ModuleId OR (@ModuleIdIsNull = 1 AND ModuleId IS NULL)) AND (ArticleId = @ArticleId OR (@ArticleIdIsNull = 1 AND ArticleId IS NULL)))", conn);
                cmd.Parameters.Add("@PortalId", SqlDbType.Int).Value = PortalID;
                if (ModuleID == null)
                {
                    cmd.Parameters.Add("@ModuleId", SqlDbType.Int).Value = DBNull.Value;
                    cmd.Parameters.Add("@ModuleIdIsNull", SqlDbType.Int).Value = 1;
                }
                else
                {
                    cmd.Parameters.Add("@ModuleId", SqlDbType.Int).Value = ModuleID;
                    cmd.Parameters.Add("@ModuleIdIsNull", SqlDbType.Int).Value = 0;
                }
                if (ArticleID == null)
                {
                    cmd.Parameters.Add("@ArticleId", SqlDbType.Int).Value = DBNull.Value;
                    cmd.Parameters.Add("@ArticleIdIsNull", SqlDbType.Int).Value = 1;
                }
                else
                {
                    cmd.Parameters.Add("@ArticleId", SqlDbType.Int).Value = ArticleID;
                    cmd.Parameters.Add("@ArticleIdIsNull", SqlDbType.Int).Value = 0;
                }

                // SingleRow tells the provider only the first row is wanted. The filter is
                // expected to identify one scope, and any extra matching rows are ignored.
                SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.SingleRow);
                // An empty result returns null rather than a default object, so callers can tell
                // "not configured" apart from a configured scope.
                if (dr.HasRows)
                {
                    dr.Read();
                    gravityGallerySettings.Id = Convert.ToInt32(dr["Id"]);
                    gravityGallerySettings.PortalID = Convert.ToInt32(dr["PortalId"]);
                    if (dr["ModuleID"] != DBNull.Value)
                    {
                        gravityGallerySettings.ModuleID = Convert.ToInt32(dr["ModuleID"]);
                    }
                    if (dr["ArticleID"] != DBNull.Value)
                    {
                        gravityGallerySettings.ArticleID = Convert.ToInt32(dr["ArticleID"]);
                    }
                    gravityGallerySettings.ThumbnailWidth = Convert.ToInt32(dr["ThumbnailWidth"]);
                    gravityGallerySettings.ThumbnailHeight = Convert.ToInt32(dr["ThumbnailHeight"]);
                    gravityGallerySettings.ItemsPerPage = Convert.ToInt32(dr["ItemsPerPage"]);
                    // ToString on the Template value gives an empty string when the column is
                    // DBNull, because DBNull.ToString returns "".
                    gravityGallerySettings.Template = dr["Template"].ToString();
                    gravityGallerySettings.DisplayTitle = Convert.ToBoolean(dr["DisplayTitle"]);
                    gravityGallerySettings.DisplayDescription = Convert.ToBoolean(dr["DisplayDescription"]);
                    gravityGallerySettings.DisplayTitleInLightbox = Convert.ToBoolean(dr["DisplayTitleInLightbox"]);
                    gravityGallerySettings.DisplayDescriptionInLightbox = Convert.ToBoolean(dr["DisplayDescriptionInLightbox"]);
                    // The unboxing cast (byte) succeeds only if the column arrives as tinyint. Any
                    // other column type throws InvalidCastException here, even for a value in
                    // range.
                    gravityGallerySettings.ThumbnailResizeMethod = (ResizeMethod)((byte)dr["ThumbnailResizeMethod"]);
                    gravityGallerySettings.GalleryLightbox = (GalleryLightboxType)((byte)dr["GalleryLightbox"]);
                    gravityGallerySettings.EnablePagination = Convert.ToBoolean(dr["EnablePagination"]);
                    gravityGallerySettings.ShowLinkToGravityGallery = Convert.ToBoolean(dr["ShowLinkToGravityGallery"]);
                    if (dr["GravityModuleTabId"] != DBNull.Value)
                    {
                        gravityGallerySettings.GravityModuleTabId = (int)dr["GravityModuleTabId"];
                    }
                    if (dr["GravityModuleModuleId"] != DBNull.Value)
                    {
                        gravityGallerySettings.GravityModuleModuleId = (int)dr["GravityModuleModuleId"];
                    }
                    // A direct (int) unbox requires JpegQuality to be a non-null int column; a
                    // DBNull value would throw here.
                    gravityGallerySettings.JpegQuality = (int)dr["JpegQuality"];

                    dr.Close();
                }
                else
                {
                    // The command is disposed before the early return. The connection is released
                    // by the enclosing using block.
                    cmd.Dispose();
                    return null;
                }

                cmd.Dispose();
            }

            return gravityGallerySettings;
        }

        /// <summary>
        /// Chooses one configuration for a rendering control. It matches the portal plus either the
        /// module id or the article id, keeps only configurations that have at least one row in
        /// GravityGalleryConfigurationControls (inner join), and takes the one whose control row
        /// has the highest Priority. It returns null when none qualify.
        /// </summary>
        public static GravityGallerySettings LoadSettingsByControl(int PortalID, int ModuleID, int? ArticleID)
        {
            string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            GravityGallerySettings gravityGallerySettings = new GravityGallerySettings();

            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // Only the joined control row's Priority ranks the candidates; whether the match
                // came through the module or the article plays no part. Example: a module-matched
                // configuration with Priority 1 and an article-matched one with Priority 5 gives
                // the article one. A configuration with several control rows is ranked by
                // whichever row sorts first.
                SqlCommand cmd = new SqlCommand("SELECT TOP 1 " + ownerAndQualifier + "GravityGalleryConfiguration.* FROM " + ownerAndQualifier + "GravityGalleryConfiguration " +
                                                "INNER JOIN " + ownerAndQualifier + "GravityGalleryConfigurationControls ON " + ownerAndQualifier + "GravityGalleryConfigurationControls.ConfigurationId = " + ownerAndQualifier + "GravityGalleryConfiguration.Id " +
                                                "WHERE ((" + ownerAndQualifier + "GravityGalleryConfiguration.PortalId = @PortalId AND " + ownerAndQualifier + "GravityGalleryConfiguration.ModuleId = @ModuleId) " +
                                                "OR (" + ownerAndQualifier + "GravityGalleryConfiguration.PortalId = @PortalId AND " + ownerAndQualifier + "GravityGalleryConfiguration.ArticleId = @ArticleId)) " +
                                                "ORDER BY " + ownerAndQualifier + "GravityGalleryConfigurationControls.Priority DESC", conn);
                cmd.Parameters.Add("@PortalId", SqlDbType.Int).Value = PortalID;
                cmd.Parameters.Add("@ModuleId", SqlDbType.Int).Value = ModuleID;
                // A null ArticleID is sent as DBNull. Since "ArticleId = NULL" is never true, only
                // the module branch of the OR can match then.
                cmd.Parameters.Add("@ArticleId", SqlDbType.Int).Value = (ArticleID == null) ? DBNull.Value : (object)ArticleID;

                // TOP 1 already limits the result, and SingleRow asks the provider for just that
                // row. The field mapping below mirrors LoadSettings.
                SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.SingleRow);
                if (dr.HasRows)
                {
                    dr.Read();
                    gravityGallerySettings.Id = Convert.ToInt32(dr["Id"]);
                    gravityGallerySettings.PortalID = Convert.ToInt32(dr["PortalId"]);
                    if (dr["ModuleID"] != DBNull.Value)
                    {
                        gravityGallerySettings.ModuleID = Convert.ToInt32(dr["ModuleID"]);
                    }
                    if (dr["ArticleID"] != DBNull.Value)
                    {
                        gravityGallerySettings.ArticleID = Convert.ToInt32(dr["ArticleID"]);
                    }
                    gravityGallerySettings.ThumbnailWidth = Convert.ToInt32(dr["ThumbnailWidth"]);
                    gravityGallerySettings.ThumbnailHeight = Convert.ToInt32(dr["ThumbnailHeight"]);
                    gravityGallerySettings.ItemsPerPage = Convert.ToInt32(dr["ItemsPerPage"]);
                    gravityGallerySettings.Template = dr["Template"].ToString();
                    gravityGallerySettings.DisplayTitle = Convert.ToBoolean(dr["DisplayTitle"]);
                    gravityGallerySettings.DisplayDescription = Convert.ToBoolean(dr["DisplayDescription"]);
                    gravityGallerySettings.DisplayTitleInLightbox = Convert.ToBoolean(dr["DisplayTitleInLightbox"]);
                    gravityGallerySettings.DisplayDescriptionInLightbox = Convert.ToBoolean(dr["DisplayDescriptionInLightbox"]);
                    gravityGallerySettings.ThumbnailResizeMethod = (ResizeMethod)((byte)dr["ThumbnailResizeMethod"]);
                    gravityGallerySettings.GalleryLightbox = (GalleryLightboxType)((byte)dr["GalleryLightbox"]);
                    gravityGallerySettings.JpegQuality = Convert.ToInt32(dr["JpegQuality"]);
                    gravityGallerySettings.EnablePagination = Convert.ToBoolean(dr["EnablePagination"]);
                    gravityGallerySettings.ShowLinkToGravityGallery = Convert.ToBoolean(dr["ShowLinkToGravityGallery"]);
                    if (dr["GravityModuleTabId"] != DBNull.Value)
                    {
                        gravityGallerySettings.GravityModuleTabId = (int)dr["GravityModuleTabId"];
                    }
                    if (dr["GravityModuleModuleId"] != DBNull.Value)
                    {
                        gravityGallerySettings.GravityModuleModuleId = (int)dr["GravityModuleModuleId"];
                    }

                    dr.Close();
                }
                else
                {
                    cmd.Dispose();
                    return null;
                }

                cmd.Dispose();
            }

            return gravityGallerySettings;
        }

        /// <summary>
        /// Builds a DataSet table named GravityGalleryInstances listing every non-deleted module
        /// placement in the portal whose module definition has a control keyed 'GravityGallery'.
        /// Each row carries its tab name and path, module title, and any configuration and control
        /// path/priority attached through the left joins.
        /// </summary>
        public static DataSet GetGravityGalleryInstances(int PortalID)
        {
            DataSet ds = new DataSet();
            string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            // If the first query throws for any reason, the exception is swallowed and the second
            // query below runs against the same DataSet and table name. An exception from that
            // second query is not caught and reaches the caller.
            try
            {
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // Core tables (modules, modulecontrols, tabmodules, tabs) are prefixed with
                    // dbObjectQualifier only, while the gallery tables use the full
                    // owner-and-qualifier prefix. A row appears once per tab placement,
                    // configuration and control combination. For example, a module placed on two
                    // tabs with one control row yields two rows.
                    SqlCommand cmd = new SqlCommand("SELECT " + QuasaRiaConnectionManager.dbObjectQualifier() + "modules.ModuleID AS InstanceModuleID, " +
                                                                  "" + QuasaRiaConnectionManager.dbObjectQualifier() + "modules.PortalID, " +
                                                                  "" + QuasaRiaConnectionManager.dbObjectQualifier() + "tabs.TabName AS TabTitle, " +
                                                                  "" + QuasaRiaConnectionManager.dbObjectQualifier() + "tabs.TabPath, " +
                                                                  "" + QuasaRiaConnectionManager.dbObjectQualifier() + "modules.ModuleTitle AS InstanceTitle, " +
                                                                  "" + QuasaRiaConnectionManager.dbObjectQualifier() + "tabmodules.TabModuleID AS InstanceTabModuleID, " +
                                                                  "" + ownerAndQualifier + "GravityGalleryConfiguration.Id AS ConfigurationId, " +
                                                                  "" + ownerAndQualifier + "GravityGalleryConfiguration.PortalId AS ConfigurationPortalId, " +
                                                                  "" + ownerAndQualifier + "GravityGalleryConfiguration.ModuleId AS ConfigurationModuleId, " +
                                                                  "(CASE WHEN " + ownerAndQualifier + "GravityGalleryConfigurationControls.ConfigurationId IS NULL THEN '' ELSE " + ownerAndQualifier + "GravityGalleryConfigurationControls.Path END) AS ConfigurationControlPath, " +
                                                                  "(CASE WHEN " + ownerAndQualifier + "GravityGalleryConfigurationControls.ConfigurationId IS NULL THEN '' ELSE " + ownerAndQualifier + "GravityGalleryConfigurationControls.Priority END) AS ConfigurationControlPriority " +
                                                                  "FROM " + QuasaRiaConnectionManager.dbObjectQualifier() + "modules " +
                                                                  "INNER JOIN " + QuasaRiaConnectionManager.dbObjectQualifier() + "modulecontrols ON " + QuasaRiaConnectionManager.dbObjectQualifier() + "modules.ModuleDefId = " + QuasaRiaConnectionManager.dbObjectQualifier() + "modulecontrols.ModuleDefID " +
                                                                  "AND " + QuasaRiaConnectionManager.dbObjectQualifier() + "modulecontrols.ControlKey = 'GravityGallery' " +
                                                                  "INNER JOIN " + QuasaRiaConnectionManager.dbObjectQualifier() + "tabmodules ON " + QuasaRiaConnectionManager.dbObjectQualifier() + "modules.ModuleID = " + QuasaRiaConnectionManager.dbObjectQualifier() + "tabmodules.ModuleID " +
                                                                  "INNER JOIN " + QuasaRiaConnectionManager.dbObjectQualifier() + "tabs ON " + QuasaRiaConnectionManager.dbObjectQualifier() + "tabmodules.TabID = " + QuasaRiaConnectionManager.dbObjectQualifier() + "tabs.TabID " +
                                                                  "LEFT OUTER JOIN " + ownerAndQualifier + "GravityGalleryConfiguration ON " + ownerAndQualifier + "GravityGalleryConfiguration.ModuleId = " + QuasaRiaConnectionManager.dbObjectQualifier() + "modules.ModuleID " +
                                                                  "LEFT OUTER JOIN " + ownerAndQualifier + "GravityGalleryConfigurationControls ON " + ownerAndQualifier + "GravityGalleryConfigurationControls.ConfigurationId = " + ownerAndQualifier + "GravityGalleryConfiguration.Id " +
                                                                  "WHERE (" + QuasaRiaConnectionManager.dbObjectQualifier() + "modules.PortalID = @PortalId) AND (" + QuasaRiaConnectionManager.dbObjectQualifier() + "modules.IsDeleted = '0') AND (" + QuasaRiaConnectionManager.dbObjectQualifier() + "tabmodules.IsDeleted = '0') " +
                                                                  "ORDER BY " + ownerAndQualifier + "GravityGalleryConfigurationControls.Priority DESC", conn);
                    // The CASE expressions return '' for path and priority when a module has no
                    // control row, so those columns are not NULL for unconfigured instances.
                    cmd.Parameters.Add("@PortalId", SqlDbType.Int).Value = PortalID;
                    SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                    // SqlDataAdapter.Fill runs the command itself, so no explicit reader handling
                    // is needed.
                    adapter.Fill(ds, "GravityGalleryInstances");
                    cmd.Dispose();
                }
            }
            catch
            {

                // This query selects GARRATRA_articles.title as TabTitle without joining GARRATRA_articles.
                // It also maps a null TabPath or ModuleTitle to ''.
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // Same joins, filter and ordering as the first query, so callers see the same
                    // column names whichever query filled the table.
                    SqlCommand cmd = new SqlCommand("SELECT " + QuasaRiaConnectionManager.dbObjectQualifier() + "modules.ModuleID AS InstanceModuleID, " +
                                                                  "" + QuasaRiaConnectionManager.dbObjectQualifier() + "modules.PortalID, " +
                                                                  "" + ownerAndQualifier + "GARRATRA_articles.title AS TabTitle, " +
                                                                  "(CASE WHEN " + QuasaRiaConnectionManager.dbObjectQualifier() + "tabs.TabPath IS NULL THEN '' ELSE " + QuasaRiaConnectionManager.dbObjectQualifier() + "tabs.TabPath END) AS TabPath, " +
                                                                  "(CASE WHEN " + QuasaRiaConnectionManager.dbObjectQualifier() + "modules.ModuleTitle IS NULL THEN '' ELSE " + QuasaRiaConnectionManager.dbObjectQualifier() + "modules.ModuleTitle END) AS InstanceTitle, " +
                                                                  "" + QuasaRiaConnectionManager.dbObjectQualifier() + "tabmodules.TabModuleID AS InstanceTabModuleID, " +
                                                                  "" + ownerAndQualifier + "GravityGalleryConfiguration.Id AS ConfigurationId, " +
                                                                  "" + ownerAndQualifier + "GravityGalleryConfiguration.PortalId AS ConfigurationPortalId, " +
                                                                  "" + ownerAndQualifier + "GravityGalleryConfiguration.ModuleId AS ConfigurationModuleId, " +
                                                                  "(CASE WHEN " + ownerAndQualifier + "GravityGalleryConfigurationControls.ConfigurationId IS NULL THEN '' ELSE " + ownerAndQualifier + "GravityGalleryConfigurationControls.Path END) AS ConfigurationControlPath, " +
                                                                  "(CASE WHEN " + ownerAndQualifier + "GravityGalleryConfigurationControls.ConfigurationId IS NULL THEN '' ELSE " + ownerAndQualifier + "GravityGalleryConfigurationControls.Priority END) AS ConfigurationControlPriority " +
                                                                  "FROM " + QuasaRiaConnectionManager.dbObjectQualifier() + "modules " +
                                                                  "INNER JOIN " + QuasaRiaConnectionManager.dbObjectQualifier() + "modulecontrols ON " + QuasaRiaConnectionManager.dbObjectQualifier() + "modules.ModuleDefId = " + QuasaRiaConnectionManager.dbObjectQualifier() + "modulecontrols.ModuleDefID " +
                                                                  "AND " + QuasaRiaConnectionManager.dbObjectQualifier() + "modulecontrols.ControlKey = 'GravityGallery' " +
                                                                  "INNER JOIN " + QuasaRiaConnectionManager.dbObjectQualifier() + "tabmodules ON " + QuasaRiaConnectionManager.dbObjectQualifier() + "modules.ModuleID = " + QuasaRiaConnectionManager.dbObjectQualifier() + "tabmodules.ModuleID " +
                                                                  "INNER JOIN " + QuasaRiaConnectionManager.dbObjectQualifier() + "tabs ON " + QuasaRiaConnectionManager.dbObjectQualifier() + "tabmodules.TabID = " + QuasaRiaConnectionManager.dbObjectQualifier() + "tabs.TabID " +
                                                                  "LEFT OUTER JOIN " + ownerAndQualifier + "GravityGalleryConfiguration ON " + ownerAndQualifier + "GravityGalleryConfiguration.ModuleId = " + QuasaRiaConnectionManager.dbObjectQualifier() + "modules.ModuleID " +
                                                                  "LEFT OUTER JOIN " + ownerAndQualifier + "GravityGalleryConfigurationControls ON " + ownerAndQualifier + "GravityGalleryConfigurationControls.ConfigurationId = " + ownerAndQualifier + "GravityGalleryConfiguration.Id " +
                                                                  "WHERE (" + QuasaRiaConnectionManager.dbObjectQualifier() + "modules.PortalID = @PortalId) AND (" + QuasaRiaConnectionManager.dbObjectQualifier() + "modules.IsDeleted = '0') AND (" + QuasaRiaConnectionManager.dbObjectQualifier() + "tabmodules.IsDeleted = '0') " +
                                                                  "ORDER BY " + ownerAndQualifier + "GravityGalleryConfigurationControls.Priority DESC", conn);
                    cmd.Parameters.Add("@PortalId", SqlDbType.Int).Value = PortalID;
                    SqlDataAdapter adapter = new SqlDataAdapter(cmd);
                    adapter.Fill(ds, "GravityGalleryInstances");
                    cmd.Dispose();
                }

            }

            // The DataSet is returned even if both queries produced no rows; callers must check
            // the GravityGalleryInstances table's row count.
            return ds;
        }

        /// <summary>
        /// Returns up to ten pictures from galleries tied to one article and locale. Each picture
        /// carries its gallery title and description, whether userId liked it, userId's own rating,
        /// and the average rating across all users. Results for userId -1 can be served from and
        /// written to the cache; results for any other user are always read from the database.
        /// </summary>
        public static List<GravityGalleryMedia> GetArticleGalleriesContent(int portalId, GravityGallerySettings gravityGallerySettings, int userId, int articleId, string localeCode)
        {
            List<GravityGalleryMedia> gravityGalleryMediaList;
            // The key combines portal, article and locale, but not userId or the thumbnail
            // settings. That is why only the userId -1 results are stored under it: per-user like
            // and rating columns must not be shared between users.
            string cacheKey = string.Format("GalleryArticlesContent_{0}_{1}_{2}", portalId, articleId, localeCode);

            // Lookups for other user ids skip the cache entirely, because their rows include that
            // user's personal like and rating values.
            if (userId == -1)
            {
                gravityGalleryMediaList = DataCache.GetCache(cacheKey) as List<GravityGalleryMedia>;
                if (gravityGalleryMediaList != null)
                    return gravityGalleryMediaList;
            }

            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // Interpolated into the SQL as TOP 10. It is an int constant, not user input,
                // which is why it is concatenated rather than parameterized.
                int relevance = 10;
                string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

                gravityGalleryMediaList = new List<GravityGalleryMedia>();

                // Relevance is just the ContentId alias. Rows are ordered by SortOrder and then by
                // newest ContentId, and the average rating is cast to decimal(16,2) so it is not
                // integer-truncated. For example, ratings 4 and 5 give 4.50, and no ratings gives
                // 0.0 via ISNULL. The like and rating left joins are restricted to @UserId, so
                // each picture yields at most one row from those joins per user.
                SqlCommand cmdMedia = new SqlCommand("SELECT TOP " + relevance + " " + ownerAndQualifier + "GravityGalleryContentRelation.ContentId AS Relevance, " +
                                                   ownerAndQualifier + "GravityGalleryContent.*, " +
                                                   ownerAndQualifier + "GravityGalleries.GalleryId AS GravityGalleryId, " +
                                                   ownerAndQualifier + "GravityGalleries.Title AS GalleryTitle, " +
                                                   ownerAndQualifier + "GravityGalleries.Description AS GalleryDescription, " +

                                                   "(CASE WHEN " + ownerAndQualifier + "GravityGalleryUserLikes.UserLikeId IS NULL THEN 0 ELSE 1 END) AS UserLikedPicture, " +
                                                   "(CASE WHEN " + ownerAndQualifier + "GravityGalleryUserRating.RatingValue IS NULL THEN 0 ELSE " + ownerAndQualifier + "GravityGalleryUserRating.RatingValue END) AS RatingValue, " +
                                                   "ISNULL((SELECT AVG(CAST(" + ownerAndQualifier + "GravityGalleryUserRating.RatingValue AS DECIMAL(16,2))) AS Average FROM " + ownerAndQualifier + "GravityGalleryUserRating WHERE (" + ownerAndQualifier + "GravityGalleryUserRating.PictureId = " + ownerAndQualifier + "GravityGalleryContent.PictureId)), 0.0) AS Rating " +

                                                   "FROM " + ownerAndQualifier + "GravityGalleryContentRelation " +

                                                   "INNER JOIN " + ownerAndQualifier + "GravityGalleryContent ON " + ownerAndQualifier + "GravityGalleryContentRelation.Contentid = " + ownerAndQualifier + "GravityGalleryContent.PictureId " +
                                                   "INNER JOIN " + ownerAndQualifier + "GravityGalleries ON " + ownerAndQualifier + "GravityGalleries.GalleryId = " + ownerAndQualifier + "GravityGalleryContentRelation.GroupId " +

                                                   "LEFT OUTER JOIN " + ownerAndQualifier + "GravityGalleryUserLikes ON " + ownerAndQualifier + "GravityGalleryUserLikes.PictureId = " + ownerAndQualifier + "GravityGalleryContent.PictureId AND " + ownerAndQualifier + "GravityGalleryUserLikes.UserId = @UserId " +
                                                   "LEFT OUTER JOIN " + ownerAndQualifier + "GravityGalleryUserRating ON " + ownerAndQualifier + "GravityGalleryUserRating.PictureId = " + ownerAndQualifier + "GravityGalleryContent.PictureId AND " + ownerAndQualifier + "GravityGalleryUserRating.UserId = @UserId " + 

                                                    "WHERE (" + ownerAndQualifier + "GravityGalleries.GARRATRAArticleId = @ArticleId) AND (" + ownerAndQualifier + "GravityGalleries.GARRATRALocaleCode = @GARRATRALocaleCode) " +

                                                    "ORDER BY " + ownerAndQualifier + "GravityGalleryContent.SortOrder, " + ownerAndQualifier + "GravityGalleryContentRelation.ContentId DESC", conn);
                // The same @UserId value drives both the like join and the rating join, so
                // UserLikedPicture and RatingValue always describe the same user.
                cmdMedia.Parameters.Add("@UserId", SqlDbType.Int).Value = userId;
                cmdMedia.Parameters.Add("@ArticleId", SqlDbType.Int).Value = articleId;
                cmdMedia.Parameters.Add("@GARRATRALocaleCode", SqlDbType.NVarChar, 6).Value = localeCode;


                cmdMedia.Parameters.Add("@Width", SqlDbType.Int).Value = gravityGallerySettings.ThumbnailWidth;
                cmdMedia.Parameters.Add("@Height", SqlDbType.Int).Value = gravityGallerySettings.ThumbnailHeight;
                cmdMedia.Parameters.Add("@ResizeMethod", SqlDbType.Int).Value = gravityGallerySettings.ThumbnailResizeMethod;


                // DataTable.Load reads the reader to the end, so the command can be disposed right
                // after. The table is then handed whole to the media mapper.
                DataTable mediaDataTable = new DataTable();
                mediaDataTable.Load(cmdMedia.ExecuteReader());
                cmdMedia.Dispose();

                // The mapper receives userId alongside the rows, and replaces the empty list
                // created above.
                gravityGalleryMediaList = GravityGalleryMedia.MediaListFromDataTable(mediaDataTable, userId);

                // The list is cached only for userId -1, and only when no item reports a missing
                // regular or WebP thumbnail. A list with pending thumbnails is therefore
                // re-queried on the next call instead of being frozen in the cache.
                if (userId == -1 && !gravityGalleryMediaList.Any(a => a.ThumbCreated == false) && !gravityGalleryMediaList.Any(a => a.WebpThumbCreated == false))
                    edsCacheManager.SetCache(cacheKey, gravityGalleryMediaList);
            }

            return gravityGalleryMediaList;
        }

        /// <summary>
        /// Returns a gallery's id, dates, view count, and its title and description in the
        /// requested locale. It falls back to the gallery's own title and description when no
        /// localized value exists. The result is cached per portal, gallery and locale.
        /// </summary>
        public static GalleryInfo LoadGalleryInfoByGalleryID(int portalId, int galleryId, string localeCode)
        {
            // portalId only shapes the cache key; the query itself filters by gallery id alone.
            string cacheKey = string.Format("GalleryArticle_{0}_{1}_{2}", portalId, galleryId, localeCode);

            var galleryInfo = DataCache.GetCache(cacheKey) as GalleryInfo;
            if (galleryInfo != null)
                return galleryInfo;

            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

                // The LEFT JOIN keeps the gallery row when no locale row exists. COALESCE then
                // picks the localized Title or Description when it is not NULL, and the base
                // column otherwise.
                SqlCommand cmd = new SqlCommand("SELECT g.GalleryId, COALESCE(gl.Title, g.Title) as Title, COALESCE(gl.Description, g.Description) as Description, g.DateCreated, g.DateLastModified, g.NumberOfViews FROM " + ownerAndQualifier + "GravityGalleries g"
                    + " LEFT JOIN " + ownerAndQualifier + "GravityGalleryLocale gl ON g.GalleryID = gl.GalleryID AND gl.LocaleCode = @LocaleCode"
                    + " WHERE g.GalleryId = @GalleryID", conn);
                try
                {
                    cmd.Parameters.Add("@GalleryID", SqlDbType.Int).Value = galleryId;
                    cmd.Parameters.Add("@LocaleCode", SqlDbType.NVarChar, 20).Value = localeCode;

                    // When no row matches, galleryInfo stays null, and null is both cached and
                    // returned. Because a null cache read counts as a miss, the query runs again
                    // on the next call.
                    SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.SingleRow);
                    if (dr.HasRows)
                    {
                        dr.Read();
                        galleryInfo = new GalleryInfo() { GalleryID = (int)dr["GalleryId"], Title = (string)dr["Title"], Description = (string)dr["Description"], DateCreated = (DateTime)dr["DateCreated"], DateLastModified = (DateTime)dr["DateLastModified"], NumberOfViews = (int)dr["NumberOfViews"] };
                    }

                }
                finally
                {
                    cmd.Dispose();
                }
                // Caching happens after the finally block, so it runs only when the query
                // succeeded. An exception from the reader skips this line and propagates.
                edsCacheManager.SetCache(cacheKey, galleryInfo);
            }
            return galleryInfo;
        }

        /// <summary>
        /// Records that a regular thumbnail of the given size and resize method exists for a
        /// picture. Each call inserts a new row; nothing here checks for an existing one.
        /// </summary>
        public static void InsertGravityThumbCreated(int PictureID, int Width, int Height, ResizeMethod ResizeMethod)
        {
            string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                SqlCommand cmd = new SqlCommand("INSERT INTO " + ownerAndQualifier + "GravityThumbsCreated (PictureID, Width, Height, ResizeMethod) VALUES (@PictureID, @Width, @Height, @ResizeMethod)", conn);
                cmd.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;
                cmd.Parameters.Add("@Width", SqlDbType.Int).Value = Width;
                cmd.Parameters.Add("@Height", SqlDbType.Int).Value = Height;
                cmd.Parameters.Add("@ResizeMethod", SqlDbType.Int).Value = ResizeMethod;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The WebP counterpart of InsertGravityThumbCreated. It writes the same four values to its
        /// own table, so the regular and WebP thumbnail records are tracked separately.
        /// </summary>
        public static void InsertGravityWebpThumbCreated(int PictureID, int Width, int Height, ResizeMethod ResizeMethod)
        {
            string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                SqlCommand cmd = new SqlCommand("INSERT INTO " + ownerAndQualifier + "GravityWebpThumbsCreated (PictureID, Width, Height, ResizeMethod) VALUES (@PictureID, @Width, @Height, @ResizeMethod)", conn);
                cmd.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;
                cmd.Parameters.Add("@Width", SqlDbType.Int).Value = Width;
                cmd.Parameters.Add("@Height", SqlDbType.Int).Value = Height;
                cmd.Parameters.Add("@ResizeMethod", SqlDbType.Int).Value = ResizeMethod;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns the average rating for one picture across all users, or 0 when the picture has
        /// no ratings.
        /// </summary>
        public static decimal GetMediaRating(int PictureID)
        {
            decimal result = 0.0M;

            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // Casting before AVG keeps fractions. For example, ratings 3 and 4 average to
                // 3.50; without the cast, an integer AVG would give 3.
                SqlCommand cmd = new SqlCommand("SELECT AVG(CAST(RatingValue AS decimal(16,2))) AS Average FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "GravityGalleryUserRating WHERE PictureId = @PictureId", conn);
                cmd.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;
                object value = cmd.ExecuteScalar();
                // AVG over no rows yields NULL, which arrives as DBNull; the check leaves the
                // result at 0.0 in that case.
                if (value != null && value != DBNull.Value)
                    result = (decimal)value;
            }

            return result;
        }

        /// <summary>
        /// Stores one user's rating for one picture, updating their earlier rating if one exists.
        /// It returns the rows-affected count that ExecuteNonQuery reports for the batch.
        /// </summary>
        public static int UpdateMediaRating(int UserID, int PictureID, decimal RatingValue)
        {
            string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            int affectedRows = 0;

            try
            {
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The update-or-insert keys on the UserId and PictureId pair, so repeated
                    // votes by the same user replace the value instead of adding rows.
                    // SubmittedDate is set only on insert, so an update keeps the original
                    // submission time.
                    SqlCommand cmd = new SqlCommand("IF EXISTS (SELECT Id From " + ownerAndQualifier + "GravityGalleryUserRating WHERE (UserId = @UserId AND PictureID = @PictureId)) "
                                                    + "UPDATE " + ownerAndQualifier + "GravityGalleryUserRating SET RatingValue = @RatingValue WHERE (UserId = @UserId AND PictureID = @PictureId) "
                                                    + "ELSE "
                                                    + "INSERT INTO " + ownerAndQualifier + "GravityGalleryUserRating (UserId, PictureId, RatingValue, SubmittedDate) VALUES (@UserId, @PictureId, @RatingValue, @SubmittedDate)", conn);

                    cmd.Parameters.Add("@UserId", SqlDbType.Int).Value = UserID;
                    cmd.Parameters.Add("@PictureId", SqlDbType.Int).Value = PictureID;
                    // The decimal rating is sent through an Int-typed parameter, so the value
                    // stored is the value after that conversion.
                    cmd.Parameters.Add("@RatingValue", SqlDbType.Int).Value = RatingValue;
                    cmd.Parameters.Add("@SubmittedDate", SqlDbType.DateTime).Value = DateTime.UtcNow;

                    affectedRows = cmd.ExecuteNonQuery();
                    cmd.Dispose();
                }


            }
            catch
            {
                // Any exception is swallowed here, and the method returns affectedRows. It is
                // still 0 when the failure came before ExecuteNonQuery finished, so callers see a
                // failed save as 0 rows affected.
                return affectedRows;
            }


            return affectedRows;
        }

        /// <summary>
        /// Toggles one user's like on a picture. With no like row it adds one and increments
        /// NumberLikes; otherwise it removes the row and decrements. It then returns the picture's
        /// current like count together with the UserVote value it was given.
        /// </summary>
        public static UserMediaVotingResult IncreaseNumberOfLikes(int PictureID, int UserID, int UserVote)
        {
            string ownerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            UserMediaVotingResult userMediaVotingResult = new UserMediaVotingResult();

            using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
            {
                // The decrement is clamped at zero. For example, NumberLikes 0 minus 1 gives -1,
                // which is <= 0, so 0 is stored. Which branch runs depends only on whether a like
                // row exists, not on UserVote, which is only echoed back by the final SELECT.
                SqlCommand cmd = new SqlCommand("IF NOT EXISTS (SELECT UserVoteId From " + ownerAndQualifier + "GravityGalleryUserLikes WHERE (PictureId = @PictureId AND UserId = @UserId))" +
                                                "BEGIN " +
                                                "INSERT INTO " + ownerAndQualifier + "GravityGalleryUserLikes (PictureId, UserId, SubmittedDate) VALUES (@PictureId, @UserId, GETDATE()) " +
                                                "UPDATE " + ownerAndQualifier + "GravityGalleryContent SET NumberLikes = (NumberLikes + 1) WHERE PictureId = @PictureId " +
                                                "END " +
                                                "ELSE " +
                                                "BEGIN " +
                                                "DELETE FROM " + ownerAndQualifier + "GravityGalleryUserLikes WHERE (PictureId = @PictureId AND UserId = @UserId) " +
                                                "UPDATE " + ownerAndQualifier + "GravityGalleryContent SET NumberLikes = (CASE WHEN NumberLikes - 1 <= 0 THEN 0 ELSE NumberLikes - 1 END) WHERE PictureId = @PictureId " +
                                                "END " +
                                                "SELECT NumberLikes AS MediaLikes, @UserVote AS UserVote FROM " + ownerAndQualifier + "GravityGalleryContent WHERE (PictureId = @PictureId)", conn);
                cmd.Parameters.Add("@PictureId", SqlDbType.Int).Value = PictureID;
                cmd.Parameters.Add("@UserId", SqlDbType.Int).Value = UserID;
                // UserVote is sent as a bit: 1 becomes true, and any other value, such as 0 or 2,
                // becomes false.
                cmd.Parameters.Add("@UserVote", SqlDbType.Bit).Value = UserVote == 1;

                // The batch's only result set is the final SELECT, so the first row read is the
                // updated picture's like count.
                SqlDataReader dr = cmd.ExecuteReader(CommandBehavior.SingleRow);
                if (dr.HasRows)
                {
                    dr.Read();
                    userMediaVotingResult.mediaLikes = Convert.ToInt32(dr["MediaLikes"]);
                    // The echoed bit converts back to 1 or 0. If the picture row is missing, no
                    // row is read and both fields keep their values from the new
                    // UserMediaVotingResult.
                    userMediaVotingResult.userVote = Convert.ToInt32(dr["UserVote"]);
                }
                dr.Close();
                cmd.Dispose();
            }

            // The result reflects the count after this call's insert or delete, so callers can
            // show the new total without a second query.
            return userMediaVotingResult;
        }
    }
}
