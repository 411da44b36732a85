// Stand-in for ImageProcessor (image library; the work is handed on to System.Drawing): only what the module calls.
using System.Drawing;
using System.IO;

namespace ImageProcessor.Imaging.Formats
{
    /// <summary>An output format that ImageFactory.Format takes.</summary>
    public interface ISupportedImageFormat
    {
        /// <summary>Encodes the image into the stream; quality runs from 1 to 100.</summary>
        void Save(Stream stream, Image image, int quality);
    }
}
