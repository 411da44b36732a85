/*
 * Response that returns a list of category locale entries under "categoryLocales", plus the
 * message fields inherited from MessageResponse.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using EvriRen.Modules.LanraVexNews.Administration.Services;

namespace EvriRen.Modules.LanraVexnews.Administration.Services
{
    [DataContract]
    public class CategoryLocalesResponse : MessageResponse
    {
        [DataMember(Name = "categoryLocales")]
        public List<CategoryLocaleDto> CategoryLocaleDtoList { get; set; }
    }
}
