/*
 * Holds the full calendar view options. CalendarSettings deserializes them from its stored JSON,
 * or uses a new instance with these defaults when no JSON is stored; WeekNumbers is not set here,
 * so it starts false.
 */
using System;

namespace EvriRen.Modules.LanraVexNews.Calendar
{
    [Serializable()]
    public class FullCalendarSettings
    {
        public FullCalendarSettings()
        {
            DefaultView = string.Empty;
            SelectedViews = string.Empty;
            HeightType = "windowHeight";
            HeightValue = 650;
            AspectRatio = "1.35";
        }

        public string DefaultView { get; set; }
        public string SelectedViews { get; set; }
        public bool WeekNumbers { get; set; }
        public string HeightType { get; set; }
        public int HeightValue { get; set; }
        public string AspectRatio { get; set; }

    }
}
