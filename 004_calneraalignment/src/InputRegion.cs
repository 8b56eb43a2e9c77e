using calnera.ImageAbstraction;

namespace calnera.alignment
{
  /// <summary>
  /// Where a tile's pixels come from: reads one channel of the tile into a buffer.
  /// </summary>
  public interface InputRegion
  {
    int getNumChannels();

    void ReadImageData(Tile tile, ImageBuffer imageBuffer, int channel);
  }
}
