using System;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;

namespace EvriRen.Modules.LanraVexNews
{
    /// <summary>
    /// The files of this class read the state that the constructor sets (NewsDataController.cs:
    /// portal, user, locale, daylight saving) under several names; these give each name the one
    /// value.
    /// </summary>
    public sealed partial class NewsDataController
    {
        /// <summary>
        /// The user's time offset in minutes for event start dates; no constructor sets one, so
        /// the portal's time zone is used (DateTimeHelper.CreateStartDate).
        /// </summary>
        private int? timeZoneOffset;

        private PortalSettings portalSettings { get { return objPortalSettings; } }
        private PortalSettings _objPortalSettings { get { return objPortalSettings; } }
        private PortalSettings _PortalSettings { get { return objPortalSettings; } }
        private PortalSettings PortalSettings { get { return objPortalSettings; } }
        private PortalSettings currentPortalSettings { get { return objPortalSettings; } }

        private UserInfo userInfo { get { return objCurrentUser; } }
        private UserInfo _objUser { get { return objCurrentUser; } }
        private UserInfo _UserInfo { get { return objCurrentUser; } }
        private UserInfo User { get { return objCurrentUser; } }
        private UserInfo currentUser { get { return objCurrentUser; } }

        private string portalUICulture { get { return strLocale; } }
        private string _activeLanguageCode { get { return strLocale; } }
        private string _LocaleCode { get { return strLocale; } }
        private string localeCode { get { return strLocale; } }
        private string currentLocaleCode { get { return strLocale; } }

        private bool _daylightSavingTime { get { return DaylightSavingTime; } }
        private bool portalDaylightSavingTime { get { return DaylightSavingTime; } }
        private bool _DaylightSavingTime { get { return DaylightSavingTime; } }
        private bool IsDaylightSavingTime { get { return DaylightSavingTime; } }
        private bool daylightSaving { get { return DaylightSavingTime; } }

        private int? _UserOffset { get { return timeZoneOffset; } }
        private int? ForceModuleId { get { return timeZoneOffset; } }
        private int? timeOffsetMinutes { get { return timeZoneOffset; } }

        /// <summary>
        /// The fields behind the properties of Params_GetArticles (NewsDataController.7.cs).
        /// </summary>
        public partial class Params_GetArticles
        {
            private bool lDoG8SPpuA;
            private bool dMIG46dl3s;
            private int VmVGpAmeDi;
            private int SwvGth893A;
            private bool U9KGwlmBL5;
            private bool QojGl2nwm3;
            private int PteGrlh2vZ;
            private int apoGh8i0LR;
            private bool dy9GyPVHxa;
            private bool gfcGb9lC6l;
            private string a7jG6uo7Qd;
            private bool Am6GI5DhFw;
            private string oR5GMHGVsJ;
            private bool BB4GaGG2iD;
            private int D48Gvkk4Zn;
            private bool jWiGYHsSqG;
            private bool xd8GxRdHbk;
            private DateTime? YX4G17tQwP;
            private EventsDateRangeType zZ8GFvoX41;
            private DateTime zKrG7oSdt8;
            private DateTime S3jGs5aYhT;
            private int d2sGnFDQKU;
            private bool fh9GOHVwx1;
            private string UPRGQqv1lw;
            private string BGMGZtaZqE;
            private string OusGj2Gum3;
            private int? WQYG04ZS2T;
            private bool FU5GuwuXXo;
            private bool ncyGWWcJFW;
            private bool e77GDW1I0t;
            private GoogleMapsFilter Km2G2y7XGe;
            private int? xMaGm4icRn;
            private bool DHGGPSmih1;
            private string eJLGomJAY3;
            private string fDnG9n8jQn;
            private SearchNewsFields etLG5pycHp;
            private string ppOGCLw4gp;
            private int? eW8GgHZUjQ;
            private bool w6aGcyLKdj;
            private bool spWGSe3OZh;
            private bool MhTGBiZE1Q;
            private bool tMeGESooQW;
        }
    }
}
