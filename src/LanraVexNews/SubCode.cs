/*
 * Defines the module's shared codes for settings, filters, events, payments and display modes. It
 * also holds interfaces for article links, paging, notification settings and repositories, and
 * string constants for CSS classes and a locale list. Most enum members carry explicit numbers, so
 * a number saved and read back maps to the same member only while those numbers stay unchanged.
 * Several enums declare alias names that share a number with another member. Two static classes
 * repeat enum codes as int or byte constants for parameters that take plain numbers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace EvriRen.Modules.LanraVexNews
{
  /// <summary>
  /// DefaultValueAttribute is only metadata for designers and serializers that read it.
  /// default(ApprovalAction) is still 0, which is UnApprove, not Approve.
  /// </summary>
  [DefaultValue(ApprovalAction.Approve)]
  public enum ApprovalAction
  {
    UnApprove = 0,
    Approve = 1
  }

  /// <summary>
  /// The attribute names Approved, but an uninitialized ApproveStatus holds 0, NotApproved.
  /// Rejected (2) is a third state, so a test for Approved alone treats both 0 and 2 the same way.
  /// </summary>
  [DefaultValue(ApproveStatus.Approved)]
  public enum ApproveStatus
  {
    NotApproved = 0,
    Approved = 1,
    Rejected = 2
  }

  /// <summary>
  /// This enum has no DefaultValue attribute, and None is 4 rather than 0, so an unset value reads
  /// as Text.
  /// </summary>
  public enum ArticleDetailType
  {
    Text = 0,
    Page = 1,
    File = 2,
    Link = 3,
    None = 4
  }

  /// <summary>
  /// Numbering starts at 1 and leaves gaps (11–14, 16–19, 24–199, 201–299). default(CFControlType),
  /// or a cast from an unlisted number, gives a value with no named member, and Enum.IsDefined
  /// returns false for it.
  /// </summary>
  [DefaultValue(CFControlType.Text)]
  public enum CFControlType
  {
    Text = 1,
    HTML = 2,
    Integer = 3,
    Decimal = 4,
    Money = 5,
    Email = 6,
    ColorPicker = 7,
    Password = 8,
    DateTimePicker = 9,
    Hyperlink = 10,
    CheckBox = 15,
    DropDownList = 20,
    RadioButtonList = 21,
    ListBox = 22,
    CheckBoxList = 23,
    /// <summary>
    /// This shares 200 with CFFieldType.UploadField, so a cast between the two enums keeps this
    /// member. Other numbers don't line up by name: 2 is HTML here but CheckBox in CFFieldType.
    /// </summary>
    UploadField = 200,
    NewsCategories = 300,
    NewsAuthorsGroups = 301,
    NewsDate = 302,
    SearchField = 303,
    SortField = 304,
    /// <summary>
    /// A from-to filter on a number field (its filter rows are stored as 'ValRangeInteger').
    /// </summary>
    ValueRange = 305
  }

  [DefaultValue(CFFieldType.TextBox)]
  public enum CFFieldType
  {
    TextBox = 1,
    CheckBox = 2,
    MultiControl = 3,
    SearchFields = 4,
    CommonPortalItems = 100,
    UploadField = 200
  }

  [DefaultValue(CFFilterOperators.EqualTo)]
  public enum CFFilterOperators
  {
    EqualTo = 0,
    GreaterThan = 1,
    LessThan = 2,
    GreaterThanOrEqualTo = 3,
    LessThanOrEqualTo = 4,
    NotEqualTo = 5
  }

  [DefaultValue(CFTemplateType.All)]
  public enum CFTemplateType
  {
    All = 0,
    OnlySearchable = 1,
    AddEditMode = 2,
    OnlyNewsFilter = 3
  }

  [DefaultValue(CFUserSelectionType.UserCanEnableAddingDataToCF)]
  public enum CFUserSelectionType
  {
    UserCanEnableAddingDataToCF = 0,
    UserCanDisableAddingDataToCF = 1,
    UserCanNotDisableAddingDataToCF = 2
  }

  [DefaultValue(CalendarDisplayDataType.AllContent)]
  public enum CalendarDisplayDataType
  {
    AllContent = 0,
    Articles = 1,
    Events = 2
  }

  [DefaultValue(CalendarEventsWhereType.ByStartDate)]
  public enum CalendarEventsWhereType
  {
    ByStartDate = 0,
    ByPublishDate = 1,
    ByStartDateOrPublishDate = 2
  }

  /// <summary>
  /// Six alias names sit on three numbers. Comparisons and casts treat an alias as the same value,
  /// so a switch cannot list ShowAll and IgnoreCategory as separate cases; duplicate case labels do
  /// not compile.
  /// </summary>
  [DefaultValue(CategoryFilterType.ShowAllCategories)]
  public enum CategoryFilterType
  {
    ShowAllCategories = 0,
    Selection = 1,
    AutoSubCategoriesSelection = 2,
    // The same codes under the names the list queries use (ListContent.CategoryFilterType has
    // the same numbers); 1, the module's own categories, is the procedures' default.
    ShowAll = ShowAllCategories,
    /// <summary>
    /// ModuleCategories, NoneCascade and FilterByModuleSettings all equal Selection (1).
    /// Enum.ToString or Enum.GetName on 1 returns one of these names with no guarantee which, so
    /// text output should not rely on an alias.
    /// </summary>
    ModuleCategories = Selection,
    NoneCascade = Selection,
    Cascade = AutoSubCategoriesSelection,
    // Related articles: no category filter, the module's categories, the article's categories.
    IgnoreCategory = ShowAllCategories,
    FilterByModuleSettings = Selection,
    FilterByArticlesCategories = AutoSubCategoriesSelection
  }

  /// <summary>
  /// The category filter codes as plain numbers, for the int parameters that take them.
  /// </summary>
  public static class CategoryFilter
  {
    /// <summary>
    /// These are compile-time constants taken from the enum: 0, 1 and 2. Callers built against them
    /// embed the numbers and pick up an enum change only when recompiled.
    /// </summary>
    public const int DisplayAllCategories = (int)CategoryFilterType.ShowAllCategories;
    public const int ThisCategoryOnly = (int)CategoryFilterType.Selection;
    public const int SelectedCategoryOnly = (int)CategoryFilterType.AutoSubCategoriesSelection;
  }

  /// <summary>
  /// Where the permissions of a query come from (settings values 0, 1 and 2).
  /// </summary>
  public static class ArticlePermissionsSource
  {
    /// <summary>
    /// These byte codes match SatellitePermissionsSource (None 0, Portal 1, Module 2). Changing one
    /// set without the other makes the same stored number name different sources.
    /// </summary>
    public const byte None = 0;
    public const byte Portal = 1;
    public const byte Module = 2;
  }

  [DefaultValue(CropResizeMode.Left)]
  public enum CropResizeMode
  {
    Left = 0,
    Center = 1
  }

  [DefaultValue(DateRangeType.Day)]
  public enum DateRangeType
  {
    Day = 0,
    Month = 1,
    Year = 2
  }

  /// <summary>
  /// With no DefaultValue and Publish at 0, an unset value means Publish rather than Draft.
  /// </summary>
  public enum DirectPublishState
  {
    Publish = 0,
    Draft = 1
  }

  [DefaultValue(DisplayListType.AllContent)]
  public enum DisplayListType
  {
    AllContent = 0,
    Articles = 1,
    Events = 2,
    ArticlesAndEventsWithoutRecurring = 3
  }

  [DefaultValue(DocumentType.Excel)]
  public enum DocumentType
  {
    Excel = 0,
    Word = 1,
    HTML = 2
  }

  [DefaultValue(EventRecurringType.Daily)]
  public enum EventRecurringType
  {
    Daily = 0,
    Weekly = 1,
    Monthly = 2,
    Yearly = 3
  }

  [DefaultValue(EventRegistrationSignUp.ClassicEmailMix)]
  public enum EventRegistrationSignUp
  {
    ClassicEmailMix = 0,
    SocialMustBeLogedIn = 1
  }

  [DefaultValue(EventSignUpUserStatus.Yes)]
  public enum EventSignUpUserStatus
  {
    No = 0,
    Yes = 1,
    Maybe = 2
  }

  [DefaultValue(EventsAddEditFormDefault.UserCanEnableAddingArticleAsEvent)]
  public enum EventsAddEditFormDefault
  {
    UserCanEnableAddingArticleAsEvent = 0,
    UserCanDisableAddingArticleAsEvent = 1,
    UserCanNotDisableAddingArticleAsEvent = 2
  }

  public enum EventsDateRangeType
  {
    AllEvents = 0,
    FromToDateTime = 1,
    FromDateTime = 2,
    OnlyPastEvents = 3,
    CurrentAndUpcoming = 4
  }

  /// <summary>
  /// The numbers differ from EventsDateRangeType: CurrentAndUpcoming is 3 here but 4 there. A value
  /// cast from one enum to the other lands on a different member.
  /// </summary>
  public enum EventsFilterType
  {
    ShowAll = 0,
    /// <summary>
    /// This alias equals ShowAll (0), so ToString on 0 may return either name.
    /// </summary>
    AllEvents = ShowAll,
    ShowOnlyPastEvents = 1,
    LimitToNumberOfDaysInPast = 2,
    CurrentAndUpcoming = 3
  }

  /// <summary>
  /// The numbers match CategoryFilterType's related-article aliases: 0 IgnoreCategory, 1
  /// FilterByModuleSettings, 2 FilterByArticlesCategories. A cast between the two enums keeps the
  /// meaning.
  /// </summary>
  [DefaultValue(FilterRelatedArticlesBy.ModuleFilterCategories)]
  public enum FilterRelatedArticlesBy
  {
    AllCategories = 0,
    ModuleFilterCategories = 1,
    ArticleCategories = 2
  }

  [DefaultValue(GalleryLightboxType.SocialMediaBoxLite)]
  public enum GalleryLightboxType
  {
    /// <summary>
    /// Obsolete with error set to true turns any source reference to this member into a compile
    /// error. The number 0 stays reserved: a stored 0 still casts to this enum, while the recorded
    /// default is SocialMediaBoxLite (1).
    /// </summary>
    [Obsolete("Not in use anymore", true)]
    PrettyPhoto = 0,
    SocialMediaBoxLite = 1,
    SocialMediaBox = 2,
    None = 3,
    OpenDetailsInGravityGallery = 4,
    SocialMediaBoxPlus = 5
  }

  [DefaultValue(GoogleMapsFilter.None)]
  public enum GoogleMapsFilter
  {
    None = 0,
    AllMaps = 1,
    MapsWithPointData = 2
  }

  public interface IArticleLink
  {
    int ArticleId { get; set; }
    int PortalId { get; set; }
    /// <summary>
    /// This is the only nullable id in the contract, so readers must handle null here. ArticleId,
    /// PortalId, LinkTabId and LinkModuleId always hold a number.
    /// </summary>
    int? RecurringId { get; set; }
    string Title { get; set; }
    string TitleLink { get; set; }
    /// <summary>
    /// DetailType is a string, not an ArticleDetailType, so the caller must do any comparison
    /// against or parsing into that enum.
    /// </summary>
    string DetailType { get; set; }
    string DetailTypeData { get; set; }
    int LinkTabId { get; set; }
    int LinkModuleId { get; set; }
  }

  public interface IListContentPaging
  {
    int NumberOfPosts { get; set; }
    int StaringArticle { get; set; }
    bool OpenFirstArticle { get; set; }
    int TotalNumberOfPosts { get; set; }
  }

  public interface INotificationSettings
  {
    bool ArticleApproveConfirm { get; set; }
    bool CommentApproveConfirm { get; set; }
    bool ArticleAuthorCommentApproveConfirm { get; set; }
    bool SendEventRegistrationInfoToArticleAuthor { get; set; }
    NotificationProvider NotificationProvider { get; set; }
  }

  public interface INotificationsEmailSettings
  {
    string NotificationsLinkWhereToOpen { get; set; }
    string NotificationSubjectNewArticle { get; set; }
    string NotificationSubjectNewEvent { get; set; }
    string NotificationSubjectEditArticle { get; set; }
    string NotificationSubjectRequestForApproveArticle { get; set; }
    string NotificationSubjectNewComment { get; set; }
    string NotificationSubjectRequestForApproveComment { get; set; }
    string NotificationTemplateNewArticle { get; set; }
    string NotificationTemplateNewEvent { get; set; }
    string NotificationTemplateEditArticle { get; set; }
    string NotificationTemplateRequestForApproveArticle { get; set; }
    string NotificationTemplateNewComment { get; set; }
    string NotificationTemplateRequestForApproveComment { get; set; }
    string NotificationDefaultFromMail { get; set; }
    string NotificationDefaultReplyTo { get; set; }
    string NotificationDefaultFromName { get; set; }
    bool NotificationSettingsExist();
  }

  public interface ITokenContentLimit
  {
    int SummaryLimit { get; set; }
  }

  public enum LightboxResizeMethods
  {
    Crop = 0,
    Proportional = 1
  }

  /// <summary>
  /// Member names match the HTML target keywords, so ToString() gives a ready attribute value, for
  /// example "_blank" for 1.
  /// </summary>
  [DefaultValue(LinkTarget._self)]
  public enum LinkTarget
  {
    _self = 0,
    _blank = 1,
    _parent = 2,
    _top = 3
  }

  [DefaultValue(LinkType.CustomLink)]
  public enum LinkType
  {
    CustomLink = 0,
    Page = 1,
    NewsArticle = 2,
    ExistingLink = 3
  }

  [DefaultValue(MainNewsPaginationType.NormalPagination)]
  public enum MainNewsPaginationType
  {
    NormalPagination = 0,
    InfiniteOnButtonClick = 1,
    InfiniteOnButtonClickAndScroll = 2
  }

  [DefaultValue(NewsControlType.View)]
  public enum NewsControlType
  {
    View = 0,
    Catalog = 1,
    ContentBlocks = 2,
    LatestArticles = 3,
    CalendarTooltip = 4,
    MyEvents = 5,
    /// <summary>The news view, which shows the article details.</summary>
    ArticleDetails = View
  }

  [DefaultValue(NewsViewMode.List)]
  public enum NewsViewMode
  {
    List = 0,
    Detail = 1
  }

  /// <summary>
  /// Both (2) is its own code, not a bit combination of 0 and 1, so a check for one provider must
  /// also accept Both.
  /// </summary>
  public enum NotificationProvider
  {
    DnnApi = 0,
    Smtp = 1,
    Both = 2
  }

  [DefaultValue(PaymentByType.FixedPrice)]
  public enum PaymentByType
  {
    FixedPrice = 0,
    ByAttendees = 1,
    ByDateRestriction = 2
  }

  [DefaultValue(PaymentTaxType.NoTax)]
  public enum PaymentTaxType
  {
    NoTax = 0,
    StandardTax = 1,
    HomeStateOnly = 2,
    TaxTables = 3
  }

  [DefaultValue(PaymentType.Offline)]
  public enum PaymentType
  {
    Offline = 0,
    PayPal = 1
  }

  /// <summary>
  /// Crop and Proportional swap numbers here compared with LightboxResizeMethods (Crop 0,
  /// Proportional 1). Casting one enum to the other turns Crop into Proportional.
  /// </summary>
  public enum ResizeMethod
  {
    Proportional = 0,
    Crop = 1,
    ProportionalFixedWidth = 2
  }

  public enum SatellitePermissionsSource
  {
    None = 0,
    Portal = 1,
    Module = 2
  }

  [DefaultValue(SearchBarOrientation.Vertical)]
  public enum SearchBarOrientation
  {
    Vertical = 0,
    Horizontal = 1
  }

  /// <summary>
  /// Numbering starts at 1 with no DefaultValue, so default(SearchNewsFields) is 0 and names no
  /// member. The values are plain codes, not flags: 4 is not a combination of 1, 2 and 3.
  /// </summary>
  public enum SearchNewsFields
  {
    TitleSubtitle = 1,
    Article = 2,
    TitleSubtitleArticle = 3,
    TitleSubtitleArticleDocumentsLinks = 4
  }

  public enum SearchType
  {
    Simple = 0,
    Advanced = 1,
    ByLetter = 2
  }

  /// <summary>
  /// A check such as value &gt;= 0 excludes None (-1). Journal and GroupActivity are the same
  /// stored 2.
  /// </summary>
  [DefaultValue(SocialNetworkType.Facebook)]
  public enum SocialNetworkType
  {
    Facebook = 0,
    Twitter = 1,
    GroupActivity = 2,
    UserActivity = 3,
    LinkedIn = 4,
    /// <summary>A link that is posted to no network.</summary>
    None = -1,
    /// <summary>A journal post; its group (or none, for the author's own feed) picks group or user activity.</summary>
    Journal = GroupActivity
  }

  /// <summary>
  /// DefaultValue names PublishDate (2), but default(SystemOrderBy) is DateAdded (0). Random (10)
  /// is an ordering code like the others.
  /// </summary>
  [DefaultValue(SystemOrderBy.PublishDate)]
  public enum SystemOrderBy
  {
    DateAdded = 0,
    LastModified = 1,
    PublishDate = 2,
    ExpireDate = 3,
    NumberOfViews = 4,
    RatingValue = 5,
    Title = 6,
    EventStartDate = 7,
    CommentedDate = 8,
    NumberOfComments = 9,
    Random = 10
  }

  [DefaultValue(TextEditorType.DefaultDNNHTMLEditor)]
  public enum TextEditorType
  {
    DefaultDNNHTMLEditor = 0,
    MultilineTextBox = 1
  }

  [DefaultValue(Visibility.Always)]
  public enum Visibility
  {
    Always = 0,
    InListMode = 1,
    InDetailsMode = 2
  }

  /// <summary>
  /// This uses the same numbers 1 to 3 as SearchNewsFields. Since 0 has no member, the DefaultValue
  /// attribute is the only named default.
  /// </summary>
  [DefaultValue(WhatToSearch.TitleAndSubTitle)]
  public enum WhatToSearch
  {
    TitleAndSubTitle = 1,
    Article = 2,
    TitleAndSubTitleAndArticle = 3
  }

  /// <summary>
  /// Enum.Parse matches these names exactly and is case-sensitive unless ignoreCase is passed. A
  /// text status must spell the underscore, as in "Canceled_Reversal".
  /// </summary>
  public enum payment_status
  {
    Canceled_Reversal = 0,
    Completed = 1,
    Created = 2,
    Denied = 3,
    Expired = 4,
    Failed = 5,
    Pending = 6,
    Refunded = 7,
    Reversed = 8,
    Processed = 9,
    Voided = 10,
    Canceled = 11
  }
}

namespace EvriRen.Modules.LanraVexNews.Authors
{
  [DefaultValue(ArticleProfileImageType.ArticleDetail)]
  public enum ArticleProfileImageType
  {
    ArticleDetail = 0,
    ArticleList = 1
  }
}

namespace EvriRen.Modules.LanraVexNews.BannersModuleIntegration
{
  /// <summary>
  /// Numbering starts at 1, so default(BannerType) is 0 and matches no member.
  /// </summary>
  public enum BannerType
  {
    Banner = 1,
    MicroButton = 2,
    Button = 3,
    Block = 4,
    Skyscraper = 5,
    Text = 6,
    Script = 7
  }
}

namespace EvriRen.Modules.LanraVexNews.Calendar
{
  public interface ICalendarRepository
  {
    CalendarSettings Get(int id);
    void CreateOrUpdate(CalendarSettings calendarSettings);
  }
}

namespace EvriRen.Modules.LanraVexNews.Categories
{
  /// <summary>
  /// The List&lt;int&gt; overloads cover several portals in one call. The longer overloads add
  /// filterModuleId and categoriesCascade, and every overload takes one localeCode and returns
  /// IList&lt;Category&gt;.
  /// </summary>
  public interface ICategoriesRepository
  {
    IList<Category> GetCategories(int portalId, string localeCode);
    IList<Category> GetCategories(int portalId, string localeCode, int filterModuleId, bool categoriesCascade);
    IList<Category> GetCategories(List<int> portalIds, string localeCode);
    IList<Category> GetCategories(List<int> portalIds, string localeCode, int filterModuleId, bool categoriesCascade);
  }
}

namespace EvriRen.Modules.LanraVexNews.Comments
{
  public interface ICommentsPage
  {
    /// <summary>
    /// AllCount is set separately, so nothing ties it to RecentCommentList.Count; a list holding
    /// one page can be shorter than AllCount.
    /// </summary>
    int AllCount { get; set; }
    List<RecentComment> RecentCommentList { get; set; }
  }
}

namespace EvriRen.Modules.LanraVexNews.Common.Settings
{
  public enum TreeViewDDLSelect
  {
    None = 0,
    NewsModule = 1,
    CustomFieldGroup = 2,
    SimpleForumModule = 3
  }
}

namespace EvriRen.Modules.LanraVexNews.CustomFields
{
  public enum CustomFieldsAdminPageType
  {
    Add = 0,
    Edit = 1,
    Group = 2,
    Currency = 3,
    ImportExport = 4
  }

  [DefaultValue(MultiElementSearchViewType.Default)]
  public enum MultiElementSearchViewType
  {
    Default = 0,
    Dropdown = 1,
    MultiselectDropdown = 2
  }
}

namespace EvriRen.Modules.LanraVexNews.Defaults
{
  public static class CssClasses
  {
    /// <summary>
    /// Each value is two class names separated by a space: the shared infoMessages class and a
    /// severity class. It is written as a single class attribute value.
    /// </summary>
    public const string InfoBox_Warning = "infoMessages warning";
    public const string InfoBox_Success = "infoMessages success";
    public const string InfoBox_Error = "infoMessages error";
    public const string InfoBox_Info = "infoMessages info";
    /// <summary>
    /// The leading space lets this be appended straight after an existing class list. The caller
    /// adds whatever completes the class name.
    /// </summary>
    public const string CategoryColorPrefix = " EDNcategorycolor-";
  }

  public static class ServicesIntegration
  {
    public const string AdthisProfileId = "YOUR_ADDTHIS_PROFILE_ID";
    /// <summary>
    /// Every code is followed by a comma, including the last. Searching for code + "," therefore
    /// matches whole entries only, and a plain Split(',') yields one trailing empty string.
    /// </summary>
    public const string FacebookSupportedLocales = "af_ZA,ar_AR,az_AZ,be_BY,bg_BG,bn_IN,bs_BA,ca_ES,cs_CZ,cy_GB,da_DK,de_DE,el_GR,en_GB,en_PI,en_UD,en_US,eo_EO,es_ES,es_LA,et_EE,eu_ES,fa_IR,fb_LT,fi_FI,fo_FO,fr_CA,fr_FR,fy_NL,ga_IE,gl_ES,he_IL,hi_IN,hr_HR,hu_HU,hy_AM,id_ID,is_IS,it_IT,ja_JP,ka_GE,km_KH,ko_KR,ku_TR,la_VA,lt_LT,lv_LV,mk_MK,ml_IN,ms_MY,nb_NO,ne_NP,nl_NL,nn_NO,pa_IN,pl_PL,ps_AF,pt_BR,pt_PT,ro_RO,ru_RU,sk_SK,sl_SI,sq_AL,sr_RS,sv_SE,sw_KE,ta_IN,te_IN,th_TH,tl_PH,tr_TR,uk_UA,vi_VN,zh_CN,zh_HK,zh_TW,";
  }
}
