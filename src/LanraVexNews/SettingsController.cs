/*
 * Loads, merges and caches the settings of a news module and of its portal, and defines the
 * settings types themselves. Portal settings come from SettingsDB and are cached per portal.
 * Module settings are then read, stripped of a lone sharing entry equal to the portal, and
 * overlaid group by group with portal values wherever the module's matching PMSource flag is true,
 * before the merged object is cached per portal and module. Callers therefore load portal settings
 * first and pass them to GetModuleSettings. Beside this, the class builds indented category and
 * theme dropdown lists, restores settings objects from backup XML by reflection, and works out
 * category link targets and event payment tax.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.WebControls;
using DotNetNuke.Common;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System.Xml.Linq;
using EvriRen.Utilities;
using EvriRen.Modules.LanraVexNews.Categories;
using EvriRen.Modules.LanraVexNews.ListContent;
using EvriRen.Cache;

namespace EvriRen.Modules.LanraVexNews
{
	/// <summary>
	/// The instance methods use no fields of their own, so a new SettingsController can be created
	/// for a single call, as CombinedPortalModuleSettings does. Shared state sits in the platform
	/// cache and in the settings objects stored there.
	/// </summary>
	public sealed class SettingsController
	{
		#region Methods
		
		/// <summary>
		/// Shortcut for the cached path; it is the same as passing cached = true.
		/// </summary>
		public SettingsController.NewsModuleSettings GetModuleSettings(SettingsController.NewsPortalSettings newsPortalSettings, int moduleId)
		{
            return GetModuleSettings(newsPortalSettings, moduleId, true);
        }

        /// <summary>
        /// Returns null when newsPortalSettings is null, before any cache lookup, so callers must
        /// load portal settings first, for example with GetPortalSettings. With cached true, the
        /// merged result for a portal and module pair is built once and stored. With cached false,
        /// it is rebuilt from the database on every call and never stored.
        /// </summary>
        public SettingsController.NewsModuleSettings GetModuleSettings(SettingsController.NewsPortalSettings newsPortalSettings, int moduleId, bool cached)
        {
            //get portal settings
            if (newsPortalSettings == null)
            {
                // Without portal settings there is nothing to merge into the module, so no module
                // row is read and nothing is cached.
                return null;
            }

            // The cache key appends the portal id, a dash and the module id to the prefix. For
            // portal 3 and module 12 it ends in "3-12", so the same module id under another portal
            // gets a separate entry.
            if (cached)
            {
                //get cache key
                string cacheKey = DNNSolutionName.Cache.ModuleSettings.NewsPortal + newsPortalSettings.PortalID + "-" + moduleId;
                //load from cache
                var loaded = DotNetNuke.Common.Utilities.DataCache.GetCache(cacheKey);
                //if item is null load it ane save to cache
                if (loaded == null)
                {
                    //get specific module settings
                    // SettingsDB.GetNewsModuleSettings returns null for a module without a settings
                    // row; a new default instance stands in for it.
                    SettingsController.NewsModuleSettings nms = SettingsDB.GetNewsModuleSettings(moduleId) ?? new SettingsController.NewsModuleSettings();
                    // The sharing list is trimmed before the merge, and the merge happens before
                    // caching, so the stored object already carries the portal values. A default
                    // instance from the ?? fallback has every PMSource flag true, so it takes
                    // every group from the portal.
                    if (nms != null)
                    {
                        //remove module specific portalSharingIdList item created by constructor createing new object
                        if (nms.PortalSharingIdList.Count == 1 && nms.PortalSharingIdList[0] == newsPortalSettings.PortalID)
                        {
                            // A module whose sharing list is exactly one entry equal to its own
                            // portal is treated as not shared. Example: portal 3 with list [3]
                            // ends with an empty list, so IsPortalSharing is false. Lists such as
                            // [3, 5] or [7] are left as they are.
                            nms.PortalSharingIdList.RemoveAt(0);
                        }

                        //combine portal and module settings
                        CopyPortalSettingsToModuleSettings(newsPortalSettings, nms);

                        //insert item to cahce
                        edsCacheManager.SetCache(cacheKey, nms);
                    }

                    // The object returned here is the instance just handed to
                    // edsCacheManager.SetCache, so callers of the first load work on what was
                    // stored.
                    return nms;
                }

                //return loaded item from chache
                return (loaded as SettingsController.NewsModuleSettings);
            }

            //get specific module settings
            SettingsController.NewsModuleSettings nmSettings = SettingsDB.GetNewsModuleSettings(moduleId) ?? new SettingsController.NewsModuleSettings();
            // Uncached path: the same trimming and merge as above, but the result is never stored,
            // so later callers do not see this object.
            if (nmSettings != null)
            {
                //remove module specific portalSharingIdList item created by constructor createing new object
                if (nmSettings.PortalSharingIdList.Count == 1 && nmSettings.PortalSharingIdList[0] == newsPortalSettings.PortalID)
                {
                    nmSettings.PortalSharingIdList.RemoveAt(0);
                }

                //combine portal and module settings
                CopyPortalSettingsToModuleSettings(newsPortalSettings, nmSettings);

                return nmSettings;
            }

            return null;
        }

        /// <summary>
        /// Shortcut for the cached path of GetPortalSettings.
        /// </summary>
        public SettingsController.NewsPortalSettings GetPortalSettings(int portalId)
		{
            return GetPortalSettings(portalId, true);
        }

        /// <summary>
        /// The cached lookup uses a key ending in "-Portal" (portal 3 gives "3-Portal"). This keeps
        /// portal entries apart from the module entries, which use "3-12" style suffixes under the
        /// same prefix.
        /// </summary>
        public SettingsController.NewsPortalSettings GetPortalSettings(int portalId, bool cached)
        {
            if (cached)
            {
                string cacheKey = DNNSolutionName.Cache.ModuleSettings.NewsPortal + portalId + "-Portal";

                //load from cache
                var loaded = DotNetNuke.Common.Utilities.DataCache.GetCache(cacheKey);

                //if item is null load it ane save to cache
                if (loaded == null)
                {
                    // A null result from SettingsDB means the portal has no settings row. It is
                    // returned without being cached, so the next call queries the database again.
                    SettingsController.NewsPortalSettings nps = SettingsDB.GetNewsPortalSettings(portalId);

                    //insert item to cahce
                    if (nps != null)
                    {
                        edsCacheManager.SetCache(cacheKey, nps);
                    }

                    return nps;
                }

                //return loaded item from chache
                return (loaded as SettingsController.NewsPortalSettings);
            }

            // Uncached path: reads straight from the database and neither checks nor updates the
            // cache.
            return SettingsDB.GetNewsPortalSettings(portalId);
        }

		/// <summary>
		/// Loads the cached portal settings, then the cached merged module settings. It returns
		/// null when the portal has no settings row, because GetModuleSettings returns null for
		/// null portal settings.
		/// </summary>
		public SettingsController.NewsModuleSettings CombinedPortalModuleSettings(int PortalID, int ModuleID)
		{
			SettingsController sc = new SettingsController();

            SettingsController.NewsPortalSettings nps = sc.GetPortalSettings(PortalID);
			return sc.GetModuleSettings(nps, ModuleID);			
		}



        /// <summary>
        /// This methode is obsolete now and exists because of maps module
        /// </summary>
        /// <param name="nps"></param>
        /// <param name="nms"></param>
        /// <returns></returns>
		[Obsolete("This methode is obsolete. Exists because of maps module.")]
		public SettingsController.NewsModuleSettings CombinedPortalModuleSettings(SettingsController.NewsPortalSettings nps, SettingsController.NewsModuleSettings nms)
		{
			// Portal values are written into the nms instance the caller passed, and that same
			// reference is returned. A null nms comes back as null.
			this.CopyPortalSettingsToModuleSettings(nps, nms);

			return nms;
		}

		/// <summary>
		/// Copy portal settings to module settings. If module settings (nms) is null, it creates new instace of them. In case of new instace, it copies every settings, in case of existing instace, it copies only portal specific settings.
		/// </summary>
		/// <param name="nps">NewsPortalSettings object.</param>
		/// <param name="nms">NewsModuleSettings object.</param>
		public void CopyPortalSettingsToModuleSettings(SettingsController.NewsPortalSettings nps, SettingsController.NewsModuleSettings nms)
		{
			// Nothing is copied without portal settings; nms is left exactly as it was.
			if (nps == null)
			{
				return;
			}

			//module creating flag
			bool newModule = nms == null || nms.ModuleID == -1;

			//create new moduleSettings if null
			if (nms == null)
			{
				nms = new SettingsController.NewsModuleSettings();
			}

			#region nms.PerformanceSettingsPMSource

			// newModule is true only for a null nms or a ModuleID of -1; in that case every group
			// below is copied regardless of its flag. For any other module, a group is copied only
			// when its PMSource flag is true. A NewsModuleSettings built by its constructor has
			// ModuleID 0, so it is not a new module here, but all its flags start true, so it
			// still receives every group.
			if (newModule || nms.PerformanceSettingsPMSource)
			{
				nms.QueryPermissionsPerArticles = nps.QueryPermissionsPerArticles;
				nms.QueryModulePermissions = nps.QueryModulePermissions;
			}

			#endregion

			#region nms.PermissionsPMSource

			// With PermissionsPMSource true, the module follows the portal's edit-own-only,
			// show-without-permission and deletion rules. With it false, the module keeps its own
			// three values.
			if (newModule || nms.PermissionsPMSource)
			{
				nms.UserCanEditOnlyTheirArticles = nps.UserCanEditOnlyTheirArticles;
				nms.ShowDocumentsWithoutPermissions = nps.ShowDocumentsWithoutPermissions;
				nms.PreventArticleDeletion = nps.PreventArticleDeletion;
			}

            #endregion

            #region nms.MainDisplayPMSource

            // MainDisplayPMSource governs the fifteen list-display values below, from paging and
            // columns to CustomResxFolder. With the flag false, the module keeps every one of
            // them.
            if (newModule || nms.MainDisplayPMSource)
			{
				nms.ArticleDisplayControl = nps.ArticleDisplayControl;
				nms.NumberOfPosts = nps.NumberOfPosts;
				nms.DisplayAsTable = nps.DisplayAsTable;
				nms.PostColumns = nps.PostColumns;
				nms.ColumnWidth = nps.ColumnWidth;
				nms.TotalNumberOfPosts = nps.TotalNumberOfPosts;
				nms.NumberOfPagerLinks = nps.NumberOfPagerLinks;
				nms.ShowPaging = nps.ShowPaging;
				nms.OpenInTab = nps.OpenInTab;
				nms.HideUnlocalizedItems = nps.HideUnlocalizedItems;
				nms.DynamicModuleConatinerTitle = nps.DynamicModuleConatinerTitle;
				nms.MainNewsPaginationType = nps.MainNewsPaginationType;
				nms.ControlBarInArticleList = nps.ControlBarInArticleList;
				nms.ControlBarInArticleDetails = nps.ControlBarInArticleDetails;
				nms.CustomResxFolder = nps.CustomResxFolder;
			}

            #endregion

            #region nms.AdvancedArticlePMSource

            // AdvancedArticlePMSource also carries the WebP switch and WebP quality. Turning it
            // off freezes those two image values on the module, even though image sizes follow
            // ArticleImagePMSource.
            if (newModule || nms.AdvancedArticlePMSource)
			{
				nms.StaringArticle = nps.StaringArticle;
				nms.ShowInAllModules = nps.ShowInAllModules;
				nms.OpenLinksInPage = nps.OpenLinksInPage;
				nms.PassCategoryID = nps.PassCategoryID;
				nms.OpenCategoryFirstArticle = nps.OpenCategoryFirstArticle;
				nms.OpenCategoryArticleIfThereIsOnlyOne = nps.OpenCategoryArticleIfThereIsOnlyOne;
				nms.OpenFirstArticleByDate = nps.OpenFirstArticleByDate;
				nms.OpenArticleByDateIfThereIsOnlyOne = nps.OpenArticleByDateIfThereIsOnlyOne;
				nms.OpenFirstArticle = nps.OpenFirstArticle;
				nms.UserIDInLink = nps.UserIDInLink;
				nms.AdminFuturePostsVisible = nps.AdminFuturePostsVisible;
				nms.CategoryInArticleLink = nps.CategoryInArticleLink;
				nms.ReplaceDNNTokens = nps.ReplaceDNNTokens;
				nms.OpenArticleLinkInListMode = nps.OpenArticleLinkInListMode;
				nms.OverrideOnlyFiltersPassedByQueryString = nps.OverrideOnlyFiltersPassedByQueryString;
				nms.ReplaceDNNSharpMyTokens = nps.ReplaceDNNSharpMyTokens;
                nms.EnableWebpImages = nps.EnableWebpImages;
                nms.WebpImageQuality = nps.WebpImageQuality;
				nms.RedirectToAnotherInstance = nps.RedirectToAnotherInstance;
			}

            #endregion

            #region nms.ArticlePMSource

            // ArticlePMSource covers ordering and filtering: sort field and direction, date range,
            // and the category, author, featured, event and tag filters. The same flag also
            // decides, in NewsModuleSettings.GetWhereToOpen, whether category links are looked up
            // per portal or per module.
            if (newModule || nms.ArticlePMSource)
			{
				nms.FilterByArticleID = nps.FilterByArticleID;
				nms.OrderPosts = nps.OrderPosts;
				nms.OrderPostsType = nps.OrderPostsType;
				nms.OrderByCustomFieldID = nps.OrderByCustomFieldID;
				nms.RestrictionByDateRange = nps.RestrictionByDateRange;
				nms.ShowAllCategories = nps.ShowAllCategories;
				nms.AutoAddChildCategories = nps.AutoAddChildCategories;
				nms.UseANDOperatorByCategory = nps.UseANDOperatorByCategory;
				nms.ShowAllAuthors = nps.ShowAllAuthors;
				nms.FeaturedArticles = nps.FeaturedArticles;
				nms.FeaturedOnTop = nps.FeaturedOnTop;
				nms.ShowArticles = nps.ShowArticles;
				nms.ShowOnlyEvents = nps.ShowOnlyEvents;
				nms.PastEventsLimit = nps.PastEventsLimit;
				nms.PastEventsLimitDays = nps.PastEventsLimitDays;
				nms.ModuleBoundToCategory = nps.ModuleBoundToCategory;
				nms.FilterByTags = nps.FilterByTags;
				nms.FilterByCustomFields = nps.FilterByCustomFields;
				nms.FilterByArticlesOpenArticleDetails = nps.FilterByArticlesOpenArticleDetails;
			}

			#endregion

			#region nms.ArticleRatingApprovePMSource

			// WorkflowId moves with the rating and approval group, so it follows the portal
			// exactly when ArticleRatingApprovePMSource is true.
			if (newModule || nms.ArticleRatingApprovePMSource)
			{
				nms.ArticleRating = nps.ArticleRating;
				nms.ApproveArticles = nps.ApproveArticles;
				nms.ApproveUpdatedArticles = nps.ApproveUpdatedArticles;
				nms.EnableArticleVoting = nps.EnableArticleVoting;
                nms.WorkflowId = nps.WorkflowId;
			}

			#endregion

			#region nms.ThemePMSource

			// ThemePMSource moves all twenty theme, template, template group and template folder
			// names together. A module cannot inherit only some of them.
			if (newModule || nms.ThemePMSource)
			{
				nms.ArticleListTheme = nps.ArticleListTheme;
				nms.ArticleListTemplate = nps.ArticleListTemplate;
				nms.ArticleListDisplayStyle = nps.ArticleListDisplayStyle;
				nms.ArticleDetailsTheme = nps.ArticleDetailsTheme;
				nms.ArticleDetailsTemplate = nps.ArticleDetailsTemplate;
				nms.ArticleDetailsDisplayStyle = nps.ArticleDetailsDisplayStyle;
				nms.ArticleCommentsTemplate = nps.ArticleCommentsTemplate;
				nms.EnableThemeChange = nps.EnableThemeChange;
				nms.TemplatesFolder = nps.TemplatesFolder;
				nms.TemplatesFolderDetails = nps.TemplatesFolderDetails;
				nms.CommentsTheme = nps.CommentsTheme;
				nms.ArticleListTemplateGroup = nps.ArticleListTemplateGroup;
				nms.ArticleDetailsTemplateGroup = nps.ArticleDetailsTemplateGroup;
				nms.ListDocumentsTemplate = nps.ListDocumentsTemplate;
				nms.ListLinksTemplate = nps.ListLinksTemplate;
				nms.ListRelatedArticlesTemplate = nps.ListRelatedArticlesTemplate;
				nms.ListCommentsTemplate = nps.ListCommentsTemplate;
				nms.DetailsDocumentsTemplate = nps.DetailsDocumentsTemplate;
				nms.DetailsLinksTemplate = nps.DetailsLinksTemplate;
				nms.DetailsRelatedArticlesTemplate = nps.DetailsRelatedArticlesTemplate;
			}
			#endregion

			#region nms.ArticleImagePMSource

			// ArticleImagePMSource covers thumbnail and main image sizes, both shrink switches,
			// JPEG quality and crop mode.
			if (newModule || nms.ArticleImagePMSource)
			{
				nms.ThumbImageWidth = nps.ThumbImageWidth;
				nms.ThumbImageHeight = nps.ThumbImageHeight;
				nms.ShrinkThumb = nps.ShrinkThumb;
				nms.MainImageWidth = nps.MainImageWidth;
				nms.MainImageHeight = nps.MainImageHeight;
				nms.ShrinkMain = nps.ShrinkMain;
				nms.ArticleImageJpegQuality = nps.ArticleImageJpegQuality;
				nms.CropResizeMode = nps.CropResizeMode;
			}

			#endregion

			#region nms.ImageUploadPMSource

			// Upload resizing (the switch, width and height) follows the portal only through
			// ImageUploadPMSource, separately from the display sizes above.
			if (newModule || nms.ImageUploadPMSource)

			{
				nms.ResizeUploadImage = nps.ResizeUploadImage;
                nms.ImageResizeWidth = nps.ImageResizeWidth;
                nms.ImageResizeHeight = nps.ImageResizeHeight;
            }

            #endregion

            #region nms.LanraVexGalleryIntegrationPMSource

            // Gallery integration values, including the gallery category id and whether users see
            // only their own galleries and images, follow the portal together.
            if (newModule || nms.LanraVexGalleryIntegrationPMSource)
			{
				nms.GalleryCategoryID = nps.GalleryCategoryID;
				nms.EnableGalleryIntegration = nps.EnableGalleryIntegration;
				nms.UseGalleryDefault = nps.UseGalleryDefault;
				nms.GalleryDisplayData = nps.GalleryDisplayData;
				nms.GalleryPosition = nps.GalleryPosition;
				nms.UserCanSeeOnlyTheirGalleries = nps.UserCanSeeOnlyTheirGalleries;
				nms.UserCanSeeOnlyTheirImages = nps.UserCanSeeOnlyTheirImages;
			}

			#endregion

			#region nms.ImageInPostPMSource

			// ImageInPostPMSource spans more than images. Editor type and character limits, token
			// sizes and switches, default publish and expiry date rules, the event form default
			// and gallery ordering all move with it.
			if (newModule || nms.ImageInPostPMSource)
			{
				nms.TextEditorType = nps.TextEditorType;
				nms.DirectPublishDefaultState = nps.DirectPublishDefaultState;
				nms.TextEditorMaxChar = nps.TextEditorMaxChar;
				nms.TextEditorArticleMaxChar = nps.TextEditorArticleMaxChar;
				nms.TokenWidth = nps.TokenWidth;
				nms.TokenHeight = nps.TokenHeight;
				nms.TokenCSSClass = nps.TokenCSSClass;
				nms.TokenLightBox = nps.TokenLightBox;
				nms.TokenTitle = nps.TokenTitle;
				nms.TokenDescription = nps.TokenDescription;
				nms.TokenResizeCrop = nps.TokenResizeCrop;
				nms.PublishDateValueType = nps.PublishDateValueType;
				nms.PublishDateValue = nps.PublishDateValue;
				nms.ExpireDateValueType = nps.ExpireDateValueType;
				nms.ExpireDateValueToAdd = nps.ExpireDateValueToAdd;
				nms.ExpireDateValue = nps.ExpireDateValue;
				nms.CategoriesSelectionExpanded = nps.CategoriesSelectionExpanded;
				nms.EventsAddEditFormDefault = nps.EventsAddEditFormDefault;
				nms.AutomaticallySetMainArticleImage = nps.AutomaticallySetMainArticleImage;
				nms.AutomaticallyDisplayGalleryInArticle = nps.AutomaticallyDisplayGalleryInArticle;
				nms.DisplayMainArticleImageInGallery = nps.DisplayMainArticleImageInGallery;
				nms.GalleryOrderByDesc = nps.GalleryOrderByDesc;
			}

			#endregion

			#region nms.CommentsPMSource

			// CommentsPMSource moves twenty-three comment values, from the comment source and
			// third-party ids to paging, sort order, avatar provider and forum routing.
			if (newModule || nms.CommentsPMSource)
			{
				nms.ShowWrittenComments = nps.ShowWrittenComments;
				nms.AllowComments = nps.AllowComments;
				nms.CommentsSource = nps.CommentsSource;
				nms.FacebookID = nps.FacebookID;
				nms.FacebookUserID = nps.FacebookUserID;
				nms.FacebookNumOfComments = nps.FacebookNumOfComments;
				nms.FacebookColorScheme = nps.FacebookColorScheme;
				nms.DisqusID = nps.DisqusID;
				nms.DisqusOnline = nps.DisqusOnline;
				nms.AllowArticleComments = nps.AllowArticleComments;
				nms.EnableCAPTCHA = nps.EnableCAPTCHA;
				nms.ApproveComments = nps.ApproveComments;
				nms.ShowCommentsRating = nps.ShowCommentsRating;
				nms.ShowThreadedComments = nps.ShowThreadedComments;
				nms.CommentsAvatarProvider = nps.CommentsAvatarProvider;
				nms.ShowCommentsFromAllPortals = nps.ShowCommentsFromAllPortals;
				nms.ShowCommentsGDPRComplianceAgreement = nps.ShowCommentsGDPRComplianceAgreement;
				nms.CommentsSortingOrder = nps.CommentsSortingOrder;
				nms.SimpleForumModuleIdToOpenTopic = nps.SimpleForumModuleIdToOpenTopic;
				nms.SimpleForumTabIdToOpenTopic = nps.SimpleForumTabIdToOpenTopic;
				nms.SimpleForumDefaultCategory = nps.SimpleForumDefaultCategory;
				nms.SimpleForumAllCategoriesDefault = nps.SimpleForumAllCategoriesDefault;
				nms.CommentsPageSize = nps.CommentsPageSize;
			}

			#endregion

			#region nms.PaidContetPMSource

			// PaidContetPMSource covers the paid-content switch and whether comments and galleries
			// show on paid items. The payment and tax values on NewsPortalSettings are not part of
			// this copy.
			if (newModule || nms.PaidContetPMSource)
			{
				nms.EnablePaidContent = nps.EnablePaidContent;
				nms.ShowCommentsOnPaidContent = nps.ShowCommentsOnPaidContent;
				nms.ShowImageGalleryOnPaidContent = nps.ShowImageGalleryOnPaidContent;
			}

			#endregion

			#region nms.RelatedArticlesPrintRSSPMSource

			// Related-article values and every RSS output value, including the instant-article
			// switch, share one flag.
			if (newModule || nms.RelatedArticlesPrintRSSPMSource)
			{
				nms.EnableRelatedArticles = nps.EnableRelatedArticles;
				nms.NumberOfRelatedArticles = nps.NumberOfRelatedArticles;
				nms.RelatedArticlesSorting = nps.RelatedArticlesSorting;
				nms.FilterRelatedArticlesBy = nps.FilterRelatedArticlesBy;
				nms.RSSUrl = nps.RSSUrl;
				nms.RssShowArticleImage = nps.RssShowArticleImage;
				nms.InsertImageIntoRSS = nps.InsertImageIntoRSS;
				nms.RSSNumberOfArticles = nps.RSSNumberOfArticles;
				nms.RSSNumberOfCharacters = nps.RSSNumberOfCharacters;
				nms.ShowRSSLink = nps.ShowRSSLink;
				nms.RSSArticleData = nps.RSSArticleData;
				nms.StripRSSHtml = nps.StripRSSHtml;
				nms.AddFacebookInstantArticleInRss = nps.AddFacebookInstantArticleInRss;
			}

			#endregion

			#region nms.ContentFormatingPMSource

			// Character limits for title, subtitle, summary and article body follow the portal
			// together.
			if (newModule || nms.ContentFormatingPMSource)
			{
				nms.LimitTitleCharacters = nps.LimitTitleCharacters;
				nms.SubtitleLimit = nps.SubtitleLimit;
				nms.LimitSummaryCharacters = nps.LimitSummaryCharacters;
				nms.ArticleLimit = nps.ArticleLimit;
			}

			#endregion

			#region nms.DNNSearchIntegrationPMSource

			// Both search indexing switches follow DNNSearchIntegrationPMSource.
			if (newModule || nms.DNNSearchIntegrationPMSource)
			{
				nms.IsModuleSearchable = nps.IsModuleSearchable;
				nms.GetAlreadyIndexedContent = nps.GetAlreadyIndexedContent;
			}

			#endregion

			#region nms.AuthorsProfilePMSource

			// AuthorsProfilePMSource moves thirty-one author and contact-form values, including
			// each Visible/Required pair. The contact form layout therefore comes either entirely
			// from the portal or entirely from the module.
			if (newModule || nms.AuthorsProfilePMSource)
			{
				nms.ShowAuthorsProfile = nps.ShowAuthorsProfile;
				nms.ShowAuthorsGroupProfile = nps.ShowAuthorsGroupProfile;
				nms.AuthorsCanEditTheirOwnProfile = nps.AuthorsCanEditTheirOwnProfile;
				nms.EnableAuthorAliases = nps.EnableAuthorAliases;
				nms.AuthorsCanEditTheirOwnGroup = nps.AuthorsCanEditTheirOwnGroup;
				nms.CCEmailsForAuthors = nps.CCEmailsForAuthors;
				nms.ContactEmailByArticle = nps.ContactEmailByArticle;
				nms.AuthorProfileUseHtmlEditor = nps.AuthorProfileUseHtmlEditor;
				nms.ContactFormCompanyVisible = nps.ContactFormCompanyVisible;
				nms.ContactFormCompanyRequired = nps.ContactFormCompanyRequired;
				nms.ContactFormStreetVisible = nps.ContactFormStreetVisible;
				nms.ContactFormStreetRequired = nps.ContactFormStreetRequired;
				nms.ContactFormCityVisible = nps.ContactFormCityVisible;
				nms.ContactFormCityRequired = nps.ContactFormCityRequired;
				nms.ContactFormRegionVisible = nps.ContactFormRegionVisible;
				nms.ContactFormRegionRequired = nps.ContactFormRegionRequired;
				nms.ContactFormCountryVisible = nps.ContactFormCountryVisible;
				nms.ContactFormCountryRequired = nps.ContactFormCountryRequired;
				nms.ContactFormPostalCodeVisible = nps.ContactFormPostalCodeVisible;
				nms.ContactFormPostalCodeRequired = nps.ContactFormPostalCodeRequired;
				nms.ContactFormTelephoneVisible = nps.ContactFormTelephoneVisible;
				nms.ContactFormTelephoneRequired = nps.ContactFormTelephoneRequired;
				nms.ContactFormMobileVisible = nps.ContactFormMobileVisible;
				nms.ContactFormMobileRequired = nps.ContactFormMobileRequired;
				nms.ContactFormWebsiteVisible = nps.ContactFormWebsiteVisible;
				nms.ContactFormWebsiteRequired = nps.ContactFormWebsiteRequired;
				nms.ContactFormAddArticleUrl = nps.ContactFormAddArticleUrl;
				nms.ContactFormEnableCaptcha = nps.ContactFormEnableCaptcha;
				nms.ContactFormTermsAndConditionsAgreement = nps.ContactFormTermsAndConditionsAgreement;
				nms.ContactFormEmailUseAgreement = nps.ContactFormEmailUseAgreement;
				nms.ContactFormAddArticleTitleToSubject = nps.ContactFormAddArticleTitleToSubject;
			}

			#endregion

			#region nms.ImportedRSSPMSource

			// The four imported-RSS link switches follow ImportedRSSPMSource.
			if (newModule || nms.ImportedRSSPMSource)
			{
				nms.AddLinkToOriginalRSS = nps.AddLinkToOriginalRSS;
				nms.ImportedRSSShowAsLink = nps.ImportedRSSShowAsLink;
				nms.AddCanonicalToOriginalRSSLink = nps.AddCanonicalToOriginalRSSLink;
				nms.OpenRSSLinksInNewWindow = nps.OpenRSSLinksInNewWindow;
			}

			#endregion

			#region nms.SocialSharingPMSource

			// SocialSharingPMSource copies the journal switches and the stored social access
			// tokens and ids into the module object. A module that follows the portal therefore
			// carries the portal's tokens in its merged, cached settings.
			if (newModule || nms.SocialSharingPMSource)
			{
				nms.EnableJournal = nps.EnableJournal;
				nms.PostTitleToJournal = nps.PostTitleToJournal;
				nms.PostSubtitleToJournal = nps.PostSubtitleToJournal;
				nms.PostSummaryToJournal = nps.PostSummaryToJournal;
				nms.PostImageToJournal = nps.PostImageToJournal;
				nms.EnableJournalComment = nps.EnableJournalComment;
				nms.ModuleToOpenUserActivity = nps.ModuleToOpenUserActivity;
				nms.ModuleToOpenGroupActivity = nps.ModuleToOpenGroupActivity;
				nms.EnableTwitter = nps.EnableTwitter;
				nms.TwitterAccessSecret = nps.TwitterAccessSecret;
				nms.TwitterAccessToken = nps.TwitterAccessToken;
				nms.ModuleToOpenTwitterDetails = nps.ModuleToOpenTwitterDetails;
				nms.EnableFacebook = nps.EnableFacebook;
				nms.FacebookAccessToken = nps.FacebookAccessToken;
				nms.ModuleToOpenFacebookDetails = nps.ModuleToOpenFacebookDetails;
				nms.FacebookPostToIDAndToken = nps.FacebookPostToIDAndToken;
				nms.EnableLinkedIn = nps.EnableLinkedIn;
				nms.LinkedInAccessToken = nps.LinkedInAccessToken;
				nms.ModuleToOpenLinkedInDetails = nps.ModuleToOpenLinkedInDetails;
				nms.LinkedInPostToID = nps.LinkedInPostToID;
			}

			#endregion

			#region nms.CustomFieldsPMSource

			// The custom field selection type, selected group and the two custom field switches
			// follow CustomFieldsPMSource.
			if (newModule || nms.CustomFieldsPMSource)
			{
				nms.CFUserSelectionType = nps.CFUserSelectionType;
				nms.CFSelectedGroup = nps.CFSelectedGroup;
				nms.CFEnableGroupSelection = nps.CFEnableGroupSelection;
				nms.CFShowOnlyFilledItems = nps.CFShowOnlyFilledItems;
			}

			#endregion

			#region nms.CanonicalURLPMSource

			// Canonical link and AMP values, including the target tab and module ids and the AMP
			// theme and template, follow CanonicalURLPMSource.
			if (newModule || nms.CanonicalURLPMSource)
			{
				nms.EnableCanonicalLink = nps.EnableCanonicalLink;
				nms.CreateAMPArticles = nps.CreateAMPArticles;
				nms.CanonicalLinksNewsTabId = nps.CanonicalLinksNewsTabId;
				nms.CanonicalLinksNewsModuleId = nps.CanonicalLinksNewsModuleId;
				nms.AMPArticleTheme = nps.AMPArticleTheme;
				nms.AMPArticleTemplate = nps.AMPArticleTemplate;
			}

			#endregion

			#region nms.MetaAndStructuredDataPMSource

			// This is the last group. A property added to NewsSettings that should inherit from
			// the portal needs its own line in one of these blocks, because nothing here copies
			// properties generically.
			if (newModule || nms.MetaAndStructuredDataPMSource)
			{
				nms.EnableOpenGraph = nps.EnableOpenGraph;
				nms.EnableTwitterCards = nps.EnableTwitterCards;
				nms.EnableStructuredData = nps.EnableStructuredData;
				nms.EnableOpenGraphTemplateSelection = nps.EnableOpenGraphTemplateSelection;
				nms.EnableTwitterCardsTemplateSelection = nps.EnableTwitterCardsTemplateSelection;
				nms.EnableStructuredDataTemplateSelection = nps.EnableStructuredDataTemplateSelection;
				nms.TwitterCardsTemplate = nps.TwitterCardsTemplate;
				nms.OpenGraphTemplate = nps.OpenGraphTemplate;
				nms.StructuredDataTemplate = nps.StructuredDataTemplate;
			}

			#endregion
		}



		#region CategoryDropsownDataSource methods

		/// <summary>
		/// Reads every category of one portal and returns them as dropdown items, with each root
		/// followed by its indented descendants.
		/// </summary>
		public List<ListItem> GetCategoriesByPortal(int _PortalID)
		{
			List<Categories.CategoryShort> allCategories = Categories.CategoryDB.GetCategoriesByPortal(_PortalID);

			return ListItemsFromCategoryShortLevelItems(allCategories);
		}

        /// <summary>
        /// When StringHelpers.ToString yields null or an empty string, an empty list is returned
        /// and the database is not queried. Otherwise the ids, joined with ',', go to
        /// CategoryDB.GetCategoriesByPortals.
        /// </summary>
        public List<ListItem> GetCategoriesByPortal(List<int> PortalIDs)
        {
            string p = StringHelpers.ToString(PortalIDs, ',');

            if (string.IsNullOrEmpty(p))
            {
                return new List<ListItem>();
            }

            List<Categories.CategoryShort> allCategories = Categories.CategoryDB.GetCategoriesByPortals(p);

            return ListItemsFromCategoryShortLevelItems(allCategories);
        }

        /// <summary>
        /// Roots are the categories with ParentCategoryID 0, in the order the database returned
        /// them, and each root is followed depth-first by its descendants. Example: A (id 1, parent
        /// 0), B (id 2, parent 1, level 1) and C (id 3, parent 2, level 2) give the texts A,
        /// &amp;nbsp;B, &amp;nbsp;&amp;nbsp;C with values 1, 2, 3. A category whose parent id is
        /// not in the list never hangs under a root and is left out.
        /// </summary>
        private List<ListItem> ListItemsFromCategoryShortLevelItems(List<Categories.CategoryShort> allCategories)
        {
            List<ListItem> categories = new List<ListItem>();

            foreach (Categories.CategoryShort parentCategory in allCategories)
            {
                if (parentCategory.ParentCategoryID == 0)
                {
                    //top level category
                    categories.Add(new ListItem(parentCategory.CategoryName, parentCategory.CategoryID.ToString()));

                    //call recursion to fill subcategories to parent category
                    GetSubcategoriesToCategory(allCategories, parentCategory, categories);
                }
            }

            return categories;
        }

		/// <summary>
		/// Appends each direct child of category, then recurses into that child before moving to
		/// the next sibling, so the output stays in tree order. Every call scans the whole list cl,
		/// so the total work grows roughly with the square of the category count.
		/// </summary>
		private void GetSubcategoriesToCategory(List<Categories.CategoryShort> cl, Categories.CategoryShort category, List<ListItem> subcategories)
		{
            List<Categories.CategoryShort> chc = cl.Where(eq => eq.ParentCategoryID == category.CategoryID).ToList(); //c == childs current category only

			// Leaf categories end the recursion here.
			if (chc.Count == 0) return;

			//parent category name prefix
			string prefix = string.Empty;
			// The indent comes from each child's stored Level, not from how deep the recursion is.
			// Data with an inconsistent Level therefore shows that Level's indent, whatever the
			// real nesting.
			int temp = 0; //indent temporary variable

			//loop current category childs
            foreach (Categories.CategoryShort childeCategory in chc)
			{
				//set indent based on level
				temp = 0;
				prefix = string.Empty;

				// One non-breaking space per level. Example: Level 2 gives "&nbsp;&nbsp;". The
				// ListItem text is later HTML-encoded, so whether the spaces show depends on how
				// it is rendered.
				for (var level = 0; level < childeCategory.Level; level++)
				{
					if (temp == 0)
					{
						prefix = "";
					}
                    prefix += "&nbsp;";
					temp += 1;
				}

                subcategories.Add(new ListItem(prefix + childeCategory.CategoryName, childeCategory.CategoryID.ToString()));

                // The recursive call would also stop at once for a category without children; this
                // check only avoids making that call.
                if (cl.Where(el => el.ParentCategoryID == childeCategory.CategoryID).Any())
				{
					//has subcategories
                    GetSubcategoriesToCategory(cl, childeCategory, subcategories);
				}
			}
		}

		#endregion



        /// <summary>
        /// Builds the theme dropdown in three parts: first a "No theme" entry with value "None",
        /// then one entry per subfolder of NewsConstants.ThemesFolder, then one per subfolder of
        /// this portal's theme folder. Entries from the first folder use the folder constant plus
        /// the name as value. Portal entries use "&lt;PortalID&gt;-&lt;name&gt;", so portal 0 with
        /// a folder Blue gives value "0-Blue". A missing folder adds nothing.
        /// </summary>
        public static List<ListItem> GetListOfThemes(int PortalID)
        {
            List<ListItem> listOfThemes = new List<ListItem>();

            listOfThemes.Add(new ListItem("No theme", "None"));

            // Globals.ApplicationMapPath is the site's physical root, so both folders are resolved
            // on disk, not as URLs.
            DirectoryInfo modDir = new DirectoryInfo(Globals.ApplicationMapPath + NewsConstants.ThemesFolder);
            if (modDir.Exists)
            {
                foreach (DirectoryInfo di in modDir.GetDirectories())
                {
                    listOfThemes.Add(new ListItem(di.Name + " - " + NewsConstants.ThemesFolder, NewsConstants.ThemesFolder + di.Name));
                }
            }

            // The portal folder path is NewsConstants.PortalThemesFolder with the portal id
            // appended; portal 4 looks in that folder name followed by 4.
            modDir = new DirectoryInfo(Globals.ApplicationMapPath + NewsConstants.PortalThemesFolder + PortalID.ToString());
            if (modDir.Exists)
            {
                foreach (DirectoryInfo di in modDir.GetDirectories())
                {
                    listOfThemes.Add(new ListItem(di.Name + " - " + NewsConstants.PortalThemesFolder, PortalID + "-" + di.Name));
                }
            }

            return listOfThemes;
        }



        #region Filter by article

        /// <summary>
        /// The filter-by-article members pass straight through to SettingsDB. The Portal variants
        /// key the filter by portal id and the Module variants by module id.
        /// </summary>
        public void InsertArticleIDToPortalFilter(int PortalID, int ArticleID)
        {
            SettingsDB.InsertArticleIDToPortalFilter(PortalID, ArticleID);
        }

        /// <summary>
        /// Removes a portal's filtered article ids in one call, while insertion adds one id per
        /// call.
        /// </summary>
        public void DelAtricleIDsFromPortalFilter(int PortalID)
        {
            SettingsDB.DelAtricleIDsFromPortalFilter(PortalID);
        }

        public System.Data.DataSet GetArticleIDsTitleFromPortalFilter(int PortalID)
        {
            return SettingsDB.GetAtricleIDsTitleFromPortalFilter(PortalID);
        }

        public void InsertArticleIDToModuleFilter(int ModuleID, int ArticleID)
        {
            SettingsDB.InsertArticleIDToModuleFilter(ModuleID, ArticleID);
        }

        public void DelAtricleIDsFromModuleFilter(int ModuleID)
        {
            SettingsDB.DelAtricleIDsFromModuleFilter(ModuleID);
        }

        public System.Data.DataSet GetArticleIDsTitleFromModuleFilter(int ModuleID)
        {
            return SettingsDB.GetAtricleIDsTitleFromModuleFilter(ModuleID);
        }

        /// <summary>
        /// ArticleIDList is passed through unchanged as a string; its format is whatever SettingsDB
        /// expects.
        /// </summary>
        public System.Data.DataSet GetAllFilterArticlesByArticleIDList(string ArticleIDList)
        {
            return SettingsDB.GetAllFilterArticlesByArticleIDList(ArticleIDList);
        }

        #endregion




        /// <summary>
		/// Gets backup settings value and converts it to bool
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
        public static bool ConvertToBoolean(string value)
        {
            // Matching is exact and case-sensitive: "True", "1" and "on" give true. Everything
            // else, including "true", "yes" and null, falls to the default and gives false.
            switch (value)
            {
                case "False": return false;
                case "None": return false;
                case "True": return true;
                case "1": return true;
                case "0": return false;
                case "on": return true;
                default: return false;
            }
        }

		/// <summary>
		/// Restores a settings object from a backup XML node by reflection. For each public
		/// instance property, it looks for a child element of the same name and, if that element
		/// has child nodes, converts its inner text to the property's type. The same object is
		/// returned, filled in place; null settings returns null.
		/// </summary>
		public static object FillObjectFromXML(object settings, XmlNode settingsNode)
		{
            if (settings == null)
            {
                return null;
            }

            // Read-only properties such as IsPortalSharing and ControlsPath are listed too.
            // Setting them throws, and the outer catch skips them.
            System.Reflection.PropertyInfo[] properties = settings.GetType().GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);

            int _intnum = 0;
            decimal _decnum = 0;
            DateTime _dtnum;
            byte _byte = 0;
            SearchType searchTypeValue;

            // Each property is handled inside its own try, so one bad value or unknown enum name
            // skips only that property. A null settingsNode makes every property fail this way,
            // and the object comes back unchanged.
            foreach (System.Reflection.PropertyInfo p in properties)
            {
                try
                {
                    // HasChildNodes is false for an empty element, so <NumberOfPosts/> leaves the
                    // current value, such as the constructor default, in place. A text value
                    // counts as a child node. Property types with no branch below, such as short?,
                    // TextEditorType or List<int>, are never set.
                    if (settingsNode.SelectSingleNode(p.Name) != null && settingsNode.SelectSingleNode(p.Name).HasChildNodes)
                    {
                        if (p.PropertyType == typeof(string))
                        {
                            p.SetValue(settings, settingsNode.SelectSingleNode(p.Name).InnerText, null);
                        }
                        else if (p.PropertyType == typeof(int))
                        {
                            // TryParse failures leave the property unchanged rather than setting
                            // 0. Example: "12" sets 12, while "12a" keeps the previous value.
                            if (int.TryParse(settingsNode.SelectSingleNode(p.Name).InnerText, out _intnum)) //test for parsing value
                            {
                                p.SetValue(settings, _intnum, null);
                            }
                        }
                        else if (p.PropertyType == typeof(Nullable<int>))
                        {
                            if (int.TryParse(settingsNode.SelectSingleNode(p.Name).InnerText, out _intnum)) //test for parsing value
                            {
                                p.SetValue(settings, _intnum, null);
                            }
                        }
                        else if (p.PropertyType == typeof(decimal))
                        {
                            // decimal.TryParse reads with the current culture. A backup written as
                            // "1.5" can therefore parse differently on a server whose culture uses
                            // a comma as the decimal separator.
                            if (decimal.TryParse(settingsNode.SelectSingleNode(p.Name).InnerText, out _decnum)) //test for parsing value
                            {
                                p.SetValue(settings, _decnum, null);
                            }
                        }
                        else if (p.PropertyType == typeof(Nullable<decimal>))
                        {
                            if (decimal.TryParse(settingsNode.SelectSingleNode(p.Name).InnerText, out _decnum)) //test for parsing value
                            {
                                p.SetValue(settings, _decnum, null);
                            }
                        }
                        else if (p.PropertyType == typeof(bool))
                        {
                            // Booleans go through ConvertToBoolean, so unrecognised text becomes
                            // false instead of being skipped.
                            p.SetValue(settings, ConvertToBoolean(settingsNode.SelectSingleNode(p.Name).InnerText), null);
                        }
                        else if (p.PropertyType == typeof(Nullable<bool>))
                        {
                            // A Nullable<bool> property always receives true or false here, never
                            // null.
                            p.SetValue(settings, ConvertToBoolean(settingsNode.SelectSingleNode(p.Name).InnerText), null);
                        }
                        else if (p.PropertyType == typeof(byte))
                        {
                            if (byte.TryParse(settingsNode.SelectSingleNode(p.Name).InnerText, out _byte)) //test for parsing value
                            {
                                p.SetValue(settings, _byte, null);
                            }
                        }
                        else if (p.PropertyType == typeof(Nullable<byte>))
                        {
                            if (byte.TryParse(settingsNode.SelectSingleNode(p.Name).InnerText, out _byte)) //test for parsing value
                            {
                                p.SetValue(settings, _byte, null);
                            }
                        }
                        else if (p.PropertyType == typeof(DateTime))
                        {
                            // DateTime.TryParse also uses the current culture; an unparsable date
                            // leaves the value unchanged.
                            if (DateTime.TryParse(settingsNode.SelectSingleNode(p.Name).InnerText, out _dtnum)) //test for parsing value
                            {
                                p.SetValue(settings, _dtnum, null);
                            }
                        }
                        else if (p.PropertyType == typeof(Nullable<DateTime>))
                        {
                            if (DateTime.TryParse(settingsNode.SelectSingleNode(p.Name).InnerText, out _dtnum)) //test for parsing value
                            {
                                p.SetValue(settings, _dtnum, null);
                            }
                        }
                        else if (p.PropertyType == typeof(ResizeMethod))
                        {
                            // Enum names are matched ignoring case. An unknown name makes
                            // Enum.Parse throw, and the outer catch turns that into a skip.
                            // Enum.Parse also accepts a numeric string, even one outside the
                            // defined members.
                            p.SetValue(settings, (ResizeMethod)System.Enum.Parse(typeof(ResizeMethod), settingsNode.SelectSingleNode(p.Name).InnerText, true), null);
                        }
                        else if (p.PropertyType == typeof(MainNewsPaginationType))
                        {
                            p.SetValue(settings, (MainNewsPaginationType)System.Enum.Parse(typeof(MainNewsPaginationType), settingsNode.SelectSingleNode(p.Name).InnerText, true), null);
                        }
                        else if (p.PropertyType == typeof(EventRecurringType))
                        {
                            p.SetValue(settings, (EventRecurringType)System.Enum.Parse(typeof(EventRecurringType), settingsNode.SelectSingleNode(p.Name).InnerText, true), null);
                        }
                        else if (p.PropertyType == typeof(Visibility))
                        {
                            p.SetValue(settings, (Visibility)System.Enum.Parse(typeof(Visibility), settingsNode.SelectSingleNode(p.Name).InnerText, true), null);
                        }
                        else if (p.PropertyType == typeof(CropResizeMode))
                        {
                            p.SetValue(settings, (CropResizeMode)System.Enum.Parse(typeof(CropResizeMode), settingsNode.SelectSingleNode(p.Name).InnerText, true), null);
                        }
                        else if (p.PropertyType == typeof(FilterRelatedArticlesBy))
                        {
                            p.SetValue(settings, (FilterRelatedArticlesBy)System.Enum.Parse(typeof(FilterRelatedArticlesBy), settingsNode.SelectSingleNode(p.Name).InnerText, true), null);
                        }
                        else if (p.PropertyType == typeof(PaymentType))
                        {
                            p.SetValue(settings, (PaymentType)System.Enum.Parse(typeof(PaymentType), settingsNode.SelectSingleNode(p.Name).InnerText, true), null);
                        }
                        else if (p.PropertyType == typeof(PaymentTaxType))
                        {
                            p.SetValue(settings, (PaymentTaxType)System.Enum.Parse(typeof(PaymentTaxType), settingsNode.SelectSingleNode(p.Name).InnerText, true), null);
                        }
                        else if (p.PropertyType == typeof(EventsAddEditFormDefault))
                        {
                            p.SetValue(settings, (EventsAddEditFormDefault)System.Enum.Parse(typeof(EventsAddEditFormDefault), settingsNode.SelectSingleNode(p.Name).InnerText, true), null);
                        }
                        else if (p.PropertyType == typeof(ListContent.ContentFilterType))
                        {
                            p.SetValue(settings, (ListContent.ContentFilterType)System.Enum.Parse(typeof(ListContent.ContentFilterType), settingsNode.SelectSingleNode(p.Name).InnerText, true), null);
                        }
                        else if (p.PropertyType == typeof(EventsFilterType))
                        {
                            p.SetValue(settings, (EventsFilterType)System.Enum.Parse(typeof(EventsFilterType), settingsNode.SelectSingleNode(p.Name).InnerText, true), null);
                        }
                        else if (p.PropertyType == typeof(PaymentByType))
                        {
                            p.SetValue(settings, (PaymentByType)System.Enum.Parse(typeof(PaymentByType), settingsNode.SelectSingleNode(p.Name).InnerText, true), null);
                        }
                        else if (p.PropertyType == typeof(SearchType))
                        {
                            // Older search type names are folded into the two current values:
                            // ExactPhrase, AnyTerm, AllTerms and Simple become Simple, while
                            // Advanced and Standard become Advanced. Other text falls through to a
                            // case-insensitive Enum.Parse, so "advanced" still works and unknown
                            // text is skipped by the outer catch.
                            searchTypeValue = SearchType.Simple;
                            bool searchTypeError = false;
                            switch (settingsNode.SelectSingleNode(p.Name).InnerText)
                            {
                                case "ExactPhrase": searchTypeValue = SearchType.Simple; break;
                                case "AnyTerm": searchTypeValue = SearchType.Simple; break;
                                case "AllTerms": searchTypeValue = SearchType.Simple; break;
                                case "Simple": searchTypeValue = SearchType.Simple; break;
                                case "Advanced": searchTypeValue = SearchType.Advanced; break;
                                case "Standard": searchTypeValue = SearchType.Advanced; break;
                                // searchTypeError records that the default branch has already set
                                // the value, or thrown, so the mapped value below does not
                                // overwrite it.
                                default: searchTypeError = true;
                                    p.SetValue(settings, (SearchType)System.Enum.Parse(typeof(SearchType), settingsNode.SelectSingleNode(p.Name).InnerText, true), null);
                                    break;
                            }

                            if (!searchTypeError)
                            {
                                p.SetValue(settings, searchTypeValue, null);
                            }
                        }
                        else if (p.PropertyType == typeof(XDocument))
                        {
                            // An XDocument property is expected as escaped XML text inside its
                            // element. If the element holds child elements instead, InnerText
                            // gives only their joined text, which normally fails to parse and is
                            // then ignored.
                            try
                            {
                                if (!string.IsNullOrEmpty(settingsNode.SelectSingleNode(p.Name).InnerText))
                                {
                                    XDocument xd = XDocument.Parse(settingsNode.SelectSingleNode(p.Name).InnerText);
                                    p.SetValue(settings, xd, null);
                                }
                            }
                            catch
                            {
                                //invalid xml document
                            }
                        }
                    }
                }
                catch { }
            }

            return settings;
		}

		/// <summary>
		/// Adds each &lt;item id="n"&gt; child of CategoryFilter as a category filter row for the
		/// module. Items with no id or a non-integer id are skipped. An exception from DataAccess
		/// stops the loop and reaches the caller, unlike in the author and group variants below.
		/// </summary>
		public static void FillCategoryFilter(int ModuleID, XmlNode CategoryFilter)
		{
			XmlNodeList CategoryList = CategoryFilter.SelectNodes("item");
			int id = 0;
			foreach (XmlNode Category in CategoryList)
			{
                if (Category.Attributes["id"] != null && int.TryParse(Category.Attributes["id"].Value, out id))
				{
					DataAccess.InsertModuleCategory(ModuleID, id);
				}
			}
		}

		/// <summary>
		/// Uses the same item format as FillCategoryFilter, but each insert is wrapped in its own
		/// try. A failing author id is dropped and the remaining ids are still inserted.
		/// </summary>
		public static void FillAuthorFilter(int ModuleID, XmlNode AuthorFilter)
		{
			XmlNodeList AuthorList = AuthorFilter.SelectNodes("item");
			int id = 0;
			foreach (XmlNode Author in AuthorList)
			{
                if (Author.Attributes["id"] != null && int.TryParse(Author.Attributes["id"].Value, out id))
				{
                    try
                    {
                        DataAccess.InsertModuleAuthorUserItem(ModuleID, id);
                    }
                    catch { }
				}
			}
		}

        /// <summary>
        /// Group counterpart of FillAuthorFilter, with the same per-item error swallowing.
        /// </summary>
        public static void FillGroupFilter(int ModuleID, XmlNode GroupFilter)
        {
            XmlNodeList GroupList = GroupFilter.SelectNodes("item");
            int id = 0;
            foreach (XmlNode Group in GroupList)
            {
                if (Group.Attributes["id"] != null && int.TryParse(Group.Attributes["id"].Value, out id))
                {
                    try
                    {
                        DataAccess.InsertModuleGroupItem(ModuleID, id);
                    }
                    catch { }
                }
            }
        }

		/// <summary>
		/// Writes a portal settings row from a new instance whose only explicitly set value is
		/// PortalID. The false passed to InsertUpdateNewsPortalSettings differs from the true
		/// passed by NewsPortalSettings.InsertUpdateNewsPortalSettings.
		/// </summary>
		public static void CreateNewsPortalSettings(int portalId)
		{
			//create new instance of NewsPortalSettings type
			//we need to set portalId, other values will be set in table defaults in Stored Procedure
			var nps = new SettingsController.NewsPortalSettings();

			//set mandatory
			nps.PortalID = portalId;

			//insert/update
            SettingsDB.InsertUpdateNewsPortalSettings(nps, false);
		}

        /// <summary>
        /// Serializes any object with XmlSerializer into an indented string without an XML
        /// declaration. The empty namespace mapping suppresses the xsi and xsd namespace attributes
        /// on the root element. A null value throws at value.GetType().
        /// </summary>
        public static string SerializeToString(object value)
        {
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            ns.Add("", "");

            // A serializer is built per call for the runtime type, so that type's public
            // read/write properties and public fields are written, while read-only ones such as
            // IsPortalSharing are not.
            XmlSerializer xs = new XmlSerializer(value.GetType());
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.OmitXmlDeclaration = true;

            using (StringWriter sww = new StringWriter())
            {
                using (XmlWriter writer = XmlWriter.Create(sww, settings))
                {
                    xs.Serialize(writer, value, ns);
                    return sww.ToString();
                }
            }
        }

        /// <summary>
        /// Gets the only dummy NewsModuleSettings; Type: NewsModuleSettings.
        /// </summary>
        /// <param name="portalId">The portal id.</param>
        /// <param name="requestModuleId">The request module id.</param>
        /// <param name="listContentSettings">The list content settings.</param>
        /// <param name="newsModuleSettings">The news module settings.</param>
        /// <returns>Dummy NewsModuleSettings</returns>
        public SettingsController.NewsModuleSettings GetDummyNewsModuleSettingsClone(int portalId, int requestModuleId, ListContentSettings listContentSettings, SettingsController.NewsModuleSettings newsModuleSettings)
        {
            // Null newsModuleSettings returns null at once. The cache key adds the source module
            // id and the requesting module id, each followed by "_"; portal 3, source 12 and
            // request 40 give a key ending "3-12_40_". listContentSettings is not in the key, so
            // later calls for the same pair get the first clone, whatever listContentSettings they
            // pass.
            if (newsModuleSettings == null)
            {
                return null;
            }

            //get cache key
            string cacheKey = DNNSolutionName.Cache.ModuleSettings.NewsPortal + portalId + "-" + newsModuleSettings.ModuleID + "_" + requestModuleId + "_";

            //load settings clone from cache
            var dummyNewsModuleSettings = DotNetNuke.Common.Utilities.DataCache.GetCache(cacheKey);

            //if settings are not cached then load settings clone normaly and save it cache
            if (dummyNewsModuleSettings == null)
            {
                // Reached only on a cache miss. A null listContentSettings returns null and
                // nothing is cached; when a clone is already cached, this argument is never
                // examined.
                if (newsModuleSettings == null || listContentSettings == null)
                {
                    return null;
                }

                //clone
                SettingsController.NewsModuleSettings nmsClone = newsModuleSettings.Clone();
                // MemberwiseClone is shallow. The clone gets its own ModuleID but shares
                // PortalSharingIdList and the WhereToOpenCache list with the source, and it copies
                // any memoized WhereToOpen tab and module ids.
                nmsClone.ModuleID = requestModuleId;

                // After the id is set, listContentSettings.CopyToNewsModuleSettings writes its
                // values into the clone before the clone is cached.
                listContentSettings.CopyToNewsModuleSettings(nmsClone);

                //insert item to cahce
                edsCacheManager.SetCache(cacheKey, nmsClone);

                return nmsClone;
            }
            else
            {
                // A cached object of another type yields null through the as cast.
                return dummyNewsModuleSettings as SettingsController.NewsModuleSettings;
            }
        }

		#endregion



        #region Settings types

        /// <summary>
        /// Holds the properties shared by portal and module settings, with defaults set in the
        /// constructor. CopyPortalSettingsToModuleSettings copies these group by group, and
        /// FillObjectFromXML restores them by property name. Renaming a property therefore affects
        /// both the merge lines and which backup element fills it.
        /// </summary>
        [Serializable]
        public abstract class NewsSettings : IListContentPaging
        {
            public bool QueryPermissionsPerArticles { get; set; }
            public bool QueryModulePermissions { get; set; }
            public bool UserCanEditOnlyTheirArticles { get; set; }
            public bool ShowDocumentsWithoutPermissions { get; set; }
            public bool PreventArticleDeletion { get; set; }
            public string ArticleDisplayControl { get; set; }
            public int NumberOfPosts { get; set; }
            public bool DisplayAsTable { get; set; }
            public int PostColumns { get; set; }
            public int ColumnWidth { get; set; }
            public int TotalNumberOfPosts { get; set; }
            public int NumberOfPagerLinks { get; set; }
            public bool ShowPaging { get; set; }
            public string OpenInTab { get; set; }
            public bool HideUnlocalizedItems { get; set; }
            public bool DynamicModuleConatinerTitle { get; set; }
            public MainNewsPaginationType MainNewsPaginationType { get; set; }
            public bool ControlBarInArticleList { get; set; }
            public bool ControlBarInArticleDetails { get; set; }
            public string CustomResxFolder { get; set; }
            public bool EnableWebpImages { get; set; }
            public int WebpImageQuality { get; set; }
            public int StaringArticle { get; set; }
            public bool ShowInAllModules { get; set; }
            public string OpenLinksInPage { get; set; }
            public bool PassCategoryID { get; set; }
            public bool OpenCategoryFirstArticle { get; set; }
            public bool OpenCategoryArticleIfThereIsOnlyOne { get; set; }
            public bool OpenFirstArticleByDate { get; set; }
            public bool OpenArticleByDateIfThereIsOnlyOne { get; set; }
            public bool OpenFirstArticle { get; set; }
            public bool UserIDInLink { get; set; }
            public bool AdminFuturePostsVisible { get; set; }
            public bool CategoryInArticleLink { get; set; }
            public bool ReplaceDNNTokens { get; set; }
            public bool OpenArticleLinkInListMode { get; set; }
            public bool OverrideOnlyFiltersPassedByQueryString { get; set; }
            public bool ReplaceDNNSharpMyTokens { get; set; }
            public bool RedirectToAnotherInstance { get; set; }
            public bool FilterByArticleID { get; set; }
            public string OrderPosts { get; set; }
            public string OrderPostsType { get; set; }
            public int? OrderByCustomFieldID { get; set; }
            /// <summary>
            /// short? has no branch in FillObjectFromXML, so this value is not filled from backup
            /// XML.
            /// </summary>
            public short? RestrictionByDateRange { get; set; }
            public bool ShowAllCategories { get; set; }
            public bool AutoAddChildCategories { get; set; }
            public bool UseANDOperatorByCategory { get; set; }
            public bool ShowAllAuthors { get; set; }
            public bool FeaturedArticles { get; set; }
            public bool FeaturedOnTop { get; set; }
            public bool ShowArticles { get; set; }
            public bool ShowOnlyEvents { get; set; }
            public string PastEventsLimit { get; set; }

            public EventsFilterType EventsFilterType
            {
                get
                {
                    if (PastEventsLimit == "")
                    {
                        return EventsFilterType.LimitToNumberOfDaysInPast;
                    }

                    if (PastEventsLimit == "")
                    {
                        return EventsFilterType.ShowOnlyPastEvents;
                    }

                    return EventsFilterType.ShowAll;
                }
            }

            public int PastEventsLimitDays { get; set; }
            public int ModuleBoundToCategory { get; set; }
            public bool FilterByTags { get; set; }
            public bool FilterByCustomFields { get; set; }
            public bool FilterByArticlesOpenArticleDetails { get; set; }
            public bool ArticleRating { get; set; }
            public bool ApproveArticles { get; set; }
            public bool ApproveUpdatedArticles { get; set; }
            public bool EnableArticleVoting { get; set; }
            public int WorkflowId { get; set; }
            public string ArticleListTheme { get; set; }
            public string ArticleListTemplate { get; set; }
            public string ArticleListDisplayStyle { get; set; }
            public string ArticleDetailsTheme { get; set; }
            public string ArticleDetailsTemplate { get; set; }
            public string ArticleDetailsDisplayStyle { get; set; }
            public string ArticleCommentsTemplate { get; set; }
            public bool EnableThemeChange { get; set; }
            public string TemplatesFolder { get; set; }
            public string TemplatesFolderDetails { get; set; }
            public string CommentsTheme { get; set; }
            public string ArticleListTemplateGroup { get; set; }
            public string ArticleDetailsTemplateGroup { get; set; }
            public string ListDocumentsTemplate { get; set; }
            public string ListLinksTemplate { get; set; }
            public string ListRelatedArticlesTemplate { get; set; }
            public string ListCommentsTemplate { get; set; }
            public string DetailsDocumentsTemplate { get; set; }
            public string DetailsLinksTemplate { get; set; }
            public string DetailsRelatedArticlesTemplate { get; set; }
            public int ThumbImageWidth { get; set; }
            public int ThumbImageHeight { get; set; }
            public bool ShrinkThumb { get; set; }
            public int MainImageWidth { get; set; }
            public int MainImageHeight { get; set; }
            public bool ShrinkMain { get; set; }
            public int ArticleImageJpegQuality { get; set; }
            public CropResizeMode CropResizeMode { get; set; }
            public bool ResizeUploadImage { get; set; }
            public int ImageResizeWidth { get; set; }
            public int ImageResizeHeight { get; set; }
            public int? GalleryCategoryID { get; set; }
            public bool EnableGalleryIntegration { get; set; }
            public bool UseGalleryDefault { get; set; }
            public string GalleryDisplayData { get; set; }
            public string GalleryPosition { get; set; }
            public bool UserCanSeeOnlyTheirGalleries { get; set; }
            public bool UserCanSeeOnlyTheirImages { get; set; }
            public TextEditorType TextEditorType { get; set; }
            public DirectPublishState DirectPublishDefaultState { get; set; }
            public int TextEditorMaxChar { get; set; }
            public int TextEditorArticleMaxChar { get; set; }
            public int TokenWidth { get; set; }
            public int TokenHeight { get; set; }
            public string TokenCSSClass { get; set; }
            public bool TokenLightBox { get; set; }
            public bool TokenTitle { get; set; }
            public bool TokenDescription { get; set; }
            public bool TokenResizeCrop { get; set; }
            public byte PublishDateValueType { get; set; }
            public DateTime? PublishDateValue { get; set; }
            public byte ExpireDateValueType { get; set; }
            public int ExpireDateValueToAdd { get; set; }
            public DateTime? ExpireDateValue { get; set; }
            public bool CategoriesSelectionExpanded { get; set; }
            public EventsAddEditFormDefault EventsAddEditFormDefault { get; set; }
            public bool AutomaticallySetMainArticleImage { get; set; }
            public bool AutomaticallyDisplayGalleryInArticle { get; set; }
            public bool DisplayMainArticleImageInGallery { get; set; }
            public bool GalleryOrderByDesc { get; set; }
            public bool ShowWrittenComments { get; set; }
            public bool AllowComments { get; set; }
            public string CommentsSource { get; set; }
            public string FacebookID { get; set; }
            public string FacebookUserID { get; set; }
            public string FacebookNumOfComments { get; set; }
            public string FacebookColorScheme { get; set; }
            public string DisqusID { get; set; }
            public bool DisqusOnline { get; set; }
            public bool AllowArticleComments { get; set; }
            public bool EnableCAPTCHA { get; set; }
            public bool ApproveComments { get; set; }
            public bool ShowCommentsRating { get; set; }
            public bool ShowThreadedComments { get; set; }
            public string CommentsAvatarProvider { get; set; }
            public bool ShowCommentsFromAllPortals { get; set; }
            public bool ShowCommentsGDPRComplianceAgreement { get; set; }
            public int CommentsSortingOrder { get; set; }
            public int SimpleForumModuleIdToOpenTopic { get; set; }
            public int SimpleForumTabIdToOpenTopic { get; set; }
            public int? SimpleForumDefaultCategory { get; set; }
            public bool SimpleForumAllCategoriesDefault { get; set; }
            public int CommentsPageSize { get; set; }
            public bool EnablePaidContent { get; set; }
            public bool ShowCommentsOnPaidContent { get; set; }
            public bool ShowImageGalleryOnPaidContent { get; set; }
            public bool EnableRelatedArticles { get; set; }
            public int NumberOfRelatedArticles { get; set; }
            public string RelatedArticlesSorting { get; set; }
            public FilterRelatedArticlesBy FilterRelatedArticlesBy { get; set; }
            public string RSSUrl { get; set; }
            public bool RssShowArticleImage { get; set; }
            public bool InsertImageIntoRSS { get; set; }
            public int RSSNumberOfArticles { get; set; }
            public int RSSNumberOfCharacters { get; set; }
            public bool ShowRSSLink { get; set; }
            public string RSSArticleData { get; set; }
            public bool StripRSSHtml { get; set; }
            public bool AddFacebookInstantArticleInRss { get; set; }
            public int LimitTitleCharacters { get; set; }
            public int SubtitleLimit { get; set; }
            public int LimitSummaryCharacters { get; set; }
            public int ArticleLimit { get; set; }
            public bool IsModuleSearchable { get; set; }
            public bool GetAlreadyIndexedContent { get; set; }
            public bool ShowAuthorsProfile { get; set; }
            public bool ShowAuthorsGroupProfile { get; set; }
            public bool AuthorsCanEditTheirOwnProfile { get; set; }
            public bool EnableAuthorAliases { get; set; }
            public bool AuthorsCanEditTheirOwnGroup { get; set; }
            public string CCEmailsForAuthors { get; set; }
            public bool ContactEmailByArticle { get; set; }
            public bool AuthorProfileUseHtmlEditor { get; set; }
            public bool ContactFormCompanyVisible { get; set; }
            public bool ContactFormCompanyRequired { get; set; }
            public bool ContactFormStreetVisible { get; set; }
            public bool ContactFormStreetRequired { get; set; }
            public bool ContactFormCityVisible { get; set; }
            public bool ContactFormCityRequired { get; set; }
            public bool ContactFormRegionVisible { get; set; }
            public bool ContactFormRegionRequired { get; set; }
            public bool ContactFormCountryVisible { get; set; }
            public bool ContactFormCountryRequired { get; set; }
            public bool ContactFormPostalCodeVisible { get; set; }
            public bool ContactFormPostalCodeRequired { get; set; }
            public bool ContactFormTelephoneVisible { get; set; }
            public bool ContactFormTelephoneRequired { get; set; }
            public bool ContactFormMobileVisible { get; set; }
            public bool ContactFormMobileRequired { get; set; }
            public bool ContactFormWebsiteVisible { get; set; }
            public bool ContactFormWebsiteRequired { get; set; }
            public bool ContactFormAddArticleUrl { get; set; }
            public bool ContactFormEnableCaptcha { get; set; }
            public bool ContactFormTermsAndConditionsAgreement { get; set; }
            public bool ContactFormEmailUseAgreement { get; set; }
            public bool ContactFormAddArticleTitleToSubject { get; set; }
            public bool AddLinkToOriginalRSS { get; set; }
            public bool ImportedRSSShowAsLink { get; set; }
            public bool AddCanonicalToOriginalRSSLink { get; set; }
            public bool OpenRSSLinksInNewWindow { get; set; }
            public bool EnableJournal { get; set; }
            public bool PostTitleToJournal { get; set; }
            public bool PostSubtitleToJournal { get; set; }
            public bool PostSummaryToJournal { get; set; }
            public bool PostImageToJournal { get; set; }
            public bool EnableJournalComment { get; set; }
            public int ModuleToOpenUserActivity { get; set; }
            public int ModuleToOpenGroupActivity { get; set; }
            public bool EnableTwitter { get; set; }
            public string TwitterAccessSecret { get; set; }
            public string TwitterAccessToken { get; set; }
            public int ModuleToOpenTwitterDetails { get; set; }
            public bool EnableFacebook { get; set; }
            public string FacebookAccessToken { get; set; }
            public int ModuleToOpenFacebookDetails { get; set; }
            public string FacebookPostToIDAndToken { get; set; }
            public bool EnableLinkedIn { get; set; }
            public string LinkedInAccessToken { get; set; }
            public int ModuleToOpenLinkedInDetails { get; set; }
            public string LinkedInPostToID { get; set; }
            public byte CFUserSelectionType { get; set; }
            public int? CFSelectedGroup { get; set; }
            public bool CFEnableGroupSelection { get; set; }
            public bool CFShowOnlyFilledItems { get; set; }
            public bool EnableCanonicalLink { get; set; }
            public bool CreateAMPArticles { get; set; }
            public int? CanonicalLinksNewsTabId { get; set; }
            public int? CanonicalLinksNewsModuleId { get; set; }
            public string AMPArticleTheme { get; set; }
            public string AMPArticleTemplate { get; set; }
            public bool EnableOpenGraph { get; set; }
            public bool EnableTwitterCards { get; set; }
            public bool EnableStructuredData { get; set; }
            public bool EnableOpenGraphTemplateSelection { get; set; }
            public bool EnableTwitterCardsTemplateSelection { get; set; }
            public bool EnableStructuredDataTemplateSelection { get; set; }
            public string TwitterCardsTemplate { get; set; }
            public string OpenGraphTemplate { get; set; }
            public string StructuredDataTemplate { get; set; }

            /// <summary>
            /// Defaults applied before any stored values are loaded. Examples: 5 posts in 1 column
            /// of width 250, 10 pager links, 150×150 thumbnails, 600×600 main images, JPEG quality
            /// 97 and WebP quality 95. ModuleBoundToCategory starts at -1, and ExpireDateValueType
            /// 3 is Years in NewsPortalSettings.DiffDateTypes. Properties not named here keep their
            /// type default: false, 0 or null.
            /// </summary>
            public NewsSettings()
            {
                QueryPermissionsPerArticles = true;
                QueryModulePermissions = true;
                ArticleDisplayControl = "";
                NumberOfPosts = 5;
                PostColumns = 1;
                ColumnWidth = 250;
                NumberOfPagerLinks = 10;
                ShowPaging = true;
                OpenInTab = string.Empty;
                MainNewsPaginationType = MainNewsPaginationType.NormalPagination;
                ControlBarInArticleList = true;
                ControlBarInArticleDetails = true;
                StaringArticle = 1;
                OpenLinksInPage = "None";
                WebpImageQuality = 95;
                OrderPosts = "";
                OrderPostsType = "";
                ShowAllCategories = true;
                ShowAllAuthors = true;
                ShowArticles = true;
                ShowOnlyEvents = true;
                PastEventsLimit = "";
                ModuleBoundToCategory = -1;
                FilterByArticlesOpenArticleDetails = true;
                ArticleRating = true;
                EnableArticleVoting = false;
                ArticleListTheme = string.Empty;
                ArticleListTemplate = string.Empty;
                ArticleListDisplayStyle = string.Empty;
                ArticleDetailsTheme = string.Empty;
                ArticleDetailsTemplate = string.Empty;
                ArticleDetailsDisplayStyle = string.Empty;
                ArticleCommentsTemplate = string.Empty;
                TemplatesFolder = string.Empty;
                TemplatesFolderDetails = string.Empty;
                CommentsTheme = string.Empty;
                ArticleListTemplateGroup = string.Empty;
                ArticleDetailsTemplateGroup = string.Empty;
                ListDocumentsTemplate = string.Empty;
                ListLinksTemplate = string.Empty;
                ListRelatedArticlesTemplate = string.Empty;
                ListCommentsTemplate = string.Empty;
                DetailsDocumentsTemplate = string.Empty;
                DetailsLinksTemplate = string.Empty;
                DetailsRelatedArticlesTemplate = string.Empty;
                ThumbImageWidth = 150;
                ThumbImageHeight = 150;
                ShrinkThumb = true;
                MainImageWidth = 600;
                MainImageHeight = 600;
                ShrinkMain = true;
                ArticleImageJpegQuality = 97;
                CropResizeMode = CropResizeMode.Left;
                ImageResizeWidth = 800;
                ImageResizeHeight = 800;
                EnableGalleryIntegration = true;
                GalleryDisplayData = "";
                GalleryPosition = "";
                TokenWidth = 200;
                TokenHeight = 200;
                TokenCSSClass = string.Empty;
                ExpireDateValueType = 3;
                ExpireDateValueToAdd = 1000;
                CategoriesSelectionExpanded = true;
                EventsAddEditFormDefault = EventsAddEditFormDefault.UserCanEnableAddingArticleAsEvent;
                AutomaticallySetMainArticleImage = true;
                AutomaticallyDisplayGalleryInArticle = true;
                AllowComments = true;
                CommentsSource = "";
                CommentsPageSize = 0;
                FacebookID = string.Empty;
                FacebookUserID = string.Empty;
                FacebookNumOfComments = string.Empty;
                FacebookColorScheme = string.Empty;
                DisqusID = string.Empty;
                DisqusOnline = true;
                CommentsAvatarProvider = string.Empty;
                ShowCommentsFromAllPortals = true;
                NumberOfRelatedArticles = 5;
                RelatedArticlesSorting = "";
                RSSUrl = string.Empty;
                RSSNumberOfArticles = 10;
                RSSNumberOfCharacters = 200;
                ShowRSSLink = true;
                RSSArticleData = "";
                StripRSSHtml = true;
                AddFacebookInstantArticleInRss = false;
                IsModuleSearchable = true;
                AuthorsCanEditTheirOwnProfile = true;
                TwitterAccessSecret = string.Empty;
                TwitterAccessToken = string.Empty;
                FacebookAccessToken = string.Empty;
                FacebookPostToIDAndToken = string.Empty;
                LinkedInAccessToken = string.Empty;
                LinkedInPostToID = string.Empty;
                CFEnableGroupSelection = true;
                EnableOpenGraph = true;
                EnableTwitterCards = true;
                EnableStructuredData = true;
                EnableStructuredDataTemplateSelection = true;
            }

            /// <summary>
            /// Builds token options from LimitSummaryCharacters and UserIDInLink only. The method
            /// is virtual, so a derived type can set more options.
            /// </summary>
            public virtual TokenAnalizerOptions TokenAnalizerOptions()
            {
                TokenAnalizerOptions options = new TokenAnalizerOptions();
                options.SummaryLimit = LimitSummaryCharacters;
                options.UserIDInLink = UserIDInLink;
                return options;
            }
        }

        /// <summary>
        /// Per-module settings: the shared NewsSettings values plus the module id, the portal
        /// sharing list and one PMSource flag per settings group. A true flag means
        /// GetModuleSettings takes that group from the portal when merging. The constructor sets
        /// every flag to true.
        /// </summary>
        [Serializable]
        public sealed class NewsModuleSettings : SettingsController.NewsSettings, ICloneable
        {
            /// <summary>
            /// Memo of resolved category link targets, filled by GetWhereToOpen and kept for as
            /// long as this object lives.
            /// </summary>
            public List<WhereToOpenCache> WhereToOpenCache;
            /// <summary>The module's folder under the site root, where its controls and resources are.</summary>
            public string ControlsPath { get { return "DesktopModules/LanraVexNews/"; } }
            /// <summary>
            /// Memo for WhereToOpenTabId and WhereToOpenModuleId; null means the value has not yet
            /// been parsed from OpenInTab.
            /// </summary>
            private int? _whereToOpenTabId;
            private int? _whereToOpenModuleId;

            /// <summary>
            /// Neither constructor sets ModuleID, so a new instance has 0.
            /// CopyPortalSettingsToModuleSettings treats only -1, or a null object, as a new
            /// module.
            /// </summary>
            public int ModuleID { get; set; }
            public bool IsSocialInstance { get; set; }
            public bool UseGeneralSettingsAll { get; set; }
            /// <summary>
            /// Portal ids this module shares content with. GetModuleSettings empties the list when
            /// it holds only the module's own portal.
            /// </summary>
            public List<int> PortalSharingIdList { get; set; }

            public bool IsPortalSharing
            {
                // A module is sharing only when the list has at least one entry. After the
                // GetModuleSettings trim, [3] under portal 3 counts as not shared.
                get { return PortalSharingIdList.Count > 0; }
            }

            /// <summary>
            /// For each PMSource flag, true takes that group from NewsPortalSettings during the
            /// merge, and false keeps the module's stored values.
            /// </summary>
            public bool PerformanceSettingsPMSource { get; set; }
            public bool PermissionsPMSource { get; set; }
            public bool MainDisplayPMSource { get; set; }
            public bool CommentsPMSource { get; set; }
            public bool ArticlePMSource { get; set; }
            public bool ArticleImagePMSource { get; set; }
            public bool ImageInPostPMSource { get; set; }
            public bool LanraVexGalleryIntegrationPMSource { get; set; }
            public bool ThemePMSource { get; set; }
            public bool AdvancedArticlePMSource { get; set; }
            public bool PaidContetPMSource { get; set; }
            public bool RelatedArticlesPrintRSSPMSource { get; set; }
            public bool ContentFormatingPMSource { get; set; }
            public bool ImageUploadPMSource { get; set; }
            public bool ArticleRatingApprovePMSource { get; set; }
            public bool DNNSearchIntegrationPMSource { get; set; }
            public bool AuthorsProfilePMSource { get; set; }
            public bool ImportedRSSPMSource { get; set; }
            public bool SocialSharingPMSource { get; set; }
            public bool CustomFieldsPMSource { get; set; }
            public bool CanonicalURLPMSource { get; set; }
            public bool MetaAndStructuredDataPMSource { get; set; }

            /// <summary>
            /// Saves the nms argument, which need not be this instance.
            /// </summary>
            public void InsertUpdateNewsModuleSettings(SettingsController.NewsModuleSettings nms)
            {
                SettingsDB.InsertUpdateNewsModuleSettings(nms);
            }

            /// <summary>
            /// Shallow copy via MemberwiseClone: value properties are copied, while both lists,
            /// including the link memo list, are shared with the original.
            /// </summary>
            public SettingsController.NewsModuleSettings Clone()
            {
                return (SettingsController.NewsModuleSettings)MemberwiseClone();
            }

            /// <summary>
            /// Explicit ICloneable implementation that returns the typed clone.
            /// </summary>
            object ICloneable.Clone()
            {
                return Clone();
            }

            /// <summary>
            /// Both lists start empty and both link memos start unset. UseGeneralSettingsAll and
            /// every PMSource flag start true, so a module with no stored settings takes every
            /// group from the portal.
            /// </summary>
            public NewsModuleSettings()
            {
                this.WhereToOpenCache = new List<WhereToOpenCache>();
                _whereToOpenTabId = null;
                _whereToOpenModuleId = null;
                UseGeneralSettingsAll = true;
                PortalSharingIdList = new List<int>();
                PerformanceSettingsPMSource = true;
                PermissionsPMSource = true;
                MainDisplayPMSource = true;
                CommentsPMSource = true;
                ArticlePMSource = true;
                ArticleImagePMSource = true;
                ImageInPostPMSource = true;
                LanraVexGalleryIntegrationPMSource = true;
                ThemePMSource = true;
                AdvancedArticlePMSource = true;
                PaidContetPMSource = true;
                RelatedArticlesPrintRSSPMSource = true;
                ContentFormatingPMSource = true;
                ImageUploadPMSource = true;
                ArticleRatingApprovePMSource = true;
                DNNSearchIntegrationPMSource = true;
                AuthorsProfilePMSource = true;
                ImportedRSSPMSource = true;
                SocialSharingPMSource = true;
                CustomFieldsPMSource = true;
                CanonicalURLPMSource = true;
                MetaAndStructuredDataPMSource = true;
            }

            /// <summary>
            /// Resolves the tab and module that an article link for categoryId opens in. With
            /// ShowAllCategories true, it returns tabToOpenIn and moduleToOpenIn without any lookup
            /// or caching. Otherwise, the first answer for each category is memoized in
            /// WhereToOpenCache for the life of this object, including the fallback to the passed
            /// tab and module. Later calls for that category with other fallback values therefore
            /// still get the first result.
            /// </summary>
            public WhereToOpen GetWhereToOpen(int portalId, int categoryId, int tabToOpenIn, int moduleToOpenIn)
            {
                if (ShowAllCategories)
                {
                    WhereToOpen defaultWhereToOpen = new WhereToOpen();
                    defaultWhereToOpen.TabId = tabToOpenIn;
                    defaultWhereToOpen.ModuleId = moduleToOpenIn;
                    return defaultWhereToOpen;
                }

                //look into already resolved categories
                WhereToOpenCache cachedItem;
                lock (this.WhereToOpenCache)
                {
                    // The read is locked as well as the write, because another request may add to
                    // the list while this one enumerates it.
                    cachedItem = this.WhereToOpenCache.Where(c => c.CategoryID == categoryId).FirstOrDefault();
                }
                if (cachedItem != null)
                {
                    return cachedItem.WhereToOpen;
                }

                WhereToOpen whereToOpen;
                // ArticlePMSource true means filtering follows the portal, so the portal's
                // category link is used. False uses the link stored for this module.
                if (ArticlePMSource)
                {
                    whereToOpen = SettingsDB.GetPortalCategoryNewsLink(portalId, categoryId);
                }
                else
                {
                    whereToOpen = SettingsDB.GetModuleCategoryNewsLink(ModuleID, categoryId);
                }

                // A category with no stored link falls back to the caller's tab and module, and
                // that fallback is memoized like a real result.
                if (whereToOpen == null)
                {
                    WhereToOpen fallbackWhereToOpen = new WhereToOpen();
                    fallbackWhereToOpen.TabId = tabToOpenIn;
                    fallbackWhereToOpen.ModuleId = moduleToOpenIn;
                    whereToOpen = fallbackWhereToOpen;
                }

                WhereToOpenCache newItem = new WhereToOpenCache();
                newItem.CategoryID = categoryId;
                newItem.WhereToOpen = whereToOpen;
                // List<T> is not thread-safe. Concurrent requests on a shared cached instance can
                // reach this list at the same time, so access to it is locked.
                lock (this.WhereToOpenCache)
                {
                    this.WhereToOpenCache.Add(newItem);
                }

                return whereToOpen;
            }

            /// <summary>
            /// Builds a new CommonModuleParameters from the current flags on every read. For
            /// content type, ShowArticles and ShowOnlyEvents both true give AllContent,
            /// ShowArticles alone gives Articles, and any other combination, including both false,
            /// gives Events.
            /// </summary>
            public ListContent.CommonModuleParameters CommonModuleParameters
            {
                get
                {
                    ListContent.CommonModuleParameters parameters = new ListContent.CommonModuleParameters();
                    parameters.ModuleId = ModuleID;

                    if (ShowArticles && ShowOnlyEvents)
                    {
                        parameters.ContentFilterType = ListContent.ContentFilterType.AllContent;
                    }
                    else if (ShowArticles)
                    {
                        parameters.ContentFilterType = ListContent.ContentFilterType.Articles;
                    }
                    else
                    {
                        parameters.ContentFilterType = ListContent.ContentFilterType.Events;
                    }

                    // AutoAddChildCategories wins over ShowAllCategories, so with both true the
                    // filter is Cascade. Selection is used only when both are false.
                    if (AutoAddChildCategories)
                    {
                        parameters.CategoryFilterType = ListContent.CategoryFilterType.Cascade;
                    }
                    else if (ShowAllCategories)
                    {
                        parameters.CategoryFilterType = ListContent.CategoryFilterType.AllCategories;
                    }
                    else
                    {
                        parameters.CategoryFilterType = ListContent.CategoryFilterType.Selection;
                    }

                    parameters.FilterByEventsLimitByDays = PastEventsLimitDays;
                    parameters.DisplayAllAuthors = ShowAllAuthors;
                    parameters.FilterOnlyFeatured = FeaturedArticles;
                    parameters.IsSocialInstance = IsSocialInstance;
                    parameters.OrderBy = OrderPosts;
                    parameters.OrderByDirection = OrderPostsType;
                    parameters.OrderByCustomFieldID = OrderByCustomFieldID;
                    parameters.HideUnlocalizedItems = HideUnlocalizedItems;

                    if (FeaturedOnTop)
                    {
                        parameters.FirstOrderBy = "";
                    }

                    parameters.RestrictionByDateRange = RestrictionByDateRange;
                    // IsPortalSharing reflects the sharing list after the GetModuleSettings trim.
                    parameters.IsPortalSharing = IsPortalSharing;

                    return parameters;
                }
            }

            /// <summary>
            /// Parsed lazily from OpenInTab on the first read and then kept, with 0 when parsing
            /// fails. Later changes to OpenInTab are not seen until the setter stores a new value,
            /// and clones copy the stored value.
            /// </summary>
            public int WhereToOpenTabId
            {
                get
                {
                    if (_whereToOpenTabId.HasValue)
                    {
                        return _whereToOpenTabId.Value;
                    }

                    int tabId;
                    if (OpenInTab.Contains("") && int.TryParse(OpenInTab.Substring(0, OpenInTab.IndexOf("")), out tabId))
                    {
                        _whereToOpenTabId = tabId;
                    }
                    else
                    {
                        _whereToOpenTabId = 0;
                    }

                    return _whereToOpenTabId.Value;
                }
                set
                {
                    _whereToOpenTabId = value;
                }
            }

            /// <summary>
            /// Works like WhereToOpenTabId, but parses the part of OpenInTab after the split point
            /// instead of the part before it.
            /// </summary>
            public int WhereToOpenModuleId
            {
                get
                {
                    if (_whereToOpenModuleId.HasValue)
                    {
                        return _whereToOpenModuleId.Value;
                    }

                    int moduleId;
                    if (OpenInTab.Contains("") && int.TryParse(OpenInTab.Substring(OpenInTab.IndexOf("") + 1), out moduleId))
                    {
                        _whereToOpenModuleId = moduleId;
                    }
                    else
                    {
                        _whereToOpenModuleId = 0;
                    }

                    return _whereToOpenModuleId.Value;
                }
                set
                {
                    _whereToOpenModuleId = value;
                }
            }
        }

        /// <summary>
        /// Payment values with the same names and defaults as the payment properties of
        /// NewsPortalSettings, held as a separate object without the settings base class.
        /// </summary>
        public sealed class PaymentSettings
        {
            public PaymentSettings()
            {
                PaymentType = PaymentType.Offline;
                PayPalKey = string.Empty;
                PayPalSandBoxMode = true;
                StoreRegion = string.Empty;
                StoreCountry = string.Empty;
                PaymentCurrency = string.Empty;
                PaymentTaxType = PaymentTaxType.NoTax;
                HomeCountry = string.Empty;
                HomeState = string.Empty;
            }

            public int PortalID { get; set; }
            public bool PaymentEnabled { get; set; }
            public PaymentType PaymentType { get; set; }
            public string PayPalKey { get; set; }
            public bool PayPalSandBoxMode { get; set; }
            public string StoreRegion { get; set; }
            public string StoreCountry { get; set; }
            public string PaymentCurrency { get; set; }
            public PaymentTaxType PaymentTaxType { get; set; }
            public string HomeCountry { get; set; }
            public string HomeState { get; set; }
            public decimal TaxValue { get; set; }
        }

        /// <summary>
        /// Portal-wide settings: the shared NewsSettings values plus portal-only application keys,
        /// page title values, event e-mail subjects and templates, payment and tax values, and
        /// notification texts. PortalID starts at -1 until set. GetPortalSettings caches instances
        /// per portal, and they are passed into GetModuleSettings for the merge.
        /// </summary>
        [Serializable]
        public sealed class NewsPortalSettings : SettingsController.NewsSettings, ICloneable, Events.IEventPostEmailSettings, INotificationsEmailSettings, INotificationSettings
        {
            public int PortalID { get; set; }
            public bool IsSocialInstance { get; set; }
            public bool ArticleApproveConfirm { get; set; }
            public bool CommentApproveConfirm { get; set; }
            public bool ArticleAuthorCommentApproveConfirm { get; set; }
            public string TwitterConsumerKey { get; set; }
            public string TwitterConsumerSecret { get; set; }
            public string FacebookAppID { get; set; }
            public string FacebookAppSecret { get; set; }
            public string PageTitleTemplate { get; set; }
            public string TitleItemSeparator { get; set; }
            public bool MapsUserLocationRequest { get; set; }
            public int numOfArticleHistory { get; set; }
            public bool DaylightSavingTime { get; set; }
            public bool CustomRoles { get; set; }
            public string GoogleAPIKey { get; set; }
            public string EventPostWhereToOpen { get; set; }
            public bool CreatePostLogFile { get; set; }
            public string DefaultPostFromMail { get; set; }
            public string DefaultReplyTo { get; set; }
            public string DefaultPostFromName { get; set; }
            public string SubjectApprovalNeeded { get; set; }
            public string SubjectEventRegistration { get; set; }
            public string SubjectAwaitingApproval { get; set; }
            public string SubjectConfirm { get; set; }
            public string SubjectReject { get; set; }
            public string SubjectVerify { get; set; }
            public string SubjectPaymentRequest { get; set; }
            public string SubjectUnregisterNotification { get; set; }
            public string TemplateApprovalNeeded { get; set; }
            public string TemplateEventRegistration { get; set; }
            public string TemplateAwaitingApproval { get; set; }
            public string TemplateConfirm { get; set; }
            public string TemplateReject { get; set; }
            public string TemplateVerify { get; set; }
            public string TemplatePaymentRequest { get; set; }
            public string TemplateUnregisterNotification { get; set; }
            public bool IncludePageNumberInPageTitle { get; set; }
            public bool SendEventRegistrationInfoToArticleAuthor { get; set; }
            public string LinkedInClientID { get; set; }
            public string LinkedInClientSecret { get; set; }
            public string GoogleRecaptchaSiteKey { get; set; }
            public string GoogleRecaptchaSecretKey { get; set; }
            public bool EventRegistrationEnableCaptcha { get; set; }
            public bool DoubleOptInUserVerification { get; set; }
            public bool EventRegistrationTermsAndConditionsAgreement { get; set; }
            public bool EventRegistrationEmailUseAgreement { get; set; }
            public NotificationProvider NotificationProvider { get; set; }
            public string AddThisProfileId { get; set; }
            /// <summary>Text (HTML encoded) that marks a paid registration fee.</summary>
            public string PaymentDone { get; set; }
            /// <summary>How ExpireDateValueType adds ExpireDateValueToAdd to the publish date.</summary>
            public enum DiffDateTypes { Days = 0, Weeks = 1, Months = 2, Years = 3, StaticDate = 4 }
            public bool PaymentEnabled { get; set; }
            public PaymentType PaymentType { get; set; }
            public string PayPalKey { get; set; }
            public bool PayPalSandBoxMode { get; set; }
            public string StoreRegion { get; set; }
            public string StoreCountry { get; set; }
            public string PaymentCurrency { get; set; }
            public PaymentTaxType PaymentTaxType { get; set; }
            public string HomeCountry { get; set; }
            public string HomeState { get; set; }
            public decimal TaxValue { get; set; }
            public bool UseAdminNoSkinUrl { get; set; }
            public bool DisableApplicationCookies { get; set; }
            public bool DisableSocialMediaBoxSharingButtons { get; set; }
            public bool RedirectArticlesTo404 { get; set; }
            public bool RedirectArticlesToDNNErrorPage { get; set; }

            /// <summary>
            /// Reads a profile property. It returns an empty string when the user has no such
            /// property definition, the property's DefaultValue when the stored value is null, and
            /// the stored value otherwise. An empty stored value is returned as is, not replaced by
            /// the default.
            /// </summary>
            public string GetProfilePropertyValue(DotNetNuke.Entities.Users.UserInfo userInfo, string propertyName)
            {
                DotNetNuke.Entities.Profile.ProfilePropertyDefinition property = userInfo.Profile.GetProperty(propertyName);
                if (property == null)
                {
                    return string.Empty;
                }

                if (property.PropertyValue == null)
                {
                    return property.DefaultValue;
                }

                return property.PropertyValue;
            }

            /// <summary>
            /// Decides whether tax applies to an event payment. StandardTax always applies
            /// TaxValue. HomeStateOnly and TaxTables need a logged-in user; for anyone else, they
            /// leave taxInfo as constructed. NoTax also leaves it as constructed, and any other tax
            /// type marks the result invalid.
            /// </summary>
            public Events.TaxInfo GetPortalTaxInfo(DotNetNuke.Entities.Users.UserInfo userInfo, bool dnnVersionGreaterOrEqualThen733, bool loggedInUser)
            {
                Events.TaxInfo taxInfo = new Events.TaxInfo();

                switch (PaymentTaxType)
                {
                    case PaymentTaxType.StandardTax:
                        taxInfo.TaxExists = true;
                        taxInfo.TaxValue = TaxValue;
                        break;

                    // HomeStateOnly taxes only when both the user's country key and region key
                    // equal HomeCountry and HomeState. With home country A and state B, a user at
                    // A/B is taxed but a user at A/C is not. A location that cannot be determined
                    // marks the result invalid.
                    case PaymentTaxType.HomeStateOnly:
                        if (!loggedInUser)
                        {
                            break;
                        }

                        Events.UserLocationInfo homeLocation = GetUserLocationInfo(userInfo, dnnVersionGreaterOrEqualThen733);
                        if (homeLocation.Exists)
                        {
                            if (homeLocation.CountryKey == HomeCountry && homeLocation.RegionKey == HomeState)
                            {
                                taxInfo.TaxExists = true;
                                taxInfo.TaxValue = TaxValue;
                            }
                            break;
                        }

                        taxInfo.IsValid = false;
                        taxInfo.Message = "";
                        return taxInfo;

                    // TaxTables first looks up the rate for the user's country and region. If no
                    // rate exists and UserHasDefinedCountry is true, it retries with the store's
                    // country and region. When that also fails, or when UserHasDefinedCountry is
                    // false, the result is marked invalid.
                    case PaymentTaxType.TaxTables:
                        if (!loggedInUser)
                        {
                            break;
                        }

                        Events.UserLocationInfo userLocation = GetUserLocationInfo(userInfo, dnnVersionGreaterOrEqualThen733);
                        if (userLocation.Exists)
                        {
                            // GetPortalEventTax is keyed by portal, country key and region key, so
                            // a rate stored only for the country with another region does not
                            // match here.
                            Events.EventsDataDB.TaxTableValue taxTableValue = Events.EventsDataDB.GetPortalEventTax(PortalID, userLocation.CountryKey, userLocation.RegionKey);
                            if (taxTableValue.Exists)
                            {
                                taxInfo.TaxExists = true;
                                taxInfo.TaxValue = taxTableValue.Value;
                                break;
                            }

                            if (userLocation.UserHasDefinedCountry)
                            {
                                taxTableValue = Events.EventsDataDB.GetPortalEventTax(PortalID, userLocation.PortalStoreCountryKey, userLocation.PortalStoreRegionKey);
                                if (taxTableValue.Exists)
                                {
                                    taxInfo.TaxExists = true;
                                    taxInfo.TaxValue = taxTableValue.Value;
                                    break;
                                }

                                taxInfo.IsValid = false;
                                taxInfo.Message = "";
                                break;
                            }

                            taxInfo.IsValid = false;
                            taxInfo.Message = "";
                            break;
                        }

                        taxInfo.IsValid = false;
                        taxInfo.Message = "";
                        return taxInfo;

                    case PaymentTaxType.NoTax:
                        break;

                    default:
                        taxInfo.IsValid = false;
                        taxInfo.Message = "";
                        break;
                }

                return taxInfo;
            }

            /// <summary>
            /// Builds a location for tax decisions. The store country and region are resolved first
            /// by matching list entry values against StoreCountry and StoreRegion, with the region
            /// searched only within the store country's list. The user's location then comes from
            /// the profile. Whenever no user country is found, the store location is used with
            /// UserHasDefinedCountry set false, and without a store country Exists is set false.
            /// </summary>
            public Events.UserLocationInfo GetUserLocationInfo(DotNetNuke.Entities.Users.UserInfo userInfo, bool dnnVersionGreaterOrEqualThen733)
            {
                Events.UserLocationInfo location = new Events.UserLocationInfo();

                //portal store location
                if (!string.IsNullOrEmpty(StoreCountry))
                {
                    // Each call loads the list entries through a new ListController and filters
                    // them in memory with LINQ.
                    DotNetNuke.Common.Lists.ListEntryInfo storeCountry = new DotNetNuke.Common.Lists.ListController().GetListEntryInfoItems("").Where(c => c.Value == StoreCountry).FirstOrDefault();
                    if (storeCountry != null)
                    {
                        location.PortalStoreCountryKey = storeCountry.Value;
                        location.PortalStoreCountryName = storeCountry.Text;

                        if (!string.IsNullOrEmpty(StoreRegion))
                        {
                            DotNetNuke.Common.Lists.ListEntryInfo storeRegion = new DotNetNuke.Common.Lists.ListController().GetListEntryInfoItems("", "" + location.PortalStoreCountryKey).Where(c => c.Value == StoreRegion).FirstOrDefault();
                            if (storeRegion != null)
                            {
                                location.PortalStoreRegionKey = storeRegion.Value;
                                location.PortalStoreRegionName = storeRegion.Text;
                            }
                        }
                    }
                }

                // Anonymous users (UserID -1) never read the profile; they get the store location,
                // or no location.
                if (userInfo.UserID == -1)
                {
                    if (!string.IsNullOrEmpty(location.PortalStoreCountryKey))
                    {
                        location.CountryKey = location.PortalStoreCountryKey;
                        location.CountryName = location.PortalStoreCountryName;
                        location.RegionKey = location.PortalStoreRegionKey;
                        location.RegionName = location.PortalStoreRegionName;
                        location.UserHasDefinedCountry = false;
                    }
                    else
                    {
                        location.Exists = false;
                        location.UserHasDefinedCountry = false;
                    }
                }
                else if (dnnVersionGreaterOrEqualThen733)
                {
                    // With dnnVersionGreaterOrEqualThen733 true, the profile holds list entry ids.
                    // Each value is parsed as an int and resolved with GetListEntryInfo, and a
                    // non-numeric value or missing entry leaves the country unset.
                    int entryId;
                    DotNetNuke.Entities.Profile.ProfilePropertyDefinition property = userInfo.Profile.GetProperty("");
                    if (property != null && !string.IsNullOrEmpty(property.PropertyValue) && int.TryParse(property.PropertyValue, out entryId))
                    {
                        DotNetNuke.Common.Lists.ListEntryInfo countryEntry = new DotNetNuke.Common.Lists.ListController().GetListEntryInfo(entryId);
                        if (countryEntry != null)
                        {
                            location.CountryKey = countryEntry.Value;
                            location.CountryName = countryEntry.Text;
                        }
                    }

                    // A region is looked up only once a country was found, so a region without a
                    // country is ignored.
                    if (!string.IsNullOrEmpty(location.CountryKey))
                    {
                        property = userInfo.Profile.GetProperty("");
                        if (property != null && !string.IsNullOrEmpty(property.PropertyValue) && int.TryParse(property.PropertyValue, out entryId))
                        {
                            DotNetNuke.Common.Lists.ListEntryInfo regionEntry = new DotNetNuke.Common.Lists.ListController().GetListEntryInfo(entryId);
                            if (regionEntry != null)
                            {
                                location.RegionKey = regionEntry.Value;
                                location.RegionName = regionEntry.Text;
                            }
                        }
                    }
                    else if (!string.IsNullOrEmpty(location.PortalStoreCountryKey))
                    {
                        location.CountryKey = location.PortalStoreCountryKey;
                        location.CountryName = location.PortalStoreCountryName;
                        location.RegionKey = location.PortalStoreRegionKey;
                        location.RegionName = location.PortalStoreRegionName;
                        location.UserHasDefinedCountry = false;
                    }
                    else
                    {
                        location.Exists = false;
                        location.UserHasDefinedCountry = false;
                    }
                }
                else
                {
                    // Otherwise the profile holds display text that must exactly match a list
                    // entry's Text, so a differently spelled or cased country name finds no entry.
                    string userHomeCountry = GetProfilePropertyValue(userInfo, "");
                    string userHomeRegion = GetProfilePropertyValue(userInfo, "");

                    if (!string.IsNullOrEmpty(userHomeCountry))
                    {
                        DotNetNuke.Common.Lists.ListEntryInfo countryEntry = new DotNetNuke.Common.Lists.ListController().GetListEntryInfoItems("").Where(c => c.Text == userHomeCountry).FirstOrDefault();
                        if (countryEntry != null)
                        {
                            location.CountryKey = countryEntry.Value;
                            location.CountryName = countryEntry.Text;
                        }
                    }

                    if (!string.IsNullOrEmpty(location.CountryKey))
                    {
                        if (!string.IsNullOrEmpty(userHomeRegion))
                        {
                            // The region list is chosen by the user's country key, so a region
                            // name is found only within that country.
                            DotNetNuke.Common.Lists.ListEntryInfo regionEntry = new DotNetNuke.Common.Lists.ListController().GetListEntryInfoItems("", "" + location.CountryKey).Where(c => c.Text == userHomeRegion).FirstOrDefault();
                            if (regionEntry != null)
                            {
                                location.RegionKey = regionEntry.Value;
                                location.RegionName = regionEntry.Text;
                            }
                        }
                    }
                    else if (!string.IsNullOrEmpty(location.PortalStoreCountryKey))
                    {
                        location.CountryKey = location.PortalStoreCountryKey;
                        location.CountryName = location.PortalStoreCountryName;
                        location.RegionKey = location.PortalStoreRegionKey;
                        location.RegionName = location.PortalStoreRegionName;
                        location.UserHasDefinedCountry = false;
                    }
                    else
                    {
                        location.Exists = false;
                        location.UserHasDefinedCountry = false;
                    }
                }

                return location;
            }

            public string NotificationsLinkWhereToOpen { get; set; }
            public string NotificationSubjectNewArticle { get; set; }
            public string NotificationSubjectNewEvent { get; set; }
            public string NotificationSubjectEditArticle { get; set; }
            public string NotificationSubjectRequestForApproveArticle { get; set; }
            public string NotificationSubjectNewComment { get; set; }
            public string NotificationSubjectRequestForApproveComment { get; set; }
            public string NotificationTemplateNewArticle { get; set; }
            public string NotificationTemplateNewEvent { get; set; }
            public string NotificationTemplateEditArticle { get; set; }
            public string NotificationTemplateRequestForApproveArticle { get; set; }
            public string NotificationTemplateNewComment { get; set; }
            public string NotificationTemplateRequestForApproveComment { get; set; }
            public string NotificationDefaultFromMail { get; set; }
            public string NotificationDefaultReplyTo { get; set; }
            public string NotificationDefaultFromName { get; set; }

            /// <summary>
            /// Notification settings count as configured exactly when NotificationsLinkWhereToOpen
            /// is non-null and non-empty; the subject and template values are not checked.
            /// </summary>
            public bool NotificationSettingsExist()
            {
                return !string.IsNullOrEmpty(NotificationsLinkWhereToOpen);
            }

            /// <summary>
            /// Saves the nps argument, which need not be this instance, passing true where
            /// CreateNewsPortalSettings passes false.
            /// </summary>
            public void InsertUpdateNewsPortalSettings(SettingsController.NewsPortalSettings nps)
            {
                SettingsDB.InsertUpdateNewsPortalSettings(nps, true);
            }

            /// <summary>
            /// Shallow copy via MemberwiseClone; the clone shares any reference-typed values with
            /// the original.
            /// </summary>
            public SettingsController.NewsPortalSettings Clone()
            {
                return (SettingsController.NewsPortalSettings)MemberwiseClone();
            }

            object ICloneable.Clone()
            {
                return Clone();
            }

            /// <summary>
            /// Portal defaults on top of the NewsSettings ones: PortalID -1, 10 history entries,
            /// offline payment in sandbox mode, no tax with TaxValue 0, double opt-in verification
            /// on, and notifications through NotificationProvider.DnnApi.
            /// </summary>
            public NewsPortalSettings()
            {
                PortalID = -1;
                TwitterConsumerKey = string.Empty;
                TwitterConsumerSecret = string.Empty;
                FacebookAppID = string.Empty;
                FacebookAppSecret = string.Empty;
                PageTitleTemplate = "";
                TitleItemSeparator = "";
                numOfArticleHistory = 10;
                GoogleAPIKey = string.Empty;
                EventPostWhereToOpen = string.Empty;
                DefaultPostFromMail = string.Empty;
                DefaultReplyTo = string.Empty;
                DefaultPostFromName = string.Empty;
                SubjectApprovalNeeded = string.Empty;
                SubjectEventRegistration = string.Empty;
                SubjectAwaitingApproval = string.Empty;
                SubjectConfirm = string.Empty;
                SubjectReject = string.Empty;
                SubjectVerify = string.Empty;
                SubjectPaymentRequest = string.Empty;
                SubjectUnregisterNotification = string.Empty;
                TemplateApprovalNeeded = string.Empty;
                TemplateEventRegistration = string.Empty;
                TemplateAwaitingApproval = string.Empty;
                TemplateConfirm = string.Empty;
                TemplateReject = string.Empty;
                TemplateVerify = string.Empty;
                TemplatePaymentRequest = string.Empty;
                TemplateUnregisterNotification = string.Empty;
                LinkedInClientID = string.Empty;
                LinkedInClientSecret = string.Empty;
                GoogleRecaptchaSiteKey = string.Empty;
                GoogleRecaptchaSecretKey = string.Empty;
                EventRegistrationEnableCaptcha = false;
                AddThisProfileId = string.Empty;
                UseAdminNoSkinUrl = true;
                PaymentDone = "Paid";
                PaymentType = PaymentType.Offline;
                PayPalKey = string.Empty;
                PayPalSandBoxMode = true;
                StoreRegion = string.Empty;
                StoreCountry = string.Empty;
                PaymentCurrency = string.Empty;
                PaymentTaxType = PaymentTaxType.NoTax;
                HomeCountry = string.Empty;
                HomeState = string.Empty;
                TaxValue = 0;
                DoubleOptInUserVerification = true;
                NotificationProvider = NotificationProvider.DnnApi;
            }
        }

        /// <summary>
        /// Row shape pairing a portal with one article id from its article filter.
        /// </summary>
        public class PortalFilterByArticles
        {
            public int PortalID { get; set; }
            public int ArticleID { get; set; }
        }

        /// <summary>
        /// Row shape pairing a module with one article id from its article filter.
        /// </summary>
        public class ModuleFilterByArticles
        {
            public int ModuleID { get; set; }
            public int ArticleID { get; set; }
        }

        #endregion
	}
}
