/*
 * Builds resized and cropped copies of gallery images with System.Drawing, stores uploaded or
 * copied media under the portal's ImageGallery folder, and records each file through
 * GalleryDataAccess. HandleAddImageToGallery is the central path. The two public entry points hand
 * it either a posted file or a path under the portal home. It cleans and de-duplicates the file
 * name, saves the file, reads EXIF data and fixes orientation, and makes a 150x150 main thumbnail.
 * It then optionally downsizes the original, writes one set of thumbnails per settings row, and
 * inserts the database record. Video files take a shorter path that uses a placeholder picture as
 * their thumbnail. CreateImageThumbsForGalleryToken separately walks gallery tokens in article
 * text and resizes each referenced file through NewsData.
 */
using System;
using System.Data;
using System.Linq;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Host;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Tokens;
using DotNetNuke.Security.Roles;
using System.Web;
using System.Web.Security;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using DotNetNuke.Services.Log.EventLog;
using DotNetNuke.Entities.Modules;
using System.Text.RegularExpressions;

namespace EvriRen.Modules.LanraVexNews
{
    /// <summary>
    /// Holds no fields: every method works only from its parameters, the file system and the
    /// data-access classes, so calls share nothing but the files and records they touch.
    /// </summary>
    public static class NewsGalleryData
    {

        /// <summary>
        /// Tells HandleAddImageToGallery where the bytes come from: PostedFile reads the name and
        /// content from the HttpPostedFile argument, while FileOnDisk uses imagePath, a path
        /// relative to the portal home directory.
        /// </summary>
        private enum ImageUploadType
        {
            PostedFile = 0,
            FileOnDisk = 1
        }
        /// <summary>
        /// Returns a new bitmap whose width and height are BottomRight.X and BottomRight.Y, so
        /// BottomRight is a size rather than a corner. Pixels are copied from OriginalImage
        /// starting at TopLeft. Example: TopLeft (100,0) and BottomRight (200,200) copy the 200x200
        /// block whose left edge is x=100. OriginalImage is not disposed here, so the caller still
        /// owns it.
        /// </summary>
        public static Bitmap CropImage(Bitmap OriginalImage, Point TopLeft, Point BottomRight)
        {
            Bitmap objCropBitmap = new Bitmap(BottomRight.X, BottomRight.Y);

            Graphics objGraphic = System.Drawing.Graphics.FromImage(objCropBitmap);

            // The source rectangle has the same size as the destination, so pixels are copied 1:1
            // with no scaling; any part of the source rectangle lying outside OriginalImage leaves
            // the new bitmap's initial pixels in place.
            objGraphic.DrawImage(OriginalImage, new Rectangle(0, 0, objCropBitmap.Width, objCropBitmap.Height),
               TopLeft.X, TopLeft.Y, objCropBitmap.Width, objCropBitmap.Height, GraphicsUnit.Pixel);

            // Only the drawing surface is released; the cropped bitmap goes back to the caller,
            // who must dispose it after saving.
            objGraphic.Dispose();

            return objCropBitmap;
        }

        /// <summary>
        /// Writes thumb_&lt;filename&gt; next to the gallery file in
        /// ImageGallery/CategoryID/GalleryID/ and returns its web path, built from portalHomeDir.
        /// The thumbnail is scaled down to fit within ThumbWidth x ThumbHeight, or is a byte copy
        /// of the original when that already fits. HandleAddImageToGallery calls it with a fixed
        /// 150x150 box and stores the returned path as the main thumbnail.
        /// </summary>
        public static string GenerateMainThumb(string portalHomeMap, string portalHomeDir, string filename, int CategoryID, int GalleryID, int ThumbWidth, int ThumbHeight)
        {
            // This physical path is only an initial value; both branches below replace it with the
            // web path before it is returned.
            string outputF = portalHomeMap + "ImageGallery/" + CategoryID.ToString() + "/" + GalleryID.ToString() + "/" + filename;

            // Loaded only to read the dimensions; the bitmap holds its source file open until it
            // is disposed at the end of the method.
            Bitmap b = new Bitmap(portalHomeMap + "ImageGallery/" + CategoryID.ToString() + "/" + GalleryID.ToString() + "/" + filename);
            // The image is resized if either dimension exceeds the box. An image inside the box in
            // both directions is copied unchanged, never enlarged.
            if (b.Width > ThumbWidth || b.Height > ThumbHeight)
            {
                double Ratio = (double)b.Width / (double)ThumbWidth;
                double RatioHeight = (double)b.Height / (double)ThumbHeight;
                // The larger ratio wins so that both sides fit. Example: 1200x800 into 150x150
                // gives ratios 8 and 5.33, so NewRatio is 8 and the thumbnail is 150x100; the int
                // casts truncate, so a side can come out a pixel short.
                double NewRatio = Math.Max(Ratio, RatioHeight);
                int NewWidth = (int)(b.Width / NewRatio);
                int NewHeight = (int)(b.Height / NewRatio);
                // A second handle on the same file is opened for drawing; b remains open alongside
                // it until the end of the method.
                System.Drawing.Image originalImg =
                            System.Drawing.Image.FromFile(portalHomeMap + "ImageGallery/" + CategoryID.ToString() + "/" + GalleryID.ToString() + "/" + filename);
                Bitmap iThumbBitmap = new Bitmap(NewWidth, NewHeight);
                Graphics iThumbGraphics = Graphics.FromImage(iThumbBitmap);
                // These quality settings only affect how the scaled copy is rendered; the output
                // size is already fixed by NewWidth and NewHeight.
                iThumbGraphics.SmoothingMode = SmoothingMode.HighQuality;
                iThumbGraphics.CompositingQuality = CompositingQuality.HighQuality;
                iThumbGraphics.InterpolationMode = InterpolationMode.High;
                System.Drawing.Rectangle rectDestination = new System.Drawing.Rectangle(0, 0, NewWidth, NewHeight);
                // Draws the whole source image squeezed into the NewWidth x NewHeight destination,
                // which does the actual downscaling.
                iThumbGraphics.DrawImage(originalImg, rectDestination, 0, 0, originalImg.Width, originalImg.Height, GraphicsUnit.Pixel);

                outputF = portalHomeDir + "ImageGallery/" + CategoryID.ToString() + "/" + GalleryID.ToString() + "/thumb_" + filename;
                // The format is picked from the extension alone: .png is saved as PNG, and every
                // other extension, .gif and .webp included, is written as JPEG data under the
                // original name.
                if (filename.ToLower().EndsWith(".png")) { iThumbBitmap.Save(portalHomeMap + "ImageGallery/" + CategoryID.ToString() + "/" + GalleryID.ToString() + "/thumb_" + filename, ImageFormat.Png); }
                else { iThumbBitmap.Save(portalHomeMap + "ImageGallery/" + CategoryID.ToString() + "/" + GalleryID.ToString() + "/thumb_" + filename, ImageFormat.Jpeg); }

                iThumbBitmap.Dispose();
                originalImg.Dispose();
            }
            else
            {
                string sourceFile = portalHomeMap + "ImageGallery/" + CategoryID.ToString() + "/" + GalleryID.ToString() + "/" + filename;
                // Overwrite is true, so an existing thumb_ file with this name is replaced.
                System.IO.File.Copy(sourceFile, portalHomeMap + "ImageGallery/" + CategoryID.ToString() + "/" + GalleryID.ToString() + "/thumb_" + filename, true);
                outputF = portalHomeDir + "ImageGallery/" + CategoryID.ToString() + "/" + GalleryID.ToString() + "/thumb_" + filename;
            }

            b.Dispose();

            return outputF;
        }

