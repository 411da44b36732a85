/*
 * Converts objects to and from XML text with XmlSerializer and writes an XmlDocument to a file as
 * UTF-8. The overload that takes a root element name reuses serializers from a static concurrent
 * cache shared across threads. The plain Deserialize overload and Serialize build a new serializer
 * on every call.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace EvriRen.Modules.LanraVexNews
{
    public static class XmlHelper
    {
        /// <summary>
        /// The key pairs the target type with the root element name, so one type read under two
        /// root names gets two cached serializers.
        /// </summary>
        private static readonly ConcurrentDictionary<System.Tuple<System.Type, string>, XmlSerializer> RootSerializers =
            new ConcurrentDictionary<System.Tuple<System.Type, string>, XmlSerializer>();

        public static T Deserialize<T>(string xmlString)
        {
            T returnVal;

            // Expects the root element name that T's own XML mapping gives.
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (StringReader reader = new StringReader(xmlString))
            {
                returnVal = (T)serializer.Deserialize(reader);
            }

            return returnVal;
        }

        public static T Deserialize<T>(string xmlString, string xmlRootAttribute)
        {
            T returnVal;

            // For example, two calls to Deserialize<T> with "items" share one serializer, while a
            // call with "item" builds and caches another. Under a race the factory may run twice,
            // but only one result is kept.
            XmlSerializer serializer = RootSerializers.GetOrAdd(
                System.Tuple.Create(typeof(T), xmlRootAttribute),
                key => new XmlSerializer(key.Item1, new XmlRootAttribute(key.Item2)));

            using (StringReader reader = new StringReader(xmlString))
            {
                returnVal = (T)serializer.Deserialize(reader);
            }

            return returnVal;
        }

        public static string Serialize(object dataToSerialize)
        {
            string returnVal;

            // A null input yields null instead of an exception.
            if (dataToSerialize == null)
            {
                returnVal = null;
            }
            else
            {
                using (StringWriter stringWriter = new StringWriter())
                {
                    // Uses the runtime type, so members of a derived class are written too.
                    XmlSerializer serializer = new XmlSerializer(dataToSerialize.GetType());
                    serializer.Serialize(stringWriter, dataToSerialize);
                    // StringWriter is UTF-16, so the XML declaration in the returned text names
                    // utf-16.
                    returnVal = stringWriter.ToString();
                }
            }

            return returnVal;
        }

        public static void SaveFile(string absolutePath, XmlDocument xmlDocument)
        {
            // A null document returns without creating or touching the file.
            if (xmlDocument == null)
            {
                return;
            }

            string xmlPath = absolutePath;

            // Writes an XML declaration naming UTF-8, and Document conformance requires exactly
            // one root element.
            XmlWriterSettings settings = new XmlWriterSettings
            {
                OmitXmlDeclaration = false,
                ConformanceLevel = ConformanceLevel.Document,
                Encoding = System.Text.Encoding.UTF8
            };

            // Creates or overwrites the file at the path, and disposing the writer flushes and
            // closes it.
            using (XmlWriter writer = XmlWriter.Create(xmlPath, settings))
                xmlDocument.Save(writer);
        }
    }
}
