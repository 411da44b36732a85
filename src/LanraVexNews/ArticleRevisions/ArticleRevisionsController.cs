/*
 * Keeps per-revision copies of an article's gallery media, documents, links and localizations as
 * JSON text stored against a revision ID, and passes the remaining revision fields (maps, tags,
 * categories, events, integrated galleries, custom fields) straight through to ArticleRevisionsDB.
 * The edit methods share one pattern: read the revision's JSON, deserialize it to a list, change
 * one entry found by its ID, then serialize and write back the whole list, which replaces what was
 * stored. Removal is soft: an entry gets a Deleted or IsDeleted flag and stays in the list. Moves
 * swap the Position values of neighbours taken in Position order. The document and link add
 * methods save first and then call the matching Reorganize method, which re-reads the saved JSON
 * and renumbers the live entries from 1.
 */
using System.Collections.Generic;
using DotNetNuke.Entities.Portals;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Web;
using EvriRen.Modules.LanraVexnews;

namespace EvriRen.Modules.LanraVexNews.ArticleRevisions
{
    /// <summary>
    /// Has no fields, so each call works only on what ArticleRevisionsDB returns at that moment.
    /// Every read-modify-write covers a whole JSON list, so the last write of a list replaces any
    /// earlier one.
    /// </summary>
    public static class ArticleRevisionsController
    {
        /// <summary>
        /// Hands the whole article and portal settings to ArticleRevisionsDB and returns its int
        /// result unchanged.
        /// </summary>
        public static int InsertUpdateArticleRevision(Article article, PortalSettings portalSettings)
        {
            return ArticleRevisionsDB.InsertUpdateArticleRevision(article, portalSettings);
        }
        /// <summary>
        /// Passes the article ID and history entry ID to the data layer as they are, with no checks
        /// here.
        /// </summary>
        public static void UpdateArticleRevision(int articleID, int revisionHistoryEntryID)
        {
            ArticleRevisionsDB.UpdateArticleRevision(articleID, revisionHistoryEntryID);
        }
        /// <summary>
        /// The returned Article is whatever the data layer builds for this article and revision
        /// pair; nothing is added here.
        /// </summary>
        public static Article GetArticleRevision(int ArticleID, int RevisionHistoryEntryID, PortalSettings portalSettings)
        {
            return ArticleRevisionsDB.GetArticleRevision(ArticleID, RevisionHistoryEntryID, portalSettings);
        }
        /// <summary>
        /// Only the article ID is passed, so no single revision entry is chosen by this call.
        /// </summary>
        public static void DeleteArticleRevisions(int articleID)
        {
            ArticleRevisionsDB.DeleteArticleRevisions(articleID);
        }

        /// <summary>
        /// Maps a revision ID back to the ID of the article that owns it.
        /// </summary>
        public static int SelectArticleIdByRevisionId(int revisionId)
        {
            return ArticleRevisionsDB.SelectArticleIdByRevisionId(revisionId);
        }

        #region Gallery methods

