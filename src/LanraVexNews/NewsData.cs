/*
 * Creates resized, cropped and WebP copies of image files on disk for articles, modules,
 * testimonial folders and picture containers. It uses System.Drawing to scale and crop, and
 * ImageProcessor with its WebP plugin to encode WebP. Most public methods follow the same steps:
 * build a target folder and file name from their arguments, decode the source into a Bitmap, then
 * either scale it to fit inside a box or scale it to cover the box and cut the box out through
 * CropImage. Normal output picks its encoder from the file extension, with GetEncoder supplying
 * the JPEG codec. WebP output goes through CreateWebPFromPng, and sources already within the box
 * are copied or passed to CreateWebPImage. The class keeps no state between calls; the only thing
 * calls share is the files they write.
 */
#region Using Directives

using System;
using System.Data.SqlClient;
using System.Web;
using System.Security.Cryptography;
using System.Text;
using System.Web.Security;
using System.Web.UI;
using System.Drawing;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Security.Permissions;
using System.IO;
using DotNetNuke.Security.Roles;
using DotNetNuke.Common.Lists;
using DotNetNuke.Entities.Tabs;
using ImageProcessor;
using ImageProcessor.Plugins.WebP.Imaging.Formats;
using DotNetNuke.Common.Utilities;
using System.Collections.Concurrent;

#endregion

namespace EvriRen.Modules.LanraVexNews
{
    /// <summary>
    /// Static holder for the image helpers. It has no fields, so separate calls interact only
    /// through the files they read and write, and a later call that writes the same output path
    /// replaces the earlier file.
    /// </summary>
    public static class NewsData
    {
       /// <summary>
       /// Re-encodes an image file as WebP at a fixed quality of 95 by loading it through
       /// ImageProcessor's ImageFactory. It is called only from the branches that handle sources
       /// already within the requested box, so the WebP keeps the source's pixel size. Any
       /// exception, such as an unreadable source or a missing output folder, is logged and not
       /// rethrown, so the caller cannot tell whether the file was written.
       /// </summary>
       public static void CreateWebPImage(string fileName, string outFileName)
        {
            try
            {
                using (ImageProcessor.ImageFactory imageFactory = new ImageProcessor.ImageFactory(false))
                {
                    // Load decodes the source, Format switches the output to the WebP encoder,
                    // Quality sets the encoder quality and Save writes outFileName. Format and
                    // Quality are set before Save so the saved bytes use them.
                    imageFactory.Load(fileName).Format(new WebPFormat()).Quality(95).Save(outFileName);
                }
            }
            catch (Exception ex) 
            {
                // Logs with a fixed error code, the WebP conversion category and the current
                // portal's settings, then returns normally to the caller.
                DataAccess.LogException(ex, "ERR-WIN-215", (int)LanraVexNewsController.ExceptionCategory.WepPConversion, PortalSettings.Current);
            }
        }
        

        /// <summary>
        /// Encodes an in-memory bitmap as WebP. The bitmap is first written as PNG into a
        /// MemoryStream, which ImageFactory can load, and then re-encoded at the caller's quality.
        /// Every method in this class that takes a createWebp flag sends its resized or cropped
        /// bitmap here when that flag is set, so this is where webpImageQuality takes effect.
        /// Failures are logged and the caller carries on.
        /// </summary>
        private static void CreateWebPFromPng(System.Drawing.Bitmap bmpImage, string webpFilePath, int quality)
        {
            try
            {
                // Removes any earlier output first. File.Delete does not throw for a missing file,
                // but it does throw when the folder itself is missing, and the catch below then
                // logs that and nothing is written.
                File.Delete(webpFilePath);

                // Convert System.Drawing.Bitmap to PNG Stream
                MemoryStream pngStream = new MemoryStream();
                // PNG is lossless, so this step keeps every pixel and the alpha channel exactly.
                // Only the WebP encoder that follows applies the quality setting.
                bmpImage.Save(pngStream, System.Drawing.Imaging.ImageFormat.Png);

                // Convert PNG to Webp
                using (ImageProcessor.ImageFactory imageFactory = new ImageProcessor.ImageFactory(false))
                {
                    // The quality here is the caller's webpImageQuality, unlike CreateWebPImage,
                    // which always uses 95. The background colour is set to transparent before the
                    // format is switched to WebP.
                    imageFactory.Load(pngStream)
                        .BackgroundColor(System.Drawing.Color.Transparent)
                        .Format(new WebPFormat())
                        .Quality(quality)
                        .Save(webpFilePath);
                }
            }
            catch (Exception ex)
            {
                // Logged under its own error code in the same WebP category. None of the callers
                // checks the result, so a failed conversion leaves no thumbnail and no exception.
                DataAccess.LogException(ex, "ERR-WIN-216", (int)LanraVexNewsController.ExceptionCategory.WepPConversion, PortalSettings.Current);
            }
        }

        static System.Drawing.Bitmap CropImage(System.Drawing.Bitmap source, System.Drawing.Point section, System.Drawing.Point noSections)
        {
            // The result is exactly the requested size. A new Bitmap starts fully transparent, so
            // any part of the rectangle that lies outside the source stays transparent.
            System.Drawing.Bitmap CroppedImage = new System.Drawing.Bitmap(noSections.X, noSections.Y);
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(CroppedImage))
            {
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                // The destination rectangle and the source area have the same width and height, so
                // DrawImage copies pixels one to one instead of resampling.
                g.DrawImage(source,
                    new System.Drawing.Rectangle(0, 0, CroppedImage.Width, CroppedImage.Height),
                    section.X,
                    section.Y,
                    CroppedImage.Width,
                    CroppedImage.Height,
                    System.Drawing.GraphicsUnit.Pixel);
            }
            // The caller owns the returned bitmap and is responsible for disposing it.
            return CroppedImage;
        }

        /// <summary>
        /// Scans the GDI+ encoders installed on the machine and returns the first whose MIME type
        /// matches the argument exactly, with an ordinal, case-sensitive comparison. It returns
        /// null when none matches. Every caller in this class asks for image/jpeg, because that
        /// codec accepts the Quality parameter built next to each call.
        /// </summary>
        private static System.Drawing.Imaging.ImageCodecInfo GetEncoder(string mimeType)
        {
            // The encoder list is fetched on every call; nothing is cached, so each JPEG save
            // repeats this lookup.
            System.Drawing.Imaging.ImageCodecInfo[] encoders = System.Drawing.Imaging.ImageCodecInfo.GetImageEncoders();
            for (int j = 0; j < encoders.Length; j++)
            {
                if (encoders[j].MimeType == mimeType)
                {
                    return encoders[j];
                }
            }
            return null;
        }

