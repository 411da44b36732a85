using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace EvriRen.Modules.LanraVexNews.Categories
{
   
    /// <summary>
    /// Article Category CSS Class
    /// </summary>
    public sealed class ArticleCategoryCssClass
    {
        #region Public Properties

        /// <summary>
        /// The category css name dictionary.
        /// </summary>
        public Dictionary<string, string> diCategoryCssClassName;
        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the CSS classes for the given categories.
        /// </summary>
        /// <param name="categories">The categories element.</param>
        /// <returns>The CSS classes for the categories.</returns>
        public string GetArticleCategoryCssClass(XElement categories)
        {
            string strCssClassName = string.Empty;
            // A null or empty element returns an empty string before the dictionary is touched.
            if (categories == null || categories.IsEmpty)
            {
                return string.Empty;
            }
            foreach (XElement elCategory in categories.Elements())
            {
                // Keys are the raw id attribute text, so "7" and "07" are cached separately.
                if (!diCategoryCssClassName.ContainsKey(elCategory.Attribute("id").Value))
                {
                    // For id "7" and name "Sports" this yields "articlecat_" + cleaned name +
                    // "_7", which keeps the class unique even when two names clean to the same
                    // text.
                    diCategoryCssClassName.Add(elCategory.Attribute("id").Value, "articlecat_" + StringHelpers.CleanCssClassName(elCategory.Attribute("name").Value) + "_" + elCategory.Attribute("id").Value);
                    strCssClassName += diCategoryCssClassName[elCategory.Attribute("id").Value] + " ";
                }
                else
                {
                    strCssClassName += diCategoryCssClassName[elCategory.Attribute("id").Value] + " ";
                }
            }
            // No child elements leave the string empty, and removing a character from it would
            // throw.
            if (strCssClassName.Length == 0)
            {
                return string.Empty;
            }
            // Drops the trailing space added after the last class.
            return strCssClassName.Remove(strCssClassName.Length - 1, 1);
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ArticleCategoryCssClass"/> class.
        /// </summary>
        public ArticleCategoryCssClass()
        {
            diCategoryCssClassName = new Dictionary<string, string>();
        } 
        #endregion
    }
}