        /// <summary>
        /// Inserts or updates one picture's entry in the revision's gallery JSON. Nullable and
        /// defaulted parameters mean "leave as is", so a caller can change a single field without
        /// knowing the others.
        /// </summary>
        public static void UpdateArticleGalleryMediaRevision(int revisionId, int pictureId, string title = null, string description = null, bool? showMedia = null, bool? deleted = null)
        {
            // The gallery JSON for the revision; an empty or null result leaves the working list
            // empty, so the first call for a revision creates the list.
            var galleryString = ArticleRevisionsDB.SelectGalleryImageRevisions(revisionId);

            var galleryMediaRevisionList = new List<GalleryMediaRevision>();
            if(!string.IsNullOrEmpty(galleryString))
            {
                galleryMediaRevisionList = JsonConvert.DeserializeObject<List<GalleryMediaRevision>>(galleryString);
            }
            // Picture IDs are treated as unique keys: only the first entry with a matching
            // PictureID is edited.
            if (galleryMediaRevisionList.Any(x => x.PictureID == pictureId))
            {
                var galleryMediaRevision = galleryMediaRevisionList.FirstOrDefault(x => x.PictureID == pictureId);
                var galleryMediaRevisionIndex = galleryMediaRevisionList.IndexOf(galleryMediaRevision);

                // A null or empty title or description keeps the stored text, so this method
                // cannot clear either field to an empty string.
                galleryMediaRevision.Title = String.IsNullOrEmpty(title) ? galleryMediaRevision.Title : title;
                galleryMediaRevision.Description = String.IsNullOrEmpty(description) ? galleryMediaRevision.Description : description;
                // ShowMedia is kept as text. A supplied bool becomes "True" or "False", and with
                // no value the stored string is kept.
                galleryMediaRevision.ShowMedia = showMedia.HasValue ? showMedia.ToString() : galleryMediaRevision.ShowMedia.ToString();
                galleryMediaRevision.Deleted = deleted.HasValue ? deleted.Value : galleryMediaRevision.Deleted;

                // The entry comes from the same list, so the in-place edits above already change
                // it; this assignment writes the same object back into its slot.
                if(galleryMediaRevisionIndex != -1)
                    galleryMediaRevisionList[galleryMediaRevisionIndex] = galleryMediaRevision;
            }
                
            else
            {
                // A new picture starts with empty title and description, ShowMedia "true", not
                // deleted, and its Position taken from GalleryDataAccess for that picture ID.
                galleryMediaRevisionList.Add(
                    new GalleryMediaRevision()
                    {
                        PictureID = pictureId,
                        Title = String.IsNullOrEmpty(title) ? "" : title,
                        Description = String.IsNullOrEmpty(description) ? "" : description,
                        ShowMedia = showMedia.HasValue ? showMedia.ToString() : "true",
                        Position = GalleryDataAccess.GetMediaPosition(pictureId),
                        Deleted = deleted.HasValue ? deleted.Value : false
                    });
            }
                

            // The whole list, old entries included, is serialized and replaces the revision's
            // stored gallery JSON.
            var json = JsonConvert.SerializeObject(galleryMediaRevisionList);
            ArticleRevisionsDB.UpdateArticleRevisionGalleryImageRevisions(revisionId, json);
        }

        /// <summary>
        /// Moves one picture a step in the revision's gallery order: commandType 1 moves it up, any
        /// other value moves it down.
        /// </summary>
        public static void UpdateArticleGalleryMediaRevisionPosition(int revisionId, int pictureId, int commandType)
        {
            var galleryString = ArticleRevisionsDB.SelectGalleryImageRevisions(revisionId);

            var galleryMediaRevisionList = new List<GalleryMediaRevision>();
            if (!string.IsNullOrEmpty(galleryString))
            {
                galleryMediaRevisionList = JsonConvert.DeserializeObject<List<GalleryMediaRevision>>(galleryString);
                // Sorting by Position makes the list index match display order, so index - 1 and
                // index + 1 are the neighbours above and below.
                galleryMediaRevisionList = galleryMediaRevisionList.OrderBy(a => a.Position).ToList();
            }
            if (galleryMediaRevisionList.Any(x => x.PictureID == pictureId))
            {
                var galleryMediaRevision = galleryMediaRevisionList.FirstOrDefault(x => x.PictureID == pictureId);
                var galleryMediaRevisionIndex = galleryMediaRevisionList.IndexOf(galleryMediaRevision);

                // Nothing to do when the first item is moved up, or when it is the only item.
                if (galleryMediaRevisionIndex == 0 && commandType == 1 || galleryMediaRevisionIndex == 0 && (galleryMediaRevisionList.Count - 1) == 0)
                    return;

                var thisPosition = galleryMediaRevision.Position;
                // Nothing to do when the last item is moved down. These guards keep index - 1 and
                // index + 1 inside the list.
                if (commandType != 1 && galleryMediaRevisionIndex == galleryMediaRevisionList.Count - 1)
                    return;

                // Position values are swapped, not list slots. Example: pictures A, B, C at
                // Positions 1, 2, 5; moving C up gives C Position 2 and B Position 5, so gaps in
                // numbering stay as they were.
                if (commandType == 1)
                {
                    galleryMediaRevisionList[galleryMediaRevisionIndex].Position = galleryMediaRevisionList[galleryMediaRevisionIndex - 1].Position;
                    galleryMediaRevisionList[galleryMediaRevisionIndex - 1].Position = thisPosition;
                }
                else
                {
                    galleryMediaRevisionList[galleryMediaRevisionIndex].Position = galleryMediaRevisionList[galleryMediaRevisionIndex + 1].Position;
                    galleryMediaRevisionList[galleryMediaRevisionIndex + 1].Position = thisPosition;
                }
                // Written only when the picture was found and actually moved; an unknown picture
                // ID leaves the stored JSON untouched.
                var json = JsonConvert.SerializeObject(galleryMediaRevisionList);
                ArticleRevisionsDB.UpdateArticleRevisionGalleryImageRevisions(revisionId, json);
            }
        }

