/*
 * Reads and writes the per-module settings of a recent-comments widget, and loads pages of recent
 * comments from SQL Server through plain ADO.NET. Settings are loaded from a two-statement batch:
 * the first statement returns the module's row and the second its portal-sharing rows. They are
 * saved through a single create-or-update procedure call. Three GetReacentComments overloads each
 * take a request object and fill its RecentCommentList and AllCount from a stored procedure. The
 * overloads differ only in the procedure they call and the optional filter parameters they send.
 * Each call opens its own connection and shares no state with the others; on any exception it logs
 * and returns null, false or a partly filled result instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using EvriRen.Modules.LanraVexNews.Comments;
using EvriRen.Modules.LanraVexNews.Utilities;

namespace EvriRen.Modules.LanraVexNews.Widgets.RecentComments
{
    /// <summary>
    /// Implements IRecentCommentsRepository and holds no fields, so nothing carries over between
    /// calls. Every value a method needs arrives through its argument or comes from
    /// QuasaRiaConnectionManager at the moment of the call, which means one instance can be reused
    /// freely and the methods may be called in any order.
    /// </summary>
    public class RecentCommentsDB : IRecentCommentsRepository
    {
        #region Settings

        /// <summary>
        /// Returns the stored settings for moduleId, or null in two cases: the module has no
        /// settings row, or anything during the read throws. Callers cannot tell these two cases
        /// apart from the result and should treat null as "no usable settings". When a settings row
        /// exists, the portal-sharing ids from the second result set are also added to the returned
        /// object.
        /// </summary>
        public RecentCommentsSettings Get(int moduleId)
        {
            // Starts as null so that the no-row path and the catch path both reach the single
            // return at the end without extra branches.
            RecentCommentsSettings settings = null;
            try
            {
                // ExecuteReader requires an open connection and no Open call appears in this
                // method, so it relies on GetDBConnection returning one that is already open. The
                // using block disposes the connection on every path out, including when an
                // exception jumps to the catch below.
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // Two SELECT statements are sent as one text batch, and their result sets are
                    // read in order, with NextResult switching from the settings row to the
                    // sharing rows. The {objectQualifier} token is replaced with the
                    // owner-and-qualifier prefix before the command is built, so the table names
                    // carry that prefix when the batch reaches the server.
                    using (SqlCommand cmd = new SqlCommand("select * from {objectQualifier}GarleRio_RecentComments where [ModuleId] = @moduleid; select * from {objectQualifier}GarleRio_PortalSharingSettings where [ModuleId] = @moduleId;".Replace("{objectQualifier}", QuasaRiaConnectionManager.GetOwnerAndQualifier()), conn))
                    {
                        // The module id is bound as an Int parameter rather than concatenated into
                        // the SQL text. One parameter serves both statements of the batch, so the
                        // settings row and the sharing rows are filtered by the same id.
                        cmd.Parameters.Add("@moduleid", System.Data.SqlDbType.Int).Value = moduleId;

                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            // HasRows reports only on the first result set. With no settings row
                            // the method skips everything below and returns null, even if sharing
                            // rows exist for the module in the second set.
                            if (reader.HasRows)
                            {
                                settings = new RecentCommentsSettings();
                                // Read is called once without checking its result because HasRows
                                // has already shown that a row exists. Any further settings rows
                                // for the same module are ignored; only the first one returned is
                                // mapped.
                                reader.Read();
                                // Convert.ToInt32 and Convert.ToBoolean accept several numeric and
                                // bit column types but throw when given DBNull. Every column read
                                // this way must therefore be non-null: a single NULL jumps to the
                                // catch and the caller gets null for the whole settings object.
                                settings.ModuleId = Convert.ToInt32(reader["ModuleId"]);
                                // Calling ToString on a DBNull value yields an empty string, so
                                // NULL text columns such as Theme and ThemeStyle come back as
                                // empty strings rather than null references.
                                settings.Theme = reader["Theme"].ToString();
                                settings.ThemeStyle = reader["ThemeStyle"].ToString();
                                settings.ShowAllCategories = Convert.ToBoolean(reader["ShowAllCategories"]);
                                settings.AutoAddChildCategories = Convert.ToBoolean(reader["AutoAddChildCategories"]);
                                // OpenInTabId is read before OpenInModuleId here, but
                                // CreateOrUpdate sends the module id first. Only the positional
                                // order in the EXEC text matters for saving; the order of reads
                                // here has no effect.
                                settings.OpenInTabId = Convert.ToInt32(reader["OpenInTabId"]);
                                settings.OpenInModuleId = Convert.ToInt32(reader["OpenInModuleId"]);
                                settings.DisplayAllAuthors = Convert.ToBoolean(reader["DisplayAllAuthors"]);
                                settings.IsSocialInstance = Convert.ToBoolean(reader["IsSocialInstance"]);
                                settings.HideUnlocalizedItems = Convert.ToBoolean(reader["HideUnlocalizedItems"]);
                                settings.Imported = Convert.ToBoolean(reader["Imported"]);

                                // The two content-type filters are stored as independent bit
                                // columns. Nothing here makes them mutually exclusive, so both may
                                // be true, or both false, in a stored row.
                                settings.FilterByArticles = Convert.ToBoolean(reader["FilterByArticles"]);                                
                                settings.FilterByEvents = Convert.ToBoolean(reader["FilterByEvents"]);
                                // Template text columns go through ToString as well, so a NULL
                                // HtmlTemplate or TemplateGroup becomes an empty string rather
                                // than throwing.
                                settings.HtmlTemplate = reader["HtmlTemplate"].ToString();
                                settings.TemplateGroup = reader["TemplateGroup"].ToString();
                                // This column may be NULL, so the property is assigned only when
                                // the column holds a value; otherwise it keeps whatever the new
                                // settings object starts with. CreateOrUpdate writes a null
                                // property back as NULL, so a missing limit survives a
                                // load-and-save round trip.
                                if (reader["FilterByEventsLimitByDays"] != DBNull.Value)
                                {
                                    settings.FilterByEventsLimitByDays = Convert.ToInt32(reader["FilterByEventsLimitByDays"]);
                                }
                                // ItemsPerPage is a required integer. Nothing here rejects zero or
                                // negative values, so whatever the table holds reaches the caller
                                // unchanged.
                                settings.ItemsPerPage = Convert.ToInt32(reader["ItemsPerPage"]);
                                // Same NULL handling as above, but converted to a 16-bit integer.
                                // A stored value outside the Int16 range, for example 40000, makes
                                // Convert.ToInt16 throw OverflowException, and the catch then
                                // returns null for the whole settings object.
                                if (reader["RestrictionByDateRange"] != DBNull.Value)
                                {
                                    settings.RestrictionByDateRange = Convert.ToInt16(reader["RestrictionByDateRange"]);
                                }
                                // Both text limits are plain integers with no range check here;
                                // zero or negative values pass through to the caller as stored.
                                settings.LimitCommentText = Convert.ToInt32(reader["LimitCommentText"]);
                                settings.LimitArticleTitle = Convert.ToInt32(reader["LimitArticleTitle"]);
                                // The (byte) cast unboxes the value directly, so the column must
                                // come back exactly as tinyint. A smallint or int column would
                                // throw InvalidCastException here instead of converting, unlike
                                // the Convert calls above. The byte is then cast to the enum
                                // without checking that it names a defined member.
                                settings.CommentsSelectType = (CommentsSelectType)(byte)reader["CommentsSelectType"];
                                settings.DisplayHeader = Convert.ToBoolean(reader["DisplayHeader"]);
                                settings.IsPaginationEnabled = Convert.ToBoolean(reader["IsPaginationEnabled"]);
                                // Visibility and EventsFilterType follow the same unboxing rule as
                                // CommentsSelectType, so both columns must be tinyint.
                                // CreateOrUpdate sends both back as TinyInt parameters.
                                settings.Visibility = (Visibility)(byte)reader["Visibility"];
                                settings.EventsFilterType = (EventsFilterType)(byte)reader["EventsFilterType"];
                                // Portal Sharing
                                reader.NextResult();
                                // NextResult moves to the second SELECT and its return value is
                                // not checked. HasRows on the new set guards the loop, so a module
                                // with no sharing rows keeps an empty id list.
                                if (reader.HasRows)
                                {
                                    while (reader.Read())
                                    {
                                        // The (int) cast unboxes directly, so RelPortalId must be
                                        // an int column. Each row adds one id, and duplicate rows
                                        // in the table become duplicate entries in the list.
                                        settings.PortalSharingIdList.Add((int)reader["RelPortalId"]);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Discards any partly filled settings object, so a caller never receives a
                // half-read record. The cost is that a conversion failure in any one column hides
                // all settings for the module, and the sharing ids with them.
                settings = null;
                // The exception is logged at ERROR level against the current portal's settings,
                // with a label specific to this method, and is not rethrown.
                DataAccess.LogException(exc, "GarleRio_RecentComments_GetSettings", (byte)ModuleErrorLogging.ErrorLevel.ERROR, PortalController.GetCurrentPortalSettings());
            }
            return settings;
        }

        /// <summary>
        /// Saves every scalar setting in one procedure call that creates or updates the row for
        /// settings.ModuleId. Returns false after logging if anything throws, and true otherwise.
        /// PortalSharingIdList is not part of this call, so changes to the sharing ids are not
        /// written by this method.
        /// </summary>
        public bool CreateOrUpdate(RecentCommentsSettings settings)
        {
            try
            {
                // Fetches the qualifier once and splices it into the EXEC text. The command then
                // runs as a text batch whose procedure arguments are given by position.
                string owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The EXEC arguments are positional, so their order must match the procedure's
                    // parameter list exactly; the @names only bind the values added below. Adding,
                    // removing or reordering a setting means changing this list, the
                    // Parameters.Add calls and the procedure together.
                    using (SqlCommand cmd = new SqlCommand(("exec {objectQualifier}GarleRio_RecentComments_CreateOrUpdate @ModuleId,@Theme,@ThemeStyle,@ShowAllCategories,@AutoAddChildSubsections,@OpenInModuleID," +
                                                            "@OpenInTabID,@DisplayAllAuthors,@IsSocialInstance,@HideUnlocalizedItems,@Imported,@FilterByArticles,@FilterByEvents,@FilterByEventsLimitByDays,@HtmlTemplate,@TemplateGroup,@ItemsPerPage,@RestrictionByDateRange," +
                                                            "@LimitCommentText, @LimitArticleTitle,@CommentsSelectType,@DisplayHeader,@IsPaginationEnabled,@Visibility,@EventsFilterType").Replace("{objectQualifier}", owner), conn))
                    {
                        // Each Add binds by name to a placeholder in the EXEC text, so the names
                        // must match that text exactly. For example, @AutoAddChildSubsections
                        // carries AutoAddChildCategories, and the ID-cased @OpenInModuleID and
                        // @OpenInTabID carry the OpenIn values.
                        cmd.Parameters.Add("@ModuleId", System.Data.SqlDbType.Int).Value = settings.ModuleId;
                        // The text settings are declared as NVarChar(250). SqlClient sends at most
                        // the declared size for variable-length input, so a longer Theme or
                        // ThemeStyle string is cut to its first 250 characters.
                        cmd.Parameters.Add("@Theme", System.Data.SqlDbType.NVarChar, 250).Value = settings.Theme;
                        cmd.Parameters.Add("@ThemeStyle", System.Data.SqlDbType.NVarChar, 250).Value = settings.ThemeStyle;
                        cmd.Parameters.Add("@ShowAllCategories", System.Data.SqlDbType.Bit).Value = settings.ShowAllCategories;
                        cmd.Parameters.Add("@AutoAddChildSubsections", System.Data.SqlDbType.Bit).Value = settings.AutoAddChildCategories;
                        // These two are added in module-then-tab order to mirror the EXEC text.
                        // Because binding is by name, the order of the Add calls themselves does
                        // not affect which value lands where.
                        cmd.Parameters.Add("@OpenInModuleID", System.Data.SqlDbType.Int).Value = settings.OpenInModuleId;
                        cmd.Parameters.Add("@OpenInTabID", System.Data.SqlDbType.Int).Value = settings.OpenInTabId;
                        cmd.Parameters.Add("@DisplayAllAuthors", System.Data.SqlDbType.Bit).Value = settings.DisplayAllAuthors;
                        cmd.Parameters.Add("@IsSocialInstance", System.Data.SqlDbType.Bit).Value = settings.IsSocialInstance;
                        cmd.Parameters.Add("@HideUnlocalizedItems", System.Data.SqlDbType.Bit).Value = settings.HideUnlocalizedItems;
                        cmd.Parameters.Add("@Imported", System.Data.SqlDbType.Bit).Value = settings.Imported;

                        cmd.Parameters.Add("@FilterByArticles", System.Data.SqlDbType.Bit).Value = settings.FilterByArticles;                        
                        cmd.Parameters.Add("@FilterByEvents", System.Data.SqlDbType.Bit).Value = settings.FilterByEvents;

                        // A null FilterByEventsLimitByDays is sent as DBNull, so the column is
                        // stored as NULL and Get later leaves the property unassigned. The cast to
                        // object is needed because the two branches of ?: would otherwise have no
                        // common type.
                        cmd.Parameters.Add("@FilterByEventsLimitByDays", System.Data.SqlDbType.Int).Value = settings.FilterByEventsLimitByDays != null ? settings.FilterByEventsLimitByDays.Value : (object)DBNull.Value;
                        cmd.Parameters.Add("@HtmlTemplate", System.Data.SqlDbType.NVarChar, 250).Value = settings.HtmlTemplate;
                        // TemplateGroup is declared at 150 characters, shorter than the 250 used
                        // for the other text settings, so longer values are cut at 150.
                        cmd.Parameters.Add("@TemplateGroup", System.Data.SqlDbType.NVarChar, 150).Value = settings.TemplateGroup;
                        cmd.Parameters.Add("@ItemsPerPage", System.Data.SqlDbType.Int).Value = settings.ItemsPerPage;
                        // Uses the same null-to-DBNull mapping, sent as Int. A value of 30 goes
                        // out as 30, and a null goes out as SQL NULL.
                        cmd.Parameters.Add("@RestrictionByDateRange", System.Data.SqlDbType.Int).Value = settings.RestrictionByDateRange != null ? (object)settings.RestrictionByDateRange.Value : DBNull.Value;
                        cmd.Parameters.Add("@LimitCommentText", System.Data.SqlDbType.Int).Value = settings.LimitCommentText;
                        cmd.Parameters.Add("@LimitArticleTitle", System.Data.SqlDbType.Int).Value = settings.LimitArticleTitle;
                        // The enum is cast to byte to fit the TinyInt parameter. Get reads the
                        // column back by unboxing it as a byte, so the stored type and this cast
                        // must stay in step.
                        cmd.Parameters.Add("@CommentsSelectType", System.Data.SqlDbType.TinyInt).Value = (byte)settings.CommentsSelectType;
                        cmd.Parameters.Add("@DisplayHeader", System.Data.SqlDbType.Bit).Value = settings.DisplayHeader;
                        cmd.Parameters.Add("@IsPaginationEnabled", System.Data.SqlDbType.Bit).Value = settings.IsPaginationEnabled;
                        cmd.Parameters.Add("@Visibility", System.Data.SqlDbType.TinyInt).Value = settings.Visibility;
                        cmd.Parameters.Add("@EventsFilterType", System.Data.SqlDbType.TinyInt).Value = settings.EventsFilterType;
                        
                        // The affected-row count from ExecuteNonQuery is discarded. Success is
                        // judged only by the absence of an exception, so a procedure that quietly
                        // changes nothing still produces true.
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception exc)
            {
                // The log label differs from the one Get uses, so load failures and save failures
                // can be told apart in the log. The method then returns false instead of
                // propagating the exception.
                DataAccess.LogException(exc, "GarleRio_Recent_CreateOrUpdateSettings", (byte)ModuleErrorLogging.ErrorLevel.ERROR, PortalController.GetCurrentPortalSettings());
                return false;
            }

            // The result is true only when the save succeeded.
            return true;
        }

        #endregion


        /// <summary>
        /// Fills commentsByArticles in place with one page of recent comments on articles. The list
        /// is always replaced, and AllCount is taken from the returned rows. On failure the error
        /// is logged and the object keeps whatever rows were read before the exception; nothing
        /// else tells the caller that the load failed.
        /// </summary>
        public void GetReacentComments(CommentsByArticles commentsByArticles)
        {
            // The list is replaced before the try block, so callers always get a non-null list
            // even when the query fails or returns nothing. Any list the caller had already set on
            // the object is dropped.
            commentsByArticles.RecentCommentList = new List<RecentComment>();
            try
            {
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    // The procedure name is built by prefixing the owner and qualifier directly,
                    // with no token replacement, because the command runs as a stored procedure
                    // rather than as a text batch.
                    using (SqlCommand cmd = new SqlCommand(QuasaRiaConnectionManager.GetOwnerAndQualifier() + "GarleRio_RecentCommentsByArticles_GetReacentComments", conn))
                    {
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        // A CommandTimeout of 0 makes SqlClient wait without limit. A slow
                        // procedure therefore holds both the connection and the calling request
                        // until it finishes.
                        cmd.CommandTimeout = 0;

                        // Param
                        cmd.Parameters.Add("@PortalID", System.Data.SqlDbType.Int).Value = commentsByArticles.sqlParams.PortalId;
                        // PortalID, ModuleID, UserID and the two paging bounds are always sent.
                        // Every parameter after them is optional and is sent only when it differs
                        // from its neutral value.
                        cmd.Parameters.Add("@ModuleID", System.Data.SqlDbType.Int).Value = commentsByArticles.sqlParams.ModuleId;
                        cmd.Parameters.Add("@UserID", System.Data.SqlDbType.Int).Value = commentsByArticles.sqlParams.UserId;
                        // The page window arrives as two bounds computed by the caller. This
                        // method does no paging of its own and keeps every row the procedure
                        // returns.
                        cmd.Parameters.Add("@ItemsFrom", System.Data.SqlDbType.Int).Value = commentsByArticles.sqlParams.ItemsFrom;
                        cmd.Parameters.Add("@ItemsTo", System.Data.SqlDbType.Int).Value = commentsByArticles.sqlParams.ItemsTo;

                        // The optional parameters follow one pattern: a neutral value (0, null,
                        // false or an empty string) leaves the parameter out, so the procedure
                        // falls back on its declared default for it. A parameter left out that has
                        // no default in the procedure makes the call fail.
                        if (commentsByArticles.sqlParams.OuterModuleID != 0)
                        { cmd.Parameters.Add("@OuterModuleID", System.Data.SqlDbType.Int).Value = commentsByArticles.sqlParams.OuterModuleID; }

                        // OnlyOneCategory is sent under the name @OnlySubMIID. The nullable's
                        // Value is read only after the null check, so reading it cannot throw
                        // here.
                        if (commentsByArticles.sqlParams.OnlyOneCategory != null)
                        { cmd.Parameters.Add("@OnlySubMIID", System.Data.SqlDbType.Int).Value = commentsByArticles.sqlParams.OnlyOneCategory.Value; }

                        // Boolean filters like Featured are sent only when true, so the value sent
                        // is always 1. A false flag is never sent and the procedure default
                        // applies instead.
                        if (commentsByArticles.sqlParams.Featured)
                        { cmd.Parameters.Add("@Featured", System.Data.SqlDbType.Bit).Value = commentsByArticles.sqlParams.Featured; }

                        // This uses the inverted rule: ShowAllAuthors is sent only when false, so
                        // the value sent is always 0. When it is true the parameter is left out
                        // and the procedure default applies.
                        if (commentsByArticles.sqlParams.ShowAllAuthors == false)
                        { cmd.Parameters.Add("@ShowAllAuthors", System.Data.SqlDbType.Bit).Value = commentsByArticles.sqlParams.ShowAllAuthors; }

                        // An author id of 0 means no author filter. Any other value, including a
                        // negative one, is sent as it is.
                        if (commentsByArticles.sqlParams.FilterByAuthor != 0)
                        { cmd.Parameters.Add("@FilterByAuthor", System.Data.SqlDbType.Int).Value = commentsByArticles.sqlParams.FilterByAuthor; }

                        // The same zero-means-absent convention applies to the group id.
                        if (commentsByArticles.sqlParams.FilterByGroupID != 0)
                        { cmd.Parameters.Add("@FilterByGroupID", System.Data.SqlDbType.Int).Value = commentsByArticles.sqlParams.FilterByGroupID; }

                        // FilterByTags is sent only when true. It is independent of FilterByTagID
                        // further down, which is sent whenever it holds a value.
                        if (commentsByArticles.sqlParams.FilterByTags)
                        { cmd.Parameters.Add("@FilterByTags", System.Data.SqlDbType.Bit).Value = commentsByArticles.sqlParams.FilterByTags; }

                        // FilterByArticles is sent only by this overload; the events and
                        // all-content overloads never send it.
                        if (commentsByArticles.sqlParams.FilterByArticles)
                        { cmd.Parameters.Add("@FilterByArticles", System.Data.SqlDbType.Bit).Value = commentsByArticles.sqlParams.FilterByArticles; }

                        // DNN user and group filters use zero as "no filter", matching the other
                        // id parameters.
                        if (commentsByArticles.sqlParams.FilterByDNNUserID != 0)
                        { cmd.Parameters.Add("@FilterByDNNUserID", System.Data.SqlDbType.Int).Value = commentsByArticles.sqlParams.FilterByDNNUserID; }

                        if (commentsByArticles.sqlParams.FilterByDNNGroupID != 0)
                        { cmd.Parameters.Add("@FilterByDNNGroupID", System.Data.SqlDbType.Int).Value = commentsByArticles.sqlParams.FilterByDNNGroupID; }

                        // The ownership and approval flags are sent only when true, like the other
                        // positive flags.
                        if (commentsByArticles.sqlParams.EditOnlyAsOwner)
                        { cmd.Parameters.Add("@EditOnlyAsOwner", System.Data.SqlDbType.Bit).Value = commentsByArticles.sqlParams.EditOnlyAsOwner; }

                        if (commentsByArticles.sqlParams.UserCanApprove)
                        { cmd.Parameters.Add("@UserCanApprove", System.Data.SqlDbType.Bit).Value = commentsByArticles.sqlParams.UserCanApprove; }

                        // LocaleCode is declared as NVarChar(20). Null and the empty string both
                        // count as "no locale" and leave the parameter out.
                        if (!String.IsNullOrEmpty(commentsByArticles.sqlParams.LocaleCode))
                        { cmd.Parameters.Add("@LocaleCode", System.Data.SqlDbType.NVarChar, 20).Value = commentsByArticles.sqlParams.LocaleCode; }

                        if (commentsByArticles.sqlParams.IsSocialInstance)
                        { cmd.Parameters.Add("@IsSocialInstance", System.Data.SqlDbType.Bit).Value = commentsByArticles.sqlParams.IsSocialInstance; }

                        // FirstOrderBy travels as a parameter value, not as SQL text spliced into
                        // the command, and is cut to 20 characters by its declared size.
                        if (!String.IsNullOrEmpty(commentsByArticles.sqlParams.FirstOrderBy))
                        { cmd.Parameters.Add("@FirstOrderBy", System.Data.SqlDbType.NVarChar, 20).Value = commentsByArticles.sqlParams.FirstOrderBy; }

                        // Security Params -------------------
                        if (commentsByArticles.sqlParams.Perm_ViewAllCategores)
                        { cmd.Parameters.Add("@Perm_ViewAllCategores", System.Data.SqlDbType.Bit).Value = commentsByArticles.sqlParams.Perm_ViewAllCategores; }
                        // Permission flags are sent only when granted. A caller lacking a
                        // permission sends nothing for it, and the procedure's default for that
                        // parameter applies.
                        if (commentsByArticles.sqlParams.Perm_EditAllCategores)
                        { cmd.Parameters.Add("@Perm_EditAllCategores", System.Data.SqlDbType.Bit).Value = commentsByArticles.sqlParams.Perm_EditAllCategores; }
                        if (commentsByArticles.sqlParams.AdminOrSuperUser)
                        { cmd.Parameters.Add("@AdminOrSuperUser", System.Data.SqlDbType.Bit).Value = commentsByArticles.sqlParams.AdminOrSuperUser; }
                        // CategoryFilterType is left out when it equals 1, so 1 is the value
                        // treated here as needing no parameter. Any other value, for example 0 or
                        // 2, is sent as TinyInt.
                        if (commentsByArticles.sqlParams.CategoryFilterType != 1)
                        { cmd.Parameters.Add("@CategoryFilterType", System.Data.SqlDbType.TinyInt).Value = commentsByArticles.sqlParams.CategoryFilterType; }
                        // Both settings-source flags use the inverted rule: each is sent only when
                        // false, so the value that reaches the procedure is always 0.
                        if (!commentsByArticles.sqlParams.PermissionSettingsSource)
                        { cmd.Parameters.Add("@PermissionSettingsSource", System.Data.SqlDbType.Bit).Value = commentsByArticles.sqlParams.PermissionSettingsSource; }
                        if (!commentsByArticles.sqlParams.FillterSettingsSource)
                        { cmd.Parameters.Add("@FillterSettingsSource", System.Data.SqlDbType.Bit).Value = commentsByArticles.sqlParams.FillterSettingsSource; }

                        // Fillters Params -------------------                        
                        if (commentsByArticles.sqlParams.HideUnlocalizedItems)
                        { cmd.Parameters.Add("@HideUnlocalizedItems", System.Data.SqlDbType.Bit).Value = commentsByArticles.sqlParams.HideUnlocalizedItems; }
                        // The category, author and group filter lists are strings of up to 1000
                        // characters, in whatever format the caller built them. Longer strings are
                        // cut at the declared size before sending.
                        if (!String.IsNullOrEmpty(commentsByArticles.sqlParams.NewsFilterCategories))
                        { cmd.Parameters.Add("@NewsFilterCategories", System.Data.SqlDbType.NVarChar, 1000).Value = commentsByArticles.sqlParams.NewsFilterCategories; }
                        if (!String.IsNullOrEmpty(commentsByArticles.sqlParams.NewsFilterAuthors))
                        { cmd.Parameters.Add("@NewsFilterAuthors", System.Data.SqlDbType.NVarChar, 1000).Value = commentsByArticles.sqlParams.NewsFilterAuthors; }

                        if (!String.IsNullOrEmpty(commentsByArticles.sqlParams.NewsFilterGroups))
                        { cmd.Parameters.Add("@NewsFilterGroups", System.Data.SqlDbType.NVarChar, 1000).Value = commentsByArticles.sqlParams.NewsFilterGroups; }

                        // Only a non-null tag id is sent, and the nullable's Value is read after
                        // the check.
                        if (commentsByArticles.sqlParams.FilterByTagID != null)
                        { cmd.Parameters.Add("@FilterByTagID", System.Data.SqlDbType.Int).Value = commentsByArticles.sqlParams.FilterByTagID.Value; }

                        if (commentsByArticles.sqlParams.AdminFuturePostsVisible)
                        { cmd.Parameters.Add("@AdminFuturePostsVisible", System.Data.SqlDbType.Bit).Value = commentsByArticles.sqlParams.AdminFuturePostsVisible; }

                        if (commentsByArticles.sqlParams.UseAndOperator)
                        { cmd.Parameters.Add("@UseAndOperator", System.Data.SqlDbType.Bit).Value = commentsByArticles.sqlParams.UseAndOperator; }
                        
                        // GoogleMapsFilter.None leaves the parameter out. Any other member is sent
                        // as its byte value.
                        if (commentsByArticles.sqlParams.GoogleMapsFilter != GoogleMapsFilter.None)
                        { cmd.Parameters.Add("@GoogleMapsFilter", System.Data.SqlDbType.TinyInt).Value = (byte)commentsByArticles.sqlParams.GoogleMapsFilter; }

                        // OrderByID follows the nullable pattern: it is sent only when set, and
                        // the procedure default applies otherwise.
                        if (commentsByArticles.sqlParams.OrderByID != null)
                        { cmd.Parameters.Add("@OrderByID", System.Data.SqlDbType.Int).Value = commentsByArticles.sqlParams.OrderByID.Value; }

                        // Search 
                        if (commentsByArticles.sqlParams.FieldsTemplateID != null)
                        {
                            // The custom-field search options are nested:
                            // SearchOnlySelectedCFGroup is considered only when a FieldsTemplateID
                            // is set, so it has no effect without a template.
                            cmd.Parameters.Add("@FieldsTemplateID", System.Data.SqlDbType.Int).Value = commentsByArticles.sqlParams.FieldsTemplateID.Value;
                            if (commentsByArticles.sqlParams.SearchOnlySelectedCFGroup)
                            { cmd.Parameters.Add("@SearchOnlySelectedCFGroup", System.Data.SqlDbType.Bit).Value = commentsByArticles.sqlParams.SearchOnlySelectedCFGroup; }
                        }
                        // CFGeneratedSQL is sent as NVarChar(max), since a size of -1 means
                        // unlimited, so it is never truncated. It travels as a parameter value,
                        // and what the procedure does with that text is decided inside the
                        // procedure.
                        if (!String.IsNullOrEmpty(commentsByArticles.sqlParams.CFGeneratedSQL))
                        { cmd.Parameters.Add("@CFGeneratedSQL", System.Data.SqlDbType.NVarChar, -1).Value = commentsByArticles.sqlParams.CFGeneratedSQL; }
                        if (!String.IsNullOrEmpty(commentsByArticles.sqlParams.SimpleSearchFindCondition))
                        {
                            // SimpleSearchType is sent only together with a non-empty find
                            // condition, so a search type given without a condition is dropped.
                            // The condition itself is capped at 300 characters.
                            cmd.Parameters.Add("@SimpleSearchFindCondition", System.Data.SqlDbType.NVarChar, 300).Value = commentsByArticles.sqlParams.SimpleSearchFindCondition;
                            cmd.Parameters.Add("@SimpleSearchType", System.Data.SqlDbType.TinyInt).Value = commentsByArticles.sqlParams.SimpleSearchType;
                        }
                        // The date condition is also capped at 300 characters and is sent only
                        // when non-empty.
                        if (!String.IsNullOrEmpty(commentsByArticles.sqlParams.SysDatesWhereCondition))
                        { cmd.Parameters.Add("@SysDatesWhereCondition", System.Data.SqlDbType.NVarChar, 300).Value = commentsByArticles.sqlParams.SysDatesWhereCondition; }

                        if (commentsByArticles.sqlParams.IsPortalSharing)
                        { cmd.Parameters.Add("@IsPortalSharing", System.Data.SqlDbType.Bit).Value = commentsByArticles.sqlParams.IsPortalSharing; }

                        // CanEditAllContent uses the usual rule and is sent only when true; the
                        // two query-permission flags below use the inverted rule.
                        if (commentsByArticles.sqlParams.CanEditAllContent)
                        { cmd.Parameters.Add("@CanEditAllContent", System.Data.SqlDbType.Bit).Value = commentsByArticles.sqlParams.CanEditAllContent; }
                        if (!commentsByArticles.sqlParams.QueryPermissionsPerArticles)
                        { cmd.Parameters.Add("@QueryPermissionsPerArticles", System.Data.SqlDbType.Bit).Value = commentsByArticles.sqlParams.QueryPermissionsPerArticles; }
                        if (!commentsByArticles.sqlParams.QueryModulePermissions)
                        { cmd.Parameters.Add("@QueryModulePermissions", System.Data.SqlDbType.Bit).Value = commentsByArticles.sqlParams.QueryModulePermissions; }
                        // CommentsSelectType is always sent, even at its zero value, cast to byte
                        // for the TinyInt parameter.
                        cmd.Parameters.Add("@CommentsSelectType", System.Data.SqlDbType.TinyInt).Value = (byte)commentsByArticles.sqlParams.CommentsSelectType;

                        // CommandBehavior.SingleResult asks the provider for the first result set
                        // only; any later sets the procedure returns are not read.
                        using (var reader = cmd.ExecuteReader(CommandBehavior.SingleResult))
                        {
                            // With no rows the list stays empty, and AllCount keeps whatever value
                            // it held before the call.
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    // Each row becomes one RecentComment. The numeric, date and
                                    // bool columns go through Convert calls that throw on DBNull,
                                    // while Convert.ToString turns DBNull into an empty string.
                                    // ArticleID and PortalID are read twice so that the nested
                                    // ArticleLink carries its own copy. A throw part-way through
                                    // leaves the rows already added in the list.
                                    commentsByArticles.RecentCommentList.Add(new RecentComment()
                                    {
                                        CommentID = Convert.ToInt32(reader["CommentID"]),
                                        UserID = Convert.ToInt32(reader["UserID"]),
                                        AnonymName = Convert.ToString(reader["AnonymName"]),
                                        CommentText = Convert.ToString(reader["CommentText"]),
                                        DateAdded = Convert.ToDateTime(reader["DateAdded"]),
                                        GoodVotes = Convert.ToInt32(reader["GoodVotes"]),
                                        BadVotes = Convert.ToInt32(reader["BadVotes"]),
                                        Approved = Convert.ToBoolean(reader["Approved"]),
                                        CommentersEmail = Convert.ToString(reader["CommentersEmail"]),
                                        ReplayCommentID = Convert.ToInt32(reader["ReplayCommentID"]),
                                        ReplayLevel = Convert.ToInt32(reader["ReplayLevel"]),
                                        CommenterIP = Convert.ToString(reader["CommenterIP"]),
                                        PortalID = Convert.ToInt32(reader["PortalID"]),

                                        ArticleID = Convert.ToInt32(reader["ArticleID"]),
                                        ArticleLink = new ArticleLink()
                                        {
                                            ArticleId = Convert.ToInt32(reader["ArticleID"]),
                                            PortalId = Convert.ToInt32(reader["PortalID"]),
                                            Title = Convert.ToString(reader["Title"]),
                                            TitleLink = Convert.ToString(reader["TitleLink"]),
                                            DetailType = Convert.ToString(reader["DetailType"]),
                                            DetailTypeData = Convert.ToString(reader["DetailTypeData"])
                                        }
                                    });
                                    // AllCount is read on every row and overwritten each time, so
                                    // it ends with the value from the last row; the total is only
                                    // meaningful if every row carries the same figure. The (int)
                                    // cast unboxes directly and requires an int column.
                                    commentsByArticles.AllCount = (int)reader["AllCount"];
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // The exception is logged and swallowed, so the caller cannot tell a failed load
                // from an empty one except through the log.
                DataAccess.LogException(exc, "GarleRio_RecentComments_GetCommentsByArticles", (byte)ModuleErrorLogging.ErrorLevel.ERROR, PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Follows the same flow as the articles overload but calls the events procedure. It adds
        /// the event date-range parameters, StartDate, RestrictionByDateRange and
        /// FilterByCustomFields. It omits FilterByArticles, OrderByID and the custom-field and
        /// simple-search parameters. Rows are mapped into the same RecentComment shape, including
        /// the ArticleLink.
        /// </summary>
        public void GetReacentComments(CommentsByEvents commentsByEvents)
        {
            // Replaced up front, so the caller always gets a non-null list, even on failure.
            commentsByEvents.RecentCommentList = new List<RecentComment>();
            try
            {
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand cmd = new SqlCommand(QuasaRiaConnectionManager.GetOwnerAndQualifier() + "GarleRio_RecentCommentsByEvents_GetReacentComments", conn))
                    {
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        // A timeout of 0 means no limit, exactly as in the articles overload.
                        cmd.CommandTimeout = 0;

                        // Param
                        cmd.Parameters.Add("@PortalID", System.Data.SqlDbType.Int).Value = commentsByEvents.sqlParams.PortalId;
                        cmd.Parameters.Add("@ModuleID", System.Data.SqlDbType.Int).Value = commentsByEvents.sqlParams.ModuleId;
                        cmd.Parameters.Add("@UserID", System.Data.SqlDbType.Int).Value = commentsByEvents.sqlParams.UserId;
                        cmd.Parameters.Add("@ItemsFrom", System.Data.SqlDbType.Int).Value = commentsByEvents.sqlParams.ItemsFrom;
                        cmd.Parameters.Add("@ItemsTo", System.Data.SqlDbType.Int).Value = commentsByEvents.sqlParams.ItemsTo;

                        // AllEvents leaves @EventsDateRangeType out; any other range type is sent.
                        // The enum is assigned directly to the TinyInt parameter, not cast to byte
                        // as GoogleMapsFilter is below.
                        if (commentsByEvents.sqlParams.EventsDateRangeType != EventsDateRangeType.AllEvents)
                        { cmd.Parameters.Add("@EventsDateRangeType", System.Data.SqlDbType.TinyInt).Value = commentsByEvents.sqlParams.EventsDateRangeType; }

                        // Explicit bounds are sent only for FromToDateTime; for any other range
                        // type FromDate and ToDate are ignored even if they are set. A date before
                        // 1753, such as DateTime.MinValue, is outside the range of
                        // SqlDbType.DateTime and makes the call throw.
                        if (commentsByEvents.sqlParams.EventsDateRangeType == EventsDateRangeType.FromToDateTime)
                        {
                            cmd.Parameters.Add("@FromDate", System.Data.SqlDbType.DateTime).Value = commentsByEvents.sqlParams.FromDate;
                            cmd.Parameters.Add("@ToDate", System.Data.SqlDbType.DateTime).Value = commentsByEvents.sqlParams.ToDate;
                        }

                        if (commentsByEvents.sqlParams.OuterModuleID != 0)
                        { cmd.Parameters.Add("@OuterModuleID", System.Data.SqlDbType.Int).Value = commentsByEvents.sqlParams.OuterModuleID; }

                        if (commentsByEvents.sqlParams.OnlyOneCategory != null)
                        { cmd.Parameters.Add("@OnlySubMIID", System.Data.SqlDbType.Int).Value = commentsByEvents.sqlParams.OnlyOneCategory.Value; }

                        if (commentsByEvents.sqlParams.Featured)
                        { cmd.Parameters.Add("@Featured", System.Data.SqlDbType.Bit).Value = commentsByEvents.sqlParams.Featured; }

                        // ShowAllAuthors is sent only when false, as in the other overloads, but
                        // is declared here as Int rather than Bit.
                        if (commentsByEvents.sqlParams.ShowAllAuthors == false)
                        { cmd.Parameters.Add("@ShowAllAuthors", System.Data.SqlDbType.Int).Value = commentsByEvents.sqlParams.ShowAllAuthors; }

                        if (commentsByEvents.sqlParams.FilterByAuthor != 0)
                        { cmd.Parameters.Add("@FilterByAuthor", System.Data.SqlDbType.Int).Value = commentsByEvents.sqlParams.FilterByAuthor; }

                        if (commentsByEvents.sqlParams.FilterByGroupID != 0)
                        { cmd.Parameters.Add("@FilterByGroupID", System.Data.SqlDbType.Int).Value = commentsByEvents.sqlParams.FilterByGroupID; }

                        if (commentsByEvents.sqlParams.FilterByTags)
                        { cmd.Parameters.Add("@FilterByTags", System.Data.SqlDbType.Bit).Value = commentsByEvents.sqlParams.FilterByTags; }

                        if (commentsByEvents.sqlParams.FilterByDNNUserID != 0)
                        { cmd.Parameters.Add("@FilterByDNNUserID", System.Data.SqlDbType.Int).Value = commentsByEvents.sqlParams.FilterByDNNUserID; }

                        if (commentsByEvents.sqlParams.FilterByDNNGroupID != 0)
                        { cmd.Parameters.Add("@FilterByDNNGroupID", System.Data.SqlDbType.Int).Value = commentsByEvents.sqlParams.FilterByDNNGroupID; }

                        if (commentsByEvents.sqlParams.EditOnlyAsOwner)
                        { cmd.Parameters.Add("@EditOnlyAsOwner", System.Data.SqlDbType.Bit).Value = commentsByEvents.sqlParams.EditOnlyAsOwner; }

                        if (commentsByEvents.sqlParams.UserCanApprove)
                        { cmd.Parameters.Add("@UserCanApprove", System.Data.SqlDbType.Bit).Value = commentsByEvents.sqlParams.UserCanApprove; }

                        if (!String.IsNullOrEmpty(commentsByEvents.sqlParams.LocaleCode))
                        { cmd.Parameters.Add("@LocaleCode", System.Data.SqlDbType.NVarChar, 20).Value = commentsByEvents.sqlParams.LocaleCode; }

                        if (commentsByEvents.sqlParams.IsSocialInstance)
                        { cmd.Parameters.Add("@IsSocialInstance", System.Data.SqlDbType.Bit).Value = commentsByEvents.sqlParams.IsSocialInstance; }

                        if (!String.IsNullOrEmpty(commentsByEvents.sqlParams.FirstOrderBy))
                        { cmd.Parameters.Add("@FirstOrderBy", System.Data.SqlDbType.NVarChar, 20).Value = commentsByEvents.sqlParams.FirstOrderBy; }

                        // Security Params -------------------
                        if (commentsByEvents.sqlParams.Perm_ViewAllCategores)
                        { cmd.Parameters.Add("@Perm_ViewAllCategores", System.Data.SqlDbType.Bit).Value = commentsByEvents.sqlParams.Perm_ViewAllCategores; }
                        if (commentsByEvents.sqlParams.Perm_EditAllCategores)
                        { cmd.Parameters.Add("@Perm_EditAllCategores", System.Data.SqlDbType.Bit).Value = commentsByEvents.sqlParams.Perm_EditAllCategores; }
                        if (commentsByEvents.sqlParams.AdminOrSuperUser)
                        { cmd.Parameters.Add("@AdminOrSuperUser", System.Data.SqlDbType.Bit).Value = commentsByEvents.sqlParams.AdminOrSuperUser; }
                        if (commentsByEvents.sqlParams.CategoryFilterType != 1)
                        { cmd.Parameters.Add("@CategoryFilterType", System.Data.SqlDbType.TinyInt).Value = commentsByEvents.sqlParams.CategoryFilterType; }
                        // In this overload PermissionSettingsSource is sent only when true, while
                        // FillterSettingsSource below is sent only when false.
                        if (commentsByEvents.sqlParams.PermissionSettingsSource)
                        { cmd.Parameters.Add("@PermissionSettingsSource", System.Data.SqlDbType.Bit).Value = commentsByEvents.sqlParams.PermissionSettingsSource; }
                        if (!commentsByEvents.sqlParams.FillterSettingsSource)
                        { cmd.Parameters.Add("@FillterSettingsSource", System.Data.SqlDbType.Bit).Value = commentsByEvents.sqlParams.FillterSettingsSource; }

                        // Fillters Params --------------------
                        if (commentsByEvents.sqlParams.StartDate != null)
                        { cmd.Parameters.Add("@StartDate", System.Data.SqlDbType.DateTime).Value = commentsByEvents.sqlParams.StartDate.Value; }

                        // Filter flags below follow the positive rule: each is sent only when
                        // true.
                        if (commentsByEvents.sqlParams.HideUnlocalizedItems)
                        { cmd.Parameters.Add("@HideUnlocalizedItems", System.Data.SqlDbType.Bit).Value = commentsByEvents.sqlParams.HideUnlocalizedItems; }
                        if (!String.IsNullOrEmpty(commentsByEvents.sqlParams.NewsFilterCategories))
                        { cmd.Parameters.Add("@NewsFilterCategories", System.Data.SqlDbType.NVarChar, 1000).Value = commentsByEvents.sqlParams.NewsFilterCategories; }
                        if (!String.IsNullOrEmpty(commentsByEvents.sqlParams.NewsFilterAuthors))
                        { cmd.Parameters.Add("@NewsFilterAuthors", System.Data.SqlDbType.NVarChar, 1000).Value = commentsByEvents.sqlParams.NewsFilterAuthors; }

                        if (!String.IsNullOrEmpty(commentsByEvents.sqlParams.NewsFilterGroups))
                        { cmd.Parameters.Add("@NewsFilterGroups", System.Data.SqlDbType.NVarChar, 1000).Value = commentsByEvents.sqlParams.NewsFilterGroups; }

                        if (commentsByEvents.sqlParams.FilterByTagID != null)
                        { cmd.Parameters.Add("@FilterByTagID", System.Data.SqlDbType.Int).Value = commentsByEvents.sqlParams.FilterByTagID.Value; }

                        // RestrictionByDateRange is sent as SmallInt, matching the Int16 that Get
                        // reads it as, and only when it holds a value.
                        if (commentsByEvents.sqlParams.RestrictionByDateRange != null)
                        { cmd.Parameters.Add("@RestrictionByDateRange", System.Data.SqlDbType.SmallInt).Value = commentsByEvents.sqlParams.RestrictionByDateRange.Value; }

                        if (commentsByEvents.sqlParams.AdminFuturePostsVisible)
                        { cmd.Parameters.Add("@AdminFuturePostsVisible", System.Data.SqlDbType.Bit).Value = commentsByEvents.sqlParams.AdminFuturePostsVisible; }

                        if (commentsByEvents.sqlParams.UseAndOperator)
                        { cmd.Parameters.Add("@UseAndOperator", System.Data.SqlDbType.Bit).Value = commentsByEvents.sqlParams.UseAndOperator; }

                        if (commentsByEvents.sqlParams.GoogleMapsFilter != GoogleMapsFilter.None)
                        { cmd.Parameters.Add("@GoogleMapsFilter", System.Data.SqlDbType.TinyInt).Value = (byte)commentsByEvents.sqlParams.GoogleMapsFilter; }

                        // FilterByCustomFields is sent only by this overload and the all-content
                        // one, and only when true.
                        if (commentsByEvents.sqlParams.FilterByCustomFields)
                        { cmd.Parameters.Add("@FilterByCustomFields", System.Data.SqlDbType.Bit).Value = commentsByEvents.sqlParams.FilterByCustomFields; }

                        if (commentsByEvents.sqlParams.IsPortalSharing)
                        { cmd.Parameters.Add("@IsPortalSharing", System.Data.SqlDbType.Bit).Value = commentsByEvents.sqlParams.IsPortalSharing; }

                        if (commentsByEvents.sqlParams.CanEditAllContent)
                        { cmd.Parameters.Add("@CanEditAllContent", System.Data.SqlDbType.Bit).Value = commentsByEvents.sqlParams.CanEditAllContent; }
                        if (!commentsByEvents.sqlParams.QueryPermissionsPerArticles)
                        { cmd.Parameters.Add("@QueryPermissionsPerArticles", System.Data.SqlDbType.Bit).Value = commentsByEvents.sqlParams.QueryPermissionsPerArticles; }
                        if (!commentsByEvents.sqlParams.QueryModulePermissions)
                        { cmd.Parameters.Add("@QueryModulePermissions", System.Data.SqlDbType.Bit).Value = commentsByEvents.sqlParams.QueryModulePermissions; }
                        // CommentsSelectType is always sent, with no neutral value that would
                        // leave it out.
                        cmd.Parameters.Add("@CommentsSelectType", System.Data.SqlDbType.TinyInt).Value = (byte)commentsByEvents.sqlParams.CommentsSelectType;

                        // Only the first result set is read, one RecentComment per row, with the
                        // same column rules as the articles overload.
                        using (var reader = cmd.ExecuteReader(CommandBehavior.SingleResult))
                        {
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    commentsByEvents.RecentCommentList.Add(new RecentComment()
                                    {
                                        CommentID = Convert.ToInt32(reader["CommentID"]),
                                        UserID = Convert.ToInt32(reader["UserID"]),
                                        AnonymName = Convert.ToString(reader["AnonymName"]),
                                        CommentText = Convert.ToString(reader["CommentText"]),
                                        DateAdded = Convert.ToDateTime(reader["DateAdded"]),
                                        GoodVotes = Convert.ToInt32(reader["GoodVotes"]),
                                        BadVotes = Convert.ToInt32(reader["BadVotes"]),
                                        Approved = Convert.ToBoolean(reader["Approved"]),
                                        CommentersEmail = Convert.ToString(reader["CommentersEmail"]),
                                        ReplayCommentID = Convert.ToInt32(reader["ReplayCommentID"]),
                                        ReplayLevel = Convert.ToInt32(reader["ReplayLevel"]),
                                        CommenterIP = Convert.ToString(reader["CommenterIP"]),
                                        PortalID = Convert.ToInt32(reader["PortalID"]),

                                        ArticleID = Convert.ToInt32(reader["ArticleID"]),
                                        ArticleLink = new ArticleLink()
                                        {
                                            ArticleId = Convert.ToInt32(reader["ArticleID"]),
                                            PortalId = Convert.ToInt32(reader["PortalID"]),
                                            Title = Convert.ToString(reader["Title"]),
                                            TitleLink = Convert.ToString(reader["TitleLink"]),
                                            DetailType = Convert.ToString(reader["DetailType"]),
                                            DetailTypeData = Convert.ToString(reader["DetailTypeData"])
                                        }
                                    });

                                    // As in the articles overload, the total from the last row
                                    // read wins.
                                    commentsByEvents.AllCount = (int)reader["AllCount"];
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Logs under the same label as the articles overload and swallows the exception;
                // the list keeps any rows read before the failure.
                DataAccess.LogException(exc, "GarleRio_RecentComments_GetCommentsByArticles", (byte)ModuleErrorLogging.ErrorLevel.ERROR, PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Sends the same parameter set as the events overload, including the date-range bounds,
        /// StartDate and FilterByCustomFields, but calls the all-content procedure. The one
        /// difference in what it sends is that PermissionSettingsSource follows the inverted rule,
        /// sent only when false, as in the articles overload.
        /// </summary>
        public void GetReacentComments(CommentsByAllContent commentsByAllContent)
        {
            // Replaced before the try block, so a failed or empty query still leaves a non-null,
            // empty list.
            commentsByAllContent.RecentCommentList = new List<RecentComment>();
            try
            {
                using (SqlConnection conn = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand cmd = new SqlCommand(QuasaRiaConnectionManager.GetOwnerAndQualifier() + "GarleRio_RecentCommentsByAllContent_GetReacentComments", conn))
                    {
                        cmd.CommandType = System.Data.CommandType.StoredProcedure;
                        // No timeout, matching the other two overloads.
                        cmd.CommandTimeout = 0;

                        // Param
                        cmd.Parameters.Add("@PortalID", System.Data.SqlDbType.Int).Value = commentsByAllContent.sqlParams.PortalId;
                        cmd.Parameters.Add("@ModuleID", System.Data.SqlDbType.Int).Value = commentsByAllContent.sqlParams.ModuleId;
                        cmd.Parameters.Add("@UserID", System.Data.SqlDbType.Int).Value = commentsByAllContent.sqlParams.UserId;
                        cmd.Parameters.Add("@ItemsFrom", System.Data.SqlDbType.Int).Value = commentsByAllContent.sqlParams.ItemsFrom;
                        cmd.Parameters.Add("@ItemsTo", System.Data.SqlDbType.Int).Value = commentsByAllContent.sqlParams.ItemsTo;

                        // Date-range filtering works as in the events overload: AllEvents sends
                        // nothing for the range type.
                        if (commentsByAllContent.sqlParams.EventsDateRangeType != EventsDateRangeType.AllEvents)
                        { cmd.Parameters.Add("@EventsDateRangeType", System.Data.SqlDbType.TinyInt).Value = commentsByAllContent.sqlParams.EventsDateRangeType; }

                        // The bounds are sent only for FromToDateTime, and they must lie within
                        // the SqlDbType.DateTime range from 1753 to 9999.
                        if (commentsByAllContent.sqlParams.EventsDateRangeType == EventsDateRangeType.FromToDateTime)
                        {
                            cmd.Parameters.Add("@FromDate", System.Data.SqlDbType.DateTime).Value = commentsByAllContent.sqlParams.FromDate;
                            cmd.Parameters.Add("@ToDate", System.Data.SqlDbType.DateTime).Value = commentsByAllContent.sqlParams.ToDate;
                        }

                        if (commentsByAllContent.sqlParams.OuterModuleID != 0)
                        { cmd.Parameters.Add("@OuterModuleID", System.Data.SqlDbType.Int).Value = commentsByAllContent.sqlParams.OuterModuleID; }

                        if (commentsByAllContent.sqlParams.OnlyOneCategory != null)
                        { cmd.Parameters.Add("@OnlySubMIID", System.Data.SqlDbType.Int).Value = commentsByAllContent.sqlParams.OnlyOneCategory.Value; }

                        if (commentsByAllContent.sqlParams.Featured)
                        { cmd.Parameters.Add("@Featured", System.Data.SqlDbType.Bit).Value = commentsByAllContent.sqlParams.Featured; }

                        // Sent only when false, and declared as Int as in the events overload.
                        if (commentsByAllContent.sqlParams.ShowAllAuthors == false)
                        { cmd.Parameters.Add("@ShowAllAuthors", System.Data.SqlDbType.Int).Value = commentsByAllContent.sqlParams.ShowAllAuthors; }

                        if (commentsByAllContent.sqlParams.FilterByAuthor != 0)
                        { cmd.Parameters.Add("@FilterByAuthor", System.Data.SqlDbType.Int).Value = commentsByAllContent.sqlParams.FilterByAuthor; }

                        if (commentsByAllContent.sqlParams.FilterByGroupID != 0)
                        { cmd.Parameters.Add("@FilterByGroupID", System.Data.SqlDbType.Int).Value = commentsByAllContent.sqlParams.FilterByGroupID; }

                        if (commentsByAllContent.sqlParams.FilterByTags)
                        { cmd.Parameters.Add("@FilterByTags", System.Data.SqlDbType.Bit).Value = commentsByAllContent.sqlParams.FilterByTags; }

                        if (commentsByAllContent.sqlParams.FilterByDNNUserID != 0)
                        { cmd.Parameters.Add("@FilterByDNNUserID", System.Data.SqlDbType.Int).Value = commentsByAllContent.sqlParams.FilterByDNNUserID; }

                        if (commentsByAllContent.sqlParams.FilterByDNNGroupID != 0)
                        { cmd.Parameters.Add("@FilterByDNNGroupID", System.Data.SqlDbType.Int).Value = commentsByAllContent.sqlParams.FilterByDNNGroupID; }

                        if (commentsByAllContent.sqlParams.EditOnlyAsOwner)
                        { cmd.Parameters.Add("@EditOnlyAsOwner", System.Data.SqlDbType.Bit).Value = commentsByAllContent.sqlParams.EditOnlyAsOwner; }

                        if (commentsByAllContent.sqlParams.UserCanApprove)
                        { cmd.Parameters.Add("@UserCanApprove", System.Data.SqlDbType.Bit).Value = commentsByAllContent.sqlParams.UserCanApprove; }

                        if (!String.IsNullOrEmpty(commentsByAllContent.sqlParams.LocaleCode))
                        { cmd.Parameters.Add("@LocaleCode", System.Data.SqlDbType.NVarChar, 20).Value = commentsByAllContent.sqlParams.LocaleCode; }

                        if (commentsByAllContent.sqlParams.IsSocialInstance)
                        { cmd.Parameters.Add("@IsSocialInstance", System.Data.SqlDbType.Bit).Value = commentsByAllContent.sqlParams.IsSocialInstance; }

                        if (!String.IsNullOrEmpty(commentsByAllContent.sqlParams.FirstOrderBy))
                        { cmd.Parameters.Add("@FirstOrderBy", System.Data.SqlDbType.NVarChar, 20).Value = commentsByAllContent.sqlParams.FirstOrderBy; }

                        // Security Params -------------------
                        if (commentsByAllContent.sqlParams.Perm_ViewAllCategores)
                        { cmd.Parameters.Add("@Perm_ViewAllCategores", System.Data.SqlDbType.Bit).Value = commentsByAllContent.sqlParams.Perm_ViewAllCategores; }
                        if (commentsByAllContent.sqlParams.Perm_EditAllCategores)
                        { cmd.Parameters.Add("@Perm_EditAllCategores", System.Data.SqlDbType.Bit).Value = commentsByAllContent.sqlParams.Perm_EditAllCategores; }
                        if (commentsByAllContent.sqlParams.AdminOrSuperUser)
                        { cmd.Parameters.Add("@AdminOrSuperUser", System.Data.SqlDbType.Bit).Value = commentsByAllContent.sqlParams.AdminOrSuperUser; }
                        // The value 1 again means "no parameter"; any other value is sent as
                        // TinyInt.
                        if (commentsByAllContent.sqlParams.CategoryFilterType != 1)
                        { cmd.Parameters.Add("@CategoryFilterType", System.Data.SqlDbType.TinyInt).Value = commentsByAllContent.sqlParams.CategoryFilterType; }
                        // Both settings-source flags here are sent only when false.
                        if (!commentsByAllContent.sqlParams.PermissionSettingsSource)
                        { cmd.Parameters.Add("@PermissionSettingsSource", System.Data.SqlDbType.Bit).Value = commentsByAllContent.sqlParams.PermissionSettingsSource; }
                        if (!commentsByAllContent.sqlParams.FillterSettingsSource)
                        { cmd.Parameters.Add("@FillterSettingsSource", System.Data.SqlDbType.Bit).Value = commentsByAllContent.sqlParams.FillterSettingsSource; }

                        // Fillters Params --------------------
                        if (commentsByAllContent.sqlParams.StartDate != null)
                        { cmd.Parameters.Add("@StartDate", System.Data.SqlDbType.DateTime).Value = commentsByAllContent.sqlParams.StartDate.Value; }

                        if (commentsByAllContent.sqlParams.HideUnlocalizedItems)
                        { cmd.Parameters.Add("@HideUnlocalizedItems", System.Data.SqlDbType.Bit).Value = commentsByAllContent.sqlParams.HideUnlocalizedItems; }
                        if (!String.IsNullOrEmpty(commentsByAllContent.sqlParams.NewsFilterCategories))
                        { cmd.Parameters.Add("@NewsFilterCategories", System.Data.SqlDbType.NVarChar, 1000).Value = commentsByAllContent.sqlParams.NewsFilterCategories; }
                        if (!String.IsNullOrEmpty(commentsByAllContent.sqlParams.NewsFilterAuthors))
                        { cmd.Parameters.Add("@NewsFilterAuthors", System.Data.SqlDbType.NVarChar, 1000).Value = commentsByAllContent.sqlParams.NewsFilterAuthors; }

                        if (!String.IsNullOrEmpty(commentsByAllContent.sqlParams.NewsFilterGroups))
                        { cmd.Parameters.Add("@NewsFilterGroups", System.Data.SqlDbType.NVarChar, 1000).Value = commentsByAllContent.sqlParams.NewsFilterGroups; }

                        if (commentsByAllContent.sqlParams.FilterByTagID != null)
                        { cmd.Parameters.Add("@FilterByTagID", System.Data.SqlDbType.Int).Value = commentsByAllContent.sqlParams.FilterByTagID.Value; }

                        // Sent as SmallInt, and only when a value is present.
                        if (commentsByAllContent.sqlParams.RestrictionByDateRange != null)
                        { cmd.Parameters.Add("@RestrictionByDateRange", System.Data.SqlDbType.SmallInt).Value = commentsByAllContent.sqlParams.RestrictionByDateRange.Value; }

                        if (commentsByAllContent.sqlParams.AdminFuturePostsVisible)
                        { cmd.Parameters.Add("@AdminFuturePostsVisible", System.Data.SqlDbType.Bit).Value = commentsByAllContent.sqlParams.AdminFuturePostsVisible; }

                        if (commentsByAllContent.sqlParams.UseAndOperator)
                        { cmd.Parameters.Add("@UseAndOperator", System.Data.SqlDbType.Bit).Value = commentsByAllContent.sqlParams.UseAndOperator; }

                        if (commentsByAllContent.sqlParams.GoogleMapsFilter != GoogleMapsFilter.None)
                        { cmd.Parameters.Add("@GoogleMapsFilter", System.Data.SqlDbType.TinyInt).Value = (byte)commentsByAllContent.sqlParams.GoogleMapsFilter; }

                        // Sent only when true; a false value leaves the procedure default in
                        // effect.
                        if (commentsByAllContent.sqlParams.FilterByCustomFields)
                        { cmd.Parameters.Add("@FilterByCustomFields", System.Data.SqlDbType.Bit).Value = commentsByAllContent.sqlParams.FilterByCustomFields; }

                        if (commentsByAllContent.sqlParams.IsPortalSharing)
                        { cmd.Parameters.Add("@IsPortalSharing", System.Data.SqlDbType.Bit).Value = commentsByAllContent.sqlParams.IsPortalSharing; }

                        if (commentsByAllContent.sqlParams.CanEditAllContent)
                        { cmd.Parameters.Add("@CanEditAllContent", System.Data.SqlDbType.Bit).Value = commentsByAllContent.sqlParams.CanEditAllContent; }
                        if (!commentsByAllContent.sqlParams.QueryPermissionsPerArticles)
                        { cmd.Parameters.Add("@QueryPermissionsPerArticles", System.Data.SqlDbType.Bit).Value = commentsByAllContent.sqlParams.QueryPermissionsPerArticles; }
                        if (!commentsByAllContent.sqlParams.QueryModulePermissions)
                        { cmd.Parameters.Add("@QueryModulePermissions", System.Data.SqlDbType.Bit).Value = commentsByAllContent.sqlParams.QueryModulePermissions; }
                        // CommentsSelectType is always sent, cast to byte.
                        cmd.Parameters.Add("@CommentsSelectType", System.Data.SqlDbType.TinyInt).Value = (byte)commentsByAllContent.sqlParams.CommentsSelectType;

                        // Only the first result set is consumed, and any further sets are ignored.
                        using (var reader = cmd.ExecuteReader(CommandBehavior.SingleResult))
                        {
                            if (reader.HasRows)
                            {
                                while (reader.Read())
                                {
                                    // Builds the same RecentComment shape as the other overloads.
                                    // DBNull in a non-string column throws, and rows added before
                                    // the throw remain in the list.
                                    commentsByAllContent.RecentCommentList.Add(new RecentComment()
                                    {
                                        CommentID = Convert.ToInt32(reader["CommentID"]),
                                        UserID = Convert.ToInt32(reader["UserID"]),
                                        AnonymName = Convert.ToString(reader["AnonymName"]),
                                        CommentText = Convert.ToString(reader["CommentText"]),
                                        DateAdded = Convert.ToDateTime(reader["DateAdded"]),
                                        GoodVotes = Convert.ToInt32(reader["GoodVotes"]),
                                        BadVotes = Convert.ToInt32(reader["BadVotes"]),
                                        Approved = Convert.ToBoolean(reader["Approved"]),
                                        CommentersEmail = Convert.ToString(reader["CommentersEmail"]),
                                        ReplayCommentID = Convert.ToInt32(reader["ReplayCommentID"]),
                                        ReplayLevel = Convert.ToInt32(reader["ReplayLevel"]),
                                        CommenterIP = Convert.ToString(reader["CommenterIP"]),
                                        PortalID = Convert.ToInt32(reader["PortalID"]),

                                        ArticleID = Convert.ToInt32(reader["ArticleID"]),
                                        ArticleLink = new ArticleLink()
                                        {
                                            ArticleId = Convert.ToInt32(reader["ArticleID"]),
                                            PortalId = Convert.ToInt32(reader["PortalID"]),
                                            Title = Convert.ToString(reader["Title"]),
                                            TitleLink = Convert.ToString(reader["TitleLink"]),
                                            DetailType = Convert.ToString(reader["DetailType"]),
                                            DetailTypeData = Convert.ToString(reader["DetailTypeData"])
                                        }
                                    });

                                    // The total from the last row read is the one kept.
                                    commentsByAllContent.AllCount = (int)reader["AllCount"];
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Logs under the label shared by all three overloads and swallows the exception,
                // leaving the object as it stood when the failure occurred.
                DataAccess.LogException(exc, "GarleRio_RecentComments_GetCommentsByArticles", (byte)ModuleErrorLogging.ErrorLevel.ERROR, PortalController.GetCurrentPortalSettings());
            }
        }
    }
}
