/*
 * Carries uploaded-document data between the edit screens and the database layer, and exposes the
 * document operations as static calls. DocumentTemp holds one document's editable values.
 * DocumentTempRevision wraps one of them with deleted and replaced flags and a marker for where it
 * came from. DocumentController forwards every call straight to DocumentDataDB with the same
 * arguments and returns its result unchanged. No checks, caching or error handling happen at this
 * level, so argument rules and failure behaviour are whatever DocumentDataDB applies.
 */
using System;
using System.Collections.Generic;
using System.Web.UI.WebControls;

using System.Data;
using DotNetNuke.Entities.Portals;
using System.Data.SqlClient;

using EvriRen.Modules.LanraVexNews;

namespace EvriRen.Modules.LanraVexNews.Documents
{
    #region DocumentTemp class

    /// <summary>
    /// Marked serializable so instances can be stored in serialized form. Every member is a plain
    /// auto-property with no validation, so nothing here keeps paired values such as
    /// SelectedLocales and SelectedLocalesText consistent with each other.
    /// </summary>
    [Serializable]
    public class DocumentTemp
    {
        public string DocEntryID { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public DateTime DateUploaded { get; set; }
        public Int64 FileSize { get; set; }
        public string FilePath { get; set; }
        public string FileName { get; set; }
        public string FileExtension { get; set; }
        public int Position { get; set; }
        public string SelectedLocalesText { get; set; }
        public string SelectedLocales { get; set; }
        public Boolean Visible { get; set; }
        public Boolean TitleAsFilename { get; set; }
        public Boolean InUseByOther { get; set; }
        public string DisplayName { get; set; }
        public Int32 NumberOfDownloads { get; set; }
        public byte Target { get; set; }

        public Boolean HasRolePermissions { get; set; }
        public string SelectedRolePermissions { get; set; }
        public string SelectedRolePermissionsText { get; set; }

        /// <summary>
        /// Only the values below get defaults. Strings not assigned here, such as Title, FilePath
        /// and FileName, start as null, so code reading them must allow for null. SelectedLocales
        /// and DisplayName start as empty strings, and a new document starts visible with zero
        /// downloads.
        /// </summary>
        public DocumentTemp()
        {
            this.SelectedLocales = "";
            this.DisplayName = "";
            this.NumberOfDownloads = 0;
            this.Target = 1;    // blank - 1, self - 2
            this.Visible = true;
        }
    }

    /// <summary>
    /// Wrapper class for DocumentTemp
    /// which holds the data for deleted and/or edited documents
    /// </summary>
    [Serializable]
    public class DocumentTempRevision
    {
        /// <summary>
        /// The wrapped document stays null after construction until a caller assigns it.
        /// </summary>
        public DocumentTemp DocumentTemp { get; set; }
        public bool Deleted { get; set; }
        public bool Replaced { get; set; }      //Indicates whether the DocArticle had been deleted and something else inserted in its place

        /// <summary>
        /// Set negative number for new DocArticle(ListIndex.NewInsertedArticle) not assosiated with any already saved
        /// or positive in the case it was copied from existing doc
        /// </summary>
        public int FromExistingArticle { get; set; }

        /// <summary>
        /// Leaves Deleted and Replaced false and FromExistingArticle at 0, which is neither the
        /// negative nor the positive marker described above.
        /// </summary>
        public DocumentTempRevision()
        {
            
        }
    }

    #endregion

    #region DocumentController

    /// <summary>
    /// Static class with no state of its own; each method is a one-line pass-through to the
    /// DocumentDataDB method of the same name.
    /// </summary>
    public static class DocumentController
    {
        public static int InsertDocument(ArticleDocument document)
        {
            return DocumentDataDB.InsertDocument(document);
        }

        /// <summary>
        /// Applicable for adding different language version of existing doc
        /// </summary>
        /// <param name="ArticleID"></param>
        /// <param name="DocumentID"></param>
        public static int InsertArticleDocumentItem(int ArticleID, int DocumentID)
        {
            // Forwards the pair unchanged and returns DocumentDataDB's integer result as is.
            return DocumentDataDB.InsertArticleDocumentItem(ArticleID, DocumentID);
        }

        public static int UpdateArticleDocument(ArticleDocument document)
        {
            return DocumentDataDB.UpdateArticleDocument(document);
        }

        public static void DeleteArticleDocument(int DocumentID, int ArticleID)
        {
            DocumentDataDB.DeleteArticleDocument(DocumentID, ArticleID);
        }

        public static ArticleDocumentShortData GetDocumentShortDataByDocumentID(int documentId, int userId)
        {
            return DocumentDataDB.GetDocumentShortDataByDocumentID(documentId, userId);
        }

        public static void InsertDocumentDownloadInfo(DocumentDownloadInfo ddi)
        {
            DocumentDataDB.InsertDocumentDownloadInfo(ddi);
        }

        public static void InsertDocumentLocale(DocumentLocale dl)
        {
            DocumentDataDB.InsertDocumentLocale(dl);
        }

        public static void DeleteDocumentLocales(int DocumentID)
        {
            DocumentDataDB.DeleteDocumentLocales(DocumentID);
        }

        /// <summary>
        /// To pass RoleId null when adding AllUsers role
        /// </summary>
        /// <param name="documentId"></param>
        /// <param name="roleId"></param>
        public static void InsertDocumentRolePermission(int documentId, Nullable<int> roleId)
        {
            // A null roleId is passed on untouched, and turning it into a database value is left
            // to DocumentDataDB.
            DocumentDataDB.InsertDocumentRolePermission(documentId, roleId);
        }

        public static void DeleteDocumentRolePermissions(int documentId)
        {
            DocumentDataDB.DeleteDocumentRolePermissions(documentId);
        }

        public static List<DocumentTemp> GetArticleDocumentsForEdit(int articleId)
        {
            return DocumentDataDB.GetArticleDocumentsForEdit(articleId);
        }

        public static DataSet GetDataSetArticleDocumentsForEdit(int articleId)
        {
            return DocumentDataDB.GetDataSetArticleDocumentsForEdit(articleId);
        }

        public static DataSet GetArticleDocumentsForEditWithPageing(int ArticleID, int From, int To)
        {
            // From and To are forwarded without range checks, so negative values or From greater
            // than To reach the data layer as given.
            return DocumentDataDB.GetArticleDocumentsForEditWithPageing(ArticleID, From, To);
        }

        public static void ExchangeArticleDocumentsPositions(int ArticleID, int DocumentID, byte ComandType)
        {
            // ComandType is forwarded as a raw byte, and its meaning is set by DocumentDataDB.
            DocumentDataDB.ExchangeArticleDocumentsPositions(ArticleID, DocumentID, ComandType);
        }

        public static System.Data.DataSet SearchDocumentsByUser(int UserID, int PortalID, string SearchCondition)
        {
            return DocumentDataDB.SearchDocumentsByUser(UserID, PortalID, SearchCondition);
        }
    }

    #endregion
}
