namespace Zenlelio.Micro.Imaging.View
{
  /// <summary>
  /// Defines a new image by subset of the old image.
  /// </summary>
  public class ImageSubsetDefinition
  {
    private SubsetBounds bounds = new SubsetBounds();

    public ImageSubsetDefinition(SubsetBounds bounds)
    {
      // The given bounds are stored as they are, replacing the default instance; a null value
      // makes the Start and Size properties throw.
      this.bounds = bounds;
    }

    public SubsetBounds Bounds
    {
      get
      {
        return this.bounds;
      }
    }
    
    public int StartT
    {
      get
      {
        return this.bounds.StartT;
      }
    }

    public int SizeT
    {
      get
      {
        return this.bounds.SizeT;
      }
    }

    public int StartC
    {
      get
      {
        return this.bounds.StartC;
      }
    }

    public int SizeC
    {
      get
      {
        return this.bounds.SizeC;
      }
    }
  }

  /// <summary>
  /// Pixel info nestest a pixel by its pixel value and the calculated display values.
  /// </summary>
  public class PixelInfo
  {
    private ChannelSetting channel;
    private IPixel         pixel;

    public PixelInfo(IPixel pixel, ChannelSetting channel)
    {
      this.pixel   = pixel;
      this.channel = channel;
    }

    public ChannelSetting ChannelSetting { get { return this.channel; } }

    public IPixel Pixel { get { return this.pixel; } }

    public override string ToString()
    {
      // A null pixel prints a fixed placeholder instead of throwing.
      return this.pixel == null ? "Empty PixelInfo" : this.pixel.ToString();
    }

    public PixelInfo Clone()
    {
      // Unlike ToString, this throws if the pixel or channel is null.
      return new PixelInfo((IPixel)this.Pixel.DeepClone(), this.ChannelSetting.Clone());
    }
  }
}
