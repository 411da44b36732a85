/*
 * Carries one theme-selection payload for data-contract serialization: one ThemeData and seven
 * TemplateData slots, each serialized under a member name equal to its property name.
 */
using System;
using System.Runtime.Serialization;

namespace EvriRen.Modules.LanraVexNews.ThemeSelection
{
    /// <summary>
    /// DataContract means data-contract serializers write only the members marked DataMember, and
    /// Serializable also allows runtime serialization of the same type.
    /// </summary>
    [Serializable]
    [DataContract]
    public class SaveData
    {
        /// <summary>
        /// Each Name fixes the serialized key, so renaming a property keeps old payloads readable,
        /// while changing a Name breaks them.
        /// </summary>
        [DataMember(Name="savedThemeData")]
        public ThemeData savedThemeData { get; set; }

        [DataMember(Name="selectedTheme")]
        public TemplateData selectedTheme { get; set; }

        [DataMember(Name="selectedTemplate")]
        public TemplateData selectedTemplate { get; set; }

        [DataMember(Name="selectedDocumentTemplate")]
        public TemplateData selectedDocumentTemplate { get; set; }

        [DataMember(Name="selectedLinksTemplate")]
        public TemplateData selectedLinksTemplate { get; set; }

        [DataMember(Name="selectedRelatedArticlesTemplate")]
        public TemplateData selectedRelatedArticlesTemplate { get; set; }

        [DataMember(Name = "selectedCommentsTemplate")]
        public TemplateData selectedCommentsTemplate { get; set; }

        [DataMember(Name="selectedDisplayStyleTemplate")]
        public TemplateData selectedDisplayStyleTemplate { get; set; }
    }
}
