/*
 * Reply carrying a success flag and the affected category, serialized under "success" and
 * "category".
 */
using System.Runtime.Serialization;

namespace EvriRen.Modules.LanraVexnews.Administration.Services
{
    [DataContract]
    public class CategoryResponse
    {
        [DataMember(Name = "success")]
        public bool Success { get; set; }
        [DataMember(Name = "category")]
        public CategoryDto CategoryDto { get; set; }

        public CategoryResponse()
        {

        }
    }
}
