/*
 * Once registered with Newtonsoft.Json, this converter makes versions appear in JSON as strings
 * and rebuilds them through BasicVersion.Parse.
 */
using System;
using Newtonsoft.Json;
using CYMENIA.Common.Util;

namespace CYMENIA.Services.Firmware
{
    /// <summary>
    /// Reads and writes a BasicVersion as its dotted string ("1.4.4"); a JSON null stays null.
    /// </summary>
    public class BasicVersionConverter : JsonConverter<BasicVersion>
    {
        public override BasicVersion ReadJson(JsonReader reader, Type objectType, BasicVersion existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }
            // The token value is turned into text with the invariant culture, so a version stored
            // as the JSON number 1.4 still reaches Parse as "1.4" on a phone whose culture writes
            // a decimal comma.
            return BasicVersion.Parse(Convert.ToString(reader.Value, System.Globalization.CultureInfo.InvariantCulture));
        }

        public override void WriteJson(JsonWriter writer, BasicVersion value, JsonSerializer serializer)
        {
            if (value == null)
            {
                writer.WriteNull();
                return;
            }
            writer.WriteValue(value.ToString());
        }
    }
}
