// Stand-in for ImageProcessor (image library; the work is handed on to System.Drawing): only what the module calls.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using ImageProcessor.Imaging.Formats;

namespace ImageProcessor
{
    /// <summary>
    /// Loads one image, changes it step by step and saves it. Each step returns the factory, so the
    /// calls can be chained.
    /// </summary>
    public class ImageFactory : IDisposable
    {
        private MemoryStream source;
        private Image image;
        private ISupportedImageFormat format;
        private const int DefaultQuality = 90;
        private int quality = DefaultQuality;

        /// <summary>EXIF data is not written back whatever the flag says (System.Drawing's encoders here drop it).</summary>
        public ImageFactory(bool preserveExifData)
        {
        }

        /// <summary>Reads the image from a file; the file is not kept open.</summary>
        public ImageFactory Load(string imagePath)
        {
            return Load(new MemoryStream(File.ReadAllBytes(imagePath)));
        }

        /// <summary>Reads the image from the start of the stream; format and quality start anew.</summary>
        public ImageFactory Load(Stream stream)
        {
            Release();
            format = null;
            quality = DefaultQuality;
            if (stream.CanSeek)
            {
                stream.Position = 0;
            }
            source = new MemoryStream();
            stream.CopyTo(source);
            source.Position = 0;
            image = Image.FromStream(source);
            return this;
        }

        /// <summary>The format Save writes; without it the loaded image's own format is kept.</summary>
        public ImageFactory Format(ISupportedImageFormat format)
        {
            this.format = format;
            return this;
        }

        /// <summary>Quality from 1 to 100, used by the encoders that take one (JPEG).</summary>
        public ImageFactory Quality(int percentage)
        {
            quality = Math.Max(1, Math.Min(100, percentage));
            return this;
        }

        /// <summary>Puts the image on a background of the given colour (shows through transparent parts).</summary>
        public ImageFactory BackgroundColor(Color color)
        {
            var flattened = new Bitmap(image.Width, image.Height, PixelFormat.Format32bppArgb);
            using (Graphics graphics = Graphics.FromImage(flattened))
            {
                graphics.Clear(color);
                graphics.DrawImage(image, 0, 0, image.Width, image.Height);
            }
            image.Dispose();
            image = flattened;
            return this;
        }

        /// <summary>Writes the image to a file, making its folder when missing.</summary>
        public ImageFactory Save(string filePath)
        {
            string directory = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }
            using (FileStream stream = File.Create(filePath))
            {
                return Save(stream);
            }
        }

        public ImageFactory Save(Stream stream)
        {
            if (format != null)
            {
                format.Save(stream, image, quality);
            }
            else if (image.RawFormat.Equals(ImageFormat.Jpeg))
            {
                SaveJpeg(stream, image, quality);
            }
            else
            {
                image.Save(stream, image.RawFormat.Equals(ImageFormat.MemoryBmp) ? ImageFormat.Png : image.RawFormat);
            }
            return this;
        }

        internal static void SaveJpeg(Stream stream, Image image, int quality)
        {
            ImageCodecInfo jpegCodec = null;
            foreach (ImageCodecInfo codec in ImageCodecInfo.GetImageEncoders())
            {
                if (codec.FormatID == ImageFormat.Jpeg.Guid)
                {
                    jpegCodec = codec;
                }
            }
            using (var parameters = new EncoderParameters(1))
            {
                parameters.Param[0] = new EncoderParameter(Encoder.Quality, (long)quality);
                image.Save(stream, jpegCodec, parameters);
            }
        }

        private void Release()
        {
            if (image != null)
            {
                image.Dispose();
                image = null;
            }
            if (source != null)
            {
                source.Dispose();
                source = null;
            }
        }

        public void Dispose()
        {
            Release();
        }
    }
}
