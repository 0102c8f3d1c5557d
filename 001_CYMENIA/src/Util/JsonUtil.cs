using System.IO;
using Newtonsoft.Json;
using CYMENIA.Common.Diagnostics;

namespace CYMENIA.Util
{
    /// <summary>
    /// JSON text for values stored inside database columns. Uses its own plain settings, so the
    /// process-wide JsonConvert defaults (set by the file storage) do not change the stored form.
    /// </summary>
    public static class JsonUtil
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings();

        public static string SerializeJsonIntoString(object value)
        {
            using (var writer = new StringWriter())
            {
                JsonSerializer.Create(Settings).Serialize(writer, value);
                return writer.ToString();
            }
        }

        /// <summary>
        /// defaultValue for null or empty text, text that does not parse, or a JSON null.
        /// </summary>
        public static T DeserializeJsonFromString<T>(string json, T defaultValue)
        {
            if (string.IsNullOrEmpty(json)) return defaultValue;
            try
            {
                using (var reader = new StringReader(json))
                {
                    var result = (T)JsonSerializer.Create(Settings).Deserialize(reader, typeof(T));
                    return result == null ? defaultValue : result;
                }
            }
            catch (JsonException ex)
            {
                Log.Warning(typeof(T).Name + ": can not deserialize stored JSON; " + ex.Message);
                return defaultValue;
            }
        }
    }
}
