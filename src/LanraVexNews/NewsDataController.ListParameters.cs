/*
 * Parameter objects that carry filter, permission, locale, date and ordering values into the
 * controller's article, event, search, menu-category and tag-cloud queries. Params_GetArticles is
 * the root of a chain: event, all-content and search parameter types derive from it, and each of
 * their constructors passes the portal settings and user straight to the base.
 * Params_MenuCategories and Params_TagCloud stand alone and are filled in differently. The
 * menu-category object needs the caller to set every identity value. The tag-cloud object takes
 * portal, user and admin status from its constructor arguments.
 */
using System;
using System.Data.SqlClient;

using DotNetNuke;
using DotNetNuke.Common;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Framework.Providers;
using DotNetNuke.Security.Permissions;
using DotNetNuke.Services.Log.EventLog;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Framework;
using DotNetNuke.Services.FileSystem;


namespace EvriRen.Modules.LanraVexNews
{
    public sealed partial class NewsDataController
    {
        public partial class Params_GetArticles
        {
            public int FilterByAuthor { get { return _filterByAuthor; } set { _filterByAuthor = value; } }
            public int FilterByGroupID { get { return _filterByGroupID; } set { _filterByGroupID = value; } }
            public bool FilterByTags { get { return _filterByTags; } set { _filterByTags = value; } }

            public bool FilterByArticles { get { return _filterByArticles; } set { _filterByArticles = value; } }
            
            public int FilterByDNNUserID { get { return _filterByDNNUserID; } set { _filterByDNNUserID = value; } }
            public int FilterByDNNGroupID { get { return _filterByDNNGroupID; } set { _filterByDNNGroupID = value; } }
            public bool EditOnlyAsOwner { get { return _editOnlyAsOwner; } set { _editOnlyAsOwner = value; } }
            public bool UserCanApprove { get { return _userCanApprove; } set { _userCanApprove = value; } }

            public string LocaleCode { get { return _localeCode; } set { _localeCode = value; } }
            public bool IsSocialInstance { get { return _isSocialInstance; } set { _isSocialInstance = value; } }

            public string FirstOrderBy { get { return _firstOrderBy; } set { _firstOrderBy = value; } }

            public bool Perm_ViewAllCategores { get { return _perm_ViewAllCategores; } set { _perm_ViewAllCategores = value; } }

            public bool Perm_EditAllCategores { get { return _perm_EditAllCategores; } set { _perm_EditAllCategores = value; } }

            /// <summary>
            /// The setter is private, so only code inside Params_GetArticles can set this flag.
            /// Callers cannot mark themselves as admin after construction.
            /// </summary>
            public bool AdminOrSuperUser { get { return _adminOrSuperUser; } private set { _adminOrSuperUser = value; } }

            public int CategoryFilterType { get { return _categoryFilterType; } set { _categoryFilterType = value; } }

            /// <summary>
            /// These two are bools here, but PermissionSettingsSource is an int in
            /// Params_MenuCategories and a byte in Params_TagCloud. Values copied between these
            /// classes need converting.
            /// </summary>
            public bool PermissionSettingsSource { get { return _permissionSettingsSource; } set { _permissionSettingsSource = value; } }

            public bool FillterSettingsSource { get { return _fillterSettingsSource; } set { _fillterSettingsSource = value; } }

            public DateTime? StartDate { get { return _startDate; } set { _startDate = value; } }

            /// <summary>
            /// The range type is stored next to FromDate and ToDate. This class does not check that
            /// FromDate falls before ToDate.
            /// </summary>
            public EventsDateRangeType EventsDateRangeType { get { return _eventsDateRangeType; } set { _eventsDateRangeType = value; } }
            public DateTime FromDate { get { return _fromDate; } set { _fromDate = value; } }
            public DateTime ToDate { get { return _toDate; } set { _toDate = value; } }

            public int OuterModuleID { get { return _outerModuleID; } set { _outerModuleID = value; } }

            public bool HideUnlocalizedItems { get { return _hideUnlocalizedItems; } set { _hideUnlocalizedItems = value; } }

            public string NewsFilterCategories { get { return _newsFilterCategories; } set { _newsFilterCategories = value; } }
            public string NewsFilterAuthors { get { return _newsFilterAuthors; } set { _newsFilterAuthors = value; } }
            public string NewsFilterGroups { get { return _newsFilterGroups; } set { _newsFilterGroups = value; } }