        /// <summary>
        /// Copies the gallery's current media into the revision, replacing whatever gallery JSON
        /// the revision held. Every copied entry starts not deleted and keeps the gallery's title,
        /// description, ShowMedia and Position.
        /// </summary>
        public static void SetArticleGalleryRevision(int galleryId, int revisionId)
        {
            var galleryMediaList = DataAccess.GetImageListFromGallery(galleryId, false, 0);
            var galleryMediaRevisionList = new List<GalleryMediaRevision>();
            foreach (GalleryMedia galleryMedia in galleryMediaList)
            {
                galleryMediaRevisionList.Add(new GalleryMediaRevision()
                {
                    PictureID = galleryMedia.PictureID,
                    Deleted = false,
                    Description = galleryMedia.Description,
                    ShowMedia = galleryMedia.ShowMedia,
                    Position = galleryMedia.Position,
                    Title = galleryMedia.Title
                });
            }
            // Even an empty gallery is written, which leaves the revision with an empty list
            // rather than its previous one.
            var json = JsonConvert.SerializeObject(galleryMediaRevisionList);
            ArticleRevisionsDB.UpdateArticleRevisionGalleryImageRevisions(revisionId, json);
        }

        #endregion Gallery methods

        #region Documents methods

        /// <summary>
        /// Stores the given documents JSON for the revision as passed, with no parsing or checks.
        /// </summary>
        public static void UpdateArticleRevisionDocumetsRevisions(int HistoryEntryID, string DocumetsRevisions)
        {
            ArticleRevisionsDB.UpdateArticleRevisionDocumetsRevisions(HistoryEntryID, DocumetsRevisions);
        }

        /// <summary>
        /// Returns the raw documents JSON; callers in this class deserialize it into
        /// DocumentTempRevision lists.
        /// </summary>
        public static string SelectDocumetsRevisions(int HistoryEntryID)
        {
            return ArticleRevisionsDB.SelectDocumetsRevisions(HistoryEntryID);
        }

        /// <summary>
        /// Soft-deletes a document in the revision by setting Deleted on the first entry whose
        /// DocEntryID matches. The entry stays in the JSON and keeps its Position.
        /// </summary>
        public static void DeleteRevisionDocument(int HistoryEntryID, int documentId)
        {
            var revisionJson = SelectDocumetsRevisions(HistoryEntryID);

            var documentsRevision = JsonHelper.Deserialize<List<Documents.DocumentTempRevision>>(revisionJson);


            // No stored list, or no matching document, means nothing is written back.
            if (documentsRevision != null)
            {
                // DocEntryID is held as a string, so the int ID is compared through ToString().
                if (documentsRevision.Any(x => x.DocumentTemp.DocEntryID == documentId.ToString()))
                {
                    documentsRevision.FirstOrDefault(x => x.DocumentTemp.DocEntryID == documentId.ToString()).Deleted = true;
                    ArticleRevisionsDB.UpdateArticleRevisionDocumetsRevisions(HistoryEntryID, JsonHelper.Serialize(documentsRevision));
                }
            }
        }

