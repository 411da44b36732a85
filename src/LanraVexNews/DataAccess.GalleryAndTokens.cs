/*
 * Reads and writes gallery media rows, article image settings and per-portal tokens through plain
 * parameterized SQL commands, each opened on its own connection from QuasaRiaConnectionManager and
 * closed by a using block. Every table name is built by prefixing GetOwnerAndQualifier() to the
 * table name, so all queries follow the same owner and qualifier. Gallery reads and edits take two
 * paths. With no revision id, they hit the EasyDNNnewsGalleryMedia table directly. With a revision
 * id, GetImageListFromGallery overlays revision JSON on the stored rows, and the update methods
 * hand the change to ArticleRevisionsController instead of touching the table.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using Newtonsoft.Json;
using DotNetNuke.Entities.Portals;
using System.Linq;
using EvriRen.Modules.LanraVexNews.ArticleRevisions;

namespace EvriRen.Modules.LanraVexNews
{
    public static partial class DataAccess
    {
        /// <summary>
        /// Fills a DataSet table named "GalleryMedia" with every column of a gallery's media,
        /// sorted by Position. When ByUserID is true, only rows whose AddedByUserID equals UserID
        /// are returned; otherwise all rows of the gallery are returned.
        /// </summary>
        public static DataSet GetImagesFromGalleryByUserID(int GalleryID, bool ByUserID,
          int UserID, int revisionId = 0, bool orderByDesc = false)
        {
            var objDataSet = new DataSet();
            using (SqlConnection objConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                // The two query texts differ only in the AddedByUserID filter. The sort direction
                // is appended as literal text, because ORDER BY direction cannot be a parameter.
                var Query = "";
                if (ByUserID)
                {
                    Query = @"SELECT * FROM " + QuasaRiaConnectionManager.
                      GetOwnerAndQualifier() +
                      "EasyDNNnewsGalleryMedia WHERE GalleryID=@GalleryID AND AddedByUserID=@UserID ORDER BY Position " + (orderByDesc ? "DESC" : "ASC");
                }
                else
                {
                    Query = @"SELECT * FROM " + QuasaRiaConnectionManager.
                      GetOwnerAndQualifier() +
                      "EasyDNNnewsGalleryMedia WHERE GalleryID=@GalleryID ORDER BY Position " + (orderByDesc ? "DESC" : "ASC");
                }
                using (SqlCommand objCommand = new SqlCommand(Query, objConnection))
                {
                    objCommand.Parameters.Add("@GalleryID", SqlDbType.Int).Value = GalleryID;
                    // @UserID is bound in both branches, but the non-filtered query never
                    // references it.
                    objCommand.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;
                    using (SqlDataAdapter objAdapter = new SqlDataAdapter(objCommand))
                    {
                        // Fill opens a named table even when the gallery has no rows, so callers
                        // get an empty "GalleryMedia" table rather than a missing one.
                        objAdapter.Fill(objDataSet, "GalleryMedia");
                    }
                }
            }
            return objDataSet;
        }

        /// <summary>
        /// Shorthand for the ascending form of GetImagesFromGallery(int, bool).
        /// </summary>
        public static DataSet GetImagesFromGallery(int GalleryID)
        {
            return GetImagesFromGallery(GalleryID, false);
            
        }

        /// <summary>
        /// Returns the same "GalleryMedia" table shape as GetImagesFromGalleryByUserID but never
        /// filters by user.
        /// </summary>
        public static DataSet GetImagesFromGallery(int GalleryID, bool orderByDesc)
        {
            var objDataSet = new DataSet();
            using (SqlConnection objConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                // When orderByDesc is false, nothing follows "ORDER BY Position ", so SQL Server's
                // default ascending order applies.
                using (SqlCommand objCommand = new SqlCommand(
                  @"SELECT * FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() +
                  "EasyDNNnewsGalleryMedia WHERE GalleryID=@GalleryID ORDER BY Position " + (orderByDesc ? "DESC" : ""), objConnection))
                {
                    objCommand.Parameters.Add("@GalleryID", 
                        SqlDbType.Int).Value = GalleryID;

                    using (SqlDataAdapter objAdapter = new SqlDataAdapter(objCommand))
                    {
                        objAdapter.Fill(objDataSet, "GalleryMedia");
                    }
                }
            }
            return objDataSet;
        }

        /// <summary>
        /// Builds typed GalleryMedia objects for a gallery in Position order. When revisionId is
        /// non-zero, it then overlays that revision's saved edits and deletions and re-sorts the
        /// list by the revised positions.
        /// </summary>
        public static List<GalleryMedia> GetImageListFromGallery(int GalleryID, bool orderByDesc, int revisionId)
        {
            var galleryImageList = new List<GalleryMedia>();
            using (SqlConnection objConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                // Only the eight columns mapped below are selected, so any new property on
                // GalleryMedia needs a matching column added here.
                using (SqlCommand objCommand = new SqlCommand(
                  @"SELECT PictureID, FileName, Title, Description, ThumbUrl, MediaType, ShowMedia, Position FROM " + QuasaRiaConnectionManager.GetOwnerAndQualifier() +
                  "EasyDNNnewsGalleryMedia WHERE GalleryID=@GalleryID ORDER BY Position " + (orderByDesc ? "DESC" : ""), objConnection))
                {
                    objCommand.Parameters.Add("@GalleryID",
                        SqlDbType.Int).Value = GalleryID;
                    SqlDataReader myReader;

                    // No Open call appears in this file, so the reader runs on the connection
                    // exactly as GetDBConnection returns it.
                    myReader = objCommand.ExecuteReader();

                    if (myReader.HasRows)
                    {
                        while (myReader.Read())
                        {
                            GalleryMedia galleryImage = new GalleryMedia();

                            // PictureID, FileName, MediaType, ShowMedia and Position are cast
                            // directly. A NULL in any of them raises an InvalidCastException and
                            // aborts the whole read.
                            galleryImage.PictureID = (int)myReader["PictureID"];
                            galleryImage.FileName = (string)myReader["FileName"];

                            // Title and Description are assigned only when the column is not NULL,
                            // so for NULL columns they keep whatever the GalleryMedia constructor
                            // sets.
                            if (myReader["Title"] != DBNull.Value)
                            {
                                galleryImage.Title = (string)myReader["Title"];
                            }
                                

                            if (myReader["Description"] != DBNull.Value)
                            {
                                galleryImage.Description = (string)myReader["Description"];
                            }                                

                            // The "as string" cast yields null for DBNull, so ThumbUrl ends up
                            // null for rows with no thumbnail. The later guarded assignment sets
                            // the same value when one exists.
                            galleryImage.ThumbUrl = myReader["ThumbUrl"] as string;
                            galleryImage.MediaType = (string)myReader["MediaType"];

                            if (myReader["ThumbUrl"] != DBNull.Value)
                            {
                                galleryImage.ThumbUrl = (string)myReader["ThumbUrl"];
                            }                                

                            galleryImage.ShowMedia = (string)myReader["ShowMedia"];
                            galleryImage.Position = (int)myReader["Position"];

                            galleryImageList.Add(galleryImage);
                        }
                    }

                }
            }

            // With revisionId 0, the list is returned exactly as stored, in SQL order.
            if (revisionId != 0)
            {
                // The revision data comes back as a JSON array string. An empty or null string
                // skips the overlay and also the in-memory re-sort below.
                var galleryMediaRevisionJSONObject = ArticleRevisionsDB.SelectGalleryImageRevisions(revisionId);
                var galleryMediaRevision = new List<GalleryMediaRevision>();

                if (!string.IsNullOrEmpty(galleryMediaRevisionJSONObject))
                {
                    galleryMediaRevision = JsonConvert.DeserializeObject<List<GalleryMediaRevision>>(galleryMediaRevisionJSONObject);

                    // Revision entries whose PictureID is not in the gallery's current rows are
                    // ignored. Media that exist only in a revision are therefore never added here.
                    foreach (var galleyMediaRevision in galleryMediaRevision)
                    {
                        if (galleryImageList.Any(a => a.PictureID == galleyMediaRevision.PictureID))
                        {
                            // The Any check above guarantees a match, so FirstOrDefault returns a
                            // picture and pictureIndex is non-negative.
                            var picture = galleryImageList.FirstOrDefault(a => a.PictureID == galleyMediaRevision.PictureID);
                            var pictureIndex = galleryImageList.IndexOf(picture);

                            // Title, Description, Position and ShowMedia come from the revision
                            // even if they are null or empty there, so a revision fully replaces
                            // those four values. FileName, ThumbUrl and MediaType stay as stored.
                            picture.Title = galleyMediaRevision.Title;
                            picture.Description = galleyMediaRevision.Description;
                            picture.Position = galleyMediaRevision.Position;
                            picture.ShowMedia = galleyMediaRevision.ShowMedia;

                            if(pictureIndex != -1) { 
                                galleryImageList[pictureIndex] = picture;
                            }

                            // A Deleted flag drops the picture from the result only; the database
                            // row is left untouched.
                            if (galleyMediaRevision.Deleted)
                            {
                                galleryImageList.RemoveAt(pictureIndex);
                            }
                        }                        
                    }
                      
                    // The re-sort is needed because revision positions can differ from the SQL
                    // order. For example, stored pictures 10, 11 and 12 at positions 0, 1 and 2,
                    // with a revision giving 12 position 0 and 10 position 2, come back as 12, 11,
                    // 10. LINQ ordering is stable, so equal positions keep their list order.
                    if(orderByDesc)
                    {
                        galleryImageList = galleryImageList.OrderByDescending(a => a.Position).ToList();
                    } else
                    {
                        galleryImageList = galleryImageList.OrderBy(a => a.Position).ToList();
                    }

                }
            }

            return galleryImageList;
        }

        /// <summary>
        /// Overwrites Title, Description, Position and ShowMedia of one media row and returns the
        /// affected row count, which is 0 when no row has that PictureID. This bypasses revisions
        /// entirely.
        /// </summary>
        public static int UpdateGalleryImage(int PictureID, string Title,
          string Description, int Position, string ShowMedia)
        {
            int rowsaffected = 0;
            using (SqlConnection objConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand objCommand = new SqlCommand(
                  @"UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() +
                  "EasyDNNnewsGalleryMedia SET Description=@Description, " +
                  "Title=@Title ," +
                  "Position=@Position , ShowMedia=@ShowMedia " +
                  " WHERE PictureID=@PictureID", objConnection))
                {
                    // Null title and description are stored as empty strings rather than NULL.
                    // This keeps reads free of the DBNull branch and matches
                    // UpdatePictureTitleDescription.
                    if (Description == null) Description = "";
                    if (Title == null) Title = "";
                    objCommand.Parameters.Add("@PictureID",
                        SqlDbType.Int).Value = PictureID;
                    objCommand.Parameters.Add("@Title",
                        SqlDbType.NVarChar, 250).Value = Title;
                    // A size of -1 declares NVARCHAR(MAX), so Description is not cut to a fixed
                    // length here. UpdatePictureTitleDescription binds it with size 4000 instead.
                    objCommand.Parameters.Add("@Description",
                        SqlDbType.NVarChar, -1).Value = Description;

                    objCommand.Parameters.Add("@Position",
                        SqlDbType.Int).Value = Position;

                    // ShowMedia is bound with size 5, so a longer value is truncated to five
                    // characters by the parameter.
                    objCommand.Parameters.Add("@ShowMedia",
                        SqlDbType.NVarChar, 5).Value = ShowMedia;

                    rowsaffected = objCommand.ExecuteNonQuery();
                }
            }
            return rowsaffected;
        }

        /// <summary>
        /// Moves one picture by swapping it with the picture commandType slots away in its
        /// gallery's Position order, so -1 and +1 move it one step earlier or later. With a
        /// positive revisionId, the move is recorded in the revision only, and the gallery table is
        /// not changed.
        /// </summary>
        public static void ExchangeGalleryPicturePositions(int PictureID, int commandType, int revisionId)
        {
            if (revisionId > 0)
            {
                ArticleRevisionsController.UpdateArticleGalleryMediaRevisionPosition(
                       revisionId, PictureID, commandType);

                return;
            }

            // The SQL batch first numbers the gallery's pictures 1..n by Position in
            // @AllDirectPictureIDs. It then builds @tmpNewPosition, where the picture's slot gets
            // slot + CommandType, the picture already at that target slot gets the old slot, and
            // every other slot maps to itself.
            var dbOwner = QuasaRiaConnectionManager.GetOwnerAndQualifier();
            using (SqlConnection objConnection = QuasaRiaConnectionManager.GetDBConnection())
            {

                // Example with A, B, C at positions 0, 1, 2 and B moved by +1: B holds slot 2, so
                // slot 3 (C) maps to 2 and slot 2 (B) maps to 3. Inserting ordered by NewPosition
                // gives identities A=1, C=2, B=3, so Position becomes A 0, C 1, B 2. Moving C by
                // +1 instead maps slot 3 to 4 with no partner, and the identity renumbering leaves
                // A, B, C unchanged, so moves past either end do nothing.
                var objCommand = new SqlCommand(@"DECLARE @GalleryID int
                                                    DECLARE @AllDirectPictureIDs TABLE (OldPosition int IDENTITY(1,1), PictureID int)
                                                    DECLARE @AllDirectPictures TABLE (NewPosition int IDENTITY(1,1), PictureID int,
                                                     FileName nvarchar(200), Title nvarchar(250), Description nvarchar(1000), GalleryID int, 
                                                     ThumbUrl nvarchar(250), MediaType nvarchar(5), ShowMedia nvarchar(5))
                                                     DECLARE @tmpNewPosition TABLE (OldPosition int, NewPosition int)
                                                     SELECT @GalleryID=GalleryID FROM " + dbOwner + @"EasyDNNnewsGalleryMedia WHERE PictureID = @PictureID;
                                                    INSERT INTO @AllDirectPictureIDs SELECT PictureID FROM " + dbOwner + @"EasyDNNnewsGalleryMedia
                                                    WHERE GalleryID=@GalleryID ORDER BY Position;
                                                    INSERT INTO @tmpNewPosition SELECT OldPosition,
                                                    case when OldPosition = (select OldPosition from @AllDirectPictureIDs where PictureID=@PictureID) + @CommandType then
                                                    (select OldPosition from @AllDirectPictureIDs where PictureID=@PictureID) else
                                                    (case when OldPosition = (select OldPosition from @AllDirectPictureIDs where PictureID=@PictureID) then (select OldPosition from @AllDirectPictureIDs where PictureID=@PictureID) + @CommandType else OldPosition end) END 
                                                    FROM @AllDirectPictureIDs;
                                                    INSERT INTO @AllDirectPictures SELECT p.PictureID,p.FileName,p.Title,p.Description,
                                                    p.GalleryID,p.ThumbUrl,p.MediaType,p.ShowMedia
                                                    FROM " + dbOwner + @"EasyDNNnewsGalleryMedia AS p INNER JOIN @AllDirectPictureIDs AS o ON p.PictureID = o.PictureID
                                                    INNER JOIN @tmpNewPosition AS n ON o.OldPosition = n.OldPosition 
                                                    ORDER BY n.NewPosition;
                                                    UPDATE p SET p.PictureID=d.PictureID, p.FileName=d.FileName,p.Title=d.Title,
                                                    p.Description=d.Description,p.GalleryID=d.GalleryID,p.ThumbUrl=d.ThumbUrl,p.MediaType=d.MediaType,p.ShowMedia=d.ShowMedia 
                                                    FROM @AllDirectPictures AS d INNER JOIN @AllDirectPictureIDs AS o ON d.NewPosition = o.OldPosition INNER JOIN " + dbOwner + @"EasyDNNnewsGalleryMedia AS p ON o.PictureID = p.PictureID
                                                    WHERE p.GalleryID=@GalleryID;
                                                    UPDATE " + dbOwner + @"EasyDNNnewsGalleryMedia SET Position=(d.NewPosition-1) FROM @AllDirectPictures AS d INNER JOIN " + dbOwner + @"EasyDNNnewsGalleryMedia AS p ON d.PictureID = p.PictureID 
                                                    WHERE p.GalleryID=@GalleryID;"
                    , objConnection);
                // The gallery is looked up from the picture inside the batch, so callers pass only
                // PictureID and the offset.
                objCommand.Parameters.Add("@PictureID", SqlDbType.Int).Value = PictureID;
                objCommand.Parameters.Add("@CommandType", SqlDbType.Int).Value = commandType;
                // The whole reorder runs as one batch in one round trip. The last UPDATE writes
                // Position as NewPosition minus one, so the gallery ends with zero-based, gap-free
                // positions even if earlier positions had gaps.
                objCommand.ExecuteNonQuery();
                objCommand.Dispose();
            }

        }

        /// <summary>
        /// Returns the CategoryID of the first media row found for the gallery. Because there is no
        /// ORDER BY, which row that is is not fixed when rows disagree.
        /// </summary>
        public static int SelectGalleryCategory(int GalleryID)
        {
            int CategoryID = 0;
            using (SqlConnection objConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand objCommand = new SqlCommand(
                  @"SELECT CategoryID FROM " + QuasaRiaConnectionManager.
                  GetOwnerAndQualifier() +
                  "EasyDNNnewsGalleryMedia WHERE GalleryID=@GalleryID", objConnection))
                {
                    objCommand.Parameters.Add("@GalleryID",
                        SqlDbType.Int).Value = GalleryID;
                    // No row, or a NULL CategoryID, becomes an empty string through
                    // Convert.ToString. TryParse then fails and leaves CategoryID at 0, so 0 means
                    // no category.
                    Int32.TryParse(Convert.ToString(objCommand.ExecuteScalar()),
                        out CategoryID);
                }
            }
            return CategoryID;
        }



        public static void EasyDNNnewsArticleArchive(int ArticleID, int numOfHistory)
        {
            try
            {
                using (SqlConnection objConnection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand objCommand = new SqlCommand(QuasaRiaConnectionManager.
                      GetOwnerAndQualifier() + "EasyDNNnewsArticleArchive", objConnection))
                    {
                        objCommand.Parameters.Add("@ArticleID", SqlDbType.Int).Value = ArticleID;
                        objCommand.Parameters.Add("@NumOfArchive", SqlDbType.Int).Value = numOfHistory;
                        objCommand.CommandType = CommandType.StoredProcedure;
                        objCommand.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception exc)
            {
                LogException(exc, "EasyDNNnewsArticleArchive", 1, PortalController.GetCurrentPortalSettings());
            }
        }

        /// <summary>
        /// Returns the FileName of one media row, or an empty string when the picture does not
        /// exist or the column is NULL.
        /// </summary>
        public static string SelectFileName(int PictureID)
        {
            string FilePath = "";
            using (SqlConnection objConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand objCommand = new SqlCommand(
                  @"SELECT FileName FROM " + QuasaRiaConnectionManager.
                  GetOwnerAndQualifier() +
                  "EasyDNNnewsGalleryMedia WHERE PictureID=@PictureID", objConnection))
                {
                    objCommand.Parameters.Add("@PictureID",
                        SqlDbType.Int).Value = PictureID;
                    FilePath = Convert.ToString(objCommand.ExecuteScalar());
                }
            }
            return FilePath;
        }

        /// <summary>
        /// Same lookup pattern as SelectFileName, but for the Url column. A missing row or NULL
        /// also yields an empty string.
        /// </summary>
        public static string SelectImageUrl(int PictureID)
        {
            string ImageUrl = "";
            using (SqlConnection objConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand objCommand = new SqlCommand(
                  @"SELECT Url FROM " + QuasaRiaConnectionManager.
                  GetOwnerAndQualifier() +
                  "EasyDNNnewsGalleryMedia WHERE PictureID=@PictureID", objConnection))
                {
                    objCommand.Parameters.Add("@PictureID",
                        SqlDbType.Int).Value = PictureID;
                    ImageUrl = Convert.ToString(objCommand.ExecuteScalar());
                }
            }
            return ImageUrl;
        }

        /// <summary>
        /// Returns ThumbUrl as a string. Unlike GetImageListFromGallery, a NULL thumbnail comes
        /// back as an empty string, not null.
        /// </summary>
        public static string SelectThumbUrl(int PictureID)
        {
            string ThumbUrl = "";
            using (SqlConnection objConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand objCommand = new SqlCommand(
                  @"SELECT ThumbUrl FROM " + QuasaRiaConnectionManager.
                  GetOwnerAndQualifier() +
                  "EasyDNNnewsGalleryMedia WHERE PictureID=@PictureID", objConnection))
                {
                    objCommand.Parameters.Add("@PictureID",
                        SqlDbType.Int).Value = PictureID;
                    ThumbUrl = Convert.ToString(objCommand.ExecuteScalar());
                }
            }
            return ThumbUrl;
        }

        /// <summary>
        /// Reads the Info column of one media row and returns an empty string when no row matches
        /// or the value is NULL.
        /// </summary>
        public static string SelectInfo(int PictureID)
        {
            string Info = "";
            using (SqlConnection objConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand objCommand = new SqlCommand(
                  @"SELECT Info FROM " + QuasaRiaConnectionManager.
                  GetOwnerAndQualifier() +
                  "EasyDNNnewsGalleryMedia WHERE PictureID=@PictureID", objConnection))
                {
                    objCommand.Parameters.Add("@PictureID",
                        SqlDbType.Int).Value = PictureID;
                    Info = Convert.ToString(objCommand.ExecuteScalar());
                }
            }
            return Info;
        }

        /// <summary>
        /// Joins the gallery's media rows to EasyDNNnewsCategory on CategoryID and returns the
        /// first category name found. It returns an empty string when the gallery has no media or
        /// no matching category.
        /// </summary>
        public static string SelectCategoryNameByGalleryID(int GalleryID)
        {
            string CategoryName = "";
            using (SqlConnection objConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                // Every column reference is qualified with the full owner-prefixed table name,
                // which is why GetOwnerAndQualifier is concatenated five times.
                using (SqlCommand objCommand = new SqlCommand(@"SELECT "
                  + QuasaRiaConnectionManager.
                    GetOwnerAndQualifier() +
                    "EasyDNNnewsCategory.CategoryName FROM " +
                    QuasaRiaConnectionManager.GetOwnerAndQualifier() +
                    "EasyDNNnewsGalleryMedia INNER JOIN " +
                    QuasaRiaConnectionManager.GetOwnerAndQualifier() +
                    "EasyDNNnewsCategory ON " +
                    QuasaRiaConnectionManager.GetOwnerAndQualifier() +
                    "EasyDNNnewsGalleryMedia.CategoryID=" +
                    QuasaRiaConnectionManager.GetOwnerAndQualifier() +
                    "EasyDNNnewsCategory.CategoryID WHERE GalleryID=@GalleryID"


                  , objConnection))
                {
                    objCommand.Parameters.Add("@GalleryID",
                        SqlDbType.Int).Value = GalleryID;
                    CategoryName = Convert.ToString(objCommand.ExecuteScalar());
                }
            }
            return CategoryName;
        }

        /// <summary>
        /// Runs only an existence query and returns true only when no EasyDNNnewsGalleryMedia row
        /// has this GalleryID. It returns false when media rows remain or when the query throws.
        /// </summary>
        public static bool DeleteNewsArticleGallery(int GalleryID)
        {
            bool isDeleted = false;
            try
            {
                using (SqlConnection objConnection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand objCommand = new SqlCommand(@"IF (EXISTS (SELECT * FROM " + QuasaRiaConnectionManager.
                      GetOwnerAndQualifier() + @"EasyDNNnewsGalleryMedia WHERE GalleryID = @GalleryID)) " +
                    @"SELECT 0 ELSE SELECT 1;", objConnection))
                    {
                        objCommand.Parameters.Add("@GalleryID",
                          SqlDbType.Int).Value = GalleryID;
                        // The batch always selects exactly one integer, 0 or 1, so the direct int
                        // cast of ExecuteScalar does not meet a null.
                        isDeleted = (int)objCommand.ExecuteScalar() == 1;


                    }
                }
            }
            catch (Exception exc)
            {
                LogException(exc, "DeleteNewsArticleGallery", 1, PortalController.GetCurrentPortalSettings());
            }

            return isDeleted;
        }

        /// <summary>
        /// Changes only Title and Description of one picture. With a non-zero RevisionId, the
        /// change is stored in that revision through ArticleRevisionsController, and the method
        /// returns 0 because no table row is updated here.
        /// </summary>
        public static int UpdatePictureTitleDescription(int PictureID, string Title, string Description, int RevisionId)
        {
            // Nulls are normalized before the branch, so both the revision path and the direct
            // update receive empty strings instead of null.
            if (Title == null) Title = "";
            if (Description == null) Description = "";
            int rowsaffected = 0;

            if (RevisionId != 0)
            {
                ArticleRevisionsController.UpdateArticleGalleryMediaRevision(
                       RevisionId, PictureID, Title, Description);
            }
            else
            {


                using (SqlConnection objConnection = QuasaRiaConnectionManager.GetDBConnection())
                {
                    using (SqlCommand objCommand = new SqlCommand(
                      @"UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() +
                      "EasyDNNnewsGalleryMedia SET Description=@Description, " +
                      "Title=@Title WHERE PictureID=@PictureID", objConnection))
                    {
                        objCommand.Parameters.Add("@PictureID",
                            SqlDbType.Int).Value = PictureID;
                        objCommand.Parameters.Add("@Title",
                            SqlDbType.NVarChar, 250).Value = Title;
                        // Description is limited to 4000 characters here, whereas
                        // UpdateGalleryImage binds it as NVARCHAR(MAX).
                        objCommand.Parameters.Add("@Description",
                            SqlDbType.NVarChar, 4000).Value = Description;

                        rowsaffected = objCommand.ExecuteNonQuery();
                    }
                }
            }
            return rowsaffected;
        }

        /// <summary>
        /// Updates the main-image fields of one article in EasyDNNnewsDetails. ArticleImage is
        /// bound with size 550, so longer values are truncated by the parameter, and the three
        /// flags are written as bit values.
        /// </summary>
        public static void UpdateArticleImageData(int ArticleID, string ArticleImage,
          bool ShowMainImage, bool ShowMainImageFront, bool ArticleImageSet)
        {
            using (SqlConnection objConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand objCommand =
                  new SqlCommand(@"UPDATE " + QuasaRiaConnectionManager.GetOwnerAndQualifier() +
                  "EasyDNNnewsDetails SET ArticleImage=@ArticleImage, " +
                  "ShowMainImage=@ShowMainImage,ShowMainImageFront=@ShowMainImageFront" +
                  ",ArticleImageSet=@ArticleImageSet WHERE ArticleID=@ArticleID", objConnection))
                {
                    objCommand.Parameters.Add("@ArticleID",
                        SqlDbType.Int).Value = ArticleID;
                    objCommand.Parameters.Add("@ArticleImage",
                        SqlDbType.NVarChar, 550).Value = ArticleImage;
                    objCommand.Parameters.Add("@ShowMainImage",
                        SqlDbType.Bit).Value = ShowMainImage;
                    objCommand.Parameters.Add("@ShowMainImageFront",
                        SqlDbType.Bit).Value = ShowMainImageFront;
                    objCommand.Parameters.Add("@ArticleImageSet",
                        SqlDbType.Bit).Value = ArticleImageSet;

                    objCommand.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Adds one token row for a portal, stamped with the current UTC time. Nothing here checks
        /// for an existing title; CheckForToken answers that separately.
        /// </summary>
        public static void InsertToken(int PortalID, string TokenTitle, string TokenContent, int UserID)
        {

            using (SqlConnection objConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand objCommand = new SqlCommand("INSERT INTO " +
                                                              QuasaRiaConnectionManager.GetOwnerAndQualifier() +
                                                              "EasyDNNnewsTokens (PortalID,TokenTitle,TokenContent," +
                                                              "AddedByUserID,DateTimeAdded) VALUES (@PortalID,@TokenTitle," +
                                                              "@TokenContent,@UserID,@DateTimeAdded) "
                                                              , objConnection))
                {
                    objCommand.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;
                    objCommand.Parameters.Add("@TokenTitle", SqlDbType.NVarChar, 250).Value = TokenTitle;
                    // TokenContent is bound with size 4000, so longer content is truncated by the
                    // parameter.
                    objCommand.Parameters.Add("@TokenContent", SqlDbType.NVarChar, 4000).Value = TokenContent;
                    objCommand.Parameters.Add("@UserID", SqlDbType.Int).Value = UserID;
                    // DateTime.UtcNow is used, so DateTimeAdded is stored in UTC, not server local
                    // time.
                    objCommand.Parameters.Add("@DateTimeAdded", SqlDbType.DateTime).Value = DateTime.UtcNow;
                    objCommand.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Reports whether a token with this exact title exists in the given portal. The comparison
        /// follows the database collation, so case sensitivity depends on the server.
        /// </summary>
        public static bool CheckForToken(int PortalID, string TokenTitle)
        {
            bool ExistingRecord = false;
            using (SqlConnection objConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand objCommand = new SqlCommand(
                  @"IF (EXISTS (SELECT TokenTitle FROM " + QuasaRiaConnectionManager.
                  GetOwnerAndQualifier() +
                  "EasyDNNnewsTokens WHERE TokenTitle=@TokenTitle AND PortalID=@PortalID)) " +
                    @"SELECT 1 ELSE SELECT 0;", objConnection))
                {

                    objCommand.Parameters.Add("@TokenTitle",
                        SqlDbType.NVarChar, 250).Value = TokenTitle;
                    objCommand.Parameters.Add("@PortalID",
                        SqlDbType.Int).Value = PortalID;


                    // The IF EXISTS batch always yields 1 or 0, so the int cast is applied to a
                    // single non-null value.
                    ExistingRecord = (int)objCommand.ExecuteScalar() == 1;
                }
            }
            return ExistingRecord;
        }

        /// <summary>
        /// Returns every column of every token for the portal in a DataSet table named "Tokens".
        /// There is no ORDER BY, so row order is not fixed.
        /// </summary>
        public static DataSet GetAllTokens(int PortalID)
        {
            var objDataSet = new DataSet();
            using (SqlConnection objConnection = QuasaRiaConnectionManager.GetDBConnection())
            {
                using (SqlCommand objCommand = new SqlCommand(
                  @"SELECT * FROM " + QuasaRiaConnectionManager.
                    GetOwnerAndQualifier() +
                    "EasyDNNnewsTokens WHERE PortalID=@PortalID", objConnection))
                {

                    objCommand.Parameters.Add("@PortalID", SqlDbType.Int).Value = PortalID;

                    using (SqlDataAdapter objAdapter = new SqlDataAdapter(objCommand))
                    {
                        // An empty portal still produces an empty "Tokens" table, so callers can
                        // read Tables["Tokens"] without a null check.
                        objAdapter.Fill(objDataSet, "Tokens");
                    }
                }
            }
            return objDataSet;
        }
    }
}