        /// <summary>
        /// Smart shrinking - saves aspect ratio
        /// </summary>
        public static string GenerateViewerThumbSSTN(string portalHomeMap, string portalHomeDir, string URLfilename, int ModId, string DisplayType, int ThumbWidth, int ThumbHeight)
        {
            // The output name is "thumb" followed by the text after the last '/' of URLfilename.
            // If there is no '/', LastIndexOf gives -1 and the whole string is kept. Example:
            // ".../clip/photo.jpg" becomes "thumbphoto.jpg".
            string fileName = URLfilename.Substring(URLfilename.LastIndexOf("/") + 1);
            fileName = "thumb" + fileName;

            // The folder is keyed by module and display type, not by category or gallery, so every
            // gallery feeding that module and display type writes into the same folder. The folder
            // is not created here; it must already exist for Save or Copy to succeed.
            string DestinationFolder = portalHomeMap + "ImageGallery/" + ModId.ToString() + "/" + DisplayType + "/";

            // URLfilename is opened as a file path, so callers pass a physical path;
            // HandleAddImageToGallery passes FilePath, which lies under HomeDirectoryMapPath.
            System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(URLfilename);

            if (bitmap.Width > ThumbWidth || bitmap.Height > ThumbHeight)
            {
                double Ratio = (double)bitmap.Width / (double)ThumbWidth;
                double RatioHeight = (double)bitmap.Height / (double)ThumbHeight;
                // Same fit-within-box rule as GenerateMainThumb: 1200x800 into a 300x200 box gives
                // ratios 4 and 4, so the result is 300x200.
                double NewRatio = Math.Max(Ratio, RatioHeight);

                int NewWidth = (int)(bitmap.Width / NewRatio);

                int NewHeight = (int)(bitmap.Height / NewRatio);

                System.Drawing.Image originalImg =
                System.Drawing.Image.FromFile(URLfilename);

                Bitmap iThumbBitmap = new Bitmap(NewWidth, NewHeight);
                Graphics iThumbGraphics = Graphics.FromImage(iThumbBitmap);
                iThumbGraphics.SmoothingMode = SmoothingMode.HighQuality;
                iThumbGraphics.CompositingQuality = CompositingQuality.HighQuality;
                iThumbGraphics.InterpolationMode = InterpolationMode.High;
                Rectangle rectDestination = new System.Drawing.Rectangle(0, 0, NewWidth, NewHeight);
                iThumbGraphics.DrawImage(originalImg, rectDestination, 0, 0, originalImg.Width, originalImg.Height, GraphicsUnit.Pixel);

                // The prefixed name is tested for .png; any other extension is saved as JPEG.
                if (fileName.ToLower().EndsWith(".png")) { iThumbBitmap.Save(DestinationFolder + "/" + fileName, ImageFormat.Png); }
                else { iThumbBitmap.Save(DestinationFolder + "/" + fileName, ImageFormat.Jpeg); }

                iThumbBitmap.Dispose();
                originalImg.Dispose();
            }
            else
            {
                // When no resize is needed, the source is copied byte for byte, replacing any
                // earlier file with this name.
                System.IO.File.Copy(URLfilename, DestinationFolder + "/" + fileName, true);
            }

            bitmap.Dispose();

            // Returns the bare file name, not a path. HandleAddImageToGallery stores it as
            // thumbURLName.
            return fileName;
        }

        /// <summary>
        /// Writes a downscaled copy named orig_&lt;filename&gt; into the gallery folder and returns
        /// its web path. It returns an empty string, and writes nothing, when the image already
        /// fits within ThumbWidth x ThumbHeight. Scaling follows the same larger-ratio rule as
        /// GenerateMainThumb, with bicubic interpolation.
        /// </summary>
        public static string ResizeMainImage(string portalHomeMap, string portalHomeDir, string filename, int CategoryID, int GalleryID, int ThumbWidth, int ThumbHeight)
        {
            // Overwritten in both branches, so this physical path is never returned.
            string outputF = portalHomeMap + "ImageGallery/" + CategoryID.ToString() + "/" + GalleryID.ToString() + "/" + filename;

            Bitmap b = new Bitmap(portalHomeMap + "ImageGallery/" + CategoryID.ToString() + "/" + GalleryID.ToString() + "/" + filename);
            if (b.Width > ThumbWidth || b.Height > ThumbHeight)
            {
                double Ratio = (double)b.Width / (double)ThumbWidth;
                double RatioHeight = (double)b.Height / (double)ThumbHeight;
                // Example: a 4000x3000 photo with a 1600x1600 box gives ratios 2.5 and 1.875, so
                // the output is 1600x1200.
                double NewRatio = Math.Max(Ratio, RatioHeight);
                int NewWidth = (int)(b.Width / NewRatio);
                int NewHeight = (int)(b.Height / NewRatio);

                System.Drawing.Image originalImg =
                System.Drawing.Image.FromFile(portalHomeMap + "ImageGallery/" + CategoryID.ToString() + "/" + GalleryID.ToString() + "/" + filename);

                Bitmap iThumbBitmap = new Bitmap(NewWidth, NewHeight);
                Graphics iThumbGraphics = Graphics.FromImage(iThumbBitmap);
                iThumbGraphics.SmoothingMode = SmoothingMode.HighQuality;
                iThumbGraphics.CompositingQuality = CompositingQuality.HighQuality;
                // HighQualityBicubic is used here, while the thumbnail methods use
                // InterpolationMode.High.
                iThumbGraphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                Rectangle rectDestination = new System.Drawing.Rectangle(0, 0, NewWidth, NewHeight);
                iThumbGraphics.DrawImage(originalImg, rectDestination, 0, 0, originalImg.Width, originalImg.Height, GraphicsUnit.Pixel);

                outputF = portalHomeDir + "ImageGallery/" + CategoryID.ToString() + "/" + GalleryID.ToString() + "/orig_" + filename;
                if (filename.ToLower().EndsWith(".png")) { iThumbBitmap.Save(portalHomeMap + "ImageGallery/" + CategoryID.ToString() + "/" + GalleryID.ToString() + "/orig_" + filename, ImageFormat.Png); }
                else { iThumbBitmap.Save(portalHomeMap + "ImageGallery/" + CategoryID.ToString() + "/" + GalleryID.ToString() + "/orig_" + filename, ImageFormat.Jpeg); }

                iThumbBitmap.Dispose();
                originalImg.Dispose();
            }
            else
            {
                // An empty string tells the caller that nothing was written and the original can
                // stay as it is.
                outputF = "";
            }

            b.Dispose();

            return outputF;
        }

        /// <summary>
        /// Same resize as ResizeMainImage, but the output name has "__orig" inserted before the
        /// extension, so photo.jpg becomes photo__orig.jpg. HandleAddImageToGallery rebuilds
        /// exactly this name and treats an empty result as "no resize needed". A name without '.'
        /// makes LastIndexOf return -1 and Insert throw; the caller only gets here with an
        /// extension.
        /// </summary>
        public static string ResizeMainImageFromHeader(string portalHomeMap, string portalHomeDir, string filename, int CategoryID, int GalleryID, int ThumbWidth, int ThumbHeight)
        {
            string outputF = portalHomeMap + "ImageGallery/" + CategoryID.ToString() + "/" + GalleryID.ToString() + "/" + filename;

            Bitmap b = new Bitmap(portalHomeMap + "ImageGallery/" + CategoryID.ToString() + "/" + GalleryID.ToString() + "/" + filename);
            if (b.Width > ThumbWidth || b.Height > ThumbHeight)
            {
                double Ratio = (double)b.Width / (double)ThumbWidth;
                double RatioHeight = (double)b.Height / (double)ThumbHeight;
                double NewRatio = Math.Max(Ratio, RatioHeight);
                int NewWidth = (int)(b.Width / NewRatio);
                int NewHeight = (int)(b.Height / NewRatio);

                System.Drawing.Image originalImg =
                System.Drawing.Image.FromFile(portalHomeMap + "ImageGallery/" + CategoryID.ToString() + "/" + GalleryID.ToString() + "/" + filename);

                Bitmap iThumbBitmap = new Bitmap(NewWidth, NewHeight);
                Graphics iThumbGraphics = Graphics.FromImage(iThumbBitmap);
                iThumbGraphics.SmoothingMode = SmoothingMode.HighQuality;
                iThumbGraphics.CompositingQuality = CompositingQuality.HighQuality;
                iThumbGraphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                Rectangle rectDestination = new System.Drawing.Rectangle(0, 0, NewWidth, NewHeight);
                iThumbGraphics.DrawImage(originalImg, rectDestination, 0, 0, originalImg.Width, originalImg.Height, GraphicsUnit.Pixel);

                // The returned web path and the saved physical path below must use the same
                // "__orig" name, because the caller deletes the file by that name afterwards.
                outputF = portalHomeDir + "ImageGallery/" + CategoryID.ToString() + "/" + GalleryID.ToString() + "/" + filename.Insert(filename.LastIndexOf('.'), "__orig");
                if (filename.ToLower().EndsWith(".png")) { iThumbBitmap.Save(portalHomeMap + "ImageGallery/" + CategoryID.ToString() + "/" + GalleryID.ToString() + "/" + filename.Insert(filename.LastIndexOf('.'), "__orig"), ImageFormat.Png); }
                else { iThumbBitmap.Save(portalHomeMap + "ImageGallery/" + CategoryID.ToString() + "/" + GalleryID.ToString() + "/" + filename.Insert(filename.LastIndexOf('.'), "__orig"), ImageFormat.Jpeg); }

                iThumbBitmap.Dispose();
                originalImg.Dispose();
            }
            else
            {
                // Empty return means the source already fits and no __orig file exists.
                outputF = "";
            }

            b.Dispose();

            return outputF;
        }

