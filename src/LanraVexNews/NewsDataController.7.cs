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
            public int FilterByAuthor { get { return VmVGpAmeDi; } set { VmVGpAmeDi = value; } }
            public int FilterByGroupID { get { return SwvGth893A; } set { SwvGth893A = value; } }
            public bool FilterByTags { get { return U9KGwlmBL5; } set { U9KGwlmBL5 = value; } }

            public bool FilterByArticles { get { return QojGl2nwm3; } set { QojGl2nwm3 = value; } }
            
            public int FilterByDNNUserID { get { return PteGrlh2vZ; } set { PteGrlh2vZ = value; } }
            public int FilterByDNNGroupID { get { return apoGh8i0LR; } set { apoGh8i0LR = value; } }
            public bool EditOnlyAsOwner { get { return dy9GyPVHxa; } set { dy9GyPVHxa = value; } }
            public bool UserCanApprove { get { return gfcGb9lC6l; } set { gfcGb9lC6l = value; } }

            public string LocaleCode { get { return a7jG6uo7Qd; } set { a7jG6uo7Qd = value; } }
            public bool IsSocialInstance { get { return Am6GI5DhFw; } set { Am6GI5DhFw = value; } }

            public string FirstOrderBy { get { return oR5GMHGVsJ; } set { oR5GMHGVsJ = value; } }

            public bool Perm_ViewAllCategores { get { return lDoG8SPpuA; } set { lDoG8SPpuA = value; } }

            public bool Perm_EditAllCategores { get { return dMIG46dl3s; } set { dMIG46dl3s = value; } }

            /// <summary>
            /// The setter is private, so callers outside this class cannot grant admin rights. The
            /// value must be set inside this class, which CanEditAllContent relies on.
            /// </summary>
            public bool AdminOrSuperUser { get { return BB4GaGG2iD; } private set { BB4GaGG2iD = value; } }

            public int CategoryFilterType { get { return D48Gvkk4Zn; } set { D48Gvkk4Zn = value; } }

            public bool PermissionSettingsSource { get { return jWiGYHsSqG; } set { jWiGYHsSqG = value; } }

            public bool FillterSettingsSource { get { return xd8GxRdHbk; } set { xd8GxRdHbk = value; } }

            /// <summary>
            /// A null StartDate means no start date was given. FromDate and ToDate are not nullable
            /// and always hold some value.
            /// </summary>
            public DateTime? StartDate { get { return YX4G17tQwP; } set { YX4G17tQwP = value; } }

            public EventsDateRangeType EventsDateRangeType { get { return zZ8GFvoX41; } set { zZ8GFvoX41 = value; } }
            public DateTime FromDate { get { return zKrG7oSdt8; } set { zKrG7oSdt8 = value; } }
            public DateTime ToDate { get { return S3jGs5aYhT; } set { S3jGs5aYhT = value; } }

            public int OuterModuleID { get { return d2sGnFDQKU; } set { d2sGnFDQKU = value; } }

            public bool HideUnlocalizedItems { get { return fh9GOHVwx1; } set { fh9GOHVwx1 = value; } }

            public string NewsFilterCategories { get { return UPRGQqv1lw; } set { UPRGQqv1lw = value; } }
            public string NewsFilterAuthors { get { return BGMGZtaZqE; } set { BGMGZtaZqE = value; } }
            public string NewsFilterGroups { get { return OusGj2Gum3; } set { OusGj2Gum3 = value; } }


            /// <summary>
            /// A null value means no tag filter; any set value, including 0, is a value the caller
            /// chose.
            /// </summary>
            public int? FilterByTagID { get { return WQYG04ZS2T; } set { WQYG04ZS2T = value; } }

            public bool AdminFuturePostsVisible { get { return FU5GuwuXXo; } set { FU5GuwuXXo = value; } }
           
            public bool DaylightSavingTime { get { return ncyGWWcJFW; } set { ncyGWWcJFW = value; } }

            public bool UseAndOperator { get { return e77GDW1I0t; } set { e77GDW1I0t = value; } }

            public GoogleMapsFilter GoogleMapsFilter { get { return Km2G2y7XGe; } set { Km2G2y7XGe = value; } }

            /// <summary>
            /// A null value means no fields template was chosen.
            /// </summary>
            public int? FieldsTemplateID { get { return xMaGm4icRn; } set { xMaGm4icRn = value; } }

            public bool SearchOnlySelectedCFGroup { get { return DHGGPSmih1; } set { DHGGPSmih1 = value; } }

            public string CFGeneratedSQL { get { return eJLGomJAY3; } set { eJLGomJAY3 = value; } }

            public string SimpleSearchFindCondition { get { return fDnG9n8jQn; } set { fDnG9n8jQn = value; } }

            public SearchNewsFields SearchNewsFields { get { return etLG5pycHp; } set { etLG5pycHp = value; } }

            public string SysDatesWhereCondition { get { return ppOGCLw4gp; } set { ppOGCLw4gp = value; } }

            /// <summary>
            /// A null value means no order was given by ID, leaving FirstOrderBy and the defaults
            /// to decide.
            /// </summary>
            public int? OrderByID { get { return eW8GgHZUjQ; } set { eW8GgHZUjQ = value; } }



            public bool FilterByCustomFields { get { return w6aGcyLKdj; } set { w6aGcyLKdj = value; } }

            public bool IsPortalSharing { get { return spWGSe3OZh; } set { spWGSe3OZh = value; } }

            /// <summary>
            /// This is computed on every read, so it follows later changes to Perm_EditAllCategores
            /// and EditOnlyAsOwner. It has no setter of its own.
            /// </summary>
            public bool CanEditAllContent
            {
                get
                {
                    // Admins and superusers can always edit everything. Anyone else needs the
                    // edit-all-categories permission, and EditOnlyAsOwner takes it away again.
                    // Example: Perm_EditAllCategores = true with EditOnlyAsOwner = true gives
                    // false for a non-admin.
                    return AdminOrSuperUser || (Perm_EditAllCategores && !EditOnlyAsOwner);
                }
            }

            public bool QueryPermissionsPerArticles { get { return MhTGBiZE1Q; } set { MhTGBiZE1Q = value; } }
            public bool QueryModulePermissions { get { return tMeGESooQW; } set { tMeGESooQW = value; } }
        }

        public class Params_GetEvents : Params_GetArticles
        {
            /// <summary>
            /// The portal settings and user go to the base constructor, so everything an event
            /// query knows about permissions comes from that shared setup.
            /// </summary>
            public Params_GetEvents(
                PortalSettings portalSettings,
                UserInfo userInfo)
                : base(portalSettings, userInfo)
            {
            }
            /// <summary>
            /// This is nullable so that "no date restriction" can be told apart from any set value.
            /// </summary>
            public short? RestrictionByDateRange { get; set; }

            public bool ListArchive { get; set; }

            public bool OnlyEventsWithRegistration { get; set; }
        }

        public sealed class Params_GetAllContent : Params_GetEvents
        {
            public Params_GetAllContent(
                PortalSettings portalSettings,
                UserInfo userInfo)
                : base(portalSettings, userInfo)
            {
            }
        }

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

        public sealed class Params_MenuCategories
        {
            public Params_MenuCategories()
            {
                // Item counts are on unless a caller turns them off. CountArticles and CountEvents
                // still default to false.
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
            /// <summary>
            /// This is an int here but a bool in Params_GetArticles and a byte in Params_TagCloud.
            /// Copying between these classes needs a conversion.
            /// </summary>
            public int PermissionSettingsSource { get; set; }
            public int PermissionsModuleID { get; set; }

            public bool HideUnlocalizedItems { get; set; }

            public bool CountArticles { get; set; }
            public bool CountEvents { get; set; }

            public int? CountEventsLimitByDays { get; set; }
        }

        public sealed partial class Params_TagCloud
        {
            /// <summary>
            /// PortalID and UserID have private setters, so they keep the values taken from the
            /// settings and user passed in here. Both arguments are dereferenced straight away, so
            /// neither may be null.
            /// </summary>
            public Params_TagCloud(PortalSettings portalSettings, UserInfo userInfo)
            {
                PortalID = portalSettings.PortalId;
                UserID = userInfo.UserID;

                // A user counts as admin if they are a superuser or hold the portal's
                // administrator role. This is worked out once, here in the constructor. The setter
                // is private, so later role changes are not picked up by an existing instance.
                AdminOrSuperUser = userInfo.IsSuperUser
                    || userInfo.IsInRole(portalSettings.AdministratorRoleName);

                // The default sort is "Popular"; callers may replace it through OrderBy.
                OrderBy = "Popular";

                // An empty locale is the starting value here rather than null. Code that builds
                // queries from LocaleCode gets a string even when no language is chosen.
                LocaleCode = string.Empty;
                // Tag clouds cover articles by default; a caller must clear this to leave articles
                // out.
                FilterByArticles = true;
            }

            public int PortalID { get; private set; }
            public int UserID { get; private set; }

            public int TagModuleID { get; set; }

            public bool AdminOrSuperUser { get; private set; }

            public string OrderBy { get; set; }

            public int RowCount { get; set; }


            public string LocaleCode { get; set; }

            public bool IsSocialInstance { get; set; }     
            /// <summary>
            /// A null value means no user filter; Params_MenuCategories uses a plain int for the
            /// same setting.
            /// </summary>
            public int? FilterByDnnUserId { get; set; }
            public int? FilterByDnnGroupId { get; set; }

            public bool ShowAllAuthors { get; set; }


            /// <summary>
            /// CategoryFilterType is a byte here but an int in the other parameter classes, so
            /// values over 255 cannot be copied in without a cast.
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
