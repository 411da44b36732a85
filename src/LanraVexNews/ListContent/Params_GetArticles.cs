using System;
using System.Linq;
using DotNetNuke.Entities.Portals;

// ReSharper disable once CheckNamespace
namespace EvriRen.Modules.LanraVexNews.ListContent
{
    /// <summary>
    /// Object for sending parameters defining conditions for getting list of articles
    /// </summary>
    public class Params_GetArticles : Params_GetArticles_Count
    {
        private string _OrderByColumnName;

        /// <summary>
        /// Column name that is used for sorting articles
        /// </summary>
        public string OrderByColumnName
        {
            get { return _OrderByColumnName; }
            set { _OrderByColumnName = value; }
        }


        private string _OrderByDirection;

        /// <summary>
        /// Direction of sorting articles (from lower to higher value or in reverse)
        /// </summary>
        public string OrderByDirection
        {
            get { return _OrderByDirection; }
            set { _OrderByDirection = value; }
        }


        private int? _OrderByCustomFieldId;

        /// <summary>
        /// Id of used custom field if articles should be sorted by this custom field
        /// </summary>
        public int? OrderByCustomFieldId
        {
            get { return _OrderByCustomFieldId; }
            set { _OrderByCustomFieldId = value; }
        }


        private int _ItemsFrom;

        /// <summary>
        /// Number of item (position within displayed list) from which start displaying this page
        /// </summary>
        public int ItemsFrom
        {
            get { return _ItemsFrom; }
            set { _ItemsFrom = value; }
        }


        private int _ItemsTo;

        /// <summary>
        /// Number of item (position within displayed list) to which should be items displayed in this page
        /// </summary>
        public int ItemsTo
        {
            get { return _ItemsTo; }
            set { _ItemsTo = value; }
        }
        /// <summary>
        /// Carried alongside OrderByColumnName as a separate sort value and passed through without
        /// being read here.
        /// </summary>
        private string _FirstOrderBy;

        /// <summary>
        /// Some parameter for sorting dates not used here
        /// </summary>
        public string FirstOrderBy
        {
            get { return _FirstOrderBy; }
            set { _FirstOrderBy = value; }
        }

        /// <summary>
        /// Class constructor, calls constructor with parameters in base class and sets default values
        /// </summary>
        /// <param name="portalSettings">DotNetNuke PortalSettings for any current portal</param>
        public Params_GetArticles(PortalSettings portalSettings) : base(portalSettings)
        {
            // The default sort is by creation date, newest first, showing items 1 to 5 inclusive
            // (five items), unless the caller overrides these values.
            this.OrderByColumnName = "CreatedDate";
            this.OrderByDirection = "desc";
            // ItemsFrom starts at 1, not 0. For a page size of 5, page 3 covers items 11 to 15.
            this.ItemsFrom = 1;
            this.ItemsTo = 5;
        }
    }
}
