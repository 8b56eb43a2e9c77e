using System;
using System.Diagnostics.CodeAnalysis;

namespace Zenlelio.Micro.Imaging
{
  internal static class ImageInterfaceExtensions
  {
    /// <summary>
    /// Get the pixel type for a specific channel.
    /// </summary>
    /// <param name="image">The image.</param>
    /// <param name="bounds">Subset bounds.</param>
    /// <param name="c">The index of the channel.</param>
    /// <returns></returns>
    [SuppressMessage("Microsoft.ApiDesignGuidelines", "CA1062:Validate the arguments of public methods", MessageId = "0"), SuppressMessage("Microsoft.ApiDesignGuidelines", "CA1062:Validate arguments of 2 'public' method(s)", MessageId = "0", Justification = "We know the calling methods has already verified the parameter")]
    public static PixelType? GetPixelType(this IImage image, [MaybeNull] SubsetBounds bounds, int c)
    {
      if (image is null)
      {
        throw new ArgumentNullException(nameof(image));
      }

      // Works on a copy so the caller's bounds are never changed; null bounds start from a fresh
      // SubsetBounds.
      SubsetBounds b = bounds?.Clone() ?? new SubsetBounds();
      b.StartC = c;
      // Restricts the request to the single channel c while keeping the other dimensions from the
      // bounds.
      b.SizeC = 1;

      ImageAccessor accessor = image.CreateAccessor(b);
      ImageSubBlock? block = accessor.FirstPixelSubBlock;

      // Returns null when the accessor finds no pixel sub-block for these bounds.
      return block?.PixelType;
    }

    /// <summary>
    /// Get the pixel type for a specific channel.
    /// </summary>
    /// <param name="image">The image.</param>
    /// <param name="c">The index of the channel.</param>
    /// <returns></returns>
    public static PixelType? GetPixelType(this IImage image, int c)
    {
      return image.GetPixelType(null, c);
    }
  }
}
