/*
 * Serializable template entry pairing a label and value with a template type, serialized under the
 * keys label, value and templateType.
 */
using System;
using System.Runtime.Serialization;

namespace EvriRen.Modules.LanraVexNews.ThemeSelection
{
    [DataContract]
    [Serializable]
    public class TemplateData
    {
        [DataMember(Name = "label")]
        public string Label { get; set; }

        [DataMember(Name = "value")]
        public string Value { get; set; }

        [DataMember(Name = "templateType")]
        public string TemplateType { get; set; }
    }
}
