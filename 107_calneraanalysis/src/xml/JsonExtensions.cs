/*
 * Short helpers that pair a property name with its value on a JsonWriter, and read typed values
 * back from a JObject. Colors are stored as HTML color strings, and ColorMode values are read back
 * as integers.
 */
using System.Drawing;
using calnera.analysis.core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace calnera.analysis.xml;

internal static class JsonExtensions
{
  public static void WriteString(this JsonWriter writer, string name, string value)
  {
    writer.WritePropertyName(name);
    writer.WriteValue(value);
  }

  public static void WriteInt(this JsonWriter writer, string name, int value)
  {
    writer.WritePropertyName(name);
    writer.WriteValue(value);
  }

  public static void WriteBool(this JsonWriter writer, string name, bool value)
  {
    writer.WritePropertyName(name);
    writer.WriteValue(value);
  }

  /// <summary>
  /// The value goes through the object overload of WriteValue, and ColorModeValue reads the
  /// property back as an int and casts it.
  /// </summary>
  public static void WriteEnum<EnumType>(this JsonWriter writer, string name, EnumType value)
  {
    writer.WritePropertyName(name);
    writer.WriteValue(value);
  }

  /// <summary>
  /// ColorTranslator.ToHtml gives a known color's name or a #RRGGBB string, so the alpha channel is
  /// not kept.
  /// </summary>
  public static void WriteColor(this JsonWriter writer, string name, Color value)
  {
    WriteString(writer, name, ColorTranslator.ToHtml(value));
  }

  public static ColorMode ColorModeValue(this JObject jObject, string name)
  {
    return (ColorMode)jObject.Value<int>(name);
  }

  public static Color ColorValue(this JObject jObject, string name)
  {
    return ColorTranslator.FromHtml(jObject.Value<string>(name));
  }

  /// <summary>
  /// A null token, or one with no child values such as a plain JValue, gives a new empty array. Any
  /// other token is cast, which throws if it is not a JArray, for example a JObject with
  /// properties.
  /// </summary>
  public static JArray ToJArray(this JToken? token)
  {
    if (token is null || !token.HasValues)
        return [];
    return (JArray)token;
  }

}