            public int? FilterByTagID { get { return _filterByTagID; } set { _filterByTagID = value; } }

            public bool AdminFuturePostsVisible { get { return _adminFuturePostsVisible; } set { _adminFuturePostsVisible = value; } }
           
            public bool DaylightSavingTime { get { return _daylightSaving; } set { _daylightSaving = value; } }

            public bool UseAndOperator { get { return _useAndOperator; } set { _useAndOperator = value; } }

            public GoogleMapsFilter GoogleMapsFilter { get { return _googleMapsFilter; } set { _googleMapsFilter = value; } }

            public int? FieldsTemplateID { get { return _fieldsTemplateID; } set { _fieldsTemplateID = value; } }

            public bool SearchOnlySelectedCFGroup { get { return _searchOnlySelectedCFGroup; } set { _searchOnlySelectedCFGroup = value; } }

            /// <summary>
            /// This and the next strings are returned exactly as they were assigned. This class
            /// builds, checks and escapes nothing in them.
            /// </summary>
            public string CFGeneratedSQL { get { return _cfGeneratedSQL; } set { _cfGeneratedSQL = value; } }

            public string SimpleSearchFindCondition { get { return _simpleSearchFindCondition; } set { _simpleSearchFindCondition = value; } }

            public SearchNewsFields SearchNewsFields { get { return _searchNewsFields; } set { _searchNewsFields = value; } }

            public string SysDatesWhereCondition { get { return _sysDatesWhereCondition; } set { _sysDatesWhereCondition = value; } }

            public int? OrderByID { get { return _orderByID; } set { _orderByID = value; } }



            public bool FilterByCustomFields { get { return _filterByCustomFields; } set { _filterByCustomFields = value; } }

            public bool IsPortalSharing { get { return _isPortalSharing; } set { _isPortalSharing = value; } }

            /// <summary>
            /// This is derived on every read, so it always reflects the current flag values and
            /// never needs to be kept in step. Example: a non-admin with Perm_EditAllCategores true
            /// and EditOnlyAsOwner true gets false. The same user with EditOnlyAsOwner false gets
            /// true. An admin gets true whatever the other two flags hold.
            /// </summary>
            public bool CanEditAllContent
            {
                get
                {
                    return AdminOrSuperUser || (Perm_EditAllCategores && !EditOnlyAsOwner);
                }
            }

            public bool QueryPermissionsPerArticles { get { return _queryPermissionsPerArticles; } set { _queryPermissionsPerArticles = value; } }
            public bool QueryModulePermissions { get { return _queryModulePermissions; } set { _queryModulePermissions = value; } }
        }

        /// <summary>
        /// Inherits every article filter and adds event-only options. The constructor does nothing
        /// beyond handing portalSettings and userInfo to the base constructor.
        /// </summary>
        public class Params_GetEvents : Params_GetArticles
        {
            public Params_GetEvents(
                PortalSettings portalSettings,
                UserInfo userInfo)
                : base(portalSettings, userInfo)
            {
            }
            /// <summary>
            /// Nullable, so leaving it unset (null) can be told apart from any explicit value,
            /// including zero.
            /// </summary>
            public short? RestrictionByDateRange { get; set; }

            public bool ListArchive { get; set; }

            public bool OnlyEventsWithRegistration { get; set; }
        }

        /// <summary>
        /// Adds no members. The separate sealed type lets a query for all content accept exactly
        /// the event parameter set without allowing further subclasses.
        /// </summary>
        public sealed class Params_GetAllContent : Params_GetEvents
        {
            public Params_GetAllContent(
                PortalSettings portalSettings,
                UserInfo userInfo)
                : base(portalSettings, userInfo)
            {
            }
        }

        /// <summary>
        /// ByLetter, Alphabet and PartialSql repeat the members of Params_SearchArticles, but the
        /// two classes share no base that holds them. Code filling either one must set these
        /// separately.
        /// </summary>
        public class Params_SearchEvents : Params_GetEvents
        {
            public Params_SearchEvents(
                PortalSettings portalSettings,
                UserInfo userInfo)
                : base(portalSettings, userInfo)
            {
            }

            public string ByLetter { get; set; }
            public string Alphabet { get; set; }

