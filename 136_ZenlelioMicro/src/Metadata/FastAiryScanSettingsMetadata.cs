/*
 * Holds fast Airy scan settings in two ways: two 2D illumination vectors and a fiber mapping live
 * in private arrays outside the base key store, while the numerical apertures, the
 * bidirectional-correction flag and the sampling mode go through GetValue/SetValue.
 * LoadSingleElement fills the arrays from XML elements the base store does not claim.
 * SaveToXmlCore writes them back or removes their elements, and ClearCore resets them to null.
 * Clone copies the base items first and then the arrays, so a clone shares no array with its
 * source.
 */
using System.Linq;
using System.Windows;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Metadata;

public class FastAiryScanSettingsMetadata : MetadataStore
{
  #region Fields

  /// <summary>
  /// Holds the array exactly as parsed from XML. The property reads only its first two entries, but
  /// SaveToXmlCore writes the whole array back.
  /// </summary>
  private double[] illuminationLinePixels;

  private double[] illuminationLine;

  private int[] fiberMapping;

  #endregion Fields

  #region Properties

  public Vector? IlluminationLinePixels
  {
    get
    {
      // Gives null when nothing is loaded or the array has fewer than two entries. For example, a
      // loaded array {3, 4, 5} yields Vector(3, 4).
      if (illuminationLinePixels != null && illuminationLinePixels.Length > 1)
        return new Vector(illuminationLinePixels[0], illuminationLinePixels[1]);
      return null;
    }
    set
    {
      // Assigning null leaves the stored array unchanged; only ClearCore resets it.
      if (value.HasValue)
      {
        var v = value.Value;
        illuminationLinePixels = [v.X, v.Y];
      }
    }
  }

  public Vector? IlluminationLine
  {
    get
    {
      if (illuminationLine != null && illuminationLine.Length > 1)
        return new Vector(illuminationLine[0], illuminationLine[1]);
      return null;
    }
    set
    {
      // As with IlluminationLinePixels, assigning null keeps the current value.
      if (value.HasValue)
      {
        var v = value.Value;
        illuminationLine = [v.X, v.Y];
      }
    }
  }
  
  public double EffectiveNumericalApertureX
  {
    get { return GetValue(Keys.EffectiveNumericalApertureX, double.NaN); }
    set { SetValue(Keys.EffectiveNumericalApertureX, value); }
  }

  public double EffectiveNumericalApertureY
  {
    get { return GetValue(Keys.EffectiveNumericalApertureY, double.NaN); }
    set { SetValue(Keys.EffectiveNumericalApertureY, value); }
  }

  public int[] FiberMapping
  {
    // The getter returns the stored array itself, so changing its elements changes this store; the
    // setter stores a copy, or null.
    get => fiberMapping;
    set => fiberMapping = value?.ToArray();
  }

  public bool UseOnlineBidiCorrection
  {
    // When no value is stored, the flag reads as true.
    get { return GetValue("UseOnlineBidiCorrection", true); }
    set { SetValue("UseOnlineBidiCorrection", value); }
  }

  public string SamplingMode
  {
    get { return GetValue("SamplingMode", string.Empty); }
    set { SetValue("SamplingMode", value); }
  }

  #endregion Properties

  #region Methods

  public new FastAiryScanSettingsMetadata Clone()
  {
    var store = new FastAiryScanSettingsMetadata();
    AddClonedItems(store);
    // The vectors are copied here because the base clone only covers the key store. FiberMapping
    // is copied through its setter, which stores a separate array.
    store.FiberMapping = FiberMapping;
    if (IlluminationLinePixels.HasValue)
      store.IlluminationLinePixels = new Vector(IlluminationLinePixels.Value.X, IlluminationLinePixels.Value.Y);
    if (IlluminationLine.HasValue)
      store.IlluminationLine = new Vector(IlluminationLine.Value.X, IlluminationLine.Value.Y);
    store.UseOnlineBidiCorrection = UseOnlineBidiCorrection;
    store.SamplingMode = SamplingMode;
    return store;
  }

  protected override bool LoadSingleElement( IXStorage st1 )
  {
    // Let the base store handle first.
    if (base.LoadSingleElement(st1))
      return true;
    var rc = true;
    switch (st1.Name)
    {
      case Keys.IlluminationLinePixels:
        // An element that parses to fewer than two numbers is ignored, but rc stays true, so it
        // still counts as handled and the previous value is kept.
        var ilp = PropertyConverter.GetDoubleArrayFromInvariantString(st1.Value.Trim());
        if (ilp == null || ilp.Length <= 1)
          break;
        illuminationLinePixels = ilp;
        break;

      case Keys.IlluminationLine:
        var il = PropertyConverter.GetDoubleArrayFromInvariantString(st1.Value.Trim());
        if (il == null || il.Length <= 1)
          break;
        illuminationLine = il;
        break;

      case Keys.FiberMapping:
        var fm = PropertyConverter.GetInt32ArrayFromInvariantString(st1.Value.Trim());
        // An empty or unparsable mapping is skipped in the same way.
        if (fm == null || fm.Length == 0)
          break;
        fiberMapping = fm;
        break;
      default:
        rc = false;
        break;
    }

    return rc;
  }

  protected override void ClearCore()
  {
    base.ClearCore();
    illuminationLinePixels = null;
    illuminationLine = null;
    fiberMapping = null;
  }

  protected override void SaveToXmlCore( IXStorage st )
  {
    base.SaveToXmlCore(st);
    if (illuminationLinePixels != null)
      st.SetConvertedElementValue(Keys.IlluminationLinePixels, illuminationLinePixels);
    else
      st.RemoveElement(Keys.IlluminationLinePixels);

    if (illuminationLine != null)
      st.SetConvertedElementValue(Keys.IlluminationLine, illuminationLine);
    else
      st.RemoveElement(Keys.IlluminationLine);

    // The integers are written as a double array, and LoadSingleElement reads them back with the
    // Int32 parser.
    if (fiberMapping != null)
      st.SetConvertedElementValue(Keys.FiberMapping, fiberMapping.Select(f => (double)f).ToArray());
    else
      st.RemoveElement(Keys.FiberMapping);
  }

  #endregion Methods

  private static class Keys
  {
    public const string IlluminationLinePixels = "IlluminationLinePixels";
    public const string IlluminationLine = "IlluminationLine";
    public const string FiberMapping = "FiberMapping";
    /// <summary>
    /// The XML names of the two aperture keys differ from the property names.
    /// </summary>
    public const string EffectiveNumericalApertureX = "EffectiveNA_in_x";
    public const string EffectiveNumericalApertureY = "EffectiveNA_in_y";
  }
}
