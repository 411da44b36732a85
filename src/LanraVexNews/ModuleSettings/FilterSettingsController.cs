/*
 * Empty class whose only member is a parameterless constructor that does nothing.
 */
using System.Web;
using EvriRen.Modules.LanraVexNews;


namespace EvriRen.Modules.LanraVexnews.ModuleSettings
{
    public class FilterSettingsController
    {
        public FilterSettingsController()
        {
        }
    }
}
