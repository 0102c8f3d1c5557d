using System;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace CYMENIA.IO.Json.Converters
{
    /// <summary>
    /// Stores a Size as the text "width,height" with both dimensions rounded to whole numbers.
    /// </summary>
    public class SizeIntegerConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Size);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // The JSON token must be a string; any other token type makes the cast throw.
            var stringValue = (string)reader.Value;
            var tokens = stringValue.Split(',');
            // Parsing uses the current culture, and text with fewer than two comma-separated parts
            // throws an index error.
            var width = Convert.ToDouble(tokens[0]);
            var height = Convert.ToDouble(tokens[1]);
            return new Size(width, height);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var size = (Size)value;
            // Convert.ToInt32 rounds half to even, so 10.5 is written as 10, and values outside
            // the int range throw.
            writer.WriteValue($"{Convert.ToInt32(size.Width)},{Convert.ToInt32(size.Height)}");
        }
    }
}
