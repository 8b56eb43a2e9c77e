/*
 * Reads typed values from XML element attributes using a Try pattern, and writes colors as HTML
 * color strings. GetAttribute returns an empty string for a missing attribute, so each reader
 * treats missing and empty attributes the same way: it returns false and sets a fixed fallback
 * value.
 */
using System.Xml;
using System.Drawing;

namespace calnera.analysis.xml
{
  public static class OperationXMLExtensions
  {
    /// <summary>
    /// When the attribute is missing, value is the empty string, not null.
    /// </summary>
    public static bool TryGetNonEmptyString(this XmlElement element, string key, out string value)
    {
      value = element.GetAttribute(key);
      return !string.IsNullOrEmpty(value);
    }

    public static bool TryGetBoolean(this XmlElement element, string key, out bool value)
    {
      var stateText = element.GetAttribute(key);
      if ( string.IsNullOrEmpty(stateText) )
      {
        value = false;
        return false;
      }

      // bool.TryParse accepts True or false in any letter case but not 1 or 0, and on failure it
      // sets value to false.
      return bool.TryParse(stateText, out value);
    }

    public static bool TryGetEnum<EnumType>(this XmlElement element, string key, out EnumType value)
      where EnumType : struct
    {
      var stateText = element.GetAttribute(key);
      if ( string.IsNullOrEmpty(stateText) )
      {
        value = default;
        return false;
      }

      // Enum.TryParse accepts member names, case-sensitive, and also numeric strings, so "7"
      // parses even if no member has that value.
      return System.Enum.TryParse(stateText, out value);
    }

    public static bool TryGetInteger(this XmlElement element, string key, out int value)
    {
      var stateText = element.GetAttribute(key);
      if ( string.IsNullOrEmpty(stateText) )
      {
         value = 0;
         return false;
      }

      return int.TryParse(stateText, out value);
    }

    public static void SetColor(this XmlElement element, string key, Color value)
    {
      element.SetAttribute(key, ColorTranslator.ToHtml(value));
    }

    /// <summary>
    /// Missing or empty text gives Color.White and false. Any non-empty text returns true, but text
    /// that FromHtml cannot parse throws instead of returning false.
    /// </summary>
    public static bool TryGetColor(this XmlElement element, string key, out Color value)
    {
      var stateText = element.GetAttribute(key);
      if ( string.IsNullOrEmpty(stateText) )
      {
        value = Color.White;
        return false;
      }
      value = ColorTranslator.FromHtml(stateText);
      return true;
    }
  }
}
