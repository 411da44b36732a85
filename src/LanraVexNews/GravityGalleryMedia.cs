/*
 * Turns database rows into gallery media objects and builds letter-based title filters for search.
 * MediaListFromDataTable walks a table and hands each row to MediaFromDataRow, which reads columns
 * one by one and keeps the constructor defaults wherever a value is DBNull. When the user ID is
 * -1, the liked flag comes from the ASP.NET session instead of the row. ByLetterSettingsJsonDemo
 * holds a comma-separated alphabet and groups its entries by length. GetPartialSql turns those
 * groups into a parameterised SQL fragment. The split list and the grouping are cached on first
 * use, so the alphabet must be chosen before either is first read.
 */
using System;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using System.Web;
using System.Web.SessionState;
using System.Runtime.Serialization;

namespace EvriRen.Modules.LanraVexNews
{

    #region Gravity Gallery classes

    [Serializable()]
    public class GravityGalleryMedia : IRequiresSessionState
    {
        /// <summary>
        /// Read from the "ID" column, and also used to build the session key for anonymous likes.
        /// </summary>
        public int PictureID;
        public int UploaderUserID;
        public string Title;
        public string Subtitle;
        public string Description;
        public string FileName;
        public string ThumbUrl;
        public string MediaType;
        public string ShortEmbedUrl;
        public string ViewerThumb;
        public string Info;
        public string ImageUrl;
        public string StartupImage;
        public string HiResVersion;
        public string MediaLink;
        /// <summary>
        /// Nullable and left null by the constructor; NumberOfJournalComments is read only when
        /// this has a value.
        /// </summary>
        public int? JournalId;
        public int RatingCount;
        public decimal RatingValue;
        /// <summary>
        /// Holds whatever MediaRatedByThisUser converts to, and stays 0 when that column is DBNull.
        /// </summary>
        public int CurrentUserRating;
        public int NumberOfViews;
        public int NumberOfLikes;
        public int NumberOfJournalLikes;
        /// <summary>
        /// For a signed-in user this is set from the row; for user -1 it is set from session state.
        /// </summary>
        public bool LikedByThisUser;
        public bool LikedByThisUserInJournal;
        public int NumberOfDownloads;
        public DateTime DateUploaded;
        public int GalleryID;
        public int Position;
        public int NumberOfComments;
        public int NumberOfJournalComments;
        public int PreviousMediaPictureID;
        public int NextMediaPictureID;
        public int FirstMediaPictureID;
        public int LastMediaPictureID;
        public long FileSize;
        public string ExifMetaData;
        public double GPSLongitude;
        public double GPSLatitude;
        public UserData ItemUploader;
        public string ThumbToView;
        public string WebpThumbToView;
        /// <summary>
        /// True whenever the ThumbCreated column holds any non-null value; the value itself is
        /// never read.
        /// </summary>
        public bool ThumbCreated;
        public bool WebpThumbCreated;
        /// <summary>
        /// A 1-based position in the source table, assigned by MediaListFromDataTable rather than
        /// read from a row.
        /// </summary>
        public int RowLinePosition;
        public string CommentsXML;
        public string JournalCommentsXML;
        public List<UserData> UsersWhoLikedMedia;
        public string DownloadUrl;

        /// <summary>
        /// Strings start empty rather than null, so columns skipped as DBNull still read as "".
        /// DateUploaded falls back to the current UTC time, and both position fields start at 1.
        /// </summary>
        public GravityGalleryMedia()
        {
            Title = String.Empty;
            Subtitle = String.Empty;
            Description = String.Empty;
            FileName = String.Empty;
            ThumbUrl = String.Empty;
            MediaType = String.Empty;
            ShortEmbedUrl = String.Empty;
            ViewerThumb = String.Empty;
            Info = String.Empty;
            ImageUrl = String.Empty;
            StartupImage = String.Empty;
            HiResVersion = String.Empty;
            MediaLink = String.Empty;
            JournalId = null;
            DateUploaded = DateTime.UtcNow;
            Position = 1;
            ExifMetaData = String.Empty;
            ThumbToView = String.Empty;
            WebpThumbToView = String.Empty;
            RowLinePosition = 1;
            CommentsXML = String.Empty;
            JournalCommentsXML = String.Empty;
            UsersWhoLikedMedia = new List<UserData>();
            DownloadUrl = "";
        }


