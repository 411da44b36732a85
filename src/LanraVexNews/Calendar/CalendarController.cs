/*
 * Returns one module's calendar settings, checking a cache keyed by portal and module before
 * asking a repository that all instances share. Results that are not null are put in the cache.
 * Saving writes straight to the repository and leaves any cached entry in place until
 * ClearSettingsCache runs for the same ids.
 */
namespace EvriRen.Modules.LanraVexNews.Calendar
{
    public sealed class CalendarController
    {
        #region Fields

        private static readonly ICalendarRepository calendarRepository = new CalendarDB();

        #endregion

        #region Cache

        private static string GetCacheKey(int portalId, int moduleId)
        {
            // For portal 0 and module 385 the key is "Cache_CalendarSetting_0_385"; GetSettings
            // and ClearSettingsCache must build it the same way.
            return "Cache_CalendarSetting_" + portalId + "_" + moduleId;
        }

        #endregion

        #region Methods
        public CalendarSettings GetSettings(int portalId, int moduleId)
        {
            var calendarSetting =
                 DotNetNuke.Common.Utilities.DataCache.GetCache(GetCacheKey(portalId, moduleId));

            if (calendarSetting == null)
            {
                var settings = calendarRepository.Get(moduleId);

                // A null result is not cached, so every later call for that module queries the
                // repository again.
                if (settings != null)
                {
                    edsCacheManager.SetCache(GetCacheKey(portalId, moduleId), settings);
                }

                return settings;
            }
            // The as cast gives null, not an exception, if the cached object is of another type.
            return (calendarSetting as CalendarSettings); //return the instance of the object.
        }

        public void SaveSettings(int portalId, CalendarSettings calendarSettings)
        {
            calendarRepository.CreateOrUpdate(calendarSettings);
        }

        public static void ClearSettingsCache(int portalId, int moduleId)
        {
            edsCacheManager.ClearCache(GetCacheKey(portalId, moduleId));
        }


        #endregion
    }
}
