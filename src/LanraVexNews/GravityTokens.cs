/*
 * Finds gallery placeholders in a module's HTML template, then fills the bracketed tokens of
 * gallery header, footer and item templates with links, localized text, gallery title and
 * description, paging markup and per-item values. The scanner walks its own copy of the template.
 * Each pass pulls out one gallery token and recurses until none is left, so the caller's list
 * gathers the parameter text of each. The header and footer filler takes a list of token names and
 * applies each one to the markup in list order. The item filler reuses it with a filtered list and
 * no gallery info, then fills the brace placeholders of one media item.
 */
using DotNetNuke.Common;
using DotNetNuke.Entities.Tabs;
using DotNetNuke.Services.Localization;
using DotNetNuke.Services.Url.FriendlyUrl;
using System.Collections.Generic;
using System.Text;

namespace EvriRen.Modules.LanraVexNews
{
    /// <summary>
    /// Holds only static members; the session-state interface is a marker with no members to
    /// implement.
    /// </summary>
    public class GravityTokens : System.Web.SessionState.IRequiresSessionState

    {

        #region Gravity Gallery

        /// <summary>
        /// HtmlTemplate is passed by value, so the removals below only shrink this call's copy and
        /// leave the caller's template untouched; tokensList is the output. Matching is case
        /// sensitive and handles one token per call in a fixed order: every [TOP-MEDIAGALLERY token
        /// is taken before any capped one, and every capped one before any featured one.
        /// </summary>
        public static void ScanTemplateGravitiyGalleryTokens(string HtmlTemplate, ref List<string> tokensList)
        {
            if (HtmlTemplate.Contains("[TOP-MEDIAGALLERY"))
            {
                string toBeRemoved = HtmlTemplate.Substring(HtmlTemplate.IndexOf("[TOP-MEDIAGALLERY"));
                // Cuts the token at the first ] after its start; adding 1 to IndexOf keeps the
                // bracket itself in the cut.
                toBeRemoved = toBeRemoved.Substring(0, toBeRemoved.IndexOf("]") + 1);
                // Replace drops every identical copy of this token, so two equal tokens yield a
                // single entry, and each pass shrinks the template.
                HtmlTemplate = HtmlTemplate.Replace(toBeRemoved, "");
                toBeRemoved = toBeRemoved.Replace("[TOP-MEDIAGALLERY", "").Replace("]", "");
                if (toBeRemoved.Contains("--"))
                {
                    // Everything from the first -- on is dropped from the entry.
                    toBeRemoved = toBeRemoved.Substring(0, toBeRemoved.IndexOf("--"));
                }
                // Example: [TOP-MEDIAGALLERY7--note] is cut to 7--note and then to 7, which is
                // added without any prefix, unlike the other two kinds.
                tokensList.Add(toBeRemoved);
            }
            else if (HtmlTemplate.Contains("[capped-mediagallery"))
            {
                string toBeRemoved = HtmlTemplate.Substring(HtmlTemplate.IndexOf("[capped-mediagallery"));
                toBeRemoved = toBeRemoved.Substring(0, toBeRemoved.IndexOf("]") + 1);
                HtmlTemplate = HtmlTemplate.Replace(toBeRemoved, "");
                toBeRemoved = toBeRemoved.Replace("[capped-mediagallery", "").Replace("]", "");
                if (toBeRemoved.Contains("--"))
                {
                    toBeRemoved = toBeRemoved.Substring(0, toBeRemoved.IndexOf("--"));
                }
                // A capped token is listed under the lower-case top-mediagallery prefix:
                // [capped-mediagallery:3--x] becomes [top-mediagallery:3, with no closing bracket.
                tokensList.Add("[top-mediagallery" + toBeRemoved);
            }
            else if (HtmlTemplate.Contains("[featured-mediagallery"))
            {
                string toBeRemoved = HtmlTemplate.Substring(HtmlTemplate.IndexOf("[featured-mediagallery"));
                toBeRemoved = toBeRemoved.Substring(0, toBeRemoved.IndexOf("]") + 1);
                HtmlTemplate = HtmlTemplate.Replace(toBeRemoved, "");
                toBeRemoved = toBeRemoved.Replace("[featured-mediagallery", "").Replace("]", "");
                if (toBeRemoved.Contains("--"))
                {
                    toBeRemoved = toBeRemoved.Substring(0, toBeRemoved.IndexOf("--"));
                }
                // Featured tokens keep their own prefix, again without the closing bracket.
                tokensList.Add("[featured-mediagallery" + toBeRemoved);
            }

            // Recurses while any of the three prefixes remains; each call handles one more
            // distinct token text from the shrunken copy.
            if (HtmlTemplate.Contains("[TOP-MEDIAGALLERY") || HtmlTemplate.Contains("[capped-mediagallery") || HtmlTemplate.Contains("[featured-mediagallery"))
            {
                ScanTemplateGravitiyGalleryTokens(HtmlTemplate, ref tokensList);
            }
        }