        /// <summary>
        /// Adds an article document to the revision's document list. When fromExistingArticle is
        /// true, the document's own article is used in place of the ArticleID passed in, so
        /// documents from another article can be attached.
        /// </summary>
        public static void AddDocumentToRevisionList(int revisionId, int DocumentID, int ArticleID, bool fromExistingArticle)
        {
            if (fromExistingArticle)
                ArticleID = Documents.DocumentDataDB.GetDocumentArticleId(DocumentID);

            var documents = Documents.DocumentController.GetArticleDocumentsForEdit(ArticleID);

            // Only documents returned for that article's edit list can be added; any other ID
            // leaves the revision unchanged.
            if (documents.Any(x => x.DocEntryID == DocumentID.ToString()))
            {
                var revisionJson = SelectDocumetsRevisions(revisionId);
                var documemtsRevision = JsonHelper.Deserialize<List<Documents.DocumentTempRevision>>(revisionJson);

                var document = documents.FirstOrDefault(x => x.DocEntryID == DocumentID.ToString());
                // The added document is always made visible, whatever its stored visibility.
                document.Visible = true;
                // Documents from another article go after the live ones: with three non-deleted
                // entries it gets Position 4. Otherwise it keeps its own Position until renumbered
                // below.
                if (fromExistingArticle)
                    document.Position = documemtsRevision.Where(a => !a.Deleted).ToList().Count + 1;


                // FromExistingArticle stores the resolved article ID, which is the document's
                // source article when fromExistingArticle was true.
                documemtsRevision.Add(new Documents.DocumentTempRevision()
                {
                    DocumentTemp = document,
                    Deleted = false,
                    FromExistingArticle = ArticleID
                });

                // Saving must come first, because ReorganizeDocumentPositions reads the list from
                // the data layer rather than taking it as a parameter.
                ArticleRevisionsDB.UpdateArticleRevisionDocumetsRevisions(revisionId, JsonHelper.Serialize(documemtsRevision));
                ReorganizeDocumentPositions(revisionId);
            }
        }

        /// <summary>
        /// Moves one document a step in the revision's order, with the same rules as the gallery
        /// move: commandType 1 moves up, any other value down, and Position values are swapped
        /// between neighbours.
        /// </summary>
        public static void UpdateDocumentaRevisionPosition(int revisionId, int DocumentID, int commandType)
        {
            var revisionJson = ArticleRevisionsDB.SelectDocumetsRevisions(revisionId);
            var documemtsRevision = new List<EvriRen.Modules.LanraVexNews.Documents.DocumentTempRevision>();
            if (!string.IsNullOrEmpty(revisionJson))
            {
                documemtsRevision = JsonConvert.DeserializeObject<List<Documents.DocumentTempRevision>>(revisionJson);
                // Sorted by DocumentTemp.Position so list neighbours are display neighbours;
                // deleted entries are still in the list and count as neighbours.
                documemtsRevision = documemtsRevision.OrderBy(a => a.DocumentTemp.Position).ToList();
            }

            if (documemtsRevision.Any(x => x.DocumentTemp.DocEntryID == DocumentID.ToString()))
            {
                var revisionDocument = documemtsRevision.FirstOrDefault(x => x.DocumentTemp.DocEntryID == DocumentID.ToString());
                var revisionDocumentIndex = documemtsRevision.IndexOf(revisionDocument);

                // First item moved up, or a single-item list: return without writing.
                if (revisionDocumentIndex == 0 && commandType == 1 || revisionDocumentIndex == 0 && (documemtsRevision.Count - 1) == 0)
                    return;

                var thisPosition = revisionDocument.DocumentTemp.Position;
                // Last item moved down: return without writing.
                if (commandType != 1 && revisionDocumentIndex == documemtsRevision.Count - 1)
                    return;

                if (commandType == 1)
                {
                    documemtsRevision[revisionDocumentIndex].DocumentTemp.Position = documemtsRevision[revisionDocumentIndex - 1].DocumentTemp.Position;
                    documemtsRevision[revisionDocumentIndex - 1].DocumentTemp.Position = thisPosition;
                }
                else
                {
                    documemtsRevision[revisionDocumentIndex].DocumentTemp.Position = documemtsRevision[revisionDocumentIndex + 1].DocumentTemp.Position;
                    documemtsRevision[revisionDocumentIndex + 1].DocumentTemp.Position = thisPosition;
                }
                // Written back only after a swap; an unknown document ID leaves the JSON as it
                // was.
                var json = JsonHelper.Serialize(documemtsRevision);
                ArticleRevisionsDB.UpdateArticleRevisionDocumetsRevisions(revisionId, json);
            }
        }

