/*
 * Holds the configuration for a subscriptions widget as thirteen private fields, each exposed
 * through a public get/set property that stores and returns the value without checks. The only
 * logic is in the constructor, which sets a few starting values. Every other member keeps the
 * default for its type.
 */
namespace EvriRen.Modules.LanraVexNews.Widgets
{
    public class SubscriptionsSettings
    {
        private int _moduleId;
        /// <summary>
        /// Nullable, so "no value" stays distinct from 0, and it stays null until a caller assigns
        /// it.
        /// </summary>
        private int? _sharingPortalId;
        /// <summary>
        /// Theme and ThemeStyle start as null because the constructor leaves them alone, unlike
        /// HTMLTemplate.
        /// </summary>
        private string _theme;
        private string _themeStyle;
        private string _htmlTemplate;
        /// <summary>
        /// Flags the constructor does not set start as false.
        /// </summary>
        private bool _enablePortalSubscription;
        private bool _enableCategorySubscription;
        private bool _showAllCategories;
        private bool _enableAuthorSubscription;
        private bool _showAllAuthors;
        private bool _enterFirstAndLastName;
        private bool _firstAndLastNameRequired;
        private bool _imported;

        public int ModuleID
        {
            get { return _moduleId; }
            set { _moduleId = value; }
        }

        public int? SharingPortalID
        {
            get { return _sharingPortalId; }
            set { _sharingPortalId = value; }
        }

        public string Theme
        {
            get { return _theme; }
            set { _theme = value; }
        }

        public string ThemeStyle
        {
            get { return _themeStyle; }
            set { _themeStyle = value; }
        }

        public string HTMLTemplate
        {
            get { return _htmlTemplate; }
            set { _htmlTemplate = value; }
        }

        public bool EnablePortalSubscription
        {
            get { return _enablePortalSubscription; }
            set { _enablePortalSubscription = value; }
        }

        public bool EnableCategorySubscription
        {
            get { return _enableCategorySubscription; }
            set { _enableCategorySubscription = value; }
        }

        public bool ShowAllCategories
        {
            get { return _showAllCategories; }
            set { _showAllCategories = value; }
        }

        public bool EnableAuthorSubscription
        {
            get { return _enableAuthorSubscription; }
            set { _enableAuthorSubscription = value; }
        }

        public bool ShowAllAuthors
        {
            get { return _showAllAuthors; }
            set { _showAllAuthors = value; }
        }

        public bool EnterFirstAndLastName
        {
            get { return _enterFirstAndLastName; }
            set { _enterFirstAndLastName = value; }
        }

        /// <summary>
        /// Stored independently of EnterFirstAndLastName, and nothing here keeps the two
        /// consistent.
        /// </summary>
        public bool FirstAndLastNameRequired
        {
            get { return _firstAndLastNameRequired; }
            set { _firstAndLastNameRequired = value; }
        }

        public bool Imported
        {
            get { return _imported; }
            set { _imported = value; }
        }

        /// <summary>
        /// HTMLTemplate starts as an empty string, so it can be read without a null check until
        /// someone assigns null. Category and author subscription start enabled, while portal
        /// subscription, the show-all flags, the name flags and Imported start false.
        /// </summary>
        public SubscriptionsSettings()
        {
            HTMLTemplate = string.Empty;
            EnableCategorySubscription = true;
            EnableAuthorSubscription = true;
        }
    }
}
