using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace EvriRen.Modules.LanraVexNews.Categories
{
    
    /// <summary>
    /// Category CSS Class Creator Class
    /// </summary>
    public sealed class CategoryCssClass
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="CategoryCssClass"/> class.
        /// </summary>
        public CategoryCssClass()
        {
           dictCategoryCssClassName = new Dictionary<int, string>();
        }
        #endregion

        #region Private Properties
        private Dictionary<int, string> dictCategoryCssClassName;
        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the category CSS class name.
        /// </summary>
        /// <param name="categories">The categories element; its last child category is used.</param>
        /// <returns>The built string</returns>
        public string GetCategoryCssClass(XElement categories)
        {
            // An element with no content yields an empty class name rather than an exception.
            if (categories == null || categories.IsEmpty)
            {
                return string.Empty; 
            }

            XElement elCategory;
            // Only the last child category determines the class; earlier ones are ignored.
            elCategory = categories.Elements().LastOrDefault();
            if (elCategory == null)
            {
                return string.Empty;
            }
            // The id, name and color attributes are required; a missing one throws, and a
            // non-numeric id throws a format exception.
            int categoryId = Convert.ToInt32(elCategory.Attribute("id").Value);
            // Cached by ID, so a category whose name or color changes later keeps its first
            // computed class for this instance.
            if (dictCategoryCssClassName.ContainsKey(categoryId))
            {
                return dictCategoryCssClassName[categoryId];
            }
            else
            {
                // For name "Local News" and color "red" this gives the cleaned name, a space, then
                // "red" as two classes.
                string cssClass =
                    StringHelpers.CleanCssClassName(elCategory.Attribute("name").Value) + " " +
                    elCategory.Attribute("color").Value;
                dictCategoryCssClassName.Add(categoryId, cssClass);
                return cssClass;
            }
        }
        #endregion
    }
}
