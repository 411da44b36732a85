namespace EvriRen.Modules.LanraVexNews.ListContent 
{
    /// <summary>
    /// Object for sending parameters defining conditions for getting count of events
    /// </summary>
    public class Params_GetEvents_Count : Params_GetArticles_Count
    {
        /// <summary>
        /// Class constructor, calls constructor with parameters in base class
        /// </summary>
        /// <param name="portalSettings">DotNetNuke PortalSettings for any current portal</param>
        public Params_GetEvents_Count(DotNetNuke.Entities.Portals.PortalSettings portalSettings) : base(portalSettings)
        {
            // Count queries for events include every date unless the caller picks another filter.
            this.EventsFilterType = EventsFilterType.ShowAll;
        }

        private EventsFilterType _EventsFilterType;

        public EventsFilterType EventsFilterType
        {
            get { return _EventsFilterType; }
            set { _EventsFilterType = value; }
        }

        private int? _FilterByEventsLimitByDays;

        /// <summary>
        /// Limits events to this many future days; null means there is no day limit.
        /// </summary>
        public int? FilterByEventsLimitByDays
        {
            get { return _FilterByEventsLimitByDays; }
            set { _FilterByEventsLimitByDays = value; }
        }
    }
}
