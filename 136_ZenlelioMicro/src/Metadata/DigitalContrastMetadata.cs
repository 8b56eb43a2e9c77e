using System;
using System.Linq;
using Zenlelio.Micro.Utilities;
using System.Collections.Generic;
using System.Globalization;

namespace Zenlelio.Micro.Metadata
{
  /// <summary>
  /// The DigitalContrastMetadata class is a container object wrapping all information related to 
  /// digital contrast experiments.
  /// Currently it is used to save the matrices that represent the identified index and angle 
  /// tensors at each point within ROI in idDPC experiments
  /// </summary>
  public class DigitalContrastMetadata : IXPersistable
  {
    #region Properties

    /// <summary>
    /// Registered Configuration e.g. DPC, TensorDPC, Spatialfrequency SF-DPC etc.
    /// </summary>
    public DigitalContrastMetadataAcquisitionMode AcquisitionMode { get; set; }
    /// <summary>
    /// Registered contrast Methods.
    /// All contrastmethods should consider acquisition Mode.
    /// </summary>
    public DigitalContrastMetadataContrastMethod ContrastMethod { get; set; }
    /// <summary>
    /// Registered transmitted or reflected illumination
    /// </summary>
    public DigitalContrastMetadataIlluminationType IlluminationType { get; set; }

    /// <summary>
    /// Numerical aperature of condenser
    /// </summary>
    public double CondenserNA { get; set; }

    /// <summary>
    /// Wavelength of illumination [m]
    /// </summary>
    public double IlluminationWavelength { get; set; }

    #region DesignSpaceParameters
    /// <summary>
    /// Dimensionless, effective refractive indices in compressed sensing space
    /// </summary>
    public List<double> IndexTensors { get; set; }

    /// <summary>
    /// Angular orientation matrices in compressed sensing space
    /// </summary>
    public List<double> AngleTensors { get; set; }
    #endregion



    #endregion

    #region Members and methods

    /// <summary>
    /// Constructor of DigitalContrastMetadata.
    /// </summary>
    /// <param name="useDefaultValues">Whether the object is initialized with default values.</param>
    /// <param name="matrixSize">The number of rows and columns of an index or angle matrix</param>
    /// <param name="imageCount">The number of raw images the index or angle matrix are generated from</param>
    public DigitalContrastMetadata( bool useDefaultValues = true, int matrixSize = 121, int imageCount = 3 )
    {
      // With false, both tensor lists stay null, and SaveToXml and Clone would throw until they
      // are assigned.
      if (useDefaultValues)
      {
        // With the defaults 121 and 3, this gives 121 * 3 * 3 = 1089 entries, all 1.0.
        IndexTensors = Enumerable.Repeat(1.0, matrixSize * imageCount * 3).ToList();
        // The angle list does not depend on imageCount: with 121 it holds 121 * 2 * 3 = 726
        // entries.
        AngleTensors = Enumerable.Repeat(1.0, matrixSize * 2 * 3).ToList();
        CondenserNA = 0.42;
        IlluminationWavelength = 450e-9;
        AcquisitionMode = DigitalContrastMetadataAcquisitionMode.DPC;
        ContrastMethod = DigitalContrastMetadataContrastMethod.DPC;
        IlluminationType = DigitalContrastMetadataIlluminationType.Transmitted;
      }
    }

    #region keys
    /// <summary>The metadata key mode</summary>
    public static readonly string AcquisitionModeKey = "AcquisitionMode";
    /// <summary>The metadata key method</summary>
    public static readonly string ContrastMethodKey = "ContrastMethod";
    /// <summary>The metadata key illuminationtype</summary>
    public static readonly string IlluminationTypeKey = "IlluminationType";
    /// <summary>The metatdata key for CondenserNA</summary>
    public static readonly string CondenserNAKey = "CondenserNA";
    /// <summary>The metadata key for IlluminationWavelength</summary>
    public static readonly string IlluminationWavelengthKey = "IlluminationWavelength";
    /// <summary>The metadata key for Index tensors</summary>
    public static readonly string IndexTensorsKey = "IndexTensors";
    /// <summary>The metadata key for Angle tensors</summary>
    public static readonly string AngleTensorsKey = "AngleTensors";

    
    #endregion

    #region xml reading writing


    /// <summary>
    /// Method to save the metadata to an IXStorage container.
    /// </summary>
    /// <param name="st">IXStorage container to save data to</param>
    public void SaveToXml( IXStorage st )
    {
      st.SetConvertedElementValue(AcquisitionModeKey, AcquisitionMode);
      st.SetConvertedElementValue(ContrastMethodKey, ContrastMethod);
      st.SetConvertedElementValue(IlluminationTypeKey, IlluminationType);
      st.SetElementValue(CondenserNAKey, CondenserNA);
      st.SetElementValue(IlluminationWavelengthKey, IlluminationWavelength);
      // The tensors are stored as one comma-joined string; LoadFromXml splits on commas again, so
      // the numbers are written with the invariant culture.
      st.SetElementValue(IndexTensorsKey, string.Join(",", IndexTensors.Select(t => t.ToString(CultureInfo.InvariantCulture))));
      st.SetElementValue(AngleTensorsKey, string.Join(",", AngleTensors.Select(t => t.ToString(CultureInfo.InvariantCulture))));

    }

    /// <summary>
    /// Load DigitalContrastMetadata from IXStorage container
    /// </summary>
    /// <param name="st">IXStorage container to load metadata from</param>
    public void LoadFromXml( IXStorage st )
    {
      AcquisitionMode = st.GetConvertedElementValue<DigitalContrastMetadataAcquisitionMode>(AcquisitionModeKey, AcquisitionMode);
      ContrastMethod = st.GetConvertedElementValue<DigitalContrastMetadataContrastMethod>(ContrastMethodKey, ContrastMethod);
      IlluminationType = st.GetConvertedElementValue<DigitalContrastMetadataIlluminationType>(IlluminationTypeKey, IlluminationType);
      // A missing element resets the value to 0, not to the current value, unlike the enum fields
      // above.
      CondenserNA = st.GetElementValue(CondenserNAKey, 0.0);
      IlluminationWavelength = st.GetElementValue(IlluminationWavelengthKey, 0.0);
      // A missing or empty element gives string.Empty, which yields an empty list; the numbers
      // are parsed with the invariant culture.
      IndexTensors = st.GetElementValue(IndexTensorsKey, string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToList();
      AngleTensors = st.GetElementValue(AngleTensorsKey, string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToList();
    }
    #endregion
    /// <summary>
    /// Creates a new dgital contrast meatadata object and copies all settings of this object into the clone.
    /// </summary>
    /// <returns>The cloned metadata object.</returns>
    public DigitalContrastMetadata Clone()
    {
      // false skips building the default tensors, because they are replaced here anyway.
      var clone = new DigitalContrastMetadata(false)
      {
        AcquisitionMode = this.AcquisitionMode,
        ContrastMethod = this.ContrastMethod,
        IlluminationType = this.IlluminationType,
        CondenserNA = this.CondenserNA,
        IlluminationWavelength = this.IlluminationWavelength,
        IndexTensors = new List<double>(),
        AngleTensors = new List<double>()
      };

      // The values are copied element by element, so the clone's lists are independent of this
      // object's lists.
      foreach (double t in this.IndexTensors){ clone.IndexTensors.Add(t); }
      foreach (double t in this.AngleTensors) { clone.AngleTensors.Add(t); }

      return clone;
    }
    #endregion
  }
}
