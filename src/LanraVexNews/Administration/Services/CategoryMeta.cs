/*
 * Wraps a CategoryDto with flat id, name and parent fields, which are copied once in the
 * constructor and do not follow later changes to the DTO.
 */
using EvriRen.Modules.LanraVexNews.Categories;
using System.Runtime.Serialization;

namespace EvriRen.Modules.LanraVexnews.Administration.Services
{
    [DataContract(Name = "categoryMeta")]
    public class CategoryMeta
    {
        [DataMember(Name = "id")]
        public int Id { get; set; }
        [DataMember(Name = "name")]
        public string Name { get; set; }
        [DataMember(Name = "parent")]
        public int? Parent { get; set; }
        [DataMember(Name = "category")]
        public CategoryDto CategoryDto { get; set; }

        public CategoryMeta(CategoryDto categoryDto)
        {
            this.CategoryDto = categoryDto;

            // A missing id becomes 0. Parent stays null for top-level categories.
            this.Id = this.CategoryDto.CategoryID.HasValue ? this.CategoryDto.CategoryID.Value : 0;
            this.Name = this.CategoryDto.CategoryName;
            if (this.CategoryDto.ParentCategoryID.HasValue)
            {
                this.Parent = this.CategoryDto.ParentCategoryID.Value;
            }
        }
    }
}
