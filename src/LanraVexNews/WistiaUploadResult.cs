/*
 * Holds the fields read from a Wistia upload result, with lowercase property names matching the
 * result's keys, and a thumbnail whose URL can have its query string stripped.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.Configuration;
using System.Collections.Generic;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Profile;
using Newtonsoft.Json;
using DotNetNuke.Services.Log.EventLog;

namespace EvriRen.Modules.LanraVexNews
{
    public class WistiaThumbnail
    {
        public string url { get; set; }

        /// <summary>
        /// Cuts the URL at the first '?', so "a.jpg?x=1" gives "a.jpg"; a URL without '?' comes
        /// back unchanged.
        /// </summary>
        public static string ClearThumbnailUrlParameters(string url)
        {
            int i = url.IndexOf('?');
            if (i == -1)
                return url;

            return url.Remove(i);
        }

        public void ClearThumbnailUrlParameters()
        {
            url = ClearThumbnailUrlParameters(url);
        }

        public override string ToString()
        {
            return this.url;
        }
    }

    public class WistiaUploadResult
    {
        public int id { get; set; }
        public string type { get; set; }
        public string hashed_id { get; set; }
        public WistiaThumbnail thumbnail { get; set; }

        public string filename { get; set; }
    }
}
