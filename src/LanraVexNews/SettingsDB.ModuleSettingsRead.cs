/*
 * Loads one module's stored settings into a SettingsController.NewsModuleSettings object in a
 * single database round trip. GetNewsModuleSettings sends two SELECT statements as one batch. The
 * first result set supplies the module's settings row, which is copied column by column onto a new
 * settings object. The second result set supplies portal IDs for the object's sharing list. The
 * method returns null when no settings row exists. Any database or conversion error propagates to
 * the caller, after the using blocks have disposed the reader, command and connection.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace EvriRen.Modules.LanraVexNews
{
    public static partial class SettingsDB
    {

        #region Get Module Settings

        /// <summary>
        /// Returns null rather than throwing when the module has no settings row, so callers must
        /// check the result before using it. Only moduleId is sent as a SQL parameter. The table
        /// names are built by string concatenation with the owner prefix.
        /// </summary>
        public static SettingsController.NewsModuleSettings GetNewsModuleSettings(int moduleId)
        {
            // Whatever string this returns is placed directly before each table name, with no
            // separator added. It must therefore carry its own trailing dot when it is not empty.
            // For example, a return of "dbo." makes the first statement read from dbo. followed by
            // the settings table name.
            String owner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            // Stays null unless the first result set has a row, and that null is what an unknown
            // module ID produces.
            SettingsController.NewsModuleSettings mySettings = null;
            // ExecuteReader needs an open connection, so the connection returned here must already
            // be open. The using block disposes it on every exit, including when one of the column
            // conversions below throws.
            using (SqlConnection connection = QuasaRiaConnectionManager.GetDBConnection())
            {
                // Two statements in one batch let a single ExecuteReader return both result sets
                // in order: settings first, portal sharing second. The code depends on that order,
                // because it maps the settings row before calling NextResult to reach the sharing
                // rows.
                using (SqlCommand command =
                    new SqlCommand
                    ("SELECT * FROM " + owner + @"EasyDNNNews_Settings " +
                    "WHERE ModuleID = @ModuleID; " +
                    "SELECT * FROM " + owner + @"EasyDNNNews_PortalSharing WHERE ModuleID = @ModuleID"
                    , connection))
                {
                    // Both statements reference the same @ModuleID, so this one parameter value
                    // filters both tables to the same module.
                    command.Parameters.Add("@ModuleID", SqlDbType.Int).Value = moduleId;
                    // The reader is disposed before the command and connection, because the using
                    // blocks unwind inner to outer.
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        // HasRows is tested before Read. An empty first result set therefore skips
                        // all mapping and never reaches the portal sharing rows, leaving
                        // mySettings null.
                        if (reader.HasRows == true)
                        {
                            // Only the first row is consumed. Read's result is not tested, because
                            // HasRows has already shown that a row exists. Any further rows for
                            // the same module ID are not looked at.
                            reader.Read();

                            // The object is created only once a row is known to exist. Properties
                            // assigned inside a DBNull check below keep whatever value this
                            // constructor gives them when their column is null.
                            mySettings = new SettingsController.NewsModuleSettings();

                            // Convert.ToInt32 accepts any integer column type, but a database null
                            // here would throw InvalidCastException, because DBNull cannot convert
                            // to a number.
                            mySettings.ModuleID = Convert.ToInt32(reader["ModuleID"]);
                            // The social-posting columns down to EnableJournalComment are each
                            // tested against DBNull.Value and then read with a direct cast rather
                            // than Convert. A direct bool cast only succeeds when the column comes
                            // back as a boolean (SQL bit). A direct string cast only succeeds for
                            // character columns. Any other stored type throws InvalidCastException
                            // even when the value is not null.
                            if (reader["EnableTwitter"] != DBNull.Value)
                                mySettings.EnableTwitter = (bool)reader["EnableTwitter"];
                            if (reader["TwitterAccessToken"] != DBNull.Value)
                                mySettings.TwitterAccessToken = (string)reader["TwitterAccessToken"];
                            if (reader["TwitterAccessSecret"] != DBNull.Value)
                                mySettings.TwitterAccessSecret = (string)reader["TwitterAccessSecret"];
                            if (reader["EnableFacebook"] != DBNull.Value)
                                mySettings.EnableFacebook = (bool)reader["EnableFacebook"];
                            if (reader["FacebookAccessToken"] != DBNull.Value)
                                mySettings.FacebookAccessToken = (string)reader["FacebookAccessToken"];
                            if (reader["FacebookPostToIDAndToken"] != DBNull.Value)
                                mySettings.FacebookPostToIDAndToken = (string)reader["FacebookPostToIDAndToken"];
                            if (reader["EnableJournal"] != DBNull.Value)
                                mySettings.EnableJournal = (bool)reader["EnableJournal"];
                            if (reader["EnableJournalComment"] != DBNull.Value)
                                mySettings.EnableJournalComment = (bool)reader["EnableJournalComment"];
                            // From here on, most columns are read through Convert with no DBNull
                            // check, so they must hold a value: Convert.ToBoolean or
                            // Convert.ToInt32 on DBNull.Value throws InvalidCastException.
                            // Convert.ToBoolean also accepts numeric values and treats any nonzero
                            // number, such as 2, as true.
                            mySettings.PostSubtitleToJournal = Convert.ToBoolean(reader["PostSubtitleToJournal"]);
                            mySettings.PostSummaryToJournal = Convert.ToBoolean(reader["PostSummaryToJournal"]);
                            mySettings.PostTitleToJournal = Convert.ToBoolean(reader["PostTitleToJournal"]);
                            mySettings.PostImageToJournal = Convert.ToBoolean(reader["PostImageToJournal"]);

                            // Convert.ToInt32 narrows wider numeric types. A value outside the
                            // Int32 range, for example a bigint of 3000000000, throws
                            // OverflowException and aborts the whole load.
                            mySettings.ModuleToOpenUserActivity = Convert.ToInt32(reader["ModuleToOpenUserActivity"]);
                            mySettings.ModuleToOpenGroupActivity = Convert.ToInt32(reader["ModuleToOpenGroupActivity"]);

                            mySettings.IsSocialInstance = Convert.ToBoolean(reader["IsSocialInstance"]);

                            mySettings.ModuleToOpenTwitterDetails = Convert.ToInt32(reader["ModuleToOpenTwitterDetails"]);
                            mySettings.ModuleToOpenFacebookDetails = Convert.ToInt32(reader["ModuleToOpenFacebookDetails"]);

                            // Calling ToString on the column value turns a database null into an
                            // empty string, not null. String properties filled this way are
                            // therefore never null after loading. The ones guarded by DBNull
                            // checks further down keep their constructor value instead.
                            mySettings.ArticleDisplayControl = reader["ArticleDisplayControl"].ToString();

                            // Paging and layout counts are copied as stored, with no range check
                            // here. A stored 0 or negative number reaches the settings object
                            // unchanged.
                            mySettings.NumberOfPosts = Convert.ToInt32(reader["NumberOfPosts"]);
                            mySettings.DisplayAsTable = Convert.ToBoolean(reader["DisplayAsTable"]);

                            mySettings.PostColumns = Convert.ToInt32(reader["PostColumns"]);
                            mySettings.ColumnWidth = Convert.ToInt32(reader["ColumnWidth"]);
                            mySettings.TotalNumberOfPosts = Convert.ToInt32(reader["TotalNumberOfPosts"]);
                            mySettings.NumberOfPagerLinks = Convert.ToInt32(reader["NumberOfPagerLinks"]);

                            // Stored as free text and copied as is. This method does not validate
                            // the value against any set of allowed options.
                            mySettings.OpenInTab = reader["OpenInTab"].ToString();

                            mySettings.ShowPaging = Convert.ToBoolean(reader["ShowPaging"]);

                            mySettings.HideUnlocalizedItems = Convert.ToBoolean(reader["HideUnlocalizedItems"]);

                            mySettings.DynamicModuleConatinerTitle = Convert.ToBoolean(reader["DynamicModuleConatinerTitle"]);

                            // Each comment flag is copied independently. Nothing here makes
                            // ShowThreadedComments or ApproveComments depend on AllowComments
                            // being true.
                            mySettings.AllowComments = Convert.ToBoolean(reader["AllowComments"]);
                            mySettings.ShowWrittenComments = Convert.ToBoolean(reader["ShowWrittenComments"]);
                            mySettings.AllowArticleComments = Convert.ToBoolean(reader["AllowArticleComments"]);
                            mySettings.ShowCommentsRating = Convert.ToBoolean(reader["ShowCommentsRating"]);
                            mySettings.ShowThreadedComments = Convert.ToBoolean(reader["ShowThreadedComments"]);
                            mySettings.ApproveComments = Convert.ToBoolean(reader["ApproveComments"]);

                            mySettings.EnableCAPTCHA = Convert.ToBoolean(reader["EnableCAPTCHA"]);

                            // These comment-provider strings use the ToString pattern, so an unset
                            // provider ID or count reads as an empty string. FacebookNumOfComments
                            // is kept as text even though its name suggests a number.
                            mySettings.CommentsSource = reader["CommentsSource"].ToString();
                            mySettings.FacebookID = reader["FacebookID"].ToString();
                            mySettings.FacebookNumOfComments = reader["FacebookNumOfComments"].ToString();
                            mySettings.FacebookColorScheme = reader["FacebookColorScheme"].ToString();
                            mySettings.FacebookUserID = reader["FacebookUserID"].ToString();
                            mySettings.DisqusID = reader["DisqusID"].ToString();
                            mySettings.DisqusOnline = Convert.ToBoolean(reader["DisqusOnline"]);
                            mySettings.CommentsAvatarProvider = reader["CommentsAvatarProvider"].ToString();

                            // FeaturedArticles and FeaturedOnTop are loaded side by side. No rule
                            // tying one to the other is applied at load time.
                            mySettings.FeaturedArticles = Convert.ToBoolean(reader["FeaturedArticles"]);
                            mySettings.FeaturedOnTop = Convert.ToBoolean(reader["FeaturedOnTop"]);

                            mySettings.ShowAllCategories = Convert.ToBoolean(reader["ShowAllCategories"]);
                            mySettings.AutoAddChildCategories = Convert.ToBoolean(reader["AutoAddChildCategories"]);

                            mySettings.ShowAllAuthors = Convert.ToBoolean(reader["ShowAllAuthors"]);

                            mySettings.ShowOnlyEvents = Convert.ToBoolean(reader["ShowOnlyEvents"]);

                            // PastEventsLimitDays is read as a number, while PastEventsLimit next
                            // to it stays text. The two come from separate columns, and this
                            // method does not relate them.
                            mySettings.PastEventsLimitDays = Convert.ToInt32(reader["PastEventsLimitDays"]);
                            mySettings.PastEventsLimit = reader["PastEventsLimit"].ToString();

                            // Read as a plain Int32. The column must be non-null, so a module with
                            // no bound category needs a stored number rather than a database null.
                            mySettings.ModuleBoundToCategory = Convert.ToInt32(reader["ModuleBoundToCategory"]);

                            mySettings.FilterByTags = Convert.ToBoolean(reader["FilterByTags"]);
                            mySettings.FilterByArticleID = Convert.ToBoolean(reader["FilterByArticleID"]);

                            mySettings.ShrinkThumb = Convert.ToBoolean(reader["ShrinkThumb"]);
                            mySettings.ShrinkMain = Convert.ToBoolean(reader["ShrinkMain"]);

                            // Image dimensions and JPEG quality are copied without range checks.
                            // For example, a stored quality of 150 or a width of 0 is passed on
                            // unchanged to whatever code uses these settings.
                            mySettings.ThumbImageWidth = Convert.ToInt32(reader["ThumbImageWidth"]);
                            mySettings.ThumbImageHeight = Convert.ToInt32(reader["ThumbImageHeight"]);
                            mySettings.MainImageWidth = Convert.ToInt32(reader["MainImageWidth"]);
                            mySettings.MainImageHeight = Convert.ToInt32(reader["MainImageHeight"]);
                            mySettings.ArticleImageJpegQuality = Convert.ToInt32(reader["ArticleImageJpegQuality"]);

                            // The Token flags and sizes are independent columns. TokenWidth and
                            // TokenHeight are read as integers and must not be null.
                            mySettings.TokenResizeCrop = Convert.ToBoolean(reader["TokenResizeCrop"]);
                            mySettings.TokenLightBox = Convert.ToBoolean(reader["TokenLightBox"]);
                            mySettings.TokenTitle = Convert.ToBoolean(reader["TokenTitle"]);
                            mySettings.TokenDescription = Convert.ToBoolean(reader["TokenDescription"]);

                            mySettings.TokenCSSClass = reader["TokenCSSClass"].ToString();

                            mySettings.TokenWidth = Convert.ToInt32(reader["TokenWidth"]);
                            mySettings.TokenHeight = Convert.ToInt32(reader["TokenHeight"]);

                            // The gallery integration options are copied verbatim. GalleryPosition
                            // and GalleryDisplayData are kept as raw text for later
                            // interpretation.
                            mySettings.EnableGalleryIntegration = Convert.ToBoolean(reader["EnableGalleryIntegration"]);
                            mySettings.UseGalleryDefault = Convert.ToBoolean(reader["UseGalleryDefault"]);
                            mySettings.GalleryPosition = reader["GalleryPosition"].ToString();
                            mySettings.GalleryDisplayData = reader["GalleryDisplayData"].ToString();
                            mySettings.UserCanSeeOnlyTheirGalleries = Convert.ToBoolean(reader["UserCanSeeOnlyTheirGalleries"]);
                            mySettings.UserCanSeeOnlyTheirImages = Convert.ToBoolean(reader["UserCanSeeOnlyTheirImages"]);

                            // Ordering is kept as two strings, a field and a direction, exactly as
                            // stored. No mapping to a sort expression happens here.
                            mySettings.OrderPosts = reader["OrderPosts"].ToString();
                            mySettings.OrderPostsType = reader["OrderPostsType"].ToString();

                            // Template, folder, theme and display-style names all use ToString, so
                            // a missing value reads as an empty string rather than null.
                            mySettings.ArticleDetailsTemplate = reader["ArticleDetailsTemplate"].ToString();
                            mySettings.ArticleListTemplate = reader["ArticleListTemplate"].ToString();
                            mySettings.TemplatesFolder = reader["TemplatesFolder"].ToString();
                            mySettings.ArticleListTheme = reader["ArticleListTheme"].ToString();
                            mySettings.TemplatesFolderDetails = reader["TemplatesFolderDetails"].ToString();
                            mySettings.ArticleDetailsTheme = reader["ArticleDetailsTheme"].ToString();
                            mySettings.ArticleCommentsTemplate = reader["ArticleCommentsTemplate"].ToString();
                            mySettings.ArticleDetailsDisplayStyle = reader["ArticleDetailsDisplayStyle"].ToString();
                            mySettings.ArticleListDisplayStyle = reader["ArticleListDisplayStyle"].ToString();
                            mySettings.CommentsTheme = reader["CommentsTheme"].ToString();

                            mySettings.EnableThemeChange = Convert.ToBoolean(reader["EnableThemeChange"]);

                            mySettings.ShowInAllModules = Convert.ToBoolean(reader["ShowInAllModules"]);

                            // The property keeps its name as it stands and is read as an Int32
                            // from the column of the same name.
                            mySettings.StaringArticle = Convert.ToInt32(reader["StaringArticle"]);

                            mySettings.OpenLinksInPage = reader["OpenLinksInPage"].ToString();

                            // The Open* flags are loaded independently. Nothing here resolves
                            // which one wins if several are true together.
                            mySettings.PassCategoryID = Convert.ToBoolean(reader["PassCategoryID"]);
                            mySettings.OpenCategoryFirstArticle = Convert.ToBoolean(reader["OpenCategoryFirstArticle"]);
                            mySettings.OpenFirstArticleByDate = Convert.ToBoolean(reader["OpenFirstArticleByDate"]);
                            mySettings.OpenCategoryArticleIfThereIsOnlyOne = Convert.ToBoolean(reader["OpenCategoryArticleIfThereIsOnlyOne"]);
                            mySettings.OpenArticleByDateIfThereIsOnlyOne = Convert.ToBoolean(reader["OpenArticleByDateIfThereIsOnlyOne"]);
                            mySettings.OpenFirstArticle = Convert.ToBoolean(reader["OpenFirstArticle"]);

                            mySettings.UserIDInLink = Convert.ToBoolean(reader["UserIDInLink"]);

                            // The paid-content switches are copied without cross-checks, so the
                            // two Show flags are loaded even when EnablePaidContent is false.
                            mySettings.EnablePaidContent = Convert.ToBoolean(reader["EnablePaidContent"]);
                            mySettings.ShowCommentsOnPaidContent = Convert.ToBoolean(reader["ShowCommentsOnPaidContent"]);
                            mySettings.ShowImageGalleryOnPaidContent = Convert.ToBoolean(reader["ShowImageGalleryOnPaidContent"]);

                            mySettings.EnableRelatedArticles = Convert.ToBoolean(reader["EnableRelatedArticles"]);
                            mySettings.RelatedArticlesSorting = reader["RelatedArticlesSorting"].ToString();
                            mySettings.NumberOfRelatedArticles = Convert.ToInt32(reader["NumberOfRelatedArticles"]);

                            // RSS options mix text, flags and counts. RSSNumberOfArticles and
                            // RSSNumberOfCharacters must be non-null integers or the conversion
                            // throws.
                            mySettings.RSSUrl = reader["RSSUrl"].ToString();
                            mySettings.InsertImageIntoRSS = Convert.ToBoolean(reader["InsertImageIntoRSS"]);
                            mySettings.RssShowArticleImage = Convert.ToBoolean(reader["RssShowArticleImage"]);
                            mySettings.RSSNumberOfArticles = Convert.ToInt32(reader["RSSNumberOfArticles"]);
                            mySettings.RSSNumberOfCharacters = Convert.ToInt32(reader["RSSNumberOfCharacters"]);
                            mySettings.ShowRSSLink = Convert.ToBoolean(reader["ShowRSSLink"]);
                            mySettings.RSSArticleData = reader["RSSArticleData"].ToString();

                            // Character limits are copied as stored. A stored 0 reaches the object
                            // as 0, and this method gives zero no special meaning.
                            mySettings.SubtitleLimit = Convert.ToInt32(reader["SubtitleLimit"]);
                            mySettings.LimitTitleCharacters = Convert.ToInt32(reader["LimitTitleCharacters"]);
                            mySettings.LimitSummaryCharacters = Convert.ToInt32(reader["LimitSummaryCharacters"]);

                            mySettings.ArticleLimit = Convert.ToInt32(reader["ArticleLimit"]);

                            mySettings.ArticleRating = Convert.ToBoolean(reader["ArticleRating"]);

                            // Approval and edit-permission flags are copied directly from their
                            // columns, one column per property.
                            mySettings.ApproveArticles = Convert.ToBoolean(reader["ApproveArticles"]);
                            mySettings.ApproveUpdatedArticles = Convert.ToBoolean(reader["ApproveUpdatedArticles"]);
                            mySettings.UserCanEditOnlyTheirArticles = Convert.ToBoolean(reader["UserCanEditOnlyTheirArticles"]);
                            mySettings.ShowDocumentsWithoutPermissions = Convert.ToBoolean(reader["ShowDocumentsWithoutPermissions"]);

                            mySettings.AuthorsCanEditTheirOwnProfile = Convert.ToBoolean(reader["AuthorsCanEditTheirOwnProfile"]);

                            mySettings.ShowAuthorsProfile = Convert.ToBoolean(reader["ShowAuthorsProfile"]);
                            mySettings.ShowAuthorsGroupProfile = Convert.ToBoolean(reader["ShowAuthorsGroupProfile"]);

                            mySettings.EnableAuthorAliases = Convert.ToBoolean(reader["EnableAuthorAliases"]);

                            mySettings.AuthorsCanEditTheirOwnGroup = Convert.ToBoolean(reader["AuthorsCanEditTheirOwnGroup"]);

                            mySettings.ImportedRSSShowAsLink = Convert.ToBoolean(reader["ImportedRSSShowAsLink"]);

                            mySettings.OpenRSSLinksInNewWindow = Convert.ToBoolean(reader["OpenRSSLinksInNewWindow"]);

                            mySettings.AddLinkToOriginalRSS = Convert.ToBoolean(reader["AddLinkToOriginalRSS"]);

                            mySettings.ResizeUploadImage = Convert.ToBoolean(reader["ResizeUploadImage"]);
                            mySettings.ImageResizeWidth = Convert.ToInt32(reader["ImageResizeWidth"]);
                            mySettings.ImageResizeHeight = Convert.ToInt32(reader["ImageResizeHeight"]);

                            mySettings.GalleryOrderByDesc = Convert.ToBoolean(reader["GalleryOrderByDesc"]);

                            // UseGeneralSettingsAll, together with PermissionsPMSource and
                            // ArticlePMSource below, later decides whether portal sharing rows are
                            // loaded. All three are set here, from the first result set, before
                            // NextResult is called.
                            mySettings.UseGeneralSettingsAll = Convert.ToBoolean(reader["UseGeneralSettingsAll"]);

                            mySettings.IsModuleSearchable = Convert.ToBoolean(reader["IsModuleSearchable"]);

                            // The PMSource flags are plain booleans, one column each, and must all
                            // be non-null for the load to succeed.
                            mySettings.PermissionsPMSource = Convert.ToBoolean(reader["PermissionsPMSource"]);
                            mySettings.MainDisplayPMSource = Convert.ToBoolean(reader["MainDisplayPMSource"]);
                            mySettings.CommentsPMSource = Convert.ToBoolean(reader["CommentsPMSource"]);
                            mySettings.ArticlePMSource = Convert.ToBoolean(reader["ArticlePMSource"]);
                            mySettings.ArticleImagePMSource = Convert.ToBoolean(reader["ArticleImagePMSource"]);
                            mySettings.ImageInPostPMSource = Convert.ToBoolean(reader["ImageInPostPMSource"]);
                            // This property reads a column whose name differs from the property
                            // name. Any rename on either side has to keep this string matching the
                            // database column.
                            mySettings.LanraVexGalleryIntegrationPMSource = Convert.ToBoolean(reader["EasyDNNGalleryIntegrationPMSource"]);
                            mySettings.ThemePMSource = Convert.ToBoolean(reader["ThemePMSource"]);
                            mySettings.AdvancedArticlePMSource = Convert.ToBoolean(reader["AdvancedArticlePMSource"]);
                            mySettings.PaidContetPMSource = Convert.ToBoolean(reader["PaidContetPMSource"]);
                            mySettings.RelatedArticlesPrintRSSPMSource = Convert.ToBoolean(reader["RelatedArticlesPrintRSSPMSource"]);
                            mySettings.ContentFormatingPMSource = Convert.ToBoolean(reader["ContentFormatingPMSource"]);
                            mySettings.ImageUploadPMSource = Convert.ToBoolean(reader["ImageUploadPMSource"]);
                            mySettings.ArticleRatingApprovePMSource = Convert.ToBoolean(reader["ArticleRatingApprovePMSource"]);
                            mySettings.DNNSearchIntegrationPMSource = Convert.ToBoolean(reader["DNNSearchIntegrationPMSource"]);
                            mySettings.AuthorsProfilePMSource = Convert.ToBoolean(reader["AuthorsProfilePMSource"]);
                            mySettings.ImportedRSSPMSource = Convert.ToBoolean(reader["ImportedRSSPMSource"]);
                            mySettings.SocialSharingPMSource = Convert.ToBoolean(reader["SocialSharingPMSource"]);

                            // Template group names are the first strings guarded by a DBNull
                            // check. A null keeps the constructor's value instead of becoming an
                            // empty string.
                            if (reader["ArticleListTemplateGroup"] != DBNull.Value)
                                mySettings.ArticleListTemplateGroup = reader["ArticleListTemplateGroup"].ToString();
                            if (reader["ArticleDetailsTemplateGroup"] != DBNull.Value)
                                mySettings.ArticleDetailsTemplateGroup = reader["ArticleDetailsTemplateGroup"].ToString();

                            mySettings.CustomFieldsPMSource = Convert.ToBoolean(reader["CustomFieldsPMSource"]);
                            // Convert.ToByte throws OverflowException for stored values outside 0
                            // to 255, such as 300, and InvalidCastException for null.
                            mySettings.CFUserSelectionType = Convert.ToByte(reader["CFUserSelectionType"]);
                            // The column name carries a data_ prefix that the property lacks. The
                            // (int?) cast unboxes directly, so it succeeds only when the column is
                            // a 32-bit int; a smallint or bigint column would throw
                            // InvalidCastException even though the value fits.
                            if (reader["data_CFSelectedGroup"] != DBNull.Value)
                                mySettings.CFSelectedGroup = (int?)reader["data_CFSelectedGroup"];

                            mySettings.CFEnableGroupSelection = Convert.ToBoolean(reader["CFEnableGroupSelection"]);

                            // The value-type byte is always read. The matching date is cast to
                            // DateTime? only when present, so a null date keeps the constructor's
                            // value.
                            mySettings.PublishDateValueType = Convert.ToByte(reader["PublishDateValueType"]);
                            if (reader["PublishDateValue"] != DBNull.Value)
                                mySettings.PublishDateValue = (DateTime?)reader["PublishDateValue"];

                            // ExpireDateValueToAdd is a required integer, while ExpireDateValue
                            // itself may be null and is then left untouched.
                            mySettings.ExpireDateValueType = Convert.ToByte(reader["ExpireDateValueType"]);
                            mySettings.ExpireDateValueToAdd = Convert.ToInt32(reader["ExpireDateValueToAdd"]);
                            if (reader["ExpireDateValue"] != DBNull.Value)
                                mySettings.ExpireDateValue = (DateTime?)reader["ExpireDateValue"];

                            mySettings.CategoriesSelectionExpanded = Convert.ToBoolean(reader["CategoriesSelectionExpanded"]);

                            // The (byte) cast unboxes, so the column must come back as a byte, as
                            // SQL tinyint does. The enum cast then accepts any byte: a stored 9
                            // becomes enum value 9 even if no member has that value.
                            mySettings.MainNewsPaginationType = (MainNewsPaginationType)(byte)reader["MainNewsPaginationType"];

                            // Same tinyint-to-enum pattern as above, with the same requirement on
                            // the column type.
                            mySettings.EventsAddEditFormDefault = (EventsAddEditFormDefault)(byte)reader["EventsAddEditFormDefault"];

                            mySettings.ShowArticles = Convert.ToBoolean(reader["ShowArticles"]);
                            mySettings.ShowCommentsFromAllPortals = Convert.ToBoolean(reader["ShowCommentsFromAllPortals"]);

                            mySettings.CFShowOnlyFilledItems = Convert.ToBoolean(reader["CFShowOnlyFilledItems"]);

                            mySettings.StripRSSHtml = Convert.ToBoolean(reader["StripRSSHtml"]);

                            mySettings.AutomaticallySetMainArticleImage = Convert.ToBoolean(reader["AutomaticallySetMainArticleImage"]);

                            mySettings.AutomaticallyDisplayGalleryInArticle = Convert.ToBoolean(reader["AutomaticallyDisplayGalleryInArticle"]);

                            // GalleryCategoryID is only assigned when present, using Convert, so
                            // any integer column type that fits in Int32 works here.
                            if (reader["GalleryCategoryID"] != DBNull.Value)
                                mySettings.GalleryCategoryID = Convert.ToInt32(reader["GalleryCategoryID"]);

                            // Each list and details template name is optional. A null column
                            // leaves the constructor's value in place, while a stored empty string
                            // is copied as an empty string.
                            if (reader["ListDocumentsTemplate"] != DBNull.Value)
                                mySettings.ListDocumentsTemplate = reader["ListDocumentsTemplate"].ToString();

                            if (reader["ListLinksTemplate"] != DBNull.Value)
                                mySettings.ListLinksTemplate = reader["ListLinksTemplate"].ToString();

                            if (reader["ListRelatedArticlesTemplate"] != DBNull.Value)
                                mySettings.ListRelatedArticlesTemplate = reader["ListRelatedArticlesTemplate"].ToString();

                            if (reader["DetailsDocumentsTemplate"] != DBNull.Value)
                                mySettings.DetailsDocumentsTemplate = reader["DetailsDocumentsTemplate"].ToString();

                            if (reader["DetailsLinksTemplate"] != DBNull.Value)
                                mySettings.DetailsLinksTemplate = reader["DetailsLinksTemplate"].ToString();

                            if (reader["DetailsRelatedArticlesTemplate"] != DBNull.Value)
                                mySettings.DetailsRelatedArticlesTemplate = reader["DetailsRelatedArticlesTemplate"].ToString();

                            // CropResizeMode uses the same byte-unbox enum cast, so the column
                            // must be tinyint and non-null.
                            mySettings.CropResizeMode = (CropResizeMode)(byte)reader["CropResizeMode"];

                            mySettings.CanonicalURLPMSource = Convert.ToBoolean(reader["CanonicalURLPMSource"]);
                            mySettings.EnableCanonicalLink = Convert.ToBoolean(reader["EnableCanonicalLink"]);

                            // Convert.ToInt16 limits the value to -32768 through 32767. A larger
                            // stored number, such as 40000, throws OverflowException.
                            if (reader["RestrictionByDateRange"] != DBNull.Value)
                                mySettings.RestrictionByDateRange = Convert.ToInt16(reader["RestrictionByDateRange"]);

                            mySettings.AdminFuturePostsVisible = Convert.ToBoolean(reader["AdminFuturePostsVisible"]);
                            mySettings.GetAlreadyIndexedContent = Convert.ToBoolean(reader["GetAlreadyIndexedContent"]);

                            // OrderByCustomFieldID is optional, but FilterByCustomFields and
                            // FilterRelatedArticlesBy right after it are required. The latter uses
                            // the tinyint enum cast.
                            if (reader["OrderByCustomFieldID"] != DBNull.Value)
                                mySettings.OrderByCustomFieldID = Convert.ToInt32(reader["OrderByCustomFieldID"]);
                            mySettings.FilterByCustomFields = Convert.ToBoolean(reader["FilterByCustomFields"]);
                            mySettings.FilterRelatedArticlesBy = (FilterRelatedArticlesBy)(byte)reader["FilterRelatedArticlesBy"];

                            mySettings.CategoryInArticleLink = Convert.ToBoolean(reader["CategoryInArticleLink"]);

                            // The CC list is kept as one stored string. Any splitting into
                            // separate addresses happens outside this method.
                            if (reader["CCEmailsForAuthors"] != DBNull.Value)
                                mySettings.CCEmailsForAuthors = reader["CCEmailsForAuthors"].ToString();

                            mySettings.ReplaceDNNTokens = Convert.ToBoolean(reader["ReplaceDNNTokens"]);

                            mySettings.ContactEmailByArticle = Convert.ToBoolean(reader["ContactEmailByArticle"]);

                            // TextEditorType follows the tinyint enum pattern. The two
                            // max-character limits are required integers and are copied without
                            // range checks.
                            mySettings.TextEditorType = (TextEditorType)(byte)reader["TextEditorType"];
                            mySettings.TextEditorMaxChar = Convert.ToInt32(reader["TextEditorMaxChar"]);
                            mySettings.TextEditorArticleMaxChar = Convert.ToInt32(reader["TextEditorArticleMaxChar"]);

                            mySettings.DisplayMainArticleImageInGallery = Convert.ToBoolean(reader["DisplayMainArticleImageInGallery"]);

                            mySettings.ControlBarInArticleList = Convert.ToBoolean(reader["ControlBarInArticleList"]);
                            mySettings.ControlBarInArticleDetails = Convert.ToBoolean(reader["ControlBarInArticleDetails"]);

                            // Convert.ToString maps DBNull.Value to an empty string, so this
                            // behaves like the ToString calls above rather than like the guarded
                            // template reads.
                            mySettings.ListCommentsTemplate = Convert.ToString(reader["ListCommentsTemplate"]);

                            mySettings.OpenArticleLinkInListMode = Convert.ToBoolean(reader["OpenArticleLinkInListMode"]);

                            mySettings.OverrideOnlyFiltersPassedByQueryString = Convert.ToBoolean(reader["OverrideOnlyFiltersPassedByQueryString"]);

                            // Each contact-form field has a Visible and a Required flag, copied
                            // separately. A field can load as required but not visible, since no
                            // rule links the pair here.
                            mySettings.ContactFormCompanyVisible = Convert.ToBoolean(reader["ContactFormCompanyVisible"]);
                            mySettings.ContactFormCompanyRequired = Convert.ToBoolean(reader["ContactFormCompanyRequired"]);
                            mySettings.ContactFormStreetVisible = Convert.ToBoolean(reader["ContactFormStreetVisible"]);
                            mySettings.ContactFormStreetRequired = Convert.ToBoolean(reader["ContactFormStreetRequired"]);
                            mySettings.ContactFormCityVisible = Convert.ToBoolean(reader["ContactFormCityVisible"]);
                            mySettings.ContactFormCityRequired = Convert.ToBoolean(reader["ContactFormCityRequired"]);
                            mySettings.ContactFormRegionVisible = Convert.ToBoolean(reader["ContactFormRegionVisible"]);
                            mySettings.ContactFormRegionRequired = Convert.ToBoolean(reader["ContactFormRegionRequired"]);
                            mySettings.ContactFormCountryVisible = Convert.ToBoolean(reader["ContactFormCountryVisible"]);
                            mySettings.ContactFormCountryRequired = Convert.ToBoolean(reader["ContactFormCountryRequired"]);
                            mySettings.ContactFormPostalCodeVisible = Convert.ToBoolean(reader["ContactFormPostalCodeVisible"]);
                            mySettings.ContactFormPostalCodeRequired = Convert.ToBoolean(reader["ContactFormPostalCodeRequired"]);
                            mySettings.ContactFormTelephoneVisible = Convert.ToBoolean(reader["ContactFormTelephoneVisible"]);
                            mySettings.ContactFormTelephoneRequired = Convert.ToBoolean(reader["ContactFormTelephoneRequired"]);
                            mySettings.ContactFormMobileVisible = Convert.ToBoolean(reader["ContactFormMobileVisible"]);
                            mySettings.ContactFormMobileRequired = Convert.ToBoolean(reader["ContactFormMobileRequired"]);
                            mySettings.ContactFormWebsiteVisible = Convert.ToBoolean(reader["ContactFormWebsiteVisible"]);
                            mySettings.ContactFormWebsiteRequired = Convert.ToBoolean(reader["ContactFormWebsiteRequired"]);
                            mySettings.ContactFormAddArticleUrl = Convert.ToBoolean(reader["ContactFormAddArticleUrl"]);

                            // QueryPermissionsPerArticles and QueryModulePermissions are plain
                            // required flags loaded with the performance PMSource switch.
                            mySettings.PerformanceSettingsPMSource = Convert.ToBoolean(reader["PerformanceSettingsPMSource"]);
                            mySettings.QueryPermissionsPerArticles = Convert.ToBoolean(reader["QueryPermissionsPerArticles"]);
                            mySettings.QueryModulePermissions = Convert.ToBoolean(reader["QueryModulePermissions"]);

                            // Unlike the older social columns above, EnableLinkedIn goes through
                            // Convert.ToBoolean with no DBNull guard, so it must be non-null. The
                            // token and target columns that follow are optional.
                            mySettings.EnableLinkedIn = Convert.ToBoolean(reader["EnableLinkedIn"]);

                            if (reader["LinkedInAccessToken"] != DBNull.Value)
                                mySettings.LinkedInAccessToken = Convert.ToString(reader["LinkedInAccessToken"]);

                            if (reader["LinkedInPostToID"] != DBNull.Value)
                                mySettings.LinkedInPostToID = Convert.ToString(reader["LinkedInPostToID"]);

                            // A required integer. A null here throws, unlike the optional LinkedIn
                            // strings just before it.
                            mySettings.ModuleToOpenLinkedInDetails = Convert.ToInt32(reader["ModuleToOpenLinkedInDetails"]);

                            mySettings.ContactFormEnableCaptcha = Convert.ToBoolean(reader["ContactFormEnableCaptcha"]);

                            mySettings.FilterByArticlesOpenArticleDetails = Convert.ToBoolean(reader["FilterByArticlesOpenArticleDetails"]);

                            mySettings.AddCanonicalToOriginalRSSLink = Convert.ToBoolean(reader["AddCanonicalToOriginalRSSLink"]);

                            // An optional folder name. A null column leaves the constructor's
                            // value in place.
                            if (reader["CustomResxFolder"] != DBNull.Value)
                                mySettings.CustomResxFolder = Convert.ToString(reader["CustomResxFolder"]);

                            mySettings.AddFacebookInstantArticleInRss = Convert.ToBoolean(reader["AddFacebookInstantArticleInRss"]);

                            mySettings.CreateAMPArticles = Convert.ToBoolean(reader["CreateAMPArticles"]);

                            // Both canonical-link IDs are unboxed straight to int?, so their
                            // columns must be 32-bit int. They are assigned only when non-null.
                            if (reader["CanonicalLinksNewsTabId"] != DBNull.Value)
                                mySettings.CanonicalLinksNewsTabId = (int?)reader["CanonicalLinksNewsTabId"];

                            if (reader["CanonicalLinksNewsModuleId"] != DBNull.Value)
                                mySettings.CanonicalLinksNewsModuleId = (int?)reader["CanonicalLinksNewsModuleId"];

                            // The AMP theme and template are optional strings, read through
                            // Convert.ToString once a value is known to be present.
                            if (reader["AMPArticleTheme"] != DBNull.Value)
                                mySettings.AMPArticleTheme = Convert.ToString(reader["AMPArticleTheme"]);

                            if (reader["AMPArticleTemplate"] != DBNull.Value)
                                mySettings.AMPArticleTemplate = Convert.ToString(reader["AMPArticleTemplate"]);

                            // The meta and structured-data switches are required flags. The three
                            // template names after them are optional and guarded against null.
                            mySettings.MetaAndStructuredDataPMSource = Convert.ToBoolean(reader["MetaAndStructuredDataPMSource"]);
                            mySettings.EnableOpenGraph = Convert.ToBoolean(reader["EnableOpenGraph"]);
                            mySettings.EnableTwitterCards = Convert.ToBoolean(reader["EnableTwitterCards"]);
                            mySettings.EnableStructuredData = Convert.ToBoolean(reader["EnableStructuredData"]);
                            mySettings.EnableOpenGraphTemplateSelection = Convert.ToBoolean(reader["EnableOpenGraphTemplateSelection"]);
                            mySettings.EnableTwitterCardsTemplateSelection = Convert.ToBoolean(reader["EnableTwitterCardsTemplateSelection"]);
                            mySettings.EnableStructuredDataTemplateSelection = Convert.ToBoolean(reader["EnableStructuredDataTemplateSelection"]);

                            if (reader["TwitterCardsTemplate"] != DBNull.Value)
                                mySettings.TwitterCardsTemplate = Convert.ToString(reader["TwitterCardsTemplate"]);

                            if (reader["OpenGraphTemplate"] != DBNull.Value)
                                mySettings.OpenGraphTemplate = Convert.ToString(reader["OpenGraphTemplate"]);

                            if (reader["StructuredDataTemplate"] != DBNull.Value)
                                mySettings.StructuredDataTemplate = Convert.ToString(reader["StructuredDataTemplate"]);

                            // Agreement and voting options are required booleans, each copied from
                            // its own column.
                            mySettings.ContactFormTermsAndConditionsAgreement = Convert.ToBoolean(reader["ContactFormTermsAndConditionsAgreement"]);
                            mySettings.ContactFormEmailUseAgreement = Convert.ToBoolean(reader["ContactFormEmailUseAgreement"]);

                            mySettings.ShowCommentsGDPRComplianceAgreement = Convert.ToBoolean(reader["ShowCommentsGDPRComplianceAgreement"]);

                            mySettings.AuthorProfileUseHtmlEditor = Convert.ToBoolean(reader["AuthorProfileUseHtmlEditor"]);
                            
                            mySettings.EnableArticleVoting = Convert.ToBoolean(reader["EnableArticleVoting"]);
                            
                            mySettings.ReplaceDNNSharpMyTokens = Convert.ToBoolean(reader["ReplaceDNNSharpMyTokens"]);

                            // The column name differs from the property name, and the value must
                            // be a non-null integer; a null workflow ID throws rather than mapping
                            // to zero.
                            mySettings.WorkflowId = Convert.ToInt32(reader["data_ArticleApproveWorkflowId"]);

                            mySettings.PreventArticleDeletion = Convert.ToBoolean(reader["PreventArticleDeletion"]);

                            mySettings.ContactFormAddArticleTitleToSubject = Convert.ToBoolean(reader["ContactFormAddArticleTitleToSubject"]);

                            // This enum is unboxed from int, unlike the byte-backed enums above. A
                            // tinyint column here would throw InvalidCastException, and any stored
                            // int, even one with no matching member, becomes an enum value.
                            mySettings.DirectPublishDefaultState = (DirectPublishState)(int)reader["DirectPublishDefaultState"];

                            // WebP quality is copied as stored, with no range check, in the same
                            // way as the JPEG quality above.
                            mySettings.EnableWebpImages = Convert.ToBoolean(reader["EnableWebpImages"]);
                            mySettings.WebpImageQuality = Convert.ToInt32(reader["WebpImageQuality"]);

                            mySettings.UseANDOperatorByCategory = Convert.ToBoolean(reader["UseANDOperatorByCategory"]);

                            mySettings.RedirectToAnotherInstance = Convert.ToBoolean(reader["RedirectToAnotherInstance"]);

                            mySettings.CommentsSortingOrder = Convert.ToInt32(reader["CommentsSortingOrder"]);

                            // The forum module and tab IDs are required integers, while the
                            // default category after them may be null and is then left unset.
                            mySettings.SimpleForumModuleIdToOpenTopic = Convert.ToInt32(reader["SimpleForumModuleIdToOpenTopic"]);
                            mySettings.SimpleForumTabIdToOpenTopic = Convert.ToInt32(reader["SimpleForumTabIdToOpenTopic"]);

                            if (reader["SimpleForumDefaultCategory"] != DBNull.Value)
                                mySettings.SimpleForumDefaultCategory = Convert.ToInt32(reader["SimpleForumDefaultCategory"]);

                            mySettings.SimpleForumAllCategoriesDefault = Convert.ToBoolean(reader["SimpleForumAllCategoriesDefault"]);

                            // This is the last column taken from the settings row. Everything
                            // after it works on the second result set.
                            mySettings.CommentsPageSize = Convert.ToInt32(reader["CommentsPageSize"]);

                            // Moves the reader to the portal sharing result set. From here,
                            // HasRows and Read refer to that second set, not to the settings row.
                            reader.NextResult();

                            // Sharing rows are loaded only when all three flags are false. For
                            // example, with UseGeneralSettingsAll true, or with
                            // PermissionsPMSource true, the rows are skipped and
                            // PortalSharingIdList keeps its constructor contents. This test is why
                            // the flags must be mapped before NextResult.
                            if (reader.HasRows == true && mySettings.UseGeneralSettingsAll == false && mySettings.PermissionsPMSource == false && mySettings.ArticlePMSource == false)
                            {
                                // Each row adds one ID. PortalSharingIdList must already exist
                                // from the constructor, or Add throws NullReferenceException. The
                                // query has no ORDER BY, so list order follows whatever order the
                                // database returns, and duplicate rows are added twice.
                                while (reader.Read())
                                {
                                    mySettings.PortalSharingIdList.Add(Convert.ToInt32(reader["PortalID"]));
                                }
                            }
                        }
                    }
                }
            }

            // Null for a module with no settings row, otherwise the mapped object. By this point
            // the using blocks have closed the reader and the connection, so the object holds no
            // database resources.
            return mySettings;
        }

        #endregion
    }
}
