/*
 * Nested in NewsDataController, these classes bundle the inputs for tag-based list display,
 * date-range queries with events, tag-related articles and the filtering widget. They hold no
 * logic: callers fill them in and other code reads them. The constructors only set starting values
 * such as sort order, paging window and filter-source flags. The defaults differ from class to
 * class, so a caller moving from one class to another cannot assume the same starting state.
 */
using System;

using ExifLib;

using System.Data.SqlClient;

using System.Security.Cryptography;
using System.Net.NetworkInformation;
using System.Web.UI.WebControls;
using System.Web.UI;

using System.Security.Cryptography.X509Certificates;
using System.Web.UI.HtmlControls;
using DotNetNuke.Framework;
using DotNetNuke.Framework.Providers;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Profile;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Host;

using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.Services.Log.EventLog;


using DotNetNuke.Security;
using DotNetNuke.Security.Permissions;
using DotNetNuke.Web.Client.ClientResourceManagement;

using DotNetNuke.Web.Client;
using DotNetNuke.Web.Client.ClientResourceManagement;


using Newtonsoft.Json;

namespace EvriRen.Modules.LanraVexNews
{
    public sealed partial class NewsDataController
    {
        #region Inner Classes
        public sealed partial class Params_ItemsForListDisplayByTagID
        {
            #region "Fields"
            #endregion
            #region "Public Properties"
            /// <summary>
            /// With no constructor, every member starts at its type default. OrderBy and LocaleCode
            /// are null rather than empty, the ints (including CategoryFilterType and TagID) are 0,
            /// and all flags are false, unlike the sibling classes that preset these.
            /// </summary>
            public int UserID { get; set; }
            public string OrderBy { get; set; }
            public int ItemsFrom { get; set; }
            public int ItemsTo { get; set; }
            public bool ShowAllAuthors { get; set; }
            public int FilterByAuthor { get; set; }
            public int FilterByGroupID { get; set; }
            public int FilterByDNNUserID { get; set; }
            public int FilterByDNNGroupID { get; set; }
            public bool EditOnlyAsOwner { get; set; }
            public bool UserCanApprove { get; set; }
            public string LocaleCode { get; set; }
            public bool IsSocialInstance { get; set; }
            public bool Perm_ViewAllCategores { get; set; }
            public bool Perm_EditAllCategores { get; set; }
            public bool AdminOrSuperUser { get; set; }
            public int CategoryFilterType { get; set; }
            public bool PermissionSettingsSource { get; set; }
            public bool FillterSettingsSource { get; set; }
            public int OuterModuleID { get; set; }
            public int TagID { get; set; }
            public bool HideUnlocalizedItems { get; set; }
            #endregion

            #region "Private Methods"
            #endregion
        }
        public sealed class Params_GetItemsByDateWithEventsRange
        {
            /// <summary>
            /// This is a public field rather than a property, so code that reflects over or binds
            /// to this class's properties will not see it. The constructor sets it to true.
            /// </summary>
            public bool ShowAllAuthors;

            #region "Constructors"
            public Params_GetItemsByDateWithEventsRange()
            {
                this.ShowAllAuthors = true;
                // Captured once, in UTC, when the object is built, so a reused instance keeps its
                // creation time until CurrentDate is set again.
                this.CurrentDate = DateTime.UtcNow;
                // Reads as an SQL ORDER BY list: newest PublishStart first, with StartDate
                // descending breaking ties.
                this.OrderBy = "PublishStart DESC, StartDate DESC";
                // The paging window defaults to positions 1 through 5.
                this.ItemsFrom = 1;
                this.ItemsTo = 5;
                this.LocaleCode = String.Empty;
                // Preset to 1, whereas Params_ItemsForListDisplayByTagID leaves its
                // CategoryFilterType at 0.
                this.CategoryFilterType = 1;
                this.PermissionSettingsSource = true;
                this.FillterSettingsSource = true;
            }
            #endregion