        /// <summary>
        /// Same fit-within-box thumbnail as GenerateViewerThumbSSTN, except that the caller chooses
        /// the name prefix. With an empty filenameprefix, as HandleAddImageToGallery passes it, the
        /// output keeps the source file name in ImageGallery/ModId/DisplayType/.
        /// </summary>
        public static string GenerateViewerThumb(string portalHomeMap, string portalHomeDir, string URLfilename, int ModId, string DisplayType, int ThumbWidth, int ThumbHeight, string filenameprefix)
        {
            string fileName = URLfilename.Substring(URLfilename.LastIndexOf("/") + 1);
            fileName = filenameprefix + fileName;

            string DestinationFolder = portalHomeMap + "ImageGallery/" + ModId.ToString() + "/" + DisplayType + "/";

            System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(URLfilename);

            // Images inside the box in both directions are copied unchanged by the else branch.
            if (bitmap.Width > ThumbWidth || bitmap.Height > ThumbHeight)
            {
                double Ratio = (double)bitmap.Width / (double)ThumbWidth;
                double RatioHeight = (double)bitmap.Height / (double)ThumbHeight;
                // Example: 1000x2000 into 200x200 gives ratios 5 and 10, so the thumbnail is
                // 100x200.
                double NewRatio = Math.Max(Ratio, RatioHeight);

                int NewWidth = (int)(bitmap.Width / NewRatio);

                int NewHeight = (int)(bitmap.Height / NewRatio);

                System.Drawing.Image originalImg =
                System.Drawing.Image.FromFile(URLfilename);

                Bitmap iThumbBitmap = new Bitmap(NewWidth, NewHeight);
                Graphics iThumbGraphics = Graphics.FromImage(iThumbBitmap);
                iThumbGraphics.SmoothingMode = SmoothingMode.HighQuality;
                iThumbGraphics.CompositingQuality = CompositingQuality.HighQuality;
                iThumbGraphics.InterpolationMode = InterpolationMode.High;
                Rectangle rectDestination = new System.Drawing.Rectangle(0, 0, NewWidth, NewHeight);
                iThumbGraphics.DrawImage(originalImg, rectDestination, 0, 0, originalImg.Width, originalImg.Height, GraphicsUnit.Pixel);

                if (fileName.ToLower().EndsWith(".png")) { iThumbBitmap.Save(DestinationFolder + "/" + fileName, ImageFormat.Png); }
                else { iThumbBitmap.Save(DestinationFolder + "/" + fileName, ImageFormat.Jpeg); }

                iThumbBitmap.Dispose();
                originalImg.Dispose();
            }
            else
            {
                System.IO.File.Copy(URLfilename, DestinationFolder + "/" + fileName, true);
            }

            bitmap.Dispose();

            // The bare file name is returned, so callers must know the folder to locate the file.
            return fileName;
        }

        /// <summary>
        /// Scales the image to ThumbWidth wide, keeping its aspect, then keeps a top-aligned band
        /// starting at the top-left corner. The band height is computed below from the scaled size.
        /// HandleAddImageToGallery calls it only for VerticalCut rows whose image is at least as
        /// tall as it is wide.
        /// </summary>
        public static string CropVerticalImage(string portalHomeMap, string portalHomeDir, string URLfilename, int ModId, string DisplayType, int ThumbWidth, int ThumbHeight, string filenameprefix)
        {
            string fileName = URLfilename.Substring(URLfilename.LastIndexOf("/") + 1);
            fileName = filenameprefix + fileName;

            string DestinationFolder = portalHomeMap + "ImageGallery/" + ModId.ToString() + "/" + DisplayType + "/";

            System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(URLfilename);

            // Only the width is tested. An image no wider than ThumbWidth is copied unchanged,
            // however tall it is.
            if (bitmap.Width > ThumbWidth)
            {
                double Ratio = (double)bitmap.Width / (double)ThumbWidth;

                // Dividing by Ratio brings the width back to ThumbWidth, apart from double
                // truncation; the height scales by the same factor.
                int NewWidth = (int)(bitmap.Width / Ratio);

                int NewHeight = (int)(bitmap.Height / Ratio);

                System.Drawing.Image originalImg =
                System.Drawing.Image.FromFile(URLfilename);

                Bitmap iThumbBitmap = new Bitmap(NewWidth, NewHeight);
                Graphics iThumbGraphics = Graphics.FromImage(iThumbBitmap);
                iThumbGraphics.SmoothingMode = SmoothingMode.HighQuality;
                iThumbGraphics.CompositingQuality = CompositingQuality.HighQuality;
                iThumbGraphics.InterpolationMode = InterpolationMode.High;
                Rectangle rectDestination = new System.Drawing.Rectangle(0, 0, NewWidth, NewHeight);
                iThumbGraphics.DrawImage(originalImg, rectDestination, 0, 0, originalImg.Width, originalImg.Height, GraphicsUnit.Pixel);

                // The crop height works out to NewWidth squared divided by NewHeight. Example: an
                // 800x1200 source with ThumbWidth 200 scales to 200x300; ratio is 1.5, then
                // 200/1.5 = 133.3, so a 200x133 band is kept. A square source gives a square crop.
                decimal ratio = (decimal)NewHeight / (decimal)NewWidth;
                ratio = (decimal)NewWidth / ratio;

                // iThumbBitmap now refers to the cropped copy; the band starts at the top edge, so
                // the lower part of a portrait image is the part dropped.
                iThumbBitmap = CropImage(iThumbBitmap, new Point(0, 0), new Point(ThumbWidth, (int)ratio));

                if (fileName.ToLower().EndsWith(".png")) { iThumbBitmap.Save(DestinationFolder + "/" + fileName, ImageFormat.Png); }
                else { iThumbBitmap.Save(DestinationFolder + "/" + fileName, ImageFormat.Jpeg); }

                iThumbBitmap.Dispose();
                originalImg.Dispose();
            }
            else
            {
                System.IO.File.Copy(URLfilename, DestinationFolder + "/" + fileName, true);
            }

            bitmap.Dispose();

            return fileName;
        }

