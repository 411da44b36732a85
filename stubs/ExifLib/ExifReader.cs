// Stand-in for ExifLib (EXIF reader library; reads the tags for real from System.Drawing's property items): only what the module calls.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text;

namespace ExifLib
{
    /// <summary>
    /// Reads the EXIF tags of an image file, which stays open until the reader is disposed (the
    /// file is opened by name: System.Drawing under Mono reads the tags only so).
    /// </summary>
    public sealed class ExifReader : IDisposable
    {
        private readonly Image image;

        public ExifReader(string fileName)
        {
            image = Image.FromFile(fileName);
        }

        /// <summary>
        /// Gives the tag's value: text as string, SHORT as ushort, LONG as uint, RATIONAL as
        /// double, and a list of several values as an array (GPS positions are double[3]:
        /// degrees, minutes, seconds). Returns false when the image has no such tag or the value
        /// does not fit T.
        /// </summary>
        public bool GetTagValue<T>(ExifTags tag, out T result)
        {
            result = default(T);
            PropertyItem item = Find((int)tag);
            if (item == null || item.Value == null)
            {
                return false;
            }

            object value = Decode(item);
            if (value is T)
            {
                result = (T)value;
                return true;
            }
            if (value is Array || typeof(T).IsArray)
            {
                return false;
            }
            try
            {
                result = (T)Convert.ChangeType(value, typeof(T));
                return true;
            }
            catch (InvalidCastException)
            {
                return false;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        private PropertyItem Find(int id)
        {
            foreach (int itemId in image.PropertyIdList)
            {
                if (itemId == id)
                {
                    return image.GetPropertyItem(id);
                }
            }
            return null;
        }

        private static object Decode(PropertyItem item)
        {
            byte[] bytes = item.Value;
            switch (item.Type)
            {
                case 2: // ASCII, ends with a zero byte
                    return Encoding.ASCII.GetString(bytes).TrimEnd('\0');
                case 3: // SHORT
                    return Many(bytes.Length / 2, i => BitConverter.ToUInt16(bytes, i * 2));
                case 4: // LONG
                    return Many(bytes.Length / 4, i => BitConverter.ToUInt32(bytes, i * 4));
                case 5: // RATIONAL: two LONGs
                    return Many(bytes.Length / 8, i => Ratio(BitConverter.ToUInt32(bytes, i * 8), BitConverter.ToUInt32(bytes, i * 8 + 4)));
                case 9: // SLONG
                    return Many(bytes.Length / 4, i => BitConverter.ToInt32(bytes, i * 4));
                case 10: // SRATIONAL: two SLONGs
                    return Many(bytes.Length / 8, i => Ratio(BitConverter.ToInt32(bytes, i * 8), BitConverter.ToInt32(bytes, i * 8 + 4)));
                default: // BYTE, UNDEFINED
                    return bytes;
            }
        }

        private static double Ratio(double numerator, double denominator)
        {
            return denominator == 0 ? 0 : numerator / denominator;
        }

        private static object Many<TValue>(int count, Func<int, TValue> read)
        {
            if (count == 1)
            {
                return read(0);
            }
            var values = new TValue[count];
            for (int i = 0; i < count; i++)
            {
                values[i] = read(i);
            }
            return values;
        }

        public void Dispose()
        {
            image.Dispose();
        }
    }
}
