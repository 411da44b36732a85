/*
 * Names the three link kinds a category can carry; DataContract serialization uses the lowercase
 * EnumMember names rather than the C# names.
 */
using System.Runtime.Serialization;

namespace EvriRen.Modules.LanraVexnews.Administration.Services
{
    [DataContract(Name = "categoryLinkType")]
    public enum CategoryLinkType
    {
        [EnumMember(Value = "none")]
        None = 0,
        [EnumMember(Value = "url")]
        Url = 1,
        [EnumMember(Value = "pageOnSite")]
        PageOnSite = 2
    }
}
