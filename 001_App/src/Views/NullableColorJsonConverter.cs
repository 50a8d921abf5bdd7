/*
 * Reads and writes nullable Avalonia colours as JSON strings. When Color.TryParse rejects the
 * text, the existing value is kept, or null is returned if there is none. A null colour is written
 * as an empty string, because Nullable.ToString returns that when no value is present.
 */
using System;
using Avalonia.Media;
using Newtonsoft.Json;

namespace Views
{
    public class NullableColorJsonConverter : JsonConverter<Nullable<Color>>
    {
        public override Color? ReadJson(JsonReader reader, Type objectType, Nullable<Color> existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            Color parsed;
            if (Color.TryParse((string)reader.Value, out parsed))
            {
                var color = new Color?(parsed);
                return color;
            }

            if (hasExistingValue)
            {
                return existingValue;
            }

            return null;
        }

        public override void WriteJson(JsonWriter writer, Nullable<Color> value, JsonSerializer serializer)
        {
            writer.WriteValue(value.ToString());
        }
    }
}
