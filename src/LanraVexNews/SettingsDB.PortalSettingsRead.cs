/*
 * Loads one portal's news settings row from a SQL Server table and copies its columns onto a new
 * SettingsController.NewsPortalSettings object, or returns null when no row matches the portal ID.
 * The connection comes from QuasaRiaConnectionManager, which also supplies the owner/qualifier
 * prefix put in front of the table name, while the portal ID travels as a typed parameter. Columns
 * read under a DBNull check leave their property as constructed when NULL. The remaining columns
 * go through Convert calls or unboxing casts that throw on NULL or on an unexpected column type.
 * Nothing is caught: a bad row raises to the caller, the command is disposed in a finally block,
 * and the reader and connection are released by using blocks. Payment settings are read only when
 * the row enables them.
 */
namespace EvriRen.Modules.LanraVexNews
{
    using System;
    using System.Data.SqlClient;
    using System.Data;
    using System.Globalization;
    public static partial class SettingsDB
    {
        /// <summary>
        /// Returns null when the table holds no row for portalId, and a populated settings object
        /// otherwise, so every caller must handle null. Failures from the connection, the query or
        /// any single column conversion are not caught. They propagate unchanged, so a malformed
        /// row surfaces as an exception rather than as null or a half-filled object.
        /// </summary>
        public static SettingsController.NewsPortalSettings GetNewsPortalSettings(int portalId)
        {
            // Stays null unless a matching row is found; that null is what the method hands back
            // to signal that no settings are stored for the portal.
            SettingsController.NewsPortalSettings mySettings = null;
            // The using block disposes the connection, which closes it, after the reader and
            // command are finished with it. Nothing in this method calls Open, so ExecuteReader
            // below works only if GetDBConnection returns a connection that is already open.
            using (SqlConnection myConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                // Only the owner/qualifier prefix is concatenated into the SQL text; the portal ID
                // goes in as a parameter. Because of SELECT *, every column named below must exist
                // in the table: asking the reader for a missing name throws
                // IndexOutOfRangeException and aborts the whole load. Extra columns are simply
                // ignored.
                SqlCommand command = new SqlCommand("SELECT * FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "[LanraVexnewsPortalSettings]" + " WHERE PortalID = @PortalID", myConnection);
                // The try starts right after the command is built, so the finally below disposes
                // it even when the query or any conversion throws partway through the mapping.
                try
                {
                    // Sent as SqlDbType.Int, so the comparison with PortalID is numeric. For
                    // example, portalId 0 matches only a row whose PortalID is 0.
                    command.Parameters.Add("@PortalID", SqlDbType.Int).Value = portalId;
                    // SingleRow tells the provider that only the first row is wanted. If several
                    // rows share a PortalID, only the first one the server returns is mapped, and
                    // the query has no ORDER BY to fix which one that is. The reader's using block
                    // closes it before the finally disposes the command.
                    using (SqlDataReader dr = command.ExecuteReader(CommandBehavior.SingleRow))
                    {
                        // Checking HasRows first lets an unknown portal return null instead of a
                        // default-filled object that callers could mistake for stored settings.
                        if (dr.HasRows)
                        {
                            mySettings = new SettingsController.NewsPortalSettings();
                            // Read is still required to move onto the first row; HasRows only
                            // reports that one exists, which is why the return value of Read goes
                            // unchecked. Without SequentialAccess, the columns below can be
                            // fetched by name in any order.
                            dr.Read();
                            // Convert.ToInt32 accepts any numeric column type, so a bigint 5
                            // becomes 5. It throws OverflowException for values outside the int
                            // range and InvalidCastException for DBNull.
                            mySettings.PortalID = Convert.ToInt32(dr["PortalID"]);
                            // Convert.ToBoolean takes a bit column as is, turns any nonzero number
                            // into true, and parses the strings "True" and "False" regardless of
                            // case. DBNull throws InvalidCastException, so every unguarded
                            // Convert.ToBoolean column must hold a value.
                            mySettings.ArticleApproveConfirm = Convert.ToBoolean(dr["ArticleApproveConfirm"]);
                            mySettings.CommentApproveConfirm = Convert.ToBoolean(dr["CommentApproveConfirm"]);
                            mySettings.ArticleAuthorCommentApproveConfirm = Convert.ToBoolean(dr["ArticleAuthorCommentApproveConfirm"]);
                            // For this guarded text column and its neighbours, a NULL value skips
                            // the assignment and the property keeps its value from the
                            // NewsPortalSettings constructor. The (string) cast also requires the
                            // provider to return text; a non-text column type throws
                            // InvalidCastException.
                            if (dr["TwitterConsumerKey"] != DBNull.Value)
                            {
                                mySettings.TwitterConsumerKey = (string)dr["TwitterConsumerKey"];
                            }
                            if (dr["TwitterConsumerSecret"] != DBNull.Value)
                            {
                                mySettings.TwitterConsumerSecret = (string)dr["TwitterConsumerSecret"];
                            }
                            if (dr["FacebookAppID"] != DBNull.Value)
                            {
                                mySettings.FacebookAppID = (string)dr["FacebookAppID"];
                            }
                            if (dr["FacebookAppSecret"] != DBNull.Value)
                            {
                                mySettings.FacebookAppSecret = (string)dr["FacebookAppSecret"];
                            }
                            // Unboxing with (bool) is stricter than Convert.ToBoolean: the column
                            // must be a non-NULL bit. An int 1, a string "True" or a DBNull all
                            // throw InvalidCastException here.
                            mySettings.EnableTwitter = (bool)dr["EnableTwitter"];
                            if (dr["TwitterAccessToken"] != DBNull.Value)
                            {
                                mySettings.TwitterAccessToken = (string)dr["TwitterAccessToken"];
                            }
                            if (dr["TwitterAccessSecret"] != DBNull.Value)
                            {
                                mySettings.TwitterAccessSecret = (string)dr["TwitterAccessSecret"];
                            }
                            mySettings.EnableFacebook = (bool)dr["EnableFacebook"];
                            if (dr["FacebookAccessToken"] != DBNull.Value)
                            {
                                mySettings.FacebookAccessToken = (string)dr["FacebookAccessToken"];
                            }
                            if (dr["FacebookPostToIDAndToken"] != DBNull.Value)
                            {
                                mySettings.FacebookPostToIDAndToken = (string)dr["FacebookPostToIDAndToken"];
                            }
                            // These journal flags use Convert.ToBoolean, so they tolerate numeric
                            // or string column types but still fail the load on NULL.
                            mySettings.EnableJournal = Convert.ToBoolean(dr["EnableJournal"]);
                            mySettings.EnableJournalComment = Convert.ToBoolean(dr["EnableJournalComment"]);
                            mySettings.PostSubtitleToJournal = Convert.ToBoolean(dr["PostSubtitleToJournal"]);
                            mySettings.PostSummaryToJournal = Convert.ToBoolean(dr["PostSummaryToJournal"]);
                            mySettings.PostTitleToJournal = Convert.ToBoolean(dr["PostTitleToJournal"]);
                            mySettings.PostImageToJournal = Convert.ToBoolean(dr["PostImageToJournal"]);
                            // Convert.ToInt32 rounds non-integral values to the nearest even
                            // number rather than truncating them. A decimal 2.5 becomes 2 and 3.5
                            // becomes 4, so a module ID stored in a decimal column could silently
                            // change.
                            mySettings.ModuleToOpenUserActivity = Convert.ToInt32(dr["ModuleToOpenUserActivity"]);
                            mySettings.ModuleToOpenGroupActivity = Convert.ToInt32(dr["ModuleToOpenGroupActivity"]);
                            mySettings.IsSocialInstance = Convert.ToBoolean(dr["IsSocialInstance"]);
                            // ToString on the reader value never yields null. A NULL column
                            // produces DBNull's string, which is empty, so PageTitleTemplate ends
                            // up empty when unset, unlike the guarded columns, which leave the
                            // property untouched.
                            mySettings.PageTitleTemplate = dr["PageTitleTemplate"].ToString();
                            mySettings.ModuleToOpenTwitterDetails = Convert.ToInt32(dr["ModuleToOpenTwitterDetails"]);
                            mySettings.ModuleToOpenFacebookDetails = Convert.ToInt32(dr["ModuleToOpenFacebookDetails"]);
                            // The separator is copied without trimming, so a separator that is
                            // only whitespace survives unchanged into the settings.
                            mySettings.TitleItemSeparator = dr["TitleItemSeparator"].ToString();
                            mySettings.MapsUserLocationRequest = Convert.ToBoolean(dr["MapsUserLocationRequest"]);
                            mySettings.ArticleDisplayControl = dr["ArticleDisplayControl"].ToString();
                            // The paging and count values below are copied as stored with no range
                            // check. A zero or negative NumberOfPosts, PostColumns or ColumnWidth
                            // reaches callers unchanged.
                            mySettings.NumberOfPosts = Convert.ToInt32(dr["NumberOfPosts"]);
                            mySettings.DisplayAsTable = Convert.ToBoolean(dr["DisplayAsTable"]);
                            mySettings.PostColumns = Convert.ToInt32(dr["PostColumns"]);
                            mySettings.ColumnWidth = Convert.ToInt32(dr["ColumnWidth"]);
                            mySettings.TotalNumberOfPosts = Convert.ToInt32(dr["TotalNumberOfPosts"]);
                            mySettings.NumberOfPagerLinks = Convert.ToInt32(dr["NumberOfPagerLinks"]);
                            // OpenInTab is kept as a string, whatever the column holds; NULL
                            // becomes an empty string, not null.
                            mySettings.OpenInTab = dr["OpenInTab"].ToString();
                            mySettings.ShowPaging = Convert.ToBoolean(dr["ShowPaging"]);
                            mySettings.HideUnlocalizedItems = Convert.ToBoolean(dr["HideUnlocalizedItems"]);
                            mySettings.DynamicModuleConatinerTitle = Convert.ToBoolean(dr["DynamicModuleConatinerTitle"]);
                            mySettings.AllowComments = Convert.ToBoolean(dr["AllowComments"]);
                            mySettings.ShowWrittenComments = Convert.ToBoolean(dr["ShowWrittenComments"]);
                            mySettings.AllowArticleComments = Convert.ToBoolean(dr["AllowArticleComments"]);
                            mySettings.ShowCommentsRating = Convert.ToBoolean(dr["ShowCommentsRating"]);
                            mySettings.ShowThreadedComments = Convert.ToBoolean(dr["ShowThreadedComments"]);
                            mySettings.ApproveComments = Convert.ToBoolean(dr["ApproveComments"]);
                            mySettings.EnableCAPTCHA = Convert.ToBoolean(dr["EnableCAPTCHA"]);
                            // These identifiers for comment sources and providers are plain
                            // strings. NULL turns into an empty string, so callers see empty
                            // rather than null when nothing is configured.
                            mySettings.CommentsSource = dr["CommentsSource"].ToString();
                            mySettings.FacebookID = dr["FacebookID"].ToString();
                            mySettings.FacebookNumOfComments = dr["FacebookNumOfComments"].ToString();
                            mySettings.FacebookColorScheme = dr["FacebookColorScheme"].ToString();
                            mySettings.FacebookUserID = dr["FacebookUserID"].ToString();
                            mySettings.DisqusID = dr["DisqusID"].ToString();
                            mySettings.DisqusOnline = Convert.ToBoolean(dr["DisqusOnline"]);
                            mySettings.CommentsAvatarProvider = dr["CommentsAvatarProvider"].ToString();
                            mySettings.FeaturedArticles = Convert.ToBoolean(dr["FeaturedArticles"]);
                            mySettings.FeaturedOnTop = Convert.ToBoolean(dr["FeaturedOnTop"]);
                            mySettings.ShowAllCategories = Convert.ToBoolean(dr["ShowAllCategories"]);
                            mySettings.AutoAddChildCategories = Convert.ToBoolean(dr["AutoAddChildCategories"]);
                            mySettings.ShowAllAuthors = Convert.ToBoolean(dr["ShowAllAuthors"]);
                            mySettings.ShowOnlyEvents = Convert.ToBoolean(dr["ShowOnlyEvents"]);
                            // PastEventsLimitDays and PastEventsLimit are read independently; this
                            // method enforces no relationship between the numeric and the string
                            // value.
                            mySettings.PastEventsLimitDays = Convert.ToInt32(dr["PastEventsLimitDays"]);
                            mySettings.PastEventsLimit = dr["PastEventsLimit"].ToString();
                            // ModuleBoundToCategory is an unguarded int, so the column must hold a
                            // number even when no category binding is intended.
                            mySettings.ModuleBoundToCategory = Convert.ToInt32(dr["ModuleBoundToCategory"]);
                            mySettings.FilterByTags = Convert.ToBoolean(dr["FilterByTags"]);
                            mySettings.FilterByArticleID = Convert.ToBoolean(dr["FilterByArticleID"]);
                            mySettings.ShrinkThumb = Convert.ToBoolean(dr["ShrinkThumb"]);
                            mySettings.ShrinkMain = Convert.ToBoolean(dr["ShrinkMain"]);
                            // The image sizes are copied without validation, so zero or negative
                            // widths and heights pass straight through to whatever code resizes
                            // images.
                            mySettings.ThumbImageWidth = Convert.ToInt32(dr["ThumbImageWidth"]);
                            mySettings.ThumbImageHeight = Convert.ToInt32(dr["ThumbImageHeight"]);
                            mySettings.MainImageWidth = Convert.ToInt32(dr["MainImageWidth"]);
                            mySettings.MainImageHeight = Convert.ToInt32(dr["MainImageHeight"]);
                            // The quality value is not clamped to any range here; whatever integer
                            // is stored is what the image code receives.
                            mySettings.ArticleImageJpegQuality = Convert.ToInt32(dr["ArticleImageJpegQuality"]);
                            mySettings.TokenResizeCrop = Convert.ToBoolean(dr["TokenResizeCrop"]);
                            mySettings.TokenLightBox = Convert.ToBoolean(dr["TokenLightBox"]);
                            mySettings.TokenTitle = Convert.ToBoolean(dr["TokenTitle"]);
                            mySettings.TokenDescription = Convert.ToBoolean(dr["TokenDescription"]);
                            // Convert.ToString on DBNull also returns an empty string, so it
                            // behaves the same as the ToString calls above. The two forms are
                            // interchangeable for NULL handling.
                            mySettings.TokenCSSClass = Convert.ToString(dr["TokenCSSClass"]);
                            mySettings.TokenWidth = Convert.ToInt32(dr["TokenWidth"]);
                            mySettings.TokenHeight = Convert.ToInt32(dr["TokenHeight"]);
                            mySettings.EnableGalleryIntegration = Convert.ToBoolean(dr["EnableGalleryIntegration"]);
                            mySettings.UseGalleryDefault = Convert.ToBoolean(dr["UseGalleryDefault"]);
                            mySettings.GalleryPosition = Convert.ToString(dr["GalleryPosition"]);
                            mySettings.GalleryDisplayData = Convert.ToString(dr["GalleryDisplayData"]);
                            mySettings.UserCanSeeOnlyTheirGalleries = Convert.ToBoolean(dr["UserCanSeeOnlyTheirGalleries"]);
                            mySettings.UserCanSeeOnlyTheirImages = Convert.ToBoolean(dr["UserCanSeeOnlyTheirImages"]);
                            // Sorting choices are kept as raw strings; nothing here checks them
                            // against a set of allowed values.
                            mySettings.OrderPosts = Convert.ToString(dr["OrderPosts"]);
                            mySettings.OrderPostsType = Convert.ToString(dr["OrderPostsType"]);
                            mySettings.ArticleDetailsTemplate = Convert.ToString(dr["ArticleDetailsTemplate"]);
                            mySettings.ArticleListTemplate = Convert.ToString(dr["ArticleListTemplate"]);
                            mySettings.TemplatesFolder = Convert.ToString(dr["TemplatesFolder"]);
                            mySettings.ArticleListTheme = Convert.ToString(dr["ArticleListTheme"]);
                            mySettings.TemplatesFolderDetails = Convert.ToString(dr["TemplatesFolderDetails"]);
                            mySettings.ArticleDetailsTheme = Convert.ToString(dr["ArticleDetailsTheme"]);
                            mySettings.ArticleCommentsTemplate = Convert.ToString(dr["ArticleCommentsTemplate"]);
                            mySettings.ArticleDetailsDisplayStyle = Convert.ToString(dr["ArticleDetailsDisplayStyle"]);
                            mySettings.ArticleListDisplayStyle = Convert.ToString(dr["ArticleListDisplayStyle"]);
                            mySettings.CommentsTheme = Convert.ToString(dr["CommentsTheme"]);
                            mySettings.EnableThemeChange = Convert.ToBoolean(dr["EnableThemeChange"]);
                            mySettings.ShowInAllModules = Convert.ToBoolean(dr["ShowInAllModules"]);
                            // StaringArticle goes through Convert.ToInt32, with the same NULL and
                            // overflow rules as the other unguarded integers.
                            mySettings.StaringArticle = Convert.ToInt32(dr["StaringArticle"]);
                            mySettings.OpenLinksInPage = Convert.ToString(dr["OpenLinksInPage"]);
                            mySettings.PassCategoryID = Convert.ToBoolean(dr["PassCategoryID"]);
                            mySettings.OpenCategoryFirstArticle = Convert.ToBoolean(dr["OpenCategoryFirstArticle"]);
                            mySettings.OpenFirstArticleByDate = Convert.ToBoolean(dr["OpenFirstArticleByDate"]);
                            mySettings.OpenCategoryArticleIfThereIsOnlyOne = Convert.ToBoolean(dr["OpenCategoryArticleIfThereIsOnlyOne"]);
                            mySettings.OpenArticleByDateIfThereIsOnlyOne = Convert.ToBoolean(dr["OpenArticleByDateIfThereIsOnlyOne"]);
                            mySettings.OpenFirstArticle = Convert.ToBoolean(dr["OpenFirstArticle"]);
                            mySettings.UserIDInLink = Convert.ToBoolean(dr["UserIDInLink"]);
                            mySettings.EnablePaidContent = Convert.ToBoolean(dr["EnablePaidContent"]);
                            mySettings.ShowCommentsOnPaidContent = Convert.ToBoolean(dr["ShowCommentsOnPaidContent"]);
                            mySettings.ShowImageGalleryOnPaidContent = Convert.ToBoolean(dr["ShowImageGalleryOnPaidContent"]);
                            mySettings.EnableRelatedArticles = Convert.ToBoolean(dr["EnableRelatedArticles"]);
                            // RelatedArticlesSorting is a free string, while the count just below
                            // is an int that must be non-NULL.
                            mySettings.RelatedArticlesSorting = Convert.ToString(dr["RelatedArticlesSorting"]);
                            mySettings.NumberOfRelatedArticles = Convert.ToInt32(dr["NumberOfRelatedArticles"]);
                            // RSS settings: the URL is a string that may come back empty, and the
                            // counts and character limits are unguarded ints.
                            mySettings.RSSUrl = Convert.ToString(dr["RSSUrl"]);
                            mySettings.InsertImageIntoRSS = Convert.ToBoolean(dr["InsertImageIntoRSS"]);
                            mySettings.RssShowArticleImage = Convert.ToBoolean(dr["RssShowArticleImage"]);
                            mySettings.RSSNumberOfArticles = Convert.ToInt32(dr["RSSNumberOfArticles"]);
                            mySettings.RSSNumberOfCharacters = Convert.ToInt32(dr["RSSNumberOfCharacters"]);
                            mySettings.ShowRSSLink = Convert.ToBoolean(dr["ShowRSSLink"]);
                            mySettings.RSSArticleData = Convert.ToString(dr["RSSArticleData"]);
                            mySettings.SubtitleLimit = Convert.ToInt32(dr["SubtitleLimit"]);
                            mySettings.LimitTitleCharacters = Convert.ToInt32(dr["LimitTitleCharacters"]);
                            mySettings.LimitSummaryCharacters = Convert.ToInt32(dr["LimitSummaryCharacters"]);
                            mySettings.ArticleLimit = Convert.ToInt32(dr["ArticleLimit"]);
                            mySettings.ArticleRating = Convert.ToBoolean(dr["ArticleRating"]);
                            mySettings.ApproveArticles = Convert.ToBoolean(dr["ApproveArticles"]);
                            mySettings.ApproveUpdatedArticles = Convert.ToBoolean(dr["ApproveUpdatedArticles"]);
                            mySettings.UserCanEditOnlyTheirArticles = Convert.ToBoolean(dr["UserCanEditOnlyTheirArticles"]);
                            mySettings.ShowDocumentsWithoutPermissions = Convert.ToBoolean(dr["ShowDocumentsWithoutPermissions"]);
                            mySettings.AuthorsCanEditTheirOwnProfile = Convert.ToBoolean(dr["AuthorsCanEditTheirOwnProfile"]);
                            mySettings.ShowAuthorsProfile = Convert.ToBoolean(dr["ShowAuthorsProfile"]);
                            mySettings.ShowAuthorsGroupProfile = Convert.ToBoolean(dr["ShowAuthorsGroupProfile"]);
                            mySettings.EnableAuthorAliases = Convert.ToBoolean(dr["EnableAuthorAliases"]);
                            mySettings.AuthorsCanEditTheirOwnGroup = Convert.ToBoolean(dr["AuthorsCanEditTheirOwnGroup"]);
                            mySettings.ImportedRSSShowAsLink = Convert.ToBoolean(dr["ImportedRSSShowAsLink"]);
                            mySettings.OpenRSSLinksInNewWindow = Convert.ToBoolean(dr["OpenRSSLinksInNewWindow"]);
                            mySettings.AddLinkToOriginalRSS = Convert.ToBoolean(dr["AddLinkToOriginalRSS"]);
                            mySettings.ResizeUploadImage = Convert.ToBoolean(dr["ResizeUploadImage"]);
                            mySettings.ImageResizeWidth = Convert.ToInt32(dr["ImageResizeWidth"]);
                            mySettings.ImageResizeHeight = Convert.ToInt32(dr["ImageResizeHeight"]);
                            mySettings.GalleryOrderByDesc = Convert.ToBoolean(dr["GalleryOrderByDesc"]);
                            mySettings.IsModuleSearchable = Convert.ToBoolean(dr["IsModuleSearchable"]);
                            // Read under its own lowercase property name; it follows the same
                            // Convert.ToInt32 rules as the other counts.
                            mySettings.numOfArticleHistory = Convert.ToInt32(dr["numOfArticleHistory"]);
                            mySettings.DaylightSavingTime = Convert.ToBoolean(dr["DaylightSavingTime"]);
                            mySettings.CustomRoles = Convert.ToBoolean(dr["CustomRoles"]);
                            // Unlike ArticleListTemplate above, which becomes empty on NULL, the
                            // template group is guarded, so a NULL leaves the property as
                            // constructed.
                            if (dr["ArticleListTemplateGroup"] != DBNull.Value)
                            {
                                mySettings.ArticleListTemplateGroup = dr["ArticleListTemplateGroup"].ToString();
                            }
                            if (dr["ArticleDetailsTemplateGroup"] != DBNull.Value)
                            {
                                mySettings.ArticleDetailsTemplateGroup = dr["ArticleDetailsTemplateGroup"].ToString();
                            }
                            // Convert.ToByte accepts any numeric column type but throws
                            // OverflowException outside 0 to 255. A stored 300 fails the whole
                            // load rather than wrapping around.
                            mySettings.CFUserSelectionType = Convert.ToByte(dr["CFUserSelectionType"]);
                            if (dr["CFSelectedGroup"] != DBNull.Value)
                            {
                                // The guard is required because unboxing DBNull to int? throws.
                                // Even for non-NULL values, (int?) succeeds only when the column
                                // is a SQL int; a smallint or bigint value throws
                                // InvalidCastException.
                                mySettings.CFSelectedGroup = (int?)dr["CFSelectedGroup"];
                            }
                            mySettings.CFEnableGroupSelection = Convert.ToBoolean(dr["CFEnableGroupSelection"]);
                            // The date type code is a byte, read separately from the nullable date
                            // value below; this method does not check that the two agree.
                            mySettings.PublishDateValueType = Convert.ToByte(dr["PublishDateValueType"]);
                            if (dr["PublishDateValue"] != DBNull.Value)
                            {
                                // The value must come back as a DateTime, so the column must be a
                                // date or datetime type. It is stored exactly as returned, with no
                                // time-zone conversion here.
                                mySettings.PublishDateValue = (DateTime?)dr["PublishDateValue"];
                            }
                            mySettings.ExpireDateValueType = Convert.ToByte(dr["ExpireDateValueType"]);
                            // ExpireDateValueToAdd is an unguarded int, so it must hold a number
                            // even when the expire type makes it irrelevant.
                            mySettings.ExpireDateValueToAdd = Convert.ToInt32(dr["ExpireDateValueToAdd"]);
                            if (dr["ExpireDateValue"] != DBNull.Value)
                            {
                                mySettings.ExpireDateValue = (DateTime?)dr["ExpireDateValue"];
                            }
                            if (dr["GoogleAPIKey"] != DBNull.Value)
                            {
                                mySettings.GoogleAPIKey = dr["GoogleAPIKey"].ToString();
                            }
                            mySettings.CategoriesSelectionExpanded = Convert.ToBoolean(dr["CategoriesSelectionExpanded"]);
                            // A double cast: first unbox to byte, which requires a tinyint column,
                            // then convert to the enum. C# accepts any byte in an enum, so a
                            // stored number with no matching member is kept as is rather than
                            // rejected.
                            mySettings.MainNewsPaginationType = (MainNewsPaginationType)(byte)dr["MainNewsPaginationType"];
                            mySettings.EventsAddEditFormDefault = (EventsAddEditFormDefault)(byte)dr["EventsAddEditFormDefault"];
                            mySettings.ShowArticles = Convert.ToBoolean(dr["ShowArticles"]);
                            mySettings.ShowCommentsFromAllPortals = Convert.ToBoolean(dr["ShowCommentsFromAllPortals"]);
                            mySettings.CFShowOnlyFilledItems = Convert.ToBoolean(dr["CFShowOnlyFilledItems"]);
                            mySettings.StripRSSHtml = Convert.ToBoolean(dr["StripRSSHtml"]);
                            mySettings.AutomaticallySetMainArticleImage = Convert.ToBoolean(dr["AutomaticallySetMainArticleImage"]);
                            mySettings.AutomaticallyDisplayGalleryInArticle = Convert.ToBoolean(dr["AutomaticallyDisplayGalleryInArticle"]);
                            // Guarded with Convert.ToInt32, so NULL leaves the property as
                            // constructed, while any numeric column type is accepted.
                            if (dr["GalleryCategoryID"] != DBNull.Value)
                            {
                                mySettings.GalleryCategoryID = Convert.ToInt32(dr["GalleryCategoryID"]);
                            }
                            // Each list and detail template below is guarded separately, so some
                            // can be set while others keep their constructed values.
                            if (dr["ListDocumentsTemplate"] != DBNull.Value)
                            {
                                mySettings.ListDocumentsTemplate = dr["ListDocumentsTemplate"].ToString();
                            }
                            if (dr["ListLinksTemplate"] != DBNull.Value)
                            {
                                mySettings.ListLinksTemplate = dr["ListLinksTemplate"].ToString();
                            }
                            if (dr["ListRelatedArticlesTemplate"] != DBNull.Value)
                            {
                                mySettings.ListRelatedArticlesTemplate = dr["ListRelatedArticlesTemplate"].ToString();
                            }
                            if (dr["DetailsDocumentsTemplate"] != DBNull.Value)
                            {
                                mySettings.DetailsDocumentsTemplate = dr["DetailsDocumentsTemplate"].ToString();
                            }
                            if (dr["DetailsLinksTemplate"] != DBNull.Value)
                            {
                                mySettings.DetailsLinksTemplate = dr["DetailsLinksTemplate"].ToString();
                            }
                            if (dr["DetailsRelatedArticlesTemplate"] != DBNull.Value)
                            {
                                mySettings.DetailsRelatedArticlesTemplate = dr["DetailsRelatedArticlesTemplate"].ToString();
                            }
                            // Same tinyint unboxing as the other enum columns; a column of any
                            // other integer type throws InvalidCastException.
                            mySettings.CropResizeMode = (CropResizeMode)(byte)dr["CropResizeMode"];
                            mySettings.EnableCanonicalLink = Convert.ToBoolean(dr["EnableCanonicalLink"]);
                            // Convert.ToInt16 throws OverflowException for values above 32767 or
                            // below -32768; NULL leaves the property unset.
                            if (dr["RestrictionByDateRange"] != DBNull.Value)
                            {
                                mySettings.RestrictionByDateRange = Convert.ToInt16(dr["RestrictionByDateRange"]);
                            }
                            mySettings.AdminFuturePostsVisible = Convert.ToBoolean(dr["AdminFuturePostsVisible"]);
                            // The mail addresses and names below are strings that become empty on
                            // NULL; they are not parsed or validated here.
                            mySettings.EventPostWhereToOpen = Convert.ToString(dr["EventPostWhereToOpen"]);
                            mySettings.CreatePostLogFile = Convert.ToBoolean(dr["CreatePostLogFile"]);
                            mySettings.DefaultPostFromMail = Convert.ToString(dr["DefaultPostFromMail"]);
                            mySettings.DefaultReplyTo = Convert.ToString(dr["DefaultReplyTo"]);
                            mySettings.DefaultPostFromName = Convert.ToString(dr["DefaultPostFromName"]);
                            // Subjects and templates are read as parallel strings; a subject can
                            // be filled while its matching template stays empty.
                            mySettings.SubjectApprovalNeeded = Convert.ToString(dr["SubjectApprovalNeeded"]);
                            mySettings.SubjectEventRegistration = Convert.ToString(dr["SubjectEventRegistration"]);
                            mySettings.SubjectAwaitingApproval = Convert.ToString(dr["SubjectAwaitingApproval"]);
                            mySettings.SubjectConfirm = Convert.ToString(dr["SubjectConfirm"]);
                            mySettings.SubjectReject = Convert.ToString(dr["SubjectReject"]);
                            mySettings.SubjectVerify = Convert.ToString(dr["SubjectVerify"]);
                            mySettings.SubjectPaymentRequest = Convert.ToString(dr["SubjectPaymentRequest"]);
                            mySettings.TemplateApprovalNeeded = Convert.ToString(dr["TemplateApprovalNeeded"]);
                            mySettings.TemplateEventRegistration = Convert.ToString(dr["TemplateEventRegistration"]);
                            mySettings.TemplateAwaitingApproval = Convert.ToString(dr["TemplateAwaitingApproval"]);
                            mySettings.TemplateConfirm = Convert.ToString(dr["TemplateConfirm"]);
                            mySettings.TemplateReject = Convert.ToString(dr["TemplateReject"]);
                            mySettings.TemplateVerify = Convert.ToString(dr["TemplateVerify"]);
                            mySettings.TemplatePaymentRequest = Convert.ToString(dr["TemplatePaymentRequest"]);
                            mySettings.SendEventRegistrationInfoToArticleAuthor = Convert.ToBoolean(dr["SendEventRegistrationInfoToArticleAuthor"]);
                            mySettings.GetAlreadyIndexedContent = Convert.ToBoolean(dr["GetAlreadyIndexedContent"]);
                            // Guarded custom-field ID; NULL leaves the property as constructed, so
                            // callers can tell that no custom-field ordering is stored only by
                            // that constructed value.
                            if (dr["OrderByCustomFieldID"] != DBNull.Value)
                            {
                                mySettings.OrderByCustomFieldID = Convert.ToInt32(dr["OrderByCustomFieldID"]);
                            }
                            // The && short-circuits, so Convert.ToBoolean never sees DBNull. When
                            // the column is NULL or false, the whole block is skipped, and
                            // PaymentEnabled and every payment property keep their constructed
                            // values instead of being reset.
                            if (dr["EventRegistrationEnablePaypal"] != DBNull.Value && Convert.ToBoolean(dr["EventRegistrationEnablePaypal"]))
                            {
                                // This is the only assignment to PaymentEnabled in the method; it
                                // is never set false here, only left as constructed.
                                mySettings.PaymentEnabled = true;
                                if (dr["PaymentType"] != DBNull.Value) {
                                    // Unlike the unboxing enum casts elsewhere, Convert.ToByte
                                    // accepts any numeric column type, though it still throws for
                                    // values above 255.
                                    mySettings.PaymentType = (PaymentType)Convert.ToByte(dr["PaymentType"]);
                                }
                                // Depends on the assignment just above: when PaymentType was NULL,
                                // the comparison uses the constructed value. A stored non-PayPal
                                // type leaves PayPalKey as constructed even if the key column
                                // holds text.
                                if (mySettings.PaymentType == PaymentType.PayPal && dr["EventRegistrationPaypalKey"] != DBNull.Value) {
                                  mySettings.PayPalKey = dr["EventRegistrationPaypalKey"].ToString();
                                }
                                // Sandbox mode is guarded, so a NULL keeps the constructed flag
                                // instead of forcing false.
                                if (dr["PayPalSandBoxMode"] != DBNull.Value) {
                                  mySettings.PayPalSandBoxMode = Convert.ToBoolean(dr["PayPalSandBoxMode"]);
                                }
                                // The store and home location strings are each guarded
                                // individually, so any mix of them can be absent.
                                if (dr["StoreRegion"] != DBNull.Value)
                                {
                                  mySettings.StoreRegion = dr["StoreRegion"].ToString();
                                }
                                if (dr["StoreCountry"] != DBNull.Value)
                                {
                                  mySettings.StoreCountry = dr["StoreCountry"].ToString();
                                }
                                if (dr["PaymentCurrency"] != DBNull.Value)
                                {
                                  mySettings.PaymentCurrency = dr["PaymentCurrency"].ToString();
                                }
                                // Same Convert.ToByte-then-enum conversion as PaymentType; an
                                // undefined number is stored without complaint.
                                if (dr["PaymentTaxType"] != DBNull.Value)
                                {
                                  mySettings.PaymentTaxType = (PaymentTaxType)Convert.ToByte(dr["PaymentTaxType"]);
                                }
                                if (dr["HomeCountry"] != DBNull.Value)
                                {
                                  mySettings.HomeCountry = dr["HomeCountry"].ToString();
                                }
                                if (dr["HomeState"] != DBNull.Value)
                                {
                                  mySettings.HomeState = dr["HomeState"].ToString();
                                }
                                if (dr["TaxValue"] != DBNull.Value) {
                                  // InvariantCulture matters only if the column comes back as
                                  // text: "7.5" then parses to 7.5 whatever the current thread's
                                  // culture is. For a numeric column the decimal is converted
                                  // directly and the culture has no effect.
                                  mySettings.TaxValue = Convert.ToDecimal(dr["TaxValue"], CultureInfo.InvariantCulture);
                                }
                            }
                            // Unconditional reads resume here and run whether or not payment was
                            // enabled above.
                            mySettings.FilterByCustomFields = Convert.ToBoolean(dr["FilterByCustomFields"]);
                            // Tinyint unboxing into the enum, as before; no check is made that the
                            // value is a defined member.
                            mySettings.FilterRelatedArticlesBy = (FilterRelatedArticlesBy)(byte)dr["FilterRelatedArticlesBy"];
                            mySettings.CategoryInArticleLink = Convert.ToBoolean(dr["CategoryInArticleLink"]);
                            if (dr["CCEmailsForAuthors"] != DBNull.Value)
                            {
                                mySettings.CCEmailsForAuthors = dr["CCEmailsForAuthors"].ToString();
                            }
                            // Both flags use Convert.ToBoolean, so NULL fails the load instead of
                            // defaulting to false.
                            mySettings.ReplaceDNNTokens = Convert.ToBoolean(dr["ReplaceDNNTokens"]);
                            mySettings.ContactEmailByArticle = Convert.ToBoolean(dr["ContactEmailByArticle"]);
                            // Unboxed from byte before the enum cast, so the column must be
                            // tinyint and non-NULL.
                            mySettings.TextEditorType = (TextEditorType)(byte)dr["TextEditorType"];
                            // The two limits are read as independent ints; zero or negative values
                            // are not treated specially here.
                            mySettings.TextEditorMaxChar = Convert.ToInt32(dr["TextEditorMaxChar"]);
                            mySettings.TextEditorArticleMaxChar = Convert.ToInt32(dr["TextEditorArticleMaxChar"]);
                            mySettings.DisplayMainArticleImageInGallery = Convert.ToBoolean(dr["DisplayMainArticleImageInGallery"]);
                            mySettings.ControlBarInArticleList = Convert.ToBoolean(dr["ControlBarInArticleList"]);
                            mySettings.ControlBarInArticleDetails = Convert.ToBoolean(dr["ControlBarInArticleDetails"]);
                            mySettings.ListCommentsTemplate = Convert.ToString(dr["ListCommentsTemplate"]);
                            mySettings.OpenArticleLinkInListMode = Convert.ToBoolean(dr["OpenArticleLinkInListMode"]);
                            mySettings.OverrideOnlyFiltersPassedByQueryString = Convert.ToBoolean(dr["OverrideOnlyFiltersPassedByQueryString"]);
                            // The Visible and Required flags are read independently, and nothing
                            // here forces Required to imply Visible.
                            mySettings.ContactFormCompanyVisible = Convert.ToBoolean(dr["ContactFormCompanyVisible"]);
                            mySettings.ContactFormCompanyRequired = Convert.ToBoolean(dr["ContactFormCompanyRequired"]);
                            mySettings.ContactFormStreetVisible = Convert.ToBoolean(dr["ContactFormStreetVisible"]);
                            mySettings.ContactFormStreetRequired = Convert.ToBoolean(dr["ContactFormStreetRequired"]);
                            mySettings.ContactFormCityVisible = Convert.ToBoolean(dr["ContactFormCityVisible"]);
                            mySettings.ContactFormCityRequired = Convert.ToBoolean(dr["ContactFormCityRequired"]);
                            mySettings.ContactFormRegionVisible = Convert.ToBoolean(dr["ContactFormRegionVisible"]);
                            mySettings.ContactFormRegionRequired = Convert.ToBoolean(dr["ContactFormRegionRequired"]);
                            mySettings.ContactFormCountryVisible = Convert.ToBoolean(dr["ContactFormCountryVisible"]);
                            mySettings.ContactFormCountryRequired = Convert.ToBoolean(dr["ContactFormCountryRequired"]);
                            mySettings.ContactFormPostalCodeVisible = Convert.ToBoolean(dr["ContactFormPostalCodeVisible"]);
                            mySettings.ContactFormPostalCodeRequired = Convert.ToBoolean(dr["ContactFormPostalCodeRequired"]);
                            mySettings.ContactFormTelephoneVisible = Convert.ToBoolean(dr["ContactFormTelephoneVisible"]);
                            mySettings.ContactFormTelephoneRequired = Convert.ToBoolean(dr["ContactFormTelephoneRequired"]);
                            mySettings.ContactFormMobileVisible = Convert.ToBoolean(dr["ContactFormMobileVisible"]);
                            mySettings.ContactFormMobileRequired = Convert.ToBoolean(dr["ContactFormMobileRequired"]);
                            mySettings.ContactFormWebsiteVisible = Convert.ToBoolean(dr["ContactFormWebsiteVisible"]);
                            mySettings.ContactFormWebsiteRequired = Convert.ToBoolean(dr["ContactFormWebsiteRequired"]);
                            mySettings.ContactFormAddArticleUrl = Convert.ToBoolean(dr["ContactFormAddArticleUrl"]);
                            // Permission-query flags; like the other Convert.ToBoolean reads, they
                            // must be non-NULL.
                            mySettings.QueryPermissionsPerArticles = Convert.ToBoolean(dr["QueryPermissionsPerArticles"]);
                            mySettings.QueryModulePermissions = Convert.ToBoolean(dr["QueryModulePermissions"]);
                            // Guarded text credentials; a NULL leaves the property as constructed,
                            // and a non-text column throws on the (string) cast.
                            if (dr["LinkedInClientID"] != DBNull.Value)
                            {
                                mySettings.LinkedInClientID = (string)dr["LinkedInClientID"];
                            }
                            if (dr["LinkedInClientSecret"] != DBNull.Value)
                            {
                                mySettings.LinkedInClientSecret = (string)dr["LinkedInClientSecret"];
                            }
                            // Direct (bool) unboxing again: it needs a non-NULL bit column, unlike
                            // the Convert.ToBoolean reads around it.
                            mySettings.EnableLinkedIn = (bool)dr["EnableLinkedIn"];
                            if (dr["LinkedInAccessToken"] != DBNull.Value)
                            {
                                mySettings.LinkedInAccessToken = (string)dr["LinkedInAccessToken"];
                            }
                            if (dr["LinkedInPostToID"] != DBNull.Value)
                            {
                                mySettings.LinkedInPostToID = (string)dr["LinkedInPostToID"];
                            }
                            // Same Convert.ToInt32 rules as the other ModuleToOpen IDs.
                            mySettings.ModuleToOpenLinkedInDetails = Convert.ToInt32(dr["ModuleToOpenLinkedInDetails"]);
                            mySettings.UseAdminNoSkinUrl = Convert.ToBoolean(dr["UseAdminNoSkinUrl"]);
                            // Both keys are guarded separately, so one can be present while the
                            // other stays as constructed.
                            if (dr["GoogleRecaptchaSiteKey"] != DBNull.Value)
                            {
                                mySettings.GoogleRecaptchaSiteKey = (string)dr["GoogleRecaptchaSiteKey"];
                            }
                            if (dr["GoogleRecaptchaSecretKey"] != DBNull.Value)
                            {
                                mySettings.GoogleRecaptchaSecretKey = (string)dr["GoogleRecaptchaSecretKey"];
                            }
                            mySettings.ContactFormEnableCaptcha = Convert.ToBoolean(dr["ContactFormEnableCaptcha"]);
                            mySettings.FilterByArticlesOpenArticleDetails = Convert.ToBoolean(dr["FilterByArticlesOpenArticleDetails"]);
                            mySettings.EventRegistrationEnableCaptcha = Convert.ToBoolean(dr["EventRegistrationEnableCaptcha"]);
                            mySettings.DoubleOptInUserVerification = Convert.ToBoolean(dr["DoubleOptInUserVerification"]);
                            // Subject and template strings become empty on NULL.
                            mySettings.SubjectUnregisterNotification = Convert.ToString(dr["SubjectUnregisterNotification"]);
                            mySettings.TemplateUnregisterNotification = Convert.ToString(dr["TemplateUnregisterNotification"]);
                            mySettings.AddCanonicalToOriginalRSSLink = Convert.ToBoolean(dr["AddCanonicalToOriginalRSSLink"]);
                            // Guarded with a (string) cast; a NULL folder keeps the constructed
                            // value rather than becoming empty.
                            if (dr["CustomResxFolder"] != DBNull.Value)
                            {
                                mySettings.CustomResxFolder = (string)dr["CustomResxFolder"];
                            }
                            if (dr["AddThisProfileId"] != DBNull.Value)
                            {
                                mySettings.AddThisProfileId = (string)dr["AddThisProfileId"];
                            }
                            // The notification subjects, templates and sender fields below follow
                            // the empty-on-NULL string rule.
                            mySettings.NotificationsLinkWhereToOpen = Convert.ToString(dr["NotificationsLinkWhereToOpen"]);
                            mySettings.NotificationSubjectNewArticle = Convert.ToString(dr["NotificationSubjectNewArticle"]);
                            mySettings.NotificationSubjectNewEvent = Convert.ToString(dr["NotificationSubjectNewEvent"]);
                            mySettings.NotificationSubjectEditArticle = Convert.ToString(dr["NotificationSubjectEditArticle"]);
                            mySettings.NotificationSubjectRequestForApproveArticle = Convert.ToString(dr["NotificationSubjectRequestForApproveArticle"]);
                            mySettings.NotificationSubjectNewComment = Convert.ToString(dr["NotificationSubjectNewComment"]);
                            mySettings.NotificationSubjectRequestForApproveComment = Convert.ToString(dr["NotificationSubjectRequestForApproveComment"]);
                            mySettings.NotificationTemplateNewArticle = Convert.ToString(dr["NotificationTemplateNewArticle"]);
                            mySettings.NotificationTemplateNewEvent = Convert.ToString(dr["NotificationTemplateNewEvent"]);
                            mySettings.NotificationTemplateEditArticle = Convert.ToString(dr["NotificationTemplateEditArticle"]);
                            mySettings.NotificationTemplateRequestForApproveArticle = Convert.ToString(dr["NotificationTemplateRequestForApproveArticle"]);
                            mySettings.NotificationTemplateNewComment = Convert.ToString(dr["NotificationTemplateNewComment"]);
                            mySettings.NotificationTemplateRequestForApproveComment = Convert.ToString(dr["NotificationTemplateRequestForApproveComment"]);
                            mySettings.NotificationDefaultFromMail = Convert.ToString(dr["NotificationDefaultFromMail"]);
                            mySettings.NotificationDefaultReplyTo = Convert.ToString(dr["NotificationDefaultReplyTo"]);
                            mySettings.NotificationDefaultFromName = Convert.ToString(dr["NotificationDefaultFromName"]);
                            // Tinyint unboxing into NotificationProvider; undefined numbers are
                            // kept as is.
                            mySettings.NotificationProvider = (NotificationProvider)(byte)dr["NotificationProvider"];
                            mySettings.AddFacebookInstantArticleInRss = Convert.ToBoolean(dr["AddFacebookInstantArticleInRss"]);
                            mySettings.CreateAMPArticles = Convert.ToBoolean(dr["CreateAMPArticles"]);
                            // The (int?) unbox after the DBNull check needs a SQL int column, the
                            // same as CFSelectedGroup above.
                            if (dr["CanonicalLinksNewsTabId"] != DBNull.Value)
                            {
                                mySettings.CanonicalLinksNewsTabId = (int?)dr["CanonicalLinksNewsTabId"];
                            }
                            if (dr["CanonicalLinksNewsModuleId"] != DBNull.Value)
                            {
                                mySettings.CanonicalLinksNewsModuleId = (int?)dr["CanonicalLinksNewsModuleId"];
                            }
                            // Guarded with Convert.ToString, so NULL leaves the property as
                            // constructed, whereas unguarded Convert.ToString would have stored an
                            // empty string.
                            if (dr["AMPArticleTheme"] != DBNull.Value)
                            {
                                mySettings.AMPArticleTheme = Convert.ToString(dr["AMPArticleTheme"]);
                            }
                            if (dr["AMPArticleTemplate"] != DBNull.Value)
                            {
                                mySettings.AMPArticleTemplate = Convert.ToString(dr["AMPArticleTemplate"]);
                            }
                            // The flags and their template-selection switches are read
                            // independently; no combination is rejected here.
                            mySettings.EnableOpenGraph = Convert.ToBoolean(dr["EnableOpenGraph"]);
                            mySettings.EnableTwitterCards = Convert.ToBoolean(dr["EnableTwitterCards"]);
                            mySettings.EnableStructuredData = Convert.ToBoolean(dr["EnableStructuredData"]);
                            mySettings.EnableOpenGraphTemplateSelection = Convert.ToBoolean(dr["EnableOpenGraphTemplateSelection"]);
                            mySettings.EnableTwitterCardsTemplateSelection = Convert.ToBoolean(dr["EnableTwitterCardsTemplateSelection"]);
                            mySettings.EnableStructuredDataTemplateSelection = Convert.ToBoolean(dr["EnableStructuredDataTemplateSelection"]);
                            // The three metadata templates are guarded one by one, so each can
                            // stay as constructed on its own.
                            if (dr["TwitterCardsTemplate"] != DBNull.Value)
                            {
                                mySettings.TwitterCardsTemplate = Convert.ToString(dr["TwitterCardsTemplate"]);
                            }
                            if (dr["OpenGraphTemplate"] != DBNull.Value)
                            {
                                mySettings.OpenGraphTemplate = Convert.ToString(dr["OpenGraphTemplate"]);
                            }
                            if (dr["StructuredDataTemplate"] != DBNull.Value)
                            {
                                mySettings.StructuredDataTemplate = Convert.ToString(dr["StructuredDataTemplate"]);
                            }
                            // Agreement and cookie flags: unguarded Convert.ToBoolean, non-NULL
                            // required.
                            mySettings.ContactFormTermsAndConditionsAgreement = Convert.ToBoolean(dr["ContactFormTermsAndConditionsAgreement"]);
                            mySettings.ContactFormEmailUseAgreement = Convert.ToBoolean(dr["ContactFormEmailUseAgreement"]);
                            mySettings.EventRegistrationTermsAndConditionsAgreement = Convert.ToBoolean(dr["EventRegistrationTermsAndConditionsAgreement"]);
                            mySettings.EventRegistrationEmailUseAgreement = Convert.ToBoolean(dr["EventRegistrationEmailUseAgreement"]);
                            mySettings.DisableApplicationCookies = Convert.ToBoolean(dr["DisableApplicationCookies"]);
                            mySettings.DisableSocialMediaBoxSharingButtons = Convert.ToBoolean(dr["DisableSocialMediaBoxSharingButtons"]);
                            // Both redirect flags are read as stored, even if both are true; this
                            // method does not choose between them.
                            mySettings.RedirectArticlesTo404 = Convert.ToBoolean(dr["RedirectArticlesTo404"]);
                            mySettings.RedirectArticlesToDNNErrorPage = Convert.ToBoolean(dr["RedirectArticlesToDNNErrorPage"]);
                            mySettings.ShowCommentsGDPRComplianceAgreement = Convert.ToBoolean(dr["ShowCommentsGDPRComplianceAgreement"]);
                            mySettings.AuthorProfileUseHtmlEditor = Convert.ToBoolean(dr["AuthorProfileUseHtmlEditor"]);
                            mySettings.EnableArticleVoting = Convert.ToBoolean(dr["EnableArticleVoting"]);
                            mySettings.ReplaceDNNSharpMyTokens = Convert.ToBoolean(dr["ReplaceDNNSharpMyTokens"]);
                            // Plain (int) unboxing needs a non-NULL SQL int column. A bigint, a
                            // smallint or NULL throws InvalidCastException, because no widening
                            // happens as it does with Convert.ToInt32.
                            mySettings.WorkflowId = (int)dr["WorkflowId"];
                            mySettings.PreventArticleDeletion = Convert.ToBoolean(dr["PreventArticleDeletion"]);
                            mySettings.ContactFormAddArticleTitleToSubject = Convert.ToBoolean(dr["ContactFormAddArticleTitleToSubject"]);
                            mySettings.IncludePageNumberInPageTitle = Convert.ToBoolean(dr["IncludePageNumberInPageTitle"]);
                            // Unboxed as int, not byte, so this column must be int-typed while the
                            // other enum columns must be tinyint. Changing a column's SQL type
                            // means changing the matching cast here.
                            mySettings.DirectPublishDefaultState = (DirectPublishState)(int)dr["DirectPublishDefaultState"];
                            mySettings.EnableWebpImages = Convert.ToBoolean(dr["EnableWebpImages"]);
                            // The WebP quality is copied unclamped, just like the JPEG quality
                            // above.
                            mySettings.WebpImageQuality = Convert.ToInt32(dr["WebpImageQuality"]);
                            mySettings.UseANDOperatorByCategory = Convert.ToBoolean(dr["UseANDOperatorByCategory"]);
                            mySettings.RedirectToAnotherInstance = Convert.ToBoolean(dr["RedirectToAnotherInstance"]);
                            // The sort order is kept as a plain int, not an enum, so any stored
                            // number is accepted.
                            mySettings.CommentsSortingOrder = Convert.ToInt32(dr["CommentsSortingOrder"]);
                            mySettings.SimpleForumModuleIdToOpenTopic = Convert.ToInt32(dr["SimpleForumModuleIdToOpenTopic"]);
                            mySettings.SimpleForumTabIdToOpenTopic = Convert.ToInt32(dr["SimpleForumTabIdToOpenTopic"]);
                            // The default forum category is guarded; the forum tab and module IDs
                            // just above are not and must be non-NULL.
                            if (dr["SimpleForumDefaultCategory"] != DBNull.Value)
                            {
                                mySettings.SimpleForumDefaultCategory = Convert.ToInt32(dr["SimpleForumDefaultCategory"]);
                            }
                            mySettings.SimpleForumAllCategoriesDefault = Convert.ToBoolean(dr["SimpleForumAllCategoriesDefault"]);
                            // This is the final mapped column; adding a setting means adding its
                            // column to the table, or the name lookup throws.
                            mySettings.CommentsPageSize = Convert.ToInt32(dr["CommentsPageSize"]);
                        }
                    }
                }
                finally
                {
                    // Runs after the reader's using block has already closed the reader, whether
                    // or not an exception occurred, so the command is released before the
                    // connection's using block closes the connection.
                    if (command != null)
                        command.Dispose();
                }
            }
            // Null when no row existed. If anything above throws, control never reaches this
            // return.
            return mySettings;
        }
    }
}
