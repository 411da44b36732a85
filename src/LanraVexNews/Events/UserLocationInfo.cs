/*
 * Holds a user's country and region keys and names next to the portal store's own country and
 * region, plus two flags about the user's location.
 */
using System.Web;

namespace EvriRen.Modules.LanraVexNews.Events
{
  public sealed class UserLocationInfo
  {
    public UserLocationInfo()
    {
      // Both flags start true, so a false value has to be set explicitly.
      Exists = true;
      UserHasDefinedCountry = true;
    }

    public bool Exists { get; set; }
    public string CountryKey { get; set; }
    public string CountryName { get; set; }
    public string RegionKey { get; set; }
    public string RegionName { get; set; }
    public bool UserHasDefinedCountry { get; set; }
    public string PortalStoreCountryKey { get; set; }
    public string PortalStoreCountryName { get; set; }
    public string PortalStoreRegionKey { get; set; }
    public string PortalStoreRegionName { get; set; }
  } // END class UserLocationInfo
}
