/*
 * Converts between invariant strings and drawing values. The enums BorderEffect, FillStyle,
 * LineDrawStyle and LineEndingsStyle go through EnumConverter, and FontFamily, FontStretch,
 * FontStyle and FontWeight go through the matching WPF converters. Each reader takes a fallback
 * and returns it for null or empty text, or when one of the listed conversion exceptions is
 * caught. Each writer returns invariant text, and every call creates a fresh converter.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace Zenlelio.Micro.Graphics {
  public static class GraphicsPropertyConverter {

    /// <summary>
    /// Empty, null or unparsable text gives the default value; only ArgumentException and FormatException
    /// are caught, so other converter exceptions still propagate.
    /// </summary>
    public static BorderEffect GetBorderEffectFromInvariantString(string value, BorderEffect defaultValue) {
      BorderEffect retVal = defaultValue;
      if (!string.IsNullOrEmpty(value)) {
        try {
          EnumConverter converter = new EnumConverter(typeof(BorderEffect));
          // EnumConverter parses the name without regard to case.
          retVal = (BorderEffect)converter.ConvertFromInvariantString(value);
        } catch (ArgumentException) {
          retVal = defaultValue;
        } catch (FormatException) {
          retVal = defaultValue;
        }
      }
      return retVal;
    }

    /// <summary>
    /// Follows the same rule as the BorderEffect reader.
    /// </summary>
    public static FillStyle GetFillStyleFromInvariantString(string value, FillStyle defaultValue) {
      FillStyle retVal = defaultValue;
      if (!string.IsNullOrEmpty(value)) {
        try {
          EnumConverter converter = new EnumConverter(typeof(FillStyle));
          retVal = (FillStyle)converter.ConvertFromInvariantString(value);
        } catch (ArgumentException) {
          retVal = defaultValue;
        } catch (FormatException) {
          retVal = defaultValue;
        }
      }
      return retVal;
    }

    /// <summary>
    /// Follows the same rule as the BorderEffect reader.
    /// </summary>
    public static LineDrawStyle GetLineDrawStyleFromInvariantString(string value, LineDrawStyle defaultValue) {
      LineDrawStyle retVal = defaultValue;
      if (!string.IsNullOrEmpty(value)) {
        try {
          EnumConverter converter = new EnumConverter(typeof(LineDrawStyle));
          retVal = (LineDrawStyle)converter.ConvertFromInvariantString(value);
        } catch (ArgumentException) {
          retVal = defaultValue;
        } catch (FormatException) {
          retVal = defaultValue;
        }
      }
      return retVal;
    }

    /// <summary>
    /// Follows the same rule as the BorderEffect reader.
    /// </summary>
    public static LineEndingsStyle GetLineEndingsStyleFromInvariantString(string value, LineEndingsStyle defaultValue) {
      LineEndingsStyle retVal = defaultValue;
      if (!string.IsNullOrEmpty(value)) {
        try {
          EnumConverter converter = new EnumConverter(typeof(LineEndingsStyle));
          retVal = (LineEndingsStyle)converter.ConvertFromInvariantString(value);
        } catch (ArgumentException) {
          retVal = defaultValue;
        } catch (FormatException) {
          retVal = defaultValue;
        }
      }
      return retVal;
    }

    /// <summary>
    /// Only ArgumentException is caught here, so a FormatException from the converter propagates to
    /// the caller.
    /// </summary>
    public static FontFamily GetFontFamilyFromInvariantString(string value, FontFamily defaultValue) {
      FontFamily retVal = defaultValue;
      if (!string.IsNullOrEmpty(value)) {
        try {
          FontFamilyConverter converter = new FontFamilyConverter();
          retVal = (FontFamily)converter.ConvertFromInvariantString(value);
        } catch (ArgumentException) {
          retVal = defaultValue;
        }
      }
      return retVal;
    }

    /// <summary>
    /// The font stretch, style and weight readers share the same rule: empty text, an
    /// ArgumentException or a FormatException (unknown name) returns the default.
    /// </summary>
    public static FontStretch GetFontStretchFromInvariantString(string value, FontStretch defaultValue) {
      FontStretch retVal = defaultValue;
      if (!string.IsNullOrEmpty(value)) {
        try {
          FontStretchConverter converter = new FontStretchConverter();
          retVal = (FontStretch)converter.ConvertFromInvariantString(value);
        } catch (ArgumentException) {
          retVal = defaultValue;
        } catch (FormatException) {
          retVal = defaultValue;
        }
      }
      return retVal;
    }

    public static FontStyle GetFontStyleFromInvariantString(string value, FontStyle defaultValue) {
      FontStyle retVal = defaultValue;
      if (!string.IsNullOrEmpty(value)) {
        try {
          FontStyleConverter converter = new FontStyleConverter();
          retVal = (FontStyle)converter.ConvertFromInvariantString(value);
        } catch (ArgumentException) {
          retVal = defaultValue;
        } catch (FormatException) {
          retVal = defaultValue;
        }
      }
      return retVal;
    }

    public static FontWeight GetFontWeightFromInvariantString(string value, FontWeight defaultValue) {
      FontWeight retVal = defaultValue;
      if (!string.IsNullOrEmpty(value)) {
        try {
          FontWeightConverter converter = new FontWeightConverter();
          retVal = (FontWeight)converter.ConvertFromInvariantString(value);
        } catch (ArgumentException) {
          retVal = defaultValue;
        } catch (FormatException) {
          retVal = defaultValue;
        }
      }
      return retVal;
    }

    public static string GetInvariantStringFromFontFamily(FontFamily value) {
      // A null family becomes an empty string, which GetFontFamilyFromInvariantString turns back
      // into its fallback.
      if (value == null) {
        return string.Empty;
      }
      FontFamilyConverter converter = new FontFamilyConverter();
      return converter.ConvertToInvariantString(value);
    }

    /// <summary>
    /// FontWeight is a struct, so no null check is needed; the same holds for FontStretch and
    /// FontStyle.
    /// </summary>
    public static string GetInvariantStringFromFontWeight(FontWeight value) {
      FontWeightConverter converter = new FontWeightConverter();
      return converter.ConvertToInvariantString(value);
    }

    public static string GetInvariantStringFromFontStretch(FontStretch value) {
      FontStretchConverter converter = new FontStretchConverter();
      return converter.ConvertToInvariantString(value);
    }

    public static string GetInvariantStringFromFontStyle(FontStyle value) {
      FontStyleConverter converter = new FontStyleConverter();
      return converter.ConvertToInvariantString(value);
    }

  }
}