            #region "Public Properties"
            public int ViewType { get; set; }
            public int PortalID { get; set; }
            public int ModuleID { get; set; }
            public int UserID { get; set; }
            public DateTime CurrentDate { get; set; }
            public string OrderBy { get; set; }
            public int ItemsFrom { get; set; }
            public int ItemsTo { get; set; }
            /// <summary>
            /// The constructor does not set FromDate or ToDate, so both start at DateTime.MinValue,
            /// and a caller that leaves them unset passes that value on.
            /// </summary>
            public DateTime FromDate { get; set; }
            public DateTime ToDate { get; set; }
            public bool Featured { get; set; }
            public int FilterByAuthor { get; set; }
            public int FilterByGroupID { get; set; }
            public int FilterByDNNUserID { get; set; }
            public int FilterByDNNGroupID { get; set; }
            public bool EditOnlyAsOwner { get; set; }
            public bool UserCanApprove { get; set; }
            public string LocaleCode { get; set; }
            public bool IsSocialInstance { get; set; }
            public bool Perm_ViewAllCategores { get; set; }
            public bool Perm_EditAllCategores { get; set; }
            public bool AdminOrSuperUser { get; set; }
            public int CategoryFilterType { get; set; }
            public bool PermissionSettingsSource { get; set; }
            public bool FillterSettingsSource { get; set; }
            public int OuterModuleID { get; set; }
            public bool HideUnlocalizedItems { get; set; }
            #endregion

            #region "Private Methods"
            #endregion
        }
        public sealed class Params_ArticlesRelatedByArticleTags
        {
            #region "Constructors"
            public Params_ArticlesRelatedByArticleTags()
            {
                this.OrderBy = "PublishStart DESC, StartDate DESC";
                this.LocaleCode = String.Empty;
                this.PermissionSettingsSource = true;
                this.CategoryFilterType = 1;
                this.FillterSettingsSource = true;
                // The number of related articles asked for, 5 by default; this class has no
                // ItemsFrom/ItemsTo window.
                this.NumberOfItems = 5;
            }
            #endregion
            #region "Public Properties"
            public int PortalID { get; set; }
            public int ModuleID { get; set; }
            public int UserID { get; set; }
            public string OrderBy { get; set; }
            public bool UserCanApprove { get; set; }
            public string LocaleCode { get; set; }
            public bool Perm_ViewAllCategores { get; set; }
            public bool AdminOrSuperUser { get; set; }
            public bool PermissionSettingsSource { get; set; }
            /// <summary>
            /// Declared as byte here but as int in the other parameter classes, so it cannot hold
            /// values above 255, and copying it from an int field needs a cast.
            /// </summary>
            public byte CategoryFilterType { get; set; }
            public bool FillterSettingsSource { get; set; }
            public bool HideUnlocalizedItems { get; set; }
            public int ArticleID { get; set; }
            public int NumberOfItems { get; set; }
            /// <summary>
            /// The constructor does not set this, so it starts at the enum's zero value.
            /// </summary>
            public FilterRelatedArticlesBy FilterRelatedArticlesBy { get; set; }
            #endregion

            #region "Private Methods"
            #endregion
        }

        public class FilteringWidgetOptions
        {
            /// <summary>
            /// These are public fields, not properties; only PortalID below is a property.
            /// </summary>
            public DisplayListType DisplayListType;
            public bool UseAndOperator;
            public string NewsFilterCategories;
            public string NewsFilterAuthors;
            public string NewsFilterGroups;
            public GoogleMapsFilter GoogleMapsFilter;
            public string NewsFilterOrderBy;
            /// <summary>
            /// Null is also this field's type default, so setting it in the constructor changes
            /// nothing. DNNUserID, DNNGroupID and UseAndOperator get no starting value and stay 0
            /// and false.
            /// </summary>
            public int? EventsLimitByDays;
            public int ItemsFrom;
            public int ItemsTo;
            public int DNNUserID;
            public int DNNGroupID;
            public FilteringWidgetOptions()
            {
                this.NewsFilterCategories = String.Empty;
                this.NewsFilterAuthors = String.Empty;
                this.NewsFilterGroups = String.Empty;
                // Sorts by ArticleCreatedOnDate, a different column from the PublishStart default
                // used by the other parameter classes.
                this.NewsFilterOrderBy = "ArticleCreatedOnDate DESC";
                this.EventsLimitByDays = null;
                // The default window is positions 1 through 10, twice the 5 used by the date-range
                // class.
                this.ItemsFrom = 1;
                this.ItemsTo = 10;
            }
            #region "Public Properties"
            public int PortalID { get; set; }
            #endregion
        }



        #endregion
    }
}
