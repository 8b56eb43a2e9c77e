namespace Zenlelio.Micro.Native.Interfaces
{
  using System;
  using System.Collections.Generic;
  using System.Windows.Media.Imaging;

  /// <summary>Information about the movie writer.</summary>
  public class MovieWriterInfo
  {
    /// <summary>Gets or sets the suggested extension.</summary>
    /// <value>The suggested extension.</value>
    public string SuggestedExtension { get; set; }
  }

  /// <summary>Information about the frame to add to the movie.</summary>
  public struct AddFrameInfo
  {
    /// <summary>The bitmap using WPF's Imaging pipeline.</summary>
    public BitmapSource BitmapSource;

    /// <summary>The time stamp associated with the frame.</summary>
    public ulong Timestamp;

    /// <summary>The resize mode to be used if the frame is not the correct size.</summary>
    public MovieResizeMode ResizeMode;

    /// <summary>Initializes a new instance of the <see cref="AddFrameInfo" /> struct.</summary>
    /// <param name="bitmapSource">The bitmap source.</param>
    /// <param name="timeStamp">The time stamp.</param>
    /// <param name="resizeMode">The resize mode.</param>
    public AddFrameInfo(BitmapSource bitmapSource, ulong timeStamp, MovieResizeMode resizeMode)
    {
      this.BitmapSource = bitmapSource;
      this.Timestamp = timeStamp;
      this.ResizeMode = resizeMode;
    }
  }

  /// <summary>Movie writer class information.</summary>
  public struct MovieWriterClassInfo
  {
    /// <summary>Clears this instance's members to their default value.</summary>
    public void Clear()
    {
      this.ClsId = Guid.Empty;
      // Chained assignment sets all three strings to null in one statement.
      this.WriterType = this.DisplayName = this.SuggestedExtension = null;
      this.FixedFormats = null;
      // FreeFormatLimits is a struct field, so Clear mutates it in place; the same call on a copy
      // would leave this instance unchanged.
      this.FreeFormatLimits.Clear();
    }

    /// <summary>The unique identifier associated with the COM interface.</summary>
    public Guid ClsId;

    /// <summary>Type of the movie writer.</summary>
    public string WriterType;

    /// <summary>Display information for the movie writer.</summary>
    public string DisplayName;

    /// <summary>The suggested extension for this movie writer.</summary>
    public string SuggestedExtension;

    /// <summary>The fixed formats supported.</summary>
    public List<MovieWriterVideoInfo> FixedFormats;

    /// <summary>The free format limits.</summary>
    public MovieWriterFreeVideoInfo FreeFormatLimits;
  }

  /// <summary>Information about the free format video.</summary>
  public struct MovieWriterFreeVideoInfo
  {
    /// <summary>The minimum width of the video.</summary>
    public int MinWidth;

    /// <summary>The maximum width of the video.</summary>
    public int MaxWidth;

    /// <summary>The minimum height of the video.</summary>
    public int MinHeight;

    /// <summary>The maximum height of the video.</summary>
    public int MaxHeight;

    /// <summary>The minimum frame duration of the video.</summary>
    public int MinFrameDuration;

    /// <summary>The maximum frame duration of the video.</summary>
    public int MaxFrameDuration;

    /// <summary>Determines whether this instance is valid. Must have a valid width range.</summary>
    /// <returns>
    ///   <c>true</c> if this instance is valid; otherwise, <c>false</c>.</returns>
    public bool IsValid()
    {
      // Only the width range is checked; height and frame duration limits play no part in
      // validity. For example, Min 0 and Max 0 is invalid, while Min 16 and Max 1920 is valid.
      if (this.MinWidth > this.MaxWidth || this.MaxWidth <= 0)
      {
        return false;
      }

      return true;
    }

    /// <summary>Clears this instance's members to their default value.</summary>
    public void Clear()
    {
      // Clearing leaves height and duration untouched and relies on the zeroed width range alone
      // to mark the limits unusable.
      this.SetInvalid();
    }

    /// <summary>Sets the instance to be invalid.</summary>
    public void SetInvalid()
    {
      // Setting MaxWidth to 0 is enough to make IsValid return false, whatever the other fields
      // hold.
      this.MinWidth = this.MaxWidth = 0;
    }
  }

  /// <summary>Initialization options.</summary>
  public class MovieWriterInitOptions
  {
    /// <summary>Gets or sets the width.</summary>
    /// <value>The width.</value>
    public int Width { get; set; }

    /// <summary>Gets or sets the height.</summary>
    /// <value>The height.</value>
    public int Height { get; set; }

    /// <summary>Gets or sets the duration of the frame.</summary>
    /// <value>The duration of the frame.</value>
    public int FrameDuration { get; set; }

    /// <summary>Gets or sets the path name of the file.</summary>
    /// <value>The path name of the file.</value>
    public string FileName { get; set; }

    /// <summary>Gets or sets a value indicating whether to overwrite existing file if it exists.</summary>
    /// <value>
    ///   <c>true</c> to overwrite existing file; otherwise <c>false</c>.</value>
    public bool OverwriteExistingFile { get; set; }
  }

  /// <summary>Encapsulates the movie init options with quality.</summary>
  public class MovieWriterInitOptionsQuality : MovieWriterInitOptions
  {
    /// <summary>Gets or sets the quality.</summary>
    /// <value>The quality.</value>
    public int Quality { get; set; }
  }

  /// <summary>Information about the video.</summary>
  public struct MovieWriterVideoInfo
  {
    /// <summary>The width.</summary>
    public int Width;

    /// <summary>The height.</summary>
    public int Height;

    /// <summary>The duration of the frame.</summary>
    public int FrameDuration;

    /// <summary>Gets or sets the aspect ratio.</summary>
    /// <value>The aspect ratio.</value>
    public MovieAspectRatio AspectRatio { get; set; }
  }
}
