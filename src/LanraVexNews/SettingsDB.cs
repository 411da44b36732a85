/*
 * Saves the news settings of one module to GARRATRA_NewsModuleSettings, keyed by ModuleID, with
 * one SQL batch that updates the row when it exists and inserts it otherwise. The batch text is
 * built around the owner/qualifier prefix. Each setting from the NewsModuleSettings object is then
 * bound to a typed parameter, and the command runs once on a connection from
 * QuasaRiaConnectionManager. A setting column is named in three places in the SQL (the SET list,
 * the INSERT column list and the VALUES list) and bound once as a parameter, so a new setting
 * needs all four. Optional values become DBNull under rules that differ from field to field.
 */
using DotNetNuke.Common.Utilities;
using DotNetNuke.Services.Search;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using static EvriRen.Modules.LanraVexNews.SettingsController;

namespace EvriRen.Modules.LanraVexNews
{
    public static partial class SettingsDB
    {


        #region ModuleSettings

        /// <summary>
        /// Persists nms for nms.ModuleID. When the existence test finds a row with that ModuleID,
        /// the UPDATE overwrites the columns in its SET list; otherwise the INSERT adds a row.
        /// Nothing is returned, and the affected-row count from ExecuteNonQuery is dropped. SQL
        /// Server and connection errors are not caught here. They reach the caller after the
        /// finally block and the using block have disposed the command and the connection.
        /// </summary>
        public static void InsertUpdateNewsModuleSettings(NewsModuleSettings nms)
        {
            // The qualifier is concatenated directly in front of GARRATRA_NewsModuleSettings in all
            // three table references, with no separator added. Whatever it holds must already end
            // with any separator the table name needs. It becomes part of the SQL text, not a
            // parameter.
            string owner_qualifier = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            // The using block disposes the connection on every exit, including exceptions raised
            // while parameters are bound or while the batch runs. SqlCommand.ExecuteNonQuery needs
            // an open connection and nothing in this method calls Open, so GetDBConnection must
            // return a connection that is already open.
            using (SqlConnection c = QuasaRiaConnectionManager.GetDBConnection())
            {
                // T-SQL IF/ELSE takes one statement per branch, and the UPDATE and the INSERT are
                // single statements; a second statement in either branch would need BEGIN and END
                // around it. @ModuleID appears three times (the existence test, the UPDATE's WHERE
                // and the inserted values) but is bound only once. SqlClient matches the @names in
                // this text to the added parameters by name, not by position. CommentsPageSize
                // ends all three lists without a trailing comma, so a column appended after it
                // needs a comma added.
                SqlCommand cmd = new SqlCommand(@"
                if exists ( select * from " + owner_qualifier + @"GARRATRA_NewsModuleSettings 
						     where ModuleID=@ModuleID )
				    update " + owner_qualifier + @"GARRATRA_NewsModuleSettings 
				       set EnableTwitter=@EnableTwitter,
					       TwitterAccessToken=@TwitterAccessToken,
					       TwitterAccessSecret=@TwitterAccessSecret,
					       EnableFacebook=@EnableFacebook,
					       FacebookAccessToken=@FacebookAccessToken,
					       FacebookPostToIDAndToken=@FacebookPostToIDAndToken,
					       EnableJournal=@EnableJournal,
					       EnableJournalComment=@EnableJournalComment,
					       PostSubtitleToJournal=@PostSubtitleToJournal,
					       PostSummaryToJournal=@PostSummaryToJournal,
					       PostTitleToJournal=@PostTitleToJournal,
					       PostImageToJournal=@PostImageToJournal,
					       ModuleToOpenUserActivity=@ModuleToOpenUserActivity,
					       ModuleToOpenGroupActivity=@ModuleToOpenGroupActivity,
                         IsSocialInstance=@IsSocialInstance,
					       ModuleToOpenTwitterDetails=@ModuleToOpenTwitterDetails,
					       ModuleToOpenFacebookDetails=@ModuleToOpenFacebookDetails,
					       ArticleDisplayControl=@ArticleDisplayControl,
					       NumberOfPosts=@NumberOfPosts,
					       DisplayAsTable=@DisplayAsTable,
					       PostColumns=@PostColumns,
					       ColumnWidth=@ColumnWidth,
					       TotalNumberOfPosts=@TotalNumberOfPosts,
					       NumberOfPagerLinks=@NumberOfPagerLinks,
					       OpenInTab=@OpenInTab,
					       ShowPaging=@ShowPaging,
					       AllowComments=@AllowComments,
					       ShowWrittenComments=@ShowWrittenComments,
					       AllowArticleComments=@AllowArticleComments,
					       ShowCommentsRating=@ShowCommentsRating,
					       ShowThreadedComments=@ShowThreadedComments,
					       ApproveComments=@ApproveComments,
					       EnableCAPTCHA=@EnableCAPTCHA,
					       CommentsSource=@CommentsSource,
					       FacebookID=@FacebookID,
					       FacebookNumOfComments=@FacebookNumOfComments,
					       FacebookColorScheme=@FacebookColorScheme,
					       FacebookUserID=@FacebookUserID,
					       DisqusID=@DisqusID,
					       DisqusOnline=@DisqusOnline,
					       CommentsAvatarProvider=@CommentsAvatarProvider,
					       FeaturedArticles=@FeaturedArticles,
					       FeaturedOnTop=@FeaturedOnTop,
					       ShowAllCategories=@ShowAllCategories,
					       AutoAddChildCategories=@AutoAddChildCategories,
					       ShowAllAuthors=@ShowAllAuthors,
					       ShowOnlyEvents=@ShowOnlyEvents,
					       PastEventsLimitDays=@PastEventsLimitDays,
					       PastEventsLimit=@PastEventsLimit,
					       ModuleBoundToCategory=@ModuleBoundToCategory,
					       FilterByTags=@FilterByTags,
					       FilterByArticleID=@FilterByArticleID,
					       ShrinkThumb=@ShrinkThumb,
					       ShrinkMain=@ShrinkMain,
					       ThumbImageWidth=@ThumbImageWidth,
					       ThumbImageHeight=@ThumbImageHeight,
					       MainImageWidth=@MainImageWidth,
					       MainImageHeight=@MainImageHeight,
					       ArticleImageJpegQuality=@ArticleImageJpegQuality,
					       TokenLightBox=@TokenLightBox,
					       TokenTitle=@TokenTitle,
					       TokenDescription=@TokenDescription,
					       EnableGalleryIntegration=@EnableGalleryIntegration,
					       UseGalleryDefault=@UseGalleryDefault,
					       GalleryPosition=@GalleryPosition,
					       GalleryDisplayData=@GalleryDisplayData,
					       OrderPosts=@OrderPosts,
					       OrderPostsType=@OrderPostsType,
					       ArticleDetailsTemplate=@ArticleDetailsTemplate,
					       ArticleListTemplate=@ArticleListTemplate,
					       TemplatesFolder=@TemplatesFolder,
					       ArticleListTheme=@ArticleListTheme,
					       TemplatesFolderDetails=@TemplatesFolderDetails,
					       ArticleDetailsTheme=@ArticleDetailsTheme,
					       ArticleCommentsTemplate=@ArticleCommentsTemplate,
					       ArticleDetailsDisplayStyle=@ArticleDetailsDisplayStyle,
					       CommentsTheme=@CommentsTheme,
					       EnableThemeChange=@EnableThemeChange,
					       ShowInAllModules=@ShowInAllModules,
					       StaringArticle=@StaringArticle,
					       OpenLinksInPage=@OpenLinksInPage,
					       PassCategoryID=@PassCategoryID,
					       OpenCategoryFirstArticle=@OpenCategoryFirstArticle,
					       OpenFirstArticleByDate=@OpenFirstArticleByDate,
					       OpenCategoryArticleIfThereIsOnlyOne=@OpenCategoryArticleIfThereIsOnlyOne,
					       OpenArticleByDateIfThereIsOnlyOne=@OpenArticleByDateIfThereIsOnlyOne,
					       OpenFirstArticle=@OpenFirstArticle,
					       EnablePaidContent=@EnablePaidContent,
					       ShowCommentsOnPaidContent=@ShowCommentsOnPaidContent,
					       ShowImageGalleryOnPaidContent=@ShowImageGalleryOnPaidContent,
					       RelatedArticlesSorting=@RelatedArticlesSorting,
					       NumberOfRelatedArticles=@NumberOfRelatedArticles,
					       RSSUrl=@RSSUrl,
					       InsertImageIntoRSS=@InsertImageIntoRSS,
					       RssShowArticleImage=@RssShowArticleImage,
					       RSSNumberOfArticles=@RSSNumberOfArticles,
					       RSSNumberOfCharacters=@RSSNumberOfCharacters,
					       ShowRSSLink=@ShowRSSLink,
					       RSSArticleData=@RSSArticleData,
					       SubtitleLimit=@SubtitleLimit,
					       LimitTitleCharacters=@LimitTitleCharacters,
					       LimitSummaryCharacters=@LimitSummaryCharacters,
					       ArticleLimit=@ArticleLimit,
					       ArticleRating=@ArticleRating,
					       UserCanEditOnlyTheirArticles=@UserCanEditOnlyTheirArticles,
					       ShowDocumentsWithoutPermissions=@ShowDocumentsWithoutPermissions,
					       AuthorsCanEditTheirOwnProfile=@AuthorsCanEditTheirOwnProfile,
					       ShowAuthorsProfile=@ShowAuthorsProfile,
					       ShowAuthorsGroupProfile=@ShowAuthorsGroupProfile,
					       EnableAuthorAliases=@EnableAuthorAliases,
					       AuthorsCanEditTheirOwnGroup=@AuthorsCanEditTheirOwnGroup,
					       ImportedRSSShowAsLink=@ImportedRSSShowAsLink,
					       OpenRSSLinksInNewWindow=@OpenRSSLinksInNewWindow,
					       AddLinkToOriginalRSS=@AddLinkToOriginalRSS,
					       ResizeUploadImage=@ResizeUploadImage,
					       ImageResizeWidth=@ImageResizeWidth,
					       ImageResizeHeight=@ImageResizeHeight,
					       GalleryOrderByDesc=@GalleryOrderByDesc,
					       EnableRelatedArticles=@EnableRelatedArticles,
					       ApproveArticles=@ApproveArticles,
					       UseGeneralSettingsAll=@UseGeneralSettingsAll,
					       IsModuleSearchable=@IsModuleSearchable,
					       TokenResizeCrop=@TokenResizeCrop,
					       TokenCSSClass=@TokenCSSClass,
					       TokenWidth=@TokenWidth,
					       TokenHeight=@TokenHeight,
					       ApproveUpdatedArticles=@ApproveUpdatedArticles,
					       UserCanSeeOnlyTheirGalleries=@UserCanSeeOnlyTheirGalleries,
					       UserCanSeeOnlyTheirImages=@UserCanSeeOnlyTheirImages,
					       HideUnlocalizedItems=@HideUnlocalizedItems,
					       DynamicModuleConatinerTitle=@DynamicModuleConatinerTitle,
					       PermissionsPMSource=@PermissionsPMSource,
					       MainDisplayPMSource=@MainDisplayPMSource,
					       CommentsPMSource=@CommentsPMSource,
					       ArticlePMSource=@ArticlePMSource,
					       ArticleImagePMSource=@ArticleImagePMSource,
					       ImageInPostPMSource=@ImageInPostPMSource,
					       LanraVexGalleryIntegrationPMSource=@LanraVexGalleryIntegrationPMSource,
					       ThemePMSource=@ThemePMSource,
					       AdvancedArticlePMSource=@AdvancedArticlePMSource,
					       PaidContetPMSource=@PaidContetPMSource,
					       RelatedArticlesPrintRSSPMSource=@RelatedArticlesPrintRSSPMSource,
					       ContentFormatingPMSource=@ContentFormatingPMSource,
					       ImageUploadPMSource=@ImageUploadPMSource,
					       ArticleRatingApprovePMSource=@ArticleRatingApprovePMSource,
					       DNNSearchIntegrationPMSource=@DNNSearchIntegrationPMSource,
					       ImportedRSSPMSource=@ImportedRSSPMSource,
					       SocialSharingPMSource=@SocialSharingPMSource,
					       AuthorsProfilePMSource=@AuthorsProfilePMSource,
					       UserIDInLink=@UserIDInLink,
					       ArticleListDisplayStyle=@ArticleListDisplayStyle,
					       ArticleListTemplateGroup=@ArticleListTemplateGroup,
					       ArticleDetailsTemplateGroup=@ArticleDetailsTemplateGroup,
					       CustomFieldsPMSource=@CustomFieldsPMSource,
					       CFUserSelectionType=@CFUserSelectionType,
					       CFSelectedGroup=@CFSelectedGroup,
					       CFEnableGroupSelection=@CFEnableGroupSelection,
					       PublishDateValueType=@PublishDateValueType,
					       PublishDateValue=@PublishDateValue,
					       ExpireDateValueType=@ExpireDateValueType,
					       ExpireDateValueToAdd=@ExpireDateValueToAdd,
					       ExpireDateValue=@ExpireDateValue,
					       CategoriesSelectionExpanded=@CategoriesSelectionExpanded,
					       MainNewsPaginationType=@MainNewsPaginationType,
					       EventsAddEditFormDefault=@EventsAddEditFormDefault,
					       ShowArticles=@ShowArticles,
					       ShowCommentsFromAllPortals=@ShowCommentsFromAllPortals,
					       CFShowOnlyFilledItems=@CFShowOnlyFilledItems,
					       StripRSSHtml=@StripRSSHtml,
					       AutomaticallySetMainArticleImage=@AutomaticallySetMainArticleImage,
					       AutomaticallyDisplayGalleryInArticle=@AutomaticallyDisplayGalleryInArticle,
					       GalleryCategoryID=@GalleryCategoryID,
					       ListDocumentsTemplate=@ListDocumentsTemplate,
					       ListLinksTemplate=@ListLinksTemplate,
					       ListRelatedArticlesTemplate=@ListRelatedArticlesTemplate,
					       DetailsDocumentsTemplate=@DetailsDocumentsTemplate,
					       DetailsLinksTemplate=@DetailsLinksTemplate,
					       DetailsRelatedArticlesTemplate=@DetailsRelatedArticlesTemplate,
					       CropResizeMode=@CropResizeMode,
					       CanonicalURLPMSource=@CanonicalURLPMSource,
					       EnableCanonicalLink=@EnableCanonicalLink,
					       RestrictionByDateRange=@RestrictionByDateRange,
					       AdminFuturePostsVisible=@AdminFuturePostsVisible,
					       GetAlreadyIndexedContent=@GetAlreadyIndexedContent,
					       OrderByCustomFieldID=@OrderByCustomFieldID,
					       FilterByCustomFields=@FilterByCustomFields,
					       FilterRelatedArticlesBy=@FilterRelatedArticlesBy,
					       CategoryInArticleLink=@CategoryInArticleLink,
					       CCEmailsForAuthors=@CCEmailsForAuthors,
					       ReplaceDNNTokens=@ReplaceDNNTokens,
					       ContactEmailByArticle=@ContactEmailByArticle,
					       TextEditorType=@TextEditorType,
					       TextEditorMaxChar=@TextEditorMaxChar,
					       TextEditorArticleMaxChar=@TextEditorArticleMaxChar,
					       DisplayMainArticleImageInGallery=@DisplayMainArticleImageInGallery,
					       ControlBarInArticleList=@ControlBarInArticleList,
					       ControlBarInArticleDetails=@ControlBarInArticleDetails,
					       ListCommentsTemplate=@ListCommentsTemplate,
					       OpenArticleLinkInListMode=@OpenArticleLinkInListMode,
					       OverrideOnlyFiltersPassedByQueryString=@OverrideOnlyFiltersPassedByQueryString,
					       ContactFormCompanyVisible=@ContactFormCompanyVisible,
					       ContactFormCompanyRequired=@ContactFormCompanyRequired,
					       ContactFormStreetVisible=@ContactFormStreetVisible,
					       ContactFormStreetRequired=@ContactFormStreetRequired,
					       ContactFormCityVisible=@ContactFormCityVisible,
					       ContactFormCityRequired=@ContactFormCityRequired,
					       ContactFormRegionVisible=@ContactFormRegionVisible,
					       ContactFormRegionRequired=@ContactFormRegionRequired,
					       ContactFormCountryVisible=@ContactFormCountryVisible,
					       ContactFormCountryRequired=@ContactFormCountryRequired,
					       ContactFormPostalCodeVisible=@ContactFormPostalCodeVisible,
					       ContactFormPostalCodeRequired=@ContactFormPostalCodeRequired,
					       ContactFormTelephoneVisible=@ContactFormTelephoneVisible,
					       ContactFormTelephoneRequired=@ContactFormTelephoneRequired,
					       ContactFormMobileVisible=@ContactFormMobileVisible,
					       ContactFormMobileRequired=@ContactFormMobileRequired,
					       ContactFormWebsiteVisible=@ContactFormWebsiteVisible,
					       ContactFormWebsiteRequired=@ContactFormWebsiteRequired,
					       ContactFormAddArticleUrl=@ContactFormAddArticleUrl,
					       PerformanceSettingsPMSource=@PerformanceSettingsPMSource,
					       QueryPermissionsPerArticles=@QueryPermissionsPerArticles,
					       QueryModulePermissions=@QueryModulePermissions,
					       EnableLinkedIn=@EnableLinkedIn,
					       LinkedInAccessToken=@LinkedInAccessToken,
					       LinkedInPostToID=@LinkedInPostToID,
					       ModuleToOpenLinkedInDetails=@ModuleToOpenLinkedInDetails,
					       ContactFormEnableCaptcha=@ContactFormEnableCaptcha,
					       FilterByArticlesOpenArticleDetails=@FilterByArticlesOpenArticleDetails,
					       AddCanonicalToOriginalRSSLink=@AddCanonicalToOriginalRSSLink,
					       CustomResxFolder=@CustomResxFolder,
					       AddFacebookInstantArticleInRss=@AddFacebookInstantArticleInRss,
					       CreateAMPArticles=@CreateAMPArticles,
					       CanonicalLinksNewsTabId=@CanonicalLinksNewsTabId,
					       CanonicalLinksNewsModuleId=@CanonicalLinksNewsModuleId,
					       AMPArticleTheme=@AMPArticleTheme,
					       AMPArticleTemplate=@AMPArticleTemplate,
					       MetaAndStructuredDataPMSource=@MetaAndStructuredDataPMSource,
					       EnableOpenGraph=@EnableOpenGraph,
					       EnableTwitterCards=@EnableTwitterCards,
					       EnableStructuredData=@EnableStructuredData,
					       EnableOpenGraphTemplateSelection=@EnableOpenGraphTemplateSelection,
					       EnableTwitterCardsTemplateSelection=@EnableTwitterCardsTemplateSelection,
					       EnableStructuredDataTemplateSelection=@EnableStructuredDataTemplateSelection,
					       TwitterCardsTemplate=@TwitterCardsTemplate,
					       OpenGraphTemplate=@OpenGraphTemplate,
					       StructuredDataTemplate=@StructuredDataTemplate,
					       ContactFormTermsAndConditionsAgreement=@ContactFormTermsAndConditionsAgreement,
					       ContactFormEmailUseAgreement=@ContactFormEmailUseAgreement,
					       ShowCommentsGDPRComplianceAgreement=@ShowCommentsGDPRComplianceAgreement,
					       AuthorProfileUseHtmlEditor=@AuthorProfileUseHtmlEditor,
					       EnableArticleVoting=@EnableArticleVoting,
					       ReplaceDNNSharpMyTokens=@ReplaceDNNSharpMyTokens,
					       WorkflowId=@WorkflowId,
					       PreventArticleDeletion=@PreventArticleDeletion,
					       ContactFormAddArticleTitleToSubject=@ContactFormAddArticleTitleToSubject,
                                               DirectPublishDefaultState=@DirectPublishDefaultState,
					       EnableWebpImages=@EnableWebpImages,
					       WebpImageQuality=@WebpImageQuality,
					       UseANDOperatorByCategory=@UseANDOperatorByCategory,
					       RedirectToAnotherInstance=@RedirectToAnotherInstance,
					       CommentsSortingOrder=@CommentsSortingOrder,
					       SimpleForumModuleIdToOpenTopic=@SimpleForumModuleIdToOpenTopic,
					       SimpleForumTabIdToOpenTopic=@SimpleForumTabIdToOpenTopic,
					       SimpleForumDefaultCategory=@SimpleForumDefaultCategory,
					       SimpleForumAllCategoriesDefault=@SimpleForumAllCategoriesDefault,
							CommentsPageSize=@CommentsPageSize
				     where ModuleID=@ModuleID
			    else
				    INSERT INTO " + owner_qualifier + @"GARRATRA_NewsModuleSettings (
					    ModuleID,
					    EnableTwitter,
					    TwitterAccessToken,
					    TwitterAccessSecret,
					    EnableFacebook,
					    FacebookAccessToken,
					    FacebookPostToIDAndToken,
					    EnableJournal,
					    EnableJournalComment,
					    PostSubtitleToJournal,
					    PostSummaryToJournal,
					    PostTitleToJournal,
					    PostImageToJournal,
					    ModuleToOpenUserActivity,
					    ModuleToOpenGroupActivity,
					    IsSocialInstance,
					    ModuleToOpenTwitterDetails,
					    ModuleToOpenFacebookDetails,
					    ArticleDisplayControl,
					    NumberOfPosts,
					    DisplayAsTable,
					    PostColumns,
					    ColumnWidth,
					    TotalNumberOfPosts,
					    NumberOfPagerLinks,
					    OpenInTab,
					    ShowPaging,
					    AllowComments,
					    ShowWrittenComments,
					    AllowArticleComments,
					    ShowCommentsRating,
					    ShowThreadedComments,
					    ApproveComments,
					    EnableCAPTCHA,
					    CommentsSource,
					    FacebookID,
					    FacebookNumOfComments,
					    FacebookColorScheme,
					    FacebookUserID,
					    DisqusID,
					    DisqusOnline,
					    CommentsAvatarProvider,
					    FeaturedArticles,
					    FeaturedOnTop,
					    ShowAllCategories,
					    AutoAddChildCategories,
					    ShowAllAuthors,
					    ShowOnlyEvents,
					    PastEventsLimitDays,
					    PastEventsLimit,
					    ModuleBoundToCategory,
					    FilterByTags,
					    FilterByArticleID,
					    ShrinkThumb,
					    ShrinkMain,
					    ThumbImageWidth,
					    ThumbImageHeight,
					    MainImageWidth,
					    MainImageHeight,
					    ArticleImageJPEGQuality,
					    TokenLightBox,
					    TokenTitle,
					    TokenDescription,
					    EnableGalleryIntegration,
					    UseGalleryDefault,
					    GalleryPosition,
					    GalleryDisplayData,
					    OrderPosts,
					    OrderPostsType,
					    ArticleDetailsTemplate,
					    ArticleListTemplate,
					    TemplatesFolder,
					    ArticleListTheme,
					    TemplatesFolderDetails,
					    ArticleDetailsTheme,
					    ArticleCommentsTemplate,
					    ArticleDetailsDisplayStyle,
					    CommentsTheme,
					    EnableThemeChange,
					    ShowInAllModules,
					    StaringArticle,
					    OpenLinksInPage,
					    PassCategoryID,
					    OpenCategoryFirstArticle,
					    OpenFirstArticleByDate,
					    OpenCategoryArticleIfThereIsOnlyOne,
					    OpenArticleByDateIfThereIsOnlyOne,
					    OpenFirstArticle,
					    EnablePaidContent,
					    ShowCommentsOnPaidContent,
					    ShowImageGalleryOnPaidContent,
					    RelatedArticlesSorting,
					    NumberOfRelatedArticles,
					    RSSUrl,
					    InsertImageIntoRSS,
					    RssShowArticleImage,
					    RSSNumberOfArticles,
					    RSSNumberOfCharacters,
					    ShowRSSLink,
					    RSSArticleData,
					    SubtitleLimit,
					    LimitTitleCharacters,
					    LimitSummaryCharacters,
					    ArticleLimit,
					    ArticleRating,
					    UserCanEditOnlyTheirArticles,
					    ShowDocumentsWithoutPermissions,
					    AuthorsCanEditTheirOwnProfile,
					    ShowAuthorsProfile,
					    ShowAuthorsGroupProfile,
					    EnableAuthorAliases,
					    AuthorsCanEditTheirOwnGroup,
					    ImportedRSSShowAsLink,
					    OpenRSSLinksInNewWindow,
					    AddLinkToOriginalRSS,
					    ResizeUploadImage,
					    ImageResizeWidth,
					    ImageResizeHeight,
					    GalleryOrderByDesc,
					    EnableRelatedArticles,
					    ApproveArticles,
					    UseGeneralSettingsAll,
					    IsModuleSearchable,
					    TokenResizeCrop,
					    TokenCSSClass,
					    TokenWidth,
					    TokenHeight,
					    ApproveUpdatedArticles,
					    UserCanSeeOnlyTheirGalleries,
					    UserCanSeeOnlyTheirImages,
					    HideUnlocalizedItems,
					    DynamicModuleConatinerTitle,
					    PermissionsPMSource,
					    MainDisplayPMSource,
					    CommentsPMSource,
					    ArticlePMSource,
					    ArticleImagePMSource,
					    ImageInPostPMSource,
					    LanraVexGalleryIntegrationPMSource,
					    ThemePMSource,
					    AdvancedArticlePMSource,
					    PaidContetPMSource,
					    RelatedArticlesPrintRSSPMSource,
					    ContentFormatingPMSource,
					    ImageUploadPMSource,
					    ArticleRatingApprovePMSource,
					    DNNSearchIntegrationPMSource,
					    ImportedRSSPMSource,
					    SocialSharingPMSource,
					    AuthorsProfilePMSource,
					    UserIDInLink,
					    ArticleListDisplayStyle,
					    ArticleListTemplateGroup,
					    ArticleDetailsTemplateGroup,
					    CustomFieldsPMSource,
					    CFUserSelectionType,
					    CFSelectedGroup,
					    CFEnableGroupSelection,
					    PublishDateValueType,
					    PublishDateValue,
					    ExpireDateValueType,
					    ExpireDateValueToAdd,
					    ExpireDateValue,
					    CategoriesSelectionExpanded,
					    MainNewsPaginationType,
					    EventsAddEditFormDefault,
					    ShowArticles,
					    ShowCommentsFromAllPortals,
					    CFShowOnlyFilledItems,
					    StripRSSHtml,
					    AutomaticallySetMainArticleImage,
					    AutomaticallyDisplayGalleryInArticle,
					    GalleryCategoryID,
					    ListDocumentsTemplate,
					    ListLinksTemplate,
					    ListRelatedArticlesTemplate,
					    DetailsDocumentsTemplate,
					    DetailsLinksTemplate,
					    DetailsRelatedArticlesTemplate,
					    CropResizeMode,
					    CanonicalURLPMSource,
					    EnableCanonicalLink,
					    RestrictionByDateRange,
					    AdminFuturePostsVisible,
					    GetAlreadyIndexedContent,
					    OrderByCustomFieldID,
					    FilterByCustomFields,
					    FilterRelatedArticlesBy,
					    CategoryInArticleLink,
					    CCEmailsForAuthors,
					    ReplaceDNNTokens,
					    ContactEmailByArticle,
					    TextEditorType,
					    TextEditorMaxChar,
					    TextEditorArticleMaxChar,
					    DisplayMainArticleImageInGallery,
					    ControlBarInArticleList,
					    ControlBarInArticleDetails,
					    ListCommentsTemplate,
					    OpenArticleLinkInListMode,
					    OverrideOnlyFiltersPassedByQueryString,
					    ContactFormCompanyVisible,
					    ContactFormCompanyRequired,
					    ContactFormStreetVisible,
					    ContactFormStreetRequired,
					    ContactFormCityVisible,
					    ContactFormCityRequired,
					    ContactFormRegionVisible,
					    ContactFormRegionRequired,
					    ContactFormCountryVisible,
					    ContactFormCountryRequired,
					    ContactFormPostalCodeVisible,
					    ContactFormPostalCodeRequired,
					    ContactFormTelephoneVisible,
					    ContactFormTelephoneRequired,
					    ContactFormMobileVisible,
					    ContactFormMobileRequired,
					    ContactFormWebsiteVisible,
					    ContactFormWebsiteRequired,
					    ContactFormAddArticleUrl,
					    PerformanceSettingsPMSource,
					    QueryPermissionsPerArticles,
					    QueryModulePermissions,
					    EnableLinkedIn,
					    LinkedInAccessToken,
					    LinkedInPostToID,
					    ModuleToOpenLinkedInDetails,
					    ContactFormEnableCaptcha,
					    FilterByArticlesOpenArticleDetails,
					    AddCanonicalToOriginalRSSLink,
					    CustomResxFolder,
					    AddFacebookInstantArticleInRss,
					    CreateAMPArticles,
					    CanonicalLinksNewsTabId,
					    CanonicalLinksNewsModuleId,
					    AMPArticleTheme,
					    AMPArticleTemplate,
					    MetaAndStructuredDataPMSource,
					    EnableOpenGraph,
					    EnableTwitterCards,
					    EnableStructuredData,
					    EnableOpenGraphTemplateSelection,
					    EnableTwitterCardsTemplateSelection,
					    EnableStructuredDataTemplateSelection,
					    TwitterCardsTemplate,
					    OpenGraphTemplate,
					    StructuredDataTemplate,
					    ContactFormTermsAndConditionsAgreement,
					    ContactFormEmailUseAgreement,
					    ShowCommentsGDPRComplianceAgreement,
					    AuthorProfileUseHtmlEditor,
					    EnableArticleVoting,
					    ReplaceDNNSharpMyTokens,
					    WorkflowId,
					    PreventArticleDeletion,
					    ContactFormAddArticleTitleToSubject,
					    DirectPublishDefaultState,
					    EnableWebpImages,
					    WebpImageQuality,
					    UseANDOperatorByCategory,
					    RedirectToAnotherInstance,
					    CommentsSortingOrder,
					    SimpleForumModuleIdToOpenTopic,
					    SimpleForumTabIdToOpenTopic,
					    SimpleForumDefaultCategory,
					    SimpleForumAllCategoriesDefault,
						CommentsPageSize
				    )
				    values (
					    @ModuleID,
					    @EnableTwitter,
					    @TwitterAccessToken,
					    @TwitterAccessSecret,
					    @EnableFacebook,
					    @FacebookAccessToken,
					    @FacebookPostToIDAndToken,
					    @EnableJournal,
					    @EnableJournalComment,
					    @PostSubtitleToJournal,
					    @PostSummaryToJournal,
					    @PostTitleToJournal,
					    @PostImageToJournal,
					    @ModuleToOpenUserActivity,
					    @ModuleToOpenGroupActivity,
					    @IsSocialInstance,
					    @ModuleToOpenTwitterDetails,
					    @ModuleToOpenFacebookDetails,
					    @ArticleDisplayControl,
					    @NumberOfPosts,
					    @DisplayAsTable,
					    @PostColumns,
					    @ColumnWidth,
					    @TotalNumberOfPosts,
					    @NumberOfPagerLinks,
					    @OpenInTab,
					    @ShowPaging,
					    @AllowComments,
					    @ShowWrittenComments,
					    @AllowArticleComments,
					    @ShowCommentsRating,
					    @ShowThreadedComments,
					    @ApproveComments,
					    @EnableCAPTCHA,
					    @CommentsSource,
					    @FacebookID,
					    @FacebookNumOfComments,
					    @FacebookColorScheme,
					    @FacebookUserID,
					    @DisqusID,
					    @DisqusOnline,
					    @CommentsAvatarProvider,
					    @FeaturedArticles,
					    @FeaturedOnTop,
					    @ShowAllCategories,
					    @AutoAddChildCategories,
					    @ShowAllAuthors,
					    @ShowOnlyEvents,
					    @PastEventsLimitDays,
					    @PastEventsLimit,
					    @ModuleBoundToCategory,
					    @FilterByTags,
					    @FilterByArticleID,
					    @ShrinkThumb,
					    @ShrinkMain,
					    @ThumbImageWidth,
					    @ThumbImageHeight,
					    @MainImageWidth,
					    @MainImageHeight,
					    @ArticleImageJpegQuality,
					    @TokenLightBox,
					    @TokenTitle,
					    @TokenDescription,
					    @EnableGalleryIntegration,
					    @UseGalleryDefault,
					    @GalleryPosition,
					    @GalleryDisplayData,
					    @OrderPosts,
					    @OrderPostsType,
					    @ArticleDetailsTemplate,
					    @ArticleListTemplate,
					    @TemplatesFolder,
					    @ArticleListTheme,
					    @TemplatesFolderDetails,
					    @ArticleDetailsTheme,
					    @ArticleCommentsTemplate,
					    @ArticleDetailsDisplayStyle,
					    @CommentsTheme,
					    @EnableThemeChange,
					    @ShowInAllModules,
					    @StaringArticle,
					    @OpenLinksInPage,
					    @PassCategoryID,
					    @OpenCategoryFirstArticle,
					    @OpenFirstArticleByDate,
					    @OpenCategoryArticleIfThereIsOnlyOne,
					    @OpenArticleByDateIfThereIsOnlyOne,
					    @OpenFirstArticle,
					    @EnablePaidContent,
					    @ShowCommentsOnPaidContent,
					    @ShowImageGalleryOnPaidContent,
					    @RelatedArticlesSorting,
					    @NumberOfRelatedArticles,
					    @RSSUrl,
					    @InsertImageIntoRSS,
					    @RssShowArticleImage,
					    @RSSNumberOfArticles,
					    @RSSNumberOfCharacters,
					    @ShowRSSLink,
					    @RSSArticleData,
					    @SubtitleLimit,
					    @LimitTitleCharacters,
					    @LimitSummaryCharacters,
					    @ArticleLimit,
					    @ArticleRating,
					    @UserCanEditOnlyTheirArticles,
					    @ShowDocumentsWithoutPermissions,
					    @AuthorsCanEditTheirOwnProfile,
					    @ShowAuthorsProfile,
					    @ShowAuthorsGroupProfile,
					    @EnableAuthorAliases,
					    @AuthorsCanEditTheirOwnGroup,
					    @ImportedRSSShowAsLink,
					    @OpenRSSLinksInNewWindow,
					    @AddLinkToOriginalRSS,
					    @ResizeUploadImage,
					    @ImageResizeWidth,
					    @ImageResizeHeight,
					    @GalleryOrderByDesc,
					    @EnableRelatedArticles,
					    @ApproveArticles,
					    @UseGeneralSettingsAll,
					    @IsModuleSearchable,
					    @TokenResizeCrop,
					    @TokenCSSClass,
					    @TokenWidth,
					    @TokenHeight,
					    @ApproveUpdatedArticles,
					    @UserCanSeeOnlyTheirGalleries,
					    @UserCanSeeOnlyTheirImages,
					    @HideUnlocalizedItems,
					    @DynamicModuleConatinerTitle,
					    @PermissionsPMSource,
					    @MainDisplayPMSource,
					    @CommentsPMSource,
					    @ArticlePMSource,
					    @ArticleImagePMSource,
					    @ImageInPostPMSource,
					    @LanraVexGalleryIntegrationPMSource,
					    @ThemePMSource,
					    @AdvancedArticlePMSource,
					    @PaidContetPMSource,
					    @RelatedArticlesPrintRSSPMSource,
					    @ContentFormatingPMSource,
					    @ImageUploadPMSource,
					    @ArticleRatingApprovePMSource,
					    @DNNSearchIntegrationPMSource,
					    @ImportedRSSPMSource,
					    @SocialSharingPMSource,
					    @AuthorsProfilePMSource,
					    @UserIDInLink,
					    @ArticleListDisplayStyle,
					    @ArticleListTemplateGroup,
					    @ArticleDetailsTemplateGroup,
					    @CustomFieldsPMSource,
					    @CFUserSelectionType,
					    @CFSelectedGroup,
					    @CFEnableGroupSelection,
					    @PublishDateValueType,
					    @PublishDateValue,
					    @ExpireDateValueType,
					    @ExpireDateValueToAdd,
					    @ExpireDateValue,
					    @CategoriesSelectionExpanded,
					    @MainNewsPaginationType,
					    @EventsAddEditFormDefault,
					    @ShowArticles,
					    @ShowCommentsFromAllPortals,
					    @CFShowOnlyFilledItems,
					    @StripRSSHtml,
					    @AutomaticallySetMainArticleImage,
					    @AutomaticallyDisplayGalleryInArticle,
					    @GalleryCategoryID,
					    @ListDocumentsTemplate,
					    @ListLinksTemplate,
					    @ListRelatedArticlesTemplate,
					    @DetailsDocumentsTemplate,
					    @DetailsLinksTemplate,
					    @DetailsRelatedArticlesTemplate,
					    @CropResizeMode,
					    @CanonicalURLPMSource,
					    @EnableCanonicalLink,
					    @RestrictionByDateRange,
					    @AdminFuturePostsVisible,
					    @GetAlreadyIndexedContent,
					    @OrderByCustomFieldID,
					    @FilterByCustomFields,
					    @FilterRelatedArticlesBy,
					    @CategoryInArticleLink,
					    @CCEmailsForAuthors,
					    @ReplaceDNNTokens,
					    @ContactEmailByArticle,
					    @TextEditorType,
					    @TextEditorMaxChar,
					    @TextEditorArticleMaxChar,
					    @DisplayMainArticleImageInGallery,
					    @ControlBarInArticleList,
					    @ControlBarInArticleDetails,
					    @ListCommentsTemplate,
					    @OpenArticleLinkInListMode,
					    @OverrideOnlyFiltersPassedByQueryString,
					    @ContactFormCompanyVisible,
					    @ContactFormCompanyRequired,
					    @ContactFormStreetVisible,
					    @ContactFormStreetRequired,
					    @ContactFormCityVisible,
					    @ContactFormCityRequired,
					    @ContactFormRegionVisible,
					    @ContactFormRegionRequired,
					    @ContactFormCountryVisible,
					    @ContactFormCountryRequired,
					    @ContactFormPostalCodeVisible,
					    @ContactFormPostalCodeRequired,
					    @ContactFormTelephoneVisible,
					    @ContactFormTelephoneRequired,
					    @ContactFormMobileVisible,
					    @ContactFormMobileRequired,
					    @ContactFormWebsiteVisible,
					    @ContactFormWebsiteRequired,
					    @ContactFormAddArticleUrl,
					    @PerformanceSettingsPMSource,
					    @QueryPermissionsPerArticles,
					    @QueryModulePermissions,
					    @EnableLinkedIn,
					    @LinkedInAccessToken,
					    @LinkedInPostToID,
					    @ModuleToOpenLinkedInDetails,
					    @ContactFormEnableCaptcha,
					    @FilterByArticlesOpenArticleDetails,
					    @AddCanonicalToOriginalRSSLink,
					    @CustomResxFolder,
					    @AddFacebookInstantArticleInRss,
					    @CreateAMPArticles,
					    @CanonicalLinksNewsTabId,
					    @CanonicalLinksNewsModuleId,
					    @AMPArticleTheme,
					    @AMPArticleTemplate,
					    @MetaAndStructuredDataPMSource,
					    @EnableOpenGraph,
					    @EnableTwitterCards,
					    @EnableStructuredData,
					    @EnableOpenGraphTemplateSelection,
					    @EnableTwitterCardsTemplateSelection,
					    @EnableStructuredDataTemplateSelection,
					    @TwitterCardsTemplate,
					    @OpenGraphTemplate,
					    @StructuredDataTemplate,
					    @ContactFormTermsAndConditionsAgreement,
					    @ContactFormEmailUseAgreement,
					    @ShowCommentsGDPRComplianceAgreement,
					    @AuthorProfileUseHtmlEditor,
					    @EnableArticleVoting,
					    @ReplaceDNNSharpMyTokens,
					    @WorkflowID,
					    @PreventArticleDeletion,
					    @ContactFormAddArticleTitleToSubject,
                        @DirectPublishDefaultState,
					    @EnableWebpImages,
					    @WebpImageQuality,
					    @UseANDOperatorByCategory,
					    @RedirectToAnotherInstance,
					    @CommentsSortingOrder,
					    @SimpleForumModuleIdToOpenTopic,
					    @SimpleForumTabIdToOpenTopic,
					    @SimpleForumDefaultCategory,
					    @SimpleForumAllCategoriesDefault,
						@CommentsPageSize
                    )", c);
                // The try/finally only guarantees that the command is disposed; with no catch,
                // exceptions leave the method unchanged. All parameters are bound before anything
                // is sent, so an exception thrown during binding means the database has not been
                // touched.
                try
                {
                    // ModuleID is the row key for the whole batch and is not checked against
                    // anything here. When no row carries this value yet, the ELSE branch inserts
                    // one for it.
                    cmd.Parameters.Add("@ModuleID", SqlDbType.Int).Value = nms.ModuleID;
                    // Bit parameters such as this one send true as 1 and false as 0. The flags are
                    // bound one by one with no conditions between them, so a flag is stored even
                    // when another flag turns its feature off.
                    cmd.Parameters.Add("@EnableTwitter", SqlDbType.Bit).Value = nms.EnableTwitter;
                    // Explicit null checks like this one are needed because SqlClient treats a
                    // parameter whose Value is a CLR null as not supplied, and the batch then
                    // fails on that name; DBNull.Value is what sends SQL NULL. An empty string is
                    // not null here, so it is stored as an empty string, unlike the fields further
                    // down that use String.IsNullOrEmpty. The size 250 caps what is sent: a longer
                    // string reaches the column as its first 250 characters, without an error.
                    if (nms.TwitterAccessToken == null)
                        cmd.Parameters.Add("@TwitterAccessToken", SqlDbType.NVarChar, 250).Value = DBNull.Value;
                    else
                        cmd.Parameters.Add("@TwitterAccessToken", SqlDbType.NVarChar, 250).Value = nms.TwitterAccessToken;
                    // Like the access token, the secret travels as a parameter value and never
                    // becomes part of the SQL text, so its characters need no escaping; only the
                    // owner qualifier is spliced into the text.
                    if (nms.TwitterAccessSecret == null)
                        cmd.Parameters.Add("@TwitterAccessSecret", SqlDbType.NVarChar, 250).Value = DBNull.Value;
                    else
                        cmd.Parameters.Add("@TwitterAccessSecret", SqlDbType.NVarChar, 250).Value = nms.TwitterAccessSecret;
                    cmd.Parameters.Add("@EnableFacebook", SqlDbType.Bit).Value = nms.EnableFacebook;
                    // FacebookAccessToken follows the same null-to-DBNull rule with the same
                    // 250-character size; a 300-character token is stored as its first 250
                    // characters, and no error is raised.
                    if (nms.FacebookAccessToken == null)
                        cmd.Parameters.Add("@FacebookAccessToken", SqlDbType.NVarChar, 250).Value = DBNull.Value;
                    else
                        cmd.Parameters.Add("@FacebookAccessToken", SqlDbType.NVarChar, 250).Value = nms.FacebookAccessToken;
                    // FacebookPostToIDAndToken has size 350, larger than the 250 of the other
                    // social strings, so a 400-character value reaches the column as its first 350
                    // characters. Null becomes DBNull, while an empty string is stored as an empty
                    // string.
                    if (nms.FacebookPostToIDAndToken == null)
                        cmd.Parameters.Add("@FacebookPostToIDAndToken", SqlDbType.NVarChar, 350).Value = DBNull.Value;
                    else
                        cmd.Parameters.Add("@FacebookPostToIDAndToken", SqlDbType.NVarChar, 350).Value = nms.FacebookPostToIDAndToken;
                    // The journal flags from EnableJournal through PostImageToJournal are bound
                    // unconditionally. A save with EnableJournal false still writes the current
                    // values of the other five.
                    cmd.Parameters.Add("@EnableJournal", SqlDbType.Bit).Value = nms.EnableJournal;
                    cmd.Parameters.Add("@EnableJournalComment", SqlDbType.Bit).Value = nms.EnableJournalComment;
                    cmd.Parameters.Add("@PostSubtitleToJournal", SqlDbType.Bit).Value = nms.PostSubtitleToJournal;
                    cmd.Parameters.Add("@PostSummaryToJournal", SqlDbType.Bit).Value = nms.PostSummaryToJournal;
                    cmd.Parameters.Add("@PostTitleToJournal", SqlDbType.Bit).Value = nms.PostTitleToJournal;
                    cmd.Parameters.Add("@PostImageToJournal", SqlDbType.Bit).Value = nms.PostImageToJournal;
                    // ModuleToOpenUserActivity and the neighbouring ModuleToOpen values are sent
                    // as plain Int values with no mapping to NULL, so 0 or -1 is written exactly
                    // as given. Compare RestrictionByDateRange further down, where values of 0 and
                    // below become NULL.
                    cmd.Parameters.Add("@ModuleToOpenUserActivity", SqlDbType.Int).Value = nms.ModuleToOpenUserActivity;
                    cmd.Parameters.Add("@ModuleToOpenGroupActivity", SqlDbType.Int).Value = nms.ModuleToOpenGroupActivity;
                    cmd.Parameters.Add("@IsSocialInstance", SqlDbType.Bit).Value = nms.IsSocialInstance;
                    cmd.Parameters.Add("@ModuleToOpenTwitterDetails", SqlDbType.Int).Value = nms.ModuleToOpenTwitterDetails;
                    cmd.Parameters.Add("@ModuleToOpenFacebookDetails", SqlDbType.Int).Value = nms.ModuleToOpenFacebookDetails;
                    // Unlike the token fields above, this string and the other NVarChar parameters
                    // bound without a DBNull branch must be non-null when the method is called. A
                    // null would leave the parameter unsupplied, the whole batch would fail, and
                    // neither the update nor the insert would be applied.
                    cmd.Parameters.Add("@ArticleDisplayControl", SqlDbType.NVarChar, 50).Value = nms.ArticleDisplayControl;
                    // NumberOfPosts, PostColumns, ColumnWidth, TotalNumberOfPosts and
                    // NumberOfPagerLinks pass through without any range check, so a caller that
                    // sends 0 or a negative count gets that exact number stored. Any limits must
                    // be applied before this method is called.
                    cmd.Parameters.Add("@NumberOfPosts", SqlDbType.Int).Value = nms.NumberOfPosts;
                    cmd.Parameters.Add("@DisplayAsTable", SqlDbType.Bit).Value = nms.DisplayAsTable;
                    cmd.Parameters.Add("@PostColumns", SqlDbType.Int).Value = nms.PostColumns;
                    cmd.Parameters.Add("@ColumnWidth", SqlDbType.Int).Value = nms.ColumnWidth;
                    cmd.Parameters.Add("@TotalNumberOfPosts", SqlDbType.Int).Value = nms.TotalNumberOfPosts;
                    cmd.Parameters.Add("@NumberOfPagerLinks", SqlDbType.Int).Value = nms.NumberOfPagerLinks;
                    // OpenInTab is bound as NVarChar(50), not as Bit, so the column keeps whatever
                    // string the settings object holds, cut to 50 characters if longer.
                    cmd.Parameters.Add("@OpenInTab", SqlDbType.NVarChar, 50).Value = nms.OpenInTab;
                    cmd.Parameters.Add("@ShowPaging", SqlDbType.Bit).Value = nms.ShowPaging;
                    cmd.Parameters.Add("@AllowComments", SqlDbType.Bit).Value = nms.AllowComments;
                    cmd.Parameters.Add("@ShowWrittenComments", SqlDbType.Bit).Value = nms.ShowWrittenComments;
                    cmd.Parameters.Add("@AllowArticleComments", SqlDbType.Bit).Value = nms.AllowArticleComments;
                    cmd.Parameters.Add("@ShowCommentsRating", SqlDbType.Bit).Value = nms.ShowCommentsRating;
                    cmd.Parameters.Add("@ShowThreadedComments", SqlDbType.Bit).Value = nms.ShowThreadedComments;
                    cmd.Parameters.Add("@ApproveComments", SqlDbType.Bit).Value = nms.ApproveComments;
                    cmd.Parameters.Add("@EnableCAPTCHA", SqlDbType.Bit).Value = nms.EnableCAPTCHA;
                    // CommentsSource and the Facebook and Disqus strings after it are each capped
                    // at 50 characters by their parameter size. Like ArticleDisplayControl, none
                    // of them has a DBNull branch; DisqusOnline is the only Bit in this run.
                    cmd.Parameters.Add("@CommentsSource", SqlDbType.NVarChar, 50).Value = nms.CommentsSource;
                    cmd.Parameters.Add("@FacebookID", SqlDbType.NVarChar, 50).Value = nms.FacebookID;
                    // FacebookNumOfComments is bound as text, not as Int, so the count travels as
                    // a string and no numeric check happens on the way to the column.
                    cmd.Parameters.Add("@FacebookNumOfComments", SqlDbType.NVarChar, 50).Value = nms.FacebookNumOfComments;
                    cmd.Parameters.Add("@FacebookColorScheme", SqlDbType.NVarChar, 50).Value = nms.FacebookColorScheme;
                    cmd.Parameters.Add("@FacebookUserID", SqlDbType.NVarChar, 50).Value = nms.FacebookUserID;
                    cmd.Parameters.Add("@DisqusID", SqlDbType.NVarChar, 50).Value = nms.DisqusID;
                    cmd.Parameters.Add("@DisqusOnline", SqlDbType.Bit).Value = nms.DisqusOnline;
                    cmd.Parameters.Add("@CommentsAvatarProvider", SqlDbType.NVarChar, 50).Value = nms.CommentsAvatarProvider;
                    // FeaturedArticles and FeaturedOnTop are stored independently: FeaturedOnTop
                    // true with FeaturedArticles false is written exactly as given, because this
                    // method adjusts no combination of flags.
                    cmd.Parameters.Add("@FeaturedArticles", SqlDbType.Bit).Value = nms.FeaturedArticles;
                    cmd.Parameters.Add("@FeaturedOnTop", SqlDbType.Bit).Value = nms.FeaturedOnTop;
                    cmd.Parameters.Add("@ShowAllCategories", SqlDbType.Bit).Value = nms.ShowAllCategories;
                    cmd.Parameters.Add("@AutoAddChildCategories", SqlDbType.Bit).Value = nms.AutoAddChildCategories;
                    cmd.Parameters.Add("@ShowAllAuthors", SqlDbType.Bit).Value = nms.ShowAllAuthors;
                    cmd.Parameters.Add("@ShowOnlyEvents", SqlDbType.Bit).Value = nms.ShowOnlyEvents;
                    // PastEventsLimitDays goes in as an Int and PastEventsLimit as a string of at
                    // most 50 characters. Both are written on every save whatever ShowOnlyEvents
                    // holds, because each parameter is bound unconditionally.
                    cmd.Parameters.Add("@PastEventsLimitDays", SqlDbType.Int).Value = nms.PastEventsLimitDays;
                    cmd.Parameters.Add("@PastEventsLimit", SqlDbType.NVarChar, 50).Value = nms.PastEventsLimit;
                    // ModuleBoundToCategory is a plain Int with no DBNull branch, so a module with
                    // no category binding has to be represented by an ordinary integer the caller
                    // chooses; this method forwards it unchanged.
                    cmd.Parameters.Add("@ModuleBoundToCategory", SqlDbType.Int).Value = nms.ModuleBoundToCategory;
                    cmd.Parameters.Add("@FilterByTags", SqlDbType.Bit).Value = nms.FilterByTags;
                    cmd.Parameters.Add("@FilterByArticleID", SqlDbType.Bit).Value = nms.FilterByArticleID;
                    cmd.Parameters.Add("@ShrinkThumb", SqlDbType.Bit).Value = nms.ShrinkThumb;
                    cmd.Parameters.Add("@ShrinkMain", SqlDbType.Bit).Value = nms.ShrinkMain;
                    // The four image dimensions are sent unchecked: a width or height of 0 is
                    // stored as 0, and code that later reads these values gets 0 back.
                    cmd.Parameters.Add("@ThumbImageWidth", SqlDbType.Int).Value = nms.ThumbImageWidth;
                    cmd.Parameters.Add("@ThumbImageHeight", SqlDbType.Int).Value = nms.ThumbImageHeight;
                    cmd.Parameters.Add("@MainImageWidth", SqlDbType.Int).Value = nms.MainImageWidth;
                    cmd.Parameters.Add("@MainImageHeight", SqlDbType.Int).Value = nms.MainImageHeight;
                    // ArticleImageJpegQuality is whatever Int the object holds; nothing clamps it
                    // to a quality range here, so 150 or -1 would be stored as is.
                    cmd.Parameters.Add("@ArticleImageJpegQuality", SqlDbType.Int).Value = nms.ArticleImageJpegQuality;
                    cmd.Parameters.Add("@TokenLightBox", SqlDbType.Bit).Value = nms.TokenLightBox;
                    cmd.Parameters.Add("@TokenTitle", SqlDbType.Bit).Value = nms.TokenTitle;
                    cmd.Parameters.Add("@TokenDescription", SqlDbType.Bit).Value = nms.TokenDescription;
                    cmd.Parameters.Add("@EnableGalleryIntegration", SqlDbType.Bit).Value = nms.EnableGalleryIntegration;
                    cmd.Parameters.Add("@UseGalleryDefault", SqlDbType.Bit).Value = nms.UseGalleryDefault;
                    // GalleryPosition, GalleryDisplayData, OrderPosts and OrderPostsType are free
                    // strings of up to 50 characters. This batch only stores them as text; none of
                    // them orders or filters anything in the SQL here.
                    cmd.Parameters.Add("@GalleryPosition", SqlDbType.NVarChar, 50).Value = nms.GalleryPosition;
                    cmd.Parameters.Add("@GalleryDisplayData", SqlDbType.NVarChar, 50).Value = nms.GalleryDisplayData;
                    cmd.Parameters.Add("@OrderPosts", SqlDbType.NVarChar, 50).Value = nms.OrderPosts;
                    cmd.Parameters.Add("@OrderPostsType", SqlDbType.NVarChar, 50).Value = nms.OrderPostsType;
                    // Template, folder and display-style names use two sizes.
                    // ArticleDetailsTemplate, ArticleListTemplate, both template folders and
                    // ArticleDetailsDisplayStyle are capped at 150 characters; the three themes
                    // and ArticleCommentsTemplate at 250. A 200-character TemplatesFolder would be
                    // stored as its first 150 characters.
                    cmd.Parameters.Add("@ArticleDetailsTemplate", SqlDbType.NVarChar, 150).Value = nms.ArticleDetailsTemplate;
                    cmd.Parameters.Add("@ArticleListTemplate", SqlDbType.NVarChar, 150).Value = nms.ArticleListTemplate;
                    cmd.Parameters.Add("@TemplatesFolder", SqlDbType.NVarChar, 150).Value = nms.TemplatesFolder;
                    cmd.Parameters.Add("@ArticleListTheme", SqlDbType.NVarChar, 250).Value = nms.ArticleListTheme;
                    cmd.Parameters.Add("@TemplatesFolderDetails", SqlDbType.NVarChar, 150).Value = nms.TemplatesFolderDetails;
                    cmd.Parameters.Add("@ArticleDetailsTheme", SqlDbType.NVarChar, 250).Value = nms.ArticleDetailsTheme;
                    cmd.Parameters.Add("@ArticleCommentsTemplate", SqlDbType.NVarChar, 250).Value = nms.ArticleCommentsTemplate;
                    cmd.Parameters.Add("@ArticleDetailsDisplayStyle", SqlDbType.NVarChar, 150).Value = nms.ArticleDetailsDisplayStyle;
                    cmd.Parameters.Add("@CommentsTheme", SqlDbType.NVarChar, 250).Value = nms.CommentsTheme;
                    cmd.Parameters.Add("@EnableThemeChange", SqlDbType.Bit).Value = nms.EnableThemeChange;
                    cmd.Parameters.Add("@ShowInAllModules", SqlDbType.Bit).Value = nms.ShowInAllModules;
                    // StaringArticle is forwarded as an Int exactly as the object holds it; no
                    // lookup against existing articles is made here.
                    cmd.Parameters.Add("@StaringArticle", SqlDbType.Int).Value = nms.StaringArticle;
                    cmd.Parameters.Add("@OpenLinksInPage", SqlDbType.NVarChar, 50).Value = nms.OpenLinksInPage;
                    cmd.Parameters.Add("@PassCategoryID", SqlDbType.Bit).Value = nms.PassCategoryID;
                    cmd.Parameters.Add("@OpenCategoryFirstArticle", SqlDbType.Bit).Value = nms.OpenCategoryFirstArticle;
                    cmd.Parameters.Add("@OpenFirstArticleByDate", SqlDbType.Bit).Value = nms.OpenFirstArticleByDate;
                    cmd.Parameters.Add("@OpenCategoryArticleIfThereIsOnlyOne", SqlDbType.Bit).Value = nms.OpenCategoryArticleIfThereIsOnlyOne;
                    cmd.Parameters.Add("@OpenArticleByDateIfThereIsOnlyOne", SqlDbType.Bit).Value = nms.OpenArticleByDateIfThereIsOnlyOne;
                    cmd.Parameters.Add("@OpenFirstArticle", SqlDbType.Bit).Value = nms.OpenFirstArticle;
                    cmd.Parameters.Add("@EnablePaidContent", SqlDbType.Bit).Value = nms.EnablePaidContent;
                    cmd.Parameters.Add("@ShowCommentsOnPaidContent", SqlDbType.Bit).Value = nms.ShowCommentsOnPaidContent;
                    cmd.Parameters.Add("@ShowImageGalleryOnPaidContent", SqlDbType.Bit).Value = nms.ShowImageGalleryOnPaidContent;
                    // RelatedArticlesSorting is text of at most 50 characters and
                    // NumberOfRelatedArticles an unchecked Int. Both are written even when
                    // EnableRelatedArticles, bound further down, is false.
                    cmd.Parameters.Add("@RelatedArticlesSorting", SqlDbType.NVarChar, 50).Value = nms.RelatedArticlesSorting;
                    cmd.Parameters.Add("@NumberOfRelatedArticles", SqlDbType.Int).Value = nms.NumberOfRelatedArticles;
                    // RSSUrl is capped at 50 characters, well below the 250 of the theme names, so
                    // a 70-character address would be saved as its first 50 characters without any
                    // error.
                    cmd.Parameters.Add("@RSSUrl", SqlDbType.NVarChar, 50).Value = nms.RSSUrl;
                    cmd.Parameters.Add("@InsertImageIntoRSS", SqlDbType.Bit).Value = nms.InsertImageIntoRSS;
                    cmd.Parameters.Add("@RssShowArticleImage", SqlDbType.Bit).Value = nms.RssShowArticleImage;
                    // RSSNumberOfArticles and RSSNumberOfCharacters are unchecked Ints: 0 is
                    // stored as 0 rather than being turned into NULL.
                    cmd.Parameters.Add("@RSSNumberOfArticles", SqlDbType.Int).Value = nms.RSSNumberOfArticles;
                    cmd.Parameters.Add("@RSSNumberOfCharacters", SqlDbType.Int).Value = nms.RSSNumberOfCharacters;
                    cmd.Parameters.Add("@ShowRSSLink", SqlDbType.Bit).Value = nms.ShowRSSLink;
                    cmd.Parameters.Add("@RSSArticleData", SqlDbType.NVarChar, 50).Value = nms.RSSArticleData;
                    // SubtitleLimit, LimitTitleCharacters, LimitSummaryCharacters and ArticleLimit
                    // are stored as given. This method gives 0 no special meaning, so whatever 0
                    // means for these limits is decided by the code that reads them.
                    cmd.Parameters.Add("@SubtitleLimit", SqlDbType.Int).Value = nms.SubtitleLimit;
                    cmd.Parameters.Add("@LimitTitleCharacters", SqlDbType.Int).Value = nms.LimitTitleCharacters;
                    cmd.Parameters.Add("@LimitSummaryCharacters", SqlDbType.Int).Value = nms.LimitSummaryCharacters;
                    cmd.Parameters.Add("@ArticleLimit", SqlDbType.Int).Value = nms.ArticleLimit;
                    cmd.Parameters.Add("@ArticleRating", SqlDbType.Bit).Value = nms.ArticleRating;
                    cmd.Parameters.Add("@UserCanEditOnlyTheirArticles", SqlDbType.Bit).Value = nms.UserCanEditOnlyTheirArticles;
                    cmd.Parameters.Add("@ShowDocumentsWithoutPermissions", SqlDbType.Bit).Value = nms.ShowDocumentsWithoutPermissions;
                    cmd.Parameters.Add("@AuthorsCanEditTheirOwnProfile", SqlDbType.Bit).Value = nms.AuthorsCanEditTheirOwnProfile;
                    cmd.Parameters.Add("@ShowAuthorsProfile", SqlDbType.Bit).Value = nms.ShowAuthorsProfile;
                    cmd.Parameters.Add("@ShowAuthorsGroupProfile", SqlDbType.Bit).Value = nms.ShowAuthorsGroupProfile;
                    cmd.Parameters.Add("@EnableAuthorAliases", SqlDbType.Bit).Value = nms.EnableAuthorAliases;
                    cmd.Parameters.Add("@AuthorsCanEditTheirOwnGroup", SqlDbType.Bit).Value = nms.AuthorsCanEditTheirOwnGroup;
                    cmd.Parameters.Add("@ImportedRSSShowAsLink", SqlDbType.Bit).Value = nms.ImportedRSSShowAsLink;
                    cmd.Parameters.Add("@OpenRSSLinksInNewWindow", SqlDbType.Bit).Value = nms.OpenRSSLinksInNewWindow;
                    cmd.Parameters.Add("@AddLinkToOriginalRSS", SqlDbType.Bit).Value = nms.AddLinkToOriginalRSS;
                    // ResizeUploadImage is stored next to ImageResizeWidth and ImageResizeHeight
                    // with no link between them. The dimensions are written even when resizing is
                    // off, and a width of 0 with resizing on is saved too.
                    cmd.Parameters.Add("@ResizeUploadImage", SqlDbType.Bit).Value = nms.ResizeUploadImage;
                    cmd.Parameters.Add("@ImageResizeWidth", SqlDbType.Int).Value = nms.ImageResizeWidth;
                    cmd.Parameters.Add("@ImageResizeHeight", SqlDbType.Int).Value = nms.ImageResizeHeight;
                    cmd.Parameters.Add("@GalleryOrderByDesc", SqlDbType.Bit).Value = nms.GalleryOrderByDesc;
                    cmd.Parameters.Add("@EnableRelatedArticles", SqlDbType.Bit).Value = nms.EnableRelatedArticles;
                    cmd.Parameters.Add("@ApproveArticles", SqlDbType.Bit).Value = nms.ApproveArticles;
                    cmd.Parameters.Add("@UseGeneralSettingsAll", SqlDbType.Bit).Value = nms.UseGeneralSettingsAll;
                    cmd.Parameters.Add("@IsModuleSearchable", SqlDbType.Bit).Value = nms.IsModuleSearchable;
                    cmd.Parameters.Add("@TokenResizeCrop", SqlDbType.Bit).Value = nms.TokenResizeCrop;
                    cmd.Parameters.Add("@TokenCSSClass", SqlDbType.NVarChar, 50).Value = nms.TokenCSSClass;
                    cmd.Parameters.Add("@TokenWidth", SqlDbType.Int).Value = nms.TokenWidth;
                    cmd.Parameters.Add("@TokenHeight", SqlDbType.Int).Value = nms.TokenHeight;
                    cmd.Parameters.Add("@ApproveUpdatedArticles", SqlDbType.Bit).Value = nms.ApproveUpdatedArticles;
                    cmd.Parameters.Add("@UserCanSeeOnlyTheirGalleries", SqlDbType.Bit).Value = nms.UserCanSeeOnlyTheirGalleries;
                    cmd.Parameters.Add("@UserCanSeeOnlyTheirImages", SqlDbType.Bit).Value = nms.UserCanSeeOnlyTheirImages;
                    cmd.Parameters.Add("@HideUnlocalizedItems", SqlDbType.Bit).Value = nms.HideUnlocalizedItems;
                    cmd.Parameters.Add("@DynamicModuleConatinerTitle", SqlDbType.Bit).Value = nms.DynamicModuleConatinerTitle;
                    // The PMSource flags from PermissionsPMSource through AuthorsProfilePMSource
                    // are one Bit each. Their parameter names match the SQL column names one to
                    // one, including the spelling of PaidContetPMSource. Renaming a property does
                    // not rename the parameter or the column, since both are string literals.
                    cmd.Parameters.Add("@PermissionsPMSource", SqlDbType.Bit).Value = nms.PermissionsPMSource;
                    cmd.Parameters.Add("@MainDisplayPMSource", SqlDbType.Bit).Value = nms.MainDisplayPMSource;
                    cmd.Parameters.Add("@CommentsPMSource", SqlDbType.Bit).Value = nms.CommentsPMSource;
                    cmd.Parameters.Add("@ArticlePMSource", SqlDbType.Bit).Value = nms.ArticlePMSource;
                    cmd.Parameters.Add("@ArticleImagePMSource", SqlDbType.Bit).Value = nms.ArticleImagePMSource;
                    cmd.Parameters.Add("@ImageInPostPMSource", SqlDbType.Bit).Value = nms.ImageInPostPMSource;
                    cmd.Parameters.Add("@LanraVexGalleryIntegrationPMSource", SqlDbType.Bit).Value = nms.LanraVexGalleryIntegrationPMSource;
                    cmd.Parameters.Add("@ThemePMSource", SqlDbType.Bit).Value = nms.ThemePMSource;
                    cmd.Parameters.Add("@AdvancedArticlePMSource", SqlDbType.Bit).Value = nms.AdvancedArticlePMSource;
                    cmd.Parameters.Add("@PaidContetPMSource", SqlDbType.Bit).Value = nms.PaidContetPMSource;
                    cmd.Parameters.Add("@RelatedArticlesPrintRSSPMSource", SqlDbType.Bit).Value = nms.RelatedArticlesPrintRSSPMSource;
                    cmd.Parameters.Add("@ContentFormatingPMSource", SqlDbType.Bit).Value = nms.ContentFormatingPMSource;
                    cmd.Parameters.Add("@ImageUploadPMSource", SqlDbType.Bit).Value = nms.ImageUploadPMSource;
                    cmd.Parameters.Add("@ArticleRatingApprovePMSource", SqlDbType.Bit).Value = nms.ArticleRatingApprovePMSource;
                    cmd.Parameters.Add("@DNNSearchIntegrationPMSource", SqlDbType.Bit).Value = nms.DNNSearchIntegrationPMSource;
                    cmd.Parameters.Add("@ImportedRSSPMSource", SqlDbType.Bit).Value = nms.ImportedRSSPMSource;
                    cmd.Parameters.Add("@SocialSharingPMSource", SqlDbType.Bit).Value = nms.SocialSharingPMSource;
                    cmd.Parameters.Add("@AuthorsProfilePMSource", SqlDbType.Bit).Value = nms.AuthorsProfilePMSource;
                    cmd.Parameters.Add("@UserIDInLink", SqlDbType.Bit).Value = nms.UserIDInLink;
                    // ArticleListDisplayStyle has no DBNull branch, while the two template-group
                    // strings right after it do. This one must be non-null on every save; those
                    // two may be null.
                    cmd.Parameters.Add("@ArticleListDisplayStyle", SqlDbType.NVarChar, 150).Value = nms.ArticleListDisplayStyle;
                    // A null template group is stored as NULL, but an empty string stays an empty
                    // string, because the test is != null rather than the String.IsNullOrEmpty
                    // used for the list and detail templates further down. The (object) cast gives
                    // both branches of the conditional a common type.
                    cmd.Parameters.Add("@ArticleListTemplateGroup", SqlDbType.NVarChar, 150).Value = nms.ArticleListTemplateGroup != null ? nms.ArticleListTemplateGroup : (object)DBNull.Value;
                    // Same rule as the list template group: null becomes NULL and an empty string
                    // is kept as it is.
                    cmd.Parameters.Add("@ArticleDetailsTemplateGroup", SqlDbType.NVarChar, 150).Value = nms.ArticleDetailsTemplateGroup != null ? nms.ArticleDetailsTemplateGroup : (object)DBNull.Value;
                    cmd.Parameters.Add("@CustomFieldsPMSource", SqlDbType.Bit).Value = nms.CustomFieldsPMSource;
                    // No cast is applied before this TinyInt parameter, unlike the (byte) casts
                    // used for MainNewsPaginationType and others. Conversion to tinyint is left to
                    // SqlClient when the batch runs, so a value it cannot convert surfaces from
                    // ExecuteNonQuery rather than here.
                    cmd.Parameters.Add("@CFUserSelectionType", SqlDbType.TinyInt).Value = nms.CFUserSelectionType;
                    // CFSelectedGroup is nullable: null is sent as DBNull, and a held value is
                    // boxed as its plain number, so 7 goes in as 7. PublishDateValue just below
                    // uses the same == null test, and ExpireDateValue the equivalent HasValue
                    // test.
                    if (nms.CFSelectedGroup == null)
                        cmd.Parameters.Add("@CFSelectedGroup", SqlDbType.Int).Value = DBNull.Value;
                    else
                        cmd.Parameters.Add("@CFSelectedGroup", SqlDbType.Int).Value = nms.CFSelectedGroup;
                    // CFEnableGroupSelection is written even when CFSelectedGroup was sent as
                    // NULL; this method does not require a group when selection is enabled.
                    cmd.Parameters.Add("@CFEnableGroupSelection", SqlDbType.Bit).Value = nms.CFEnableGroupSelection;
                    // PublishDateValueType is bound as TinyInt without a cast, like
                    // CFUserSelectionType. The date bound next is written independently of it, so
                    // a type and a date that disagree are stored as they are.
                    cmd.Parameters.Add("@PublishDateValueType", SqlDbType.TinyInt).Value = nms.PublishDateValueType;
                    // SqlDbType.DateTime accepts a narrower range than .NET DateTime, so a
                    // non-null DateTime.MinValue here would fail when ExecuteNonQuery converts it.
                    // A null is sent as DBNull and stored as NULL.
                    if (nms.PublishDateValue == null)
                        cmd.Parameters.Add("@PublishDateValue", SqlDbType.DateTime).Value = DBNull.Value;
                    else
                        cmd.Parameters.Add("@PublishDateValue", SqlDbType.DateTime).Value = nms.PublishDateValue;
                    cmd.Parameters.Add("@ExpireDateValueType", SqlDbType.TinyInt).Value = nms.ExpireDateValueType;
                    // ExpireDateValueToAdd is always written, even when ExpireDateValue is null;
                    // an amount of 0 is stored as 0.
                    cmd.Parameters.Add("@ExpireDateValueToAdd", SqlDbType.Int).Value = nms.ExpireDateValueToAdd;
                    // HasValue here is the same test as == null on a nullable: an unset expiry
                    // date is stored as NULL, and the DateTime range limit above applies to a set
                    // one.
                    if (!nms.ExpireDateValue.HasValue)
                        cmd.Parameters.Add("@ExpireDateValue", SqlDbType.DateTime).Value = DBNull.Value;
                    else
                        cmd.Parameters.Add("@ExpireDateValue", SqlDbType.DateTime).Value = nms.ExpireDateValue;
                    cmd.Parameters.Add("@CategoriesSelectionExpanded", SqlDbType.Bit).Value = nms.CategoriesSelectionExpanded;
                    // The (byte) cast narrows the value before it is bound as TinyInt. When the
                    // value lies outside 0 to 255, an unchecked build keeps only the low eight
                    // bits, so 300 would be stored as 44 with no error.
                    cmd.Parameters.Add("@MainNewsPaginationType", SqlDbType.TinyInt).Value = (byte)nms.MainNewsPaginationType;
                    // EventsAddEditFormDefault goes through the same (byte) narrowing before
                    // binding as TinyInt.
                    cmd.Parameters.Add("@EventsAddEditFormDefault", SqlDbType.TinyInt).Value = (byte)nms.EventsAddEditFormDefault;
                    cmd.Parameters.Add("@ShowArticles", SqlDbType.Bit).Value = nms.ShowArticles;
                    cmd.Parameters.Add("@ShowCommentsFromAllPortals", SqlDbType.Bit).Value = nms.ShowCommentsFromAllPortals;
                    cmd.Parameters.Add("@CFShowOnlyFilledItems", SqlDbType.Bit).Value = nms.CFShowOnlyFilledItems;
                    cmd.Parameters.Add("@StripRSSHtml", SqlDbType.Bit).Value = nms.StripRSSHtml;
                    cmd.Parameters.Add("@AutomaticallySetMainArticleImage", SqlDbType.Bit).Value = nms.AutomaticallySetMainArticleImage;
                    cmd.Parameters.Add("@AutomaticallyDisplayGalleryInArticle", SqlDbType.Bit).Value = nms.AutomaticallyDisplayGalleryInArticle;
                    // GalleryCategoryID == null sends DBNull, and any other value sends its
                    // number; the (object) cast on the value branch lets both branches of the
                    // conditional share a type. The parameter type is set to Int explicitly, so
                    // the NULL goes out as an int NULL.
                    cmd.Parameters.Add("@GalleryCategoryID", SqlDbType.Int).Value = nms.GalleryCategoryID == null ? DBNull.Value : (object)nms.GalleryCategoryID;
                    // String.IsNullOrEmpty maps both null and an empty string to NULL, so a
                    // template cleared to an empty string reads back as NULL. The same mapping is
                    // used for the other list and detail templates, ListCommentsTemplate, the
                    // LinkedIn strings, CustomResxFolder, the AMP strings and the three meta
                    // templates.
                    cmd.Parameters.Add("@ListDocumentsTemplate", SqlDbType.NVarChar, 250).Value = !String.IsNullOrEmpty(nms.ListDocumentsTemplate) ? nms.ListDocumentsTemplate : (object)DBNull.Value;
                    cmd.Parameters.Add("@ListLinksTemplate", SqlDbType.NVarChar, 250).Value = !String.IsNullOrEmpty(nms.ListLinksTemplate) ? nms.ListLinksTemplate : (object)DBNull.Value;
                    cmd.Parameters.Add("@ListRelatedArticlesTemplate", SqlDbType.NVarChar, 250).Value = !String.IsNullOrEmpty(nms.ListRelatedArticlesTemplate) ? nms.ListRelatedArticlesTemplate : (object)DBNull.Value;
                    cmd.Parameters.Add("@DetailsDocumentsTemplate", SqlDbType.NVarChar, 250).Value = !String.IsNullOrEmpty(nms.DetailsDocumentsTemplate) ? nms.DetailsDocumentsTemplate : (object)DBNull.Value;
                    cmd.Parameters.Add("@DetailsLinksTemplate", SqlDbType.NVarChar, 250).Value = !String.IsNullOrEmpty(nms.DetailsLinksTemplate) ? nms.DetailsLinksTemplate : (object)DBNull.Value;
                    cmd.Parameters.Add("@DetailsRelatedArticlesTemplate", SqlDbType.NVarChar, 250).Value = !String.IsNullOrEmpty(nms.DetailsRelatedArticlesTemplate) ? nms.DetailsRelatedArticlesTemplate : (object)DBNull.Value;
                    // CropResizeMode is narrowed to a byte as well; a value of 256 would be stored
                    // as 0 in an unchecked build.
                    cmd.Parameters.Add("@CropResizeMode", SqlDbType.TinyInt).Value = (byte)nms.CropResizeMode;
                    cmd.Parameters.Add("@CanonicalURLPMSource", SqlDbType.Bit).Value = nms.CanonicalURLPMSource;
                    cmd.Parameters.Add("@EnableCanonicalLink", SqlDbType.Bit).Value = nms.EnableCanonicalLink;
                    // Only a value above 0 is stored: HasValue guards the null case and the
                    // comparison filters the rest. So 30 is written as 30, while 0, -5 and null
                    // all become NULL, and once saved, zero cannot be told apart from unset.
                    cmd.Parameters.Add("@RestrictionByDateRange", SqlDbType.Int).Value = nms.RestrictionByDateRange.HasValue && nms.RestrictionByDateRange > 0 ? (object)nms.RestrictionByDateRange : DBNull.Value;
                    cmd.Parameters.Add("@AdminFuturePostsVisible", SqlDbType.Bit).Value = nms.AdminFuturePostsVisible;
                    cmd.Parameters.Add("@GetAlreadyIndexedContent", SqlDbType.Bit).Value = nms.GetAlreadyIndexedContent;
                    // OrderByCustomFieldID keeps 0 as 0, because only HasValue is tested here;
                    // RestrictionByDateRange, by contrast, turns 0 into NULL.
                    cmd.Parameters.Add("@OrderByCustomFieldID", SqlDbType.Int).Value = nms.OrderByCustomFieldID.HasValue ? nms.OrderByCustomFieldID : (object)DBNull.Value;
                    cmd.Parameters.Add("@FilterByCustomFields", SqlDbType.Bit).Value = nms.FilterByCustomFields;
                    cmd.Parameters.Add("@FilterRelatedArticlesBy", SqlDbType.TinyInt).Value = (byte)nms.FilterRelatedArticlesBy;
                    cmd.Parameters.Add("@CategoryInArticleLink", SqlDbType.Bit).Value = nms.CategoryInArticleLink;
                    // CCEmailsForAuthors is tested with != null, so an empty string is stored as
                    // an empty string rather than NULL. Its size of 256 caps the whole text, and a
                    // longer list is cut at 256 characters when sent.
                    cmd.Parameters.Add("@CCEmailsForAuthors", SqlDbType.NVarChar, 256).Value = nms.CCEmailsForAuthors != null ? nms.CCEmailsForAuthors : (object)DBNull.Value;
                    cmd.Parameters.Add("@ReplaceDNNTokens", SqlDbType.Bit).Value = nms.ReplaceDNNTokens;
                    cmd.Parameters.Add("@ContactEmailByArticle", SqlDbType.Bit).Value = nms.ContactEmailByArticle;
                    // TextEditorType goes through the same (byte) narrowing. The two
                    // maximum-character counts after it stay unchecked Ints, so 0 or a negative
                    // limit is stored unchanged.
                    cmd.Parameters.Add("@TextEditorType", SqlDbType.TinyInt).Value = (byte)nms.TextEditorType;
                    cmd.Parameters.Add("@TextEditorMaxChar", SqlDbType.Int).Value = nms.TextEditorMaxChar;
                    cmd.Parameters.Add("@TextEditorArticleMaxChar", SqlDbType.Int).Value = nms.TextEditorArticleMaxChar;
                    cmd.Parameters.Add("@DisplayMainArticleImageInGallery", SqlDbType.Bit).Value = nms.DisplayMainArticleImageInGallery;
                    cmd.Parameters.Add("@ControlBarInArticleList", SqlDbType.Bit).Value = nms.ControlBarInArticleList;
                    cmd.Parameters.Add("@ControlBarInArticleDetails", SqlDbType.Bit).Value = nms.ControlBarInArticleDetails;
                    // ListCommentsTemplate follows the IsNullOrEmpty rule, so null and an empty
                    // string are both saved as NULL, unlike ArticleCommentsTemplate above, which
                    // has no null handling at all.
                    cmd.Parameters.Add("@ListCommentsTemplate", SqlDbType.NVarChar, 250).Value = !String.IsNullOrEmpty(nms.ListCommentsTemplate) ? nms.ListCommentsTemplate : (object)DBNull.Value;
                    cmd.Parameters.Add("@OpenArticleLinkInListMode", SqlDbType.Bit).Value = nms.OpenArticleLinkInListMode;
                    cmd.Parameters.Add("@OverrideOnlyFiltersPassedByQueryString", SqlDbType.Bit).Value = nms.OverrideOnlyFiltersPassedByQueryString;
                    // Each contact form field has a Visible and a Required flag written
                    // separately. Required true with Visible false is stored exactly as given,
                    // because this method does not relate the two.
                    cmd.Parameters.Add("@ContactFormCompanyVisible", SqlDbType.Bit).Value = nms.ContactFormCompanyVisible;
                    cmd.Parameters.Add("@ContactFormCompanyRequired", SqlDbType.Bit).Value = nms.ContactFormCompanyRequired;
                    cmd.Parameters.Add("@ContactFormStreetVisible", SqlDbType.Bit).Value = nms.ContactFormStreetVisible;
                    cmd.Parameters.Add("@ContactFormStreetRequired", SqlDbType.Bit).Value = nms.ContactFormStreetRequired;
                    cmd.Parameters.Add("@ContactFormCityVisible", SqlDbType.Bit).Value = nms.ContactFormCityVisible;
                    cmd.Parameters.Add("@ContactFormCityRequired", SqlDbType.Bit).Value = nms.ContactFormCityRequired;
                    cmd.Parameters.Add("@ContactFormRegionVisible", SqlDbType.Bit).Value = nms.ContactFormRegionVisible;
                    cmd.Parameters.Add("@ContactFormRegionRequired", SqlDbType.Bit).Value = nms.ContactFormRegionRequired;
                    cmd.Parameters.Add("@ContactFormCountryVisible", SqlDbType.Bit).Value = nms.ContactFormCountryVisible;
                    cmd.Parameters.Add("@ContactFormCountryRequired", SqlDbType.Bit).Value = nms.ContactFormCountryRequired;
                    cmd.Parameters.Add("@ContactFormPostalCodeVisible", SqlDbType.Bit).Value = nms.ContactFormPostalCodeVisible;
                    cmd.Parameters.Add("@ContactFormPostalCodeRequired", SqlDbType.Bit).Value = nms.ContactFormPostalCodeRequired;
                    cmd.Parameters.Add("@ContactFormTelephoneVisible", SqlDbType.Bit).Value = nms.ContactFormTelephoneVisible;
                    cmd.Parameters.Add("@ContactFormTelephoneRequired", SqlDbType.Bit).Value = nms.ContactFormTelephoneRequired;
                    cmd.Parameters.Add("@ContactFormMobileVisible", SqlDbType.Bit).Value = nms.ContactFormMobileVisible;
                    cmd.Parameters.Add("@ContactFormMobileRequired", SqlDbType.Bit).Value = nms.ContactFormMobileRequired;
                    cmd.Parameters.Add("@ContactFormWebsiteVisible", SqlDbType.Bit).Value = nms.ContactFormWebsiteVisible;
                    cmd.Parameters.Add("@ContactFormWebsiteRequired", SqlDbType.Bit).Value = nms.ContactFormWebsiteRequired;
                    cmd.Parameters.Add("@ContactFormAddArticleUrl", SqlDbType.Bit).Value = nms.ContactFormAddArticleUrl;
                    // QueryPermissionsPerArticles and QueryModulePermissions are plain Bits stored
                    // as given; PerformanceSettingsPMSource before them is one more flag of the
                    // PMSource group.
                    cmd.Parameters.Add("@PerformanceSettingsPMSource", SqlDbType.Bit).Value = nms.PerformanceSettingsPMSource;
                    cmd.Parameters.Add("@QueryPermissionsPerArticles", SqlDbType.Bit).Value = nms.QueryPermissionsPerArticles;
                    cmd.Parameters.Add("@QueryModulePermissions", SqlDbType.Bit).Value = nms.QueryModulePermissions;
                    cmd.Parameters.Add("@EnableLinkedIn", SqlDbType.Bit).Value = nms.EnableLinkedIn;
                    // LinkedInAccessToken has the largest parameter size in this method, 1000
                    // characters. Null and an empty string both become NULL, and a longer token is
                    // cut to its first 1000 characters when sent.
                    cmd.Parameters.Add("@LinkedInAccessToken", SqlDbType.NVarChar, 1000).Value = !String.IsNullOrEmpty(nms.LinkedInAccessToken) ? nms.LinkedInAccessToken : (object)DBNull.Value;
                    cmd.Parameters.Add("@LinkedInPostToID", SqlDbType.NVarChar, 250).Value = !String.IsNullOrEmpty(nms.LinkedInPostToID) ? nms.LinkedInPostToID : (object)DBNull.Value;
                    cmd.Parameters.Add("@ModuleToOpenLinkedInDetails", SqlDbType.Int).Value = nms.ModuleToOpenLinkedInDetails;
                    cmd.Parameters.Add("@ContactFormEnableCaptcha", SqlDbType.Bit).Value = nms.ContactFormEnableCaptcha;
                    cmd.Parameters.Add("@FilterByArticlesOpenArticleDetails", SqlDbType.Bit).Value = nms.FilterByArticlesOpenArticleDetails;
                    cmd.Parameters.Add("@AddCanonicalToOriginalRSSLink", SqlDbType.Bit).Value = nms.AddCanonicalToOriginalRSSLink;
                    cmd.Parameters.Add("@CustomResxFolder", SqlDbType.NVarChar, 250).Value = !String.IsNullOrEmpty(nms.CustomResxFolder) ? nms.CustomResxFolder : (object)DBNull.Value;
                    cmd.Parameters.Add("@AddFacebookInstantArticleInRss", SqlDbType.Bit).Value = nms.AddFacebookInstantArticleInRss;
                    cmd.Parameters.Add("@CreateAMPArticles", SqlDbType.Bit).Value = nms.CreateAMPArticles;
                    // CanonicalLinksNewsTabId and CanonicalLinksNewsModuleId are sent as NULL when
                    // unset; a set value of 0 is kept, because only null is tested.
                    cmd.Parameters.Add("@CanonicalLinksNewsTabId", SqlDbType.Int).Value = nms.CanonicalLinksNewsTabId == null ? DBNull.Value : (object)nms.CanonicalLinksNewsTabId;
                    cmd.Parameters.Add("@CanonicalLinksNewsModuleId", SqlDbType.Int).Value = nms.CanonicalLinksNewsModuleId == null ? DBNull.Value : (object)nms.CanonicalLinksNewsModuleId;
                    cmd.Parameters.Add("@AMPArticleTheme", SqlDbType.NVarChar, 250).Value = !String.IsNullOrEmpty(nms.AMPArticleTheme) ? nms.AMPArticleTheme : (object)DBNull.Value;
                    cmd.Parameters.Add("@AMPArticleTemplate", SqlDbType.NVarChar, 250).Value = !String.IsNullOrEmpty(nms.AMPArticleTemplate) ? nms.AMPArticleTemplate : (object)DBNull.Value;
                    cmd.Parameters.Add("@MetaAndStructuredDataPMSource", SqlDbType.Bit).Value = nms.MetaAndStructuredDataPMSource;
                    // EnableOpenGraph, EnableTwitterCards and EnableStructuredData, and their
                    // template-selection flags, are stored independently of the three template
                    // names bound after them, so a template name is written even when its feature
                    // is off.
                    cmd.Parameters.Add("@EnableOpenGraph", SqlDbType.Bit).Value = nms.EnableOpenGraph;
                    cmd.Parameters.Add("@EnableTwitterCards", SqlDbType.Bit).Value = nms.EnableTwitterCards;
                    cmd.Parameters.Add("@EnableStructuredData", SqlDbType.Bit).Value = nms.EnableStructuredData;
                    cmd.Parameters.Add("@EnableOpenGraphTemplateSelection", SqlDbType.Bit).Value = nms.EnableOpenGraphTemplateSelection;
                    cmd.Parameters.Add("@EnableTwitterCardsTemplateSelection", SqlDbType.Bit).Value = nms.EnableTwitterCardsTemplateSelection;
                    cmd.Parameters.Add("@EnableStructuredDataTemplateSelection", SqlDbType.Bit).Value = nms.EnableStructuredDataTemplateSelection;
                    // The three meta templates each have size 250 and use IsNullOrEmpty, so
                    // clearing one to an empty string stores NULL.
                    cmd.Parameters.Add("@TwitterCardsTemplate", SqlDbType.NVarChar, 250).Value = !String.IsNullOrEmpty(nms.TwitterCardsTemplate) ? nms.TwitterCardsTemplate : (object)DBNull.Value;
                    cmd.Parameters.Add("@OpenGraphTemplate", SqlDbType.NVarChar, 250).Value = !String.IsNullOrEmpty(nms.OpenGraphTemplate) ? nms.OpenGraphTemplate : (object)DBNull.Value;
                    cmd.Parameters.Add("@StructuredDataTemplate", SqlDbType.NVarChar, 250).Value = !String.IsNullOrEmpty(nms.StructuredDataTemplate) ? nms.StructuredDataTemplate : (object)DBNull.Value;
                    cmd.Parameters.Add("@ContactFormTermsAndConditionsAgreement", SqlDbType.Bit).Value = nms.ContactFormTermsAndConditionsAgreement;
                    cmd.Parameters.Add("@ContactFormEmailUseAgreement", SqlDbType.Bit).Value = nms.ContactFormEmailUseAgreement;
                    cmd.Parameters.Add("@ShowCommentsGDPRComplianceAgreement", SqlDbType.Bit).Value = nms.ShowCommentsGDPRComplianceAgreement;
                    cmd.Parameters.Add("@AuthorProfileUseHtmlEditor", SqlDbType.Bit).Value = nms.AuthorProfileUseHtmlEditor;
                    cmd.Parameters.Add("@EnableArticleVoting", SqlDbType.Bit).Value = nms.EnableArticleVoting;
                    cmd.Parameters.Add("@ReplaceDNNSharpMyTokens", SqlDbType.Bit).Value = nms.ReplaceDNNSharpMyTokens;
                    // A WorkflowId of 0 is replaced by 1 on nms before it is bound, so 0 never
                    // reaches the column. Only 0 is treated this way: 3 stays 3, and a negative id
                    // is written unchanged.
                    if (nms.WorkflowId == 0) nms.WorkflowId = 1;
                    cmd.Parameters.Add("@WorkflowID", SqlDbType.Int).Value = nms.WorkflowId;
                    cmd.Parameters.Add("@PreventArticleDeletion", SqlDbType.Bit).Value = nms.PreventArticleDeletion;
                    cmd.Parameters.Add("@ContactFormAddArticleTitleToSubject", SqlDbType.Bit).Value = nms.ContactFormAddArticleTitleToSubject;
                    // DirectPublishDefaultState is stored through an (int) cast, so the column
                    // holds the numeric value the cast yields rather than a name; no range is
                    // checked.
                    cmd.Parameters.Add("@DirectPublishDefaultState", SqlDbType.Int).Value = (int)nms.DirectPublishDefaultState;
                    cmd.Parameters.Add("@EnableWebpImages", SqlDbType.Bit).Value = nms.EnableWebpImages;
                    // WebpImageQuality is stored as given next to EnableWebpImages, and is written
                    // whether or not WebP output is enabled.
                    cmd.Parameters.Add("@WebpImageQuality", SqlDbType.Int).Value = nms.WebpImageQuality;
                    cmd.Parameters.Add("@UseANDOperatorByCategory", SqlDbType.Bit).Value = nms.UseANDOperatorByCategory;
                    cmd.Parameters.Add("@RedirectToAnotherInstance", SqlDbType.Bit).Value = nms.RedirectToAnotherInstance;
                    // CommentsSortingOrder is bound as Int without a cast, so SqlClient converts
                    // whatever the property holds when the batch runs.
                    cmd.Parameters.Add("@CommentsSortingOrder", SqlDbType.Int).Value = nms.CommentsSortingOrder;
                    cmd.Parameters.Add("@SimpleForumModuleIdToOpenTopic", SqlDbType.Int).Value = nms.SimpleForumModuleIdToOpenTopic;
                    cmd.Parameters.Add("@SimpleForumTabIdToOpenTopic", SqlDbType.Int).Value = nms.SimpleForumTabIdToOpenTopic;
                    // SimpleForumDefaultCategory is the only forum value that can become NULL:
                    // null turns into DBNull, and a set value is sent as its number. The module
                    // and tab ids above it have no such branch, so 0 is stored as 0.
                    cmd.Parameters.Add("@SimpleForumDefaultCategory", SqlDbType.Int).Value = nms.SimpleForumDefaultCategory == null ? DBNull.Value : (object)nms.SimpleForumDefaultCategory;
                    cmd.Parameters.Add("@SimpleForumAllCategoriesDefault", SqlDbType.Bit).Value = nms.SimpleForumAllCategoriesDefault;
					// CommentsPageSize is bound last, matching its last place in the three SQL
					// lists. Its value, including 0, is stored unchanged, so any minimum page size
					// has to be applied before the call.
					cmd.Parameters.Add("@CommentsPageSize", SqlDbType.Int).Value = nms.CommentsPageSize;
                    // The whole batch runs in one round trip, and exactly one of its branches
                    // executes. If several rows already shared this ModuleID, the existence test
                    // would pass, the UPDATE would overwrite all of them, and no further row would
                    // be inserted. The count ExecuteNonQuery returns is ignored, so a successful
                    // call gives no sign of which branch ran.
                    cmd.ExecuteNonQuery();
                }
                finally
                {
                    // The finally block disposes the command on success and on every exception.
                    // The enclosing using then disposes the connection, so the command is released
                    // before its connection.
                    if (cmd != null) cmd.Dispose();
                }

            }
        }

        #endregion
    }
}