        /// <summary>
        /// Rows keep table order, and z numbers them from 1: a three-row table yields
        /// RowLinePosition 1, 2, 3. An empty table returns an empty list.
        /// </summary>
        public static List<GravityGalleryMedia> MediaListFromDataTable(DataTable table, Int32 currentUserId)
        {
            List<GravityGalleryMedia> media = new List<GravityGalleryMedia>();
            Int32 z = 1;
            foreach (DataRow row in table.Rows)
            {
                GravityGalleryMedia gravityGalleryMedia = MediaFromDataRow(row, currentUserId);
                gravityGalleryMedia.RowLinePosition = z++;
                media.Add(gravityGalleryMedia);
            }

            return media;
        }

        /// <summary>
        /// ID, UploaderID, FileName, ThumbUrl and MediaType are cast with no DBNull check, so they
        /// must be non-null. Every column read without a Columns.Contains guard must exist, or the
        /// DataRow indexer throws.
        /// </summary>
        public static GravityGalleryMedia MediaFromDataRow(DataRow itemRow, Int32 currentUserId)
        {
            GravityGalleryMedia media = new GravityGalleryMedia();
            media.PictureID = (Int32)itemRow["ID"];
            media.UploaderUserID = (Int32)itemRow["UploaderID"];
            media.FileName = (String)itemRow["FileName"];
            if (itemRow["Title"] != DBNull.Value)
                media.Title = (String)itemRow["Title"];
            if (itemRow["Description"] != DBNull.Value)
                media.Description = (String)itemRow["Description"];
            media.ThumbUrl = (String)itemRow["ThumbUrl"];
            media.MediaType = (String)itemRow["MediaType"];
            if (itemRow["GalleryId"] != DBNull.Value)
                media.GalleryID = (Int32)itemRow["GalleryId"];
            if (itemRow["ShortEmbedUrl"] != DBNull.Value)
                media.ShortEmbedUrl = (String)itemRow["ShortEmbedUrl"];
            if (itemRow["ViewerThumb"] != DBNull.Value)
                media.ViewerThumb = (String)itemRow["ViewerThumb"];
            if (itemRow["Info"] != DBNull.Value)
                media.Info = (String)itemRow["Info"];
            if (itemRow["StartupImage"] != DBNull.Value)
                media.StartupImage = (String)itemRow["StartupImage"];
            if (itemRow["HiResVersion"] != DBNull.Value)
                media.HiResVersion = (String)itemRow["HiResVersion"];
            if (itemRow["RatingCount"] != DBNull.Value)
                media.RatingCount = (Int32)itemRow["RatingCount"];
            if (itemRow["RatingValue"] != DBNull.Value)
                media.RatingValue = (decimal)itemRow["RatingValue"];
            if (itemRow["Uploaded"] != DBNull.Value)
                media.DateUploaded = (DateTime)itemRow["Uploaded"];
            // Only the presence of a value matters here: any non-null cell, even one meaning "no",
            // sets the flag true.
            if (itemRow["ThumbCreated"] != DBNull.Value)
                media.ThumbCreated = true;
            else
                media.ThumbCreated = false;
            if (itemRow["WebpThumbCreated"] != DBNull.Value)
                media.WebpThumbCreated = true;
            else
                media.WebpThumbCreated = false;
            if (itemRow["NumberOfViews"] != DBNull.Value)
                media.NumberOfViews = (Int32)itemRow["NumberOfViews"];
            if (itemRow["LikesCount"] != DBNull.Value)
                media.NumberOfLikes = (Int32)itemRow["LikesCount"];
            // DownloadsCount is optional: a missing column or a DBNull value both leave
            // NumberOfDownloads at 0.
            if (itemRow.Table.Columns.Contains("DownloadsCount"))
                if (itemRow["DownloadsCount"] != DBNull.Value)
                    media.NumberOfDownloads = (Int32)itemRow["DownloadsCount"];
            // -1 marks a user without an ID, so there is no per-user database flag. The session
            // key joins "MediaLiked_" and the picture ID, giving for example "MediaLiked_42". This
            // branch needs HttpContext.Current to be non-null.
            if (currentUserId == -1)
            {
                if (HttpContext.Current.Session != null && HttpContext.Current.Session["MediaLiked_" + media.PictureID.ToString()] != null
                    && HttpContext.Current.Session["MediaLiked_" + media.PictureID.ToString()] == (Object)"1")
                    media.LikedByThisUser = true;
            }
            else if (itemRow["MediaLikedByThisUser"] != DBNull.Value)
                media.LikedByThisUser = true;
            // Convert.ToInt32 accepts any numeric column type here, unlike the direct casts used
            // elsewhere.
            if (itemRow["MediaRatedByThisUser"] != DBNull.Value)
                media.CurrentUserRating = Convert.ToInt32(itemRow["MediaRatedByThisUser"]);
            // The cast to Int64 requires the FileSize column to hold a 64-bit integer; an int
            // column would throw.
            if (itemRow["FileSize"] != DBNull.Value)
                media.FileSize = (Int64)itemRow["FileSize"];
            // Only the column's presence is checked, so when CommentsCount exists its value must
            // not be DBNull.
            if (itemRow.Table.Columns.Contains("CommentsCount"))
                media.NumberOfComments = (Int32)itemRow["CommentsCount"];
            if (itemRow["ImageURL"] != DBNull.Value)
                media.ImageUrl = (String)itemRow["ImageURL"];
            // Builds the uploader from the same row. A DBNull ID becomes -1 and a DBNull display
            // name becomes "Unknown", while Email stays null.
            UserData itemUploader = new UserData();
            if (itemRow["UploaderID"] != DBNull.Value)
                itemUploader.UserID = (Int32)itemRow["UploaderID"];
            else
                itemUploader.UserID = -1;
            if (itemRow["DisplayName"] != DBNull.Value)
            { itemUploader.DisplayName = (String)itemRow["DisplayName"]; }
            else
            { itemUploader.DisplayName = "Unknown"; }
            if (itemRow["Email"] != DBNull.Value)
                itemUploader.Email = (String)itemRow["Email"];
            media.ItemUploader = itemUploader;
            if (itemRow.Table.Columns.Contains("CommentsXML") && itemRow["CommentsXML"] != DBNull.Value)
                media.CommentsXML = (String)itemRow["CommentsXML"];
            if (itemRow.Table.Columns.Contains("JournalCommentsXML") && itemRow["JournalCommentsXML"] != DBNull.Value)
                media.JournalCommentsXML = (String)itemRow["JournalCommentsXML"];
            // JournalId is tested first, so the NumberOfJournalComments column is only read when a
            // journal ID is set.
            if (media.JournalId.HasValue && itemRow["NumberOfJournalComments"] != DBNull.Value)
                media.NumberOfJournalComments = (Int32)itemRow["NumberOfJournalComments"];
            return media;
        }
    }

