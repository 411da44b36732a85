/*
 * Holds one theme option as a label and value, plus template lists for articles, documents, links,
 * related articles, comments and display styles, serialized by data contract.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Web;

namespace EvriRen.Modules.LanraVexNews.ThemeSelection
{
    [DataContract]
    [Serializable]
    public class ThemeData
    {
        /// <summary>
        /// The DataMember names set the lower-camel-case keys used when serialized; for example,
        /// the TemplateData list appears as templateData.
        /// </summary>
        [DataMember(Name = "label")]
        public string Label { get; set; }
        [DataMember(Name = "value")]
        public string Value { get; set; }
        [DataMember(Name = "templateData")]
        public List<TemplateData> TemplateData { get; set; }
        [DataMember(Name = "documentsTemplateData")]
        public List<TemplateData> DocumentsTemplateData { get; set; }
        [DataMember(Name = "linksTemplateData")]
        public List<TemplateData> LinksTemplateData { get; set; }
        [DataMember(Name = "relatedArticlesTemplateData")]
        public List<TemplateData> RelatedArticlesTemplateData { get; set; }
        [DataMember(Name = "commentsTemplateData")]
        public List<TemplateData> CommentsTemplateData { get; set; }
        [DataMember(Name = "displayStyleData")]
        public List<TemplateData> DisplayStyleData { get; set; }
    }
}
