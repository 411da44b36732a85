/*
 * Abstract holder for filter values: an item range, optional category, user and group ids, and a
 * locale code, with no logic of its own.
 */
using System.Web;
using EvriRen.Modules.LanraVexNews;

namespace EvriRen.Modules.LanraVexnews.ModuleSettings
{
    /// <summary>
    /// For LanraVex internal use only
    /// </summary>
    public abstract class DynamicFilterSettings
    {

        /// <summary>
        /// Nothing here keeps ItemsFrom at or below ItemsTo.
        /// </summary>
        public int ItemsFrom { get; set; }
        public int ItemsTo { get; set; }
        public int? CategoryId { get; set; }
        public int? DnnUserId { get; set; }
        public int? DnnGroupId { get; set; }
        public string LocaleCode { get; set; }

    }
}
