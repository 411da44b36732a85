using System;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;

namespace EvriRen.Modules.LanraVexNews.Categories
{

    /// <summary>
    /// Category Parameters Class
    /// </summary>
    public sealed class StoredProcedure_Parameters
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="StoredProcedure_Parameters"/> class.
        /// </summary>
        /// <param name="portalSettings"></param>
        /// <param name="userInfo"></param>
        public StoredProcedure_Parameters(PortalSettings portalSettings, UserInfo userInfo)
        {
            // Portal, user and admin status are fixed at construction from the settings and user
            // passed in; both must be non-null, and later changes to either object are not
            // reflected here.
            PortalID = portalSettings.PortalId;
            UserID = userInfo.UserID;
            // A superuser counts as admin on every portal, so the role check is only consulted
            // when IsSuperUser is false.
            AdminOrSuperUser = userInfo.IsSuperUser || userInfo.IsInRole(portalSettings.AdministratorRoleName);
            // Defaults to all events so that callers which never set a date range get unfiltered
            // event counts.
            EventsDateRangeType = EventsDateRangeType.AllEvents;
        }
        #endregion

        #region Private Properties

        /// <summary>
        /// Every other setting starts at the type default (0, false, null) until a caller assigns
        /// it.
        /// </summary>
        private int _portalID;
        private int _userID;
        private int _menuModuleID;
        private int _defaultTabID;
        private int _defaultModuleID;
        private bool _adminOrSuperUser;
        private bool _countItems;
        private bool _isSocialInstance;
        private int _filterByDNNUserID;
        private int _filterByDNNGroupID;
        private string _localeCode;
        private bool _ShowAllAuthors;
        private int _CategoryFilterType;
        private int _PermissionSettingsSource;
        private int _PermissionsModuleID;
        private bool _HideUnlocalizedItems;
        private bool _CountArticles;
        private bool _CountEvents;
        /// <summary>
        /// Null means the events count is not limited by days; zero is a distinct value from null.
        /// </summary>
        private int? _CountEventsLimitByDays;
        private bool _IsPortalSharing;
        private EventsDateRangeType _EventsDateRangeType;
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the portal ID.
        /// </summary>
        /// <value>An <see cref="Int32"/> representing the portal ID of the current portal.</value>
        public int PortalID
        {
            // Read-only outside the class; the value comes from the portal settings given to the
            // constructor.
            get { return _portalID; }
            private set { _portalID = value; }
        }

        /// <summary>
        /// Gets the current user ID.
        /// </summary>
        /// <value>An <see cref="Int32"/> representing the user ID of the current user.</value>
        public int UserID
        {
            get { return _userID; }
            private set { _userID = value; }
        }

        /// <summary>
        /// Gets or sets the menu module ID.
        /// </summary>
        public int MenuModuleID
        {
            get { return _menuModuleID; }
            set { _menuModuleID = value; }
        }

        /// <summary>
        /// Gets or sets the default tab ID.
        /// </summary>
        public int DefaultTabID
        {
            get { return _defaultTabID; }
            set { _defaultTabID = value; }
        }

        /// <summary>
        /// Gets or sets the default module ID.
        /// </summary>
        public int DefaultModuleID
        {
            get { return _defaultModuleID; }
            set { _defaultModuleID = value; }
        }

        /// <summary>
        /// Gets whether the current user belongs to the administrator role for the current portal, is a superuser, or neither.
        /// </summary>
        /// <value>True if user is super user or belongs to the current portal's administrator role, false otherwise.</value>
        public bool AdminOrSuperUser
        {
            // Computed once in the constructor, so a role change during the lifetime of this
            // object is not picked up.
            get { return _adminOrSuperUser; }
            private set { _adminOrSuperUser = value; }
        }

        /// <summary>
        /// Gets or sets whether to count items.
        /// </summary>
        public bool CountItems
        {
            get { return _countItems; }
            set { _countItems = value; }
        }

        /// <summary>
        /// Gets or sets whether this is a social instance.
        /// </summary>
        public bool IsSocialInstance
        {
            get { return _isSocialInstance; }
            set { _isSocialInstance = value; }
        }

        /// <summary>
        /// Gets the filter by DNN user ID.
        /// </summary>
        /// <value>An <see cref="int"/> representing the DNN user.</value>
        public int FilterByDNNUserID
        {
            get { return _filterByDNNUserID; }
            set { _filterByDNNUserID = value; }
        }

        /// <summary>
        /// Gets the filter by DNN group ID.
        /// </summary>
        /// <value>An <see cref="int"/> representing the DNN group.</value>
        public int FilterByDNNGroupID
        {
            get { return _filterByDNNGroupID; }
            set { _filterByDNNGroupID = value; }
        }

        /// <summary>
        /// Gets the filter by the locale code.
        /// </summary>
        /// <value>An a string representing the locale code.</value>
        public string LocaleCode
        {
            // Left null unless a caller sets it.
            get { return _localeCode; }
            set { _localeCode = value; }
        }

        /// <summary>
        /// Gets a setting whether to return articles for all authors.
        /// </summary>
        public bool ShowAllAuthors
        {
            get { return _ShowAllAuthors; }
            set { _ShowAllAuthors = value; }
        }

        /// <summary>
        /// Gets the category filter type
        /// </summary>
        public int CategoryFilterType
        {
            get { return _CategoryFilterType; }
            set { _CategoryFilterType = value; }
        }

        /// <summary>
        /// Gets the permission settings source
        /// </summary>
        public int PermissionSettingsSource
        {
            get { return _PermissionSettingsSource; }
            set { _PermissionSettingsSource = value; }
        }

        /// <summary>
        /// Gets the permissions module ID
        /// </summary>
        public int PermissionsModuleID
        {
            get { return _PermissionsModuleID; }
            set { _PermissionsModuleID = value; }
        }

        /// <summary>
        /// Gets whether to hide unlocalized items
        /// </summary>
        public bool HideUnlocalizedItems
        {
            get { return _HideUnlocalizedItems; }
            set { _HideUnlocalizedItems = value; }
        }

        /// <summary>
        /// Gets whether to return the count for articles
        /// </summary>
        public bool CountArticles
        {
            get { return _CountArticles; }
            set { _CountArticles = value; }
        }

        /// <summary>
        /// Gets whether to return the count for events
        /// </summary>
        public bool CountEvents
        {
            get { return _CountEvents; }
            set { _CountEvents = value; }
        }

        /// <summary>
        /// Gets the amount of days to limit the events count by
        /// </summary>
        public int? CountEventsLimitByDays
        {
            // Nullable so that "no limit" can be told apart from a limit of zero days.
            get { return _CountEventsLimitByDays; }
            set { _CountEventsLimitByDays = value; }
        }

        /// <summary>
        /// Gets whether the portal sharing is enabled
        /// </summary>
        public bool IsPortalSharing
        {
            get { return _IsPortalSharing; }
            set { _IsPortalSharing = value; }
        }

        /// <summary>
        /// Gets the event date range
        /// </summary>
        public EventsDateRangeType EventsDateRangeType
        {
            // Settable after construction, overriding the AllEvents default.
            get { return _EventsDateRangeType; }
            set { _EventsDateRangeType = value; }
        }
        #endregion

    }
}
