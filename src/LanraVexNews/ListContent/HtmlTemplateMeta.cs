/*
 * A serializable record that pairs one HTML template string with five boolean flags that mark
 * which optional blocks accompany it.
 */
using System;

namespace EvriRen.Modules.LanraVexNews.ListContent
{
    [Serializable]
    public class HtmlTemplateMeta
    {
        public bool IncludeAddThis { get; set; }
        public bool IncludeContactForm { get; set; }
        public bool IncludeAuthorFullInfo { get; set; }
        public bool IncludeGravityGallery { get; set; }
        public bool IncludeSecondaryList { get; set; }

        public string TemplateHtml { get; set; }
    }
}
