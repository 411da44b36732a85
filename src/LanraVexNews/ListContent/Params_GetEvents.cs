using System;
using System.Linq;
using DotNetNuke.Entities.Portals;

// ReSharper disable once CheckNamespace
namespace EvriRen.Modules.LanraVexNews.ListContent
{
    /// <summary>
    /// Object for sending parameters defining conditions for getting list of events
    /// </summary>
    public class Params_GetEvents : Params_GetEvents_Count
    {
        
        private string _OrderByColumnName;

        /// <summary>
        /// Column name that is used for sorting events
        /// </summary>
        public string OrderByColumnName
        {
            get { return _OrderByColumnName; }
            set { _OrderByColumnName = value; }
        }


        private string _OrderByDirection;

        /// <summary>
        /// Direction of sorting events (from lower to higher value or in reverse)
        /// </summary>
        public string OrderByDirection
        {
            get { return _OrderByDirection; }
            set { _OrderByDirection = value; }
        }


        private int? _OrderByCustomFieldId;

        /// <summary>
        /// Id of used custom field if events should be sorted by this custom field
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
        /// Passed through unchanged alongside the main sort column.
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
        public Params_GetEvents(PortalSettings portalSettings) : base(portalSettings)
        {
            // Defaults match Params_GetArticles: sort by creation date, newest first, items 1 to
            // 5. Keep the two in step so articles and events page the same way.
            this.OrderByColumnName = "CreatedDate";
            this.OrderByDirection = "desc";
            // Positions are 1-based and both ends are included. For example, items 6 to 10 make
            // the second page of 5.
            this.ItemsFrom = 1;
            this.ItemsTo = 5;
        }
    }
}
