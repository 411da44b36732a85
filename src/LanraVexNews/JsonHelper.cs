using Newtonsoft.Json;
using Newtonsoft.Json.Schema;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json.Linq;
namespace EvriRen.Modules.LanraVexNews
{
    /// <summary>
    /// Serialize and Deserialize share the same settings: null members are skipped and dates use
    /// the ISO 8601 format.
    /// </summary>
    public static class JsonHelper
    {
        /// <summary>
        /// Method deserializes json string
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="jsonString"></param>
        /// <returns></returns>
        public static T Deserialize<T>(string jsonString)
        {
            //Create settings
            var serialization_settings = new JsonSerializerSettings();
            // With Ignore, a JSON null leaves the target member at its default instead of setting
            // it.
            serialization_settings.NullValueHandling = NullValueHandling.Ignore;
            serialization_settings.DateFormatHandling = DateFormatHandling.IsoDateFormat;

            //Make deserialization
            return JsonConvert.DeserializeObject<T>(jsonString, serialization_settings);
        }

        /// <summary>
        /// Method to serialize c# object to json string
        /// </summary>
        /// <param name="objectClass"></param>
        /// <returns></returns>
        public static string Serialize(object objectClass)
        {
            //Create settings
            var serialization_settings = new JsonSerializerSettings();
            // Null members are left out of the output, so a reader must treat a missing key as
            // null.
            serialization_settings.NullValueHandling = NullValueHandling.Ignore;
            serialization_settings.DateFormatHandling = DateFormatHandling.IsoDateFormat;

            //Make serialization
            return JsonConvert.SerializeObject(objectClass, Newtonsoft.Json.Formatting.None, serialization_settings);
        }

        /// <summary>
        /// Parses String with Json Schema and insert its value into object
        /// </summary>
        /// <typeparam name="T">the type of return object</typeparam>
        /// <param name="json">Json String object</param>
        /// <param name="schema">Json Schema string</param>
        /// <param name="objectInstance">object with schema properties</param>
        /// <returns></returns>
        public static bool TryParseJson<T>(this string json, string schema, out T objectInstance)
        {
            //Check if string start with { or [
            if (    (json.StartsWith("{") && json.EndsWith("}"))
                ||  (json.StartsWith("[") && json.EndsWith("]")))
            {
                // Reached only for text that starts and ends with matching braces or brackets;
                // surrounding whitespace fails that check. A null json throws before this try.
                try
                {
                    JsonSchema schemaObject = JsonSchema.Parse(schema);
                    // JToken.Parse accepts both object and array text.
                    JToken jsonObject = JToken.Parse(json);
                    if (jsonObject.IsValid(schemaObject))
                    {
                        //Deserialize json into object
                        objectInstance = JsonConvert.DeserializeObject<T>(json);
                        return true;
                    }
                }
                catch { }
            }
            // Every failure path ends here, including parse and schema errors swallowed by the
            // empty catch.
            objectInstance = default(T);
            return false;
        }
    }
}
