/*
 * Builds the HTML for an article's list of attached documents from a skin template, as part of the
 * partial ArticleList class. It loads short document records, marks them downloadable for super
 * users and portal administrators, optionally sorts them, and, unless the module settings allow
 * showing documents without permission, drops those the user may not download. It then cuts
 * header, item and footer sections out of the template, fills the item section once per document,
 * and joins everything. Placeholders are replaced only for names recorded in the shared
 * _TemplateTokens list, and any exception during rendering yields an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Web;

using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;

using EvriRen.Modules.LanraVexNews.Documents;

namespace EvriRen.Modules.LanraVexNews
{
    public sealed partial class ArticleList
    {
        /// <summary>
        /// Returns the rendered header, one filled item per document and the footer, each followed
        /// by a line break; sDocumentsList carries option keywords matched as plain case-sensitive
        /// substrings, and bOnActivePage decides whether article-level download rights apply to
        /// documents without their own role permissions.
        /// </summary>
        private String GetTemplateResult(int iArticleId, int? iArticleStatus, String sSkinFolder, String sItemTemplate, bool bOnActivePage, String sDocumentsList)
        {
            List<ArticleDocumentShortData> set = DocumentDataDB.GetArticleDocumentsShortData(iArticleId, iArticleStatus, SelectedLanguage, CurrentUserId);

            // No documents means no output at all, not even the header or footer.
            if (!set.Any())
            {
                return String.Empty;
            }

            // Forcing CanDownload for super users and administrators lets role-protected documents
            // pass both the removal loop and the later download check.
            if (CurrentUser.IsSuperUser || CurrentUser.IsInRole(CurrentPortalSettings.AdministratorRoleName))
            {
                foreach (var document in set)
                {
                    document.CanDownload = true;
                }
            }


            #region Sort
            if (sDocumentsList.Contains("sortenabled"))
            {
                // With both sortasc and sortdesc present the fetched order is reversed first; a
                // later date or title sort replaces that order except among equal keys, because
                // OrderBy is stable.
                if (sDocumentsList.Contains("sortasc") && sDocumentsList.Contains("sortdesc"))
                {
                    set.Reverse();
                }

                if (sDocumentsList.Contains("sortdate"))
                {
                    if (sDocumentsList.Contains("sortdesc"))
                    {
                        set = set.OrderByDescending(x => x.DateUploaded).ToList();
                    }
                    else
                    {
                        set = set.OrderBy(x => x.DateUploaded).ToList();
                    }
                }
                // When both sortdate and sorttitle are set the title sort runs last and wins, and
                // documents with the same title keep their date order.
                if (sDocumentsList.Contains("sorttitle"))
                {
                    if (sDocumentsList.Contains("sortdesc"))
                    {
                        set = set.OrderByDescending(x => x.Title).ToList();
                    }
                    else
                    {
                        set = set.OrderBy(x => x.Title).ToList();
                    }
                }
            }
            #endregion
            
            bool bDownload;

            // Computed once for the whole list; short-circuits to false off the active page, so
            // the permission lookup only runs there.
            var bRolePermissions = bOnActivePage && PermissionsDB.HasDocumentDownloadPermissionsByArtilcePermissions(CurrentPortalId, iArticleId, CurrentUserId, (CurrentUser.IsSuperUser || CurrentUser.IsInRole(CurrentPortalSettings.AdministratorRoleName)));
            
            int i;


            #region Checks ArticleDocuments for Permissions
            if (!NewsModuleSettings.ShowDocumentsWithoutPermissions)
            {
                // The index is stepped back after each RemoveAt so the element that shifts into
                // position i is checked too.
                for (i = 0; i < set.Count; i++)
                {
                    // Documents with their own role permissions follow CanDownload; otherwise
                    // article permissions decide on the active page and the module's
                    // DocumentDownload right decides elsewhere. The same three-way rule reappears
                    // below for bDownload, so after this filter every remaining document takes the
                    // downloadable branch.
                    if (set[i].HasRolePermissions)
                    {
                        if (!set[i].CanDownload)
                        {
                            set.RemoveAt(i);
                            i--;
                        }
                    }
                    else if (bOnActivePage)
                    {
                        if (!bRolePermissions)
                        {
                            set.RemoveAt(i);
                            i--;
                        }
                    }
                    else if (!UserPermissions.DocumentDownload)
                    {
                        set.RemoveAt(i);
                        i--;
                    }
                }

                // Filtering can empty the list, which again suppresses header and footer.
                if (!set.Any())
                {
                    return String.Empty;
                }
            }
            #endregion

            #region Create result

            try
            {
                String sTemplate = String.Empty;

                if (_TemplatePreview)
                {
                    // Preview mode ignores the skin file and uses a fixed sample that shows every
                    // item placeholder.
                    sTemplate = "<h2>Template Preview</h2><a href='<Article.DocumentListItem.LinkUrl>'>Key: <text color=red><b><Article.DocumentListItem.Type></b></text><br/>Len: <text color=red><b><Article.DocumentListItem.Length></b></text><br/></a><br/><Article.DocumentListItem.Title><br/><br/><Article.DocumentListItem.Description><br/><br/><Article.DocumentListItem.DateUploaded><br/><Article.DocumentListItem.NumberOfDownloads><br/><Article.DocumentListItem.FileName><br/><Article.DocumentListItem.FileSize><br/><Article.DocumentListItem.DisplayFileType><br/><Article.DocumentListItem.OwnerDisplayName><br/><Article.DocumentListItem.FileType><br/><Article.DocumentListItem.StaticFileType><br/><Article.DocumentListItem.FileIcon><br/><begin_only XXX>This will not be showing</end_only XXX><end_part_if_document><Article.DocumentListItem.Target>";
                }
                else
                {
                    sTemplate = FileHelper.ReadFile(HttpContext.Current.Server.MapPath(sSkinFolder + sItemTemplate));

                    // An unreadable or empty template file falls back to a minimal link template.
                    if (String.IsNullOrEmpty(sTemplate))
                    {
                        sTemplate = "<a href='<Article.DocumentListItem.LinkUrl>'>Type: <Article.DocumentListItem.Type><br/>Len: <Article.DocumentListItem.Length><br/></a>";
                    }
                }
                
                String sDocumentsListHeader = String.Empty;
                String sDocumentsListItemTemplate = String.Empty;
                String sDocumentsListFooter = String.Empty;

                int iTagStarter = 0;

                // Static localization keys are resolved once on the whole template before it is
                // split.
                StringHelpers.TemplateReplaceStaticLocalizations(ref sTemplate, ControlResxFile);
                
                if (sTemplate.Contains("<begin_parts>") && sTemplate.Contains("<end_parts>"))
                {
                    // Each section is the text between the first opening marker and the first
                    // closing marker; for example "<begin_parts><ul><end_parts>" gives the header
                    // "<ul>". A missing pair leaves that section empty, so without item markers
                    // every document adds just a blank line.
                    iTagStarter = sTemplate.IndexOf("<begin_parts>") + "<begin_parts>".Length;
                    sDocumentsListHeader = sTemplate.Substring(iTagStarter, sTemplate.IndexOf("<end_parts>") - iTagStarter);
                }

                if (sTemplate.Contains("<begin_part>") && sTemplate.Contains("<end_part>"))
                {
                    iTagStarter = sTemplate.IndexOf("<begin_part>") + "<begin_part>".Length;
                    sDocumentsListItemTemplate = sTemplate.Substring(iTagStarter, sTemplate.IndexOf("<end_part>") - iTagStarter);
                }

                if (sTemplate.Contains("<begin_parts_footer>") && sTemplate.Contains("<end_parts_footer>"))
                {
                    iTagStarter = sTemplate.IndexOf("<begin_parts_footer>") + "<begin_parts_footer>".Length;
                    sDocumentsListFooter = sTemplate.Substring(iTagStarter, sTemplate.IndexOf("<end_parts_footer>") - iTagStarter);
                }

                String sTemplateReplace = sDocumentsListItemTemplate;

                // Scans the item section for "<begin_part_if" tags, records the text from a fixed
                // offset past the tag start up to the next ">" in _TemplateTokens, and removes
                // that span from a working copy. The scan stops if a tag has no closing ">".
                int iPartIf = sTemplateReplace.IndexOf("<begin_part_if");

                int iEndPartIf = -1;

                while (iPartIf != -1)
                {
                    iEndPartIf = sTemplateReplace.IndexOf(">", iPartIf + 22);

                    if (iEndPartIf == -1)
                    {
                        break;
                    }

                    // _TemplateTokens is a field, so it keeps whatever it already held; only names
                    // found in it get their placeholders replaced below.
                    _TemplateTokens.Add(sTemplateReplace.Substring(iPartIf + 22, iEndPartIf - (iPartIf + 22)));
                    sTemplateReplace = sTemplateReplace.Remove(iPartIf, iEndPartIf - iPartIf);

                    iPartIf = sTemplateReplace.IndexOf("<begin_part_if", iPartIf);
                }
                
                StringBuilder sbResult = new StringBuilder();
                
                sbResult.AppendLine(sDocumentsListHeader);
                
                foreach (ArticleDocumentShortData ardDocument in set)
                {
                    // Each document starts again from the untouched item section, so replacements
                    // never carry over between documents.
                    sTemplateReplace = sDocumentsListItemTemplate;
                    
                    bDownload = false;

                    if (ardDocument.HasRolePermissions)
                    {
                        if (ardDocument.CanDownload)
                        {
                            bDownload = true;
                        }
                    }
                    else if (bOnActivePage)
                    {
                        if (bRolePermissions)
                        {
                            bDownload = true;
                        }
                    }
                    else if (UserPermissions.DocumentDownload)
                    {
                        bDownload = true;
                    }

                    // Downloadable documents drop the OnlyPublic blocks and keep the OnlyNonPublic
                    // content without its tags; the other case does the opposite.
                    if (bDownload)
                    {
                        StringHelpers.RemovePartTokens("OnlyPublic", "end_part_if", ref sTemplateReplace);
                        StringHelpers.RemoveOnlyTokens("OnlyNonPublic", "end_part_if", ref sTemplateReplace);
                    }
                    else
                    {
                        StringHelpers.RemovePartTokens("OnlyNonPublic", "end_part_if", ref sTemplateReplace);
                        StringHelpers.RemoveOnlyTokens("OnlyPublic", "end_part_if", ref sTemplateReplace);
                    }

                    // A placeholder whose name is not among the collected tokens stays in the
                    // output literally; unknown token names are ignored.
                    foreach (String sToken in _TemplateTokens)
                    {
                        switch (sToken)
                        {
                            case "Title":
                                // Text fields that come from stored data are HTML-encoded; the
                                // link, download count and target are inserted as they are.
                                sTemplateReplace = sTemplateReplace.Replace("<Article.DocumentListItem.Title>", HttpUtility.HtmlEncode(ardDocument.Title));
                                break;
                            case "Description":
                                sTemplateReplace = sTemplateReplace.Replace("<Article.DocumentListItem.Description>", HttpUtility.HtmlEncode(ardDocument.Description));
                                break;
                            case "LinkUrl":
                                // The link passes the portal id, news module id, article id and
                                // document id to FileDownload.aspx under the module's root path.
                                String sLinkUrl = NewsModuleRootPath + "FileDownload.aspx?Module=" + Convert.ToString(CurrentPortalId) + "&NewsModule=" + Convert.ToString(CurrentUrlMeta.NewsModuleId) + "&ArticleID=" + iArticleId.ToString() + "&DocID=" + Convert.ToString(ardDocument.DocumentID);

                                // The relative link is resolved against the request's scheme,
                                // host, port and application path to give an absolute URI; a link
                                // that is already absolute stays unchanged by this resolution.
                                if (GenerateImageAbsoluteUrl)
                                {
                                    Uri _path = new Uri(sLinkUrl, UriKind.RelativeOrAbsolute);
                                    sLinkUrl = (new Uri(new Uri(HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority) + HttpContext.Current.Request.ApplicationPath), _path)).AbsoluteUri;
                                }

                                sTemplateReplace = sTemplateReplace.Replace("<Article.DocumentListItem.LinkUrl>", sLinkUrl);
                                break;
                            case "DateUploaded":
                                // The stored upload time is treated as UTC, shifted with the
                                // portal settings and _TimeZoneInfoDifference, and formatted with
                                // the default DateTime format of the current culture.
                                sTemplateReplace = sTemplateReplace.Replace("<Article.DocumentListItem.DateUploaded>", CommonHelper.DateTimeHelper.ConvertDateTimeFromUTC(ardDocument.DateUploaded, CurrentPortalSettings, _TimeZoneInfoDifference).ToString());
                                break;
                            case "NumberOfDownloads":
                                sTemplateReplace = sTemplateReplace.Replace("<Article.DocumentListItem.NumberOfDownloads>", ardDocument.NumberOfDownloads.ToString());
                                break;
                            case "FileName":
                                sTemplateReplace = sTemplateReplace.Replace("<Article.DocumentListItem.FileName>", HttpUtility.HtmlEncode(ardDocument.FileName.ToString()));
                                break;
                            case "FileSize":
                                sTemplateReplace = sTemplateReplace.Replace("<Article.DocumentListItem.FileSize>", StringHelpers.HumanReadableFileSize(Convert.ToDouble(ardDocument.FileSize)));
                                break;
                            case "FileType":
                                sTemplateReplace = sTemplateReplace.Replace("<Article.DocumentListItem.FileType>", HttpUtility.HtmlEncode("." + ardDocument.Extension));
                                break;
                            case "OwnerDisplayName":
                                sTemplateReplace = sTemplateReplace.Replace("<Article.DocumentListItem.OwnerDisplayName>", HttpUtility.HtmlEncode(ardDocument.OwnerDisplayName));
                                break;
                            case "StaticFileType":
                                // Unlike FileType, this value has no leading dot and is
                                // lower-cased.
                                sTemplateReplace = sTemplateReplace.Replace("<Article.DocumentListItem.StaticFileType>", HttpUtility.HtmlEncode(ardDocument.Extension.ToLower()));
                                break;
                            case "FileIcon":
                                // Uses an extension-specific 32x32 icon only when that file exists
                                // on disk under the module's icon folder, with the extension in
                                // its stored case; otherwise the default icon path is used.
                                if (File.Exists(HttpContext.Current.Server.MapPath(NewsModuleRootPath + "/icon/" + ardDocument.Extension + "_32x32.png")))
                                {
                                    sTemplateReplace = sTemplateReplace.Replace("<Article.DocumentListItem.FileIcon>", NewsModuleRootPath + "/icon/" + ardDocument.Extension + "_32x32.png");
                                }
                                else
                                {
                                    sTemplateReplace = sTemplateReplace.Replace("<Article.DocumentListItem.FileIcon>", NewsModuleRootPath + "/icon/default_32x32.png");
                                }
                                break;
                            case "Target":
                                sTemplateReplace = sTemplateReplace.Replace("<Article.DocumentListItem.Target>", ardDocument.Target.ToString());
                                break;
                            default:
                            break;
                        }
                    }
                    
                    sbResult.AppendLine(sTemplateReplace);
                }

                sbResult.AppendLine(sDocumentsListFooter);

                return sbResult.ToString();
            }
            catch
            {
                // Any failure while reading the template or filling placeholders hides the whole
                // document list instead of raising an error.
                return String.Empty;
            }

            #endregion
        }

    }
}