        /// <summary>
        /// Renumbers the revision's documents 1, 2, 3... in their current Position order and saves
        /// the result.
        /// </summary>
        public static void ReorganizeDocumentPositions(int revisionId)
        {
            var revisionJson = ArticleRevisionsDB.SelectDocumetsRevisions(revisionId);

            var documemtsRevision = new List<EvriRen.Modules.LanraVexNews.Documents.DocumentTempRevision>();
            if (!string.IsNullOrEmpty(revisionJson))
            {
                documemtsRevision = JsonConvert.DeserializeObject<List<Documents.DocumentTempRevision>>(revisionJson);
                // A null or empty list is not rewritten.
                if (documemtsRevision != null && documemtsRevision.Count > 0)
                {
                    documemtsRevision = documemtsRevision.OrderBy(a => a.DocumentTemp.Position).ToList();

                    // Only live entries take numbers; deleted ones keep their old Position.
                    // Example: Positions 2 (deleted), 4, 9 become 2, 1, 2, so a deleted entry can
                    // share a number with a live one.
                    var i = 1;
                    for (int c = 0; c < documemtsRevision.Count; c++)
                    {
                        if (!documemtsRevision[c].Deleted)
                        {
                            documemtsRevision[c].DocumentTemp.Position = i;
                            i++;
                        }
                    }

                    ArticleRevisionsDB.UpdateArticleRevisionDocumetsRevisions(revisionId, JsonHelper.Serialize(documemtsRevision));
                }
            }
        }

        #endregion Documents methods

        #region Links methods

        /// <summary>
        /// Stores the given links JSON for the revision as passed.
        /// </summary>
        public static void UpdateArticleRevisionLinksRevisions(int HistoryEntryID, string LinksRevisions)
        {
            ArticleRevisionsDB.UpdateArticleRevisionLinksRevisions(HistoryEntryID, LinksRevisions);
        }

        /// <summary>
        /// Returns the raw links JSON; the methods below deserialize it into LinkTempRevision
        /// lists.
        /// </summary>
        public static string SelectLinksRevisions(int HistoryEntryID)
        {
            return ArticleRevisionsDB.SelectLinksRevisions(HistoryEntryID);
        }

        /// <summary>
        /// Soft-deletes the first link whose LinkID, held as a string, matches linkID; the entry
        /// stays in the list and the JSON is written only when a match is found.
        /// </summary>
        public static void DeleteRevisionLink(int HistoryEntryID, int linkID)
        {
            var revisionJson = SelectLinksRevisions(HistoryEntryID);

            var linksRevisions = JsonHelper.Deserialize<List<LinkTempRevision>>(revisionJson);


            if (linksRevisions != null)
            {
                if (linksRevisions.Any(x => x.LinkTemp.LinkID == linkID.ToString()))
                {
                    linksRevisions.FirstOrDefault(x => x.LinkTemp.LinkID == linkID.ToString()).Deleted = true;
                    ArticleRevisionsDB.UpdateArticleRevisionLinksRevisions(HistoryEntryID, JsonHelper.Serialize(linksRevisions));
                }
            }
        }

