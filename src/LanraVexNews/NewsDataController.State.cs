using System;

namespace EvriRen.Modules.LanraVexNews
{
    /// <summary>
    /// The event time offset and the fields behind the properties of Params_GetArticles; the
    /// portal, user, locale and daylight saving state is in NewsDataController.cs.
    /// </summary>
    public sealed partial class NewsDataController
    {
        /// <summary>
        /// The user's time offset in minutes for event start dates; no constructor sets one, so
        /// the portal's time zone is used (DateTimeHelper.CreateStartDate).
        /// </summary>
        private int? timeZoneOffset;

        /// <summary>
        /// The fields behind the properties of Params_GetArticles (NewsDataController.ListParameters.cs).
        /// </summary>
        public partial class Params_GetArticles
        {
            private bool _perm_ViewAllCategores;
            private bool _perm_EditAllCategores;
            private int _filterByAuthor;
            private int _filterByGroupID;
            private bool _filterByTags;
            private bool _filterByArticles;
            private int _filterByDNNUserID;
            private int _filterByDNNGroupID;
            private bool _editOnlyAsOwner;
            private bool _userCanApprove;
            private string _localeCode;
            private bool _isSocialInstance;
            private string _firstOrderBy;
            private bool _adminOrSuperUser;
            private int _categoryFilterType;
            private bool _permissionSettingsSource;
            private bool _fillterSettingsSource;
            private DateTime? _startDate;
            private EventsDateRangeType _eventsDateRangeType;
            private DateTime _fromDate;
            private DateTime _toDate;
            private int _outerModuleID;
            private bool _hideUnlocalizedItems;
            private string _newsFilterCategories;
            private string _newsFilterAuthors;
            private string _newsFilterGroups;
            private int? _filterByTagID;
            private bool _adminFuturePostsVisible;
            private bool _daylightSaving;
            private bool _useAndOperator;
            private GoogleMapsFilter _googleMapsFilter;
            private int? _fieldsTemplateID;
            private bool _searchOnlySelectedCFGroup;
            private string _cfGeneratedSQL;
            private string _simpleSearchFindCondition;
            private SearchNewsFields _searchNewsFields;
            private string _sysDatesWhereCondition;
            private int? _orderByID;
            private bool _filterByCustomFields;
            private bool _isPortalSharing;
            private bool _queryPermissionsPerArticles;
            private bool _queryModulePermissions;
        }
    }
}
