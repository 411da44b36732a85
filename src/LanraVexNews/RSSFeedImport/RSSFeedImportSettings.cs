/*
 * Defines two plain data holders for importing an RSS feed. RSSFeedImportSettings describes the
 * import of one feed, and the RSSFeedCustomField entries in its RSSFeedCustomFieldList each tie a
 * custom field and a fields template to the string RSSField. Every property only reads or writes
 * its private backing field, with no checks or defaults, so both list properties are null until
 * assigned.
 */
namespace EvriRen.Modules.LanraVexNews.RSSFeedImport
{
    using System.Collections.Generic;

    /// <summary>
    /// One custom-field mapping entry. This class does not tie its RSSID to the RSSID of the
    /// settings that hold it in their list.
    /// </summary>
    public class RSSFeedCustomField
    {
        private int rSSIDField;

        private int fieldsTemplateIDField;

        private int customFieldIDField;

        private int controlTypeIDField;

        /// <summary>
        /// Free text; nothing in this class limits its value.
        /// </summary>
        private string rSSFieldField;

        /// <remarks/>
        public int RSSID
        {
            get
            {
                return this.rSSIDField;
            }
            set
            {
                this.rSSIDField = value;
            }
        }

        /// <remarks/>
        public int FieldsTemplateID
        {
            get
            {
                return this.fieldsTemplateIDField;
            }
            set
            {
                this.fieldsTemplateIDField = value;
            }
        }

        /// <remarks/>
        public int CustomFieldID
        {
            get
            {
                return this.customFieldIDField;
            }
            set
            {
                this.customFieldIDField = value;
            }
        }

        /// <remarks/>
        public int ControlTypeID
        {
            get
            {
                return this.controlTypeIDField;
            }
            set
            {
                this.controlTypeIDField = value;
            }
        }

        /// <remarks/>
        public string RSSField
        {
            get
            {
                return this.rSSFieldField;
            }
            set
            {
                this.rSSFieldField = value;
            }
        }
    }

    /// <summary>
    /// This class contains the RSS Feed import configuration.
    /// </summary>
    public class RSSFeedImportSettings
    {
        private int rSSIDField;

        private int portalIDField;

        private string rSSURLField;

        private int userIDField;

        /// <summary>
        /// Has no initializer, so it is null until a list is assigned; IDs cannot be added before
        /// that.
        /// </summary>
        private List<int> categoryIDsField;

        private bool activeField;

        private string portalHomeDirField;

        private bool downloadImagesField;

        /// <summary>
        /// Stored without a range check; zero or negative values are kept as given.
        /// </summary>
        private int limitArticlesNumberField;

        /// <summary>
        /// A plain string rather than an enum, so any value is accepted.
        /// </summary>
        private string rSSTypeField;

        private int summaryLimitField;

        /// <summary>
        /// Null until assigned, like CategoryIDs.
        /// </summary>
        private List<RSSFeedCustomField> rSSFeedCustomFieldListField;

        private bool updateICalEventsField;

        /// <remarks/>
        public int RSSID
        {
            get
            {
                return this.rSSIDField;
            }
            set
            {
                this.rSSIDField = value;
            }
        }

        /// <remarks/>
        public int PortalID
        {
            get
            {
                return this.portalIDField;
            }
            set
            {
                this.portalIDField = value;
            }
        }

        /// <remarks/>
        public string RSSURL
        {
            get
            {
                return this.rSSURLField;
            }
            set
            {
                this.rSSURLField = value;
            }
        }

        /// <remarks/>
        public int UserID
        {
            get
            {
                return this.userIDField;
            }
            set
            {
                this.userIDField = value;
            }
        }

        /// <remarks/>
        public List<int> CategoryIDs
        {
            // Returns the stored list itself, so adding or removing IDs through it changes these
            // settings directly.
            get
            {
                return this.categoryIDsField;
            }
            set
            {
                this.categoryIDsField = value;
            }
        }

        /// <remarks/>
        public bool Active
        {
            get
            {
                return this.activeField;
            }
            set
            {
                this.activeField = value;
            }
        }

        /// <remarks/>
        public string PortalHomeDir
        {
            get
            {
                return this.portalHomeDirField;
            }
            set
            {
                this.portalHomeDirField = value;
            }
        }

        /// <remarks/>
        public bool DownloadImages
        {
            get
            {
                return this.downloadImagesField;
            }
            set
            {
                this.downloadImagesField = value;
            }
        }

        /// <remarks/>
        public int LimitArticlesNumber
        {
            get
            {
                return this.limitArticlesNumberField;
            }
            set
            {
                this.limitArticlesNumberField = value;
            }
        }

        /// <remarks/>
        public string RSSType
        {
            get
            {
                return this.rSSTypeField;
            }
            set
            {
                this.rSSTypeField = value;
            }
        }

        /// <remarks/>
        public int SummaryLimit
        {
            get
            {
                return this.summaryLimitField;
            }
            set
            {
                this.summaryLimitField = value;
            }
        }

        /// <remarks/>
        public List<RSSFeedCustomField> RSSFeedCustomFieldList
        {
            get
            {
                // Returns the stored list itself, so changes to the mappings made through it show
                // up in these settings.
                return this.rSSFeedCustomFieldListField;
            }
            set
            {
                this.rSSFeedCustomFieldListField = value;
            }
        }

        /// <remarks/>
        public bool UpdateICalEvents
        {
            get
            {
                return this.updateICalEventsField;
            }
            set
            {
                this.updateICalEventsField = value;
            }
        }
    }
}
