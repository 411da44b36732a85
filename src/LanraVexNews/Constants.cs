namespace EvriRen.Modules.LanraVexNews
{
    /// <summary>
    /// Names the module uses in more than one place: the article search procedure and its
    /// parameters (without the leading "@"), the HttpContext.Items keys DNN fills, request and
    /// link parameters, and folders under the portal home directory.
    /// </summary>
    public static class Constants
    {
        public const string SP_SelectAllArticles = "QuasaRia_SelectAllArticles";

        public const string portalId = "PortalID";
        public const string moduleId = "ModuleID";
        public const string userId = "UserID";
        public const string categoryId = "CategoryID";
        public const string OrderByColumnName = "OrderByColumnName";
        public const string OrderByDirection = "OrderByDirection";
        public const string OrderByCustomFieldID = "OrderByCustomFieldID";
        public const string ItemsFrom = "ItemsFrom";
        public const string ItemsTo = "ItemsTo";
        public const string EventsDateRangeType = "EventsDateRangeType";
        public const string FromDate = "FromDate";
        public const string ToDate = "ToDate";
        public const string OuterModuleID = "OuterModuleID";
        public const string Featured = "Featured";
        public const string ShowAllAuthors = "ShowAllAuthors";
        public const string FilterByAuthor = "FilterByAuthor";
        public const string FilterByGroupID = "FilterByGroupID";
        public const string FilterByTags = "FilterByTags";
        public const string FilterByArticles = "FilterByArticles";
        public const string FilterByDNNUserID = "FilterByDNNUserID";
        public const string FilterByDNNGroupID = "FilterByDNNGroupID";
        public const string EditOnlyAsOwner = "EditOnlyAsOwner";
        public const string UserCanApprove = "UserCanApprove";
        public const string FirstOrderBy = "FirstOrderBy";
        public const string Perm_ViewAllCategores = "Perm_ViewAllCategores";
        public const string Perm_EditAllCategores = "Perm_EditAllCategores";
        public const string AdminOrSuperUser = "AdminOrSuperUser";
        public const string CategoryFilterType = "CategoryFilterType";
        public const string PermissionSettingsSource = "PermissionSettingsSource";
        public const string FillterSettingsSource = "FillterSettingsSource";
        public const string HideUnlocalizedItems = "HideUnlocalizedItems";
        public const string NewsFilterCategories = "NewsFilterCategories";
        public const string NewsFilterAuthors = "NewsFilterAuthors";
        public const string NewsFilterGroups = "NewsFilterGroups";
        public const string FilterByTagID = "FilterByTagID";
        public const string FieldsTemplateID = "FieldsTemplateID";
        public const string SearchOnlySelectedCFGroup = "SearchOnlySelectedCFGroup";
        public const string CFGeneratedSQL = "CFGeneratedSQL";
        public const string SimpleSearchFindCondition = "SimpleSearchFindCondition";
        public const string SimpleSearchFindConditionInt = "SimpleSearchFindConditionInt";
        public const string SearchNewsFields = "SearchNewsFields";
        public const string SysDatesWhereCondition = "SysDatesWhereCondition";
        public const string IsPortalSharing = "IsPortalSharing";
        public const string CanEditAllContent = "CanEditAllContent";
        public const string QueryPermissionsPerArticles = "QueryPermissionsPerArticles";
        public const string QueryModulePermissions = "QueryModulePermissions";
        public const string ByLetter = "ByLetter";
        public const string Alphabet = "Alphabet";

        // The keys under which DNN keeps the current user and portal in HttpContext.Items, as the
        // handlers read them.
        public const string DnnUserContextItem = "UserInfo";
        public const string PortalSettingsContextitem = "PortalSettings";
        public const string ModuleIdSettingName = "moduleid";
        public const string NewsCategorySettingName = "cat";
        public const string NewsCategoryNameParameter = "CategoryName";

        // Folders of one article under the portal home directory, followed by the article id.
        public const string PhotoDir = "Articles/Image/";
        public const string ArticleFileDir = "Articles/Files/";
    }
}
