/*
 * Converts between the category object exchanged with the administration client and the module's
 * Category entity. CategoryDtoToCategory builds an entity for a given portal, replacing missing
 * values with defaults, HTML-encoding the description and packing the chosen link into the single
 * CategoryURL string. CreateFrom reverses the mapping: it decodes the description, builds an
 * indented name from Level and recovers the link type by parsing CategoryURL. Both methods read
 * CategoryURL the same way: an empty value means no link, an integer is a page id, and any other
 * text is a custom URL.
 */
using System;
using System.Runtime.Serialization;
using System.Web;

namespace EvriRen.Modules.LanraVexnews.Administration.Services
{
    /// <summary>
    /// This object holds all the information for a category
    /// </summary>
    [DataContract(Name = "category")]
    public class CategoryDto
    {
        public CategoryDto()
        {
            // CategoryLinkCustomUrl starts as an empty string rather than null, because CreateFrom
            // only assigns it for custom URL links.
            this.CategoryLinkCustomUrl = string.Empty;
        }

        [DataMember(Name = "id")]
        public int? CategoryID { get; set; }
        [DataMember(Name = "name")]
        public string CategoryName { get; set; }
        [DataMember(Name = "description")]
        public string CategoryText { get; set; }
        [DataMember(Name = "parentId")]
        public int? ParentCategoryID { get; set; }
        [DataMember(Name = "categoryImageName")]
        public string CategoryImage { get; set; }
        [DataMember(Name = "color")]
        public string Color { get; set; }
        [DataMember(Name = "indentedName")]
        public string IndentedName { get; set; }
        [DataMember(Name = "level")]
        public int Level { get; set; }
        [DataMember(Name = "categoryLinkType")]
        public CategoryLinkType CategoryLinkType { get; set; }
        [DataMember(Name = "categoryLinkPageOnSite")]
        public int? CategoryLinkPageOnSite { get; set; }
        [DataMember(Name = "categoryLinkCustomUrl")]
        public string CategoryLinkCustomUrl { get; set; }

        /// <summary>
        /// Missing id and parent become 0, so a new category with CategoryID null maps to
        /// CategoryID 0. Position and Level are set to 0 here whatever the DTO holds.
        /// </summary>
        public EvriRen.Modules.LanraVexNews.Categories.Category CategoryDtoToCategory(int portalId)
        {
            EvriRen.Modules.LanraVexNews.Categories.Category category = new EvriRen.Modules.LanraVexNews.Categories.Category()
            {
                CategoryID = this.CategoryID.HasValue ? this.CategoryID.Value : 0,
                PortalID = portalId,
                CategoryName = this.CategoryName ?? string.Empty,
                Position = 0,
                ParentCategoryID = this.ParentCategoryID.HasValue ? this.ParentCategoryID.Value : 0,
                Level = 0,
                CategoryImage = this.CategoryImage ?? string.Empty,
                CategoryText = string.IsNullOrEmpty(this.CategoryText) ? string.Empty : System.Web.HttpUtility.HtmlEncode(this.CategoryText),
                Color = string.IsNullOrEmpty(this.Color) ? "#000000" : this.Color
            };

            // The link type decides what CategoryURL holds. A custom URL is stored as typed, and a
            // page on the site is stored as its id in digits (page 42 becomes "42"). CreateFrom
            // tells these two apart only by whether the string parses as an integer.
            if (this.CategoryLinkType == Administration.Services.CategoryLinkType.None)
            {
                category.CategoryURL = null;
            }
            else if (this.CategoryLinkType == Administration.Services.CategoryLinkType.Url)
            {
                category.CategoryURL = this.CategoryLinkCustomUrl;
            }
            else if (this.CategoryLinkPageOnSite.HasValue)
            {
                category.CategoryURL = this.CategoryLinkPageOnSite.Value.ToString();
            }
            else
            {
                // Reached when the link type is PageOnSite but no page was chosen, so no link is
                // stored.
                category.CategoryURL = null;
            }
            return category;
        }

        /// <summary>
        /// Fills this DTO from a stored entity. The description is HTML-decoded to undo the
        /// encoding applied in CategoryDtoToCategory.
        /// </summary>
        public void CreateFrom(EvriRen.Modules.LanraVexNews.Categories.Category category)
        {
            this.CategoryID = category.CategoryID;
            this.CategoryName = string.IsNullOrEmpty(category.CategoryName) ? string.Empty : category.CategoryName;
            this.CategoryText = string.IsNullOrEmpty(category.CategoryText) ? string.Empty : System.Web.HttpUtility.HtmlDecode(category.CategoryText);
            // A parent id of 0 marks a top-level category and is sent to the client as null.
            this.ParentCategoryID = category.ParentCategoryID == 0 ? (int?)null : category.ParentCategoryID;
            this.Level = category.Level;

            // Adds one "--" prefix per level, so a category "News" at Level 2 becomes "----News".
            // At Level 0 the plain name is used.
            this.IndentedName = this.CategoryName;
            if (this.Level > 0)
            {
                for (int i = 0; i < this.Level; i++)
                {
                    this.IndentedName = "--" + this.IndentedName;
                }
            }

            this.Color = string.IsNullOrEmpty(category.Color) ? "#000000" : category.Color;
            this.CategoryImage = string.IsNullOrEmpty(category.CategoryImage) ? string.Empty : category.CategoryImage;

            // An empty or null URL means no link. CategoryLinkPageOnSite and CategoryLinkCustomUrl
            // keep the values they already had.
            if (string.IsNullOrEmpty(category.CategoryURL))
            {
                this.CategoryLinkType = CategoryLinkType.None;
                return;
            }

            int tabId;
            // Any value that parses as an integer is taken as a page id on the site.
            if (Int32.TryParse(category.CategoryURL, out tabId))
            {
                this.CategoryLinkType = CategoryLinkType.PageOnSite;
                this.CategoryLinkPageOnSite = tabId;
                return;
            }

            // Any other non-empty value is taken as a custom URL.
            this.CategoryLinkType = CategoryLinkType.Url;
            this.CategoryLinkCustomUrl = category.CategoryURL;
        }

    }
}
