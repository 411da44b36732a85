/*
 * Holds the settings tree google.maps.api, which carries a key and a list of library names, plus
 * the name of the global instance, which defaults to "edsJS". Each constructor creates the next
 * level down, so a newly built EdsJsSettings has no null link in that chain.
 */
using System.Collections.Generic;

namespace EvriRen.Modules.LanraVexNews.EdsJs
{
    public class EdsJsSettings
    {
        public string instanceGlobal;
        public GoogleSettings google;

        public EdsJsSettings()
        {
            instanceGlobal = "edsJS";
            google = new GoogleSettings();
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so google.maps.api exists before its key
        /// and libraries are set. The passed list is stored as given, so a null argument replaces
        /// the empty default list.
        /// </summary>
        public EdsJsSettings(string instanceGlobal, string mapsApiKey, List<string> libraries)
            : this()
        {
            this.instanceGlobal = instanceGlobal;
            google.maps.api.key = mapsApiKey;
            google.maps.api.libraries = libraries;
        }
    }

    public class GoogleSettings
    {
        public GoogleMapsSettings maps;

        public GoogleSettings()
        {
            maps = new GoogleMapsSettings();
        }
    }

    public class GoogleMapsSettings
    {
        public GoogleMapsApiSettings api;

        public GoogleMapsSettings()
        {
            api = new GoogleMapsApiSettings();
        }
    }

    public class GoogleMapsApiSettings
    {
        public string key;
        public List<string> libraries;

        public GoogleMapsApiSettings()
        {
            key = "";
            libraries = new List<string>();
        }
    }
}