        /// <summary>
        /// Writes a thumbnail of a file stored under the portal folder. It is scaled to fit inside
        /// ThumbWidth by ThumbHeight, keeps its aspect ratio and is never enlarged. The thumbnail
        /// sits next to the source and is named from the box size, the letter P, the module ID,
        /// thumbPrefix and the source name. quality applies only to JPEG output, and
        /// webpImageQuality only to WebP made from a resized bitmap. Every exception ends in the
        /// empty catch at the bottom.
        /// </summary>
        public static void ProportionalyResizeImage(string portalHomeMap, string portalHomeDir, string URLfilename, int ThumbWidth, int ThumbHeight, string strFolder, int ModuleID, int quality, string thumbPrefix, bool createWebp = false, int webpImageQuality = 95)
        {
            // strFolder uses forward slashes and is turned into a Windows path under
            // portalHomeMap. Example: portalHomeMap D:\Site\Portals\0\ and strFolder News/Images
            // give D:\Site\Portals\0\News\Images. An empty or null strFolder uses portalHomeMap
            // itself.
            string newDirectory = string.IsNullOrEmpty(strFolder) ? portalHomeMap : portalHomeMap + (strFolder.Replace(@"/", @"\"));
            // A trailing backslash is required because every file name below is appended straight
            // onto newDirectory.
            if (!newDirectory.EndsWith(@"\"))
            {
                newDirectory = newDirectory + @"\";
            }
            try
            {
                // Decoding here also checks that the file is a readable image; a missing or
                // undecodable file goes straight to the empty catch and nothing is written. The
                // Bitmap keeps the source file open until it is disposed.
                using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(newDirectory + URLfilename))
                {
                    // Resizing happens only when the source exceeds the box in at least one
                    // dimension. A source that fits is used at its own size and is never scaled
                    // up.
                    if (bitmap.Width > ThumbWidth || bitmap.Height > ThumbHeight)
                    {
                        double widthRatio = (double)bitmap.Width / (double)ThumbWidth;
                        double heightRatio = (double)bitmap.Height / (double)ThumbHeight;
                        // The larger ratio sets the scale so that both sides fit. Example:
                        // 1600x900 into 400x300 gives ratios 4 and 3, so ratio 4 and a 400x225
                        // result. The side with the smaller ratio ends up shorter than its limit.
                        double ratio = Math.Max(widthRatio, heightRatio);
                        // The casts to int truncate, so a side can come out up to one pixel below
                        // its exact scaled value.
                        int newWidth = (int)(bitmap.Width / ratio);
                        int newHeight = (int)(bitmap.Height / ratio);
                        using (System.Drawing.Bitmap newBitmap = new System.Drawing.Bitmap(newWidth, newHeight))
                        {
                            // The pixels are drawn from this second decode of the same file; the
                            // bitmap above supplies only the source dimensions.
                            using (System.Drawing.Image image = System.Drawing.Image.FromFile(newDirectory + URLfilename))
                            {
                                System.Drawing.Imaging.ImageAttributes imageAttr = new System.Drawing.Imaging.ImageAttributes();
                                imageAttr.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);

                                System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(newBitmap);

                                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                                g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                                // The high-quality smoothing, compositing, bicubic interpolation
                                // and pixel offset settings apply to the DrawImage call below,
                                // which does the actual downscale.
                                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                                g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                                System.Drawing.Rectangle dstRect = new System.Drawing.Rectangle(0, 0, newWidth, newHeight);

                                // Draws the whole source into the smaller destination rectangle,
                                // which shrinks it in one pass.
                                g.DrawImage(image, dstRect, 0, 0, image.Width,
                                             image.Height, System.Drawing.GraphicsUnit.Pixel);

                                if (createWebp)
                                {
                                    // URLfilename is replaced by its base name plus .webp, so the
                                    // thumbnail name ends in .webp. The extension switch in the
                                    // else branch is not used for WebP output.
                                    URLfilename = Path.GetFileNameWithoutExtension(URLfilename) + ".webp";
                                    // Thumbnail name: width and height joined with no separator,
                                    // then P, the module ID, thumbPrefix and the file name.
                                    // Example: 400, 300, module 12, prefix t_ and photo.webp give
                                    // 400300P12t_photo.webp in the source folder.
                                    string thumbPath = newDirectory + ThumbWidth.ToString() + ThumbHeight.ToString() + "P" + ModuleID.ToString() + thumbPrefix + URLfilename;
                                    CreateWebPFromPng(newBitmap, thumbPath, webpImageQuality);
                                }
                                else
                                {
                                    // The encoder follows the source extension, lowercased so that
                                    // .JPG and .jpg match the same case.
                                    switch (Path.GetExtension(URLfilename).ToLower()) {
                                        case ".jpg":
                                            //Now save it:
                                            System.Drawing.Imaging.ImageCodecInfo info = GetEncoder(@"image/jpeg");
                                            System.Drawing.Imaging.EncoderParameters parameters = new System.Drawing.Imaging.EncoderParameters(1);
                                            parameters.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                                            //Now save with the given quality.
                                            newBitmap.Save(newDirectory + ThumbWidth.ToString() + ThumbHeight.ToString() + "P" + ModuleID.ToString() + thumbPrefix + URLfilename, info, parameters);
                                            break;
                                        case ".jpeg":
                                            //Now save it:
                                            System.Drawing.Imaging.ImageCodecInfo info1 = GetEncoder(@"image/jpeg");
                                            System.Drawing.Imaging.EncoderParameters parameters1 = new System.Drawing.Imaging.EncoderParameters(1);
                                            parameters1.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                                            //Now save with the given quality.
                                            newBitmap.Save(newDirectory + ThumbWidth.ToString() + ThumbHeight.ToString() + "P" + ModuleID.ToString() + thumbPrefix + URLfilename, info1, parameters1);
                                            break;
                                        case ".gif":
                                            newBitmap.Save(newDirectory + ThumbWidth.ToString() + ThumbHeight.ToString() + "P" + ModuleID.ToString() + thumbPrefix + URLfilename, System.Drawing.Imaging.ImageFormat.Gif);
                                            break;
                                        case ".bmp":
                                            newBitmap.Save(newDirectory + ThumbWidth.ToString() + ThumbHeight.ToString() + "P" + ModuleID.ToString() + thumbPrefix + URLfilename, System.Drawing.Imaging.ImageFormat.Bmp);
                                            break;
                                        case ".png":
                                            newBitmap.Save(newDirectory + ThumbWidth.ToString() + ThumbHeight.ToString() + "P" + ModuleID.ToString() + thumbPrefix + URLfilename, System.Drawing.Imaging.ImageFormat.Png);
                                            break;
                                        // Any other extension, such as .tif, is written as JPEG
                                        // data, and the file name keeps the original extension.
                                        default:
                                            //Now save it:
                                            System.Drawing.Imaging.ImageCodecInfo info2 = GetEncoder(@"image/jpeg");
                                            System.Drawing.Imaging.EncoderParameters parameters2 = new System.Drawing.Imaging.EncoderParameters(1);
                                            parameters2.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                                            //Now save with the given quality.
                                            newBitmap.Save(newDirectory + ThumbWidth.ToString() + ThumbHeight.ToString() + "P" + ModuleID.ToString() + thumbPrefix + URLfilename, info2, parameters2);
                                            break;
                                    }
                                }
                                // The attributes and graphics objects are disposed by hand here.
                                // The two bitmaps are released by their using blocks.
                                imageAttr.Dispose();
                                g.Dispose();
                            }
                        }
                    }
                    else
                    {
                        if (!File.Exists(newDirectory + ThumbWidth.ToString() + ThumbHeight.ToString() + "P" + ModuleID.ToString() + thumbPrefix + URLfilename))
                        {
                            File.Delete(newDirectory + ThumbWidth.ToString() + ThumbHeight.ToString() + "P" + ModuleID.ToString() + thumbPrefix + URLfilename);
                        }
                        if (createWebp)
                        {
                            // Disposing here releases the bitmap's hold on the source file before
                            // CreateWebPImage reopens it. The enclosing using calls Dispose again,
                            // which a Bitmap allows.
                            bitmap.Dispose();
                            // Converts the original file at CreateWebPImage's fixed quality of 95,
                            // so webpImageQuality does not apply on this path. The name follows
                            // the same pattern as the resize path, with a .webp extension.
                            CreateWebPImage(newDirectory + URLfilename, newDirectory + ThumbWidth.ToString() + ThumbHeight.ToString() + "P" + ModuleID.ToString() + thumbPrefix + Path.GetFileNameWithoutExtension(URLfilename) + ".webp");
                        }
                        else
                        {
                            // overwrite is true, so an earlier thumbnail at the same name is
                            // replaced. The source's bytes and format are kept unchanged.
                            File.Copy(newDirectory + URLfilename, newDirectory + ThumbWidth.ToString() + ThumbHeight.ToString() + "P" + ModuleID.ToString() + thumbPrefix + URLfilename, true);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Produces a thumbnail of exactly ThumbWidth by ThumbHeight. The source is scaled until it
        /// covers the box while keeping its aspect ratio, and the excess is cut off. With
        /// CropResizeMode.Center the crop is centred; with any other mode it starts at the top-left
        /// corner. The file is named from the box size, thumbPrefix, the module ID, thumbPrefix
        /// again and the source name, in the folder built from strFolder. A source smaller than the
        /// box in both dimensions is copied or converted unchanged. All exceptions are swallowed.
        /// </summary>
        public static void SmartResizeAndCrop(string portalHomeMap, string portalHomeDir, string URLfilename, int ThumbWidth, int ThumbHeight, string strFolder, int ModuleID, int quality, string thumbPrefix, CropResizeMode CropResizeMode, bool createWebp = false, int webpImageQuality = 95)
        {
            // Same folder rule as ProportionalyResizeImage: slashes in strFolder become
            // backslashes under portalHomeMap, and a trailing backslash is added below.
            string newDirectory = string.IsNullOrEmpty(strFolder) ? portalHomeMap : portalHomeMap + (strFolder.Replace(@"/", @"\"));
            if (!newDirectory.EndsWith(@"\"))
            {
                newDirectory = newDirectory + @"\";
            }
            try
            {
                using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(newDirectory + URLfilename))
                {
                    // The two width-to-height ratios decide which side is matched to the box.
                    // decimal still rounds at about 28 significant digits, and the one-pixel snap
                    // further down absorbs that rounding.
                    decimal sourceRatio = (decimal)bitmap.Width / (decimal)bitmap.Height;
                    // A ThumbHeight of zero throws DivideByZeroException in this decimal division,
                    // and the method ends in the empty catch.
                    decimal targetRatio = (decimal)ThumbWidth / (decimal)ThumbHeight;

                    // This uses >=, where ProportionalyResizeImage uses >, so a source that equals
                    // the box in one dimension still goes through resize and crop instead of being
                    // copied.
                    if (bitmap.Width >= ThumbWidth || bitmap.Height >= ThumbHeight)
                    {
                        int destWidth;
                        int destHeight;
                        // A source that is relatively narrower than the box is scaled by width, so
                        // its height overshoots and is cropped. Otherwise it is scaled by height
                        // and its width overshoots. Example: 1200x800 into 300x300 has ratios 1.5
                        // and 1, so the height branch runs.
                        if (sourceRatio < targetRatio)
                        {
                            decimal resizeRatio = (decimal)bitmap.Width / (decimal)ThumbWidth;
                            destWidth = (int)((decimal)bitmap.Width / resizeRatio);
                            destHeight = (int)((decimal)bitmap.Height / resizeRatio);
                        }
                        else
                        {
                            // Continuing the example: 800/300 rounds to
                            // 2.6666666666666666666666666667, so 800 divided by it is 299.999...,
                            // which truncates to 299, and 1200 divided by it truncates to 449.
                            decimal resizeRatio = (decimal)bitmap.Height / (decimal)ThumbHeight;
                            destWidth = (int)((decimal)bitmap.Width / resizeRatio);
                            destHeight = (int)((decimal)bitmap.Height / resizeRatio);
                        }

                        // Truncation can leave a side exactly one pixel short, as with 299 in the
                        // example. Snapping it back to the target keeps the crop box fully inside
                        // the scaled image. A shortfall of two or more pixels is left as it is.
                        if (destWidth + 1 == ThumbWidth)
                        {
                            destWidth = ThumbWidth;
                        }
                        if (destHeight + 1 == ThumbHeight)
                        {
                            destHeight = ThumbHeight;
                        }

                        System.Drawing.Image image;
                        System.Drawing.Bitmap resizedbBitmap;
                        System.Drawing.Imaging.ImageAttributes imageAttr;
                        System.Drawing.Graphics g;
                        // If either side is still below the target after the snap, scaling is
                        // skipped: the source is drawn at its own size and the crop is taken from
                        // that.
                        if (destWidth < ThumbWidth || destHeight < ThumbHeight)
                        {
                            image = System.Drawing.Image.FromFile(newDirectory + URLfilename);
                            // The canvas matches the source dimensions, so the draw below copies
                            // the source without scaling.
                            resizedbBitmap = new System.Drawing.Bitmap(bitmap.Width, bitmap.Height);

                            imageAttr = new System.Drawing.Imaging.ImageAttributes();
                            imageAttr.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);

                            g = System.Drawing.Graphics.FromImage(resizedbBitmap);
                            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                            g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
                            g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                            System.Drawing.Rectangle destRect = new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height);

                            g.DrawImage(image, destRect, 0, 0, image.Width,
                                         image.Height, System.Drawing.GraphicsUnit.Pixel);

                            if (CropResizeMode == CropResizeMode.Center)
                            {
                                // Centre offsets are half the surplus on each side, using integer
                                // division. Example: a 500x400 source and a 300x300 box start at
                                // (100, 50). An offset outside the Int16 range makes
                                // Convert.ToInt16 throw OverflowException, which the empty catch
                                // swallows.
                                resizedbBitmap = CropImage(resizedbBitmap,
                            new System.Drawing.Point(Convert.ToInt16((bitmap.Width - ThumbWidth) / 2), Convert.ToInt16((bitmap.Height - ThumbHeight) / 2)),
                            new System.Drawing.Point(ThumbWidth, ThumbHeight));
                            }
                            else
                            {
                                // Any mode other than Center crops from the top-left corner,
                                // keeping the left and top edges of the image.
                                resizedbBitmap = CropImage(resizedbBitmap,
                            new System.Drawing.Point(0, 0),
                            new System.Drawing.Point(ThumbWidth, ThumbHeight));
                            }
                        }
                        else
                        {
                            image = System.Drawing.Image.FromFile(newDirectory + URLfilename);
                            // The canvas has the scaled size: one side equals the target and the
                            // other is at least as long, so the crop below fits.
                            resizedbBitmap = new System.Drawing.Bitmap(destWidth, destHeight);
                            imageAttr = new System.Drawing.Imaging.ImageAttributes();
                            imageAttr.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);

                            g = System.Drawing.Graphics.FromImage(resizedbBitmap);
                            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                            g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
                            g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                            System.Drawing.Rectangle destRect = new System.Drawing.Rectangle(0, 0, destWidth, destHeight);

                            // Scales the whole source into destWidth by destHeight; for the
                            // 1200x800 example that is 449x300.
                            g.DrawImage(image, destRect, 0, 0, image.Width,
                                         image.Height, System.Drawing.GraphicsUnit.Pixel);

                            if (CropResizeMode == CropResizeMode.Center)
                            {
                                // The offsets use the scaled bitmap's size. Example: 449x300 cut
                                // to 300x300 starts at ((449-300)/2, 0), which is (74, 0).
                                resizedbBitmap = CropImage(resizedbBitmap,
                                                                        new System.Drawing.Point(Convert.ToInt16((resizedbBitmap.Width - ThumbWidth) / 2), Convert.ToInt16((resizedbBitmap.Height - ThumbHeight) / 2)),
                                                                        new System.Drawing.Point(ThumbWidth, ThumbHeight));
                            }
                            else
                            {
                                // Top-left crop of the scaled bitmap; the right and bottom surplus
                                // is dropped.
                                resizedbBitmap = CropImage(resizedbBitmap,
                                                                        new System.Drawing.Point(0, 0),
                                                                        new System.Drawing.Point(ThumbWidth, ThumbHeight));
                            }
                        }
                        //Now save it:
                        if (createWebp)
                        {
                            // As in the proportional method, the .webp name replaces the source
                            // extension only in the output file name.
                            URLfilename = Path.GetFileNameWithoutExtension(URLfilename) + ".webp";
                            // The name puts thumbPrefix on both sides of the module ID. Example:
                            // 300, 300, prefix c, module 12 and photo.webp give
                            // 300300c12cphoto.webp.
                            string thumbPath = newDirectory + ThumbWidth.ToString() + ThumbHeight.ToString() + thumbPrefix  + ModuleID.ToString() + thumbPrefix + URLfilename;
                            CreateWebPFromPng(resizedbBitmap, thumbPath, webpImageQuality);
                        }
                        else
                        {
                            // Same extension-based encoder choice as in ProportionalyResizeImage;
                            // only the file name pattern differs.
                            switch (Path.GetExtension(URLfilename).ToLower())
                            {
                                case ".jpg":
                                    //Now save it:
                                    System.Drawing.Imaging.ImageCodecInfo info = GetEncoder(@"image/jpeg");
                                    System.Drawing.Imaging.EncoderParameters parameters = new System.Drawing.Imaging.EncoderParameters(1);
                                    parameters.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                                    //Now save with the given quality.
                                    resizedbBitmap.Save(newDirectory + ThumbWidth.ToString() + ThumbHeight.ToString() + thumbPrefix + ModuleID.ToString() + thumbPrefix + URLfilename, info, parameters);
                                    break;
                                case ".jpeg":
                                    //Now save it:
                                    System.Drawing.Imaging.ImageCodecInfo info1 = GetEncoder(@"image/jpeg");
                                    System.Drawing.Imaging.EncoderParameters parameters1 = new System.Drawing.Imaging.EncoderParameters(1);
                                    parameters1.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                                    //Now save with the given quality.
                                    resizedbBitmap.Save(newDirectory + ThumbWidth.ToString() + ThumbHeight.ToString() + thumbPrefix + ModuleID.ToString() + thumbPrefix + URLfilename, info1, parameters1);
                                    break;
                                case ".gif":
                                    resizedbBitmap.Save(newDirectory + ThumbWidth.ToString() + ThumbHeight.ToString() + thumbPrefix + ModuleID.ToString() + thumbPrefix + URLfilename, System.Drawing.Imaging.ImageFormat.Gif);
                                    break;
                                case ".bmp":
                                    resizedbBitmap.Save(newDirectory + ThumbWidth.ToString() + ThumbHeight.ToString() + thumbPrefix + ModuleID.ToString() + thumbPrefix + URLfilename, System.Drawing.Imaging.ImageFormat.Bmp);
                                    break;
                                case ".png":
                                    resizedbBitmap.Save(newDirectory + ThumbWidth.ToString() + ThumbHeight.ToString() + thumbPrefix + ModuleID.ToString() + thumbPrefix + URLfilename, System.Drawing.Imaging.ImageFormat.Png);
                                    break;
                                default:
                                    //Now save it:
                                    System.Drawing.Imaging.ImageCodecInfo info2 = GetEncoder(@"image/jpeg");
                                    System.Drawing.Imaging.EncoderParameters parameters2 = new System.Drawing.Imaging.EncoderParameters(1);
                                    parameters2.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                                    //Now save with the given quality.
                                    resizedbBitmap.Save(newDirectory + ThumbWidth.ToString() + ThumbHeight.ToString() + thumbPrefix + ModuleID.ToString() + thumbPrefix + URLfilename, info2, parameters2);
                                    break;
                            }
                        }
                            // resizedbBitmap now refers to the cropped result, so that is the
                            // bitmap disposed here, together with the decoded source, the
                            // attributes and the graphics object.
                            imageAttr.Dispose();
                            resizedbBitmap.Dispose();
                            image.Dispose();
                            g.Dispose();
                    }
                    else
                    {
                        if (createWebp)
                        {

                            // Reached only when both sides are strictly smaller than the box. The
                            // bitmap is disposed before CreateWebPImage reopens the source file.
                            bitmap.Dispose();
                            // WebP from the untouched original at CreateWebPImage's fixed quality
                            // of 95, using the same double-prefix name with a .webp extension.
                            CreateWebPImage(newDirectory + URLfilename, newDirectory + ThumbWidth.ToString() + ThumbHeight.ToString() + thumbPrefix + ModuleID.ToString() + thumbPrefix + Path.GetFileNameWithoutExtension(URLfilename) + ".webp");
                        }
                        else
                        {
                            // Copies the original with overwrite under the cover-and-crop name, so
                            // the thumbnail is smaller than the box in both dimensions.
                            File.Copy(newDirectory + URLfilename, newDirectory + ThumbWidth.ToString() + ThumbHeight.ToString() + thumbPrefix + ModuleID.ToString() + thumbPrefix + URLfilename, true);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Proportional fit with the same scaling rules as ProportionalyResizeImage, but the output
        /// goes into an Images subfolder of the resolved folder. Its file names encode size, mode
        /// letter and quality, so different settings produce separate files instead of replacing
        /// each other. Images within the box are copied or converted at original size. All
        /// exceptions are swallowed.
        /// </summary>
        public static void ProportionalyResizeImageForArticle(string portalHomeMap, string portalHomeDir, string URLfilename, int ThumbWidth, int ThumbHeight,
            string strFolder, int ModuleID, int quality, bool createWebp, int webpImageQuality, CropResizeMode CropResizeMode)
        {
            // The "Modules/LanraVexNews/" part of strFolder is removed before joining, so the path
            // is resolved directly under portalHomeMap.
            string newDirectory = string.IsNullOrEmpty(strFolder) ? portalHomeMap : portalHomeMap + (strFolder.Replace(@"Modules/LanraVexNews/", "").Replace(@"/", @"\"));
            if (!newDirectory.EndsWith(@"\"))
            {
                newDirectory = newDirectory + @"\";
            }
            try
            {
                // The Images folder is created on demand. Directory.CreateDirectory also creates
                // any missing parent folders.
                if (!Directory.Exists(newDirectory + @"Images\"))
                {
                    Directory.CreateDirectory(newDirectory + @"Images\");
                }
                string fileNameNoExtension = Path.GetFileNameWithoutExtension(URLfilename);
                // The extension keeps its dot and original case and is appended to thumbPath for
                // normal output. The switch below compares a lowercased copy.
                string extension = Path.GetExtension(URLfilename);
                using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(newDirectory + URLfilename))
                {
                    // Name pattern: base name, width, height, first letter of the CropResizeMode
                    // value's name, and quality, joined by underscores. The quality is
                    // webpImageQuality when createWebp is set. Example: photo.jpg, 400x300, mode
                    // Center, quality 80 gives Images\photo_400_300_C_80, and .jpg is appended
                    // when saving.
                    string thumbPath = newDirectory + @"Images\" + fileNameNoExtension + "_" + ThumbWidth + "_" + ThumbHeight + "_" + CropResizeMode.ToString()[0] + "_" + (createWebp ? webpImageQuality : quality);
                    // Only a source larger than the box in at least one dimension is scaled; the
                    // mode letter affects only the name, not the result.
                    if (bitmap.Width > ThumbWidth || bitmap.Height > ThumbHeight)
                    {
                        double widthRatio = (double)bitmap.Width / (double)ThumbWidth;
                        double heightRatio = (double)bitmap.Height / (double)ThumbHeight;
                        // Example: 800x1200 into 400x300 gives ratios 2 and 4, so ratio 4 and a
                        // 200x300 result that touches the box only in height.
                        double ratio   = Math.Max(widthRatio, heightRatio);
                        int newWidth = (int)(bitmap.Width / ratio);
                        int newHeight = (int)(bitmap.Height / ratio);
                        using (System.Drawing.Bitmap newBitmap = new System.Drawing.Bitmap(newWidth, newHeight))
                        {
                            // The pixels are drawn from this second decode; the bitmap above
                            // supplies only the dimensions and stays open meanwhile.
                            using (System.Drawing.Image image = System.Drawing.Image.FromFile(newDirectory + URLfilename))
                            {
                                System.Drawing.Imaging.ImageAttributes imageAttr = new System.Drawing.Imaging.ImageAttributes();
                                imageAttr.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);

                                System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(newBitmap);
                                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                                g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                                // Bicubic interpolation with high-quality offsets is used for the
                                // downscale.
                                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                                g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                                System.Drawing.Rectangle dstRect = new System.Drawing.Rectangle(0, 0, newWidth, newHeight);

                                g.DrawImage(image, dstRect, 0, 0, image.Width,
                                             image.Height, System.Drawing.GraphicsUnit.Pixel);

                                if (createWebp)
                                {
                                    // The WebP name is thumbPath plus .webp, so the settings part
                                    // of the name is the same for both output kinds.
                                    string webpPath = thumbPath + ".webp";
                                    CreateWebPFromPng(newBitmap, webpPath, webpImageQuality);
                                }
                                else
                                {
                                    //Now save it:
                                    switch (Path.GetExtension(URLfilename).ToLower())
                                    {
                                        // The .jpg, .jpeg and default cases use the JPEG codec
                                        // with quality; gif, bmp and png use plain format
                                        // encoders. In every case the name is thumbPath plus the
                                        // original extension.
                                        case ".jpg":
                                            //Now save it:
                                            System.Drawing.Imaging.ImageCodecInfo info = GetEncoder(@"image/jpeg");
                                            System.Drawing.Imaging.EncoderParameters parameters = new System.Drawing.Imaging.EncoderParameters(1);
                                            parameters.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                                            //Now save with the given quality.
                                            newBitmap.Save(thumbPath + extension, info, parameters);
                                            break;
                                        case ".jpeg":
                                            //Now save it:
                                            System.Drawing.Imaging.ImageCodecInfo info1 = GetEncoder(@"image/jpeg");
                                            System.Drawing.Imaging.EncoderParameters parameters1 = new System.Drawing.Imaging.EncoderParameters(1);
                                            parameters1.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                                            //Now save with the given quality.
                                            newBitmap.Save(thumbPath + extension, info1, parameters1);
                                            break;
                                        case ".gif":
                                            newBitmap.Save(thumbPath + extension, System.Drawing.Imaging.ImageFormat.Gif);
                                            break;
                                        case ".bmp":
                                            newBitmap.Save(thumbPath + extension, System.Drawing.Imaging.ImageFormat.Bmp);
                                            break;
                                        case ".png":
                                            newBitmap.Save(thumbPath + extension, System.Drawing.Imaging.ImageFormat.Png);
                                            break;
                                        // An unlisted extension gets JPEG bytes under its own
                                        // extension.
                                        default:
                                            //Now save it:
                                            System.Drawing.Imaging.ImageCodecInfo info2 = GetEncoder(@"image/jpeg");
                                            System.Drawing.Imaging.EncoderParameters parameters2 = new System.Drawing.Imaging.EncoderParameters(1);
                                            parameters2.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                                            //Now save with the given quality.
                                            newBitmap.Save(thumbPath + extension, info2, parameters2);
                                            break;
                                    }
                                    
                                }

                                // Only the attributes and graphics are disposed here; the using
                                // blocks release the two bitmaps.
                                imageAttr.Dispose();
                                g.Dispose();
                            }
                        }
                    }
                    else
                    {
                        if (!File.Exists(thumbPath + extension))
                        {
                            File.Delete(thumbPath + extension);
                        }
                        if (createWebp)
                        {
                            // Disposing the bitmap lets CreateWebPImage reopen the source; quality
                            // there is fixed at 95 even though the name carries webpImageQuality.
                            bitmap.Dispose();
                            CreateWebPImage(newDirectory + URLfilename, thumbPath + ".webp");
                        }
                        else
                        {
                            // Copies the original with overwrite, so the name carries the quality
                            // while the file keeps its original encoding.
                            File.Copy(newDirectory + URLfilename, thumbPath + extension,  true);
                        }
                        
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Cover-and-crop with the same geometry as SmartResizeAndCrop, combined with the folder
        /// and naming rules of ProportionalyResizeImageForArticle, so the mode letter in the name
        /// matches the crop applied. Sources smaller than the box in both dimensions are copied or
        /// converted unchanged. All exceptions are swallowed.
        /// </summary>
        public static void SmartResizeAndCropForArticle(string portalHomeMap, string portalHomeDir, string URLfilename, int ThumbWidth, int ThumbHeight,
            string strFolder, int ModuleID, int quality, CropResizeMode CropResizeMode, bool createWebp = false, int webpImageQuality = 95)
        {
            // Drops the Modules/LanraVexNews/ part of strFolder and converts slashes, resolving
            // the folder directly under portalHomeMap.
            string newDirectory = string.IsNullOrEmpty(strFolder) ? portalHomeMap : portalHomeMap + (strFolder.Replace(@"Modules/LanraVexNews/", "").Replace(@"/", @"\"));
            if (!newDirectory.EndsWith(@"\"))
            {
                newDirectory = newDirectory + @"\";
            }
            try
            {
                // Images is created before the source is decoded, so it exists even when decoding
                // later fails.
                if (!Directory.Exists(newDirectory + @"Images\"))
                {
                    Directory.CreateDirectory(newDirectory + @"Images\");
                }
                string fileNameNoExtension = Path.GetFileNameWithoutExtension(URLfilename);
                string extension = Path.GetExtension(URLfilename);
                using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(newDirectory + URLfilename))
                {
                    // Same settings-based name as the proportional article method, for example
                    // Images\photo_300_300_C_90 for a 300x300 centred crop at quality 90.
                    string thumbPath = newDirectory + @"Images\" + fileNameNoExtension + "_" + ThumbWidth + "_" + ThumbHeight + "_" + CropResizeMode.ToString()[0] + "_" + (createWebp ? webpImageQuality : quality);
                    decimal sourceRatio = (decimal)bitmap.Width / (decimal)bitmap.Height;
                    decimal targetRatio = (decimal)ThumbWidth / (decimal)ThumbHeight;
                    // >= here, so a source equal to the box in one dimension is still resized and
                    // cropped.
                    if (bitmap.Width >= ThumbWidth || bitmap.Height >= ThumbHeight)
                    {
                        int destWidth;
                        int destHeight;
                        // Width branch example: 600x900 into 400x300 has ratios 0.667 and 1.333,
                        // so resizeRatio is 600/400 = 1.5, giving 400x600 exactly.
                        if (sourceRatio < targetRatio)
                        {
                            decimal resizeRatio = (decimal)bitmap.Width / (decimal)ThumbWidth;
                            destWidth = (int)((decimal)bitmap.Width / resizeRatio);
                            destHeight = (int)((decimal)bitmap.Height / resizeRatio);
                        }
                        else
                        {
                            // Height branch: the height is matched to the box and the width
                            // overshoots by the aspect difference.
                            decimal resizeRatio = (decimal)bitmap.Height / (decimal)ThumbHeight;
                            destWidth = (int)((decimal)bitmap.Width / resizeRatio);
                            destHeight = (int)((decimal)bitmap.Height / resizeRatio);
                        }

                        // Brings a side that is one pixel short after truncation back to the
                        // target.
                        if (destWidth + 1 == ThumbWidth)
                        {
                            destWidth = ThumbWidth;
                        }
                        if (destHeight + 1 == ThumbHeight)
                        {
                            destHeight = ThumbHeight;
                        }

                        System.Drawing.Image image;
                        System.Drawing.Bitmap resizedbBitmap;
                        System.Drawing.Imaging.ImageAttributes imageAttr;
                        System.Drawing.Graphics g;
                        // Fallback when the scaled size still falls short of the box: the draw is
                        // at original size and the crop comes from that.
                        if (destWidth < ThumbWidth || destHeight < ThumbHeight)
                        {
                            image = System.Drawing.Image.FromFile(newDirectory + URLfilename);
                            resizedbBitmap = new System.Drawing.Bitmap(bitmap.Width, bitmap.Height);

                            imageAttr = new System.Drawing.Imaging.ImageAttributes();
                            imageAttr.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);

                            g = System.Drawing.Graphics.FromImage(resizedbBitmap);
                            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                            g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
                            g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                            System.Drawing.Rectangle destRect = new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height);

                            g.DrawImage(image, destRect, 0, 0, image.Width,
                                         image.Height, System.Drawing.GraphicsUnit.Pixel);

                            if (CropResizeMode == CropResizeMode.Center)
                            {
                                // Centre offsets from the original dimensions, halved with integer
                                // division and converted with Convert.ToInt16, which throws above
                                // 32767.
                                resizedbBitmap = CropImage(resizedbBitmap,
                                new System.Drawing.Point(Convert.ToInt16((bitmap.Width - ThumbWidth) / 2), Convert.ToInt16((bitmap.Height - ThumbHeight) / 2)),
                                new System.Drawing.Point(ThumbWidth, ThumbHeight));
                            }
                            else
                            {
                                resizedbBitmap = CropImage(resizedbBitmap,
                                new System.Drawing.Point(0, 0),
                                new System.Drawing.Point(ThumbWidth, ThumbHeight));
                            }
                        }
                        else
                        {
                            image = System.Drawing.Image.FromFile(newDirectory + URLfilename);
                            // Canvas of the scaled size, at least as large as the box in both
                            // dimensions at this point.
                            resizedbBitmap = new System.Drawing.Bitmap(destWidth, destHeight);
                            imageAttr = new System.Drawing.Imaging.ImageAttributes();
                            imageAttr.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);

                            g = System.Drawing.Graphics.FromImage(resizedbBitmap);
                            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                            g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
                            g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                            System.Drawing.Rectangle destRect = new System.Drawing.Rectangle(0, 0, destWidth, destHeight);

                            g.DrawImage(image, destRect, 0, 0, image.Width,
                                         image.Height, System.Drawing.GraphicsUnit.Pixel);

                            if (CropResizeMode == CropResizeMode.Center)
                            {
                                // For the 400x600 example the centred offset is (0, 150), keeping
                                // rows 150 to 449 of the scaled image.
                                resizedbBitmap = CropImage(resizedbBitmap,
                                    new System.Drawing.Point(Convert.ToInt16((resizedbBitmap.Width - ThumbWidth) / 2), Convert.ToInt16((resizedbBitmap.Height - ThumbHeight) / 2)),
                                    new System.Drawing.Point(ThumbWidth, ThumbHeight));
                            }
                            else
                            {
                                // Top-left crop keeps rows 0 to 299 of the 400x600 example.
                                resizedbBitmap = CropImage(resizedbBitmap,
                                                                        new System.Drawing.Point(0, 0),
                                                                        new System.Drawing.Point(ThumbWidth, ThumbHeight));
                            }
                        }
                        // WebP output goes to thumbPath plus .webp at webpImageQuality through the
                        // PNG stream conversion.
                        if (createWebp)
                        {
                            string webpPath = thumbPath + ".webp";
                            CreateWebPFromPng(resizedbBitmap, webpPath, webpImageQuality);
                        }
                        else
                        {
                            //Now save it:
                            switch (Path.GetExtension(URLfilename).ToLower())
                            {
                                // Same extension switch as the other methods, saving to thumbPath
                                // plus the original extension.
                                case ".jpg":
                                    //Now save it:
                                    System.Drawing.Imaging.ImageCodecInfo info = GetEncoder(@"image/jpeg");
                                    System.Drawing.Imaging.EncoderParameters parameters = new System.Drawing.Imaging.EncoderParameters(1);
                                    parameters.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                                    //Now save with the given quality.
                                    resizedbBitmap.Save(thumbPath + extension, info, parameters);
                                    break;
                                case ".jpeg":
                                    //Now save it:
                                    System.Drawing.Imaging.ImageCodecInfo info1 = GetEncoder(@"image/jpeg");
                                    System.Drawing.Imaging.EncoderParameters parameters1 = new System.Drawing.Imaging.EncoderParameters(1);
                                    parameters1.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                                    //Now save with the given quality.
                                    resizedbBitmap.Save(thumbPath + extension, info1, parameters1);
                                    break;
                                case ".gif":
                                    resizedbBitmap.Save(thumbPath + extension, System.Drawing.Imaging.ImageFormat.Gif);
                                    break;
                                case ".bmp":
                                    resizedbBitmap.Save(thumbPath + extension, System.Drawing.Imaging.ImageFormat.Bmp);
                                    break;
                                case ".png":
                                    resizedbBitmap.Save(thumbPath + extension, System.Drawing.Imaging.ImageFormat.Png);
                                    break;
                                default:
                                    //Now save it:
                                    System.Drawing.Imaging.ImageCodecInfo info2 = GetEncoder(@"image/jpeg");
                                    System.Drawing.Imaging.EncoderParameters parameters2 = new System.Drawing.Imaging.EncoderParameters(1);
                                    parameters2.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                                    //Now save with the given quality.
                                    resizedbBitmap.Save(thumbPath + extension, info2, parameters2);
                                    break;
                            }
                        }

                        // Releases the cropped bitmap, the decoded source, the attributes and the
                        // graphics object. The original bitmap is released by its using block.
                        imageAttr.Dispose();
                        resizedbBitmap.Dispose();
                        image.Dispose();
                        g.Dispose();
                    }
                    else
                    {
                        if (createWebp)
                        {
                            // Both sides are strictly smaller than the box here. The bitmap is
                            // disposed so CreateWebPImage can reopen the same file at quality 95.
                            bitmap.Dispose();
                            CreateWebPImage(newDirectory + URLfilename, thumbPath + ".webp");
                        }
                        else
                        {
                            // Copies the smaller original with overwrite under the settings-based
                            // name.
                            File.Copy(newDirectory + URLfilename, thumbPath + extension, true);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Proportional fit with two output layouts chosen by ModuleID. With ModuleID 0, filename
        /// is relative to the portal's Modules folder and the result goes to
        /// Modules\Testimonials\{ArticleID}\ under the same name. Otherwise filename is a full path
        /// and the result goes to Modules\{ArticleID}\{ModuleID}\, named by size, thumbprefix, an
        /// underscore and the file name. AddWhiteSpace pads the result to the full box in white.
        /// Failures are logged, not thrown.
        /// </summary>
        public static void ProportionalyResizeImageWithParams(string portalHomeMap, string portalHomeDir, string filename, int ThumbWidth, int ThumbHeight, int ArticleID, int ModuleID, int quality, string thumbprefix, bool AddWhiteSpace, bool createWebp = false, int webpImageQuality = 95)
        {
            // Every path in this method is built under the portal's Modules folder; portalHomeMap
            // must end with a backslash.
            string newDirectory = portalHomeMap + @"Modules\";
            string OriginalFile = "";
            if (ModuleID == 0)
            {
                // With ModuleID 0 the source path is relative to Modules, for example
                // Modules\Testimonials\5\src.jpg for the filename Testimonials\5\src.jpg.
                OriginalFile = newDirectory + filename;
            }
            else
            {
                // For a module the caller passes a full path, which is kept as the source before
                // filename is cut down below.
                OriginalFile = filename;
                if (filename.Contains(@"\"))
                {
                    filename = filename.Substring(filename.LastIndexOf(@"\") + 1);
                }

                // The per-module output folder is created here, before decoding, so it exists even
                // when the image later fails to load.
                if (!Directory.Exists(newDirectory + ArticleID.ToString() + @"\" + ModuleID.ToString() + @"\"))
                {
                    Directory.CreateDirectory(newDirectory + ArticleID.ToString() + @"\" + ModuleID.ToString() + @"\");
                }
            }
            try
            {
                // Not wrapped in using; each branch below ends with an explicit Dispose of this
                // bitmap.
                System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(OriginalFile);
                // Strict comparison: a source exactly the box size, or smaller, goes to the copy
                // or convert branch.
                if (bitmap.Width > ThumbWidth || bitmap.Height > ThumbHeight)
                {

                    double widthRatio = (double)bitmap.Width / (double)ThumbWidth;
                    double heightRatio = (double)bitmap.Height / (double)ThumbHeight;
                    // Example: 1600x900 into 400x300 gives ratios 4 and 3, so ratio 4 and a
                    // 400x225 result.
                    double ratio = Math.Max(widthRatio, heightRatio);
                    int newWidth = (int)(bitmap.Width / ratio);
                    int newHeight = (int)(bitmap.Height / ratio);

                    System.Drawing.Image image = System.Drawing.Image.FromFile(OriginalFile);

                    // With AddWhiteSpace the canvas is the whole box, so the file is always
                    // ThumbWidth by ThumbHeight; otherwise the canvas is just the scaled size.
                    System.Drawing.Bitmap newBitmap = AddWhiteSpace ? new System.Drawing.Bitmap(ThumbWidth, ThumbHeight) : new System.Drawing.Bitmap(newWidth, newHeight);

                    System.Drawing.Imaging.ImageAttributes imageAttr = new System.Drawing.Imaging.ImageAttributes();
                    imageAttr.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);

                    System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(newBitmap);
                    if (AddWhiteSpace)
                    {
                        System.Drawing.Rectangle rect = new System.Drawing.Rectangle(0, 0, ThumbWidth, ThumbHeight);
                        // The fill runs before the image is drawn, so only the margins around the
                        // scaled image stay white.
                        g.FillRectangle(System.Drawing.Brushes.White, rect);
                    }
                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                    g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                    g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;


                    // Centres the scaled image in the box using integer division. Example: 400x225
                    // in a 400x300 box is drawn at (0, 37), leaving 37 white rows above and 38
                    // below.
                    System.Drawing.Rectangle dstRect = AddWhiteSpace ? new System.Drawing.Rectangle((ThumbWidth - newWidth) / 2, (ThumbHeight - newHeight) / 2, newWidth, newHeight) : new System.Drawing.Rectangle(0, 0, newWidth, newHeight);

                    g.DrawImage(image, dstRect, 0, 0, image.Width,
                                 image.Height, System.Drawing.GraphicsUnit.Pixel);

                    //Now save it:
                    if (createWebp)
                    {
                        // The source extension is replaced with .webp in the name used for both
                        // output layouts.
                        filename = Path.GetFileNameWithoutExtension(filename) + ".webp";
                        // Testimonial layout for ModuleID 0; the next check replaces it for any
                        // other module.
                        string thumbnailPath = newDirectory + "Testimonials\\" + ArticleID.ToString() + @"\" + filename;
                        if (ModuleID != 0) 
                        {
                            // Per-module layout. Example: 200x150, prefix s, article 5, module 12
                            // and photo.webp give Modules\5\12\200150s_photo.webp.
                            thumbnailPath = newDirectory + ArticleID.ToString() + @"\" + ModuleID.ToString() + @"\" + ThumbWidth.ToString() +ThumbHeight.ToString() +thumbprefix+ @"_" + filename;
                        }
                        CreateWebPFromPng(newBitmap, thumbnailPath, webpImageQuality);
                    }
                    else
                    {
                        // The encoder follows the lowercased extension. Each case repeats the
                        // ModuleID check to choose between the testimonial and per-module paths.
                        switch (Path.GetExtension(filename).ToLower())
                        {
                            case ".jpg":
                                //Now save it:
                                System.Drawing.Imaging.ImageCodecInfo info = GetEncoder(@"image/jpeg");
                                System.Drawing.Imaging.EncoderParameters parameters = new System.Drawing.Imaging.EncoderParameters(1);
                                // JPEG quality is applied through the codec found by GetEncoder.
                                parameters.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                                //Now save with the given quality.
                                if (ModuleID == 0)
                                {
                                    newBitmap.Save(newDirectory + "Testimonials\\" + ArticleID.ToString() + @"\" + filename, info, parameters);
                                }
                                else
                                {
                                    newBitmap.Save(newDirectory + ArticleID.ToString() + @"\" + ModuleID.ToString() + @"\" + ThumbWidth.ToString() +ThumbHeight.ToString() +thumbprefix + @"_" + filename, info, parameters);
                                }
                                break;
                            case ".jpeg":
                                //Now save it:
                                System.Drawing.Imaging.ImageCodecInfo info1 = GetEncoder(@"image/jpeg");
                                System.Drawing.Imaging.EncoderParameters parameters1 = new System.Drawing.Imaging.EncoderParameters(1);
                                parameters1.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                                //Now save with the given quality.
                                if (ModuleID == 0)
                                {
                                    newBitmap.Save(newDirectory + "Testimonials\\" + ArticleID.ToString() + @"\" + filename, info1, parameters1);
                                }
                                else
                                {
                                    newBitmap.Save(newDirectory + ArticleID.ToString() + @"\" + ModuleID.ToString() + @"\" + ThumbWidth.ToString() +ThumbHeight.ToString() +thumbprefix + @"_" + filename, info1, parameters1);
                                }
                                break;
                            case ".gif":
                                if (ModuleID == 0)
                                {
                                    newBitmap.Save(newDirectory + "Testimonials\\" + ArticleID.ToString() + @"\" + filename, System.Drawing.Imaging.ImageFormat.Gif);
                                }
                                else
                                {
                                    newBitmap.Save(newDirectory + ArticleID.ToString() + @"\" + ModuleID.ToString() + @"\" + ThumbWidth.ToString() +ThumbHeight.ToString() +thumbprefix + @"_" + filename, System.Drawing.Imaging.ImageFormat.Gif);
                                }
                                break;
                            case ".bmp":
                                if (ModuleID == 0)
                                {
                                    newBitmap.Save(newDirectory + "Testimonials\\" + ArticleID.ToString() + @"\" + filename, System.Drawing.Imaging.ImageFormat.Bmp);
                                }
                                else
                                {
                                    newBitmap.Save(newDirectory + ArticleID.ToString() + @"\" + ModuleID.ToString() + @"\" + ThumbWidth.ToString() +ThumbHeight.ToString() +thumbprefix + @"_" + filename, System.Drawing.Imaging.ImageFormat.Bmp);
                                }
                                break;
                            case ".png":
                                if (ModuleID == 0)
                                {
                                    newBitmap.Save(newDirectory + "Testimonials\\" + ArticleID.ToString() + @"\" + filename, System.Drawing.Imaging.ImageFormat.Png);
                                }
                                else
                                {
                                    newBitmap.Save(newDirectory + ArticleID.ToString() + @"\" + ModuleID.ToString() + @"\" + ThumbWidth.ToString() +ThumbHeight.ToString() +thumbprefix + @"_" + filename, System.Drawing.Imaging.ImageFormat.Png);
                                }
                                break;
                            default:
                                // Only the default case has its own try, so its failure is logged
                                // and the method still reaches the disposals. Failures in the
                                // other cases go to the outer catch, which logs under the same
                                // code.
                                try
                                {
                                    //Now save it:
                                    System.Drawing.Imaging.ImageCodecInfo info2 = GetEncoder(@"image/jpeg");
                                    System.Drawing.Imaging.EncoderParameters parameters2 = new System.Drawing.Imaging.EncoderParameters(1);
                                    parameters2.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                                    //Now save with the given quality.
                                    if (ModuleID == 0)
                                    {
                                        // An unlisted extension is saved as JPEG data under its
                                        // own name.
                                        newBitmap.Save(newDirectory + "Testimonials\\" + ArticleID.ToString() + @"\" + filename, info2, parameters2);
                                    }
                                    else
                                    {
                                        newBitmap.Save(newDirectory + ArticleID.ToString() + @"\" + ModuleID.ToString() + @"\" + ThumbWidth.ToString() +ThumbHeight.ToString() +thumbprefix + @"_" + filename, info2, parameters2);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    DataAccess.LogException(ex, "ERR-MOD-TES-11", (int)LanraVexNewsController.ExceptionCategory.TestimonialGetThumbnail, PortalSettings.Current);
                                }
                                break;
                        }
                    }


                    // Releases the canvas, the decoded source, the attributes and the graphics
                    // object. The original bitmap is released after the branch.
                    imageAttr.Dispose();
                    newBitmap.Dispose();
                    image.Dispose();
                    g.Dispose();
                }
                else
                {
                    // Copy and conversion failures are logged here, so the method still reaches
                    // the final Dispose.
                    try
                    {
                        if (ModuleID == 0)
                        {
                            if (createWebp)
                            {
                                // Disposed before CreateWebPImage reopens the source, which then
                                // converts at quality 95 without resizing or white padding.
                                bitmap.Dispose();
                                CreateWebPImage(OriginalFile, newDirectory + "Testimonials\\" + ArticleID.ToString() + @"\" + Path.GetFileNameWithoutExtension(filename) + ".webp");
                            }
                            else
                            {
                                // The copy overwrites, and AddWhiteSpace has no effect on this
                                // path, so a small source keeps its own size.
                                File.Copy(OriginalFile, newDirectory + "Testimonials\\" + ArticleID.ToString() + @"\" + filename, true);
                            }
                        }
                        else
                        {
                            if (createWebp)
                            {
                                bitmap.Dispose();
                                // Same per-module name as the resize path, with a .webp extension.
                                CreateWebPImage(OriginalFile, newDirectory + ArticleID.ToString() + @"\" + ModuleID.ToString() + @"\" + ThumbWidth.ToString() + ThumbHeight.ToString() + thumbprefix + @"_"+ Path.GetFileNameWithoutExtension(filename) + ".webp");
                            }
                            else
                            {
                                // Per-module copy with overwrite, at the source's original size.
                                File.Copy(OriginalFile, newDirectory + ArticleID.ToString() + @"\" + ModuleID.ToString() + @"\" + ThumbWidth.ToString() + ThumbHeight.ToString() + thumbprefix + "_" + filename, true);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        DataAccess.LogException(ex, "ERR-MOD-TES-11", (int)LanraVexNewsController.ExceptionCategory.TestimonialGetThumbnail, PortalSettings.Current);
                    }
                }
                // Runs after either branch. Dispose may run again on a bitmap that a WebP path
                // already disposed, which a Bitmap allows.
                bitmap.Dispose();
            }
            catch (Exception ex)
            {
                // Decode failures and save failures outside the guarded cases are logged here with
                // the testimonial thumbnail category.
                DataAccess.LogException(ex, "ERR-MOD-TES-11", (int)LanraVexNewsController.ExceptionCategory.TestimonialGetThumbnail, PortalSettings.Current);
            }
        }

        /// <summary>
        /// Cover-and-crop for the testimonial folder. The source is Modules plus filename under the
        /// portal, the crop always starts at the top-left corner, and the output is
        /// Modules\Testimonials\{ArticleID}\ with the source file name, or .webp when converting.
        /// There is no mode parameter, and all exceptions are swallowed.
        /// </summary>
        public static void SmartResizeAndCropWithParams(string portalHomeMap, string portalHomeDir, string filename, int ThumbWidth, int ThumbHeight, int ArticleID,int quality, bool createWebp = false, int webpImageQuality = 95)
        {
            string newDirectory = portalHomeMap + @"Modules\";
            try
            {
                // The source path is relative to Modules; a missing or undecodable file goes to
                // the empty outer catch.
                System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(newDirectory + filename);
                decimal sourceRatio = (decimal)bitmap.Width / (decimal)bitmap.Height;
                decimal targetRatio = (decimal)ThumbWidth / (decimal)ThumbHeight;
                // Strict comparison, unlike the >= used in SmartResizeAndCrop, so a source exactly
                // the box size is copied instead of cropped.
                if (bitmap.Width > ThumbWidth || bitmap.Height > ThumbHeight)
                {
                    int destWidth;
                    int destHeight;
                    // A relatively narrower source is matched on width and cropped in height;
                    // otherwise it is matched on height and cropped in width.
                    if (sourceRatio < targetRatio)
                    {
                        decimal resizeRatio = (decimal)bitmap.Width / (decimal)ThumbWidth;
                        destWidth = (int)((decimal)bitmap.Width / resizeRatio);
                        destHeight = (int)((decimal)bitmap.Height / resizeRatio);
                    }
                    else
                    {
                        decimal resizeRatio = (decimal)bitmap.Height / (decimal)ThumbHeight;
                        destWidth = (int)((decimal)bitmap.Width / resizeRatio);
                        destHeight = (int)((decimal)bitmap.Height / resizeRatio);
                    }

                    // Recovers a one-pixel shortfall caused by truncating the decimal division,
                    // for example 299 back to 300.
                    if (destWidth + 1 == ThumbWidth)
                    {
                        destWidth = ThumbWidth;
                    }
                    if (destHeight + 1 == ThumbHeight)
                    {
                        destHeight = ThumbHeight;
                    }

                    System.Drawing.Image image;
                    System.Drawing.Bitmap resizedbBitmap;
                    System.Drawing.Imaging.ImageAttributes imageAttr;
                    System.Drawing.Graphics g;
                    // If the scaled size still falls short, the crop is taken from the
                    // original-size drawing instead.
                    if (destWidth < ThumbWidth || destHeight < ThumbHeight)
                    {
                        image = System.Drawing.Image.FromFile(newDirectory + filename);
                        resizedbBitmap = new System.Drawing.Bitmap(bitmap.Width, bitmap.Height);

                        imageAttr = new System.Drawing.Imaging.ImageAttributes();
                        imageAttr.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);

                        g = System.Drawing.Graphics.FromImage(resizedbBitmap);
                        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                        g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                        // This fallback uses bicubic interpolation, while the scaled branch below
                        // uses High.
                        g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                        System.Drawing.Rectangle destRect = new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height);

                        g.DrawImage(image, destRect, 0, 0, image.Width,
                                     image.Height, System.Drawing.GraphicsUnit.Pixel);

                        // Always a top-left crop: surplus on the right and bottom is dropped.
                        resizedbBitmap = CropImage(resizedbBitmap,
                        new System.Drawing.Point(0, 0),
                        new System.Drawing.Point(ThumbWidth, ThumbHeight));
                    }
                    else
                    {
                        image = System.Drawing.Image.FromFile(newDirectory + filename);

                        // The canvas has the scaled size, covering the box in both dimensions.
                        resizedbBitmap = new System.Drawing.Bitmap(destWidth, destHeight);
                        imageAttr = new System.Drawing.Imaging.ImageAttributes();
                        imageAttr.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);

                        g = System.Drawing.Graphics.FromImage(resizedbBitmap);
                        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                        g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                        g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
                        g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                        System.Drawing.Rectangle destRect = new System.Drawing.Rectangle(0, 0, destWidth, destHeight);

                        g.DrawImage(image, destRect, 0, 0, image.Width,
                                     image.Height, System.Drawing.GraphicsUnit.Pixel);

                        // Top-left crop of the scaled image. Example: 1200x800 into 300x300 scales
                        // to 449x300 and keeps columns 0 to 299.
                        resizedbBitmap = CropImage(resizedbBitmap,
                        new System.Drawing.Point(0, 0),
                        new System.Drawing.Point(ThumbWidth, ThumbHeight));
                    }

                    //Now save it:
                    if (createWebp)
                    {
                        // filename is changed to its base name plus .webp, so the saved WebP sits
                        // beside any earlier output of the same name.
                        filename = Path.GetFileNameWithoutExtension(filename) + ".webp";
                        string thumbnailPath = newDirectory + "Testimonials\\" + ArticleID.ToString() + @"\" + filename;
                        CreateWebPFromPng(resizedbBitmap, thumbnailPath, webpImageQuality);
                    }
                    else
                    {
                        // Extension-based encoder choice, saving every format under
                        // Modules\Testimonials\{ArticleID}\ with the source file name.
                        switch (Path.GetExtension(filename).ToLower())
                        {
                            case ".jpg":
                                //Now save it:
                                System.Drawing.Imaging.ImageCodecInfo info = GetEncoder(@"image/jpeg");
                                System.Drawing.Imaging.EncoderParameters parameters = new System.Drawing.Imaging.EncoderParameters(1);
                                parameters.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                                //Now save with the given quality.
                                resizedbBitmap.Save(newDirectory + "Testimonials\\" + ArticleID.ToString() + @"\" + filename, info, parameters);
                                break;
                            case ".jpeg":
                                //Now save it:
                                System.Drawing.Imaging.ImageCodecInfo info1 = GetEncoder(@"image/jpeg");
                                System.Drawing.Imaging.EncoderParameters parameters1 = new System.Drawing.Imaging.EncoderParameters(1);
                                parameters1.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                                //Now save with the given quality.
                                resizedbBitmap.Save(newDirectory + "Testimonials\\" + ArticleID.ToString() + @"\" + filename, info1, parameters1);
                                break;
                            case ".gif":
                                resizedbBitmap.Save(newDirectory + "Testimonials\\" + ArticleID.ToString() + @"\" + filename, System.Drawing.Imaging.ImageFormat.Gif);
                                break;
                            case ".bmp":
                                resizedbBitmap.Save(newDirectory + "Testimonials\\" + ArticleID.ToString() + @"\" + filename, System.Drawing.Imaging.ImageFormat.Bmp);
                                break;
                            case ".png":
                                resizedbBitmap.Save(newDirectory + "Testimonials\\" + ArticleID.ToString() + @"\" + filename, System.Drawing.Imaging.ImageFormat.Png);
                                break;
                            default:
                                // A failure saving an unlisted extension is swallowed silently,
                                // with no log entry.
                                try
                                {
                                    //Now save it:
                                    System.Drawing.Imaging.ImageCodecInfo info2 = GetEncoder(@"image/jpeg");
                                    System.Drawing.Imaging.EncoderParameters parameters2 = new System.Drawing.Imaging.EncoderParameters(1);
                                    parameters2.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                                    //Now save with the given quality.
                                    resizedbBitmap.Save(newDirectory + "Testimonials\\" + ArticleID.ToString() + @"\" + filename, info2, parameters2);
                                }
                                catch
                                {
                                }
                                break;
                        }
                    }
                        // Releases the cropped bitmap, the decoded source, the attributes and the
                        // graphics object. The original bitmap is disposed after the branch.
                        imageAttr.Dispose();
                        resizedbBitmap.Dispose();
                        image.Dispose();
                        g.Dispose();
                    
                }
                else
                {
                    // Errors in copy or conversion are swallowed here, so the method still reaches
                    // the final Dispose.
                    try
                    {
                        if (createWebp)
                        {
                            // Disposed so CreateWebPImage can reopen the source; the conversion
                            // uses quality 95 and the original size.
                            bitmap.Dispose();
                            CreateWebPImage(newDirectory + filename, newDirectory + "Testimonials\\" + ArticleID.ToString() + @"\" + Path.GetFileNameWithoutExtension(filename) + ".webp");
                        }
                        else
                        {
                            // Copies with overwrite under the source's file name into the
                            // testimonial folder.
                            File.Copy(newDirectory + filename, newDirectory + "Testimonials\\" + ArticleID.ToString() + @"\" + filename, true);
                        }
                    }
                    catch
                    { }
                }


                // Final release of the source bitmap; calling Dispose a second time after a WebP
                // path is allowed.
                bitmap.Dispose();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Cover-and-crop from a full source path into Modules\{ArticleID}\{ModuleID}\ under the
        /// portal, named by box size, thumbprefix, an underscore and the source file name. It
        /// returns only the source file name, switched to .webp when converting, without the size
        /// and prefix part of the saved name. No try/catch wraps the work, so missing folders,
        /// undecodable files and most save errors throw to the caller.
        /// </summary>
        public static string SmartResizeAndCropArticleWithSizeName(string portalHomeMap, string portalHomeDir, string URLfilename, int ThumbWidth, int ThumbHeight, int ArticleID, int ModuleID, int quality, string thumbprefix, CropResizeMode cropResizeMode, bool createWebp = false, int webpImageQuality = 95)
        {
            // Everything after the last backslash. With no backslash LastIndexOf returns -1, so
            // the whole string is kept.
            string originalFileName = URLfilename.Substring(URLfilename.LastIndexOf(@"\") + 1);
            string newDirectory = portalHomeMap + @"Modules\";
            // The per-module folder is created before decoding, so it exists even if the source
            // later fails to load.
            if (!Directory.Exists(newDirectory + ArticleID.ToString() + @"\" + ModuleID.ToString() + @"\"))
            {
                Directory.CreateDirectory(newDirectory + ArticleID.ToString() + @"\" + ModuleID.ToString() + @"\");
            }

            // A missing or invalid source file throws straight to the caller.
            System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(URLfilename);
            decimal sourceRatio = (decimal)bitmap.Width / (decimal)bitmap.Height;
            decimal targetRatio = (decimal)ThumbWidth / (decimal)ThumbHeight;
            // Strict comparison: only a source larger than the box in at least one dimension is
            // resized and cropped.
            if (bitmap.Width > ThumbWidth || bitmap.Height > ThumbHeight)
            {
                int destWidth;
                int destHeight;
                // A relatively narrower source is matched on width and cropped in height;
                // otherwise it is matched on height. Example: 1200x800 into 300x300 takes the
                // height branch.
                if (sourceRatio < targetRatio)
                {
                    decimal resizeRatio = (decimal)bitmap.Width / (decimal)ThumbWidth;
                    destWidth = (int)((decimal)bitmap.Width / resizeRatio);
                    destHeight = (int)((decimal)bitmap.Height / resizeRatio);
                }
                else
                {
                    decimal resizeRatio = (decimal)bitmap.Height / (decimal)ThumbHeight;
                    destWidth = (int)((decimal)bitmap.Width / resizeRatio);
                    destHeight = (int)((decimal)bitmap.Height / resizeRatio);
                }

                // Snaps a side that truncation left one pixel short, such as 299, back to the
                // target.
                if (destWidth + 1 == ThumbWidth)
                {
                    destWidth = ThumbWidth;
                }
                if (destHeight + 1 == ThumbHeight)
                {
                    destHeight = ThumbHeight;
                }

                System.Drawing.Image image;
                System.Drawing.Bitmap resizedbBitmap;
                System.Drawing.Graphics g;
                // Fallback when the scaled size still falls short: draw at original size and crop
                // from that.
                if (destWidth < ThumbWidth || destHeight < ThumbHeight)
                {
                    image = System.Drawing.Image.FromFile(URLfilename);
                    // The canvas equals the source size, so the draw below copies without scaling.
                    resizedbBitmap = new System.Drawing.Bitmap(bitmap.Width, bitmap.Height);

                    System.Drawing.Imaging.ImageAttributes imageAttr = new System.Drawing.Imaging.ImageAttributes();
                    imageAttr.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);

                    g = System.Drawing.Graphics.FromImage(resizedbBitmap);
                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                    g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                    g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
                    System.Drawing.Rectangle destRect = new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height);

                    g.DrawImage(image, destRect, 0, 0, image.Width,
                                 image.Height, System.Drawing.GraphicsUnit.Pixel);

                    if (cropResizeMode == CropResizeMode.Center)
                    {
                        // Centre offsets from the original size, for example (100, 50) for 500x400
                        // cut to 300x300. Convert.ToInt16 throws above 32767, and here that
                        // reaches the caller.
                        resizedbBitmap = CropImage(resizedbBitmap,
                                                            new System.Drawing.Point(Convert.ToInt16((bitmap.Width - ThumbWidth) / 2), Convert.ToInt16((bitmap.Height - ThumbHeight) / 2)),
                                                            new System.Drawing.Point(ThumbWidth, ThumbHeight));
                    }
                    else
                    {
                        resizedbBitmap = CropImage(resizedbBitmap,
                                                            new System.Drawing.Point(0, 0),
                                                            new System.Drawing.Point(ThumbWidth, ThumbHeight));
                    }
                }
                else
                {
                    image = System.Drawing.Image.FromFile(URLfilename);
                    // The canvas has the scaled size, at least as large as the box on both sides
                    // after the snap.
                    resizedbBitmap = new System.Drawing.Bitmap(destWidth, destHeight);

                    g = System.Drawing.Graphics.FromImage(resizedbBitmap);
                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                    g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                    g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
                    System.Drawing.Rectangle destRect = new System.Drawing.Rectangle(0, 0, destWidth, destHeight);

                    g.DrawImage(image, destRect, 0, 0, image.Width,
                                 image.Height, System.Drawing.GraphicsUnit.Pixel);

                    if (cropResizeMode == CropResizeMode.Center)
                    {
                        // Centre offsets from the scaled size, for example (74, 0) when 449x300 is
                        // cut to 300x300.
                        resizedbBitmap = CropImage(resizedbBitmap,
                            new System.Drawing.Point(Convert.ToInt16((resizedbBitmap.Width - ThumbWidth) / 2), Convert.ToInt16((resizedbBitmap.Height - ThumbHeight) / 2)),
                        new System.Drawing.Point(ThumbWidth, ThumbHeight));
                    }
                    else
                    {
                        resizedbBitmap = CropImage(resizedbBitmap,
                                                               new System.Drawing.Point(0, 0),
                                                               new System.Drawing.Point(ThumbWidth, ThumbHeight));
                    }
                }

                //Now save it:
                if (createWebp)
                {
                    // The returned name also takes the .webp extension, so it matches the file
                    // written.
                    originalFileName = Path.GetFileNameWithoutExtension(originalFileName) + ".webp";
                    // Writes Modules\{ArticleID}\{ModuleID}\ plus width and height joined,
                    // thumbprefix, an underscore and the name. Example: 300, 300, prefix m,
                    // photo.webp give 300300m_photo.webp.
                    CreateWebPFromPng(resizedbBitmap, newDirectory + ArticleID.ToString() + @"\" + ModuleID.ToString() + @"\" + ThumbWidth.ToString() + ThumbHeight.ToString() + thumbprefix + "_" + originalFileName, webpImageQuality);
                }
                else
                {
                    // The encoder follows the source extension; the returned name keeps that
                    // extension.
                    switch (Path.GetExtension(originalFileName).ToLower())
                    {
                        case ".jpg":
                            //Now save it:
                            System.Drawing.Imaging.ImageCodecInfo info = GetEncoder(@"image/jpeg");
                            System.Drawing.Imaging.EncoderParameters parameters = new System.Drawing.Imaging.EncoderParameters(1);
                            parameters.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                            //Now save with the given quality.
                            resizedbBitmap.Save(newDirectory + ArticleID.ToString() + @"\" + ModuleID.ToString() + @"\" + ThumbWidth.ToString() + ThumbHeight.ToString() + thumbprefix + "_" + originalFileName, info, parameters);
                            break;
                        case ".jpeg":
                            //Now save it:
                            System.Drawing.Imaging.ImageCodecInfo info1 = GetEncoder(@"image/jpeg");
                            System.Drawing.Imaging.EncoderParameters parameters1 = new System.Drawing.Imaging.EncoderParameters(1);
                            parameters1.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                            //Now save with the given quality.
                            resizedbBitmap.Save(newDirectory + ArticleID.ToString() + @"\" + ModuleID.ToString() + @"\" + ThumbWidth.ToString() + ThumbHeight.ToString() + thumbprefix + "_" + originalFileName, info1, parameters1);
                            break;
                        case ".gif":
                            resizedbBitmap.Save(newDirectory + ArticleID.ToString() + @"\" + ModuleID.ToString() + @"\" + ThumbWidth.ToString() + ThumbHeight.ToString() + thumbprefix + "_" + originalFileName, System.Drawing.Imaging.ImageFormat.Gif);
                            break;
                        case ".bmp":
                            resizedbBitmap.Save(newDirectory + ArticleID.ToString() + @"\" + ModuleID.ToString() + @"\" + ThumbWidth.ToString() + ThumbHeight.ToString() + thumbprefix + "_" + originalFileName, System.Drawing.Imaging.ImageFormat.Bmp);
                            break;
                        case ".png":
                            resizedbBitmap.Save(newDirectory + ArticleID.ToString() + @"\" + ModuleID.ToString() + @"\" + ThumbWidth.ToString() + ThumbHeight.ToString() + thumbprefix + "_" + originalFileName, System.Drawing.Imaging.ImageFormat.Png);
                            break;
                        default:
                            // Only an unlisted extension's save is guarded; its failure is
                            // swallowed, and the name is still returned.
                            try
                            {
                                //Now save it:
                                System.Drawing.Imaging.ImageCodecInfo info2 = GetEncoder(@"image/jpeg");
                                System.Drawing.Imaging.EncoderParameters parameters2 = new System.Drawing.Imaging.EncoderParameters(1);
                                parameters2.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                                //Now save with the given quality.
                                resizedbBitmap.Save(newDirectory + ArticleID.ToString() + @"\" + ModuleID.ToString() + @"\" + ThumbWidth.ToString() + ThumbHeight.ToString() + thumbprefix + "_" + originalFileName, info2, parameters2);
                            }
                            catch
                            {
                            }
                            break;
                    }
                }

                // Releases the graphics object, the cropped bitmap and the decoded source; the
                // original bitmap is released after the branch.
                g.Dispose();
                resizedbBitmap.Dispose();
                image.Dispose();
            }
            else
            {
                // Disposed before the source is reopened for conversion or copying; the later
                // second Dispose is allowed.
                bitmap.Dispose();
                if (createWebp)
                {
                    // The returned name becomes .webp to match the converted file, which
                    // CreateWebPImage writes at quality 95.
                    originalFileName = Path.GetFileNameWithoutExtension(originalFileName) + ".webp";
                    CreateWebPImage(URLfilename, newDirectory + ArticleID.ToString() + @"\" + ModuleID.ToString() + @"\" + ThumbWidth.ToString() + ThumbHeight.ToString() + thumbprefix + "_" + originalFileName);
                }
                else
                {
                    // Copies with overwrite at the original size under the same prefixed name.
                    File.Copy(URLfilename, newDirectory + ArticleID.ToString() + @"\" + ModuleID.ToString() + @"\" + ThumbWidth.ToString() + ThumbHeight.ToString() + thumbprefix + "_" + originalFileName, true);
                }
            }
            bitmap.Dispose();
            // The bare source file name, or its .webp form, not the full thumbnail path.
            return originalFileName;
        }

        /// <summary>
        /// Reports orientation as the string yes or no. It returns yes only when the image is
        /// strictly taller than wide, so square images give no. The file is decoded only to read
        /// its size, and decode errors throw to the caller.
        /// </summary>
        public static string CheckForVertical(string URLfilename)
        {
            string vertical = "no";
            System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(URLfilename);
            if (bitmap.Width < bitmap.Height)
            {
                vertical = "yes";
            }
            bitmap.Dispose();
            return vertical;
        }

        /// <summary>
        /// Makes one article image from a source folder and name into a destination folder. methode
        /// P selects proportional fit; any other value selects cover-and-crop. The source and
        /// destination names are separate, the encoder follows the source extension while the saved
        /// name uses destinationFileName, and there is no WebP option. Both paths swallow every
        /// exception.
        /// </summary>
        public static void CreateArticleImage(string sourceFilePath, string sourceFileName, string destinationFilePath, string destinationFileName, string methode,
            int width, int height, int moduleID, int quality, string thumbPrefix, CropResizeMode CropResizeMode)
        {
            // Exact, case-sensitive comparison, so p, an empty string or null all take the
            // cover-and-crop path.
            if (methode == "P")
            {
                try
                {
                    // sourceFilePath and sourceFileName are joined directly, so the path must end
                    // with a separator.
                    using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(sourceFilePath + sourceFileName))
                    {
                        // Only a source larger than the box in at least one dimension is scaled;
                        // others are copied.
                        if (bitmap.Width > width || bitmap.Height > height)
                        {
                            double widthRatio = (double)bitmap.Width / (double)width;
                            double heightRatio = (double)bitmap.Height / (double)height;
                            // Example: 900x1600 into 300x300 gives ratios 3 and 5.33, so ratio
                            // 5.33 and a 168x300 result.
                            double ratio = Math.Max(widthRatio, heightRatio);
                            int newWidth = (int)(bitmap.Width / ratio);
                            int newHeight = (int)(bitmap.Height / ratio);
                            using (System.Drawing.Bitmap newBitmap = new System.Drawing.Bitmap(newWidth, newHeight))
                            {
                                // The pixels are drawn from a second decode; the bitmap above
                                // supplies only the dimensions.
                                using (System.Drawing.Image image = System.Drawing.Image.FromFile(sourceFilePath + sourceFileName))
                                {
                                    System.Drawing.Imaging.ImageAttributes imageAttr = new System.Drawing.Imaging.ImageAttributes();
                                    imageAttr.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);

                                    System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(newBitmap);

                                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                                    g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                                    g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                                    g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                                    System.Drawing.Rectangle dstRect = new System.Drawing.Rectangle(0, 0, newWidth, newHeight);

                                    g.DrawImage(image, dstRect, 0, 0, image.Width,
                                                 image.Height, System.Drawing.GraphicsUnit.Pixel);

                                    // The encoder is chosen from the source name's extension while
                                    // the file is saved under destinationFileName, so a .png
                                    // source saved under a .jpg destination name gets PNG data.
                                    switch (Path.GetExtension(sourceFileName).ToLower())
                                    {
                                        case ".jpg":
                                            //Now save it:
                                            System.Drawing.Imaging.ImageCodecInfo info = GetEncoder(@"image/jpeg");
                                            System.Drawing.Imaging.EncoderParameters parameters = new System.Drawing.Imaging.EncoderParameters(1);
                                            parameters.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                                            //Now save with the given quality.
                                            newBitmap.Save(destinationFilePath + width.ToString() + height.ToString() + "P" + moduleID.ToString() + thumbPrefix + destinationFileName, info, parameters);
                                            break;
                                        case ".jpeg":
                                            //Now save it:
                                            System.Drawing.Imaging.ImageCodecInfo info1 = GetEncoder(@"image/jpeg");
                                            System.Drawing.Imaging.EncoderParameters parameters1 = new System.Drawing.Imaging.EncoderParameters(1);
                                            parameters1.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                                            //Now save with the given quality.
                                            newBitmap.Save(destinationFilePath + width.ToString() + height.ToString() + "P" + moduleID.ToString() + thumbPrefix + destinationFileName, info1, parameters1);
                                            break;
                                        case ".gif":
                                            newBitmap.Save(destinationFilePath + width.ToString() + height.ToString() + "P" + moduleID.ToString() + thumbPrefix + destinationFileName, System.Drawing.Imaging.ImageFormat.Gif);
                                            break;
                                        case ".bmp":
                                            newBitmap.Save(destinationFilePath + width.ToString() + height.ToString() + "P" + moduleID.ToString() + thumbPrefix + destinationFileName, System.Drawing.Imaging.ImageFormat.Bmp);
                                            break;
                                        case ".png":
                                            newBitmap.Save(destinationFilePath + width.ToString() + height.ToString() + "P" + moduleID.ToString() + thumbPrefix + destinationFileName, System.Drawing.Imaging.ImageFormat.Png);
                                            break;
                                        default:
                                            //Now save it:
                                            System.Drawing.Imaging.ImageCodecInfo info2 = GetEncoder(@"image/jpeg");
                                            System.Drawing.Imaging.EncoderParameters parameters2 = new System.Drawing.Imaging.EncoderParameters(1);
                                            parameters2.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                                            //Now save with the given quality.
                                            newBitmap.Save(destinationFilePath + width.ToString() + height.ToString() + "P" + moduleID.ToString() + thumbPrefix + destinationFileName, info2, parameters2);
                                            break;

                                    }

                                    // Only the attributes and graphics are disposed here; the
                                    // using blocks release both bitmaps.
                                    imageAttr.Dispose();
                                    g.Dispose();
                                }
                            }
                        }
                        else
                        {
                            if (!File.Exists(destinationFilePath + width.ToString() + height.ToString() + "P" + moduleID.ToString() + thumbPrefix + destinationFileName))
                            {
                                File.Delete(destinationFilePath + width.ToString() + height.ToString() + "P" + moduleID.ToString() + thumbPrefix + destinationFileName);
                            }
                            // This copies from sourceFilePath + sourceFileName. Any exception
                            // is swallowed by the catch below.
                            File.Copy(sourceFilePath + sourceFileName, destinationFilePath + width.ToString() + height.ToString() + "P" + moduleID.ToString() + thumbPrefix + destinationFileName, true);
                        }
                    }
                }
                catch
                {
                }
            }
            else
            {
                // Cover-and-crop path, with the same scaling and snapping as SmartResizeAndCrop
                // and destination-based naming.
                try
                {
                    using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(sourceFilePath + sourceFileName))
                    {
                        // A zero height in the box throws DivideByZeroException in the next
                        // decimal division, and the empty catch swallows it.
                        decimal sourceRatio = (decimal)bitmap.Width / (decimal)bitmap.Height;
                        decimal targetRatio = (decimal)width / (decimal)height;
                        // This uses >=, so a source equal to the box in one dimension is still
                        // cropped instead of copied.
                        if (bitmap.Width >= width || bitmap.Height >= height)
                        {
                            int destWidth;
                            int destHeight;
                            // Narrower sources are matched on width, others on height, so the
                            // scaled image covers the box.
                            if (sourceRatio < targetRatio)
                            {
                                decimal resizeRatio = (decimal)bitmap.Width / (decimal)width;
                                destWidth = (int)((decimal)bitmap.Width / resizeRatio);
                                destHeight = (int)((decimal)bitmap.Height / resizeRatio);
                            }
                            else
                            {
                                decimal resizeRatio = (decimal)bitmap.Height / (decimal)height;
                                destWidth = (int)((decimal)bitmap.Width / resizeRatio);
                                destHeight = (int)((decimal)bitmap.Height / resizeRatio);
                            }

                            // Truncation can leave a side one pixel short; the snap restores it so
                            // the crop fits.
                            if (destWidth + 1 == width)
                            {
                                destWidth = width;
                            }
                            if (destHeight + 1 == height)
                            {
                                destHeight = height;
                            }

                            System.Drawing.Image image;
                            System.Drawing.Bitmap resizedbBitmap;
                            System.Drawing.Imaging.ImageAttributes imageAttr;
                            System.Drawing.Graphics g;
                            // The fallback draws at original size when the scaled size still falls
                            // short of the box.
                            if (destWidth < width || destHeight < height)
                            {
                                image = System.Drawing.Image.FromFile(sourceFilePath + sourceFileName);
                                resizedbBitmap = new System.Drawing.Bitmap(bitmap.Width, bitmap.Height);

                                imageAttr = new System.Drawing.Imaging.ImageAttributes();
                                imageAttr.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);

                                g = System.Drawing.Graphics.FromImage(resizedbBitmap);
                                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                                g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
                                g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                                System.Drawing.Rectangle destRect = new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height);

                                g.DrawImage(image, destRect, 0, 0, image.Width,
                                             image.Height, System.Drawing.GraphicsUnit.Pixel);
                                if (CropResizeMode == CropResizeMode.Center)
                                {
                                    // Centre offsets from the original size, converted with
                                    // Convert.ToInt16.
                                    resizedbBitmap = CropImage(resizedbBitmap,
                                    new System.Drawing.Point(Convert.ToInt16((bitmap.Width - width) / 2), Convert.ToInt16((bitmap.Height - height) / 2)),
                                    new System.Drawing.Point(width, height));
                                }
                                else
                                {
                                    resizedbBitmap = CropImage(resizedbBitmap,
                                    new System.Drawing.Point(0, 0),
                                    new System.Drawing.Point(width, height));
                                }
                            }
                            else
                            {
                                image = System.Drawing.Image.FromFile(sourceFilePath + sourceFileName);
                                // The canvas has the scaled size, which covers the box on both
                                // sides.
                                resizedbBitmap = new System.Drawing.Bitmap(destWidth, destHeight);
                                imageAttr = new System.Drawing.Imaging.ImageAttributes();
                                imageAttr.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);

                                g = System.Drawing.Graphics.FromImage(resizedbBitmap);
                                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                                g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
                                g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                                System.Drawing.Rectangle destRect = new System.Drawing.Rectangle(0, 0, destWidth, destHeight);

                                g.DrawImage(image, destRect, 0, 0, image.Width,
                                             image.Height, System.Drawing.GraphicsUnit.Pixel);

                                if (CropResizeMode == CropResizeMode.Center)
                                {
                                    // Centre offsets from the scaled size; for 449x300 cut to
                                    // 300x300 the start is (74, 0).
                                    resizedbBitmap = CropImage(resizedbBitmap,
                                        new System.Drawing.Point(Convert.ToInt16((resizedbBitmap.Width - width) / 2), Convert.ToInt16((resizedbBitmap.Height - height) / 2)),
                                        new System.Drawing.Point(width, height));
                                }
                                else
                                {
                                    resizedbBitmap = CropImage(resizedbBitmap,
                                                                            new System.Drawing.Point(0, 0),
                                                                            new System.Drawing.Point(width, height));
                                }
                            }
                            //Now save it:
                            switch (Path.GetExtension(sourceFileName).ToLower())
                            {
                                // The encoder again follows the source extension, with JPEG
                                // quality for .jpg, .jpeg and unlisted extensions.
                                case ".jpg":
                                    //Now save it:
                                    System.Drawing.Imaging.ImageCodecInfo info = GetEncoder(@"image/jpeg");
                                    System.Drawing.Imaging.EncoderParameters parameters = new System.Drawing.Imaging.EncoderParameters(1);
                                    parameters.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                                    //Now save with the given quality.
                                    resizedbBitmap.Save(destinationFilePath + width.ToString() + height.ToString() + thumbPrefix + moduleID.ToString() + thumbPrefix + destinationFileName, info, parameters);
                                    break;
                                case ".jpeg":
                                    //Now save it:
                                    System.Drawing.Imaging.ImageCodecInfo info1 = GetEncoder(@"image/jpeg");
                                    System.Drawing.Imaging.EncoderParameters parameters1 = new System.Drawing.Imaging.EncoderParameters(1);
                                    parameters1.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                                    //Now save with the given quality.
                                    resizedbBitmap.Save(destinationFilePath + width.ToString() + height.ToString() + thumbPrefix + moduleID.ToString() + thumbPrefix + destinationFileName, info1, parameters1);
                                    break;
                                case ".gif":
                                    resizedbBitmap.Save(destinationFilePath + width.ToString() + height.ToString() + thumbPrefix + moduleID.ToString() + thumbPrefix + destinationFileName, System.Drawing.Imaging.ImageFormat.Gif);
                                    break;
                                case ".bmp":
                                    resizedbBitmap.Save(destinationFilePath + width.ToString() + height.ToString() + thumbPrefix + moduleID.ToString() + thumbPrefix + destinationFileName, System.Drawing.Imaging.ImageFormat.Bmp);
                                    break;
                                case ".png":
                                    resizedbBitmap.Save(destinationFilePath + width.ToString() + height.ToString() + thumbPrefix + moduleID.ToString() + thumbPrefix + destinationFileName, System.Drawing.Imaging.ImageFormat.Png);
                                    break;
                                default:
                                    //Now save it:
                                    System.Drawing.Imaging.ImageCodecInfo info2 = GetEncoder(@"image/jpeg");
                                    System.Drawing.Imaging.EncoderParameters parameters2 = new System.Drawing.Imaging.EncoderParameters(1);
                                    parameters2.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
                                    //Now save with the given quality.
                                    resizedbBitmap.Save(destinationFilePath + width.ToString() + height.ToString() + thumbPrefix + moduleID.ToString() + thumbPrefix + destinationFileName, info2, parameters2);
                                    break;
                            }
                            // Releases the cropped bitmap, the decoded source, the attributes and
                            // the graphics object. The using block releases the original.
                            imageAttr.Dispose();
                            resizedbBitmap.Dispose();
                            image.Dispose();
                            g.Dispose();
                        }
                        else
                        {
                            // Copies the original with overwrite under the crop-style name when it
                            // is not larger than the box in either dimension.
                            File.Copy(sourceFilePath + sourceFileName, destinationFilePath + width.ToString() + height.ToString() + thumbPrefix + moduleID.ToString() + thumbPrefix + destinationFileName, true);
                        }
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Proportional fit into a per-picture folder: portalHomeMap plus
        /// Data\PictureContainer\{PictureID}\ plus folderResizeName, created if missing. The
        /// thumbnail is named base name, underscore, box width, underscore, box height, then the
        /// source extension or .webp, and that new name is returned. Decode errors and most save
        /// errors reach the caller; only the unlisted-extension save is guarded.
        /// </summary>
        public static string GravityGenerateProportionalThumb(int PictureID, string portalHomeMap, string URLfilename, int ThumbWidth, int ThumbHeight, string folderResizeName, int jpegQuality, bool createWebp = false, int webpImageQuality = 95)
        {
            // Non-positive sizes are raised to 1, so the ratio divisions below never divide by
            // zero and no bitmap is created with a zero side.
            if (ThumbWidth < 1)
                ThumbWidth = 1;
            if (ThumbHeight < 1)
                ThumbHeight = 1;
            // Everything after the last backslash, or the whole string when there is none.
            string originalFileName = URLfilename.Substring(URLfilename.LastIndexOf(@"\") + 1);
            string fileNameOnly = Path.GetFileNameWithoutExtension(originalFileName);
            // Example: portalHomeMap D:\Site\Portals\0\, picture 7 and folder small give
            // D:\Site\Portals\0\Data\PictureContainer\7\small; the file name is joined later with
            // a backslash.
            string portalDataHome = portalHomeMap + @"Data\PictureContainer\" + PictureID.ToString() + @"\" + folderResizeName;
            if (!Directory.Exists(portalDataHome))
            {
                Directory.CreateDirectory(portalDataHome);
            }
            // Not wrapped in using; it is disposed explicitly after the branches, and a decode
            // failure throws to the caller.
            System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(URLfilename);
            // Strict comparison: a source that fits the box, including exactly, is copied or
            // converted unchanged.
            if (bitmap.Width > ThumbWidth || bitmap.Height > ThumbHeight)
            {
                #region

                double widthRatio = (double)bitmap.Width / (double)ThumbWidth;
                double heightRatio = (double)bitmap.Height / (double)ThumbHeight;
                // The larger ratio sets the scale so both sides fit. Example: 1600x900 into
                // 400x300 gives ratio 4 and a 400x225 result.
                double ratio = Math.Max(widthRatio, heightRatio);
                int newWidth = (int)(bitmap.Width / ratio);
                int newHeight = (int)(bitmap.Height / ratio);
                // A very thin source can truncate to zero. Example: 5000x10 into 100x100 gives
                // ratio 50, so a height of 0.2 becomes 0 and is raised to 1 here.
                if (newWidth < 1)
                    newWidth = 1;
                if (newHeight < 1)
                    newHeight = 1;
                // The pixels are drawn from a second decode of the same file.
                System.Drawing.Image image = System.Drawing.Image.FromFile(URLfilename);


                System.Drawing.Bitmap newBitmap = new System.Drawing.Bitmap(newWidth, newHeight);


                System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(newBitmap);

                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
                System.Drawing.Rectangle dstRect = new System.Drawing.Rectangle(0, 0, newWidth, newHeight);

                g.DrawImage(image, dstRect, 0, 0, image.Width,
                             image.Height, System.Drawing.GraphicsUnit.Pixel);
                //Now save it:
                if (createWebp)
                {
                    // The name uses the box size, not the scaled size. Example: photo.jpg into
                    // 400x300 becomes photo_400_300.webp even though the image is 400x225.
                    originalFileName = fileNameOnly + "_" + ThumbWidth.ToString() + "_" + ThumbHeight.ToString() + ".webp";
                    string thumbnailPath = portalDataHome + @"\" + originalFileName;
                    
                    CreateWebPFromPng(newBitmap, thumbnailPath, webpImageQuality);
                }
                else
                { 
                    // Each case sets the returned name before saving, so the name always carries
                    // the source extension.
                    switch (Path.GetExtension(originalFileName).ToLower())
                {
                    // .jpg and .jpeg share one case that uses the JPEG codec with jpegQuality.
                    case ".jpg":
                    case ".jpeg":
                        //Now save it:
                        System.Drawing.Imaging.ImageCodecInfo info = GetEncoder(@"image/jpeg");
                        System.Drawing.Imaging.EncoderParameters parameters = new System.Drawing.Imaging.EncoderParameters(1);
                        parameters.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, jpegQuality);
                        //Now save with the given quality.
                        originalFileName = fileNameOnly + "_" + ThumbWidth.ToString() + "_" + ThumbHeight.ToString() + Path.GetExtension(originalFileName);
                        newBitmap.Save(portalDataHome + @"\" + originalFileName, info, parameters);
                        break;
                    case ".gif":
                        originalFileName = fileNameOnly + "_" + ThumbWidth.ToString() + "_" + ThumbHeight.ToString() + Path.GetExtension(originalFileName);
                        newBitmap.Save(portalDataHome + @"\" + originalFileName, System.Drawing.Imaging.ImageFormat.Gif);
                        break;
                    case ".bmp":
                        originalFileName = fileNameOnly + "_" + ThumbWidth.ToString() + "_" + ThumbHeight.ToString() + Path.GetExtension(originalFileName);
                        newBitmap.Save(portalDataHome + @"\" + originalFileName, System.Drawing.Imaging.ImageFormat.Bmp);
                        break;
                    case ".png":
                        originalFileName = fileNameOnly + "_" + ThumbWidth.ToString() + "_" + ThumbHeight.ToString() + Path.GetExtension(originalFileName);
                        newBitmap.Save(portalDataHome + @"\" + originalFileName, System.Drawing.Imaging.ImageFormat.Png);
                        break;
                    // An unlisted extension is saved as JPEG data under its own extension. A
                    // failure is swallowed, and the renamed file name is still returned.
                    default:
                        try
                        {
                            //Now save it:
                            System.Drawing.Imaging.ImageCodecInfo info2 = GetEncoder(@"image/jpeg");
                            System.Drawing.Imaging.EncoderParameters parameters2 = new System.Drawing.Imaging.EncoderParameters(1);
                            parameters2.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, jpegQuality);
                            //Now save with the given quality.
                            originalFileName = fileNameOnly + "_" + ThumbWidth.ToString() + "_" + ThumbHeight.ToString() + Path.GetExtension(originalFileName);
                            newBitmap.Save(portalDataHome + @"\" + originalFileName, info2, parameters2);
                        }
                        catch (Exception)
                        {
                        }
                        break;
                    }
                }


                // The new bitmap and the decoded source are released here; the original bitmap is
                // released after the branch.
                newBitmap.Dispose();
                image.Dispose();

                #endregion
            }
            else
            {
                if (createWebp)
                {
                    // Disposed before the source is reopened for conversion at quality 95; the
                    // final Dispose runs again, which a Bitmap allows.
                    bitmap.Dispose();
                    originalFileName = fileNameOnly + "_" + ThumbWidth.ToString() + "_" + ThumbHeight.ToString() + ".webp";
                    CreateWebPImage(URLfilename, portalDataHome + @"\" + originalFileName);
                }
                else
                {
                    // Even an unscaled copy gets the box-size name, for example photo_400_300.jpg
                    // for a 300x200 source.
                    originalFileName = fileNameOnly + "_" + ThumbWidth.ToString() + "_" + ThumbHeight.ToString() + Path.GetExtension(originalFileName);
                    File.Copy(URLfilename, portalDataHome + @"\" + originalFileName, true);
                }
            }
            bitmap.Dispose();
            // Returns the thumbnail's file name only; the folder is not included.
            return originalFileName;
        }
        
        /// <summary>
        /// Cover-and-crop into the same per-picture folder and name pattern as
        /// GravityGenerateProportionalThumb, returning the new file name. CropResizeMode.Center
        /// centres the crop and any other value crops from the top-left corner. Decode errors and
        /// most save errors reach the caller.
        /// </summary>
        public static string GravityGenerateCroppedThumb(int pictureId, string portalHomeMap, string filePath, int thumbnailWidth, int thumbnailHeight, string folderResizeName, CropResizeMode cropResizeMode, int jpegQuality, bool createWebp = false, int webpImageQuality = 95)
        {
            // Sizes below 1 are raised to 1, which keeps the target ratio division from dividing
            // by zero.
            if (thumbnailWidth < 1)
                thumbnailWidth = 1;
            if (thumbnailHeight < 1)
                thumbnailHeight = 1;
            // Everything after the last backslash of filePath becomes the starting name.
            string originalFileName = filePath.Substring(filePath.LastIndexOf(@"\") + 1);
            string fileNameOnly = Path.GetFileNameWithoutExtension(originalFileName);
            // portalHomeMap needs a trailing backslash because Data is appended directly.
            string portalDataHome = portalHomeMap + @"Data\PictureContainer\" + pictureId.ToString() + @"\" + folderResizeName;
            if (!Directory.Exists(portalDataHome))
            {
                Directory.CreateDirectory(portalDataHome);
            }
            System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(filePath);
            decimal sourceRatio = (decimal)bitmap.Width / (decimal)bitmap.Height;
            decimal targetRatio = (decimal)thumbnailWidth / (decimal)thumbnailHeight;
            // Strict comparison: a source exactly the box size, or smaller, is copied or
            // converted.
            if (bitmap.Width > thumbnailWidth || bitmap.Height > thumbnailHeight)
            {
                #region

                int destWidth;
                int destHeight;
                // Example: 1200x800 into 300x300 takes the height branch and scales to 449x300
                // after truncation and the snap.
                if (sourceRatio < targetRatio)
                {
                    decimal resizeRatio = (decimal)bitmap.Width / (decimal)thumbnailWidth;
                    destWidth = (int)((decimal)bitmap.Width / resizeRatio);
                    destHeight = (int)((decimal)bitmap.Height / resizeRatio);
                }
                else
                {
                    decimal resizeRatio = (decimal)bitmap.Height / (decimal)thumbnailHeight;
                    destWidth = (int)((decimal)bitmap.Width / resizeRatio);
                    destHeight = (int)((decimal)bitmap.Height / resizeRatio);
                }

                // Restores a side that truncation left one pixel short, such as 299 back to 300.
                if (destWidth + 1 == thumbnailWidth)
                {
                    destWidth = thumbnailWidth;
                }
                if (destHeight + 1 == thumbnailHeight)
                {
                    destHeight = thumbnailHeight;
                }

                System.Drawing.Image image;
                System.Drawing.Bitmap resizedbBitmap;
                System.Drawing.Imaging.ImageAttributes imageAttr;
                System.Drawing.Graphics g;
                // If the scaled size still falls short, the crop comes from an original-size
                // drawing.
                if (destWidth < thumbnailWidth || destHeight < thumbnailHeight)
                {
                    image = System.Drawing.Image.FromFile(filePath);
                    resizedbBitmap = new System.Drawing.Bitmap(bitmap.Width, bitmap.Height);

                    imageAttr = new System.Drawing.Imaging.ImageAttributes();
                    imageAttr.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);

                    g = System.Drawing.Graphics.FromImage(resizedbBitmap);
                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                    g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                    g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                    System.Drawing.Rectangle destRect = new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height);

                    g.DrawImage(image, destRect, 0, 0, image.Width,
                                 image.Height, System.Drawing.GraphicsUnit.Pixel);

                    if (cropResizeMode == CropResizeMode.Center)
                    {
                        // These offsets use Convert.ToInt32, so any offset that fits an int is
                        // accepted, unlike the Int16 conversions in the other crop methods.
                        resizedbBitmap = CropImage(resizedbBitmap,
                    new System.Drawing.Point(Convert.ToInt32((bitmap.Width - thumbnailWidth) / 2), Convert.ToInt32((bitmap.Height - thumbnailHeight) / 2)),
                    new System.Drawing.Point(thumbnailWidth, thumbnailHeight));
                    }
                    else
                    {
                        resizedbBitmap = CropImage(resizedbBitmap,
                    new System.Drawing.Point(0, 0),
                    new System.Drawing.Point(thumbnailWidth, thumbnailHeight));
                    }
                }
                else
                {
                    image = System.Drawing.Image.FromFile(filePath);

                    // The canvas has the scaled size, covering the box on both sides.
                    resizedbBitmap = new System.Drawing.Bitmap(destWidth, destHeight);
                    imageAttr = new System.Drawing.Imaging.ImageAttributes();
                    imageAttr.SetWrapMode(System.Drawing.Drawing2D.WrapMode.TileFlipXY);

                    g = System.Drawing.Graphics.FromImage(resizedbBitmap);
                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                    g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                    g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                    g.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
                    System.Drawing.Rectangle destRect = new System.Drawing.Rectangle(0, 0, destWidth, destHeight);

                    g.DrawImage(image, destRect, 0, 0, image.Width,
                                 image.Height, System.Drawing.GraphicsUnit.Pixel);

                    if (cropResizeMode == CropResizeMode.Center)
                    {
                        // Centre offsets from the scaled size; 449x300 cut to 300x300 starts at
                        // (74, 0).
                        resizedbBitmap = CropImage(resizedbBitmap,
                    new System.Drawing.Point(Convert.ToInt32((resizedbBitmap.Width - thumbnailWidth) / 2), Convert.ToInt32((resizedbBitmap.Height - thumbnailHeight) / 2)),
                    new System.Drawing.Point(thumbnailWidth, thumbnailHeight));
                    }
                    else
                    {
                        resizedbBitmap = CropImage(resizedbBitmap,
                    new System.Drawing.Point(0, 0),
                    new System.Drawing.Point(thumbnailWidth, thumbnailHeight));
                    }
                }

                //Now save it:
                if (createWebp)
                {
                    // WebP name from the box size, for example photo_300_300.webp, which is also
                    // returned.
                    originalFileName = fileNameOnly + "_" + thumbnailWidth.ToString() + "_" + thumbnailHeight.ToString() + ".webp";
                    string thumbnailPath = portalDataHome + @"\" + originalFileName;
                    CreateWebPFromPng(resizedbBitmap, thumbnailPath, webpImageQuality);
                }
                else
                {
                    // Each case renames before saving, and .jpg and .jpeg share the JPEG codec
                    // with jpegQuality.
                    switch (Path.GetExtension(originalFileName).ToLower())
                {
                    case ".jpg":
                    case ".jpeg":
                        //Now save it:
                        System.Drawing.Imaging.ImageCodecInfo info = GetEncoder(@"image/jpeg");
                        System.Drawing.Imaging.EncoderParameters parameters = new System.Drawing.Imaging.EncoderParameters(1);
                        parameters.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, jpegQuality);
                        //Now save with the given quality.
                        originalFileName = fileNameOnly + "_" + thumbnailWidth.ToString() + "_" + thumbnailHeight.ToString() + Path.GetExtension(originalFileName);
                        resizedbBitmap.Save(portalDataHome + @"\" + originalFileName, info, parameters);
                        break;
                    case ".gif":
                        originalFileName = fileNameOnly + "_" + thumbnailWidth.ToString() + "_" + thumbnailHeight.ToString() + Path.GetExtension(originalFileName);
                        resizedbBitmap.Save(portalDataHome + @"\" + originalFileName, System.Drawing.Imaging.ImageFormat.Gif);
                        break;
                    case ".bmp":
                        originalFileName = fileNameOnly + "_" + thumbnailWidth.ToString() + "_" + thumbnailHeight.ToString() + Path.GetExtension(originalFileName);
                        resizedbBitmap.Save(portalDataHome + @"\" + originalFileName, System.Drawing.Imaging.ImageFormat.Bmp);
                        break;
                    case ".png":
                        originalFileName = fileNameOnly + "_" + thumbnailWidth.ToString() + "_" + thumbnailHeight.ToString() + Path.GetExtension(originalFileName);
                        resizedbBitmap.Save(portalDataHome + @"\" + originalFileName, System.Drawing.Imaging.ImageFormat.Png);
                        break;
                    // An unlisted extension's save failure is swallowed; the renamed file name is
                    // still returned.
                    default:
                        try
                        {
                            //Now save it:
                            System.Drawing.Imaging.ImageCodecInfo info2 = GetEncoder(@"image/jpeg");
                            System.Drawing.Imaging.EncoderParameters parameters2 = new System.Drawing.Imaging.EncoderParameters(1);
                            parameters2.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, jpegQuality);
                            //Now save with the given quality.
                            originalFileName = fileNameOnly + "_" + thumbnailWidth.ToString() + "_" + thumbnailHeight.ToString() + Path.GetExtension(originalFileName);
                            resizedbBitmap.Save(portalDataHome + @"\" + originalFileName, info2, parameters2);
                        }
                        catch (Exception)
                        {
                        }
                        break;
                    }

                }

                // Releases the cropped bitmap, the decoded source, the attributes and the graphics
                // object; the original bitmap is disposed after the branch.
                imageAttr.Dispose();
                resizedbBitmap.Dispose();
                image.Dispose();
                g.Dispose();

                #endregion
            }
            else
            {
                if (createWebp)
                {
                    // The bitmap is disposed before conversion so the source file can be reopened;
                    // the output is not cropped and uses quality 95.
                    bitmap.Dispose();
                    originalFileName = fileNameOnly + "_" + thumbnailWidth.ToString() + "_" + thumbnailHeight.ToString() + ".webp";
                    CreateWebPImage(filePath, portalDataHome + @"\" + originalFileName);
                }
                else
                {
                    // The copy keeps the source's size but gets the box-size name.
                    originalFileName = fileNameOnly + "_" + thumbnailWidth.ToString() + "_" + thumbnailHeight.ToString() + Path.GetExtension(originalFileName);
                    File.Copy(filePath, portalDataHome + @"\" + originalFileName, true);
                }
            }
            bitmap.Dispose();
            return originalFileName;
        }
        
        /// <summary>
        /// Scales to exactly ThumbWidth wide, with the height following the aspect ratio.
        /// ThumbHeight does not limit the size but still appears in the saved and returned name.
        /// Folder, naming, WebP handling and error behaviour match
        /// GravityGenerateProportionalThumb.
        /// </summary>
        public static string GravityGenerateProportionalThumbFixedWidth(int PictureID, string portalHomeMap, string URLfilename, int ThumbWidth, int ThumbHeight, string folderResizeName, int jpegQuality, bool createWebp = false , int webpImageQuality = 95)
        {
            #region

            //Resize horizontal

            if (ThumbWidth < 1)
                ThumbWidth = 1;
            // Both sizes are raised to at least 1; the height matters only for the file name.
            if (ThumbHeight < 1)
                ThumbHeight = 1;
            string originalFileName = URLfilename.Substring(URLfilename.LastIndexOf(@"\") + 1);
            string fileNameOnly = Path.GetFileNameWithoutExtension(originalFileName);
            // Same per-picture folder as the other Gravity methods, created if it does not exist.
            string portalDataHome = portalHomeMap + @"Data\PictureContainer\" + PictureID.ToString() + @"\" + folderResizeName;
            if (!Directory.Exists(portalDataHome))
            {
                Directory.CreateDirectory(portalDataHome);
            }
            System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(URLfilename);
            // Only the width triggers resizing, so a 300x2000 source with ThumbWidth 400 is copied
            // unchanged however tall it is.
            if (bitmap.Width > ThumbWidth)
            {
                #region

                // Example: 1600x900 with ThumbWidth 400 gives ratio 4 and a 400x225 result. With
                // ThumbHeight 300 the file is still named photo_400_300.jpg.
                double widthRatio = (double)bitmap.Width / (double)ThumbWidth;
                int newWidth = ThumbWidth;
                int newHeight = (int)(bitmap.Height / widthRatio);
                // A very wide, short source can truncate to zero height; it is raised to one
                // pixel.
                if (newHeight < 1)
                    newHeight = 1;
                System.Drawing.Image image = System.Drawing.Image.FromFile(URLfilename);


                System.Drawing.Bitmap newBitmap = new System.Drawing.Bitmap(newWidth, newHeight);
                

                System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(newBitmap);

                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.High;
                System.Drawing.Rectangle dstRect = new System.Drawing.Rectangle(0, 0, newWidth, newHeight);

                g.DrawImage(image, dstRect, 0, 0, image.Width,
                             image.Height, System.Drawing.GraphicsUnit.Pixel);
                //Now save it:
                if (createWebp)
                {
                    // The WebP name uses ThumbHeight, not the actual scaled height.
                    originalFileName = fileNameOnly + "_" + ThumbWidth.ToString() + "_" + ThumbHeight.ToString() + ".webp";
                    string thumbnailPath = portalDataHome + @"\" + originalFileName;
                    CreateWebPFromPng(newBitmap, thumbnailPath, webpImageQuality);
                }
                else
                {
                    // The encoder follows the source extension; each case sets the returned name
                    // before saving.
                    switch (Path.GetExtension(originalFileName).ToLower())
                    {
                        case ".jpg":
                        case ".jpeg":
                            //Now save it:
                            System.Drawing.Imaging.ImageCodecInfo info = GetEncoder(@"image/jpeg");
                            System.Drawing.Imaging.EncoderParameters parameters = new System.Drawing.Imaging.EncoderParameters(1);
                            parameters.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, jpegQuality);
                            //Now save with the given quality.
                            originalFileName = fileNameOnly + "_" + ThumbWidth.ToString() + "_" + ThumbHeight.ToString() + Path.GetExtension(originalFileName);
                            newBitmap.Save(portalDataHome + @"\" + originalFileName, info, parameters);
                            break;
                        case ".gif":
                            originalFileName = fileNameOnly + "_" + ThumbWidth.ToString() + "_" + ThumbHeight.ToString() + Path.GetExtension(originalFileName);
                            newBitmap.Save(portalDataHome + @"\" + originalFileName, System.Drawing.Imaging.ImageFormat.Gif);
                            break;
                        case ".bmp":
                            originalFileName = fileNameOnly + "_" + ThumbWidth.ToString() + "_" + ThumbHeight.ToString() + Path.GetExtension(originalFileName);
                            newBitmap.Save(portalDataHome + @"\" + originalFileName, System.Drawing.Imaging.ImageFormat.Bmp);
                            break;
                        case ".png":
                            originalFileName = fileNameOnly + "_" + ThumbWidth.ToString() + "_" + ThumbHeight.ToString() + Path.GetExtension(originalFileName);
                            newBitmap.Save(portalDataHome + @"\" + originalFileName, System.Drawing.Imaging.ImageFormat.Png);
                            break;
                        // An unlisted extension's save failure is swallowed, and the renamed file
                        // name is still returned.
                        default:
                            try
                            {
                                //Now save it:
                                System.Drawing.Imaging.ImageCodecInfo info2 = GetEncoder(@"image/jpeg");
                                System.Drawing.Imaging.EncoderParameters parameters2 = new System.Drawing.Imaging.EncoderParameters(1);
                                parameters2.Param[0] = new System.Drawing.Imaging.EncoderParameter(System.Drawing.Imaging.Encoder.Quality, jpegQuality);
                                //Now save with the given quality.
                                originalFileName = fileNameOnly + "_" + ThumbWidth.ToString() + "_" + ThumbHeight.ToString() + Path.GetExtension(originalFileName);
                                newBitmap.Save(portalDataHome + @"\" + originalFileName, info2, parameters2);
                            }
                            catch (Exception)
                            {
                            }
                            break;
                    }
                }


                // Releases the resized bitmap and the decoded source; the original bitmap is
                // released after the branch.
                newBitmap.Dispose();
                image.Dispose();

                #endregion
            }
            else
            {
                if (createWebp)
                {
                    // Disposed before the source is reopened for WebP conversion at quality 95 and
                    // original size.
                    bitmap.Dispose();
                    originalFileName = fileNameOnly + "_" + ThumbWidth.ToString() + "_" + ThumbHeight.ToString() + ".webp";
                    CreateWebPImage(URLfilename, portalDataHome + @"\" + originalFileName);
                }
                else
                {
                    // A source no wider than ThumbWidth is copied as it is under the box-size
                    // name.
                    originalFileName = fileNameOnly + "_" + ThumbWidth.ToString() + "_" + ThumbHeight.ToString() + Path.GetExtension(originalFileName);
                    File.Copy(URLfilename, portalDataHome + @"\" + originalFileName, true);
                }
            }
            bitmap.Dispose();
            // Returns the thumbnail file name without its folder.
            return originalFileName;

            #endregion
        }
    }
}
