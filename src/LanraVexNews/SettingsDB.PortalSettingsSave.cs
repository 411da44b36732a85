/*
 * Saves one portal's news settings to a single table row keyed by PortalID. The method builds a
 * T-SQL batch that inserts the row only when no row for that portal exists. It binds every setting
 * from the NewsPortalSettings object as a typed SqlParameter. When the caller asks, it appends an
 * ELSE branch that overwrites the existing row instead. The UPDATE's SET list is not written by
 * hand: BuildUpdateSetList derives it from the parameters already on the command. So the INSERT
 * column list, the VALUES list and the parameter collection must stay in step, and every parameter
 * must be added before the UPDATE text is built.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace EvriRen.Modules.LanraVexNews
{
    public static partial class SettingsDB
    {
        /// <summary>
        /// Inserts a settings row for nps.PortalID when that portal has none yet. If a row
        /// already exists, it is updated when IfExistsUpdate is true and left as it is otherwise. Every
        /// column in the INSERT must have a matching parameter added below, or execution fails.
        /// </summary>
        public static void InsertUpdateNewsPortalSettings(SettingsController.NewsPortalSettings nps, bool IfExistsUpdate)
        {
            // The owner-and-qualifier text is pasted as it stands in front of the table name in
            // the IF NOT EXISTS probe, the INSERT and the optional UPDATE. It is fetched once and
            // reused, so all three statements address the same table.
            string OwnerAndQualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();

            // The using block disposes the connection when the method leaves, normally or by an
            // exception. Nothing here calls Open, and ExecuteNonQuery needs an open connection, so
            // the connection manager must return one that is already open.
            using (SqlConnection myConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                // The batch starts as one IF NOT EXISTS ... BEGIN INSERT ... END block; the ELSE
                // branch for updating is added to CommandText further down, once the parameters
                // exist. The INSERT column list and the VALUES list match by position, not by
                // name. Adding, removing or reordering a setting therefore means editing both
                // lists at the same place and adding its parameter below. A count mismatch makes
                // SQL Server reject the statement, while two swapped entries of compatible types
                // store values in the wrong columns.
                SqlCommand myCommand = new SqlCommand(
                    "IF NOT EXISTS (SELECT PortalID FROM " + OwnerAndQualifier + @"easydnnnews_setting" + Environment.NewLine +
                                  "WHERE PortalID = @PortalID)" + Environment.NewLine +
                    "BEGIN" + Environment.NewLine +

                    "INSERT INTO " + OwnerAndQualifier + @"easydnnnews_setting" + Environment.NewLine +
                    "(" + Environment.NewLine +
                    "  PortalID, " + Environment.NewLine +
                    "  ArticleApproveConfirm, " + Environment.NewLine +
                    "  CommentApproveConfirm, " + Environment.NewLine +
                    "  ArticleAuthorCommentApproveConfirm, " + Environment.NewLine +
                    "  TwitterConsumerKey, " + Environment.NewLine +
                    "  TwitterConsumerSecret, " + Environment.NewLine +
                    "  FacebookAppID, " + Environment.NewLine +
                    "  FacebookAppSecret, " + Environment.NewLine +
                    "  EnableTwitter, " + Environment.NewLine +
                    "  TwitterAccessToken, " + Environment.NewLine +
                    "  TwitterAccessSecret, " + Environment.NewLine +
                    "  EnableFacebook, " + Environment.NewLine +
                    "  FacebookAccessToken, " + Environment.NewLine +
                    "  FacebookPostToIDAndToken, " + Environment.NewLine +
                    "  EnableJournal, " + Environment.NewLine +
                    "  EnableJournalComment, " + Environment.NewLine +
                    "  PostSubtitleToJournal, " + Environment.NewLine +
                    "  PostSummaryToJournal, " + Environment.NewLine +
                    "  PostTitleToJournal, " + Environment.NewLine +
                    "  PostImageToJournal, " + Environment.NewLine +
                    "  ModuleToOpenUserActivity, " + Environment.NewLine +
                    "  ModuleToOpenGroupActivity, " + Environment.NewLine +
                    "  IsSocialInstance, " + Environment.NewLine +
                    "  PageTitleTemplate, " + Environment.NewLine +
                    "  ModuleToOpenTwitterDetails, " + Environment.NewLine +
                    "  ModuleToOpenFacebookDetails, " + Environment.NewLine +
                    "  TitleItemSeparator, " + Environment.NewLine +
                    "  MapsUserLocationRequest, " + Environment.NewLine +
                    "  ArticleDisplayControl, " + Environment.NewLine +
                    "  NumberOfPosts, " + Environment.NewLine +
                    "  DisplayAsTable, " + Environment.NewLine +
                    "  PostColumns, " + Environment.NewLine +
                    "  ColumnWidth, " + Environment.NewLine +
                    "  TotalNumberOfPosts, " + Environment.NewLine +
                    "  NumberOfPagerLinks, " + Environment.NewLine +
                    "  OpenInTab, " + Environment.NewLine +
                    "  ShowPaging, " + Environment.NewLine +
                    "  AllowComments, " + Environment.NewLine +
                    "  ShowWrittenComments, " + Environment.NewLine +
                    "  AllowArticleComments, " + Environment.NewLine +
                    "  ShowCommentsRating, " + Environment.NewLine +
                    "  ShowThreadedComments, " + Environment.NewLine +
                    "  ApproveComments, " + Environment.NewLine +
                    "  EnableCAPTCHA, " + Environment.NewLine +
                    "  CommentsSource, " + Environment.NewLine +
                    "  FacebookID, " + Environment.NewLine +
                    "  FacebookNumOfComments, " + Environment.NewLine +
                    "  FacebookColorScheme, " + Environment.NewLine +
                    "  FacebookUserID, " + Environment.NewLine +
                    "  DisqusID, " + Environment.NewLine +
                    "  DisqusOnline, " + Environment.NewLine +
                    "  CommentsAvatarProvider, " + Environment.NewLine +
                    "  FeaturedArticles, " + Environment.NewLine +
                    "  FeaturedOnTop, " + Environment.NewLine +
                    "  ShowAllCategories, " + Environment.NewLine +
                    "  AutoAddChildCategories, " + Environment.NewLine +
                    "  ShowAllAuthors, " + Environment.NewLine +
                    "  ShowOnlyEvents, " + Environment.NewLine +
                    "  PastEventsLimitDays, " + Environment.NewLine +
                    "  PastEventsLimit, " + Environment.NewLine +
                    "  ModuleBoundToCategory, " + Environment.NewLine +
                    "  FilterByTags, " + Environment.NewLine +
                    "  FilterByArticleID, " + Environment.NewLine +
                    "  ShrinkThumb, " + Environment.NewLine +
                    "  ShrinkMain, " + Environment.NewLine +
                    "  ThumbImageWidth, " + Environment.NewLine +
                    "  ThumbImageHeight, " + Environment.NewLine +
                    "  MainImageWidth, " + Environment.NewLine +
                    "  MainImageHeight, " + Environment.NewLine +
                    "  ArticleImageJpegQuality, " + Environment.NewLine +
                    "  TokenLightBox, " + Environment.NewLine +
                    "  TokenTitle, " + Environment.NewLine +
                    "  TokenDescription, " + Environment.NewLine +
                    "  EnableGalleryIntegration, " + Environment.NewLine +
                    "  UseGalleryDefault, " + Environment.NewLine +
                    "  GalleryPosition, " + Environment.NewLine +
                    "  GalleryDisplayData, " + Environment.NewLine +
                    "  OrderPosts, " + Environment.NewLine +
                    "  OrderPostsType, " + Environment.NewLine +
                    "  ArticleDetailsTemplate, " + Environment.NewLine +
                    "  ArticleListTemplate, " + Environment.NewLine +
                    "  TemplatesFolder, " + Environment.NewLine +
                    "  ArticleListTheme, " + Environment.NewLine +
                    "  TemplatesFolderDetails, " + Environment.NewLine +
                    "  ArticleDetailsTheme, " + Environment.NewLine +
                    "  ArticleCommentsTemplate, " + Environment.NewLine +
                    "  ArticleDetailsDisplayStyle, " + Environment.NewLine +
                    "  CommentsTheme, " + Environment.NewLine +
                    "  EnableThemeChange, " + Environment.NewLine +
                    "  ShowInAllModules, " + Environment.NewLine +
                    "  StaringArticle, " + Environment.NewLine +
                    "  OpenLinksInPage, " + Environment.NewLine +
                    "  PassCategoryID, " + Environment.NewLine +
                    "  OpenCategoryFirstArticle, " + Environment.NewLine +
                    "  OpenFirstArticleByDate, " + Environment.NewLine +
                    "  OpenCategoryArticleIfThereIsOnlyOne, " + Environment.NewLine +
                    "  OpenArticleByDateIfThereIsOnlyOne, " + Environment.NewLine +
                    "  OpenFirstArticle, " + Environment.NewLine +
                    "  EnablePaidContent, " + Environment.NewLine +
                    "  ShowCommentsOnPaidContent, " + Environment.NewLine +
                    "  ShowImageGalleryOnPaidContent, " + Environment.NewLine +
                    "  RelatedArticlesSorting, " + Environment.NewLine +
                    "  NumberOfRelatedArticles, " + Environment.NewLine +
                    "  RSSUrl, " + Environment.NewLine +
                    "  InsertImageIntoRSS, " + Environment.NewLine +
                    "  RssShowArticleImage, " + Environment.NewLine +
                    "  RSSNumberOfArticles, " + Environment.NewLine +
                    "  RSSNumberOfCharacters, " + Environment.NewLine +
                    "  ShowRSSLink, " + Environment.NewLine +
                    "  RSSArticleData, " + Environment.NewLine +
                    "  SubtitleLimit, " + Environment.NewLine +
                    "  LimitTitleCharacters, " + Environment.NewLine +
                    "  LimitSummaryCharacters, " + Environment.NewLine +
                    "  ArticleLimit, " + Environment.NewLine +
                    "  ArticleRating, " + Environment.NewLine +
                    "  UserCanEditOnlyTheirArticles, " + Environment.NewLine +
                    "  ShowDocumentsWithoutPermissions, " + Environment.NewLine +
                    "  AuthorsCanEditTheirOwnProfile, " + Environment.NewLine +
                    "  ShowAuthorsProfile, " + Environment.NewLine +
                    "  ShowAuthorsGroupProfile, " + Environment.NewLine +
                    "  EnableAuthorAliases, " + Environment.NewLine +
                    "  AuthorsCanEditTheirOwnGroup, " + Environment.NewLine +
                    "  ImportedRSSShowAsLink, " + Environment.NewLine +
                    "  OpenRSSLinksInNewWindow, " + Environment.NewLine +
                    "  AddLinkToOriginalRSS, " + Environment.NewLine +
                    "  ResizeUploadImage, " + Environment.NewLine +
                    "  ImageResizeWidth, " + Environment.NewLine +
                    "  ImageResizeHeight, " + Environment.NewLine +
                    "  GalleryOrderByDesc, " + Environment.NewLine +
                    "  EnableRelatedArticles, " + Environment.NewLine +
                    "  ApproveArticles, " + Environment.NewLine +
                    "  IsModuleSearchable, " + Environment.NewLine +
                    "  numOfArticleHistory, " + Environment.NewLine +
                    "  TokenResizeCrop, " + Environment.NewLine +
                    "  TokenCSSClass, " + Environment.NewLine +
                    "  TokenWidth, " + Environment.NewLine +
                    "  TokenHeight, " + Environment.NewLine +
                    "  ApproveUpdatedArticles, " + Environment.NewLine +
                    "  UserCanSeeOnlyTheirGalleries, " + Environment.NewLine +
                    "  UserCanSeeOnlyTheirImages, " + Environment.NewLine +
                    "  HideUnlocalizedItems, " + Environment.NewLine +
                    "  DynamicModuleConatinerTitle, " + Environment.NewLine +
                    "  UserIDInLink, " + Environment.NewLine +
                    "  DaylightSavingTime, " + Environment.NewLine +
                    "  ArticleListDisplayStyle, " + Environment.NewLine +
                    "  CustomRoles, " + Environment.NewLine +
                    "  ArticleListTemplateGroup, " + Environment.NewLine +
                    "  ArticleDetailsTemplateGroup, " + Environment.NewLine +
                    "  CFUserSelectionType, " + Environment.NewLine +
                    "  CFSelectedGroup, " + Environment.NewLine +
                    "  CFEnableGroupSelection, " + Environment.NewLine +
                    "  PublishDateValueType, " + Environment.NewLine +
                    "  PublishDateValue, " + Environment.NewLine +
                    "  ExpireDateValueType, " + Environment.NewLine +
                    "  ExpireDateValueToAdd, " + Environment.NewLine +
                    "  ExpireDateValue, " +
                    "  GoogleAPIKey, " + Environment.NewLine +
                    "  CategoriesSelectionExpanded, " + Environment.NewLine +
                    "  MainNewsPaginationType, " + Environment.NewLine +
                    "  EventsAddEditFormDefault, " + Environment.NewLine +
                    "  ShowArticles ," + Environment.NewLine +
                    "  ShowCommentsFromAllPortals," + Environment.NewLine +
                    "  CFShowOnlyFilledItems," + Environment.NewLine +
                    "  StripRSSHtml," + Environment.NewLine +
                    "  AutomaticallySetMainArticleImage," + Environment.NewLine +
                    "  AutomaticallyDisplayGalleryInArticle," + Environment.NewLine +
                    "  GalleryCategoryID," + Environment.NewLine +
                    "  ListDocumentsTemplate," + Environment.NewLine +
                    "  ListLinksTemplate," + Environment.NewLine +
                    "  ListRelatedArticlesTemplate," + Environment.NewLine +
                    "  DetailsDocumentsTemplate," + Environment.NewLine +
                    "  DetailsLinksTemplate," + Environment.NewLine +
                    "  DetailsRelatedArticlesTemplate," + Environment.NewLine +
                    "  CropResizeMode, " + Environment.NewLine +
                    "  EnableCanonicalLink," + Environment.NewLine +
                    "  RestrictionByDateRange," + Environment.NewLine +
                    "  AdminFuturePostsVisible, " + Environment.NewLine +
                    "  EventPostWhereToOpen, " + Environment.NewLine +
                    "  CreatePostLogFile, " + Environment.NewLine +
                    "  DefaultPostFromMail, " + Environment.NewLine +
                    "  DefaultReplyTo, " + Environment.NewLine +
                    "  DefaultPostFromName, " + Environment.NewLine +
                    "  SubjectApprovalNeeded, " + Environment.NewLine +
                    "  SubjectEventRegistration, " + Environment.NewLine +
                    "  SubjectAwaitingApproval, " + Environment.NewLine +
                    "  SubjectConfirm, " + Environment.NewLine +
                    "  SubjectReject, " + Environment.NewLine +
                    "  SubjectVerify, " + Environment.NewLine +
                    "  SubjectPaymentRequest, " + Environment.NewLine +
                    "  TemplateApprovalNeeded, " + Environment.NewLine +
                    "  TemplateEventRegistration, " + Environment.NewLine +
                    "  TemplateAwaitingApproval, " + Environment.NewLine +
                    "  TemplateConfirm, " + Environment.NewLine +
                    "  TemplateReject, " + Environment.NewLine +
                    "  TemplateVerify, " + Environment.NewLine +
                    "  TemplatePaymentRequest, " + Environment.NewLine +
                    "  OrderByCustomFieldID, " + Environment.NewLine +
                    "  SendEventRegistrationInfoToArticleAuthor," + Environment.NewLine +

                     "  GetAlreadyIndexedContent," + Environment.NewLine +

                    "  PaymentEnabled, " + Environment.NewLine +
                    "  PaymentType, " + Environment.NewLine +
                    "  PayPalKey, " + Environment.NewLine +
                    "  PayPalSandboxMode, " + Environment.NewLine +
                    "  StoreRegion, " + Environment.NewLine +
                    "  StoreCountry, " + Environment.NewLine +
                    "  PaymentCurrency, " + Environment.NewLine +
                    "  PaymentTaxType, " + Environment.NewLine +
                    "  HomeCountry, " + Environment.NewLine +
                    "  HomeState, " + Environment.NewLine +
                    "  TaxValue, " + Environment.NewLine +

                    "  FilterByCustomFields, " + Environment.NewLine +
                    "  FilterRelatedArticlesBy, " + Environment.NewLine +
                    "  CategoryInArticleLink, " + Environment.NewLine +
                    "  CCEmailsForAuthors, " + Environment.NewLine +
                    "  ReplaceDNNTokens, " + Environment.NewLine +
                    "  ContactEmailByArticle, " + Environment.NewLine +
                    "  TextEditorType, " + Environment.NewLine +
                    "  TextEditorMaxChar, " + Environment.NewLine +
                    "  TextEditorArticleMaxChar, " + Environment.NewLine +
                    "  DisplayMainArticleImageInGallery," + Environment.NewLine +
                    "  ControlBarInArticleList," + Environment.NewLine +
                    "  ControlBarInArticleDetails," + Environment.NewLine +
                    "  ListCommentsTemplate," + Environment.NewLine +

                    "  OpenArticleLinkInListMode," + Environment.NewLine +
                    "  OverrideOnlyFiltersPassedByQueryString, " + Environment.NewLine +
                    "  ContactFormCompanyVisible, " + Environment.NewLine +
                    "  ContactFormCompanyRequired, " + Environment.NewLine +
                    "  ContactFormStreetVisible, " + Environment.NewLine +
                    "  ContactFormStreetRequired, " + Environment.NewLine +
                    "  ContactFormCityVisible, " + Environment.NewLine +
                    "  ContactFormCityRequired, " + Environment.NewLine +
                    "  ContactFormRegionVisible, " + Environment.NewLine +
                    "  ContactFormRegionRequired, " + Environment.NewLine +
                    "  ContactFormCountryVisible, " + Environment.NewLine +
                    "  ContactFormCountryRequired, " + Environment.NewLine +
                    "  ContactFormPostalCodeVisible, " + Environment.NewLine +
                    "  ContactFormPostalCodeRequired, " + Environment.NewLine +
                    "  ContactFormTelephoneVisible, " + Environment.NewLine +
                    "  ContactFormTelephoneRequired, " + Environment.NewLine +
                    "  ContactFormMobileVisible, " + Environment.NewLine +
                    "  ContactFormMobileRequired, " + Environment.NewLine +
                    "  ContactFormWebsiteVisible, " + Environment.NewLine +
                    "  ContactFormWebsiteRequired, " + Environment.NewLine +
                    "  ContactFormAddArticleUrl, " + Environment.NewLine +
                    "  QueryPermissionsPerArticles, " + Environment.NewLine +
                    "  QueryModulePermissions, " + Environment.NewLine +

                    "  LinkedInClientID," + Environment.NewLine +
                    "  LinkedInClientSecret," + Environment.NewLine +
                    "  EnableLinkedIn," + Environment.NewLine +
                    "  LinkedInAccessToken," + Environment.NewLine +
                    "  LinkedInPostToID," + Environment.NewLine +
                    "  ModuleToOpenLinkedInDetails, " + Environment.NewLine +
                    "  UseAdminNoSkinUrl, " + Environment.NewLine +
                    "  GoogleRecaptchaSiteKey, " + Environment.NewLine +
                    "  GoogleRecaptchaSecretKey, " + Environment.NewLine +
                    "  ContactFormEnableCaptcha, " + Environment.NewLine +
                    "  FilterByArticlesOpenArticleDetails, " + Environment.NewLine +
                    "  EventRegistrationEnableCaptcha, " + Environment.NewLine +
                    "  DoubleOptInUserVerification, " + Environment.NewLine +
                    "  SubjectUnregisterNotification, " + Environment.NewLine +
                    "  TemplateUnregisterNotification, " + Environment.NewLine +
                    "  AddCanonicalToOriginalRSSLink, " + Environment.NewLine +
                    "  CustomResxFolder, " + Environment.NewLine +
                    "  AddThisProfileId, " + Environment.NewLine +
                    "  NotificationsLinkWhereToOpen, " + Environment.NewLine +
                    "  NotificationSubjectNewArticle, " + Environment.NewLine +
                    "  NotificationSubjectNewEvent, " + Environment.NewLine +
                    "  NotificationSubjectEditArticle," + Environment.NewLine +
                    "  NotificationSubjectRequestForApproveArticle," + Environment.NewLine +
                    "  NotificationSubjectNewComment," + Environment.NewLine +
                    "  NotificationSubjectRequestForApproveComment," + Environment.NewLine +
                    "  NotificationTemplateNewArticle," + Environment.NewLine +
                    "  NotificationTemplateNewEvent," + Environment.NewLine +
                    "  NotificationTemplateEditArticle," + Environment.NewLine +
                    "  NotificationTemplateRequestForApproveArticle," + Environment.NewLine +
                    "  NotificationTemplateNewComment," + Environment.NewLine +
                    "  NotificationTemplateRequestForApproveComment," + Environment.NewLine +
                    "  NotificationDefaultFromMail," + Environment.NewLine +
                    "  NotificationDefaultReplyTo," + Environment.NewLine +
                    "  NotificationDefaultFromName," + Environment.NewLine +
                    "  NotificationProvider," + Environment.NewLine +
                    "  AddFacebookInstantArticleInRss," + Environment.NewLine +
                    "  CreateAMPArticles," + Environment.NewLine +
                    "  CanonicalLinksNewsTabId," + Environment.NewLine +
                    "  CanonicalLinksNewsModuleId," + Environment.NewLine +
                    "  AMPArticleTheme," + Environment.NewLine +
                    "  AMPArticleTemplate," + Environment.NewLine +
                    "  EnableOpenGraph," + Environment.NewLine +
                    "  EnableTwitterCards," + Environment.NewLine +
                    "  EnableStructuredData," + Environment.NewLine +
                    "  EnableOpenGraphTemplateSelection," + Environment.NewLine +
                    "  EnableTwitterCardsTemplateSelection," + Environment.NewLine +
                    "  EnableStructuredDataTemplateSelection," + Environment.NewLine +
                    "  TwitterCardsTemplate," + Environment.NewLine +
                    "  OpenGraphTemplate," + Environment.NewLine +
                    "  StructuredDataTemplate," + Environment.NewLine +
                    "  ContactFormTermsAndConditionsAgreement," + Environment.NewLine +
                    "  ContactFormEmailUseAgreement," + Environment.NewLine +
                    "  EventRegistrationTermsAndConditionsAgreement," + Environment.NewLine +
                    "  EventRegistrationEmailUseAgreement," + Environment.NewLine +
                    "  DisableApplicationCookies," + Environment.NewLine +
                    "  DisableSocialMediaBoxSharingButtons," + Environment.NewLine +
                    "  ShowCommentsGDPRComplianceAgreement," + Environment.NewLine +
                    "  AuthorProfileUseHtmlEditor," + Environment.NewLine +
                    "  EnableArticleVoting," + Environment.NewLine +
                    "  ReplaceDNNSharpMyTokens," + Environment.NewLine +
                    "  WorkflowId," + Environment.NewLine +
                    "  PreventArticleDeletion," + Environment.NewLine +
                    "  RedirectArticlesTo404," + Environment.NewLine +
                    "  ContactFormAddArticleTitleToSubject," + Environment.NewLine +
                    "  IncludePageNumberInPageTitle, " + Environment.NewLine +
                    "  DirectPublishDefaultState, " + Environment.NewLine +
                    "  EnableWebpImages, " + Environment.NewLine +
                    "  WebpImageQuality, " + Environment.NewLine +
                    "  RedirectToAnotherInstance, " + Environment.NewLine +
                    "  RedirectArticlesToDNNErrorPage, " + Environment.NewLine +
                    "  CommentsSortingOrder, " + Environment.NewLine +
                    "  SimpleForumModuleIdToOpenTopic, " + Environment.NewLine +
                    "  SimpleForumTabIdToOpenTopic, " + Environment.NewLine +
                    "  SimpleForumDefaultCategory, " + Environment.NewLine +
                    "  SimpleForumAllCategoriesDefault, " + Environment.NewLine +
                    "  CommentsPageSize" + Environment.NewLine +

                 ")" + Environment.NewLine +
                 "VALUES " + Environment.NewLine +
                 "(" + Environment.NewLine +
                    "@PortalID," + Environment.NewLine +
                    "@ArticleApproveConfirm," + Environment.NewLine +
                    "@CommentApproveConfirm," + Environment.NewLine +
                    "@ArticleAuthorCommentApproveConfirm," + Environment.NewLine +
                    "@TwitterConsumerKey," + Environment.NewLine +
                    "@TwitterConsumerSecret," + Environment.NewLine +
                    "@FacebookAppID," + Environment.NewLine +
                    "@FacebookAppSecret," + Environment.NewLine +
                    "@EnableTwitter," + Environment.NewLine +
                    "@TwitterAccessToken," + Environment.NewLine +
                    "@TwitterAccessSecret," + Environment.NewLine +
                    "@EnableFacebook," + Environment.NewLine +
                    "@FacebookAccessToken," + Environment.NewLine +
                    "@FacebookPostToIDAndToken," + Environment.NewLine +
                    "@EnableJournal," + Environment.NewLine +
                    "@EnableJournalComment," + Environment.NewLine +
                    "@PostSubtitleToJournal," + Environment.NewLine +
                    "@PostSummaryToJournal," + Environment.NewLine +
                    "@PostTitleToJournal," + Environment.NewLine +
                    "@PostImageToJournal," + Environment.NewLine +
                    "@ModuleToOpenUserActivity," + Environment.NewLine +
                    "@ModuleToOpenGroupActivity," + Environment.NewLine +
                    "@IsSocialInstance," + Environment.NewLine +
                    "@PageTitleTemplate," + Environment.NewLine +
                    "@ModuleToOpenTwitterDetails," + Environment.NewLine +
                    "@ModuleToOpenFacebookDetails," + Environment.NewLine +
                    "@TitleItemSeparator," + Environment.NewLine +
                    "@MapsUserLocationRequest," + Environment.NewLine +
                    "@ArticleDisplayControl," + Environment.NewLine +
                    "@NumberOfPosts," + Environment.NewLine +
                    "@DisplayAsTable," + Environment.NewLine +
                    "@PostColumns," + Environment.NewLine +
                    "@ColumnWidth," + Environment.NewLine +
                    "@TotalNumberOfPosts," + Environment.NewLine +
                    "@NumberOfPagerLinks," + Environment.NewLine +
                    "@OpenInTab," + Environment.NewLine +
                    "@ShowPaging," + Environment.NewLine +
                    "@AllowComments," + Environment.NewLine +
                    "@ShowWrittenComments," + Environment.NewLine +
                    "@AllowArticleComments," + Environment.NewLine +
                    "@ShowCommentsRating," + Environment.NewLine +
                    "@ShowThreadedComments," + Environment.NewLine +
                    "@ApproveComments," + Environment.NewLine +
                    "@EnableCAPTCHA," + Environment.NewLine +
                    "@CommentsSource," + Environment.NewLine +
                    "@FacebookID," + Environment.NewLine +
                    "@FacebookNumOfComments," + Environment.NewLine +
                    "@FacebookColorScheme," + Environment.NewLine +
                    "@FacebookUserID," + Environment.NewLine +
                    "@DisqusID," + Environment.NewLine +
                    "@DisqusOnline," +  Environment.NewLine +
                    "@CommentsAvatarProvider," + Environment.NewLine +
                    "@FeaturedArticles," + Environment.NewLine +
                    "@FeaturedOnTop," + Environment.NewLine +
                    "@ShowAllCategories," + Environment.NewLine +
                    "@AutoAddChildCategories," + Environment.NewLine +
                    "@ShowAllAuthors," + Environment.NewLine +
                    "@ShowOnlyEvents," + Environment.NewLine +
                    "@PastEventsLimitDays," + Environment.NewLine +
                    "@PastEventsLimit," + Environment.NewLine +
                    "@ModuleBoundToCategory," + Environment.NewLine +
                    "@FilterByTags," + Environment.NewLine +
                    "@FilterByArticleID," + Environment.NewLine +
                    "@ShrinkThumb," + Environment.NewLine +
                    "@ShrinkMain," + Environment.NewLine +
                    "@ThumbImageWidth," + Environment.NewLine +
                    "@ThumbImageHeight," + Environment.NewLine +
                    "@MainImageWidth," + Environment.NewLine +
                    "@MainImageHeight," + Environment.NewLine +
                    "@ArticleImageJpegQuality," + Environment.NewLine +
                    "@TokenLightBox," + Environment.NewLine +
                    "@TokenTitle," + Environment.NewLine +
                    "@TokenDescription," + Environment.NewLine +
                    "@EnableGalleryIntegration," + Environment.NewLine +
                    "@UseGalleryDefault," + Environment.NewLine +
                    "@GalleryPosition," + Environment.NewLine +
                    "@GalleryDisplayData," + Environment.NewLine +
                    "@OrderPosts," + Environment.NewLine +
                    "@OrderPostsType," + Environment.NewLine +
                    "@ArticleDetailsTemplate," + Environment.NewLine +
                    "@ArticleListTemplate," + Environment.NewLine +
                    "@TemplatesFolder," + Environment.NewLine +
                    "@ArticleListTheme," + Environment.NewLine +
                    "@TemplatesFolderDetails," + Environment.NewLine +
                    "@ArticleDetailsTheme," + Environment.NewLine +
                    "@ArticleCommentsTemplate," + Environment.NewLine +
                    "@ArticleDetailsDisplayStyle," + Environment.NewLine +
                    "@CommentsTheme," + Environment.NewLine +
                    "@EnableThemeChange," + Environment.NewLine +
                    "@ShowInAllModules," + Environment.NewLine +
                    "@StaringArticle," + Environment.NewLine +
                    "@OpenLinksInPage," + Environment.NewLine +
                    "@PassCategoryID," + Environment.NewLine +
                    "@OpenCategoryFirstArticle," + Environment.NewLine +
                    "@OpenFirstArticleByDate," + Environment.NewLine +
                    "@OpenCategoryArticleIfThereIsOnlyOne," + Environment.NewLine +
                    "@OpenArticleByDateIfThereIsOnlyOne," + Environment.NewLine +
                    "@OpenFirstArticle," + Environment.NewLine +
                    "@EnablePaidContent," + Environment.NewLine +
                    "@ShowCommentsOnPaidContent," + Environment.NewLine +
                    "@ShowImageGalleryOnPaidContent," + Environment.NewLine +
                    "@RelatedArticlesSorting," + Environment.NewLine +
                    "@NumberOfRelatedArticles," + Environment.NewLine +
                    "@RSSUrl," + Environment.NewLine +
                    "@InsertImageIntoRSS," + Environment.NewLine +
                    "@RssShowArticleImage," + Environment.NewLine +
                    "@RSSNumberOfArticles," + Environment.NewLine +
                    "@RSSNumberOfCharacters," + Environment.NewLine +
                    "@ShowRSSLink," + Environment.NewLine +
                    "@RSSArticleData," + Environment.NewLine +
                    "@SubtitleLimit," + Environment.NewLine +
                    "@LimitTitleCharacters," + Environment.NewLine +
                    "@LimitSummaryCharacters," + Environment.NewLine +
                    "@ArticleLimit," + Environment.NewLine +
                    "@ArticleRating," + Environment.NewLine +
                    "@UserCanEditOnlyTheirArticles," + Environment.NewLine +
                    "@ShowDocumentsWithoutPermissions," + Environment.NewLine +
                    "@AuthorsCanEditTheirOwnProfile," + Environment.NewLine +
                    "@ShowAuthorsProfile," + Environment.NewLine +
                    "@ShowAuthorsGroupProfile," + Environment.NewLine +
                    "@EnableAuthorAliases," + Environment.NewLine +
                    "@AuthorsCanEditTheirOwnGroup," + Environment.NewLine +
                    "@ImportedRSSShowAsLink," + Environment.NewLine +
                    "@OpenRSSLinksInNewWindow," + Environment.NewLine +
                    "@AddLinkToOriginalRSS," + Environment.NewLine +
                    "@ResizeUploadImage," + Environment.NewLine +
                    "@ImageResizeWidth," + Environment.NewLine +
                    "@ImageResizeHeight," + Environment.NewLine +
                    "@GalleryOrderByDesc," + Environment.NewLine +
                    "@EnableRelatedArticles," + Environment.NewLine +
                    "@ApproveArticles," + Environment.NewLine +
                    "@IsModuleSearchable," + Environment.NewLine +
                    "@numOfArticleHistory," + Environment.NewLine +
                    "@TokenResizeCrop," + Environment.NewLine +
                    "@TokenCSSClass," + Environment.NewLine +
                    "@TokenWidth," + Environment.NewLine +
                    "@TokenHeight," + Environment.NewLine +
                    "@ApproveUpdatedArticles," + Environment.NewLine +
                    "@UserCanSeeOnlyTheirGalleries," + Environment.NewLine +
                    "@UserCanSeeOnlyTheirImages," + Environment.NewLine +
                    "@HideUnlocalizedItems," + Environment.NewLine +
                    "@DynamicModuleConatinerTitle," + Environment.NewLine +
                    "@UserIDInLink," + Environment.NewLine +
                    "@DaylightSavingTime," + Environment.NewLine +
                    "@ArticleListDisplayStyle," + Environment.NewLine +
                    "@CustomRoles," + Environment.NewLine +
                    "@ArticleListTemplateGroup," + Environment.NewLine +
                    "@ArticleDetailsTemplateGroup," + Environment.NewLine +
                    "@CFUserSelectionType," + Environment.NewLine +
                    "@CFSelectedGroup," + Environment.NewLine +
                    "@CFEnableGroupSelection," + Environment.NewLine +
                    "@PublishDateValueType," + Environment.NewLine +
                    "@PublishDateValue," + Environment.NewLine +
                    "@ExpireDateValueType," + Environment.NewLine +
                    "@ExpireDateValueToAdd," + Environment.NewLine +
                    "@ExpireDateValue," + 
                    "@GoogleAPIKey," + Environment.NewLine +
                    "@CategoriesSelectionExpanded," + Environment.NewLine +
                    "@MainNewsPaginationType," + Environment.NewLine +
                    "@EventsAddEditFormDefault," + Environment.NewLine +
                    "@ShowArticles ," + Environment.NewLine +
                    "@ShowCommentsFromAllPortals," + Environment.NewLine +
                    "@CFShowOnlyFilledItems," + Environment.NewLine +
                    "@StripRSSHtml," + Environment.NewLine +
                    "@AutomaticallySetMainArticleImage," + Environment.NewLine +
                    "@AutomaticallyDisplayGalleryInArticle," + Environment.NewLine +
                    "@GalleryCategoryID," + Environment.NewLine +
                    "@ListDocumentsTemplate," + Environment.NewLine +
                    "@ListLinksTemplate," + Environment.NewLine +
                    "@ListRelatedArticlesTemplate," + Environment.NewLine +
                    "@DetailsDocumentsTemplate," + Environment.NewLine +
                    "@DetailsLinksTemplate," + Environment.NewLine +
                    "@DetailsRelatedArticlesTemplate," + Environment.NewLine +
                    "@CropResizeMode," + Environment.NewLine +
                    "@EnableCanonicalLink," + Environment.NewLine +
                    "@RestrictionByDateRange," + Environment.NewLine +
                    "@AdminFuturePostsVisible, " + Environment.NewLine +
                    "@EventPostWhereToOpen," + Environment.NewLine +
                    "@CreatePostLogFile," + Environment.NewLine +
                    "@DefaultPostFromMail," + Environment.NewLine +
                    "@DefaultReplyTo," + Environment.NewLine +
                    "@DefaultPostFromName," + Environment.NewLine +
                    "@SubjectApprovalNeeded," + Environment.NewLine +
                    "@SubjectEventRegistration," + Environment.NewLine +
                    "@SubjectAwaitingApproval," + Environment.NewLine +
                    "@SubjectConfirm," + Environment.NewLine +
                    "@SubjectReject," + Environment.NewLine +
                    "@SubjectVerify," + Environment.NewLine +
                    "@SubjectPaymentRequest," + Environment.NewLine +
                    "@TemplateApprovalNeeded," + Environment.NewLine +
                    "@TemplateEventRegistration," + Environment.NewLine +
                    "@TemplateAwaitingApproval," + Environment.NewLine +
                    "@TemplateConfirm," + Environment.NewLine +
                    "@TemplateReject," + Environment.NewLine +
                    "@TemplateVerify," + Environment.NewLine +
                    "@TemplatePaymentRequest," + Environment.NewLine +
                    "@OrderByCustomFieldID," + Environment.NewLine +
                    "@SendEventRegistrationInfoToArticleAuthor," + Environment.NewLine +

                    "@GetAlreadyIndexedContent," + Environment.NewLine +

                    "@PaymentEnabled, " + Environment.NewLine +
                    "@PaymentType, " + Environment.NewLine +
                    "@PayPalKey, " + Environment.NewLine +
                    "@PayPalSandboxMode, " + Environment.NewLine +
                    "@StoreRegion, " + Environment.NewLine +
                    "@StoreCountry, " + Environment.NewLine +
                    "@PaymentCurrency, " + Environment.NewLine +
                    "@PaymentTaxType, " + Environment.NewLine +
                    "@HomeCountry, " + Environment.NewLine +
                    "@HomeState, " + Environment.NewLine +
                    "@TaxValue, " + Environment.NewLine +

                    "@FilterByCustomFields, " + Environment.NewLine +
                    "@FilterRelatedArticlesBy, " + Environment.NewLine +
                    "@CategoryInArticleLink, " + Environment.NewLine +
                    "@CCEmailsForAuthors, " + Environment.NewLine +
                    "@ReplaceDNNTokens, " + Environment.NewLine +
                    "@ContactEmailByArticle," + Environment.NewLine +
                    "@TextEditorType, " + Environment.NewLine +
                    "@TextEditorMaxChar, " + Environment.NewLine +
                    "@TextEditorArticleMaxChar, " + Environment.NewLine +
                    "@DisplayMainArticleImageInGallery," + Environment.NewLine +
                    "@ControlBarInArticleList," + Environment.NewLine +
                    "@ControlBarInArticleDetails," + Environment.NewLine +
                    "@ListCommentsTemplate," + Environment.NewLine +

                    "@OpenArticleLinkInListMode," + Environment.NewLine +
                    "@OverrideOnlyFiltersPassedByQueryString," + Environment.NewLine +
                    "@ContactFormCompanyVisible," + Environment.NewLine +
                    "@ContactFormCompanyRequired," + Environment.NewLine +
                    "@ContactFormStreetVisible," + Environment.NewLine +
                    "@ContactFormStreetRequired," + Environment.NewLine +
                    "@ContactFormCityVisible," + Environment.NewLine +
                    "@ContactFormCityRequired," + Environment.NewLine +
                    "@ContactFormRegionVisible," + Environment.NewLine +
                    "@ContactFormRegionRequired," + Environment.NewLine +
                    "@ContactFormCountryVisible," + Environment.NewLine +
                    "@ContactFormCountryRequired," + Environment.NewLine +
                    "@ContactFormPostalCodeVisible," + Environment.NewLine +
                    "@ContactFormPostalCodeRequired," + Environment.NewLine +
                    "@ContactFormTelephoneVisible," + Environment.NewLine +
                    "@ContactFormTelephoneRequired," + Environment.NewLine +
                    "@ContactFormMobileVisible," + Environment.NewLine +
                    "@ContactFormMobileRequired," + Environment.NewLine +
                    "@ContactFormWebsiteVisible," + Environment.NewLine +
                    "@ContactFormWebsiteRequired," + Environment.NewLine +
                    "@ContactFormAddArticleUrl," + Environment.NewLine +
                    "@QueryPermissionsPerArticles," + Environment.NewLine +
                    "@QueryModulePermissions," + Environment.NewLine +

                    "@LinkedInClientID," + Environment.NewLine +
                    "@LinkedInClientSecret," + Environment.NewLine +
                    "@EnableLinkedIn," + Environment.NewLine +
                    "@LinkedInAccessToken," + Environment.NewLine +
                    "@LinkedInPostToID," + Environment.NewLine +
                    "@ModuleToOpenLinkedInDetails," + Environment.NewLine +
                    "@UseAdminNoSkinUrl," + Environment.NewLine +
                    "@GoogleRecaptchaSiteKey," + Environment.NewLine +
                    "@GoogleRecaptchaSecretKey," + Environment.NewLine +
                    "@ContactFormEnableCaptcha," + Environment.NewLine +
                    "@FilterByArticlesOpenArticleDetails," + Environment.NewLine +
                    "@EventRegistrationEnableCaptcha," + Environment.NewLine +
                    "@DoubleOptInUserVerification," + Environment.NewLine +
                    "@SubjectUnregisterNotification," + Environment.NewLine +
                    "@TemplateUnregisterNotification," + Environment.NewLine +
                    "@AddCanonicalToOriginalRSSLink," + Environment.NewLine +
                    "@CustomResxFolder," + Environment.NewLine +
                    "@AddThisProfileId,  " + Environment.NewLine +
                    "@NotificationsLinkWhereToOpen,  " + Environment.NewLine +
                    "@NotificationSubjectNewArticle,   " + Environment.NewLine +
                    "@NotificationSubjectNewEvent,   " + Environment.NewLine +
                    "@NotificationSubjectEditArticle,  " + Environment.NewLine +
                    "@NotificationSubjectRequestForApproveArticle,  " + Environment.NewLine +
                    "@NotificationSubjectNewComment,  " + Environment.NewLine +
                    "@NotificationSubjectRequestForApproveComment,  " + Environment.NewLine +
                    "@NotificationTemplateNewArticle,  " + Environment.NewLine +
                    "@NotificationTemplateNewEvent,  " + Environment.NewLine +
                    "@NotificationTemplateEditArticle,  " + Environment.NewLine +
                    "@NotificationTemplateRequestForApproveArticle,  " + Environment.NewLine +
                    "@NotificationTemplateNewComment,  " + Environment.NewLine +
                    "@NotificationTemplateRequestForApproveComment,  " + Environment.NewLine +
                    "@NotificationDefaultFromMail,   " + Environment.NewLine +
                    "@NotificationDefaultReplyTo,   " + Environment.NewLine +
                    "@NotificationDefaultFromName,   " + Environment.NewLine +
                    "@NotificationProvider,  " + Environment.NewLine +
                    "@AddFacebookInstantArticleInRss,  " + Environment.NewLine +
                    "@CreateAMPArticles,  " + Environment.NewLine +
                    "@CanonicalLinksNewsTabId,  " + Environment.NewLine +
                    "@CanonicalLinksNewsModuleId,  " + Environment.NewLine +
                    "@AMPArticleTheme,  " + Environment.NewLine +
                    "@AMPArticleTemplate,  " + Environment.NewLine +
                    "@EnableOpenGraph,  " + Environment.NewLine +
                    "@EnableTwitterCards,  " + Environment.NewLine +
                    "@EnableStructuredData,  " + Environment.NewLine +
                    "@EnableOpenGraphTemplateSelection,  " + Environment.NewLine +
                    "@EnableTwitterCardsTemplateSelection,  " + Environment.NewLine +
                    "@EnableStructuredDataTemplateSelection,  " + Environment.NewLine +
                    "@TwitterCardsTemplate,  " + Environment.NewLine +
                    "@OpenGraphTemplate,  " + Environment.NewLine +
                    "@StructuredDataTemplate,  " + Environment.NewLine +
                    "@ContactFormTermsAndConditionsAgreement,  " + Environment.NewLine +
                    "@ContactFormEmailUseAgreement,  " + Environment.NewLine +
                    "@EventRegistrationTermsAndConditionsAgreement,  " + Environment.NewLine +
                    "@EventRegistrationEmailUseAgreement,  " + Environment.NewLine +
                    "@DisableApplicationCookies,  " + Environment.NewLine +
                    "@DisableSocialMediaBoxSharingButtons,  " + Environment.NewLine +
                    "@ShowCommentsGDPRComplianceAgreement,  " + Environment.NewLine +
                    "@AuthorProfileUseHtmlEditor,  " + Environment.NewLine +
                    "@EnableArticleVoting,  " + Environment.NewLine +
                    "@ReplaceDNNSharpMyTokens,  " + Environment.NewLine +
                    "@WorkflowId,  " + Environment.NewLine +
                    "@PreventArticleDeletion,  " + Environment.NewLine +
                    "@RedirectArticlesTo404,  " + Environment.NewLine +
                    "@ContactFormAddArticleTitleToSubject,  " + Environment.NewLine +
                    "@IncludePageNumberInPageTitle,  " + Environment.NewLine +
                    "@DirectPublishDefaultState,  " + Environment.NewLine +
                    "@EnableWebpImages,  " + Environment.NewLine +
                    "@WebpImageQuality,  " + Environment.NewLine +
                    "@RedirectToAnotherInstance,  " + Environment.NewLine +
                    "@RedirectArticlesToDNNErrorPage,  " + Environment.NewLine +
                    "@CommentsSortingOrder,  " + Environment.NewLine +
                    "@SimpleForumModuleIdToOpenTopic,  " + Environment.NewLine +
                    "@SimpleForumTabIdToOpenTopic,  " + Environment.NewLine +
                    "@SimpleForumDefaultCategory,  " + Environment.NewLine +
                    "@SimpleForumAllCategoriesDefault,  " + Environment.NewLine +
                    "@CommentsPageSize" + Environment.NewLine +
                  ")" + Environment.NewLine +
           "END", myConnection);

                // Everything from parameter binding to execution sits in this try, so the command
                // is disposed even when a property access, a cast or the database call throws.
                // There is no catch, so every failure still reaches the caller.
                try
                {
                    // The branch this flag stands for is chosen in C# below, by whether the ELSE
                    // text is appended at all. BuildUpdateSetList skips this parameter by name
                    // because it is not among the INSERT's columns and would make an invalid SET
                    // entry.
                    myCommand.Parameters.Add("@IfExistsUpdate", SqlDbType.Bit).Value = IfExistsUpdate;
                    // PortalID serves twice: as the key in the IF NOT EXISTS probe and in the
                    // UPDATE's WHERE clause, and as the first inserted value. It is kept out of
                    // the SET list so an update never rewrites the key of the row it matches.
                    myCommand.Parameters.Add("@PortalID", SqlDbType.Int).Value = nps.PortalID;
                    // Bit parameters take the C# value directly, and SqlClient stores true as 1
                    // and false as 0. These three and the other plain Bit settings below are
                    // copied with no mapping at all.
                    myCommand.Parameters.Add("@ArticleApproveConfirm", SqlDbType.Bit).Value = nps.ArticleApproveConfirm;
                    myCommand.Parameters.Add("@CommentApproveConfirm", SqlDbType.Bit).Value = nps.CommentApproveConfirm;
                    myCommand.Parameters.Add("@ArticleAuthorCommentApproveConfirm", SqlDbType.Bit).Value = nps.ArticleAuthorCommentApproveConfirm;

                    // Only a null key is turned into SQL NULL here; an empty string passes this
                    // check and is stored as an empty string. GoogleAPIKey and the LinkedIn values
                    // further down use IsNullOrEmpty instead and store NULL in both cases.
                    if (nps.TwitterConsumerKey == null)
                        myCommand.Parameters.Add("@TwitterConsumerKey", SqlDbType.NVarChar, 250).Value = DBNull.Value;
                    else
                        myCommand.Parameters.Add("@TwitterConsumerKey", SqlDbType.NVarChar, 250).Value = nps.TwitterConsumerKey;

                    // The secret follows the same null-only rule. With Size set to 250, SqlClient
                    // sends at most 250 characters of a longer string.
                    if (nps.TwitterConsumerSecret == null)
                        myCommand.Parameters.Add("@TwitterConsumerSecret", SqlDbType.NVarChar, 250).Value = DBNull.Value;
                    else
                        myCommand.Parameters.Add("@TwitterConsumerSecret", SqlDbType.NVarChar, 250).Value = nps.TwitterConsumerSecret;

                    // Each credential parameter is added exactly once, in one arm of its if, so
                    // the collection never holds a duplicate name that the derived SET list would
                    // then repeat.
                    if (nps.FacebookAppID == null)
                        myCommand.Parameters.Add("@FacebookAppID", SqlDbType.NVarChar, 250).Value = DBNull.Value;
                    else
                        myCommand.Parameters.Add("@FacebookAppID", SqlDbType.NVarChar, 250).Value = nps.FacebookAppID;

                    // The app secret uses the same null-only rule as the app id above it.
                    if (nps.FacebookAppSecret == null)
                        myCommand.Parameters.Add("@FacebookAppSecret", SqlDbType.NVarChar, 250).Value = DBNull.Value;
                    else
                        myCommand.Parameters.Add("@FacebookAppSecret", SqlDbType.NVarChar, 250).Value = nps.FacebookAppSecret;

                    // The Twitter switch is stored independently of whether the keys above were
                    // null; no combination of switch and keys is checked here.
                    myCommand.Parameters.Add("@EnableTwitter", SqlDbType.Bit).Value = nps.EnableTwitter;

                    // Token and secret also use the null-only rule. Clearing one to null in the
                    // settings object gives NULL in the row, while setting it to an empty string
                    // keeps an empty string.
                    if (nps.TwitterAccessToken == null)
                        myCommand.Parameters.Add("@TwitterAccessToken", SqlDbType.NVarChar, 250).Value = DBNull.Value;
                    else
                        myCommand.Parameters.Add("@TwitterAccessToken", SqlDbType.NVarChar, 250).Value = nps.TwitterAccessToken;

                    if (nps.TwitterAccessSecret == null)
                        myCommand.Parameters.Add("@TwitterAccessSecret", SqlDbType.NVarChar, 250).Value = DBNull.Value;
                    else
                        myCommand.Parameters.Add("@TwitterAccessSecret", SqlDbType.NVarChar, 250).Value = nps.TwitterAccessSecret;

                    myCommand.Parameters.Add("@EnableFacebook", SqlDbType.Bit).Value = nps.EnableFacebook;

                    // The Facebook access token gets the same null-only mapping as the Twitter
                    // token.
                    if (nps.FacebookAccessToken == null)
                        myCommand.Parameters.Add("@FacebookAccessToken", SqlDbType.NVarChar, 250).Value = DBNull.Value;
                    else
                        myCommand.Parameters.Add("@FacebookAccessToken", SqlDbType.NVarChar, 250).Value = nps.FacebookAccessToken;

                    // This value is declared at 350 characters, wider than the 250 used for the
                    // other social credentials, so a longer value fits here before SqlClient cuts
                    // it.
                    if (nps.FacebookPostToIDAndToken == null)
                        myCommand.Parameters.Add("@FacebookPostToIDAndToken", SqlDbType.NVarChar, 350).Value = DBNull.Value;
                    else
                        myCommand.Parameters.Add("@FacebookPostToIDAndToken", SqlDbType.NVarChar, 350).Value = nps.FacebookPostToIDAndToken;

                    // The journal switches are independent Bit columns. For example, EnableJournal
                    // true with every Post...ToJournal flag false is stored exactly like that,
                    // since no combination is validated here.
                    myCommand.Parameters.Add("@EnableJournal", SqlDbType.Bit).Value = nps.EnableJournal;
                    myCommand.Parameters.Add("@EnableJournalComment", SqlDbType.Bit).Value = nps.EnableJournalComment;
                    myCommand.Parameters.Add("@PostSubtitleToJournal", SqlDbType.Bit).Value = nps.PostSubtitleToJournal;
                    myCommand.Parameters.Add("@PostSummaryToJournal", SqlDbType.Bit).Value = nps.PostSummaryToJournal;
                    myCommand.Parameters.Add("@PostTitleToJournal", SqlDbType.Bit).Value = nps.PostTitleToJournal;
                    myCommand.Parameters.Add("@PostImageToJournal", SqlDbType.Bit).Value = nps.PostImageToJournal;
                    // Module references go out as Int values copied straight from the settings
                    // object. Zero or negative numbers are stored unchanged, because no value here
                    // is mapped to NULL.
                    myCommand.Parameters.Add("@ModuleToOpenUserActivity", SqlDbType.Int).Value = nps.ModuleToOpenUserActivity;
                    myCommand.Parameters.Add("@ModuleToOpenGroupActivity", SqlDbType.Int).Value = nps.ModuleToOpenGroupActivity;
                    myCommand.Parameters.Add("@IsSocialInstance", SqlDbType.Bit).Value = nps.IsSocialInstance;
                    // Unlike the social keys, this string and the other directly assigned strings
                    // below get no null check. SqlClient treats a parameter whose Value is a C#
                    // null as not supplied, and execution then fails, so callers must set these to
                    // a string, even an empty one.
                    myCommand.Parameters.Add("@PageTitleTemplate", SqlDbType.NVarChar, 150).Value = nps.PageTitleTemplate;
                    myCommand.Parameters.Add("@ModuleToOpenTwitterDetails", SqlDbType.Int).Value = nps.ModuleToOpenTwitterDetails;
                    myCommand.Parameters.Add("@ModuleToOpenFacebookDetails", SqlDbType.Int).Value = nps.ModuleToOpenFacebookDetails;
                    // The separator is capped by its declared size of 50. SqlClient sends no more
                    // than Size characters of a string parameter, so a 60-character value reaches
                    // the server as its first 50.
                    myCommand.Parameters.Add("@TitleItemSeparator", SqlDbType.NVarChar, 50).Value = nps.TitleItemSeparator;
                    myCommand.Parameters.Add("@MapsUserLocationRequest", SqlDbType.Bit).Value = nps.MapsUserLocationRequest;
                    // The display-control name is an NVarChar(50) passed through unchanged apart
                    // from that length cap.
                    myCommand.Parameters.Add("@ArticleDisplayControl", SqlDbType.NVarChar, 50).Value = nps.ArticleDisplayControl;
                    // List-view counts are plain Int values that this method does not clamp; a
                    // NumberOfPosts of 0, for instance, is written as 0.
                    myCommand.Parameters.Add("@NumberOfPosts", SqlDbType.Int).Value = nps.NumberOfPosts;
                    myCommand.Parameters.Add("@DisplayAsTable", SqlDbType.Bit).Value = nps.DisplayAsTable;
                    myCommand.Parameters.Add("@PostColumns", SqlDbType.Int).Value = nps.PostColumns;
                    myCommand.Parameters.Add("@ColumnWidth", SqlDbType.Int).Value = nps.ColumnWidth;
                    myCommand.Parameters.Add("@TotalNumberOfPosts", SqlDbType.Int).Value = nps.TotalNumberOfPosts;
                    myCommand.Parameters.Add("@NumberOfPagerLinks", SqlDbType.Int).Value = nps.NumberOfPagerLinks;
                    // OpenInTab is bound as text, up to 50 characters, even though the
                    // neighbouring count settings are Int.
                    myCommand.Parameters.Add("@OpenInTab", SqlDbType.NVarChar, 50).Value = nps.OpenInTab;
                    myCommand.Parameters.Add("@ShowPaging", SqlDbType.Bit).Value = nps.ShowPaging;
                    myCommand.Parameters.Add("@AllowComments", SqlDbType.Bit).Value = nps.AllowComments;
                    myCommand.Parameters.Add("@ShowWrittenComments", SqlDbType.Bit).Value = nps.ShowWrittenComments;
                    myCommand.Parameters.Add("@AllowArticleComments", SqlDbType.Bit).Value = nps.AllowArticleComments;
                    myCommand.Parameters.Add("@ShowCommentsRating", SqlDbType.Bit).Value = nps.ShowCommentsRating;
                    myCommand.Parameters.Add("@ShowThreadedComments", SqlDbType.Bit).Value = nps.ShowThreadedComments;
                    myCommand.Parameters.Add("@ApproveComments", SqlDbType.Bit).Value = nps.ApproveComments;
                    myCommand.Parameters.Add("@EnableCAPTCHA", SqlDbType.Bit).Value = nps.EnableCAPTCHA;
                    // The comment-provider strings for Facebook and Disqus are NVarChar(50) with
                    // no null handling. They share the non-null precondition described at
                    // PageTitleTemplate.
                    myCommand.Parameters.Add("@CommentsSource", SqlDbType.NVarChar, 50).Value = nps.CommentsSource;
                    myCommand.Parameters.Add("@FacebookID", SqlDbType.NVarChar, 50).Value = nps.FacebookID;
                    myCommand.Parameters.Add("@FacebookNumOfComments", SqlDbType.NVarChar, 50).Value = nps.FacebookNumOfComments;
                    myCommand.Parameters.Add("@FacebookColorScheme", SqlDbType.NVarChar, 50).Value = nps.FacebookColorScheme;
                    myCommand.Parameters.Add("@FacebookUserID", SqlDbType.NVarChar, 50).Value = nps.FacebookUserID;
                    myCommand.Parameters.Add("@DisqusID", SqlDbType.NVarChar, 50).Value = nps.DisqusID;
                    myCommand.Parameters.Add("@DisqusOnline", SqlDbType.Bit).Value = nps.DisqusOnline;
                    myCommand.Parameters.Add("@CommentsAvatarProvider", SqlDbType.NVarChar, 50).Value = nps.CommentsAvatarProvider;
                    // Featured-article switches are stored one to one. FeaturedOnTop is written
                    // even when FeaturedArticles is false.
                    myCommand.Parameters.Add("@FeaturedArticles", SqlDbType.Bit).Value = nps.FeaturedArticles;
                    myCommand.Parameters.Add("@FeaturedOnTop", SqlDbType.Bit).Value = nps.FeaturedOnTop;
                    myCommand.Parameters.Add("@ShowAllCategories", SqlDbType.Bit).Value = nps.ShowAllCategories;
                    myCommand.Parameters.Add("@AutoAddChildCategories", SqlDbType.Bit).Value = nps.AutoAddChildCategories;
                    myCommand.Parameters.Add("@ShowAllAuthors", SqlDbType.Bit).Value = nps.ShowAllAuthors;
                    myCommand.Parameters.Add("@ShowOnlyEvents", SqlDbType.Bit).Value = nps.ShowOnlyEvents;
                    // The past-events limit has two columns, a day count as Int and a companion
                    // NVarChar(50) value on the next line. Both are stored with no cross-check
                    // between them.
                    myCommand.Parameters.Add("@PastEventsLimitDays", SqlDbType.Int).Value = nps.PastEventsLimitDays;
                    myCommand.Parameters.Add("@PastEventsLimit", SqlDbType.NVarChar, 50).Value = nps.PastEventsLimit;
                    myCommand.Parameters.Add("@ModuleBoundToCategory", SqlDbType.Int).Value = nps.ModuleBoundToCategory;
                    myCommand.Parameters.Add("@FilterByTags", SqlDbType.Bit).Value = nps.FilterByTags;
                    myCommand.Parameters.Add("@FilterByArticleID", SqlDbType.Bit).Value = nps.FilterByArticleID;
                    myCommand.Parameters.Add("@ShrinkThumb", SqlDbType.Bit).Value = nps.ShrinkThumb;
                    myCommand.Parameters.Add("@ShrinkMain", SqlDbType.Bit).Value = nps.ShrinkMain;
                    // Image dimensions are stored as given. The shrink flags above and these sizes
                    // are separate columns, so a width is saved even when its matching shrink flag
                    // is false.
                    myCommand.Parameters.Add("@ThumbImageWidth", SqlDbType.Int).Value = nps.ThumbImageWidth;
                    myCommand.Parameters.Add("@ThumbImageHeight", SqlDbType.Int).Value = nps.ThumbImageHeight;
                    myCommand.Parameters.Add("@MainImageWidth", SqlDbType.Int).Value = nps.MainImageWidth;
                    myCommand.Parameters.Add("@MainImageHeight", SqlDbType.Int).Value = nps.MainImageHeight;
                    // The quality number is not clamped here; a value of 150, for example, would
                    // be written as 150.
                    myCommand.Parameters.Add("@ArticleImageJpegQuality", SqlDbType.Int).Value = nps.ArticleImageJpegQuality;
                    myCommand.Parameters.Add("@TokenLightBox", SqlDbType.Bit).Value = nps.TokenLightBox;
                    myCommand.Parameters.Add("@TokenTitle", SqlDbType.Bit).Value = nps.TokenTitle;
                    myCommand.Parameters.Add("@TokenDescription", SqlDbType.Bit).Value = nps.TokenDescription;
                    // The gallery switches and the two gallery strings after them are copied
                    // independently; GalleryPosition is saved even when gallery integration is
                    // off.
                    myCommand.Parameters.Add("@EnableGalleryIntegration", SqlDbType.Bit).Value = nps.EnableGalleryIntegration;
                    myCommand.Parameters.Add("@UseGalleryDefault", SqlDbType.Bit).Value = nps.UseGalleryDefault;
                    myCommand.Parameters.Add("@GalleryPosition", SqlDbType.NVarChar, 50).Value = nps.GalleryPosition;
                    myCommand.Parameters.Add("@GalleryDisplayData", SqlDbType.NVarChar, 50).Value = nps.GalleryDisplayData;
                    // Ordering is stored as two strings, the field and its type, each up to 50
                    // characters; neither is checked against a fixed set of values here.
                    myCommand.Parameters.Add("@OrderPosts", SqlDbType.NVarChar, 50).Value = nps.OrderPosts;
                    myCommand.Parameters.Add("@OrderPostsType", SqlDbType.NVarChar, 50).Value = nps.OrderPostsType;
                    // Sizes are set per parameter: template and folder names are declared at 150
                    // characters and theme names at 250, so an over-long template name is cut
                    // sooner than an equally long theme name.
                    myCommand.Parameters.Add("@ArticleDetailsTemplate", SqlDbType.NVarChar, 150).Value = nps.ArticleDetailsTemplate;
                    myCommand.Parameters.Add("@ArticleListTemplate", SqlDbType.NVarChar, 150).Value = nps.ArticleListTemplate;
                    myCommand.Parameters.Add("@TemplatesFolder", SqlDbType.NVarChar, 150).Value = nps.TemplatesFolder;
                    myCommand.Parameters.Add("@ArticleListTheme", SqlDbType.NVarChar, 250).Value = nps.ArticleListTheme;
                    myCommand.Parameters.Add("@TemplatesFolderDetails", SqlDbType.NVarChar, 150).Value = nps.TemplatesFolderDetails;
                    myCommand.Parameters.Add("@ArticleDetailsTheme", SqlDbType.NVarChar, 250).Value = nps.ArticleDetailsTheme;
                    myCommand.Parameters.Add("@ArticleCommentsTemplate", SqlDbType.NVarChar, 250).Value = nps.ArticleCommentsTemplate;
                    myCommand.Parameters.Add("@ArticleDetailsDisplayStyle", SqlDbType.NVarChar, 150).Value = nps.ArticleDetailsDisplayStyle;
                    myCommand.Parameters.Add("@CommentsTheme", SqlDbType.NVarChar, 250).Value = nps.CommentsTheme;
                    myCommand.Parameters.Add("@EnableThemeChange", SqlDbType.Bit).Value = nps.EnableThemeChange;
                    myCommand.Parameters.Add("@ShowInAllModules", SqlDbType.Bit).Value = nps.ShowInAllModules;
                    // This Int is sent unchanged, with no lower bound enforced.
                    myCommand.Parameters.Add("@StaringArticle", SqlDbType.Int).Value = nps.StaringArticle;
                    myCommand.Parameters.Add("@OpenLinksInPage", SqlDbType.NVarChar, 50).Value = nps.OpenLinksInPage;
                    myCommand.Parameters.Add("@PassCategoryID", SqlDbType.Bit).Value = nps.PassCategoryID;
                    myCommand.Parameters.Add("@OpenCategoryFirstArticle", SqlDbType.Bit).Value = nps.OpenCategoryFirstArticle;
                    myCommand.Parameters.Add("@OpenFirstArticleByDate", SqlDbType.Bit).Value = nps.OpenFirstArticleByDate;
                    myCommand.Parameters.Add("@OpenCategoryArticleIfThereIsOnlyOne", SqlDbType.Bit).Value = nps.OpenCategoryArticleIfThereIsOnlyOne;
                    myCommand.Parameters.Add("@OpenArticleByDateIfThereIsOnlyOne", SqlDbType.Bit).Value = nps.OpenArticleByDateIfThereIsOnlyOne;
                    myCommand.Parameters.Add("@OpenFirstArticle", SqlDbType.Bit).Value = nps.OpenFirstArticle;
                    // Paid-content options are stored even when the payment block below writes
                    // NULL because payments are disabled; the two groups do not depend on each
                    // other here.
                    myCommand.Parameters.Add("@EnablePaidContent", SqlDbType.Bit).Value = nps.EnablePaidContent;
                    myCommand.Parameters.Add("@ShowCommentsOnPaidContent", SqlDbType.Bit).Value = nps.ShowCommentsOnPaidContent;
                    myCommand.Parameters.Add("@ShowImageGalleryOnPaidContent", SqlDbType.Bit).Value = nps.ShowImageGalleryOnPaidContent;
                    myCommand.Parameters.Add("@RelatedArticlesSorting", SqlDbType.NVarChar, 50).Value = nps.RelatedArticlesSorting;
                    myCommand.Parameters.Add("@NumberOfRelatedArticles", SqlDbType.Int).Value = nps.NumberOfRelatedArticles;
                    // The RSS URL parameter allows only 50 characters, fewer than many template
                    // and theme strings, so a longer address reaches the server as its first 50
                    // characters.
                    myCommand.Parameters.Add("@RSSUrl", SqlDbType.NVarChar, 50).Value = nps.RSSUrl;
                    // The RSS image flags and counts are stored independently of ShowRSSLink, so
                    // turning the link off does not clear them.
                    myCommand.Parameters.Add("@InsertImageIntoRSS", SqlDbType.Bit).Value = nps.InsertImageIntoRSS;
                    myCommand.Parameters.Add("@RssShowArticleImage", SqlDbType.Bit).Value = nps.RssShowArticleImage;
                    myCommand.Parameters.Add("@RSSNumberOfArticles", SqlDbType.Int).Value = nps.RSSNumberOfArticles;
                    myCommand.Parameters.Add("@RSSNumberOfCharacters", SqlDbType.Int).Value = nps.RSSNumberOfCharacters;
                    myCommand.Parameters.Add("@ShowRSSLink", SqlDbType.Bit).Value = nps.ShowRSSLink;
                    myCommand.Parameters.Add("@RSSArticleData", SqlDbType.NVarChar, 50).Value = nps.RSSArticleData;
                    // Character and article limits are Ints copied as given. Zero or negative
                    // values are written unchanged.
                    myCommand.Parameters.Add("@SubtitleLimit", SqlDbType.Int).Value = nps.SubtitleLimit;
                    myCommand.Parameters.Add("@LimitTitleCharacters", SqlDbType.Int).Value = nps.LimitTitleCharacters;
                    myCommand.Parameters.Add("@LimitSummaryCharacters", SqlDbType.Int).Value = nps.LimitSummaryCharacters;
                    myCommand.Parameters.Add("@ArticleLimit", SqlDbType.Int).Value = nps.ArticleLimit;
                    myCommand.Parameters.Add("@ArticleRating", SqlDbType.Bit).Value = nps.ArticleRating;
                    myCommand.Parameters.Add("@UserCanEditOnlyTheirArticles", SqlDbType.Bit).Value = nps.UserCanEditOnlyTheirArticles;
                    myCommand.Parameters.Add("@ShowDocumentsWithoutPermissions", SqlDbType.Bit).Value = nps.ShowDocumentsWithoutPermissions;
                    myCommand.Parameters.Add("@AuthorsCanEditTheirOwnProfile", SqlDbType.Bit).Value = nps.AuthorsCanEditTheirOwnProfile;
                    myCommand.Parameters.Add("@ShowAuthorsProfile", SqlDbType.Bit).Value = nps.ShowAuthorsProfile;
                    myCommand.Parameters.Add("@ShowAuthorsGroupProfile", SqlDbType.Bit).Value = nps.ShowAuthorsGroupProfile;
                    myCommand.Parameters.Add("@EnableAuthorAliases", SqlDbType.Bit).Value = nps.EnableAuthorAliases;
                    myCommand.Parameters.Add("@AuthorsCanEditTheirOwnGroup", SqlDbType.Bit).Value = nps.AuthorsCanEditTheirOwnGroup;
                    myCommand.Parameters.Add("@ImportedRSSShowAsLink", SqlDbType.Bit).Value = nps.ImportedRSSShowAsLink;
                    myCommand.Parameters.Add("@OpenRSSLinksInNewWindow", SqlDbType.Bit).Value = nps.OpenRSSLinksInNewWindow;
                    myCommand.Parameters.Add("@AddLinkToOriginalRSS", SqlDbType.Bit).Value = nps.AddLinkToOriginalRSS;
                    // Upload resizing keeps its flag and its two dimensions in separate columns,
                    // and the dimensions are written whatever the flag says.
                    myCommand.Parameters.Add("@ResizeUploadImage", SqlDbType.Bit).Value = nps.ResizeUploadImage;
                    myCommand.Parameters.Add("@ImageResizeWidth", SqlDbType.Int).Value = nps.ImageResizeWidth;
                    myCommand.Parameters.Add("@ImageResizeHeight", SqlDbType.Int).Value = nps.ImageResizeHeight;
                    myCommand.Parameters.Add("@GalleryOrderByDesc", SqlDbType.Bit).Value = nps.GalleryOrderByDesc;
                    myCommand.Parameters.Add("@EnableRelatedArticles", SqlDbType.Bit).Value = nps.EnableRelatedArticles;
                    myCommand.Parameters.Add("@ApproveArticles", SqlDbType.Bit).Value = nps.ApproveArticles;
                    myCommand.Parameters.Add("@IsModuleSearchable", SqlDbType.Bit).Value = nps.IsModuleSearchable;
                    // Every parameter name, this lower-case one included, doubles as a column name
                    // in the generated UPDATE. A rename must keep the parameter, the INSERT column
                    // and the table column identical.
                    myCommand.Parameters.Add("@numOfArticleHistory", SqlDbType.Int).Value = nps.numOfArticleHistory;
                    myCommand.Parameters.Add("@TokenResizeCrop", SqlDbType.Bit).Value = nps.TokenResizeCrop;
                    myCommand.Parameters.Add("@TokenCSSClass", SqlDbType.NVarChar, 50).Value = nps.TokenCSSClass;
                    myCommand.Parameters.Add("@TokenWidth", SqlDbType.Int).Value = nps.TokenWidth;
                    myCommand.Parameters.Add("@TokenHeight", SqlDbType.Int).Value = nps.TokenHeight;
                    myCommand.Parameters.Add("@ApproveUpdatedArticles", SqlDbType.Bit).Value = nps.ApproveUpdatedArticles;
                    myCommand.Parameters.Add("@UserCanSeeOnlyTheirGalleries", SqlDbType.Bit).Value = nps.UserCanSeeOnlyTheirGalleries;
                    myCommand.Parameters.Add("@UserCanSeeOnlyTheirImages", SqlDbType.Bit).Value = nps.UserCanSeeOnlyTheirImages;
                    myCommand.Parameters.Add("@HideUnlocalizedItems", SqlDbType.Bit).Value = nps.HideUnlocalizedItems;
                    // This name, like every parameter name, is carried as it stands into the
                    // INSERT list and the derived SET list, so it has to match the table's column
                    // as written.
                    myCommand.Parameters.Add("@DynamicModuleConatinerTitle", SqlDbType.Bit).Value = nps.DynamicModuleConatinerTitle;
                    myCommand.Parameters.Add("@UserIDInLink", SqlDbType.Bit).Value = nps.UserIDInLink;
                    myCommand.Parameters.Add("@DaylightSavingTime", SqlDbType.Bit).Value = nps.DaylightSavingTime;
                    myCommand.Parameters.Add("@ArticleListDisplayStyle", SqlDbType.NVarChar, 150).Value = nps.ArticleListDisplayStyle;
                    // CustomRoles is stored as a single Bit flag; this method writes no list of
                    // roles.
                    myCommand.Parameters.Add("@CustomRoles", SqlDbType.Bit).Value = nps.CustomRoles;

                    // The template-group strings use the null-only check: null becomes NULL, and
                    // an empty string is stored as empty. The casts to object give both arms of
                    // the conditional a common type, since string and DBNull have none.
                    myCommand.Parameters.Add("@ArticleListTemplateGroup", SqlDbType.NVarChar, 150).Value = (nps.ArticleListTemplateGroup != null ? (object)nps.ArticleListTemplateGroup : (object)DBNull.Value);
                    myCommand.Parameters.Add("@ArticleDetailsTemplateGroup", SqlDbType.NVarChar, 150).Value = (nps.ArticleDetailsTemplateGroup != null ? (object)nps.ArticleDetailsTemplateGroup : (object)DBNull.Value);

                    // The selection type goes to a TinyInt parameter without the explicit byte
                    // cast the enums below get. Its value must therefore already convert to a
                    // number in the TinyInt range of 0 to 255.
                    myCommand.Parameters.Add("@CFUserSelectionType", SqlDbType.TinyInt).Value = nps.CFUserSelectionType;
                    // When the nullable group id has a value, boxing it yields the plain int,
                    // which SqlClient accepts; when it is null, DBNull makes the column NULL. The
                    // object cast on DBNull.Value lets the conditional compile with a nullable on
                    // the other arm.
                    myCommand.Parameters.Add("@CFSelectedGroup", SqlDbType.Int).Value = (nps.CFSelectedGroup == null ? (object)DBNull.Value : nps.CFSelectedGroup);
                    myCommand.Parameters.Add("@CFEnableGroupSelection", SqlDbType.Bit).Value = nps.CFEnableGroupSelection;
                    // The publish-date mode and the date itself are stored side by side. The mode
                    // is written even when the date is null, and the date becomes NULL whenever
                    // the object holds no value.
                    myCommand.Parameters.Add("@PublishDateValueType", SqlDbType.TinyInt).Value = nps.PublishDateValueType;
                    // A non-null date must fit SQL Server's datetime range. DateTime.MinValue, for
                    // instance, is rejected by SqlClient for a DateTime parameter, and the whole
                    // save fails.
                    myCommand.Parameters.Add("@PublishDateValue", SqlDbType.DateTime).Value = (nps.PublishDateValue == null ? (object)DBNull.Value : nps.PublishDateValue);
                    myCommand.Parameters.Add("@ExpireDateValueType", SqlDbType.TinyInt).Value = nps.ExpireDateValueType;
                    // Expiry is described by a type, an amount to add and a fixed date. The amount
                    // is written unconditionally, while the fixed date follows the same
                    // null-to-NULL rule as the publish date.
                    myCommand.Parameters.Add("@ExpireDateValueToAdd", SqlDbType.Int).Value = nps.ExpireDateValueToAdd;
                    myCommand.Parameters.Add("@ExpireDateValue", SqlDbType.DateTime).Value = (nps.ExpireDateValue == null ? (object)DBNull.Value : nps.ExpireDateValue);

                    // Here IsNullOrEmpty is used, so both null and the empty string become NULL.
                    // An empty key therefore reads back as NULL, not as an empty string.
                    if (String.IsNullOrEmpty(nps.GoogleAPIKey))
                        myCommand.Parameters.Add("@GoogleAPIKey", SqlDbType.NVarChar, 300).Value = DBNull.Value;
                    else
                        myCommand.Parameters.Add("@GoogleAPIKey", SqlDbType.NVarChar, 300).Value = nps.GoogleAPIKey;

                    myCommand.Parameters.Add("@CategoriesSelectionExpanded", SqlDbType.Bit).Value = nps.CategoriesSelectionExpanded;
                    // Enum settings bound to TinyInt are cast to byte first. The numeric value
                    // survives only for members from 0 to 255; in the default unchecked context a
                    // larger value wraps, so 256 would become 0.
                    myCommand.Parameters.Add("@MainNewsPaginationType", SqlDbType.TinyInt).Value = (byte)nps.MainNewsPaginationType;
                    myCommand.Parameters.Add("@EventsAddEditFormDefault", SqlDbType.TinyInt).Value = (byte)nps.EventsAddEditFormDefault;
                    // More per-feature Bits follow in the same order as the INSERT columns. Their
                    // order in the parameter collection does not affect the INSERT, which binds
                    // parameters by name.
                    myCommand.Parameters.Add("@ShowArticles", SqlDbType.Bit).Value = nps.ShowArticles;
                    myCommand.Parameters.Add("@ShowCommentsFromAllPortals", SqlDbType.Bit).Value = nps.ShowCommentsFromAllPortals;
                    myCommand.Parameters.Add("@CFShowOnlyFilledItems", SqlDbType.Bit).Value = nps.CFShowOnlyFilledItems;
                    myCommand.Parameters.Add("@StripRSSHtml", SqlDbType.Bit).Value = nps.StripRSSHtml;
                    myCommand.Parameters.Add("@AutomaticallySetMainArticleImage", SqlDbType.Bit).Value = nps.AutomaticallySetMainArticleImage;

                    myCommand.Parameters.Add("@AutomaticallyDisplayGalleryInArticle", SqlDbType.Bit).Value = nps.AutomaticallyDisplayGalleryInArticle;
                    // A gallery category without a value is stored as NULL, never as 0. Testing
                    // HasValue has the same effect as comparing with null.
                    myCommand.Parameters.Add("@GalleryCategoryID", SqlDbType.Int).Value = (!nps.GalleryCategoryID.HasValue ? (object)DBNull.Value : nps.GalleryCategoryID);

                    // The list and details sub-templates treat null and empty alike: either
                    // becomes NULL. A template cleared to an empty string in the settings object
                    // therefore reads back as NULL.
                    myCommand.Parameters.Add("@ListDocumentsTemplate", SqlDbType.NVarChar, 250).Value = 
                        (!String.IsNullOrEmpty(nps.ListDocumentsTemplate) ? (object)nps.ListDocumentsTemplate : (object)DBNull.Value);
                    myCommand.Parameters.Add("@ListLinksTemplate", SqlDbType.NVarChar, 250).Value =
                        (!String.IsNullOrEmpty(nps.ListLinksTemplate) ? (object)nps.ListLinksTemplate : (object)DBNull.Value);
                    myCommand.Parameters.Add("@ListRelatedArticlesTemplate", SqlDbType.NVarChar, 250).Value =
                        (!String.IsNullOrEmpty(nps.ListRelatedArticlesTemplate) ? (object)nps.ListRelatedArticlesTemplate : (object)DBNull.Value);

                    myCommand.Parameters.Add("@DetailsDocumentsTemplate", SqlDbType.NVarChar, 250).Value = 
                        (!String.IsNullOrEmpty(nps.DetailsDocumentsTemplate) ? (object)nps.DetailsDocumentsTemplate : (object)DBNull.Value);
                    myCommand.Parameters.Add("@DetailsLinksTemplate", SqlDbType.NVarChar, 250).Value =
                        (!String.IsNullOrEmpty(nps.DetailsLinksTemplate) ? (object)nps.DetailsLinksTemplate : (object)DBNull.Value);
                    myCommand.Parameters.Add("@DetailsRelatedArticlesTemplate", SqlDbType.NVarChar, 250).Value =
                        (!String.IsNullOrEmpty(nps.DetailsRelatedArticlesTemplate) ? (object)nps.DetailsRelatedArticlesTemplate : (object)DBNull.Value);

                    // The crop and resize mode uses the same byte cast as the other TinyInt enums,
                    // while EnableCanonicalLink after it is a plain Bit.
                    myCommand.Parameters.Add("@CropResizeMode", SqlDbType.TinyInt).Value = (byte)nps.CropResizeMode;
                    myCommand.Parameters.Add("@EnableCanonicalLink", SqlDbType.Bit).Value = nps.EnableCanonicalLink;

                    // The date-range restriction is normalised: a null value and any value of zero
                    // or less both become NULL. For example, 0 and -5 are stored as NULL, while 30
                    // is stored as 30. The object cast on the value arm gives the conditional a
                    // common type with DBNull.Value.
                    myCommand.Parameters.Add("@RestrictionByDateRange", SqlDbType.Int).Value = (nps.RestrictionByDateRange == null || nps.RestrictionByDateRange <= 0 ? DBNull.Value : (object)nps.RestrictionByDateRange);

                    myCommand.Parameters.Add("@AdminFuturePostsVisible", SqlDbType.Bit).Value = nps.AdminFuturePostsVisible;
                    // Where to open event posts is stored as NULL when it is null or empty, and
                    // otherwise as text of up to 50 characters.
                    myCommand.Parameters.Add("@EventPostWhereToOpen", SqlDbType.NVarChar, 50).Value =
                        (!String.IsNullOrEmpty(nps.EventPostWhereToOpen) ? (object)nps.EventPostWhereToOpen : (object)DBNull.Value);
                    myCommand.Parameters.Add("@CreatePostLogFile", SqlDbType.Bit).Value = nps.CreatePostLogFile;
                    // The mail defaults and event-mail subjects from here on are NVarChar(256) and
                    // map null or empty to NULL. The matching bodies further down use size -1.
                    myCommand.Parameters.Add("@DefaultPostFromMail", SqlDbType.NVarChar, 256).Value =
                        (!String.IsNullOrEmpty(nps.DefaultPostFromMail) ? (object)nps.DefaultPostFromMail : (object)DBNull.Value);
                    myCommand.Parameters.Add("@DefaultReplyTo", SqlDbType.NVarChar, 256).Value =
                        (!String.IsNullOrEmpty(nps.DefaultReplyTo) ? (object)nps.DefaultReplyTo : (object)DBNull.Value);
                    myCommand.Parameters.Add("@DefaultPostFromName", SqlDbType.NVarChar, 256).Value =
                        (!String.IsNullOrEmpty(nps.DefaultPostFromName) ? (object)nps.DefaultPostFromName : (object)DBNull.Value);
                    myCommand.Parameters.Add("@SubjectApprovalNeeded", SqlDbType.NVarChar, 256).Value =
                        (!String.IsNullOrEmpty(nps.SubjectApprovalNeeded) ? (object)nps.SubjectApprovalNeeded : (object)DBNull.Value);
                    myCommand.Parameters.Add("@SubjectEventRegistration", SqlDbType.NVarChar, 256).Value =
                        (!String.IsNullOrEmpty(nps.SubjectEventRegistration) ? (object)nps.SubjectEventRegistration : (object)DBNull.Value);
                    myCommand.Parameters.Add("@SubjectAwaitingApproval", SqlDbType.NVarChar, 256).Value =
                        (!String.IsNullOrEmpty(nps.SubjectAwaitingApproval) ? (object)nps.SubjectAwaitingApproval : (object)DBNull.Value);
                    myCommand.Parameters.Add("@SubjectConfirm", SqlDbType.NVarChar, 256).Value =
                        (!String.IsNullOrEmpty(nps.SubjectConfirm) ? (object)nps.SubjectConfirm : (object)DBNull.Value);
                    myCommand.Parameters.Add("@SubjectReject", SqlDbType.NVarChar, 256).Value =
                        (!String.IsNullOrEmpty(nps.SubjectReject) ? (object)nps.SubjectReject : (object)DBNull.Value);
                    myCommand.Parameters.Add("@SubjectVerify", SqlDbType.NVarChar, 256).Value =
                        (!String.IsNullOrEmpty(nps.SubjectVerify) ? (object)nps.SubjectVerify : (object)DBNull.Value);
                    myCommand.Parameters.Add("@SubjectPaymentRequest", SqlDbType.NVarChar, 256).Value =
                        (!String.IsNullOrEmpty(nps.SubjectPaymentRequest) ? (object)nps.SubjectPaymentRequest : (object)DBNull.Value);
                    // A size of -1 declares NVarChar(max), so the mail bodies are sent with no
                    // length cap, unlike the 256-character subjects paired with them.
                    myCommand.Parameters.Add("@TemplateApprovalNeeded", SqlDbType.NVarChar, -1).Value =
                        (!String.IsNullOrEmpty(nps.TemplateApprovalNeeded) ? (object)nps.TemplateApprovalNeeded : (object)DBNull.Value);
                    myCommand.Parameters.Add("@TemplateEventRegistration", SqlDbType.NVarChar, -1).Value =
                        (!String.IsNullOrEmpty(nps.TemplateEventRegistration) ? (object)nps.TemplateEventRegistration : (object)DBNull.Value);
                    myCommand.Parameters.Add("@TemplateAwaitingApproval", SqlDbType.NVarChar, -1).Value =
                        (!String.IsNullOrEmpty(nps.TemplateAwaitingApproval) ? (object)nps.TemplateAwaitingApproval : (object)DBNull.Value);
                    myCommand.Parameters.Add("@TemplateConfirm", SqlDbType.NVarChar, -1).Value =
                        (!String.IsNullOrEmpty(nps.TemplateConfirm) ? (object)nps.TemplateConfirm : (object)DBNull.Value);
                    myCommand.Parameters.Add("@TemplateReject", SqlDbType.NVarChar, -1).Value =
                        (!String.IsNullOrEmpty(nps.TemplateReject) ? (object)nps.TemplateReject : (object)DBNull.Value);
                    myCommand.Parameters.Add("@TemplateVerify", SqlDbType.NVarChar, -1).Value =
                        (!String.IsNullOrEmpty(nps.TemplateVerify) ? (object)nps.TemplateVerify : (object)DBNull.Value);
                    myCommand.Parameters.Add("@TemplatePaymentRequest", SqlDbType.NVarChar, -1).Value =
                        (!String.IsNullOrEmpty(nps.TemplatePaymentRequest) ? (object)nps.TemplatePaymentRequest : (object)DBNull.Value);
                    // The custom-field sort key is optional. With no value the column is NULL, so
                    // a field id of 0 remains different from no field.
                    myCommand.Parameters.Add("@OrderByCustomFieldID", SqlDbType.Int).Value = (nps.OrderByCustomFieldID.HasValue ? (object)nps.OrderByCustomFieldID : (object)DBNull.Value);
                    myCommand.Parameters.Add("@SendEventRegistrationInfoToArticleAuthor", SqlDbType.Bit).Value = nps.SendEventRegistrationInfoToArticleAuthor;

                    // This Bit sits between the event setting and the payment block in both the
                    // INSERT columns and the VALUES list; that shared position keeps the
                    // positional INSERT aligned.
                    myCommand.Parameters.Add("@GetAlreadyIndexedContent", SqlDbType.Bit).Value = nps.GetAlreadyIndexedContent;

                    // Both branches of the payment block add the same eleven parameters; only
                    // their values differ. The INSERT needs every one of them, and the derived SET
                    // list includes them all. An update with payments disabled therefore
                    // overwrites any stored payment details with NULL. Any value other than true
                    // takes the else branch.
                    if (nps.PaymentEnabled == true)
                    {
                        // Inside this branch the flag has already tested true, so the stored value
                        // is 1.
                        myCommand.Parameters.Add("@PaymentEnabled", SqlDbType.Bit).Value = nps.PaymentEnabled;
                        // The payment type is cast to byte for its TinyInt column, while the
                        // PayPal checks that follow compare the enum itself, not the byte.
                        myCommand.Parameters.Add("@PaymentType", SqlDbType.TinyInt).Value = (byte)nps.PaymentType;
                        // The PayPal key is kept only for the PayPal type and stored as NULL for
                        // any other, so saving a different type through the update branch discards
                        // a stored key. With PayPal selected the key is not null-checked, so it
                        // must be set.
                        if (nps.PaymentType == PaymentType.PayPal)
                            myCommand.Parameters.Add("@PayPalKey", SqlDbType.NVarChar, 4000).Value = nps.PayPalKey;
                        else
                            myCommand.Parameters.Add("@PayPalKey", SqlDbType.NVarChar, 4000).Value = DBNull.Value;
                        // Sandbox mode follows the same rule as the key: its Bit is stored for
                        // PayPal and NULL for every other type. A row written here therefore never
                        // carries a sandbox flag without the PayPal type.
                        if (nps.PaymentType == PaymentType.PayPal)
                            myCommand.Parameters.Add("@PayPalSandboxMode", SqlDbType.Bit).Value = nps.PayPalSandBoxMode;
                        else
                            myCommand.Parameters.Add("@PayPalSandboxMode", SqlDbType.Bit).Value = DBNull.Value;

                        // Region and country are declared at 8 characters in this branch and 128
                        // in the disabled branch. Size only limits values actually sent, and the
                        // disabled branch sends only NULL.
                        myCommand.Parameters.Add("@StoreRegion", SqlDbType.NVarChar, 8).Value = (!String.IsNullOrEmpty(nps.StoreRegion) ? (object)nps.StoreRegion : (object)DBNull.Value);
                        myCommand.Parameters.Add("@StoreCountry", SqlDbType.NVarChar, 8).Value = (!String.IsNullOrEmpty(nps.StoreCountry) ? (object)nps.StoreCountry : (object)DBNull.Value);

                        // The currency is sent as given with no null check, so an enabled payment
                        // setup needs a currency string.
                        myCommand.Parameters.Add("@PaymentCurrency", SqlDbType.NVarChar, 16).Value = nps.PaymentCurrency;
                        myCommand.Parameters.Add("@PaymentTaxType", SqlDbType.TinyInt).Value = (byte)nps.PaymentTaxType;
                        // Home country is kept only for the HomeStateOnly tax type and forced to
                        // NULL otherwise. With HomeStateOnly, a non-empty country is stored; with
                        // any other tax type the same input is dropped.
                        if (nps.PaymentTaxType == PaymentTaxType.HomeStateOnly)
                            myCommand.Parameters.Add("@HomeCountry", SqlDbType.NVarChar, 8).Value = nps.HomeCountry;
                        else
                            myCommand.Parameters.Add("@HomeCountry", SqlDbType.NVarChar, 8).Value = DBNull.Value;

                        // Home state has the same tax-type condition and also turns an empty
                        // string into NULL, while home country above passes an empty string
                        // through unchanged.
                        if (nps.PaymentTaxType == PaymentTaxType.HomeStateOnly)
                            myCommand.Parameters.Add("@HomeState", SqlDbType.NVarChar, 8).Value = (!String.IsNullOrEmpty(nps.HomeState) ? (object)nps.HomeState : (object)DBNull.Value);
                        else
                            myCommand.Parameters.Add("@HomeState", SqlDbType.NVarChar, 8).Value = DBNull.Value;

                        // The tax rate is stored whatever the tax type; only home country and home
                        // state depend on it.
                        myCommand.Parameters.Add("@TaxValue", SqlDbType.Decimal).Value = nps.TaxValue;
                    }
                    else
                    {
                        // With payments off, every payment column is written as NULL, the enable
                        // flag included, so a disabled state reads back as NULL rather than as 0.
                        myCommand.Parameters.Add("@PaymentEnabled", SqlDbType.Bit).Value = DBNull.Value;
                        myCommand.Parameters.Add("@PaymentType", SqlDbType.TinyInt).Value = DBNull.Value;
                        myCommand.Parameters.Add("@PayPalKey", SqlDbType.NVarChar, 4000).Value = DBNull.Value;
                        myCommand.Parameters.Add("@PayPalSandboxMode", SqlDbType.Bit).Value = DBNull.Value;
                        // These sizes differ from the enabled branch, which makes no difference
                        // for NULL values. What matters is that the same names are added, so both
                        // the INSERT and the SET list find them.
                        myCommand.Parameters.Add("@StoreRegion", SqlDbType.NVarChar, 128).Value = DBNull.Value;
                        myCommand.Parameters.Add("@StoreCountry", SqlDbType.NVarChar, 128).Value = DBNull.Value;
                        myCommand.Parameters.Add("@PaymentCurrency", SqlDbType.NVarChar, 16).Value = DBNull.Value;
                        myCommand.Parameters.Add("@PaymentTaxType", SqlDbType.TinyInt).Value = DBNull.Value;
                        myCommand.Parameters.Add("@HomeCountry", SqlDbType.NVarChar, 128).Value = DBNull.Value;
                        myCommand.Parameters.Add("@HomeState", SqlDbType.NVarChar, 128).Value = DBNull.Value;
                        myCommand.Parameters.Add("@TaxValue", SqlDbType.Decimal).Value = DBNull.Value;
                    }

                    // Filter and link options go back to plain one-to-one copying. In this group
                    // only CCEmailsForAuthors maps null to NULL.
                    myCommand.Parameters.Add("@FilterByCustomFields", SqlDbType.Bit).Value = nps.FilterByCustomFields;
                    // Related-article filtering is an enum stored as TinyInt through a byte cast,
                    // like the other enum settings.
                    myCommand.Parameters.Add("@FilterRelatedArticlesBy", SqlDbType.TinyInt).Value = (byte)nps.FilterRelatedArticlesBy;
                    myCommand.Parameters.Add("@CategoryInArticleLink", SqlDbType.Bit).Value = nps.CategoryInArticleLink;
                    // A null CC list is stored as NULL, while an empty string is kept as empty,
                    // because only null is tested.
                    myCommand.Parameters.Add("@CCEmailsForAuthors", SqlDbType.NVarChar, 256).Value = (nps.CCEmailsForAuthors != null ? (object)nps.CCEmailsForAuthors : (object)DBNull.Value);
                    myCommand.Parameters.Add("@ReplaceDNNTokens", SqlDbType.Bit).Value = nps.ReplaceDNNTokens;
                    myCommand.Parameters.Add("@ContactEmailByArticle", SqlDbType.Bit).Value = nps.ContactEmailByArticle;
                    // The editor type goes to TinyInt, while the two character limits after it are
                    // plain Ints with no range check.
                    myCommand.Parameters.Add("@TextEditorType", SqlDbType.TinyInt).Value = (byte)nps.TextEditorType;
                    myCommand.Parameters.Add("@TextEditorMaxChar", SqlDbType.Int).Value = nps.TextEditorMaxChar;
                    myCommand.Parameters.Add("@TextEditorArticleMaxChar", SqlDbType.Int).Value = nps.TextEditorArticleMaxChar;
                    myCommand.Parameters.Add("@DisplayMainArticleImageInGallery", SqlDbType.Bit).Value = nps.DisplayMainArticleImageInGallery;
                    // The two control-bar switches are separate Bits for list and details views
                    // and are stored independently.
                    myCommand.Parameters.Add("@ControlBarInArticleList", SqlDbType.Bit).Value = nps.ControlBarInArticleList;
                    myCommand.Parameters.Add("@ControlBarInArticleDetails", SqlDbType.Bit).Value = nps.ControlBarInArticleDetails;
                    // The comments list template maps null and empty to NULL, the same rule as the
                    // document, link and related-article templates.
                    myCommand.Parameters.Add("@ListCommentsTemplate", SqlDbType.NVarChar, 250).Value =
                        (!String.IsNullOrEmpty(nps.ListCommentsTemplate) ? (object)nps.ListCommentsTemplate : (object)DBNull.Value);

                    myCommand.Parameters.Add("@OpenArticleLinkInListMode", SqlDbType.Bit).Value = nps.OpenArticleLinkInListMode;
                    myCommand.Parameters.Add("@OverrideOnlyFiltersPassedByQueryString", SqlDbType.Bit).Value = nps.OverrideOnlyFiltersPassedByQueryString;
                    // Each contact-form field has a visible flag and a required flag stored as
                    // separate Bits. The pair is not reconciled here, so a field saved as required
                    // but not visible keeps both values.
                    myCommand.Parameters.Add("@ContactFormCompanyVisible", SqlDbType.Bit).Value = nps.ContactFormCompanyVisible;
                    myCommand.Parameters.Add("@ContactFormCompanyRequired", SqlDbType.Bit).Value = nps.ContactFormCompanyRequired;
                    myCommand.Parameters.Add("@ContactFormStreetVisible", SqlDbType.Bit).Value = nps.ContactFormStreetVisible;
                    myCommand.Parameters.Add("@ContactFormStreetRequired", SqlDbType.Bit).Value = nps.ContactFormStreetRequired;
                    myCommand.Parameters.Add("@ContactFormCityVisible", SqlDbType.Bit).Value = nps.ContactFormCityVisible;
                    myCommand.Parameters.Add("@ContactFormCityRequired", SqlDbType.Bit).Value = nps.ContactFormCityRequired;
                    myCommand.Parameters.Add("@ContactFormRegionVisible", SqlDbType.Bit).Value = nps.ContactFormRegionVisible;
                    myCommand.Parameters.Add("@ContactFormRegionRequired", SqlDbType.Bit).Value = nps.ContactFormRegionRequired;
                    myCommand.Parameters.Add("@ContactFormCountryVisible", SqlDbType.Bit).Value = nps.ContactFormCountryVisible;
                    myCommand.Parameters.Add("@ContactFormCountryRequired", SqlDbType.Bit).Value = nps.ContactFormCountryRequired;
                    myCommand.Parameters.Add("@ContactFormPostalCodeVisible", SqlDbType.Bit).Value = nps.ContactFormPostalCodeVisible;
                    myCommand.Parameters.Add("@ContactFormPostalCodeRequired", SqlDbType.Bit).Value = nps.ContactFormPostalCodeRequired;
                    myCommand.Parameters.Add("@ContactFormTelephoneVisible", SqlDbType.Bit).Value = nps.ContactFormTelephoneVisible;
                    myCommand.Parameters.Add("@ContactFormTelephoneRequired", SqlDbType.Bit).Value = nps.ContactFormTelephoneRequired;
                    myCommand.Parameters.Add("@ContactFormMobileVisible", SqlDbType.Bit).Value = nps.ContactFormMobileVisible;
                    myCommand.Parameters.Add("@ContactFormMobileRequired", SqlDbType.Bit).Value = nps.ContactFormMobileRequired;
                    myCommand.Parameters.Add("@ContactFormWebsiteVisible", SqlDbType.Bit).Value = nps.ContactFormWebsiteVisible;
                    myCommand.Parameters.Add("@ContactFormWebsiteRequired", SqlDbType.Bit).Value = nps.ContactFormWebsiteRequired;
                    myCommand.Parameters.Add("@ContactFormAddArticleUrl", SqlDbType.Bit).Value = nps.ContactFormAddArticleUrl;
                    myCommand.Parameters.Add("@QueryPermissionsPerArticles", SqlDbType.Bit).Value = nps.QueryPermissionsPerArticles;
                    myCommand.Parameters.Add("@QueryModulePermissions", SqlDbType.Bit).Value = nps.QueryModulePermissions;
                    // LinkedIn credentials use IsNullOrEmpty, so an empty client id or secret
                    // becomes NULL. The Twitter and Facebook keys differ: there an empty string is
                    // kept.
                    myCommand.Parameters.Add("@LinkedInClientID", SqlDbType.NVarChar, 250).Value = (!String.IsNullOrEmpty(nps.LinkedInClientID) ? (object)nps.LinkedInClientID : (object)DBNull.Value);
                    myCommand.Parameters.Add("@LinkedInClientSecret", SqlDbType.NVarChar, 250).Value = (!String.IsNullOrEmpty(nps.LinkedInClientSecret) ? (object)nps.LinkedInClientSecret : (object)DBNull.Value);
                    myCommand.Parameters.Add("@EnableLinkedIn", SqlDbType.Bit).Value = nps.EnableLinkedIn;
                    // The access token is declared at 1000 characters, four times the other
                    // LinkedIn values, so a long token is not cut at 250.
                    myCommand.Parameters.Add("@LinkedInAccessToken", SqlDbType.NVarChar, 1000).Value = (!String.IsNullOrEmpty(nps.LinkedInAccessToken) ? (object)nps.LinkedInAccessToken : (object)DBNull.Value);
                    myCommand.Parameters.Add("@LinkedInPostToID", SqlDbType.NVarChar, 250).Value = (!String.IsNullOrEmpty(nps.LinkedInPostToID) ? (object)nps.LinkedInPostToID : (object)DBNull.Value);
                    myCommand.Parameters.Add("@ModuleToOpenLinkedInDetails", SqlDbType.Int).Value = nps.ModuleToOpenLinkedInDetails;
                    myCommand.Parameters.Add("@UseAdminNoSkinUrl", SqlDbType.Bit).Value = nps.UseAdminNoSkinUrl;
                    // Both reCAPTCHA keys turn null or empty into NULL. The captcha switches that
                    // follow are stored whether or not keys are present.
                    myCommand.Parameters.Add("@GoogleRecaptchaSiteKey", SqlDbType.NVarChar, 250).Value = (!String.IsNullOrEmpty(nps.GoogleRecaptchaSiteKey) ? (object)nps.GoogleRecaptchaSiteKey : (object)DBNull.Value);
                    myCommand.Parameters.Add("@GoogleRecaptchaSecretKey", SqlDbType.NVarChar, 250).Value = (!String.IsNullOrEmpty(nps.GoogleRecaptchaSecretKey) ? (object)nps.GoogleRecaptchaSecretKey : (object)DBNull.Value);
                    myCommand.Parameters.Add("@ContactFormEnableCaptcha", SqlDbType.Bit).Value = nps.ContactFormEnableCaptcha;
                    myCommand.Parameters.Add("@FilterByArticlesOpenArticleDetails", SqlDbType.Bit).Value = nps.FilterByArticlesOpenArticleDetails;
                    myCommand.Parameters.Add("@EventRegistrationEnableCaptcha", SqlDbType.Bit).Value = nps.EventRegistrationEnableCaptcha;

                    // The double opt-in flag and the unregister notification texts follow the
                    // INSERT's order. The subject is capped at 256 characters, while the template,
                    // declared with size -1, has no cap.
                    myCommand.Parameters.Add("@DoubleOptInUserVerification", SqlDbType.Bit).Value = nps.DoubleOptInUserVerification;
                    myCommand.Parameters.Add("@SubjectUnregisterNotification", SqlDbType.NVarChar, 256).Value = (!String.IsNullOrEmpty(nps.SubjectUnregisterNotification) ? (object)nps.SubjectUnregisterNotification : (object)DBNull.Value);
                    myCommand.Parameters.Add("@TemplateUnregisterNotification", SqlDbType.NVarChar, -1).Value = (!String.IsNullOrEmpty(nps.TemplateUnregisterNotification) ? (object)nps.TemplateUnregisterNotification : (object)DBNull.Value);
                    myCommand.Parameters.Add("@AddCanonicalToOriginalRSSLink", SqlDbType.Bit).Value = nps.AddCanonicalToOriginalRSSLink;
                    myCommand.Parameters.Add("@CustomResxFolder", SqlDbType.NVarChar, 250).Value = (!String.IsNullOrEmpty(nps.CustomResxFolder) ? (object)nps.CustomResxFolder : (object)DBNull.Value);
                    // The profile id is short, at 64 characters, and an empty value is stored as
                    // NULL.
                    myCommand.Parameters.Add("@AddThisProfileId", SqlDbType.NVarChar, 64).Value = (!String.IsNullOrEmpty(nps.AddThisProfileId) ? (object)nps.AddThisProfileId : (object)DBNull.Value);
                    // This value is stored only when it is non-empty and contains the substring
                    // page; anything else becomes NULL. String.Contains is case-sensitive, so a
                    // value of Page is dropped, while newpage would be kept.
                    myCommand.Parameters.Add("@NotificationsLinkWhereToOpen", SqlDbType.NVarChar, 50).Value = (!String.IsNullOrEmpty(nps.NotificationsLinkWhereToOpen) && nps.NotificationsLinkWhereToOpen.Contains("page") ? (object)nps.NotificationsLinkWhereToOpen : (object)DBNull.Value);
                    myCommand.Parameters.Add("@NotificationSubjectNewArticle", SqlDbType.NVarChar, 256).Value = (!String.IsNullOrEmpty(nps.NotificationSubjectNewArticle) ? (object)nps.NotificationSubjectNewArticle : (object)DBNull.Value);
                    myCommand.Parameters.Add("@NotificationSubjectNewEvent", SqlDbType.NVarChar, 256).Value = (!String.IsNullOrEmpty(nps.NotificationSubjectNewEvent) ? (object)nps.NotificationSubjectNewEvent : (object)DBNull.Value);
                    myCommand.Parameters.Add("@NotificationSubjectEditArticle", SqlDbType.NVarChar, 256).Value = (!String.IsNullOrEmpty(nps.NotificationSubjectEditArticle) ? (object)nps.NotificationSubjectEditArticle : (object)DBNull.Value);
                    myCommand.Parameters.Add("@NotificationSubjectRequestForApproveArticle", SqlDbType.NVarChar, 256).Value = (!String.IsNullOrEmpty(nps.NotificationSubjectRequestForApproveArticle) ? (object)nps.NotificationSubjectRequestForApproveArticle : (object)DBNull.Value);
                    myCommand.Parameters.Add("@NotificationSubjectNewComment", SqlDbType.NVarChar, 256).Value = (!String.IsNullOrEmpty(nps.NotificationSubjectNewComment) ? (object)nps.NotificationSubjectNewComment : (object)DBNull.Value);
                    myCommand.Parameters.Add("@NotificationSubjectRequestForApproveComment", SqlDbType.NVarChar, 256).Value = (!String.IsNullOrEmpty(nps.NotificationSubjectRequestForApproveComment) ? (object)nps.NotificationSubjectRequestForApproveComment : (object)DBNull.Value);
                    // Notification bodies again use size -1 for NVarChar(max) and map null or
                    // empty to NULL, while their subjects above stop at 256 characters.
                    myCommand.Parameters.Add("@NotificationTemplateNewArticle", SqlDbType.NVarChar, -1).Value = (!String.IsNullOrEmpty(nps.NotificationTemplateNewArticle) ? (object)nps.NotificationTemplateNewArticle : (object)DBNull.Value);
                    myCommand.Parameters.Add("@NotificationTemplateNewEvent", SqlDbType.NVarChar, -1).Value = (!String.IsNullOrEmpty(nps.NotificationTemplateNewEvent) ? (object)nps.NotificationTemplateNewEvent : (object)DBNull.Value);
                    myCommand.Parameters.Add("@NotificationTemplateEditArticle", SqlDbType.NVarChar, -1).Value = (!String.IsNullOrEmpty(nps.NotificationTemplateEditArticle) ? (object)nps.NotificationTemplateEditArticle : (object)DBNull.Value);
                    myCommand.Parameters.Add("@NotificationTemplateRequestForApproveArticle", SqlDbType.NVarChar, -1).Value = (!String.IsNullOrEmpty(nps.NotificationTemplateRequestForApproveArticle) ? (object)nps.NotificationTemplateRequestForApproveArticle : (object)DBNull.Value);
                    myCommand.Parameters.Add("@NotificationTemplateNewComment", SqlDbType.NVarChar, -1).Value = (!String.IsNullOrEmpty(nps.NotificationTemplateNewComment) ? (object)nps.NotificationTemplateNewComment : (object)DBNull.Value);
                    myCommand.Parameters.Add("@NotificationTemplateRequestForApproveComment", SqlDbType.NVarChar, -1).Value = (!String.IsNullOrEmpty(nps.NotificationTemplateRequestForApproveComment) ? (object)nps.NotificationTemplateRequestForApproveComment : (object)DBNull.Value);
                    myCommand.Parameters.Add("@NotificationDefaultFromMail", SqlDbType.NVarChar, 256).Value = (!String.IsNullOrEmpty(nps.NotificationDefaultFromMail) ? (object)nps.NotificationDefaultFromMail : (object)DBNull.Value);
                    myCommand.Parameters.Add("@NotificationDefaultReplyTo", SqlDbType.NVarChar, 256).Value = (!String.IsNullOrEmpty(nps.NotificationDefaultReplyTo) ? (object)nps.NotificationDefaultReplyTo : (object)DBNull.Value);
                    myCommand.Parameters.Add("@NotificationDefaultFromName", SqlDbType.NVarChar, 256).Value = (!String.IsNullOrEmpty(nps.NotificationDefaultFromName) ? (object)nps.NotificationDefaultFromName : (object)DBNull.Value);
                    // The notification provider is written unconditionally through the byte cast,
                    // even when every notification text above is NULL.
                    myCommand.Parameters.Add("@NotificationProvider", SqlDbType.TinyInt).Value = (byte)nps.NotificationProvider;

                    // The RSS and AMP switches are copied as Bits, independent of the canonical
                    // ids and AMP template names that follow.
                    myCommand.Parameters.Add("@AddFacebookInstantArticleInRss", SqlDbType.Bit).Value = nps.AddFacebookInstantArticleInRss;
                    myCommand.Parameters.Add("@CreateAMPArticles", SqlDbType.Bit).Value = nps.CreateAMPArticles;
                    // Canonical link targets are optional tab and module ids. A null id becomes
                    // NULL, so a real id of 0 stays distinct from no target.
                    myCommand.Parameters.Add("@CanonicalLinksNewsTabId", SqlDbType.Int).Value = (!nps.CanonicalLinksNewsTabId.HasValue ? (object)DBNull.Value : nps.CanonicalLinksNewsTabId);
                    myCommand.Parameters.Add("@CanonicalLinksNewsModuleId", SqlDbType.Int).Value = (!nps.CanonicalLinksNewsModuleId.HasValue ? (object)DBNull.Value : nps.CanonicalLinksNewsModuleId);
                    myCommand.Parameters.Add("@AMPArticleTheme", SqlDbType.NVarChar, 250).Value = (!String.IsNullOrEmpty(nps.AMPArticleTheme) ? (object)nps.AMPArticleTheme : (object)DBNull.Value);
                    myCommand.Parameters.Add("@AMPArticleTemplate", SqlDbType.NVarChar, 250).Value = (!String.IsNullOrEmpty(nps.AMPArticleTemplate) ? (object)nps.AMPArticleTemplate : (object)DBNull.Value);

                    // The three metadata switches and their three template-selection switches are
                    // six independent Bits. The three template names after them become NULL when
                    // null or empty.
                    myCommand.Parameters.Add("@EnableOpenGraph", SqlDbType.Bit).Value = nps.EnableOpenGraph;
                    myCommand.Parameters.Add("@EnableTwitterCards", SqlDbType.Bit).Value = nps.EnableTwitterCards;
                    myCommand.Parameters.Add("@EnableStructuredData", SqlDbType.Bit).Value = nps.EnableStructuredData;
                    myCommand.Parameters.Add("@EnableOpenGraphTemplateSelection", SqlDbType.Bit).Value = nps.EnableOpenGraphTemplateSelection;
                    myCommand.Parameters.Add("@EnableTwitterCardsTemplateSelection", SqlDbType.Bit).Value = nps.EnableTwitterCardsTemplateSelection;
                    myCommand.Parameters.Add("@EnableStructuredDataTemplateSelection", SqlDbType.Bit).Value = nps.EnableStructuredDataTemplateSelection;
                    myCommand.Parameters.Add("@TwitterCardsTemplate", SqlDbType.NVarChar, 250).Value = (!String.IsNullOrEmpty(nps.TwitterCardsTemplate) ? (object)nps.TwitterCardsTemplate : (object)DBNull.Value);
                    myCommand.Parameters.Add("@OpenGraphTemplate", SqlDbType.NVarChar, 250).Value = (!String.IsNullOrEmpty(nps.OpenGraphTemplate) ? (object)nps.OpenGraphTemplate : (object)DBNull.Value);
                    myCommand.Parameters.Add("@StructuredDataTemplate", SqlDbType.NVarChar, 250).Value = (!String.IsNullOrEmpty(nps.StructuredDataTemplate) ? (object)nps.StructuredDataTemplate : (object)DBNull.Value);

                    // Consent options for the contact form and event registration are plain Bits,
                    // stored without regard to the captcha settings written earlier.
                    myCommand.Parameters.Add("@ContactFormTermsAndConditionsAgreement", SqlDbType.Bit).Value = nps.ContactFormTermsAndConditionsAgreement;
                    myCommand.Parameters.Add("@ContactFormEmailUseAgreement", SqlDbType.Bit).Value = nps.ContactFormEmailUseAgreement;

                    myCommand.Parameters.Add("@EventRegistrationTermsAndConditionsAgreement", SqlDbType.Bit).Value = nps.EventRegistrationTermsAndConditionsAgreement;
                    myCommand.Parameters.Add("@EventRegistrationEmailUseAgreement", SqlDbType.Bit).Value = nps.EventRegistrationEmailUseAgreement;

                    myCommand.Parameters.Add("@DisableApplicationCookies", SqlDbType.Bit).Value = nps.DisableApplicationCookies;
                    myCommand.Parameters.Add("@DisableSocialMediaBoxSharingButtons", SqlDbType.Bit).Value = nps.DisableSocialMediaBoxSharingButtons;

                    myCommand.Parameters.Add("@ShowCommentsGDPRComplianceAgreement", SqlDbType.Bit).Value = nps.ShowCommentsGDPRComplianceAgreement;

                    myCommand.Parameters.Add("@AuthorProfileUseHtmlEditor", SqlDbType.Bit).Value = nps.AuthorProfileUseHtmlEditor;

                    // Voting and token-replacement switches are copied one to one with no
                    // dependency between them.
                    myCommand.Parameters.Add("@EnableArticleVoting", SqlDbType.Bit).Value = nps.EnableArticleVoting;
                    myCommand.Parameters.Add("@ReplaceDNNSharpMyTokens", SqlDbType.Bit).Value = nps.ReplaceDNNSharpMyTokens;

                    // The workflow id is a plain Int with no null mapping, so the settings object
                    // must hold a number; 0 is written as 0.
                    myCommand.Parameters.Add("@WorkflowId", SqlDbType.Int).Value = nps.WorkflowId;
                    myCommand.Parameters.Add("@PreventArticleDeletion", SqlDbType.Bit).Value = nps.PreventArticleDeletion;
                    myCommand.Parameters.Add("@RedirectArticlesTo404", SqlDbType.Bit).Value = nps.RedirectArticlesTo404;
                    myCommand.Parameters.Add("@ContactFormAddArticleTitleToSubject", SqlDbType.Bit).Value = nps.ContactFormAddArticleTitleToSubject;
                    myCommand.Parameters.Add("@IncludePageNumberInPageTitle", SqlDbType.Bit).Value = nps.IncludePageNumberInPageTitle;
                    // This enum is cast to int rather than byte to match its Int parameter, so
                    // values beyond the byte range are kept here.
                    myCommand.Parameters.Add("@DirectPublishDefaultState", SqlDbType.Int).Value = (int)nps.DirectPublishDefaultState;

                    myCommand.Parameters.Add("@EnableWebpImages", SqlDbType.Bit).Value = nps.EnableWebpImages;
                    // WebP quality is stored as given, whether or not EnableWebpImages is true,
                    // and is not clamped.
                    myCommand.Parameters.Add("@WebpImageQuality", SqlDbType.Int).Value = nps.WebpImageQuality;

                    // These two redirect flags are separate Bits alongside RedirectArticlesTo404
                    // earlier, and any combination of them is stored.
                    myCommand.Parameters.Add("@RedirectToAnotherInstance", SqlDbType.Bit).Value = nps.RedirectToAnotherInstance;
                    myCommand.Parameters.Add("@RedirectArticlesToDNNErrorPage", SqlDbType.Bit).Value = nps.RedirectArticlesToDNNErrorPage;

                    // The sorting order goes to an Int parameter without a cast, so its C# value
                    // must convert to an integer.
                    myCommand.Parameters.Add("@CommentsSortingOrder", SqlDbType.Int).Value = nps.CommentsSortingOrder;

                    myCommand.Parameters.Add("@SimpleForumModuleIdToOpenTopic", SqlDbType.Int).Value = nps.SimpleForumModuleIdToOpenTopic;
                    myCommand.Parameters.Add("@SimpleForumTabIdToOpenTopic", SqlDbType.Int).Value = nps.SimpleForumTabIdToOpenTopic;
                    // Of the forum settings, only the default category may lack a value, which
                    // becomes NULL. The module and tab ids above it are always written as numbers.
                    myCommand.Parameters.Add("@SimpleForumDefaultCategory", SqlDbType.Int).Value = (!nps.SimpleForumDefaultCategory.HasValue ? (object)DBNull.Value : nps.SimpleForumDefaultCategory);
                    myCommand.Parameters.Add("@SimpleForumAllCategoriesDefault", SqlDbType.Bit).Value = nps.SimpleForumAllCategoriesDefault;

                    // CommentsPageSize is added last, matching its last place in both the column
                    // and VALUES lists. The SET list is built right after this, so a parameter
                    // added after BuildUpdateSetList runs would be left out of the UPDATE.
                    myCommand.Parameters.Add("@CommentsPageSize", SqlDbType.Int).Value = nps.CommentsPageSize;

                    // The batch returns no rows. Whether it inserted a row or found an existing
                    // one is not reported back to the caller.
                    // When asked to, an existing row is overwritten with the same values the
                    // INSERT would store; each parameter name matches its column name.
                    if (IfExistsUpdate)
                        myCommand.CommandText += Environment.NewLine + "ELSE" + Environment.NewLine + "BEGIN" + Environment.NewLine +
                            "UPDATE " + OwnerAndQualifier + @"easydnnnews_setting SET " + BuildUpdateSetList(myCommand) + Environment.NewLine +
                            "WHERE PortalID = @PortalID" + Environment.NewLine + "END";

                    // All parameters and the optional ELSE text are in place before this call,
                    // which sends the whole batch at once. If the server rejects a value, for
                    // example on a type or range error, SqlClient throws a SqlException here and
                    // the finally still disposes the command.
                    myCommand.ExecuteNonQuery();
                }
                finally
                {
                    // The command is disposed here whatever happened above, and the using block
                    // around it then disposes the connection.
                    if (myCommand != null)
                        myCommand.Dispose();
                }
            }

        }

        /// <summary>
        /// Builds the comma-separated assignment list for the UPDATE from the command's parameters,
        /// relying on each parameter name being its column name with an @ in front. The result
        /// depends entirely on what is in the collection when it is called.
        /// </summary>
        private static string BuildUpdateSetList(SqlCommand command)
        {
            // The builder's length also tells the loop whether any entry has been written yet,
            // which decides comma placement.
            StringBuilder sb = new StringBuilder();
            // SqlParameterCollection enumerates in insertion order, so the SET list names columns
            // in the order the parameters were added. That order has no effect on what the UPDATE
            // writes.
            foreach (SqlParameter p in command.Parameters)
            {
                // Dropping the first character removes the @ prefix; for example, @EnableTwitter
                // becomes EnableTwitter. Every name added above starts with @, which this step
                // depends on.
                string column = p.ParameterName.Substring(1);
                // The flag has no column, and PortalID is the key used in the WHERE clause, so
                // both are left out. The comparison is ordinal and case-sensitive, so a parameter
                // named @portalID would not be skipped.
                if (column == "IfExistsUpdate" || column == "PortalID")
                    continue;
                // A separator goes before every entry except the first. For three kept parameters
                // @A, @B and @C, the loop yields A = @A, B = @B, C = @C.
                if (sb.Length > 0)
                    sb.Append(", ");
                // Each entry assigns a column from its own parameter, so the UPDATE writes exactly
                // the values bound for the INSERT, including the NULLs produced by the DBNull
                // mappings above.
                sb.Append(column).Append(" = ").Append(p.ParameterName);
            }
            // With only the two skipped parameters present, the result would be an empty string
            // and the UPDATE would end in a bare SET. In this method the settings parameters are
            // all added first, so the list is never empty here.
            return sb.ToString();
        }
    }
}