    /// <summary>
    /// A serializable holder for one user. The parameterless constructor leaves UserID at 0 and
    /// both strings null.
    /// </summary>
    [Serializable()]
    public class UserData
    {
        public int UserID;
        public string DisplayName;
        public string Email;

        public UserData()
        {
        }

        public UserData(Int32 userId, String displayName, String email)
        {
            UserID = userId;
            DisplayName = displayName;
            Email = email;
        }
    }

    /// <summary>
    /// Pairs a starting string with a count, both stored as plain fields behind properties.
    /// </summary>
    public class SearchLetter
    {
        private string _StartsWith;
        private int _Count;

        public string StartsWith
        {
            get { return _StartsWith; }
            set { _StartsWith = value; }
        }

        public int Count
        {
            get { return _Count; }
            set { _Count = value; }
        }
    }

    /// <summary>
    /// The DataMember names give the serialized form the lowercase keys "localeCode" and
    /// "alphabet".
    /// </summary>
    [DataContract]
    public class LocaleAlphabet
    {
        [DataMember(Name = "localeCode")]
        public string LocaleCode { get; set; }

        [DataMember(Name = "alphabet")]
        public string Alphabet { get; set; }
    }

    public class ByLetterSettingsJsonDemo
    {
        /// <summary>
        /// One group of alphabet entries that share the same character length, stored in
        /// Cardinality.
        /// </summary>
        public class LetterInfo
        {
            private int _Cardinality;
            private List<String> _Letter;

            public LetterInfo()
            {
                Letter = new List<string>();
            }

            public int Cardinality { get { return _Cardinality; } set { _Cardinality = value; } }

            public List<String> Letter { get { return _Letter; } set { _Letter = value; } }
        }

        private List<LetterInfo> _subAlphabetCardinality;
        private List<string> _searchAlphabetList;

        /// <summary>
        /// Defaults match the default branch of Set, so a new instance behaves as if a non-Spanish
        /// locale were chosen.
        /// </summary>
        public ByLetterSettingsJsonDemo()
        {
            this.SearchAlphabet = "A,B,C,D,E,F,G,H,I,J,L,M,N,O,P,Q,R,S,T,U,V,W,X,Y,Z";
            this.SearchAlphabetLikeMask = "one,two,three,four,five,six,seven,eight,nine,zero";
            this.SearchNumbersLikeMask = "my,your,his,her,our,their,other,one,two,three";
        }

        private string _SearchAlphabet;
        public string SearchAlphabet
        {
            get { return _SearchAlphabet; }
            set { _SearchAlphabet = value; }
        }

