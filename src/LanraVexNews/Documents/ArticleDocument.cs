/*
 * Serializable data holders for uploaded article documents: a full document record, a shorter
 * display form with owner name and download permission, a document-to-locale link, a download log
 * entry and a path-and-name pair for deletion. Only ArticleDocument's constructor sets anything;
 * every other constructor leaves all properties at their type defaults.
 */
using System;

namespace EvriRen.Modules.LanraVexNews.Documents
{ 
	/// <summary>
	/// Represents an doc enty.
	/// </summary>
	[Serializable()]
    public sealed class ArticleDocument
	{
		/// <summary>
		/// A new ArticleDocument starts with AllLanguages and Visible set to true and Target set to
		/// LinkTarget._self, so callers only override what differs.
		/// </summary>
		public ArticleDocument( )
		{
			AllLanguages = true;
			Visible      = true;
			Target       = LinkTarget._self;
		}

		public int DocumentID{ get; set; }

		public int PortalID{ get; set; }

        public int UserID { get; set; }

		public DateTime DateUploaded{ get; set; }

		public string FilePath{ get; set; }

		public string Title{ get; set; }

		public string Description{ get; set; }

		public int NumberOfDownloads{ get; set; }

		/// <summary>
		/// Stored as long, so file sizes past the int range of about 2 GB fit.
		/// </summary>
		public long FileSize{ get; set; }

		public bool AllLanguages{ get; set; }

		public bool Visible{ get; set; }

		public string FileExtension{ get; set; }

		public string FileName{ get; set; }

		public int Position { get; set; }

		public LinkTarget Target { get; set; }

        public bool HasRolePermissions { get; set; }
	}

    /// <summary>
    /// Represents an doc enty.
    /// </summary>
    [Serializable()]
    public sealed class ArticleDocumentShortData
    {
        /// <summary>
        /// Nothing is set here: strings stay null, numbers zero, flags false and DateUploaded
        /// DateTime.MinValue until assigned.
        /// </summary>
        public ArticleDocumentShortData()
        {
        }

        public int DocumentID { get; set; }

        public string OwnerDisplayName { get; set; }

        public DateTime DateUploaded { get; set; }

        public string FilePath { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public int NumberOfDownloads { get; set; }

        public long FileSize { get; set; }

        public string FileName { get; set; }

        public string Extension { get; set; }

        public LinkTarget Target { get; set; }

        public bool HasRolePermissions { get; set; }

        public bool CanDownload { get; set; }
    }

	/// <summary>
	/// Pairs one DocumentID with one LocaleCode, so each document-locale pairing is its own
	/// instance.
	/// </summary>
	[Serializable()]
	public sealed class DocumentLocale
	{
		public DocumentLocale()
		{
		
		}

		public int DocumentID { get; set; }

		public string LocaleCode { get; set; }
	}

	/// <summary>
	/// Represents an doc enty.
	/// </summary>
	[Serializable()]
    public sealed class DocumentDownloadInfo
	{
		public DocumentDownloadInfo( )
		{
		}

		public int DownloadInfoID { get; set; }

		public int DocEntryID { get; set; }

		/// <summary>
		/// Nullable, so a download record can exist with no user attached.
		/// </summary>
		public int? UserID { get; set; }

		/// <summary>
		/// Any time zone on this value comes from the caller; nothing here converts it.
		/// </summary>
		public DateTime DateDownload { get; set; }

		public string DownloadIP { get; set; }

	}

	/// <summary>
	/// Carries a file path and a document name together, with no ID and no other data.
	/// </summary>
	[Serializable()]
    public sealed class DocumentDeleteInfo
	{
		public DocumentDeleteInfo( )
		{
			
		}

		public string filePath { get; set; }

		public string documentName { get; set; }
	}
}
