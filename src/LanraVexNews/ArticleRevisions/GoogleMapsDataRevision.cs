/*
 * Serializable snapshot of one map attached to an article revision: owner ids, coordinates,
 * display options, point data and an optional position.
 */
using System;

namespace EvriRen.Modules.LanraVexNews.ArticleRevisions {
    [Serializable]
    public class GoogleMapsDataRevision {

        public int GoogleMapID;
        public int PortalID;
        public int UserID;
        public bool Global;
        public DateTime DateAdded;
        public string Latitude;
        public string Longitude;
        public string MapType;
        public int MapZoom;
        public string Scrollwheel;
        public int MapWidth;
        public int MapHeight;
        public string PointData;
        public string FullToken;
        /// <summary>
        /// Nullable, so a stored map may carry no position at all.
        /// </summary>
        public int? Position;

    }
}
