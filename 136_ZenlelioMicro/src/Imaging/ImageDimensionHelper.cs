using System;
using System.Resources;
using Zenlelio.Micro.Imaging.Resources;

namespace Zenlelio.Micro.Imaging
{
  /// <summary>
  /// Helper class for the <see cref="ImageDimension"/> enumeration.
  /// </summary>
  public static class ImageDimensionHelper
  {
    /// <summary>
    /// Translate the 0-based value into a ImageDimension.
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static ImageDimension FromInt32(int value)
    {
      // The int is taken as a character code, not a position, so 'X' (88) maps to X while 0 maps
      // to None.
      return FromChar((char)value);
    }

    /// <summary>
    /// Translate the char code into an ImageDimension.
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static ImageDimension FromChar(char value)
    {
      ImageDimension result;
      switch (value)
      {
        case 'X': result = ImageDimension.X;  break;
        case 'Y': result = ImageDimension.Y;  break;
        case 'C': result = ImageDimension.C;  break;
        case 'Z': result = ImageDimension.Z;  break;
        case 'T': result = ImageDimension.T;  break;
        case 'S': result = ImageDimension.S;  break;
        case 'R': result = ImageDimension.R;  break;
        case 'I': result = ImageDimension.I;  break;
        case 'B': result = ImageDimension.B;  break;
        case 'M': result = ImageDimension.M;  break;
        case 'H': result = ImageDimension.H;  break;
        case 'V': result = ImageDimension.V;  break;
        // Any character not listed, including lower-case letters, gives None.
        default:  result = ImageDimension.None; break;
      }
      return result;
    }

    /// <summary>
    /// Translate the ImageDimension into the 0-based value for the index.
    /// </summary>
    /// <param name="dimension"></param>
    /// <returns></returns>
    public static int ToInt32(ImageDimension dimension)
    {
      // Returns the character code, so X yields 88; this round-trips with FromInt32.
      return ToChar(dimension);
    }

    /// <summary>
    /// Translate the ImageDimension into the char for the index.
    /// </summary>
    /// <param name="dimension"></param>
    /// <returns></returns>
    public static char ToChar(ImageDimension dimension)
    {
      char result;
      switch (dimension)
      {
        case ImageDimension.X: result = 'X';  break;
        case ImageDimension.Y: result = 'Y';  break;
        case ImageDimension.C: result = 'C';  break;
        case ImageDimension.Z: result = 'Z';  break;
        case ImageDimension.T: result = 'T';  break;
        case ImageDimension.R: result = 'R';  break;
        case ImageDimension.S: result = 'S';  break;
        case ImageDimension.I: result = 'I';  break;
        case ImageDimension.B: result = 'B';  break;
        case ImageDimension.M: result = 'M';  break;
        case ImageDimension.H: result = 'H';  break;
        case ImageDimension.V: result = 'V';  break;
        // Values without a listed letter are cast straight to a char, so the result depends on the
        // enum's numeric value.
        default: result = (char)dimension; break;
      }
      return result;
    }

    /// <summary>
    /// Translate the ImageDimension into a localized string.
    /// </summary>
    /// <param name="dimension"></param>
    /// <returns></returns>
    public static string GetText(ImageDimension dimension)
    {
      string result;
      switch (dimension)
      {
        // Each entry passes the resource key together with the compiled resource string, used by
        // ConditionalLocalization.
        case ImageDimension.X: result = ConditionalLocalization.GetString("S_X_Position", ResourceStrings.S_X_Position); break;
        case ImageDimension.Y: result = ConditionalLocalization.GetString("S_Y_Position", ResourceStrings.S_Y_Position); break;
        case ImageDimension.Z: result = ConditionalLocalization.GetString("S_Z_Position", ResourceStrings.S_Z_Position); break;
        case ImageDimension.C: result = ConditionalLocalization.GetString("S_Channel", ResourceStrings.S_Channel); break;
        case ImageDimension.T: result = ConditionalLocalization.GetString("S_Time", ResourceStrings.S_Time); break;
        case ImageDimension.S: result = ConditionalLocalization.GetString("S_Scene", ResourceStrings.S_Scene); break;
        case ImageDimension.R: result = ConditionalLocalization.GetString("S_Rotation", ResourceStrings.S_Rotation); break;
        case ImageDimension.H: result = ConditionalLocalization.GetString("S_Phase", ResourceStrings.S_Phase); break;
        case ImageDimension.I: result = ConditionalLocalization.GetString("S_Illumination", ResourceStrings.S_Illumination); break;
        case ImageDimension.V: result = ConditionalLocalization.GetString("S_View", ResourceStrings.S_View); break;
        case ImageDimension.B: result = ConditionalLocalization.GetString("S_Block", ResourceStrings.S_Block); break;
        // M and None have no localized entry here and fall back to the enum name.
        default: result = dimension.ToString(); break;
      }
      return result;
    }

    /// <summary>
    /// Array with all available dimensions.
    /// </summary>
    public static readonly ImageDimension[] AllDimensions = new ImageDimension[]
    {
      ImageDimension.X,
      ImageDimension.Y,
      ImageDimension.Z,
      ImageDimension.C,
      ImageDimension.T,
      ImageDimension.S,
      ImageDimension.R,
      ImageDimension.I,
      ImageDimension.H,
      ImageDimension.B,
      ImageDimension.V,
    };
  }
}