        /// <summary>
        /// Produces a ThumbWidth x ThumbHeight image by scaling until the target is covered and
        /// then cutting out the centre. ratio is the source aspect and ratio2 is the target aspect.
        /// A source narrower than the target is scaled to the target width; otherwise it is scaled
        /// to the target height, so the other side overshoots and is trimmed evenly.
        /// </summary>
        public static string SmartResizeAndCrop(string portalHomeMap, string portalHomeDir, string URLfilename, int ModId, string DisplayType, int ThumbWidth, int ThumbHeight, string filenameprefix)
        {
            string fileName = URLfilename.Substring(URLfilename.LastIndexOf("/") + 1);
            fileName = filenameprefix + fileName;

            string DestinationFolder = portalHomeMap + "ImageGallery/" + ModId.ToString() + "/" + DisplayType + "/";

            Bitmap bitmap = new Bitmap(URLfilename);

            // A zero-height bitmap would make this decimal division throw DivideByZeroException
            // before any test below runs.
            decimal ratio = ((decimal)bitmap.Width / (decimal)bitmap.Height);
            decimal ratio2 = ((decimal)ThumbWidth / (decimal)ThumbHeight);

            // Images no larger than the target in both directions are copied unchanged, so they
            // can end up smaller than ThumbWidth x ThumbHeight.
            if (bitmap.Width > ThumbWidth || bitmap.Height > ThumbHeight)
            {
                int NewWidth;
                int NewHeight;
                if (ratio < ratio2)
                {
                    decimal Ratio = ((decimal)bitmap.Width / (decimal)ThumbWidth);
                    NewWidth = (int)((decimal)bitmap.Width / Ratio);
                    NewHeight = (int)((decimal)bitmap.Height / Ratio);
                }
                else
                {
                    // Example: 1000x500 into 200x200 gives ratio 2 against ratio2 1, so this
                    // branch runs; RatioHeight is 2.5 and the scaled size is 400x200.
                    decimal RatioHeight = ((decimal)bitmap.Height / (decimal)ThumbHeight);
                    NewWidth = (int)((decimal)bitmap.Width / RatioHeight);
                    NewHeight = (int)((decimal)bitmap.Height / RatioHeight);
                }

                // The int casts truncate, so a side landing one pixel below its target (199 for
                // 200) is bumped up to the target.
                if (NewWidth + 1 == ThumbWidth) { NewWidth = ThumbWidth; }
                if (NewHeight + 1 == ThumbHeight) { NewHeight = ThumbHeight; }

                // If the scaled size still falls short of the target in either direction, no
                // scaling is done. The source is redrawn at full size and its centre ThumbWidth x
                // ThumbHeight region is cut out.
                if (NewWidth < ThumbWidth || NewHeight < ThumbHeight)
                {
                    System.Drawing.Image originalImg =
                    System.Drawing.Image.FromFile(URLfilename);

                    Bitmap iThumbBitmap = new Bitmap(bitmap.Width, bitmap.Height);
                    Graphics iThumbGraphics = Graphics.FromImage(iThumbBitmap);
                    iThumbGraphics.SmoothingMode = SmoothingMode.HighQuality;
                    iThumbGraphics.CompositingQuality = CompositingQuality.HighQuality;
                    iThumbGraphics.InterpolationMode = InterpolationMode.High;
                    Rectangle rectDestination = new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height);
                    iThumbGraphics.DrawImage(originalImg, rectDestination, 0, 0, originalImg.Width, originalImg.Height, GraphicsUnit.Pixel);
                    // The offsets centre the target box in the full-size image using integer
                    // division. Example: 640x480 with a 200x200 target starts the crop at
                    // (220,140).
                    iThumbBitmap = CropImage(iThumbBitmap, new Point(Convert.ToInt32((bitmap.Width - ThumbWidth) / 2), Convert.ToInt32((bitmap.Height - ThumbHeight) / 2)), new Point(ThumbWidth, ThumbHeight));

                    if (fileName.ToLower().EndsWith(".png")) { iThumbBitmap.Save(DestinationFolder + "/" + fileName, ImageFormat.Png); }
                    else { iThumbBitmap.Save(DestinationFolder + "/" + fileName, ImageFormat.Jpeg); }

                    iThumbBitmap.Dispose();
                    originalImg.Dispose();
                }
                else
                {
                    System.Drawing.Image originalImg =
                    System.Drawing.Image.FromFile(URLfilename);

                    Bitmap iThumbBitmap = new Bitmap(NewWidth, NewHeight);
                    Graphics iThumbGraphics = Graphics.FromImage(iThumbBitmap);
                    iThumbGraphics.SmoothingMode = SmoothingMode.HighQuality;
                    iThumbGraphics.CompositingQuality = CompositingQuality.HighQuality;
                    iThumbGraphics.InterpolationMode = InterpolationMode.High;
                    Rectangle rectDestination = new System.Drawing.Rectangle(0, 0, NewWidth, NewHeight);
                    iThumbGraphics.DrawImage(originalImg, rectDestination, 0, 0, originalImg.Width, originalImg.Height, GraphicsUnit.Pixel);
                    // Centres the crop on the scaled image. Example: the 400x200 case starts at
                    // ((400-200)/2, 0) = (100,0), so 100 pixels are trimmed from each side.
                    iThumbBitmap = CropImage(iThumbBitmap, new Point(Convert.ToInt32((iThumbBitmap.Width - ThumbWidth) / 2), Convert.ToInt32((iThumbBitmap.Height - ThumbHeight) / 2)), new Point(ThumbWidth, ThumbHeight));

                    if (fileName.ToLower().EndsWith(".png")) { iThumbBitmap.Save(DestinationFolder + "/" + fileName, ImageFormat.Png); }
                    else { iThumbBitmap.Save(DestinationFolder + "/" + fileName, ImageFormat.Jpeg); }

                    iThumbBitmap.Dispose();
                    originalImg.Dispose();
                }
            }
            else
            {
                System.IO.File.Copy(URLfilename, DestinationFolder + "/" + fileName, true);
            }

            bitmap.Dispose();
            return fileName;
        }

        /// <summary>
        /// Same sizing rules as SmartResizeAndCrop, including the one-pixel bump and the full-size
        /// fallback. The difference is that the ThumbWidth x ThumbHeight box is taken from the
        /// top-left corner, so a wide image keeps its left part and a tall image keeps its top.
        /// </summary>
        public static string SmartResizeAndCrop2(string portalHomeMap, string portalHomeDir, string URLfilename, int ModId, string DisplayType, int ThumbWidth, int ThumbHeight, string filenameprefix)
        {
            string fileName = URLfilename.Substring(URLfilename.LastIndexOf("/") + 1);
            fileName = filenameprefix + fileName;

            string DestinationFolder = portalHomeMap + "ImageGallery/" + ModId.ToString() + "/" + DisplayType + "/";

            Bitmap bitmap = new Bitmap(URLfilename);

            decimal ratio = ((decimal)bitmap.Width / (decimal)bitmap.Height);
            decimal ratio2 = ((decimal)ThumbWidth / (decimal)ThumbHeight);

            if (bitmap.Width > ThumbWidth || bitmap.Height > ThumbHeight)
            {
                int NewWidth;
                int NewHeight;
                if (ratio < ratio2)
                {
                    decimal Ratio = ((decimal)bitmap.Width / (decimal)ThumbWidth);
                    NewWidth = (int)((decimal)bitmap.Width / Ratio);
                    NewHeight = (int)((decimal)bitmap.Height / Ratio);
                }
                else
                {
                    decimal RatioHeight = ((decimal)bitmap.Height / (decimal)ThumbHeight);
                    NewWidth = (int)((decimal)bitmap.Width / RatioHeight);
                    NewHeight = (int)((decimal)bitmap.Height / RatioHeight);
                }

                if (NewWidth + 1 == ThumbWidth) { NewWidth = ThumbWidth; }
                if (NewHeight + 1 == ThumbHeight) { NewHeight = ThumbHeight; }

                if (NewWidth < ThumbWidth || NewHeight < ThumbHeight)
                {
                    System.Drawing.Image originalImg =
                    System.Drawing.Image.FromFile(URLfilename);

                    Bitmap iThumbBitmap = new Bitmap(bitmap.Width, bitmap.Height);
                    Graphics iThumbGraphics = Graphics.FromImage(iThumbBitmap);
                    iThumbGraphics.SmoothingMode = SmoothingMode.HighQuality;
                    iThumbGraphics.CompositingQuality = CompositingQuality.HighQuality;
                    iThumbGraphics.InterpolationMode = InterpolationMode.High;
                    Rectangle rectDestination = new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height);
                    iThumbGraphics.DrawImage(originalImg, rectDestination, 0, 0, originalImg.Width, originalImg.Height, GraphicsUnit.Pixel);
                    // Unlike SmartResizeAndCrop, this crop starts at the origin rather than the
                    // centre.
                    iThumbBitmap = CropImage(iThumbBitmap, new Point(0, 0), new Point(ThumbWidth, ThumbHeight));

                    if (fileName.ToLower().EndsWith(".png")) { iThumbBitmap.Save(DestinationFolder + "/" + fileName, ImageFormat.Png); }
                    else { iThumbBitmap.Save(DestinationFolder + "/" + fileName, ImageFormat.Jpeg); }

                    iThumbBitmap.Dispose();
                    originalImg.Dispose();
                }
                else
                {
                    System.Drawing.Image originalImg =
                    System.Drawing.Image.FromFile(URLfilename);

                    Bitmap iThumbBitmap = new Bitmap(NewWidth, NewHeight);
                    Graphics iThumbGraphics = Graphics.FromImage(iThumbBitmap);
                    iThumbGraphics.SmoothingMode = SmoothingMode.HighQuality;
                    iThumbGraphics.CompositingQuality = CompositingQuality.HighQuality;
                    iThumbGraphics.InterpolationMode = InterpolationMode.High;
                    Rectangle rectDestination = new System.Drawing.Rectangle(0, 0, NewWidth, NewHeight);
                    iThumbGraphics.DrawImage(originalImg, rectDestination, 0, 0, originalImg.Width, originalImg.Height, GraphicsUnit.Pixel);
                    // With the 400x200 example the right 200 columns are discarded rather than 100
                    // from each side.
                    iThumbBitmap = CropImage(iThumbBitmap, new Point(0, 0), new Point(ThumbWidth, ThumbHeight));

                    if (fileName.ToLower().EndsWith(".png")) { iThumbBitmap.Save(DestinationFolder + "/" + fileName, ImageFormat.Png); }
                    else { iThumbBitmap.Save(DestinationFolder + "/" + fileName, ImageFormat.Jpeg); }

                    iThumbBitmap.Dispose();
                    originalImg.Dispose();
                }
            }
            else
            {
                System.IO.File.Copy(URLfilename, DestinationFolder + "/" + fileName, true);
            }

