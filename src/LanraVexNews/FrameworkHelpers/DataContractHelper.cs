/*
 * Converts between objects and JSON text with DataContractJsonSerializer, moving UTF-8 bytes
 * through memory streams. Deserialize and the generic Serialize take the data contract from T,
 * while the non-generic Serialize takes it from the runtime type of the object passed in.
 */
using System.IO;
using System.Text;
using System.Runtime.Serialization.Json;
namespace EvriRen.Modules.LanraVexnews.FrameworkHelpers
{
    public static class DataContractHelper
    {
        public static T Deserialize<T>(string jsonString) 
        {
            // The serializer reads from a stream, not a string, so the whole string is encoded to
            // UTF-8 bytes first.
            MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(jsonString));
            DataContractJsonSerializer deserializer = new DataContractJsonSerializer(typeof(T));

            var _Result = (T)deserializer.ReadObject(stream);
            stream.Close();
            return _Result;
        }

        /// <summary>
        /// T fixes the contract, so objectClass must be compatible with T or serialization fails;
        /// SearchTags calls it as Serialize&lt;ResponseInfo&gt; with a ResponseInfo.
        /// </summary>
        public static string Serialize<T>(this object objectClass)
        {
            MemoryStream stream = new MemoryStream();
            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(T));
            ser.WriteObject(stream, objectClass);
            // ToArray copies out the written bytes before Close releases the stream.
            byte[] json = stream.ToArray();
            stream.Close();
            return Encoding.UTF8.GetString(json, 0, json.Length);
        }

        /// <summary>
        /// As Serialize&lt;T&gt;, with the object's own type as the contract.
        /// </summary>
        public static string Serialize(this object objectClass)
        {
            MemoryStream stream = new MemoryStream();
            // GetType is called on objectClass, so a null argument cannot be serialized this way.
            DataContractJsonSerializer ser = new DataContractJsonSerializer(objectClass.GetType());
            ser.WriteObject(stream, objectClass);
            byte[] json = stream.ToArray();
            stream.Close();
            return Encoding.UTF8.GetString(json, 0, json.Length);
        }
    }
}