        private string _SearchAlphabetLikeMask;
        public string SearchAlphabetLikeMask
        {
            get { return _SearchAlphabetLikeMask; }
            set { _SearchAlphabetLikeMask = value; }
        }

        private string _SearchNumbersLikeMask;
        public string SearchNumbersLikeMask
        {
            get { return _SearchNumbersLikeMask; }
            set { _SearchNumbersLikeMask = value; }
        }

        /// <summary>
        /// The locale code is lowercased first, so "ES-ES" matches the "es-es" case. Any other code
        /// gets the full A to Z list, and a null code throws on ToLower. Call this before
        /// SearchAlphabetList or SubAlphabetCardinality is first read, because both cache their
        /// results.
        /// </summary>
        public void Set(string localeCode)
        {
            this.SearchAlphabet = "A,B,C,D,E,F,G,H,I,J,L,M,N,O,P,Q,R,S,T";
            this.SearchAlphabetLikeMask = "uno,dos,tres,cuatro,cinco,seis,siete,ocho,nueve,cero";
            this.SearchNumbersLikeMask = "my,your,his,her,our,their,other,one,two,three";
            switch (localeCode.ToLower())
            {
                case "es-es":
                    this.SearchAlphabet = "A,B,C,D,E,F,G,H,I,J,L,M,N,O,P,Q,R,S,T";
                    this.SearchAlphabetLikeMask = "uno,dos,tres,cuatro,cinco,seis,siete,ocho,nueve,cero";
                    this.SearchNumbersLikeMask = "my,your,his,her,our,their,other,one,two,three";
                    break;
                default:
                    this.SearchAlphabet = "A,B,C,D,E,F,G,H,I,J,L,M,N,O,P,Q,R,S,T,U,V,W,X,Y,Z";
                    this.SearchAlphabetLikeMask = "one,two,three,four,five,six,seven,eight,nine,zero";
                    this.SearchNumbersLikeMask = "my,your,his,her,our,their,other,one,two,three";
                    break;
            }
        }

        public string GetPartialSql()
        {
            List<LetterInfo> allGroupLetters = this.SubAlphabetCardinality();
            List<LetterInfo> group = allGroupLetters.OrderByDescending(x => x.Cardinality).ToList();
            string partialWhere = "";
            if (group.Count > 1)
            {
                for (int i = 0; i < group.Count; i++)
                {
                    if (i > 0)
                        partialWhere += " OR ";
                    // Each letter is a parameter, @Letter<group>_<index>, for the caller to supply.
                    partialWhere += "(SUBSTRING(Title, 1, " + group[i].Cardinality + ") IN(" + String.Join(",", group[i].Letter.Select((l, j) => "@Letter" + i + "_" + j)) + "))";
                    partialWhere += " AND (LEN(Title) >= " + group[i].Cardinality + ")";
                }
                partialWhere += " OR (Bit(UnicodeSearchAlphabetTest,1) = 0";
            }
            else
            {
                partialWhere = "(" + QuasaRiaConnectionManager.GetOwnerAndQualifier() + "SearchAlphabetTest = 0";
            }
            return partialWhere;
        }

        /// <summary>
        /// Groups appear in the order each length is first met in SearchAlphabetList, and each
        /// group keeps its entries in list order. Cardinality counts UTF-16 characters, and a
        /// repeated entry is added twice. The result is cached, so later changes to SearchAlphabet
        /// do not rebuild it.
        /// </summary>
        public List<LetterInfo> SubAlphabetCardinality()
        {
            if (_subAlphabetCardinality != null)
                return _subAlphabetCardinality;
            _subAlphabetCardinality = new List<LetterInfo>();
            foreach (var letter in this.SearchAlphabetList)
            {
                var cardinality = letter.ToCharArray().Length;
                LetterInfo info = _subAlphabetCardinality.Where(l => l.Cardinality == cardinality).FirstOrDefault();
                if (info != null)
                    info.Letter.Add(letter);
                else
                {
                    info = new LetterInfo() { Cardinality = cardinality };
                    info.Letter.Add(letter);
                    _subAlphabetCardinality.Add(info);
                }
            }
            return _subAlphabetCardinality;
        }

        /// <summary>
        /// Built once from SearchAlphabet with ',' as the separator, then reused on every later
        /// read.
        /// </summary>
        public List<String> SearchAlphabetList
        {
            get
            {
                if (_searchAlphabetList == null)
                {
                    _searchAlphabetList = StringHelpers.ToStringList(this.SearchAlphabet, ',');
                }
                return _searchAlphabetList;
            }
        }
    }

    #endregion
}
