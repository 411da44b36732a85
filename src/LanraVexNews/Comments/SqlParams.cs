/*
 * Holds the parameters for the article and event listing queries. The constructor captures the
 * portal, the user and whether that user is a super user or portal administrator, and it decides
 * the locale code. Callers set the rest through public setters before passing the object on.
 * SqlParams_Events adds only a date-range restriction.
 */
using System;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Portals;

namespace EvriRen.Modules.LanraVexNews.Comments {
	#pragma warning disable 1591
	public class SqlParams_Articles
	{
        public SqlParams_Articles(PortalSettings portalSettings, UserInfo userInfo)
        {
            PortalId = portalSettings.PortalId;
            UserId = userInfo.UserID;
            AdminOrSuperUser = userInfo.IsSuperUser || userInfo.IsInRole(portalSettings.AdministratorRoleName);
            // LocaleCode stays null unless the current thread culture differs from the portal's
            // default language and the portal has more than one locale. For example, a portal with
            // a single locale never gets a locale code, even when a different culture is active.
            if ((portalSettings.DefaultLanguage != System.Threading.Thread.CurrentThread.CurrentCulture.Name) && ((new DotNetNuke.Services.Localization.LocaleController()).GetLocales(portalSettings.PortalId).Count > 1))
            {
                LocaleCode = System.Threading.Thread.CurrentThread.CurrentCulture.Name;
            }
        }

        /// <summary>
        /// PortalId, UserId, AdminOrSuperUser and LocaleCode have private setters, so only the
        /// constructor fixes them.
        /// </summary>
        public int PortalId { get; private set; }
		public int ModuleId { get; set; }
		public int UserId { get; private set; }
        /// <summary>
        /// ItemsFrom and ItemsTo form an inclusive 1-based row range, as CommentsByArticles fills
        /// them.
        /// </summary>
        public int ItemsFrom { get; set; }
        public int ItemsTo { get; set; }
		public int? OnlyOneCategory { get; set; }
		public bool Featured { get; set; }
		public bool ShowAllAuthors { get; set; }
		public int FilterByAuthor { get; set; }
		public int FilterByGroupID { get; set; }
		public bool FilterByTags { get; set; }
		public bool FilterByArticles { get; set; }
		public int FilterByDNNUserID { get; set; }
        public int FilterByDNNGroupID { get; set; }
        public bool EditOnlyAsOwner { get; set; }
		public bool UserCanApprove { get; set; }
		public string LocaleCode { get; private set; }
		public bool IsSocialInstance { get; set; }
		public string FirstOrderBy { get; set; }
		public bool Perm_ViewAllCategores { get; set; }
		public bool Perm_EditAllCategores { get; set; }
		public bool AdminOrSuperUser { get; private set; }
		/// <summary>
		/// CommentsByArticles uses 0 for all categories, 1 for selected categories only and 2 for
		/// selected categories plus their child categories.
		/// </summary>
		public int CategoryFilterType { get; set; }
		public bool PermissionSettingsSource { get; set; }
		public bool FillterSettingsSource { get; set; }
		public DateTime? StartDate { get; set; }
		public EventsDateRangeType EventsDateRangeType { get; set; }
		public DateTime FromDate { get; set; }
		public DateTime ToDate { get; set; }
		public int OuterModuleID { get; set; }
		public bool HideUnlocalizedItems { get; set; }
		public string NewsFilterCategories { get; set; }
		public string NewsFilterAuthors { get; set; }
		public string NewsFilterGroups { get; set; }
		public int? FilterByTagID { get; set; }
		public bool AdminFuturePostsVisible { get; set; }
		public bool DaylightSavingTime { get; set; }
		public bool UseAndOperator { get; set; }
		public GoogleMapsFilter GoogleMapsFilter { get; set; }
		public int? FieldsTemplateID { get; set; }
		public bool SearchOnlySelectedCFGroup { get; set; }
		public string CFGeneratedSQL { get; set; }
		public string SimpleSearchFindCondition { get; set; }
		public byte? SimpleSearchType { get; set; }
		public string SysDatesWhereCondition { get; set; }
		public int? OrderByID { get; set; }
		public bool FilterByCustomFields { get; set; }
		public bool IsPortalSharing { get; set; }
		public bool QueryPermissionsPerArticles { get; set; }
		public bool QueryModulePermissions { get; set; }
        /// <summary>
        /// &amp;&amp; binds tighter than ||. This is therefore true for any admin or super user, or
        /// for a user with edit rights on all categories who is not limited to their own articles.
        /// </summary>
        public bool CanEditAllContent { get { return this.AdminOrSuperUser || this.Perm_EditAllCategores && !this.EditOnlyAsOwner; } }
        public Widgets.RecentComments.CommentsSelectType CommentsSelectType { get; set; }
	}

    public class SqlParams_Events : SqlParams_Articles
    {
        /// <summary>
        /// Adds nothing to the base constructor, which captures the portal, the user and the
        /// locale.
        /// </summary>
        public SqlParams_Events(PortalSettings portalSettings, UserInfo userInfo) : base(portalSettings, userInfo)
        {
        }
        /// <summary>
        /// Nullable, so an unset value means no date-range restriction value has been given.
        /// </summary>
        public short? RestrictionByDateRange { get; set; }
    }
    #pragma warning restore 1591
}
