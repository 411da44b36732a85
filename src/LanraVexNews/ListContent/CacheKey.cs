using System.Web;

namespace EvriRen.Modules.LanraVexNews.ListContent
{
    public struct CacheKey
    {
        #region Struct implementation

        /// <summary>
        /// The key holds only portal and module; GetArticles adds the item range and the user.
        /// </summary>
        public string PageContentDefault(int portalId, int moduleId)
        {
            return $"PageContentDefault_Default_{portalId}_{moduleId}";
        }

        #endregion Struct implementation
    }
}
