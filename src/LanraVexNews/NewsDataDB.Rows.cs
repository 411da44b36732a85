using System;
using System.Data;
using Newtonsoft.Json;

namespace EvriRen.Modules.LanraVexNews
{
    /// <summary>
    /// The helpers the article readers call to turn one text column of a result row into the
    /// article's values. Each takes the column as the reader passes it (DBNull arrives as "").
    /// </summary>
    public static partial class NewsDataDB
    {
        /// <summary>
        /// True when the current result set has a column of that name, in any case.
        /// </summary>
        private static bool IsDataReaderColumnExists(IDataRecord reader, string columnName)
        {
            for (int i = 0; i < reader.FieldCount; i++)
            {
                if (string.Equals(reader.GetName(i), columnName, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Adds one category per id of a comma-separated list such as "3,7,12"; the article only
        /// knows the ids, so each category is given the article's portal and no name.
        /// </summary>
        private static void AddCategoryToArticle(Article article, string categoryIds)
        {
            foreach (string id in categoryIds.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int categoryId;
                if (int.TryParse(id.Trim(), out categoryId))
                    article.Categories.Add(new Article.Category(categoryId, article.PortalID, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty));
            }
        }

        /// <summary>
        /// The column holds the article's permission flags and author counts as one JSON object;
        /// its members are copied onto the article's properties of the same name.
        /// </summary>
        private static void SetPermissionsAndAuthorFreqFromJSON(Article article, string json)
        {
            if (!string.IsNullOrEmpty(json))
                JsonConvert.PopulateObject(json, article);
        }

        /// <summary>
        /// The ids of the users given rights on the article one by one.
        /// </summary>
        private static void SetPermissionsBy(Article article, string userIds)
        {
            article.PermissionUserIDs = userIds;
        }

        /// <summary>
        /// "1" grants editing, as in the other permission columns.
        /// </summary>
        private static void SetUserCanEditFromSecurity(Article article, string value)
        {
            article.UserCanEdit = value == "1";
        }

        private static void SetEditDateStyleMode(Article article, string mode)
        {
            article.EditDateStyleMode = mode;
        }

        /// <summary>
        /// "Y" means yes, as in the permission columns of the same result.
        /// </summary>
        private static void SetAjaxDataYN(Article article, string value)
        {
            article.AjaxData = value == "Y";
        }

        private static void SetAjaxMasonryRenderDataYN(Article article, string value)
        {
            article.AjaxMasonryRenderData = value == "Y";
        }

        private static void AddAdditionalFields(Article article, string additionalFields)
        {
            article.AdditionalFields = additionalFields;
        }

        private static void SetSocialMediaReferences(Article article, string references)
        {
            article.SocialMediaReferences = references;
        }

        private static void SetVideoPlaylistType(Article article, string playlistType)
        {
            article.VideoPlaylistType = playlistType;
        }

        /// <summary>
        /// The locale the article row was read in.
        /// </summary>
        private static void SetLocaleProperties(Article article, string localeCode)
        {
            article.LocaleCode = localeCode;
        }

        private static void SetCustomPortalField(Article article, string value)
        {
            article.CustomPortalField = value;
        }

        /// <summary>
        /// The column lists the addresses the event can be answered at, separated by ',' or ';';
        /// the first one is the contact address until the ContactEmail column gives one.
        /// </summary>
        private static void ConvertEmailPossibilities(Article article, string emailPossibilities)
        {
            string[] emails = emailPossibilities.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
            if (emails.Length > 0)
                article.ContactEmail = emails[0].Trim();
        }
    }
}
