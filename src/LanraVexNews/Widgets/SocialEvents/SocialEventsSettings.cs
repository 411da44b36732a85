/*
 * Holds the per-module settings of the social events widget as a serializable set of properties; a
 * new instance starts with the action bar and all three attendance lists shown.
 */
#region using

using System.Data.SqlClient;

#endregion

namespace EvriRen.Modules.LanraVexNews.Widgets.SocialEvents
{
    /// <summary>
    ///     Settings of the social events widget
    /// </summary>
    [System.Serializable]
    public sealed class SocialEventsSettings
    {
        /// <summary>
        /// Booleans not set here, such as Imported, keep their default of false, and the string
        /// properties stay null until assigned.
        /// </summary>
        public SocialEventsSettings()
        {
            this.ShowActionBar = true;
            this.ShowGoingUsers = true;
            this.ShowNotGoingUsers = true;
            this.ShowMaybeGoingUsers = true;
        }

        #region Properties

        public int ModuleID { get; set; }
        public int NewsModuleID { get; set; }
        public string Theme { get; set; }
        public string ThemeStyle { get; set; }
        public string HTMLTemplate { get; set; }
        public bool Imported { get; set; }
        public bool ShowActionBar { get; set; }
        public bool ShowGoingUsers { get; set; }
        public bool ShowNotGoingUsers { get; set; }
        public bool ShowMaybeGoingUsers { get; set; }

        #endregion
    }
}