            public string PartialSql { get; set; }

            /// <summary>
            /// Only event searches carry this flag. Params_SearchArticles has no counterpart.
            /// </summary>
            public bool IsOrBetweenElements { get; set; }       

        }

        public class Params_SearchArticles : Params_GetArticles
        {
            public Params_SearchArticles(
                PortalSettings portalSettings,
                UserInfo userInfo)
                : base(portalSettings, userInfo)
            {
            }

            public string ByLetter { get; set; }
            public string Alphabet { get; set; }

            public string PartialSql { get; set; }
            
        }

        /// <summary>
        /// Unlike the article parameters, this class takes no portal settings or user. PortalID,
        /// UserID and AdminOrSuperUser stay at 0 or false unless the caller sets them.
        /// </summary>
        public sealed class Params_MenuCategories
        {
            public Params_MenuCategories()
            {
                // Item counting is on by default. CountArticles and CountEvents still start false,
                // so the caller chooses what gets counted.
                CountItems = true;
            }

            public int PortalID { get; set; }
            public int UserID { get; set; }

            public int MenuModuleID { get; set; }

            public int DefaultTabID { get; set; }
            public int DefaultModuleID { get; set; }

            public bool AdminOrSuperUser { get; set; }

            public bool CountItems { get; set; }

            public bool IsSocialInstance { get; set; }
            public int FilterByDNNUserID { get; set; }
            public int FilterByDNNGroupID { get; set; }

            public string LocaleCode { get; set; }

            public bool ShowAllAuthors { get; set; }
            public int CategoryFilterType { get; set; }
            public int PermissionSettingsSource { get; set; }
            public int PermissionsModuleID { get; set; }

            public bool HideUnlocalizedItems { get; set; }

            public bool CountArticles { get; set; }
            public bool CountEvents { get; set; }

            /// <summary>
            /// Nullable, so null means no day limit was given. Any number, even 0, is an explicit
            /// value.
            /// </summary>
            public int? CountEventsLimitByDays { get; set; }
        }

        public sealed partial class Params_TagCloud
        {
            /// <summary>
            /// Reads portalSettings and userInfo directly, so passing null for either throws before
            /// the object exists. PortalID, UserID and AdminOrSuperUser have private setters, so
            /// the values taken here stay fixed for the object's lifetime.
            /// </summary>
            public Params_TagCloud(PortalSettings portalSettings, UserInfo userInfo)
            {
                PortalID = portalSettings.PortalId;
                UserID = userInfo.UserID;

                // The user counts as admin if they are a super user or belong to the portal's
                // administrator role. For example, a non-super user in that role gets true.
                AdminOrSuperUser = userInfo.IsSuperUser
                    || userInfo.IsInRole(portalSettings.AdministratorRoleName);

                // Sets the defaults the caller may override: most popular tags first, an empty
                // locale, and articles included.
                OrderBy = "Popular";

                LocaleCode = string.Empty;
                FilterByArticles = true;
            }

            public int PortalID { get; private set; }
            public int UserID { get; private set; }

            public int TagModuleID { get; set; }

            public bool AdminOrSuperUser { get; private set; }

            public string OrderBy { get; set; }

            /// <summary>
            /// Not set by the constructor, so it stays 0 unless the caller assigns a row count.
            /// </summary>
            public int RowCount { get; set; }


            public string LocaleCode { get; set; }

            public bool IsSocialInstance { get; set; }     
            /// <summary>
            /// These are nullable here but plain ints in Params_GetArticles and
            /// Params_MenuCategories. Null means no user or group filter was given.
            /// </summary>
            public int? FilterByDnnUserId { get; set; }
            public int? FilterByDnnGroupId { get; set; }

            public bool ShowAllAuthors { get; set; }


            /// <summary>
            /// CategoryFilterType and PermissionSettingsSource are bytes here but ints in
            /// Params_MenuCategories. Values copied across must fit in 0–255.
            /// </summary>
            public byte CategoryFilterType { get; set; }
            public int? FilterByCategoryId { get; set; }
            public byte PermissionSettingsSource { get; set; }
            public int PermissionsModuleID { get; set; }

            public bool HideUnlocalizedItems { get; set; }

            public bool FilterByArticles { get; set; }
        }
    }
}