            bitmap.Dispose();
            return fileName;
        }

        /// <summary>
        /// Entry point for a browser upload: it passes the posted file through and lets the shared
        /// handler read the name and content from it. Failures are logged inside the handler and
        /// not thrown, so the caller cannot tell whether the file was added.
        /// </summary>
        public static void SaveAndAddImageToGallery(PortalSettings portalSettings, int UserID, System.Web.HttpPostedFile fuImageUpload, int moduleId, int galleryId, int width, int height, bool resize, int revisionId)
        {
            HandleAddImageToGallery(portalSettings, UserID, moduleId, galleryId, width, height, resize, ImageUploadType.PostedFile, revisionId, fuImageUpload);
        }

        /// <summary>
        /// Entry point for a file already on the server. imagePath is relative to the portal home
        /// directory and is later resolved with MapPath(HomeDirectory + imagePath); its file name,
        /// taken with Path.GetFileName, becomes the starting gallery name.
        /// </summary>
        public static void CopyAndAddImageToGallery(PortalSettings portalSettings, int UserID, string imagePath, int moduleId, int galleryId, int width, int height, bool resize, int revisionId)
        {
            HandleAddImageToGallery(portalSettings, UserID, moduleId, galleryId, width, height, resize, ImageUploadType.FileOnDisk, revisionId, 
                null, imagePath);
        }

        /// <summary>
        /// Adds one file to a gallery. Image extensions get the full thumbnail pipeline; .avi, .mp4
        /// and .m4v get a placeholder thumbnail; any other extension stops after the name cleanup
        /// with nothing saved or logged. Save and copy failures are logged and end the call.
        /// Metadata, thumbnail, resize and database failures are logged and processing continues.
        /// </summary>
        private static void HandleAddImageToGallery(PortalSettings PortalSettings, int UserID, int moduleId, int galleryId, int width, int height, bool resize,
            ImageUploadType imageUploadType, int revisionId,
            System.Web.HttpPostedFile fuImageUpload = null, string imagePath = null)
		{
            string strFileName = string.Empty;

            // This lookup sits outside every try block, so a failure here propagates to the caller
            // instead of being logged.
            int CategoryID = DataAccess.SelectGalleryCategory(galleryId);

            try
            {
                if (imageUploadType == ImageUploadType.PostedFile)
                {
                    strFileName = fuImageUpload.FileName;
                    // Some clients send the full local path as the file name, so everything up to
                    // the last backslash is stripped.
                    if (strFileName.Contains("\\")) { strFileName = strFileName.Substring(strFileName.LastIndexOf("\\") + 1); }
                }
                else
                {
                    strFileName = System.IO.Path.GetFileName(imagePath);
                }

                // Creates ImageGallery/<CategoryID>/<galleryId> under the portal's physical home
                // directory; the save and every thumbnail method expect this folder to exist.
                if (!System.IO.Directory.Exists(PortalSettings.HomeDirectoryMapPath + "ImageGallery/" + CategoryID + "/" + galleryId.ToString()))
                { System.IO.Directory.CreateDirectory(PortalSettings.HomeDirectoryMapPath + "ImageGallery/" + CategoryID + "/" + galleryId.ToString()); }
            }
            catch (Exception ex) { DataAccess.LogException(ex, "IO error", UserID, PortalSettings); return; }

            // These characters are simply deleted, while the regex below turns any other run of
            // disallowed characters into a single underscore.
            strFileName = strFileName.Replace("?", "").Replace("!", "");
            strFileName = strFileName.Replace("&", "").Replace(" ", "").Replace("%", "").Replace("_", "");
            // Example: "My Photo_1 (2).JPG" first loses its spaces and underscores to become
            // "MyPhoto1(2).JPG", then each bracket becomes "_", giving "MyPhoto1_2_.JPG". Because
            // real underscores were removed first, any underscore left in the name came from this
            // replacement.
            strFileName = System.Text.RegularExpressions.Regex.Replace(strFileName, "[^0-9a-zA-Z .-]+", "_");

            // Remove any invalid file name characters
            Array arrInvalidChars = System.IO.Path.GetInvalidFileNameChars();
            foreach (char invalidChar in arrInvalidChars)
            {
                strFileName = strFileName.Replace(invalidChar.ToString(), "");
            }

            // GetExtension includes the dot, and the tests below compare in lower case, so ".JPG"
            // and ".jpg" are treated alike.
            string strFileExt = System.IO.Path.GetExtension(strFileName);
            // The main thumbnail box is fixed at 150x150. The width and height parameters are used
            // only for the optional resize of the original.
            int IThumbWidth = 150; int IThumbHeight = 150;

            // Files whose extension is in neither this list nor the video list fall through both
            // branches without being saved.
            if ((strFileExt.ToLower() == ".jpg") || (strFileExt.ToLower() == ".png") || (strFileExt.ToLower() == ".jpeg") || (strFileExt.ToLower() == ".gif") || (strFileExt.ToLower() == ".webp"))
            {
                try
                {
                    int i = 1;
                    string noextfilename = System.IO.Path.GetFileNameWithoutExtension(strFileName);
                    // De-duplication always builds from the original base name. Example: photo.jpg
                    // already exists, so photo1.jpg is tried, then photo2.jpg, and so on until the
                    // name is free.
                    while (System.IO.File.Exists(PortalSettings.HomeDirectoryMapPath + "ImageGallery/" + CategoryID + "/" + galleryId.ToString() + "/" + strFileName))
                    {
                        strFileName = (noextfilename + i.ToString() + strFileExt);
                        i++;
                    }

                    if (imageUploadType == ImageUploadType.PostedFile)
                    {
                        fuImageUpload.SaveAs(PortalSettings.HomeDirectoryMapPath + "ImageGallery/" + CategoryID + "/" + galleryId.ToString() + "/" + strFileName);
                    }
                    else // ON DISK
                    {
                        // Copy is called without overwrite, which is fine only because the loop
                        // above has already picked a name that does not exist.
                        string mappedPath = HttpContext.Current.Server.MapPath(PortalSettings.HomeDirectory + imagePath);
                        System.IO.File.Copy(mappedPath, PortalSettings.HomeDirectoryMapPath + "ImageGallery/" + CategoryID + "/" + galleryId.ToString() + "/" + strFileName);
                    }
                    
                }
                catch (Exception ex)
                {
                    DataAccess.LogException(ex, "IO error", UserID, PortalSettings);
                    return;
                }


                // FilePath is the physical path used with the System.Drawing helpers; FullFilePath
                // is the web path of the same file, stored in the database and passed to MapPath
                // and the EXIF helper.
                string FilePath = PortalSettings.HomeDirectoryMapPath + "ImageGallery/" + CategoryID + "/" + galleryId.ToString() + "/" + strFileName;
                string FullFilePath = PortalSettings.HomeDirectory + "ImageGallery/" + CategoryID + "/" + galleryId + "/" + strFileName;
                float imageLon = 0;
                float imageLat = 0;
                string imageMetadataJSON = string.Empty;
                try
                {
                    // The helper returns the metadata as JSON and fills longitude and latitude
                    // through the ref arguments. The JSON text is stored with the record even when
                    // it is empty.
                    imageMetadataJSON = EvriRen.Modules.LanraVexNews.ExifTagsManipulation.GetExifAndGPSMetada(FullFilePath, ref imageLon, ref imageLat);
                    ExifMetaData metaObj = Newtonsoft.Json.JsonConvert.DeserializeObject<ExifMetaData>(imageMetadataJSON);
                    int orientationValue = 0;
                    // Orientation 1 means the image is already upright, so only values 2 to 8 are
                    // passed on for correction, and non-numeric values are ignored. This runs
                    // before any thumbnail is made, so every thumbnail is built from the corrected
                    // image.
                    if (metaObj != null && metaObj.Orientation != null && int.TryParse(metaObj.Orientation, out orientationValue) && orientationValue > 1 && orientationValue < 9)
                    {
                        EvriRen.Modules.LanraVexNews.ExifTagsManipulation.FixImageOrientation(FullFilePath, orientationValue);
                    }
                }
                catch (Exception exMain)
                {
                    DataAccess.LogException(exMain, "Smart resize post problem", UserID, PortalSettings);
                    // The coordinates are reset on failure, but imageMetadataJSON keeps whatever
                    // was assigned before the exception.
                    imageLon = 0;
                    imageLat = 0;
                }

                string CurrentThumb = string.Empty;
                // If this fails, CurrentThumb stays empty and that empty value is what the
                // database insert receives. The thumbnail is made from the full-size file, before
                // the optional resize below.
                try { CurrentThumb = GenerateMainThumb(PortalSettings.HomeDirectoryMapPath, PortalSettings.HomeDirectory, strFileName, CategoryID, galleryId, IThumbWidth, IThumbHeight); }
                catch (Exception ex) { DataAccess.LogException(ex, "Generating main thumbnail", UserID, PortalSettings); }
                try
                {
                    if (resize == true)
                    {
                        // A non-empty result means a smaller name__orig.ext now exists. The next
                        // three steps delete the original, copy the smaller file to the original
                        // name and delete the __orig file. FullFilePath keeps its name but now
                        // holds the downsized image.
                        string originalImageName = ResizeMainImageFromHeader(PortalSettings.HomeDirectoryMapPath, PortalSettings.HomeDirectory, strFileName, CategoryID, galleryId, width, height);
                        if (originalImageName != "")
                        {
                            System.IO.File.Delete(HttpContext.Current.Server.MapPath(FullFilePath));
                            // Rebuilds the same "__orig" name that ResizeMainImageFromHeader
                            // saved, as a web path for MapPath; the two must stay in step.
                            string oldFileName = PortalSettings.HomeDirectory + "ImageGallery/" + CategoryID.ToString() + "/" + galleryId + "/" + strFileName.Insert(strFileName.LastIndexOf('.'), "__orig");
                            System.IO.File.Copy(HttpContext.Current.Server.MapPath(oldFileName), HttpContext.Current.Server.MapPath(FullFilePath));
                            System.IO.File.Delete(HttpContext.Current.Server.MapPath(oldFileName));
                        }
                    }
                }
                catch (Exception ex)
                {
                    DataAccess.LogException(ex, "Resizing existing image", UserID, PortalSettings);
                }

                // thumb starts as the web path of the main thumbnail. Each settings row then
                // replaces it with a bare file name, and the trailing path segment is stripped
                // before the insert.
                string thumb = CurrentThumb;
                string thumbURLName = "";

                try
                {
                    // Each row describes the thumbnails for one module and display type: ModID,
                    // ThumbWidth, ThumbHeight, DisplayType, the VerticalCut and Normal flags,
                    // CroppingMethod, and ImageX and ImageY for the "thumb"-prefixed variant.
                    System.Data.DataSet ds = GalleryDataAccess.GetThumbs(galleryId);
                    foreach (System.Data.DataRow dr in ds.Tables[0].Rows)
                    {

                        int ModID = Int32.Parse(dr["ModID"].ToString());
                        int Width = Int32.Parse(dr["ThumbWidth"].ToString());
                        int Height = Int32.Parse(dr["ThumbHeight"].ToString());
                        // Every row starts with a fit-within thumbnail carrying no prefix, so its
                        // name equals strFileName inside ImageGallery/ModID/DisplayType/. Later
                        // calls with the same prefix overwrite it.
                        thumb = GenerateViewerThumb(PortalSettings.HomeDirectoryMapPath, PortalSettings.HomeDirectory, FilePath, ModID, dr["DisplayType"].ToString(), Width, Height, "");

                        // Opened only so the VerticalCut and article-thumb-small tests can compare
                        // height and width; it is disposed at the end of the row.
                        System.Drawing.Bitmap bmp = new Bitmap(FilePath);

                        // For VerticalCut rows with a square or portrait image, the plain file is
                        // replaced by the top band from CropVerticalImage; otherwise it is
                        // rewritten as the fit-within thumbnail. In that case the returned name is
                        // not assigned, which is harmless because it is the same name.
                        if (System.Convert.ToBoolean(dr["VerticalCut"]) == true && bmp.Height >= bmp.Width)
                        { thumb = CropVerticalImage(PortalSettings.HomeDirectoryMapPath, PortalSettings.HomeDirectory, FilePath, ModID, dr["DisplayType"].ToString(), Width, Height, ""); }
                        else { GenerateViewerThumb(PortalSettings.HomeDirectoryMapPath, PortalSettings.HomeDirectory, FilePath, ModID, dr["DisplayType"].ToString(), Width, Height, ""); }

                        // Normal rows replace the plain file with an exact Width x Height crop
                        // taken from the top-left corner.
                        if (System.Convert.ToBoolean(dr["Normal"]) == true)
                        { thumb = SmartResizeAndCrop2(PortalSettings.HomeDirectoryMapPath, PortalSettings.HomeDirectory, FilePath, ModID, dr["DisplayType"].ToString(), Width, Height, ""); }

                        try
                        {
                            // Both cropping methods write a "thumb"-prefixed centre crop of ImageX
                            // x ImageY and record its name. Non-Normal rows also get their plain
                            // file rewritten as a top-left Width x Height crop.
                            if (dr["CroppingMethod"].ToString() == "resizeandcrop" || dr["CroppingMethod"].ToString() == "resizeandcropwithoffset")
                            {
                                thumbURLName = SmartResizeAndCrop(PortalSettings.HomeDirectoryMapPath, PortalSettings.HomeDirectory, FilePath, ModID, dr["DisplayType"].ToString(), System.Convert.ToInt32(dr["ImageX"]), System.Convert.ToInt32(dr["ImageY"]), "thumb");
                                if (!System.Convert.ToBoolean(dr["Normal"])) { thumb = SmartResizeAndCrop2(PortalSettings.HomeDirectoryMapPath, PortalSettings.HomeDirectory, FilePath, ModID, dr["DisplayType"].ToString(), Width, Height, ""); }
                            }
                            // For non-Normal rows this overwrites the "thumb"-prefixed file with a
                            // fit-within version of the same name. It applies to article-thumb
                            // rows or the resizeandcropwithoffset method, so the centre crop from
                            // just above does not survive in those cases.
                            if (!System.Convert.ToBoolean(dr["Normal"]))
                            { if (dr["DisplayType"].ToString() == "article-thumb" || dr["CroppingMethod"].ToString() == "resizeandcropwithoffset") { thumbURLName = GenerateViewerThumbSSTN(PortalSettings.HomeDirectoryMapPath, PortalSettings.HomeDirectory, FilePath, ModID, dr["DisplayType"].ToString(), System.Convert.ToInt32(dr["ImageX"]), System.Convert.ToInt32(dr["ImageY"])); } }
                        }
                        catch { }
                        // The order of these calls matters because each one overwrites the file
                        // the previous wrote. Example for an article-thumb row with Normal false:
                        // the "thumb" file ends up as the fit-within ImageX x ImageY version from
                        // the next condition, and the plain file is a top-left Width x Height
                        // crop.
                        if (dr["DisplayType"].ToString() == "article-thumb")
                        {
                            thumbURLName = SmartResizeAndCrop(PortalSettings.HomeDirectoryMapPath, PortalSettings.HomeDirectory, FilePath, ModID, dr["DisplayType"].ToString(), System.Convert.ToInt32(dr["ImageX"]), System.Convert.ToInt32(dr["ImageY"]), "thumb");
                            thumb = SmartResizeAndCrop2(PortalSettings.HomeDirectoryMapPath, PortalSettings.HomeDirectory, FilePath, ModID, dr["DisplayType"].ToString(), Width, Height, "");
                        }
                        if (!System.Convert.ToBoolean(dr["Normal"]) && dr["DisplayType"].ToString() == "article-thumb")
                        { thumbURLName = GenerateViewerThumbSSTN(PortalSettings.HomeDirectoryMapPath, PortalSettings.HomeDirectory, FilePath, ModID, dr["DisplayType"].ToString(), System.Convert.ToInt32(dr["ImageX"]), System.Convert.ToInt32(dr["ImageY"])); }
                        // article-thumb-small rows get a fit-within "thumb" file when neither flag
                        // is set.
                        if (dr["DisplayType"].ToString() == "article-thumb-small" && !System.Convert.ToBoolean(dr["Normal"]) && !System.Convert.ToBoolean(dr["VerticalCut"])) { thumbURLName = GenerateViewerThumbSSTN(PortalSettings.HomeDirectoryMapPath, PortalSettings.HomeDirectory, FilePath, ModID, dr["DisplayType"].ToString(), System.Convert.ToInt32(dr["ImageX"]), System.Convert.ToInt32(dr["ImageY"])); }
                        // They also get one when VerticalCut is set and the image is strictly
                        // taller than wide; a square image does not qualify here, unlike the
                        // height >= width test above.
                        if (dr["DisplayType"].ToString() == "article-thumb-small" && System.Convert.ToBoolean(dr["VerticalCut"]) && bmp.Height > bmp.Width) { thumbURLName = GenerateViewerThumbSSTN(PortalSettings.HomeDirectoryMapPath, PortalSettings.HomeDirectory, FilePath, ModID, dr["DisplayType"].ToString(), System.Convert.ToInt32(dr["ImageX"]), System.Convert.ToInt32(dr["ImageY"])); }

                        bmp.Dispose();
                    }

                    // After the loop, thumb and thumbURLName hold the names written for the last
                    // row processed, and only those go into the database.
                    ds.Dispose();
                }
                catch (Exception ex)
                {
                    DataAccess.LogException(ex, "Gallery setting Error", UserID, PortalSettings);
                }

                try
                {

                    // Only the file name is kept; the folder depends on ModID and DisplayType and
                    // is not stored in this field.
                    if (thumb.Contains("/"))
                    {
                        thumb = thumb.Substring(thumb.LastIndexOf("/") + 1);
                    }

                    // Measures the stored file after any orientation fix and resize, so the
                    // recorded size matches what is on disk.
                    System.IO.FileInfo fi = new System.IO.FileInfo(FilePath);


                    //Revision stuff
                    bool isRevision = false;
                    // A non-zero revisionId counts only if it resolves to an article. Otherwise
                    // the image is inserted as a normal, non-revision item and no revision link is
                    // made.
                    if (revisionId != 0)
                    {
                        int articleId = EvriRen.Modules.LanraVexNews.ArticleRevisions.ArticleRevisionsController.SelectArticleIdByRevisionId(revisionId);
                        if (articleId != 0)
                        {
                            isRevision = true;
                        }
                    }

                    // The insert returns the new media ID, which is needed straight away to link
                    // the media to the revision below.
                    int newImageID = GalleryDataAccess.InsertImage(PortalSettings.PortalId, moduleId, UserID, galleryId, CategoryID, "", "",
                                                                                    FullFilePath, CurrentThumb, "image", thumb, thumbURLName, "",
                                                                                     strFileExt, "", fi.Length, imageMetadataJSON, imageLon, imageLat, isRevision
                                                                                    );
                    if (isRevision)
                    {
                        EvriRen.Modules.LanraVexNews.ArticleRevisions.ArticleRevisionsController.UpdateArticleGalleryMediaRevision(revisionId, newImageID, "", "", null, null);
                    }
                }
                catch (Exception ex)
                {
                    DataAccess.LogException(ex, "Inserting to DB not working", UserID, PortalSettings);
                }
            }


            else if ((strFileExt.ToLower() == ".avi") || (strFileExt.ToLower() == ".mp4") || (strFileExt.ToLower() == ".m4v"))
            {

                // The base name is taken before de-duplication, so both the video numbering and
                // the placeholder name start from the cleaned original name.
                string noextfilename = System.IO.Path.GetFileNameWithoutExtension(strFileName);

                try
                {
                    int i = 1;

                    // Same numbering as for images: clip.mp4, then clip1.mp4, clip2.mp4, each
                    // built from the original base name.
                    while (System.IO.File.Exists(PortalSettings.HomeDirectoryMapPath + "ImageGallery/" + CategoryID + "/" + galleryId.ToString() + "/" + strFileName))
                    {
                        strFileName = (noextfilename + i.ToString() + strFileExt);
                        i++;
                    }


                    if (imageUploadType == ImageUploadType.PostedFile)
                    {
                        fuImageUpload.SaveAs(PortalSettings.HomeDirectoryMapPath + "ImageGallery/" + CategoryID + "/" + galleryId.ToString() + "/" + strFileName);
                    }
                    else // ON DISK
                    {
                        string mappedPath = HttpContext.Current.Server.MapPath(PortalSettings.HomeDirectory + imagePath);
                        System.IO.File.Copy(mappedPath, PortalSettings.HomeDirectoryMapPath + "ImageGallery/" + CategoryID + "/" + galleryId.ToString() + "/" + strFileName);
                    }
                }
                catch (Exception ex) { DataAccess.LogException(ex, "IO error", UserID, PortalSettings); return; }


                // Placeholder file name passed to InsertImage in two argument positions.
                string ThumbMPeg = "placeholder-320x240Video.png";

                string File2 = PortalSettings.HomeDirectoryMapPath + "ImageGallery/" + CategoryID + "/" + galleryId.ToString() + "/" + strFileName;
                string File1 = PortalSettings.HomeDirectory + "ImageGallery/" + CategoryID.ToString() + "/" + galleryId.ToString() + "/" + strFileName;

                float i2 = 0;
                float i3 = 0;
                string exifData = string.Empty;
                // The placeholder picture ships in the module's images folder and is copied into
                // the gallery folder as the video's thumbnail.
                string File3 = HttpContext.Current.Server.MapPath("~/Modules/LanraVexNews/images/placeholder-320x240Video.png");

                // get unique file name for the file we are about to create
                int j = 1;
                // The placeholder copy is named after the video with .jpg appended, although the
                // copied content is PNG. Example: clip.mp4 gives clip.jpg.
                noextfilename += ".jpg";
                string thumbExt = System.IO.Path.GetExtension(noextfilename);
                while (System.IO.File.Exists(PortalSettings.HomeDirectoryMapPath + "ImageGallery/" + CategoryID + "/" + galleryId + "/" + noextfilename))
                {
                    // Here the counter and extension are appended to the current name rather than
                    // to a fixed base. Example: clip.jpg taken gives clip.jpg1.jpg, then
                    // clip.jpg1.jpg2.jpg.
                    noextfilename = noextfilename + j.ToString() + thumbExt;
                    j++;
                }
                // This copy sits outside any try block, so a missing placeholder or an IO failure
                // propagates to the caller.
                System.IO.File.Copy(File3, PortalSettings.HomeDirectoryMapPath + "ImageGallery/" + CategoryID + "/" + galleryId + "/" + noextfilename);
                // File3 is reused to hold the web path of the copied placeholder, which is stored
                // as the thumbnail path.
                File3 = PortalSettings.HomeDirectory + "ImageGallery/" + CategoryID + "/" + galleryId + "/" + noextfilename;

                string thumbName = File3;
                if (thumbName.Contains("/"))
                {
                    // Only the file name is kept for the thumbnail-name column, matching what the
                    // image branch stores.
                    thumbName = thumbName.Substring(thumbName.LastIndexOf("/") + 1);
                }

                try
                {
                    // The recorded size is that of the video file, not the placeholder.
                    System.IO.FileInfo fi = new System.IO.FileInfo(File2);
                    //Revision stuff
                    bool isRevision = false;
                    if (revisionId != 0)
                    {
                        int articleId = EvriRen.Modules.LanraVexNews.ArticleRevisions.ArticleRevisionsController.SelectArticleIdByRevisionId(revisionId);
                        if (articleId != 0)
                        {
                            isRevision = true;
                        }
                    }

                    // The stored path is File1 with ".png" appended. The EXIF text is empty and
                    // the coordinates are zero, since no metadata is read for video.
                    int newImageID = GalleryDataAccess.InsertImage(PortalSettings.PortalId, moduleId, UserID, galleryId, CategoryID, "", "",
                                                                                   File1 + ".png", File3, ThumbMPeg, thumbName, ".png", ThumbMPeg,
                                                                                   strFileExt, "", fi.Length, exifData, i2, i3, isRevision);

                    if (isRevision)
                    {
                        EvriRen.Modules.LanraVexNews.ArticleRevisions.ArticleRevisionsController.UpdateArticleGalleryMediaRevision(revisionId, newImageID, "", "", null, null);
                    }
                }
                catch (Exception ex)
                {
                    DataAccess.LogException(ex, "Inserting to DB not working", UserID, PortalSettings);
                }
            }

        }



        /// <summary>
        /// Finds each [EasyGallery:...[/EasyGallery] token in the article text. For each, it copies
        /// the referenced media file into SharedImages and asks NewsData for resized copies, once
        /// with the JPEG settings and once with the WebP quality setting. Each handled token is
        /// replaced in the local string so the loop moves on to the next one.
        /// </summary>
        public static void CreateImageThumbsForGalleryToken(PortalSettings PortalSettings, SettingsController.NewsModuleSettings NewsModuleSettings, string contentText, int articleId)
        {
            // Returns before creating any folder when the text has no opening token.
            if (contentText.Contains("[EasyGallery:") == false) { return; }
            // Creates SharedImages/<articleId> before any token is processed.
            if (!System.IO.Directory.Exists(PortalSettings.HomeDirectoryMapPath + "SharedImages/" + articleId)) { System.IO.Directory.CreateDirectory(PortalSettings.HomeDirectoryMapPath + "SharedImages/" + articleId); }
            // The loop needs both markers; an opening marker without a closing one ends processing
            // there.
            while (contentText.Contains("[EasyGallery:") && contentText.Contains("[/EasyGallery]"))
            {
                // 13 is the length of "[EasyGallery:". Example:
                // "[EasyGallery:42|width|300|squarecrop|true[/EasyGallery]" yields
                // "42|width|300|squarecrop|true".
                string ImageSettings = contentText.Substring(contentText.IndexOf("[EasyGallery:") + 13);
                ImageSettings = ImageSettings.Substring(0, ImageSettings.IndexOf("[/EasyGallery]"));
                string[] Settings = ImageSettings.Split('|');
                bool SquareCrop = false;
                int Width = 150;
                int Height = 150;

                int s = 0;
                // Keys match by case-insensitive substring, and each value is the next element. A
                // missing value throws IndexOutOfRange, which is swallowed. A value that fails to
                // parse sets the setting to 0 or false, because TryParse writes its default on
                // failure. The example token gives SquareCrop true, Width 300 and Height 150.
                foreach (string setting in Settings)
                {
                    if (setting.ToLower().Contains("squarecrop"))
                    {
                        try { bool.TryParse(Settings[s + 1], out SquareCrop); }
                        catch { }
                    }

                    else if (setting.ToLower().Contains("width"))
                    {
                        try { int.TryParse(Settings[s + 1], out Width); }
                        catch { }
                    }
                    else if (setting.ToLower().Contains("height"))
                    {
                        try { int.TryParse(Settings[s + 1], out Height); }
                        catch { }
                    }
                    s++;
                }

                // The first element must be the numeric media ID. Convert.ToInt32 throws on
                // anything else, and that exception is not caught here.
                int GalleryMediaID = System.Convert.ToInt32(Settings[0]);
                GalleryMedia UsedImage = GalleryDataAccess.LoadSingleMediaWithInfo(GalleryMediaID, "");
                string imageName = string.Empty;

                // Images copy their stored file; other media, such as a video with its
                // placeholder, use their thumbnail URL instead.
                if (UsedImage.MediaType == "image")
                {
                    imageName = UsedImage.FileName;
                }
                else { imageName = UsedImage.ThumbUrl; }

                // The media ID is prefixed to the file name, so media 42 named photo.jpg becomes
                // 42photo.jpg and same-named files from different media do not collide.
                string imageNameInNewLocation = Settings[0] + imageName.Substring(imageName.LastIndexOf("/") + 1);
                // The copy is skipped when the file already exists in SharedImages, so a later
                // pass reuses the first copy.
                if (!System.IO.File.Exists(PortalSettings.HomeDirectoryMapPath + "SharedImages/" + imageNameInNewLocation))
                {
                    try { System.IO.File.Copy(HttpContext.Current.Server.MapPath(imageName), PortalSettings.HomeDirectoryMapPath + "SharedImages/" + imageNameInNewLocation, true); }
                    catch { }
                }

                try
                {
                    // The first pass uses the JPEG quality setting with false and 95. SquareCrop
                    // chooses between NewsData's crop-to-fit and its proportional resize.
                    if (SquareCrop)
                    { NewsData.SmartResizeAndCropWithParams(PortalSettings.HomeDirectoryMapPath, PortalSettings.HomeDirectory, imageNameInNewLocation, Width, Height, articleId, NewsModuleSettings.ArticleImageJpegQuality, false, 95); }
                    else
                    { NewsData.ProportionalyResizeImageWithParams(PortalSettings.HomeDirectoryMapPath, PortalSettings.HomeDirectory, imageNameInNewLocation, Width, Height, articleId, 0, NewsModuleSettings.ArticleImageJpegQuality, "thumb", false, false, 95); }
                }
                catch { }

                try
                {
                    // The second pass repeats the same call with the boolean set to true and
                    // NewsModuleSettings.WebpImageQuality; each pass has its own try, so a failure
                    // in one does not stop the other.
                    if (SquareCrop)
                    { NewsData.SmartResizeAndCropWithParams(PortalSettings.HomeDirectoryMapPath, PortalSettings.HomeDirectory, imageNameInNewLocation, Width, Height, articleId, NewsModuleSettings.ArticleImageJpegQuality, true, NewsModuleSettings.WebpImageQuality); }
                    else
                    { NewsData.ProportionalyResizeImageWithParams(PortalSettings.HomeDirectoryMapPath, PortalSettings.HomeDirectory, imageNameInNewLocation, Width, Height, articleId, 0, NewsModuleSettings.ArticleImageJpegQuality, "thumb", false, true, NewsModuleSettings.WebpImageQuality); }
                }
                catch { }

                // The whole token, markers included, is replaced by the media path. Without this
                // the while condition would find the same token again and never end.
                contentText = contentText.Replace("[EasyGallery:" + ImageSettings + "[/EasyGallery]", imageName);
            }
        }


    }
}
