/*
 * Json.NET converter that stores a MatrixWrapper as one comma-separated string and reads it back
 * through the wrapper's string constructor.
 */
using System;
using SharpDX;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Diagnostics.CodeAnalysis;

namespace calnera.eveviewer.bookmarks
{
    internal class Matrix3DConverter : JsonConverter
    {
        #region Methods

        public override bool CanConvert(Type objectType)
        {
            if (objectType == typeof(MatrixWrapper))
            {
                return true;
            }

            return false;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.String)
            {
                return new MatrixWrapper(((string)reader.Value));
            }

            // Any token that is not a string, JSON null included, yields null.
            return null;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            MatrixWrapper matrix = value as MatrixWrapper;
            if (matrix == null)
            {
                return;
            }

            // Wrapping the text in a JToken writes it as a JSON string value. A null wrapper
            // writes nothing.
            JToken t = JToken.FromObject(matrix.ToString(), serializer);
            t.WriteTo(writer);
        } 

        #endregion Methods
    }
}
