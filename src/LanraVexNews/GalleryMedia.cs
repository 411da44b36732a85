/*
 * Carries one gallery media item as a serializable object: its IDs, display texts, image and video
 * URLs, rating, upload time, metadata and GPS position. Every property is a plain get/set over a
 * private field, with no validation or transformation, so whatever a caller assigns, null
 * included, is what later readers get. The constructor sets every string field to empty, both
 * nullable fields to null, the upload time to the current UTC time and ShowMedia to "preloader".
 * Numeric and boolean fields keep their type defaults.
 */
using System;

namespace EvriRen.Modules.LanraVexNews
{
    /// <summary>
    /// Serializable lets the runtime serializers store the object field by field; every field is a
    /// primitive, string, DateTime or nullable struct, so none of them blocks serialization.
    /// </summary>
    [Serializable]
    public class GalleryMedia
    {
        /// <summary>
        /// The constructor leaves the integer IDs alone, so each reads 0 until it is assigned.
        /// </summary>
        private int _PictureID;
        private int _GalleryID;
        private int _ModuleID;
        private int _UploaderUserID;
        /// <summary>
        /// From here on the constructor sets each string field to string.Empty, except ShowMedia,
        /// which gets its own default.
        /// </summary>
        private string _Title;
        private string _Description;
        private string _GalleryName;
        private string _GalleryDescription;
        private string _FileName;
        private string _ThumbUrl;
        private string _MediaType;
        private string _ShortEmbedUrl;
        private string _ViewerThumb;
        private string _Info;
        private string _ImageUrl;
        private string _StartupImage;
        private string _HiResVersion;
        /// <summary>
        /// Both display flags start false, the bool default, because the constructor does not set
        /// them.
        /// </summary>
        private bool _DisplayTitle;
        private bool _DisplayDecsription;
        private string _TitleClass;
        private string _AltTag;
        private string _PPTitle;
        private string _ThumbnailImage;
        private string _VideoSize;
        private int _MediaItemIndex;
        /// <summary>
        /// Nullable so that an item can carry no journal link at all; the constructor sets it to
        /// null explicitly.
        /// </summary>
        private int? _JournalId;
        /// <summary>
        /// Starts at 0, which cannot be told apart from a stored rating of zero, whereas
        /// CurrentUserRating is nullable and so can hold no value.
        /// </summary>
        private decimal _RatingValue;
        /// <summary>
        /// Public as well as backing DateUploaded, so code can write it directly or through the
        /// property and both store the same value.
        /// </summary>
        public DateTime _DateUploaded;
        /// <summary>
        /// Null, set by the constructor, means no rating, as distinct from a rating of 0.
        /// </summary>
        private decimal? _CurrentUserRating;
        private string _SmbData;
        private string _ExifMetaData;
        /// <summary>
        /// The GPS coordinates are doubles that the constructor leaves at 0.0, so an item with no
        /// location data reports latitude 0, longitude 0.
        /// </summary>
        private double _GPSLongitude;
        private double _GPSLatitude;
        /// <summary>
        /// The only field whose constructor default is a non-empty string ("preloader").
        /// </summary>
        private string _ShowMedia;
        /// <summary>
        /// Left at 0 by the constructor, like MediaItemIndex.
        /// </summary>
        private int _Position;

        /// <summary>
        /// Gets or sets the PictureID
        /// </summary>
        public int PictureID
        {
            get
            {
                return _PictureID;
            }
            set
            {
                // Stored as given; there is no range check, so zero or negative IDs pass through.
                _PictureID = value;
            }
        }

        /// <summary>
        /// Gets or sets the GalleryID
        /// </summary>
        public int GalleryID
        {
            get
            {
                return _GalleryID;
            }
            set
            {
                _GalleryID = value;
            }
        }

        /// <summary>
        /// Gets or sets the ModuleID
        /// </summary>
        public int ModuleID
        {
            get
            {
                return _ModuleID;
            }
            set
            {
                _ModuleID = value;
            }
        }

        /// <summary>
        /// Gets or sets the UploaderUserID
        /// </summary>
        public int UploaderUserID
        {
            get
            {
                return _UploaderUserID;
            }
            set
            {
                _UploaderUserID = value;
            }
        }
        
        /// <summary>
        /// Gets or sets the Title
        /// </summary>
        public string Title
        {
            get
            {
                return _Title;
            }
            set
            {
                // Assigning null replaces the empty default, so readers that expect a non-null
                // Title rely on callers never passing null.
                _Title = value;
            }
        }

