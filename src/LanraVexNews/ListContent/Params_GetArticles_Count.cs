/*
 * Carries the filter values for counting articles: portal, module, user, author, category,
 * featured, locale, date-range and sharing options. Most members are plain settable properties.
 * The constructor keeps the portal settings and sets the non-default starting values. LocaleCode
 * is read-only; it is worked out from those portal settings on its first read and then cached for
 * the rest of the object's lifetime.
 */
using DotNetNuke.Entities.Portals;
using DotNetNuke.Services.Localization;
using System.Linq;

// ReSharper disable once CheckNamespace
namespace EvriRen.Modules.LanraVexNews.ListContent
{
    /// <summary>
    /// Object for sending parameters defining conditions for getting count of articles
    /// </summary>
    public class Params_GetArticles_Count
    {
        /// <summary>
        /// DotNetNuke PortalSettings for any current portal
        /// </summary>
        public readonly PortalSettings PortalSettings;

        /// <summary>
        /// Null means the locale is not yet worked out. After the first read this holds either a
        /// page locale name or an empty string, and with no setter it never returns to null.
        /// </summary>
        private string _localeCode;
        /// <summary>
        /// Locale that overrides default portal language (Culture selector field)
        /// </summary>
        public string LocaleCode
        {
            // Working out the locale needs PortalSettings to be non-null; with null settings the
            // first read throws when it reaches PortalId.
            get
            {
                // On the cached path, later reads skip the lookup, so a change to the page locale
                // after the first read is not seen by this object.
                if (_localeCode != null)
                {
                    return _localeCode;
                }

                var localeController = new DotNetNuke.Services.Localization.LocaleController();
                var locales = localeController.GetLocales(this.PortalSettings.PortalId);
                // A portal with no locales configured gets an empty string.
                if (locales.Any())
                {
                    string pageLocale = DotNetNuke.Services.Localization.Localization.GetPageLocale(this.PortalSettings).Name;

                    // The empty string stands for the default language. For example, with default
                    // en-US, a page locale of en-US gives "" and a page locale of de-DE gives
                    // "de-DE". The comparison is ordinal and case-sensitive.
                    if (pageLocale != this.PortalSettings.DefaultLanguage)
                    {
                        _localeCode = pageLocale;
                    }
                    else
                    {
                        _localeCode = string.Empty;
                    }
                }
                else
                {
                    _localeCode = string.Empty;
                }

                return _localeCode;
            }
        }

        /// <summary>
        /// Class constructor that fills readonly properties and sets default values
        /// </summary>
        /// <param name="portalSettings">DotNetNuke PortalSettings for any current portal</param>
        public Params_GetArticles_Count(PortalSettings portalSettings)
        {
            this.PortalSettings = portalSettings;
            // ShowAllAuthors starts as true and CategoryFilterType as AllCategories. Every other
            // member keeps its type default: zero, false or null.
            this.ShowAllAuthors = true;
            this.CategoryFilterType = CategoryFilterType.AllCategories;
        }

        /// <summary>
        /// This is separate from PortalSettings.PortalId and starts at 0. LocaleCode reads the
        /// settings value, not this one.
        /// </summary>
        private int _PortalId;

        public int PortalId
        {
            get { return _PortalId; }
            set { _PortalId = value; }
        }

        private int _ModuleId;

        public int ModuleId
        {
            get { return _ModuleId; }
            set { _ModuleId = value; }
        }

        private int _UserId;

        public int UserId
        {
            get { return _UserId; }
            set { _UserId = value; }
        }

        private bool _FilterOnlyFeatured;

        public bool FilterOnlyFeatured
        {
            get { return _FilterOnlyFeatured; }
            set { _FilterOnlyFeatured = value; }
        }

        private bool _ShowAllAuthors;

        public bool ShowAllAuthors
        {
            get { return _ShowAllAuthors; }
            set { _ShowAllAuthors = value; }
        }

        /// <summary>
        /// This holds a single nullable category id, while FilterByMultiCategoryId holds categories
        /// as one string whose format is not checked here.
        /// </summary>
        private int? _FilterByCategoryId;

        public int? FilterByCategoryId
        {
            get { return _FilterByCategoryId; }
            set { _FilterByCategoryId = value; }
        }

        private int? _FilterByDnnUserId;

        public int? FilterByDnnUserId
        {
            get { return _FilterByDnnUserId; }
            set { _FilterByDnnUserId = value; }
        }

        private int? _FilterByDnnGroupId;

        public int? FilterByDnnGroupId
        {
            get { return _FilterByDnnGroupId; }
            set { _FilterByDnnGroupId = value; }
        }

        private bool _IsSocialInstance;

        public bool IsSocialInstance
        {
            get { return _IsSocialInstance; }
            set { _IsSocialInstance = value; }
        }

        private CategoryFilterType _CategoryFilterType;

        public CategoryFilterType CategoryFilterType
        {
            get { return _CategoryFilterType; }
            set { _CategoryFilterType = value; }
        }

        private bool _HideUnlocalizedItems;

        public bool HideUnlocalizedItems
        {
            get { return _HideUnlocalizedItems; }
            set { _HideUnlocalizedItems = value; }
        }

        /// <summary>
        /// Nullable, so an unset option (null) can be told apart from an explicit 0.
        /// </summary>
        private short? _RestrictionByDateRange;

        public short? RestrictionByDateRange
        {
            get { return _RestrictionByDateRange; }
            set { _RestrictionByDateRange = value; }
        }

        private bool _IsPortalSharing;

        public bool IsPortalSharing
        {
            get { return _IsPortalSharing; }
            set { _IsPortalSharing = value; }
        }

        private string _FilterByMultiCategoryId;

        public string FilterByMultiCategoryId
        {
            get { return _FilterByMultiCategoryId; }
            set { _FilterByMultiCategoryId = value; }
        }
    }
}
