using System.Globalization;
using Zenlelio.Micro.Imaging.Resources;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Metadata
{
  /// <summary>
  /// Defines a metadata store object that represents the settings of a laser.
  /// </summary>
  /// <remarks>
  /// Implements the ICML schema for channel/LightSourceSettings.
  /// </remarks>
  public class LightSourceSettingsMetadata : MetadataStore
  {
    #region Fields

    // Reference to the light source in the instrument metadata.
    private ObjectReference lightSourceRef;
    /// <summary>
    /// Not stored in XML, so it must be set again after loading; Clone copies it.
    /// </summary>
    private bool hasWrongAttenuationValue;

    #endregion Fields

    #region Properties

    /// <summary>
    /// Gets a value indicating whether the light source reference is initialized and contains an ID.
    /// </summary>
    public bool HasLightSourceRef
    {
      // Unlike the cylinder lens check, an empty Id counts as absent here.
      get { return lightSourceRef != null && !string.IsNullOrEmpty(lightSourceRef.Id); }
    }

    /// <summary>
    /// Gets or sets the structure containing the light sources.
    /// </summary>
    public ObjectReference LightSourceRef
    {
      get
      {
        if (lightSourceRef == null)
          lightSourceRef = new ObjectReference();
        return lightSourceRef;
      }
      set { lightSourceRef = value; }
    }

    /// <summary>
    /// Gets or sets the wavelength.
    /// </summary>
    public double Wavelength
    {
      get { return GetValue(LightSourceSettingsKeys.Wavelength, double.NaN); }
      set { SetValue(LightSourceSettingsKeys.Wavelength, value); }
    }

    public string WavelengthString
    {
      get
      {
        double wavelength = Wavelength;
        if (!double.IsNaN(wavelength))
          return wavelength.ToString("N0", CultureInfo.CurrentCulture) + " nm";
        return string.Empty;
      }
    }

    /// <summary>
    /// Gets or sets the amount of light kept out from shone through.
    ///
    /// This is a dimensionless quantity. A value of 0 means full intensity of the laser.
    /// </summary>
    public double Attenuation
    {
      get { return GetValue(LightSourceSettingsKeys.Attenuation, double.NaN); }
      set { SetValue(LightSourceSettingsKeys.Attenuation, value); }
    }

    /// <summary>
    /// Gets or sets the amount of light to shine through.
    ///
    /// This is a dimensionless quantity. A value of 1 means full intensity of the laser.
    /// </summary>
    public double Transmission
    {
      get { return GetValue(LightSourceSettingsKeys.Transmission, double.NaN); }
      set { SetValue(LightSourceSettingsKeys.Transmission, value); }
    }

    /// <summary>
    /// Indicates whether the correct reading of the attenuation value was possible. Should only false for AttofluorProfile.czi metadata etc.
    /// </summary>
    public bool HasWrongAttenuationValue
    {
      get { return hasWrongAttenuationValue; }
      set { hasWrongAttenuationValue = value; }
    }

    /// <summary>
    /// Gets the amount of light to shine through.
    ///
    /// This is a dimensionless quantity. A value of 1 means full intensity of the laser.
    /// </summary>
    public double LaserIntensity
    {
      get 
      { 
        double a = Attenuation;
        if (double.IsNaN(a))
          return double.NaN;

        // For these files the stored value is a percentage of transmission, so 80 gives 0.8
        // instead of 1 - 80.
        if( hasWrongAttenuationValue )
          return a/100;

        // Normal case: an attenuation of 0.25 gives an intensity of 0.75.
        return 1 - a; 
      }
    }

    /// <summary>
    /// Gets or sets the intensity of the laser light.
    /// </summary>
    public string Intensity
    {
      get { return GetValue(LightSourceSettingsKeys.Intensity, string.Empty); }
      set { SetValue(LightSourceSettingsKeys.Intensity, value); }
    }

    /// <summary>
    /// Gets or sets the flash duration.
    /// </summary>
    public double FlashDuration
    {
      get { return GetValue(LightSourceSettingsKeys.FlashDuration, double.NaN); }
      set { SetValue(LightSourceSettingsKeys.FlashDuration, value); }
    }

    /// <summary>
    /// Gets a value indicating whether the TIRFAngle is available.
    /// </summary>
    public bool HasTIRFAngle
    {
      get { return HasValue(LightSourceSettingsKeys.TIRFAngle); }
    }

    /// <summary>
    /// Gets or sets the TIRF angle in degree.
    /// </summary>
    public double TIRFAngle
    {
      get { return GetValue(LightSourceSettingsKeys.TIRFAngle, double.NaN); }
      set { SetValue(LightSourceSettingsKeys.TIRFAngle, value); }
    }

    /// <summary>
    /// Gets a value indicating whether the TIRFDepthOfPenetration is available.
    /// </summary>
    public bool HasTIRFDepthOfPenetration
    {
      get { return HasValue(LightSourceSettingsKeys.TIRFDepthOfPenetration); }
    }

    /// <summary>
    /// Gets or sets the TIRF depth of penetration in nm, if
    /// the hardware position to penetration mapping is defined and if
    /// the hardware is in the calibrated range.
    /// </summary>
    public double TIRFDepthOfPenetration
    {
      get { return GetValue(LightSourceSettingsKeys.TIRFDepthOfPenetration, double.NaN); }
      set { SetValue(LightSourceSettingsKeys.TIRFDepthOfPenetration, value); }
    }

    /// <summary>
    /// Gets a value indicating whether the IsTIRFCalibrated is available.
    /// </summary>
    public bool HasIsTIRFCalibrated
    {
      get { return HasValue(LightSourceSettingsKeys.IsTIRFCalibrated); }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the TIRF depth is calibrated or not.
    /// </summary>
    public bool IsTIRFCalibrated
    {
      get { return GetValue(LightSourceSettingsKeys.IsTIRFCalibrated, false); }
      set { SetValue(LightSourceSettingsKeys.IsTIRFCalibrated, value); }
    }

    /// <summary>
    /// Gets or sets the first element of the Stokes vector.
    /// </summary>
    public double StokesVector0
    {
      // The existence check keeps the getter from creating an empty Polarization element; the
      // setter does create it.
      get { return Storage.HasElement("Polarization") ? OpenChildElement("Polarization").GetElementValue(LightSourceSettingsKeys.StokesParameter1, double.NaN) : double.NaN; }
      set { OpenChildElement("Polarization").SetElementValue(LightSourceSettingsKeys.StokesParameter1, value); }
    }

    /// <summary>
    /// Gets or sets the second element of the Stokes vector.
    /// </summary>
    public double StokesVector1
    {
      get { return Storage.HasElement("Polarization") ? OpenChildElement("Polarization").GetElementValue(LightSourceSettingsKeys.StokesParameter2, double.NaN) : double.NaN; }
      set { OpenChildElement("Polarization").SetElementValue(LightSourceSettingsKeys.StokesParameter2, value); }
    }

    /// <summary>
    /// Gets or sets the third element of the Stokes vector.
    /// </summary>
    public double StokesVector2
    {
      get { return Storage.HasElement("Polarization") ? OpenChildElement("Polarization").GetElementValue(LightSourceSettingsKeys.StokesParameter3, double.NaN) : double.NaN; }
      set { OpenChildElement("Polarization").SetElementValue(LightSourceSettingsKeys.StokesParameter3, value); }
    }

    /// <summary>
    /// Gets or sets the forth element of the Stokes vector.
    /// </summary>
    public double StokesVector3
    {
      get { return Storage.HasElement("Polarization") ? OpenChildElement("Polarization").GetElementValue(LightSourceSettingsKeys.StokesParameter4, double.NaN) : double.NaN; }
      set { OpenChildElement("Polarization").SetElementValue(LightSourceSettingsKeys.StokesParameter4, value); }
    }

    /// <summary>
    /// Gets a value indicating whether the acquisition is NLO
    /// </summary>
    public bool IsNlo
    {
      get { return GetValue(LightSourceSettingsKeys.IsNlo, false); }
      set { SetValue(LightSourceSettingsKeys.IsNlo, value); }
    }

    #endregion Properties

    #region Methods

    /// <summary>
    /// Gets the instrument configuration for the light source with the specified id.
    /// </summary>
    /// <param name="instrumentMetadata">The instrument metadata object from which the configuration is read.</param>
    /// <returns>An instrument parameter or <see langword="null"/> if the light source reference is not available or the object does not exist.</returns>
    public InstrumentLightSourceMetadata GetLightSource( InstrumentMetadata instrumentMetadata )
    {
      // Returns null when there is no usable reference or the instrument has no light sources.
      if (HasLightSourceRef && instrumentMetadata != null && instrumentMetadata.HasLightSources)
        return instrumentMetadata.LightSources.Find(lightSourceRef.Id);
      return null;
    }

    /// <summary>
    /// Creates a new MetadataStore object and copies all properties of this object to the new one.
    ///
    /// Invoke <see cref="MetadataStore.BeginChanges"/> before invoking this method to avoid extra
    /// processing cycles.
    /// </summary>
    public new LightSourceSettingsMetadata Clone()
    {
      LightSourceSettingsMetadata target = new();
      AddClonedItems(target);

      return target;
    }

    /// <summary>
    /// Gets a formatted info about the TIRF Angle including unit
    /// </summary>
    public string GetTIRFAngleInfo()
    {
      var angle = TIRFAngle;
      if (!double.IsNaN(angle))
        return angle.ToString("N2", CultureInfo.CurrentCulture) + ResourceStrings.LightSourceSettingsMetadata_DegreeSign;

      return string.Empty;
    }

    /// <summary>
    /// Gets the illumination direction info of the TIRF angle
    /// </summary>
    public string GetTIRFIlluminationDirection()
    {
      var angle = TIRFAngle;
      if (!double.IsNaN(angle))
      {
        // The bounds at ±45 count as left or right; only angles strictly between them count as
        // epi.
        if (angle <= -45)
          return ResourceStrings.LightSourceSettingsMetadata_TIRFDirectionLeft;
        if (angle >= 45)
          return ResourceStrings.LightSourceSettingsMetadata_TIRFDirectionRight;
        if (angle > -45 && angle < 45)
          return ResourceStrings.LightSourceSettingsMetadata_TIRFDirectionEpi;
      }
      return string.Empty;
    }

    /// <summary>
    /// Gets a formatted info about the TIRF Penetration Depth including unit
    /// </summary>
    public string GetTIRFDepthOfPenetrationInfo()
    {
      if (HasTIRFDepthOfPenetration)
      {
        var depth = TIRFDepthOfPenetration;
        // A depth near 99999 is a marker for unbounded penetration and is shown as infinity, not
        // as a number.
        if (DoubleUtility.AreClose(depth, 99999)) // The DPs with very high numbers should not be fully shown to user, but "Infinity" (from scopes workplace)
          return ResourceStrings.LightSourceSettingsMetadata_Infinity;

        if (!double.IsNaN(depth))
          return depth.ToString("N2", CultureInfo.CurrentCulture);
      }
      return string.Empty;
    }

    /// <summary>
    /// Gets the calibration state info of the TIRF DP
    /// </summary>
    public string GetTIRFCalibrationStateInfo()
    {
      // An unset flag shows as empty, not as "not calibrated".
      if (HasIsTIRFCalibrated)
      {
        if (IsTIRFCalibrated)
          return ResourceStrings.LightSourceSettingsMetadata_Calibrated;
        else
          return ResourceStrings.LightSourceSettingsMetadata_NotCalibrated;
      }
      return string.Empty;
    }

    /// <summary>
    /// Appends properties of a MetadataStore object to this object.
    ///
    /// The store is converted into the same store type as this object.
    /// </summary>
    protected override void AddClonedItems( MetadataStore store )
    {
      base.AddClonedItems(store);
      if (store is LightSourceSettingsMetadata target)
      {
        // The reference and hasWrongAttenuationValue need copying by hand.
        if (lightSourceRef != null)
          target.lightSourceRef = lightSourceRef.Clone();
        target.hasWrongAttenuationValue = hasWrongAttenuationValue;
      }
    }

    /// <summary>
    /// Loads metadata information from a xml storage element.
    ///
    /// This method is triggered by LoadFromXml of it's parent class.
    /// </summary>
    /// <param name="st1">The xml storage element that needs to be read.</param>
    /// <returns><see langword="true"/> if the element was loaded. <see langword="false"/> otherwise</returns>
    protected override bool LoadSingleElement( IXStorage st1 )
    {
      // Let the base store handle first.
      if (base.LoadSingleElement(st1))
        return true;
      var rc = true;
      switch (st1.Name)
      {
        case LightSourceSettingsKeys.LightSource:
          // The getter creates the reference before it is filled from the element.
          st1.LoadElementData(LightSourceRef);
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
      // A null reference removes any stale element from the storage.
      st.SaveElementDataOrRemoveElement(LightSourceSettingsKeys.LightSource, lightSourceRef);
    }

    /// <summary>
    /// Gets the default path within the xml storage where this element is stored.
    /// </summary>
    /// <returns>
    /// The parent path used for local storage.
    /// </returns>
    protected override string[] GetSchemaPath()
    {
      return new[] { "LightSourceSettings" };
    }

    #endregion Methods
  }
}