        /// <summary>
        /// Runs once over tokensList and rewrites mediaHtml with the matching case for each entry.
        /// Entries with no case are skipped, and a repeated entry finds nothing left to replace.
        /// topGalleryInfo is read without a null check by [IMAGE-URL] when hasOnlyOneGallery is
        /// set, and by the four IF title and description tokens. A caller with no gallery info must
        /// therefore leave those tokens out of the list, as ReplaceItemTokens does.
        /// </summary>
        public static string ReplaceItemHeaderFooterTokens(string mediaHtml, List<string> tokensList, bool hasTopGallery,
            GalleryInfo topGalleryInfo, bool UseFriendlyUrls, int moduleID, int PortalID, StringBuilder sbPageingHtml, GravityGallerySettings gravitySettings,
            string socialParams, int UserID, bool hasOnlyOneGallery, string gravityResourceFile)
        {
            foreach (string token in tokensList)
            {

                switch (token)
                {

                    case "[IMAGE-URL]":
                        // Both ids of the linked gallery module must be set; otherwise the token
                        // becomes empty text.
                        if (gravitySettings.GravityModuleTabId != null && gravitySettings.GravityModuleModuleId != null)
                        {
                            string imageUrl = string.Empty;
                            // With a single gallery the link carries the module and gallery ids;
                            // otherwise it points only at the gallery module's tab.
                            if (hasOnlyOneGallery)
                            {
                                if (UseFriendlyUrls)
                                {
                                    string moduleParams = "?ModID=" + gravitySettings.GravityModuleModuleId.ToString()
                                        + "&GalleryId=" + topGalleryInfo.GalleryID;

                                    imageUrl = FriendlyUrlProvider.Instance().FriendlyUrl(
                                        new TabController().GetTab(gravitySettings.GravityModuleTabId.Value, PortalID, false), "DefaultPage.aspx?TabId=" + gravitySettings.GravityModuleTabId.ToString() + moduleParams);
                                }
                                else
                                {
                                    string[] moduleParams = new string[] { "ModID=" + gravitySettings.GravityModuleModuleId.ToString(),
                                                                                    "GalleryId=" + topGalleryInfo.GalleryID
                                                            };
                                    // Example: module 12 and gallery 5 give the query parts
                                    // ModID=12 and GalleryId=5 on tab GravityModuleTabId.
                                    imageUrl = Globals.NavigateURL(gravitySettings.GravityModuleTabId.Value, "", moduleParams);
                                }
                            }
                            else
                            {
                                if (UseFriendlyUrls)
                                {
                                    imageUrl = FriendlyUrlProvider.Instance().FriendlyUrl(
                                        new TabController().GetTab(gravitySettings.GravityModuleTabId.Value, PortalID, false), "DefaultPage.aspx?TabId=" + gravitySettings.GravityModuleTabId.ToString());
                                }
                                else
                                {
                                    imageUrl = Globals.NavigateURL(gravitySettings.GravityModuleTabId.Value, "");
                                }
                            }



                            mediaHtml = mediaHtml.Replace("[IMAGE-URL]", imageUrl);
                        }
                        else
                        {
                            mediaHtml = mediaHtml.Replace("[IMAGE-URL]", "");
                        }

                        break;

                    case "[IF-NOT-ALL-IMAGES]":
                        // Same test as [IMAGE-URL]: RemoveOnlyTokens is applied to the marker pair
                        // when the link target exists, RemovePartTokens when it does not.
                        if (gravitySettings.GravityModuleTabId != null && gravitySettings.GravityModuleModuleId != null)
                        {
                            StringHelpers.RemoveOnlyTokens("[IF-NOT-ALL-IMAGES]", "[ENDIF-NOT-ALL-IMAGES]", ref mediaHtml);
                        }
                        else
                        {
                            StringHelpers.RemovePartTokens("[IF-NOT-ALL-IMAGES]", "[ENDIF-NOT-ALL-IMAGES]", ref mediaHtml);
                        }
                        break;

                    case "[LOCALIZE]":
                        // The single [LOCALIZE] entry handles every [LOCALIZE-key] marker,
                        // whatever the key. 10 is the length of [LOCALIZE-, so the key starts
                        // right after it and runs to the next ].
                        while (mediaHtml.Contains("[LOCALIZE-"))
                        {
                            string localizeColumn = mediaHtml.Substring(mediaHtml.IndexOf("[LOCALIZE-") + 10);
                            localizeColumn = localizeColumn.Substring(0, localizeColumn.IndexOf("]"));
                            string localizedValue = Localization.GetString(localizeColumn, gravityResourceFile);
                            // Replace swaps all copies of this marker at once, and a null from
                            // GetString leaves empty text in their place. Example:
                            // [LOCALIZE-ViewAll] looks up ViewAll in gravityResourceFile.
                            mediaHtml = mediaHtml.Replace("[LOCALIZE-" + localizeColumn + "]", localizedValue);
                        }
                        break;

                    case "[MODULEID]":
                        // ModuleID is nullable, and an unset one turns the token into empty text.
                        mediaHtml = mediaHtml.Replace("[MODULEID]", gravitySettings.ModuleID.ToString());
                        break;

                    case "[GALLERY-TITLE]":
                        // The value tokens are gated on hasTopGallery, while the IF tokens below
                        // test topGalleryInfo's fields directly.
                        if (hasTopGallery)
                        {
                            mediaHtml = mediaHtml.Replace("[GALLERY-TITLE]", topGalleryInfo.Title);
                        }
                        else
                        {
                            mediaHtml = mediaHtml.Replace("[GALLERY-TITLE]", "");
                        }
                        break;

                    case "[IF-GALLERY-TITLE]":
                        // A null or empty title takes the RemovePartTokens path. The NOT variant
                        // takes the opposite path on the same test, so a template can carry both
                        // branches and exactly one is treated each way.
                        if (string.IsNullOrEmpty(topGalleryInfo.Title))
                        {
                            StringHelpers.RemovePartTokens("[IF-GALLERY-TITLE]", "[ENDIF-GALLERY-TITLE]", ref mediaHtml);
                        }
                        else
                        {
                            StringHelpers.RemoveOnlyTokens("[IF-GALLERY-TITLE]", "[ENDIF-GALLERY-TITLE]", ref mediaHtml);
                        }

                        break;

                    case "[IF-NOT-GALLERY-TITLE]":
                        if (!string.IsNullOrEmpty(topGalleryInfo.Title))
                        {
                            StringHelpers.RemovePartTokens("[IF-NOT-GALLERY-TITLE]", "[ENDIF-NOT-GALLERY-TITLE]", ref mediaHtml);
                        }
                        else
                        {
                            StringHelpers.RemoveOnlyTokens("[IF-NOT-GALLERY-TITLE]", "[ENDIF-NOT-GALLERY-TITLE]", ref mediaHtml);
                        }

                        break;

                    case "[GALLERY-DESCRIPTION]":
                        if (hasTopGallery)
                        {
                            mediaHtml = mediaHtml.Replace("[GALLERY-DESCRIPTION]", topGalleryInfo.Description);
                        }
                        else
                        {
                            mediaHtml = mediaHtml.Replace("[GALLERY-DESCRIPTION]", "");
                        }
                        break;

                    case "[IF-GALLERY-DESCRIPTION]":
                        // Same pairing as the title tokens, applied to the description.
                        if (string.IsNullOrEmpty(topGalleryInfo.Description))
                        {
                            StringHelpers.RemovePartTokens("[IF-GALLERY-DESCRIPTION]", "[ENDIF-GALLERY-DESCRIPTION]", ref mediaHtml);
                        }
                        else
                        {
                            StringHelpers.RemoveOnlyTokens("[IF-GALLERY-DESCRIPTION]", "[ENDIF-GALLERY-DESCRIPTION]", ref mediaHtml);
                        }

                        break;

                    case "[IF-NOT-GALLERY-DESCRIPTION]":
                        if (!string.IsNullOrEmpty(topGalleryInfo.Description))
                        {
                            StringHelpers.RemovePartTokens("[IF-NOT-GALLERY-DESCRIPTION]", "[ENDIF-NOT-GALLERY-DESCRIPTION]", ref mediaHtml);
                        }
                        else
                        {
                            StringHelpers.RemoveOnlyTokens("[IF-NOT-GALLERY-DESCRIPTION]", "[ENDIF-NOT-GALLERY-DESCRIPTION]", ref mediaHtml);
                        }
                        break;

                    case "[PAGEING]":
                        // The paging markup is built by the caller beforehand; its current content
                        // is inserted at every [PAGEING].
                        mediaHtml = mediaHtml.Replace("[PAGEING]", sbPageingHtml.ToString());
                        break;
                }




            }

            
            return mediaHtml;

        }

