using calnera.data.transformation.geometry;

namespace calnera.data.transformation.util
{
  public partial class ScopeVolumeData
  {
    /// <summary>
    /// Sets the volume's box: origin and size in pixels (the volume fusion's zoom scales it).
    /// </summary>
    public void setVolume( int x, int y, int z, int width, int height, int depth )
    {
      m_volume = new BoxInt( x, y, z, x + width, y + height, z + depth );
    }

    /// <summary>
    /// Sets the size of a pixel along x, y and z.
    /// </summary>
    public void setPixelSize( double x, double y, double z )
    {
      m_pixelSize = new TripletDouble( x, y, z );
    }
  }
}
