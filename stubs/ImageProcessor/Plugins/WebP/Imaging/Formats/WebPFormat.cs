// Stand-in for ImageProcessor's WebP plugin: the WebP encoding is handed on to SixLabors.ImageSharp.
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using ImageProcessor.Imaging.Formats;
using SixLabors.ImageSharp.Formats.Webp;

namespace ImageProcessor.Plugins.WebP.Imaging.Formats
{
    public class WebPFormat : ISupportedImageFormat
    {
        /// <summary>The image goes over as PNG (lossless, alpha kept) and is encoded as WebP at the given quality.</summary>
        public void Save(Stream stream, Image image, int quality)
        {
            using (var png = new MemoryStream())
            {
                image.Save(png, ImageFormat.Png);
                png.Position = 0;
                using (SixLabors.ImageSharp.Image webp = SixLabors.ImageSharp.Image.Load(png))
                {
                    webp.Save(stream, new WebpEncoder { Quality = quality });
                }
            }
        }
    }
}
