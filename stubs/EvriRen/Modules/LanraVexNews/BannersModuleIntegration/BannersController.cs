// Stand-in for the banners (ad) module that the list pages hand their HTML to (an ad service;
// plain stand-in): no banners module is installed here, so the HTML comes back as it was.
using System.Collections.Generic;
using System.Web;

namespace EvriRen.Modules.LanraVexNews.BannersModuleIntegration
{
    public static class BannersController
    {
        public static string ReplaceBannersModuleToken(HttpRequest request, int portalId, int moduleId, string homeDirectory, string html, int itemIndex, ref List<int> bannerIds)
        {
            return html;
        }
    }
}
