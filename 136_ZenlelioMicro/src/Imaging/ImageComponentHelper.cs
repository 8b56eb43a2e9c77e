using System.Collections.Generic;

namespace Zenlelio.Micro.Imaging
{
  /// <summary>
  /// Helper class for the image components.
  /// </summary>
  public static class ImageComponentHelper
  {
    /// <summary>
    /// Gets the image component.
    /// </summary>
    /// <param name="imageComponent">The image component.</param>
    /// <returns></returns>
    public static ImageComponent GetImageComponent(string imageComponent)
    {
      // Matching is exact and case-sensitive, so "red", null or any unknown text all fall through
      // to Gray.
      switch (imageComponent)
      {
        case "Red": return ImageComponent.Red;
        case "Green": return ImageComponent.Green;
        case "Blue": return ImageComponent.Blue;
        // Gray is the fallback for every unrecognised name, so a failed parse cannot be told apart
        // from a real "Gray".
        default: return ImageComponent.Gray;
      }
    }

    /// <summary>
    /// Gets the image component.
    /// </summary>
    /// <param name="imageComponent">The image component.</param>
    /// <returns></returns>
    public static string GetImageComponent(ImageComponent imageComponent)
    {
      switch (imageComponent)
      {
        case ImageComponent.Red: return "Red";
        case ImageComponent.Green: return "Green";
        case ImageComponent.Blue: return "Blue";
        // Gray, like any other value not listed, maps to an empty string rather than "Gray", so
        // this is not the inverse of the string overload.
        default: return string.Empty;
      }
    }


    /// <summary>
    /// Returns a list of the image components.
    /// </summary>
    /// <param name="isColor">if set to <c>true</c> [is color].</param>
    /// <returns></returns>
    public static List<ImageComponent> GetImageComponents(bool isColor)
    {
      List<ImageComponent> imageComponents = new List<ImageComponent>();
      // Gray is always first, and for colour images it is followed by Red, Green, Blue in that
      // order.
      imageComponents.Add(ImageComponent.Gray);
      if (isColor)
      {
        imageComponents.Add(ImageComponent.Red);
        imageComponents.Add(ImageComponent.Green);
        imageComponents.Add(ImageComponent.Blue);
      }
      return imageComponents;
    }


    /// <summary>
    /// Returns a list of the image component names.
    /// </summary>
    /// <param name="isColor">if set to <c>true</c> [is color].</param>
    /// <returns></returns>
    public static List<string> GetImageComponentNames(bool isColor)
    {
      List<string> imageComponentNames = new List<string>();
      // Keeps the same order as GetImageComponents, so an index into one list matches the other.
      imageComponentNames.Add("Gray");
      if (isColor)
      {
        imageComponentNames.Add("Red");
        imageComponentNames.Add("Green");
        imageComponentNames.Add("Blue");
      }
      return imageComponentNames;
    }
  }
}