        /// <summary>
        /// Fills the item template for one media item: {filepath} becomes its thumbnail (the WebP
        /// one when createWebp is set and it has one), {width} and {height} the gallery's
        /// thumbnail size, {title} its title. The tokens of tokensList that an item gets the values
        /// for ([IF-NOT-ALL-IMAGES], [LOCALIZE], [MODULEID], [PAGEING]) are filled as in the header
        /// and footer; the others there need the gallery's own info, which an item does not get.
        /// An audio item sets loadAudioJS, as the lightbox data does.
        /// </summary>
        public static string ReplaceItemTokens(string itemTemplate, GravityGalleryMedia media, List<string> tokensList, GravityGallerySettings gravitySettings,
            ref bool JS, ref bool loadAudioJS, PermissionsController.Permissions Permissions, StringBuilder sbPageingHtml, int TabId, string localCode,
            DotNetNuke.Entities.Portals.PortalSettings portalSettings, System.Web.HttpRequest Request, string backToUrl, bool EnableCommunityMode, int UserID,
            bool UseFriendlyUrls, bool gWatermarkTempImageNotExists, ref bool showMediaWithEmptyResource, string gravityResourceFile, bool createWebp)
        {
            // The ref flag is only ever set to true here and never cleared, so across items it
            // stays true once any audio item is seen.
            if (media.MediaType == "Audio")
            {
                loadAudioJS = true;
            }
            // Falls back to ThumbToView when createWebp is off or the WebP path is null or empty.
            string thumbnail = createWebp && !string.IsNullOrEmpty(media.WebpThumbToView) ? media.WebpThumbToView : media.ThumbToView;
            // Only these four tokens are passed, because the others read topGalleryInfo, which is
            // null here. With hasTopGallery and hasOnlyOneGallery false, this call never touches
            // gallery info.
            itemTemplate = ReplaceItemHeaderFooterTokens(itemTemplate, tokensList.FindAll(token => token == "[IF-NOT-ALL-IMAGES]" || token == "[LOCALIZE]" || token == "[MODULEID]" || token == "[PAGEING]"),
                false, null, UseFriendlyUrls, gravitySettings.ModuleID.GetValueOrDefault(), portalSettings.PortalId, sbPageingHtml, gravitySettings, backToUrl, UserID, false, gravityResourceFile);
            // Only the title is attribute-encoded; the thumbnail path and sizes are inserted as
            // they are. Example: a 200 by 150 thumbnail turns {width}x{height} into 200x150.
            return itemTemplate.Replace("{filepath}", thumbnail)
                .Replace("{width}", gravitySettings.ThumbnailWidth.ToString())
                .Replace("{height}", gravitySettings.ThumbnailHeight.ToString())
                .Replace("{title}", System.Web.HttpUtility.HtmlAttributeEncode(media.Title));
        }

        #endregion
    }
}
