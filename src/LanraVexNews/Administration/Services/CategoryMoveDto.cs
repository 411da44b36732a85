/*
 * Request describing a move of one category from its old parent to a new parent and position.
 */
using System.Runtime.Serialization;

namespace EvriRen.Modules.LanraVexnews.Administration.Services
{
    [DataContract(Name = "CategoryMoveDto")]
    public class CategoryMoveDto
    {
        /// <summary>
        /// PortalId is not part of the serialized contract, so the request body cannot fill it.
        /// </summary>
        [IgnoreDataMember]
        public int PortalId { get; set; }
        [DataMember(Name = "categoryId")]
        public int CategoryId { get; set; }
        [DataMember(Name = "oldParentCategoryId")]
        public int OldParentCategoryId { get; set; }
        [DataMember(Name = "newParentCategoryId")]
        public int NewParentCategoryId { get; set; }
        [DataMember(Name = "newParentCategory_ParentId")]
        public int NewParentCategory_ParentId { get; set; }
        [DataMember(Name = "newCategoryPosition")]
        public int NewCategoryPosition { get; set; }
    }
}
