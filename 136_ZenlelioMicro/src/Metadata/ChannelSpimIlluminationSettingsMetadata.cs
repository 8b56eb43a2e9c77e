using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Metadata;

/// <summary>
/// Metadata store for lightsheet illumination settings.
/// </summary>
/// <remarks>
/// Implements the ICML schema for channel/SPIMIlluminationSettings.
/// </remarks>
public class ChannelSpimIlluminationSettingsMetadata : MetadataStore
{
  #region Fields

  // These elements are created only if they are explicitly requested.
  private ObjectReference cylinderLensRef;
  /// <summary>
  /// These three child settings and the cylinder lens reference stay null until first accessed, so
  /// the Has... properties can tell "never set" apart from "set to defaults".
  /// </summary>
  private InstrumentObjectiveSettingsMetadata illuminationObjectiveSettings;
  private ChannelSpimIlluminationResonanceScannerSettingsMetadata resonanceScannerSettings;
  private ChannelSpimIlluminationGalvoScannerSettingsMetadata galvoScannerSettings;

  #endregion Fields

  #region Properties

  /// <summary>
  /// Gets a value indicating whether the NALightSheet value is available.
  /// </summary>
  public bool HasNALightSheet
  {
    // A stored NaN counts as absent, so assigning double.NaN to NALightSheet clears availability
    // without removing the key.
    get { return HasValue(ChannelSpimIlluminationSettingsKeys.NALightSheet) && !double.IsNaN(NALightSheet); }
  }

  /// <summary>
  /// Gets or sets the numeric aperture of the illumination optics.
  ///
  /// This is a dimensionless quantity.
  /// </summary>
  public double NALightSheet
  {
    get { return GetValue(ChannelSpimIlluminationSettingsKeys.NALightSheet, double.NaN); }
    set { SetValue(ChannelSpimIlluminationSettingsKeys.NALightSheet, value); }
  }

  /// <summary>
  /// Gets a value indicating whether the BeamType value is available.
  /// </summary>
  public bool HasBeamType
  {
    // An empty string counts as absent, just like a missing key.
    get { return HasValue(ChannelSpimIlluminationSettingsKeys.BeamType) && !string.IsNullOrEmpty(BeamType); }
  }

  /// <summary>
  /// Gets or sets the beam type of the light sheet.
  /// </summary>
  public string BeamType
  {
    get { return GetValue(ChannelSpimIlluminationSettingsKeys.BeamType, (string)null); }
    set { SetValue(ChannelSpimIlluminationSettingsKeys.BeamType, value); }
  }

  /// <summary>
  /// Gets or sets the settings of the cylinder lens that generates the lightsheet.
  /// </summary>
  public ObjectReference CylinderLensRef
  {
    get
    {
      // Reading this property creates the reference, which makes HasCylinderLensRef true; check
      // HasCylinderLensRef first to avoid that side effect.
      if (cylinderLensRef == null)
        cylinderLensRef = new ObjectReference();
      return cylinderLensRef;
    }
    set { cylinderLensRef = value; }
  }

  /// <summary>
  /// Gets a value indicating whether the CylinderLensRef object has been initialized.
  /// </summary>
  public bool HasCylinderLensRef
  {
    // True even when the reference holds no Id, unlike HasLightSourceRef on the light source
    // settings.
    get { return cylinderLensRef != null; }
  }

  /// <summary>
  /// Gets a value indicating whether an <see cref="InstrumentObjectiveSettingsMetadata"/> object has been initialized and is available.
  /// </summary>
  public bool HasIlluminationObjectiveSettings
  {
    get { return illuminationObjectiveSettings != null; }
  }

  /// <summary>
  /// Gets the <see cref="InstrumentObjectiveSettingsMetadata"/> object that represents the settings for the illumination objective.
  /// </summary>
  /// <remarks>
  /// This object gets initialized as soon as a get method is invoked.
  /// </remarks>
  public InstrumentObjectiveSettingsMetadata IlluminationObjectiveSettings
  {
    get
    {
      // Any read, including from LoadSingleElement, creates the object, and from then on it is
      // saved to XML even if left empty.
      if (illuminationObjectiveSettings == null)
        illuminationObjectiveSettings = new InstrumentObjectiveSettingsMetadata();
      return illuminationObjectiveSettings;
    }
  }

  /// <summary>
  /// Gets a value indicating whether the resonance scanner settings are available.
  /// </summary>
  public bool HasResonanceScannerSettings
  {
    get { return resonanceScannerSettings != null; }
  }

  /// <summary>
  /// Gets the resonance scanner settings of the illumination path.
  /// </summary>
  /// <remarks>
  /// The resonance scanner settings get initialized as soon as a get method is invoked.
  /// </remarks>
  public ChannelSpimIlluminationResonanceScannerSettingsMetadata ResonanceScannerSettings
  {
    get
    {
      if (resonanceScannerSettings == null)
      {
        resonanceScannerSettings = new ChannelSpimIlluminationResonanceScannerSettingsMetadata();
      }
      return resonanceScannerSettings;
    }
  }

  /// <summary>
  /// Gets a value indicating whether the galvo scanner settings are available.
  /// </summary>
  public bool HasGalvoScannerSettings
  {
    get { return galvoScannerSettings != null; }
  }

