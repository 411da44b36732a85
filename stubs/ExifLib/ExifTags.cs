// Stand-in for ExifLib (EXIF reader library; reads the tags for real from System.Drawing's property items): only what the module calls.
namespace ExifLib
{
    /// <summary>EXIF tags, numbered by their EXIF (and GPS) tag ids.</summary>
    public enum ExifTags
    {
        GPSLatitudeRef = 0x0001,
        GPSLatitude = 0x0002,
        GPSLongitudeRef = 0x0003,
        GPSLongitude = 0x0004,
        Make = 0x010F,
        Model = 0x0110,
        Orientation = 0x0112,
        DateTimeOriginal = 0x9003
    }
}
