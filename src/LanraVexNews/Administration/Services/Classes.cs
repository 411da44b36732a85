/*
 * Defines data-contract types for the administration services, and each DataMember name sets the
 * key used when serialized, so payloads carry keys such as "localeCode" instead of the property
 * names. CategoryListResponse extends MessageResponse, so a category list travels with the success
 * flag and message.
 */
using System.Runtime.Serialization;
using System.Collections.Generic;
using EvriRen.Modules.LanraVexnews.Administration.Services;

namespace EvriRen.Modules.LanraVexNews.Administration.Services
{
    [DataContract]
    public class KeyValueItem
    {
        public KeyValueItem()
        {
        }

        public KeyValueItem(string key, string value)
        {
            Key = key;
            Value = value;
        }

        [DataMember(Name = "key")]
        public string Key { get; set; }

        [DataMember(Name = "value")]
        public string Value { get; set; }
    }

    [DataContract]
    public class CategoryLocaleDto
    {
        public CategoryLocaleDto()
        {
            // Starts as an empty string, so a locale that never sets a custom URL holds an empty
            // string rather than null.
            CategoryLinkCustomUrl = string.Empty;
        }

        [DataMember(Name = "id")]
        public int CategoryID { get; set; }

        [DataMember(Name = "localeCode")]
        public string LocaleCode { get; set; }

        [DataMember(Name = "name")]
        public string CategoryName { get; set; }

        [DataMember(Name = "description")]
        public string CategoryText { get; set; }

        [DataMember(Name = "categoryLinkType")]
        public CategoryLinkType CategoryLinkType { get; set; }

        [DataMember(Name = "categoryLinkPageOnSite")]
        public int? CategoryLinkPageOnSite { get; set; }

        [DataMember(Name = "categoryLinkCustomUrl")]
        public string CategoryLinkCustomUrl { get; set; }
    }

    [DataContract]
    public class MessageResponse
    {
        public MessageResponse()
        {
            // Message defaults to empty, so a response that only sets Success still carries a
            // non-null message.
            Message = string.Empty;
        }

        [DataMember(Name = "success")]
        public bool Success { get; set; }

        [DataMember(Name = "message")]
        public string Message { get; set; }
    }

    [DataContract]
    public class CategoryListResponse : MessageResponse
    {
        /// <summary>
        /// No constructor here creates the list, so it stays null until assigned.
        /// </summary>
        [DataMember(Name = "categories")]
        public List<CategoryDto> CategoryDtoList { get; set; }
    }
}