        /// <summary>
        /// Adds a link from the article's edit list to the revision's link list. Unlike documents,
        /// the ArticleID passed in is always used, and fromExistingArticle does not change anything
        /// here.
        /// </summary>
        public static void AddLinktToRevisionList(int revisionId, int linkId, int ArticleID, bool fromExistingArticle)
        {
            var links = NewsLinksDB.GetArticleLinksForEdit(ArticleID);
            if (links.Any(x => x.LinkID == linkId.ToString()))
            {
                var revisionJson = SelectLinksRevisions(revisionId);
                var linksRevision = JsonHelper.Deserialize<List<LinkTempRevision>>(revisionJson);

                var link = links.FirstOrDefault(x => x.LinkID == linkId.ToString());
                link.Visible = true;
                // The new link always goes after the live links: with two non-deleted links it
                // gets Position 3.
                link.Position = linksRevision.Where(a => !a.Deleted).ToList().Count + 1;

                linksRevision.Add(new LinkTempRevision()
                {
                    LinkTemp = link,
                    Deleted = false
                });

                // Save, then renumber; ReorganizeLinkPositions reads the stored JSON, so the order
                // of these two calls matters.
                ArticleRevisionsDB.UpdateArticleRevisionLinksRevisions(revisionId, JsonHelper.Serialize(linksRevision));
                ReorganizeLinkPositions(revisionId);
            }
        }

        /// <summary>
        /// Moves one link a step up (commandType 1) or down (any other value) by swapping Position
        /// values with its neighbour in Position order.
        /// </summary>
        public static void UpdateLinkRevisionPosition(int revisionId, int LinkID, int commandType)
        {
            var revisionJson = ArticleRevisionsDB.SelectLinksRevisions(revisionId);
            var linksRevision = new List<EvriRen.Modules.LanraVexNews.LinkTempRevision>();
            if (!string.IsNullOrEmpty(revisionJson))
            {
                linksRevision = JsonConvert.DeserializeObject<List<LinkTempRevision>>(revisionJson);
                linksRevision = linksRevision.OrderBy(a => a.LinkTemp.Position).ToList();
            }

            if (linksRevision.Any(x => x.LinkTemp.LinkID == LinkID.ToString()))
            {
                var revisionLink = linksRevision.FirstOrDefault(x => x.LinkTemp.LinkID == LinkID.ToString());
                var revisionLinkIndex = linksRevision.IndexOf(revisionLink);

                // First link moved up, or only one link: nothing to do.
                if (revisionLinkIndex == 0 && commandType == 1 || revisionLinkIndex == 0 && (linksRevision.Count - 1) == 0)
                    return;

                var thisPosition = revisionLink.LinkTemp.Position;
                // Last link moved down: nothing to do.
                if (commandType != 1 && revisionLinkIndex == linksRevision.Count - 1)
                    return;

                if (commandType == 1)
                {
                    linksRevision[revisionLinkIndex].LinkTemp.Position = linksRevision[revisionLinkIndex - 1].LinkTemp.Position;
                    linksRevision[revisionLinkIndex - 1].LinkTemp.Position = thisPosition;
                }
                else
                {
                    linksRevision[revisionLinkIndex].LinkTemp.Position = linksRevision[revisionLinkIndex + 1].LinkTemp.Position;
                    linksRevision[revisionLinkIndex + 1].LinkTemp.Position = thisPosition;
                }
                var json = JsonHelper.Serialize(linksRevision);
                ArticleRevisionsDB.UpdateArticleRevisionLinksRevisions(revisionId, json);
            }
        }

        /// <summary>
        /// Renumbers live links from 1 in Position order and saves. Deleted links keep their old
        /// Position and do not use up a number.
        /// </summary>
        public static void ReorganizeLinkPositions(int revisionId)
        {
            var revisionJson = ArticleRevisionsDB.SelectLinksRevisions(revisionId);

            var linksRevision = new List<LinkTempRevision>();
            if (!string.IsNullOrEmpty(revisionJson))
            {
                linksRevision = JsonConvert.DeserializeObject<List<LinkTempRevision>>(revisionJson);
                if (linksRevision != null && linksRevision.Count > 0)
                {
                    linksRevision = linksRevision.OrderBy(a => a.LinkTemp.Position).ToList();

                    var i = 1;
                    for (int c = 0; c < linksRevision.Count; c++)
                    {
                        if (!linksRevision[c].Deleted)
                        {
                            linksRevision[c].LinkTemp.Position = i;
                            i++;
                        }
                    }

                    ArticleRevisionsDB.UpdateArticleRevisionLinksRevisions(revisionId, JsonHelper.Serialize(linksRevision));
                }
            }
        }
        #endregion Links methods