        /// <summary>
        /// Gets or sets the Description
        /// </summary>
        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                _Description = value;
            }
        }

        /// <summary>
        /// Gets or sets the GalleryName
        /// </summary>
        public string GalleryName
        {
            get
            {
                return _GalleryName;
            }
            set
            {
                _GalleryName = value;
            }
        }

        /// <summary>
        /// Gets or sets the GalleryDescription
        /// </summary>
        public string GalleryDescription
        {
            get
            {
                return _GalleryDescription;
            }
            set
            {
                _GalleryDescription = value;
            }
        }

        /// <summary>
        /// Gets or sets the FileName
        /// </summary>
        public string FileName
        {
            get
            {
                return _FileName;
            }
            set
            {
                _FileName = value;
            }
        }

        /// <summary>
        /// Gets or sets thumb URL.
        /// </summary>
        public string ThumbUrl
        {
            get
            {
                return _ThumbUrl;
            }
            set
            {
                _ThumbUrl = value;
            }
        }

        /// <summary>
        /// Empty after construction; the class accepts any string here.
        /// </summary>
        public string MediaType
        {
            get
            {
                return _MediaType;
            }
            set
            {
                _MediaType = value;
            }
        }

        /// <summary>
        /// Gets or sets the Short embed Url for video.
        /// </summary>
        public string ShortEmbedUrl
        {
            get
            {
                return _ShortEmbedUrl;
            }
            set
            {
                _ShortEmbedUrl = value;
            }
        }

        public string ViewerThumb
        {
            get
            {
                return _ViewerThumb;
            }
            set
            {
                _ViewerThumb = value;
            }
        }

        /// <summary>
        /// Gets or sets the info e.g. for a video metadata
        /// </summary>
        public string Info
        {
            get
            {
                return _Info;
            }
            set
            {
                _Info = value;
            }
        }

        public string ImageUrl
        {
            get
            {
                return _ImageUrl;
            }
            set
            {
                _ImageUrl = value;
            }
        }

        public string StartupImage
        {
            get
            {
                return _StartupImage;
            }
            set
            {
                _StartupImage = value;
            }
        }

        public string HiResVersion
        {
            get
            {
                return _HiResVersion;
            }
            set
            {
                _HiResVersion = value;
            }
        }

        public bool DisplayTitle
        {
            get
            {
                return _DisplayTitle;
            }
            set
            {
                _DisplayTitle = value;
            }
        }

        public bool DisplayDecsription
        {
            get
            {
                return _DisplayDecsription;
            }
            set
            {
                _DisplayDecsription = value;
            }
        }

        public string TitleClass
        {
            get
            {
                return _TitleClass;
            }
            set
            {
                _TitleClass = value;
            }
        }

        public string AltTag
        {
            get
            {
                return _AltTag;
            }
            set
            {
                _AltTag = value;
            }
        }

        public string PPTitle
        {
            get
            {
                return _PPTitle;
            }
            set
            {
                _PPTitle = value;
            }
        }

        public string ThumbnailImage
        {
            get
            {
                return _ThumbnailImage;
            }
            set
            {
                _ThumbnailImage = value;
            }
        }

        public string VideoSize
        {
            get
            {
                return _VideoSize;
            }
            set
            {
                _VideoSize = value;
            }
        }

        public int MediaItemIndex
        {
            get
            {
                return _MediaItemIndex;
            }
            set
            {
                _MediaItemIndex = value;
            }
        }

        /// <summary>
        /// Returns null until a journal ID is assigned, so callers must check HasValue before
        /// reading Value.
        /// </summary>
        public int? JournalId 
        {
            get
            {
                return _JournalId;
            }
            set
            {
                _JournalId = value;
            }
        }

        public decimal RatingValue
        {
            get
            {
                return _RatingValue;
            }
            set
            {
                _RatingValue = value;
            }
        }

        /// <summary>
        /// Defaults to the time the instance was constructed, in UTC, not to an upload time unless
        /// a loader overwrites it; a value assigned later keeps whatever DateTimeKind it carries.
        /// </summary>
        public DateTime DateUploaded
        {
            get
            {
                return _DateUploaded;
            }
            set
            {
                _DateUploaded = value;
            }
        }

        /// <summary>
        /// Null until set; while it is null, every relational comparison with a number returns
        /// false under C# lifted operators.
        /// </summary>
        public decimal? CurrentUserRating
        {
            get
            {
                return _CurrentUserRating;
            }
            set
            {
                _CurrentUserRating = value;
            }
        }

        public string SmbData
        {
            get
            {
                return _SmbData;
            }
            set
            {
                _SmbData = value;
            }
        }

        public string ExifMetaData
        {
            get
            {
                return _ExifMetaData;
            }
            set
            {
                _ExifMetaData = value;
            }
        }

        public double GPSLongitude
        {
            get
            {
                return _GPSLongitude;
            }
            set
            {
                _GPSLongitude = value;
            }
        }

        public double GPSLatitude
        {
            get
            {
                return _GPSLatitude;
            }
            set
            {
                _GPSLatitude = value;
            }
        }

        public string ShowMedia
        {
            get
            {
                return _ShowMedia;
            }
            set
            {
                _ShowMedia = value;
            }
        }

        public int Position
        {
            get
            {
                return _Position;
            }
            set
            {
                _Position = value;
            }
        }
        /// <summary>
        /// Default Constructor
        /// </summary>
        public GalleryMedia()
        {
            // Every string starts empty instead of null, so string calls on an untouched item do
            // not throw a NullReferenceException.
            _Title = string.Empty;
            _Description = string.Empty;
            _GalleryName = string.Empty;
            _GalleryDescription = string.Empty;
            _FileName = string.Empty;
            _ThumbUrl = string.Empty;
            _MediaType = string.Empty;
            _ShortEmbedUrl = string.Empty;
            _ViewerThumb = string.Empty;
            _Info = string.Empty;
            _ImageUrl = string.Empty;
            _StartupImage = string.Empty;
            _HiResVersion = string.Empty;
            _TitleClass = string.Empty;
            _AltTag = string.Empty;
            _PPTitle = string.Empty;
            _ThumbnailImage = string.Empty;
            _VideoSize = string.Empty;
            // Written out even though null is already the default for a nullable field.
            _JournalId = null;
            // UtcNow gives a value of DateTimeKind.Utc that does not depend on the server's time
            // zone.
            _DateUploaded = DateTime.UtcNow;
            _CurrentUserRating = null;
            _SmbData = string.Empty;
            _ExifMetaData = string.Empty;
            _ShowMedia = "preloader";
        }
    }
}
