namespace Zenlelio.Micro.Metadata
{
  /// <summary>
  /// Defines a Metadata store object that extracts photon conversion infos from SMLM acquisition channels
  /// </summary>
  public class PhotonConversionFactorMetadata : MetadataStore
  {
    #region Properties

    /// <summary>
    /// Photon conversion coefficient
    /// </summary>
    public double PhotonConversionCoeff
    {
      get { return GetValue(Keys.PhotonConversionCoeff, double.NaN); }
      set { SetValue(Keys.PhotonConversionCoeff, value); }
    }

    /// <summary>
    /// Photon Factor Offset
    /// </summary>
    public double PhotonFactorOffset
    {
      get { return GetValue(Keys.PhotonFactorOffset, double.NaN); }
      set { SetValue(Keys.PhotonFactorOffset, value); }
    }

    #endregion Properties

    #region public methods

    /// <summary>
    /// Creates a new MetadataStore object and copies all properties of this object to the new one.
    ///
    /// Invoke <see cref="MetadataStore.BeginChanges"/> before invoking this method to avoid extra
    /// processing cycles.
    /// </summary>
    public new PhotonConversionFactorMetadata Clone()
    {
      PhotonConversionFactorMetadata clone = new();
      AddClonedItems(clone);

      return clone;
    }
    #endregion public methods

    #region internal methods

    /// <summary>
    /// Gets the default path within the xml storage where this element is stored.
    /// </summary>
    /// <returns>
    /// The parent path used for local storage.
    /// </returns>
    protected override string[] GetSchemaPath()
    {
      // The store sits under the single-molecule localisation channel element, not under a name of
      // its own.
      return new[] { "SingleMoleculeLocalisationChannel" };
    }
    #endregion internal methods

    /// <summary>
    /// These key strings are the XML element names under that element.
    /// </summary>
    private struct Keys
    {
      public const string PhotonConversionCoeff = "PhotonConversionCoeff";
      public const string PhotonFactorOffset = "PhotonFactorOffset";
    }
  }
}