  /// <summary>
  /// Gets the galvo scanner settings of the illumination path.
  /// </summary>
  /// <remarks>
  /// The galvo scanner settings get initialized as soon as a get method is invoked.
  /// </remarks>
  public ChannelSpimIlluminationGalvoScannerSettingsMetadata GalvoScannerSettings
  {
    get
    {
      if (galvoScannerSettings == null)
      {
        galvoScannerSettings = new ChannelSpimIlluminationGalvoScannerSettingsMetadata();
      }
      return galvoScannerSettings;
    }
  }
  #endregion Properties

  #region Methods

  /// <summary>
  /// Gets the instrument configuration for the cylindrical lens used in the illumination path.
  /// </summary>
  /// <param name="instrumentMetadata">The instrument metadata object from which the configuration is read.</param>
  /// <returns>An instrument parameter or <see langword="null"/> if the CylinderLensRef is not available or the object does not exist.</returns>
  public InstrumentCylindricalLensMetadata GetCylinderLens( InstrumentMetadata instrumentMetadata )
  {
    // The field is read directly so that calling this method never creates an empty reference.
    if (cylinderLensRef != null)
    {
      string id = cylinderLensRef.Id;
      // Returns null when there is no instrument metadata or it has no cylindrical lenses, without
      // looking the id up.
      if (instrumentMetadata != null && instrumentMetadata.HasCylindricalLenses)
        return instrumentMetadata.CylindricalLenses.Find(id);
    }
    return null;
  }

  /// <summary>
  /// Creates a new MetadataStore object and copies all properties of this object to the new one.
  ///
  /// Invoke <see cref="MetadataStore.BeginChanges"/> before invoking this method to avoid extra
  /// processing cycles.
  /// </summary>
  public new ChannelSpimIlluminationSettingsMetadata Clone()
  {
    ChannelSpimIlluminationSettingsMetadata target = new();
    // AddClonedItems copies the base values and deep-clones only the child objects that exist, so
    // the clone keeps the same Has... state.
    AddClonedItems(target);
    return target;
  }

  /// <summary>
  /// Resets the contents of this store including all child elements.
  /// </summary>
  protected override void ClearCore()
  {
    // The children are dropped rather than cleared, so after ClearCore every Has... child property
    // reports false.
    base.ClearCore();

    // Reset members
    cylinderLensRef = null;
    illuminationObjectiveSettings = null;
    resonanceScannerSettings = null;
    galvoScannerSettings = null;
  }

  /// <summary>
  /// Appends properties of a MetadataStore object to this object.
  ///
  /// The store is converted into the same store type as this object.
  /// </summary>
  protected override void AddClonedItems( MetadataStore store )
  {
    base.AddClonedItems(store);
    // Children are copied only into a store of this same type; any other store type receives the
    // base values only.
    if (store is ChannelSpimIlluminationSettingsMetadata target)
    {
      if (cylinderLensRef != null)
        target.cylinderLensRef = cylinderLensRef.Clone();
      if (illuminationObjectiveSettings != null)
        target.illuminationObjectiveSettings = illuminationObjectiveSettings.Clone();
      if (resonanceScannerSettings != null)
        target.resonanceScannerSettings = resonanceScannerSettings.Clone();
      if (galvoScannerSettings != null)
        target.galvoScannerSettings = galvoScannerSettings.Clone();
    }
  }

  /// <summary>
  /// Loads parameters that cannot be interpreted by the base implementation.
  /// </summary>
  protected override bool LoadSingleElement( IXStorage st1 )
  {
    // Let the base store handle first.
    if (base.LoadSingleElement(st1))
      return true;
    // Returning false hands unknown elements back to the caller; each known element goes through
    // its property getter, which creates the child before filling it.
    bool rc = true;
    switch (st1.Name)
    {
      case "CylinderLensRef":
        st1.LoadElementData(CylinderLensRef);
        break;
      case ChannelSpimIlluminationSettingsKeys.IlluminationObjectiveSettings:
        st1.LoadElementData(IlluminationObjectiveSettings);
        break;
      case ChannelSpimIlluminationSettingsKeys.ResonanceScannerSettings:
        st1.LoadElementData(ResonanceScannerSettings);
        break;
      case ChannelSpimIlluminationSettingsKeys.GalvoScannerSettings:
        st1.LoadElementData(GalvoScannerSettings);
        break;
      default:
        rc = false;
        break;
    }

    return rc;
  }

  /// <summary>
  /// Saves the store to a Xml storage element.
  /// </summary>
  protected override void SaveToXmlCore( IXStorage st )
  {
    base.SaveToXmlCore(st);
    // Only the cylinder reference passes an explicit flag; for the others a null field removes the
    // stale element from the storage.
    st.SaveElementDataOrRemoveElement("CylinderLensRef", cylinderLensRef, HasCylinderLensRef);
    st.SaveElementDataOrRemoveElement(ChannelSpimIlluminationSettingsKeys.IlluminationObjectiveSettings, illuminationObjectiveSettings);
    st.SaveElementDataOrRemoveElement(ChannelSpimIlluminationSettingsKeys.ResonanceScannerSettings, resonanceScannerSettings);
    st.SaveElementDataOrRemoveElement(ChannelSpimIlluminationSettingsKeys.GalvoScannerSettings, galvoScannerSettings);
  }

  /// <summary>
  /// Gets the default path within the xml storage where this element is stored.
  /// </summary>
  /// <returns>
  /// The parent path used for local storage.
  /// </returns>
  protected override string[] GetSchemaPath()
  {
    // This element name is the XML location; changing it breaks reading of existing files.
    return new string[] { "ChannelSPIMIlluminationSettings" };
  }
  #endregion Methods

}