        #region Localization methods

        /// <summary>
        /// Stores the given localization JSON for the revision as passed.
        /// </summary>
        public static void UpdateArticleRevisionLocalizationRevisions(int HistoryEntryID, string LocalizationRevisions)
        {
            ArticleRevisionsDB.UpdateArticleRevisionLocalizationRevisions(HistoryEntryID, LocalizationRevisions);
        }

        /// <summary>
        /// Returns the raw localization JSON read by the two methods below.
        /// </summary>
        public static string SelectLocalizationRevisions(int HistoryEntryID)
        {
            return ArticleRevisionsDB.SelectLocalizationRevisions(HistoryEntryID);
        }

        /// <summary>
        /// Inserts or replaces one localization in the revision, keyed by LocaleCode. A match is
        /// replaced by the whole object passed in, not merged field by field.
        /// </summary>
        public static void AddUpdateLocalizationToRevisionList(int revisionId, ArticleLocalization articleLocalization)
        {
            string localizationJson = SelectLocalizationRevisions(revisionId);
            var localizationsrevision = JsonHelper.Deserialize<List<ArticleLocalization>>(localizationJson);
            // No stored JSON, or JSON that deserializes to null, starts a new list, so the first
            // localization of a revision is added.
            if (localizationsrevision == null)
            {
                localizationsrevision = new List<ArticleLocalization>();
            }
            if (localizationsrevision.Any(x => x.LocaleCode == articleLocalization.LocaleCode))
            {
                var revArticleLocalization = localizationsrevision.FirstOrDefault(x => x.LocaleCode == articleLocalization.LocaleCode);
                if (revArticleLocalization != null)
                {
                    var revisionLinkIndex = localizationsrevision.IndexOf(revArticleLocalization);
                    localizationsrevision[revisionLinkIndex] = articleLocalization;
                }
            }
            else
            {
                // A new locale code is appended at the end; the list has no position field to
                // maintain.
                localizationsrevision.Add(articleLocalization);

            }
            UpdateArticleRevisionLocalizationRevisions(revisionId, JsonHelper.Serialize(localizationsrevision));

        }

        /// <summary>
        /// Marks the first localization with the given locale code as deleted, keeping it in the
        /// list.
        /// </summary>
        public static void DeleteRevisionLocalization(int HistoryEntryID, string localeCode)
        {
            var revisionJson = SelectLocalizationRevisions(HistoryEntryID);

            var localizationRevisions = JsonHelper.Deserialize<List<ArticleLocalization>>(revisionJson);


            if (localizationRevisions != null)
            {
                if (localizationRevisions.Any(x => x.LocaleCode == localeCode))
                {
                    localizationRevisions.FirstOrDefault(x => x.LocaleCode == localeCode).IsDeleted = true;
                }
            }
            // The list is written back even when no locale matched or nothing was stored, unlike
            // the document and link deletes.
            UpdateArticleRevisionLocalizationRevisions(HistoryEntryID, JsonHelper.Serialize(localizationRevisions));
        }

        /// <summary>
        /// Sets the revision's option for hiding the default locale to setValue.
        /// </summary>
        public static void UpdateArticleHideDefaultLocaleOption(int HistoryEntryID, bool setValue)
        {
            ArticleRevisionsDB.UpdateArticleHideDefaultLocaleOption(HistoryEntryID, setValue);
        }

        #endregion Localization methods

        #region Maps methods
        /// <summary>
        /// Stores the maps JSON for the revision as passed; no parsing happens in this class.
        /// </summary>
        public static void UpdateArticleRevisionMapsRevisions(int HistoryEntryID, string MapsRevisions)
        {
            ArticleRevisionsDB.UpdateArticleRevisionMapsRevisions(HistoryEntryID, MapsRevisions);
        }

