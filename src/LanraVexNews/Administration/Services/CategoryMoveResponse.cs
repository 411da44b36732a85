/*
 * Returns the category list after a move. The constructor sets the list and sets Message to an
 * empty string.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using EvriRen.Modules.LanraVexNews.Administration.Services;

namespace EvriRen.Modules.LanraVexnews.Administration.Services
{
    [DataContract]
    public class CategoryMoveResponse : CategoryListResponse
    {
        public CategoryMoveResponse(List<CategoryDto> categoryDtoList)
            : base()
        {
            this.CategoryDtoList = categoryDtoList;
            this.Message = string.Empty;
        }
    }
}
