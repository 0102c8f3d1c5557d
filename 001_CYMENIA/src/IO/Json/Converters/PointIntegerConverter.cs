/*
 * Lets Json.NET store a Xamarin.Forms Point as one "x,y" string. Writing rounds each coordinate to
 * the nearest integer, with halves going to the even neighbour, so (2.5, 3.5) is written as "2,4".
 * Reading parses both parts back as doubles in the current culture.
 */
using System;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace CYMENIA.IO.Json.Converters
{
    public class PointIntegerConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Point);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var stringValue = (string)reader.Value;
            var tokens = stringValue.Split(',');
            var x = Convert.ToDouble(tokens[0]);
            var y = Convert.ToDouble(tokens[1]);
            return new Point(x, y);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var point = (Point)value;
            writer.WriteValue($"{Convert.ToInt32(point.X)},{Convert.ToInt32(point.Y)}");
        }
    }
}