        /// <summary>
        /// Returns the maps JSON for the revision unchanged.
        /// </summary>
        public static string SelectArticleMapsRevisions(int HistoryEntryID)
        {
            return ArticleRevisionsDB.SelectArticleMapsRevisions(HistoryEntryID);
        }
        #endregion Maps methods

        #region tags methods
        /// <summary>
        /// Stores the tags text for the revision as passed.
        /// </summary>
        public static void UpdateArticleRevisionTagsRevision(int HistoryEntryID, string TagssRevisions)
        {
            ArticleRevisionsDB.UpdateArticleRevisionTagsRevision(HistoryEntryID, TagssRevisions);
        }

        /// <summary>
        /// Returns the tags text for the revision unchanged.
        /// </summary>
        public static string SelectArticleTagssRevisions(int HistoryEntryID)
        {
            return ArticleRevisionsDB.SelectArticleTagssRevisions(HistoryEntryID);
        }
        #endregion tags methods

        #region categories methods
        /// <summary>
        /// Stores the categories text for the revision as passed.
        /// </summary>
        public static void UpdateArticleCategoriesRevision(int HistoryEntryID, string CategoriesRevisions)
        {
            ArticleRevisionsDB.UpdateArticleCategoriesRevision(HistoryEntryID, CategoriesRevisions);
        }

        /// <summary>
        /// Returns the categories text for the revision unchanged.
        /// </summary>
        public static string SelectArticleCategoriesRevisions(int HistoryEntryID)
        {
            return ArticleRevisionsDB.SelectArticleCategoriesRevisions(HistoryEntryID);
        }
        #endregion categories methods

        #region events methods
        /// <summary>
        /// Stores the events text for the revision as passed.
        /// </summary>
        public static void UpdateArticleRevisionEventRevisions(int HistoryEntryID, string EventRevisions)
        {
            ArticleRevisionsDB.UpdateArticleRevisionEventRevisions(HistoryEntryID, EventRevisions);
        }

        /// <summary>
        /// Returns the events text for the revision unchanged.
        /// </summary>
        public static string SelectEventsDataRevisions(int HistoryEntryID)
        {
            return ArticleRevisionsDB.SelectEventsDataRevisions(HistoryEntryID);
        }
        #endregion events methods

        #region Integrated galleries methods
        /// <summary>
        /// Stores the integrated galleries text for the revision as passed.
        /// </summary>
        public static void UpdateArticleRevisionIntegratedGalleries(int HistoryEntryID, string IntegratedGalleries)
        {
            ArticleRevisionsDB.UpdateArticleRevisionIntegratedGalleries(HistoryEntryID, IntegratedGalleries);
        }

        /// <summary>
        /// Returns the integrated galleries text for the revision unchanged.
        /// </summary>
        public static string SelectIntegratedGalleriesRevisions(int HistoryEntryID)
        {
            return ArticleRevisionsDB.SelectIntegratedGalleriesRevisions(HistoryEntryID);
        }
        #endregion Integrated galleries methods

        #region Customfields methods
        /// <summary>
        /// Stores the custom fields text for the revision as passed.
        /// </summary>
        public static void UpdateArticleCustomFieldsRevisions(int HistoryEntryID, string CustomFieldsRevisions)
        {
            ArticleRevisionsDB.UpdateArticleCustomFieldsRevisions(HistoryEntryID, CustomFieldsRevisions);
        }

        /// <summary>
        /// Returns the custom fields text for the revision unchanged.
        /// </summary>
        public static string SelectCustomFieldsRevisions(int HistoryEntryID)
        {
            return ArticleRevisionsDB.SelectCustomFieldsRevisions(HistoryEntryID);
        }

        #endregion

        #region Other

        /// <summary>
        /// Sets the revision's CFGroupeID to the given int through the data layer.
        /// </summary>
        public static void UpdateArticleCFGroupeIDRevision(int HistoryEntryID, int CFGroupeID)
        {
            ArticleRevisionsDB.UpdateArticleCFGroupeIDRevision(HistoryEntryID, CFGroupeID);
        }

        #endregion
    }
}
