using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Web.Hosting;
using ExifLib;

namespace EvriRen.Modules.LanraVexNews
{
    /// <summary>
    /// Reads a photo's EXIF data and turns photos upright; paths are virtual (under the site).
    /// </summary>
    public static class ExifTagsManipulation
    {
        private const int OrientationTagId = 0x0112;

        /// <summary>
        /// Returns the EXIF data as ExifMetaData JSON and sets longitude and latitude (decimal
        /// degrees, negative to the west and south) when the photo holds a GPS position.
        /// </summary>
        public static string GetExifAndGPSMetada(string virtualPath, ref float longitude, ref float latitude)
        {
            var metaData = new ExifMetaData();
            using (var reader = new ExifReader(HostingEnvironment.MapPath(virtualPath)))
            {
                string text;
                if (reader.GetTagValue(ExifTags.Make, out text)) metaData.Make = text;
                if (reader.GetTagValue(ExifTags.Model, out text)) metaData.Model = text;
                if (reader.GetTagValue(ExifTags.DateTimeOriginal, out text)) metaData.DateTaken = text;
                ushort orientation;
                if (reader.GetTagValue(ExifTags.Orientation, out orientation)) metaData.Orientation = orientation.ToString();

                double[] position;
                string reference;
                if (reader.GetTagValue(ExifTags.GPSLatitude, out position) && position.Length == 3)
                {
                    latitude = (float)(position[0] + position[1] / 60 + position[2] / 3600);
                    if (reader.GetTagValue(ExifTags.GPSLatitudeRef, out reference) && reference == "S") latitude = -latitude;
                }
                if (reader.GetTagValue(ExifTags.GPSLongitude, out position) && position.Length == 3)
                {
                    longitude = (float)(position[0] + position[1] / 60 + position[2] / 3600);
                    if (reader.GetTagValue(ExifTags.GPSLongitudeRef, out reference) && reference == "W") longitude = -longitude;
                }
            }
            return Newtonsoft.Json.JsonConvert.SerializeObject(metaData);
        }

        /// <summary>
        /// Rotates and flips the photo as its EXIF orientation (2 to 8) says, and saves it over
        /// the file with the orientation set to 1.
        /// </summary>
        public static void FixImageOrientation(string virtualPath, int orientation)
        {
            RotateFlipType rotateFlip;
            switch (orientation)
            {
                case 2: rotateFlip = RotateFlipType.RotateNoneFlipX; break;
                case 3: rotateFlip = RotateFlipType.Rotate180FlipNone; break;
                case 4: rotateFlip = RotateFlipType.RotateNoneFlipY; break;
                case 5: rotateFlip = RotateFlipType.Rotate90FlipX; break;
                case 6: rotateFlip = RotateFlipType.Rotate90FlipNone; break;
                case 7: rotateFlip = RotateFlipType.Rotate270FlipX; break;
                case 8: rotateFlip = RotateFlipType.Rotate270FlipNone; break;
                default: return;
            }

            string path = HostingEnvironment.MapPath(virtualPath);
            using (var data = new MemoryStream(File.ReadAllBytes(path)))
            using (Image image = Image.FromStream(data))
            {
                ImageFormat format = image.RawFormat;
                image.RotateFlip(rotateFlip);
                if (Array.IndexOf(image.PropertyIdList, OrientationTagId) >= 0)
                {
                    PropertyItem item = image.GetPropertyItem(OrientationTagId);
                    item.Value = BitConverter.GetBytes((ushort)1);
                    image.SetPropertyItem(item);
                }
                image.Save(path, format);
            }
        }
    }
}
