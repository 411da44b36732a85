/*
 * Theme settings for lists: a templates folder, a style, the main HTML template and separate
 * templates for documents, links, related articles and comments. Here String and string are the
 * same type.
 */
using System;

namespace EvriRen.Modules.LanraVexNews.ListContent
{
    public interface IListTheme
    {
        string TemplatesFolder          { get; set; }
        string ThemeStyle               { get; set; }
        String HtmlTemplate             { get; set; }
        string ListDocumentsTemplate    { get; set; }
        string ListLinksTemplate        { get; set; }
        string ListRelatedArticlesTemplate    { get; set; }
        string ListCommentsTemplate     { get; set; }
    }
}
