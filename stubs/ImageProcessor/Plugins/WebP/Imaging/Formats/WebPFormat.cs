// Stand-in for ImageProcessor's WebP plugin (plain stand-in: System.Drawing cannot write WebP, so
// the image is written losslessly as PNG, which browsers show whatever the file is named).
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using ImageProcessor.Imaging.Formats;

namespace ImageProcessor.Plugins.WebP.Imaging.Formats
{
    public class WebPFormat : ISupportedImageFormat
    {
        public void Save(Stream stream, Image image, int quality)
        {
            image.Save(stream, ImageFormat.Png);
        }
    }
}
