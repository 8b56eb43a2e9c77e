using System;
using System.Collections.Specialized;

namespace calnera.data.transformation
{
  /// <summary>A set of dependencies efficiently stored in a 32 bit integer</summary>
  public class PropertyDependencySet
  {
    #region Properties

    /// <summary>gets or sets a boolean value whether any dependency is set</summary>
    /// <returns>a boolean value</returns>
    public bool isSet
    {
      get
      {
        return (bitVector.Data != 0);
      }
      set
      {
        // Setting true sets all 32 bits, including ones not mapped to any dependency, so isSet
        // reports true for any bit.
        if (value)
          bitVector = new BitVector32(-1);
        else
          bitVector = new BitVector32(0);
      }
    }

    int getMask(PropertyDependency dependency)
    {
      // Unknown dependencies fall back to the Document bit.
      int mask = 1 << 0;
      switch (dependency)
      {
        case PropertyDependency.Document: mask = 1 << 0; break;
        case PropertyDependency.Scope:
        case PropertyDependency.Image:
        case PropertyDependency.DataSetResolution: mask = 1 << 1; break;
        case PropertyDependency.Range:
        case PropertyDependency.RANGE:
        case PropertyDependency.ZRANGE:
        case PropertyDependency.ZRANGEPOS:
        case PropertyDependency.ZRANGENEG:
        case PropertyDependency.DataSetBounds:
        case PropertyDependency.DataSetPlaneNumber: mask = 1 << 2; break;
        case PropertyDependency.Channels: mask = 1 << 3; break;
        case PropertyDependency.Annotations:
        case PropertyDependency.Track: mask = 1 << 4; break;
      }
      return mask;
    }

    /// <summary>gets or sets a boolean value whether Change Events of the specified type should be propagated</summary>
    /// <returns>a boolean value</returns>
    /// <param name="dependency">the dependency to test</param>
    public bool this[PropertyDependency dependency]
    {
      get
      {
        // The BitVector32 indexer takes a bit mask, not a bit position.
        return bitVector[getMask(dependency)];
      }
      set
      {
        bitVector[getMask(dependency)] = value;
      }
    }
    #endregion

    #region Members

    BitVector32 bitVector = new BitVector32(0);

    #endregion
  }
}
