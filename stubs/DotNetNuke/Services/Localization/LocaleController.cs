// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
// A portal kept in memory has one language, its default one.
using System.Collections.Generic;
using System.Globalization;
using DotNetNuke.Entities.Portals;

namespace DotNetNuke.Services.Localization
{
    public class LocaleController
    {
        public Dictionary<string, Locale> GetLocales(int portalId)
        {
            var locales = new Dictionary<string, Locale>();
            PortalInfo portal = new PortalController().GetPortal(portalId);
            if (portal != null && !string.IsNullOrEmpty(portal.DefaultLanguage))
            {
                locales.Add(portal.DefaultLanguage, new Locale
                {
                    Code = portal.DefaultLanguage,
                    Text = new CultureInfo(portal.DefaultLanguage).NativeName
                });
            }
            return locales;
        }
    }
}
