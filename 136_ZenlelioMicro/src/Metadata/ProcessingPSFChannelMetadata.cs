using System;
using System.Collections.Generic;
using System.Linq;
using Zenlelio.Micro;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Metadata
{
  /// <summary>
  /// Container class for PSF cannel-wise processing metadata.
  /// </summary>
  public class ProcessingPSFChannelMetadata : MetadataStore
  {
    /// <summary>
    /// Default PSF source.
    /// </summary>
    private const PsfSource DefaultSource = PsfSource.Other;

    /// <summary>
    /// Default PSF instrument.
    /// </summary>
    private const Instrument DefaultInstrument = Processing.Instrument.Other;

    /// <summary>
    /// Default PSF image formation technique.
    /// </summary>
    private const ImageFormation DefaultImageFormation = Processing.ImageFormation.Other;

    /// <summary>
    /// Default PSF illumination type.
    /// </summary>
    private const Illumination DefaultIllumination = Processing.Illumination.Other;

    /// <summary>
    /// Default PSF LightsheetType type.
    /// </summary>
    private const LightSheetType DefaultLightsheetType = LightSheetType.None;

    /// <summary>
    /// Default PSF numeric aperture of condenser.
    /// </summary>
    private const double DefaultNACondenser = double.NaN;

    /// <summary>
    /// Default PSF pinhole size.
    /// </summary>
    private const double DefaultPinholeSize = double.NaN;

    /// <summary>
    /// Default PSF illumination wavelength in [nm].
    /// </summary>
    private const double DefaultIlluminationWavelength = double.NaN;

    /// <summary>
    /// Default PSF detection wavelength in [nm].
    /// </summary>
    private const double DefaultDetectionWavelength = double.NaN;

    /// <summary>
    /// Default PSF transverse resolution.
    /// </summary>
    private const double DefaultTransverseResolution = double.NaN;

    /// <summary>
    /// Default PSF axial resolution.
    /// </summary>
    private const double DefaultAxialResolution = double.NaN;

    private const string DefaultAttachedPsfName = "None";

    /// <summary>
    /// The id of the channel for processing data.
    /// </summary>
    private string id;

    private ProcessingSvPSFMetadata svPsf;

    private ProcessingSimSrMetadata simSr;

    /// <summary>
    /// Gets or sets the id of the <see cref="ProcessingPSFChannelMetadata"/>.
    /// </summary>
    public string Id
    {
      get { return id; }
      set { id = value; }
    }

    public bool HasSpaceVariantPSF
    {
      get { return svPsf != null; }
    }

    /// <summary>
    /// The getter creates an empty object on first access. Use HasSpaceVariantPSF to test for
    /// presence without creating one.
    /// </summary>
    public ProcessingSvPSFMetadata SpaceVariantPSF
    {
      get
      {
        if (svPsf == null)
        {
          svPsf = new ProcessingSvPSFMetadata();
        }

        return svPsf;
      }

      set
      {
        svPsf = value;
      }
    }

    public bool HasSimSrParameters
    {
      get { return simSr != null; }
    }


    /// <summary>
    /// The getter creates an empty object on first access, which also makes HasSimSrParameters true
    /// and causes the element to be saved.
    /// </summary>
    public ProcessingSimSrMetadata SimSrParameters
    {
      get
      {
        if (simSr == null)
        {
          simSr = new ProcessingSimSrMetadata();
        }

        return simSr;
      }

      set
      {
        simSr = value;
      }
    }

    public bool HasSource
    {
      get { return Storage.HasElement("Source"); }
    }

    /// <summary>
    /// Gets or sets the <see cref="PsfSource">PSF source</see>.
    /// </summary>
    public PsfSource? Source
    {
      // Absent elements read as null. The fallback value passed to the conversion applies only
      // when a stored element cannot be converted.
      get
      {
        if (!HasSource)
        {
          return null;
        }

        return Storage.GetConvertedElementValue("Source", PsfSource.Other);
      }

      set
      {
        // Assigning null removes the element, so the matching Has property becomes false, and
        // Merge no longer copies it.
        if (value == null)
        {
          Storage.RemoveElement("Source");
        }
        else
        {
          this.SetValue("Source", value);
        }
      }
    }

    public bool HasInstrument
    {
      get { return Storage.HasElement("Instrument"); }
    }

    /// <summary>
    /// Gets or sets the <see cref="Instrument">instrument type</see> the PSF was acquired from.
    /// </summary>
    public Instrument? Instrument
    {
      get
      {
        if (!HasInstrument)
        {
          return null;
        }

        return Storage.GetConvertedElementValue("Instrument", Processing.Instrument.Other);
      }

      set
      {
        if (value == null)
        {
          Storage.RemoveElement("Instrument");
        }
        else
        {
          this.SetValue("Instrument", value);
        }
      }
    }

    public bool HasImageFormation
    {
      get { return Storage.HasElement("ImageFormation"); }
    }

    /// <summary>
    /// Gets or sets the <see cref="ImageFormation">image formation technique</see> the PSF was acquired for.
    /// </summary>
    public ImageFormation? ImageFormation
    {
      get
      {
        if (!HasImageFormation)
        {
          return null;
        }

        return Storage.GetConvertedElementValue("ImageFormation", Processing.ImageFormation.Other);
      }

      set
      {
        if (value == null)
        {
          Storage.RemoveElement("ImageFormation");
        }
        else
        {
          this.SetValue("ImageFormation", value);
        }
      }
    }

    public bool HasIllumination
    {
      get { return Storage.HasElement("Illumination"); }
    }

    /// <summary>
    /// Gets or sets the PSF illumination type.
    /// </summary>
    public Illumination? Illumination
    {
      get
      {
        if (!HasIllumination)
        {
          return null;
        }

        return Storage.GetConvertedElementValue("Illumination", Processing.Illumination.Other);
      }

      set
      {
        if (value == null)
        {
          Storage.RemoveElement("Illumination");
        }
        else
        {
          this.SetValue("Illumination", value);
        }
      }
    }

    public bool HasNACondenser
    {
      get { return Storage.HasElement("NACondenser"); }
    }

    /// <summary>
    /// Gets or sets the numeric aperture of the <see cref="Illumination">illumination</see> condenser.
    /// </summary>
    public double? NACondenser
    {
      get
      {
        if (!HasNACondenser)
        {
          return null;
        }

        return GetValue("NACondenser", DefaultNACondenser);
      }

      set
      {
        if (value == null)
        {
          Storage.RemoveElement("NACondenser");
        }
        else
        {
          this.SetValue("NACondenser", value);
        }
      }
    }

    public bool HasNALightSheet
    {
      get { return Storage.HasElement("NALightSheet"); }
    }

    /// <summary>
    /// Gets or sets the numeric aperture of the light sheet.
    /// </summary>
    public double? NALightSheet
    {
      get
      {
        if (!HasNALightSheet)
        {
          return null;
        }

        // The condenser default is reused here. Both defaults are NaN.
        return GetValue("NALightSheet", DefaultNACondenser);
      }

      set
      {
        if (value == null)
        {
          Storage.RemoveElement("NALightSheet");
        }
        else
        {
          this.SetValue("NALightSheet", value);
        }
      }
    }

    public bool HasLightsheetType
    {
      get { return Storage.HasElement("LightsheetType"); }
    }

    /// <summary>
    /// Gets or sets the <see cref="LightSheetType">LightSheetType type</see>.
    /// </summary>
    public LightSheetType? LightsheetType
    {
      get
      {
        if (!HasLightsheetType)
        {
          return null;
        }

        return Storage.GetConvertedElementValue("LightsheetType", LightSheetType.None);
      }

      set
      {
        if (value == null)
        {
          Storage.RemoveElement("LightsheetType");
        }
        else
        {
          this.SetValue("LightsheetType", value);
        }
      }
    }

    public bool HasPinholeSize
    {
      get { return Storage.HasElement("PinholeSize"); }
    }

    /// <summary>
    /// Gets or sets the pinhole size in Airy Units (AU)..
    /// </summary>
    public double? PinholeSize
    {
      get
      {
        if (!HasPinholeSize)
        {
          return null;
        }

        return GetValue("PinholeSize", DefaultPinholeSize);
      }

      set
      {
        if (value == null)
        {
          Storage.RemoveElement("PinholeSize");
        }
        else
        {
          this.SetValue("PinholeSize", value);
        }
      }
    }

    public bool HasIlluminationWavelength
    {
      get { return Storage.HasElement("IlluminationWavelength"); }
    }

    /// <summary>
    /// Gets or sets the PSF illumination wavelength.
    /// </summary>
    public double? IlluminationWavelength
    {
      get
      {
        if (!HasIlluminationWavelength)
        {
          return null;
        }

        return GetValue("IlluminationWavelength", DefaultIlluminationWavelength);
      }

      set
      {
        if (value == null)
        {
          Storage.RemoveElement("IlluminationWavelength");
        }
        else
        {
          this.SetValue("IlluminationWavelength", value);
        }
      }
    }

    public bool HasDetectionWavelength
    {
      get { return Storage.HasElement("DetectionWavelength"); }
    }

    /// <summary>
    /// Gets or sets the PSF fluorescence detection wavelength.
    /// </summary>
    public double? DetectionWavelength
    {
      get
      {
        if (!HasDetectionWavelength)
        {
          return null;
        }

        return GetValue("DetectionWavelength", DefaultDetectionWavelength);
      }

      set
      {
        if (value == null)
        {
          Storage.RemoveElement("DetectionWavelength");
        }
        else
        {
          this.SetValue("DetectionWavelength", value);
        }
      }
    }

    public bool HasTransverseResolution
    {
      get { return Storage.HasElement("TransverseResolution"); }
    }

    /// <summary>
    /// Gets or sets the transverse optical transfer function of the PSF.
    /// </summary>
    public double? TransverseResolution
    {
      get
      {
        if (!HasTransverseResolution)
        {
          return null;
        }

        return GetValue("TransverseResolution", DefaultTransverseResolution);
      }

      set
      {
        if (value == null)
        {
          Storage.RemoveElement("TransverseResolution");
        }
        else
        {
          this.SetValue("TransverseResolution", value);
        }
      }
    }

    public bool HasNativeTransverseResolution
    {
      get { return Storage.HasElement("NativeTransverseResolution"); }
    }

    /// <summary>
    /// Gets or sets the original pixel sampling of the transverse optical transfer function of the PSF.
    /// </summary>
    public double? NativeTransverseResolution
    {
      get
      {
        if (!HasNativeTransverseResolution)
        {
          return null;
        }

        return GetValue("NativeTransverseResolution", DefaultTransverseResolution);
      }

      set
      {
        if (value == null)
        {
          Storage.RemoveElement("NativeTransverseResolution");
        }
        else
        {
          this.SetValue("NativeTransverseResolution", value);
        }
      }
    }

    public bool HasTransverseResolutionFittedValueY
    {
      get { return Storage.HasElement("TransverseResolutionFittedValueY"); }
    }

    /// <summary>
    /// Gets or sets the fitted values of the transverse optical transfer function of the PSF in the Y direction.
    /// </summary>
    public double? TransverseResolutionFittedValueY
    {
      get
      {
        if (!HasTransverseResolutionFittedValueY)
        {
          return null;
        }

        return GetValue("TransverseResolutionFittedValueY", DefaultTransverseResolution);
      }

      set
      {
        if (value == null)
        {
          Storage.RemoveElement("TransverseResolutionFittedValueY");
        }
        else
        {
          this.SetValue("TransverseResolutionFittedValueY", value);
        }
      }
    }

    public bool HasTransverseResolutionFittedValueXy
    {
      get { return Storage.HasElement("TransverseResolutionFittedValueXy"); }
    }

    /// <summary>
    /// Gets or sets the fitted values of the transverse optical transfer function of the PSF in the XY direction.
    /// </summary>
    public double? TransverseResolutionFittedValueXy
    {
      get
      {
        if (!HasTransverseResolutionFittedValueXy)
        {
          return null;
        }

        return GetValue("TransverseResolutionFittedValueXy", DefaultTransverseResolution);
      }

      set
      {
        if (value == null)
        {
          Storage.RemoveElement("TransverseResolutionFittedValueXy");
        }
        else
        {
          this.SetValue("TransverseResolutionFittedValueXy", value);
        }
      }
    }

    public bool HasTransverseResolutionFittedValueX
    {
      get { return Storage.HasElement("TransverseResolutionFittedValueX"); }
    }


    /// <summary>
    /// Gets or sets the fitted values of the transverse optical transfer function of the PSF in the X direction.
    /// </summary>
    public double? TransverseResolutionFittedValueX
    {
      get
      {
        if (!HasTransverseResolutionFittedValueX)
        {
          return null;
        }

        return GetValue("TransverseResolutionFittedValueX", DefaultTransverseResolution);
      }

      set
      {
        if (value == null)
        {
          Storage.RemoveElement("TransverseResolutionFittedValueX");
        }
        else
        {
          this.SetValue("TransverseResolutionFittedValueX", value);
        }
      }
    }

    public bool HasAxialResolutionFittedValue
    {
      get { return Storage.HasElement("AxialResolutionFittedValue"); }
    }

    /// <summary>
    /// Gets or sets the fitted value of the axial optical transfer function of the PSF.
    /// </summary>
    public double? AxialResolutionFittedValue
    {
      get
      {
        if (!HasAxialResolutionFittedValue)
        {
          return null;
        }

        return GetValue("AxialResolutionFittedValue", DefaultAxialResolution);
      }

      set
      {
        if (value == null)
        {
          Storage.RemoveElement("AxialResolutionFittedValue");
        }
        else
        {
          this.SetValue("AxialResolutionFittedValue", value);
        }
      }
    }

    public bool HasAxialResolution
    {
      get { return Storage.HasElement("AxialResolution"); }
    }

    /// <summary>
    /// Gets or sets the axial optical transfer function of the PSF.
    /// </summary>
    public double? AxialResolution
    {
      get
      {
        if (!HasAxialResolution)
        {
          return null;
        }

        return GetValue("AxialResolution", DefaultAxialResolution);
      }

      set
      {
        if (value == null)
        {
          Storage.RemoveElement("AxialResolution");
        }
        else
        {
          this.SetValue("AxialResolution", value);
        }
      }
    }

    public bool HasNativeAxialResolution
    {
      get { return Storage.HasElement("NativeAxialResolution"); }
    }

    /// <summary>
    /// Gets or sets the original axial sampling of the axial optical transfer function of the PSF.
    /// </summary>
    public double? NativeAxialResolution
    {
      get
      {
        if (!HasNativeAxialResolution)
        {
          return null;
        }

        return GetValue("NativeAxialResolution", DefaultAxialResolution);
      }

      set
      {
        if (value == null)
        {
          Storage.RemoveElement("NativeAxialResolution");
        }
        else
        {
          this.SetValue("NativeAxialResolution", value);
        }
      }
    }

    public bool HasMultiviewParameter
    {
      get { return Storage.HasElement("MultiviewParameter"); }
    }

    /// <summary>
    /// The stored element wraps the parameter. The getter unwraps it, and the setter wraps it again
    /// before writing it into the existing or a newly added element.
    /// </summary>
    public IXPersistable MultiviewParameter
    {
      get
      {
        if (!HasMultiviewParameter)
        {
          return null;
        }

        // The object is read back from storage on every access, so each call returns a freshly
        // loaded parameter.
        var oMultiView = GetObject<MultiviewParameter>("MultiviewParameter");
        return oMultiView.Parameter;
      }
      private set
      {
        if (value == null)
        {
          Storage.RemoveElement("MultiviewParameter");
        }
        else
        {
          IXStorage st = Storage.GetElement("MultiviewParameter");
          if (st == null)
          {
            st = Storage.AddElement("MultiviewParameter");
          }

          MultiviewParameter data = new MultiviewParameter(value);
          data.SaveToXml(st);
        }
      }
    }

    public bool HasAttachedPsfName
    {
      get { return Storage.HasElement("AttachedPsfName"); }
    }

    /// <summary>
    /// Gets or sets the name of the attached psf.
    /// </summary>
    public string AttachedPsfName
    {
      get
      {
        if (!HasAttachedPsfName)
        {
          return null;
        }

        // The "None" fallback applies only to a stored element that cannot be read. An absent
        // element returns null.
        return this.GetValue("AttachedPsfName", DefaultAttachedPsfName);
      }

      set
      {
        if (value == null)
        {
          Storage.RemoveElement("AttachedPsfName");
        }
        else
        {
          this.SetValue("AttachedPsfName", value);
        }
      }
    }

    public void SetMultiviewParameter(IXPersistable multiviewParameter)
    {
      MultiviewParameter = multiviewParameter;
    }

    public void InitializeFromAcquisitionData(Imaging.ImageDocument imageDocument, bool skipMVPInit = false)
    {
      // TrimStart removes any leading run of the characters in "Channel:", not the exact prefix.
      // "Channel:3" gives "3". An id that does not parse as a number gives -1, and the method then
      // stops without changing anything.
      string stringIndex = id.TrimStart("Channel:".ToCharArray());
      int index = PropertyConverter.GetInt32FromString(stringIndex, -1);

      // A negative index means the id is not of the form written by AssignIdForIndex, so the
      // channel cannot be located and all metadata is left as it was.
      if (index < 0)
        return;

      // setup multiview data
      if (HasMultiviewParameter == false && !skipMVPInit)
        MultiviewParameter = new MultiviewParameter(imageDocument, index).Parameter;

      // setup processing axis data
      var psfAcquisitionMetadataAccessor =
        new PSFAcquisitionMetadataAccessor(imageDocument.Metadata);

      // A channel index beyond the acquisition channels leaves channel null. The per-channel block
      // is then skipped, but the light-sheet, attachment and structured-illumination steps below
      // still run.
      var channel = index >= psfAcquisitionMetadataAccessor.Channels.Count
        ? null
        : psfAcquisitionMetadataAccessor.Channels[index];

      if (channel != null)
      {
        // NaN means no wavelength, not even a best guess, was available. In that case the property
        // stays absent rather than being stored as NaN.
        var dW = channel.GetDetectionWavelengthAllowBestGuess();
        if (!double.IsNaN(dW))
        {
          this.DetectionWavelength = dW;
        }

        var iW = channel.GetIlluminationWavelengthAllowBestGuess();
        if (!double.IsNaN(iW))
        {
          this.IlluminationWavelength = iW;
        }

        if (channel.HasNACondenser)
        {
          this.NACondenser = channel.NACondenser;
        }

        if (channel.HasEffectiveLightsheetNA)
        {
          this.NALightSheet = channel.GetEffectiveLightsheetNA();
        }

        if (channel.HasPinholeSizeAiry)
        {
          this.PinholeSize = channel.PinholeSizeAiry;
        }

        if (channel.HasIllumination)
        {
          // The generic illumination is set first and may then be overridden to MultiPhoton. A
          // multiphoton acquisition mode wins outright. Otherwise, any single NLO light source in
          // the channel is enough to switch it.
          this.Illumination = channel.Illumination;

          // Check for multiphoton illumination
          if (channel.DimensionChannel.HasAcquisitionMode)
          {
            if (channel.DimensionChannel.AcquisitionMode ==
                DimensionChannelMetadata.AcquisitionModes.MultiPhotonMicroscopy)
            {
              Illumination = Processing.Illumination.MultiPhoton;
            }
            else if (channel.DimensionChannel.HasLightSourcesSettings)
            {
              foreach (var lightSrc in channel.DimensionChannel.LightSourcesSettings)
              {
                if (lightSrc.IsNlo)
                {
                  Illumination = Processing.Illumination.MultiPhoton;
                }
              }
            }
          }

          // 17-007v3 PSF computation uses hard-coded value of 1.0 when not present. In many cases
          // this surpasses the correct NA of the condenser and renders the PSF computation inaccurate.
          // As long as this is the case we manually set it to 0.01 in these particular cases.
          if ((this.Illumination == Zenlelio.Micro.Processing.Illumination.Transmitted || this.Illumination == Zenlelio.Micro.Processing.Illumination.Reflected) &&
            (IlluminationWavelength == null || DetectionWavelength == null))
          {
            // If either wavelength is missing, both are overwritten with 555 nm, including one
            // that was already read from the acquisition.
            DetectionWavelength = IlluminationWavelength = 555.0;
          }
          // Only transmitted illumination gets a condenser aperture of 0.01, and only when none
          // was read from the channel. Reflected illumination is left without one.
          if (this.Illumination == Processing.Illumination.Transmitted &&
            NACondenser == null)
          {
            this.NACondenser = 0.01;
          }
        }

        var dim = channel.DimensionChannel;

        // This sets the type unconditionally, so any value loaded earlier is replaced. The
        // beam-type switch below can refine it further.
        this.LightsheetType = channel.IsSPIMAcquisition() ? LightSheetType.LightSheet : LightSheetType.None;

        if (dim.HasSpimIlluminationSettings && dim.SpimIlluminationSettings.HasBeamType)
        {
          var spimIllumSettings = dim.SpimIlluminationSettings;

          switch (spimIllumSettings.BeamType)
          {
            case CBeamType_Gauss:
              this.LightsheetType = LightSheetType.Gaussian;
              break;
            case CBeamType_Sinc3:
              this.LightsheetType = LightSheetType.Sinc3;
              break;
            case CBeamType_Mathieu:
              this.LightsheetType = LightSheetType.Mathieu;
              break;
            case CBeamType_CoherentBessel:
              this.LightsheetType = LightSheetType.CoherentBessel;
              break;
            default:
              // 19-064 Sinc Beam Type value contains additional information about parameters
              if (spimIllumSettings.BeamType.StartsWith(CBeamType_Sinc3))
              {
                this.LightsheetType = LightSheetType.Sinc3;
                // 19-064 new shaping microscope uses Sinc3 - PSF computation uses hard-coded value of 1.0 when not present.
                // In many cases
                // this surpasses the correct NA of the condenser and renders the PSF computation inaccurate.
                if (this.IlluminationWavelength == null ||
                    this.DetectionWavelength == null)
                {
                  this.DetectionWavelength = this.IlluminationWavelength = 555.0;
                  this.Illumination = Processing.Illumination.Transmitted;
                  if (this.NACondenser == null)
                  {
                    this.NACondenser = 0.01;
                  }
                }
              }
              break;
          }

          // The illumination objective's NA replaces any condenser NA set above, including the
          // 0.01 fallback, but only when the objective reports a lens NA.
          if (spimIllumSettings.HasIlluminationObjectiveSettings)
          {
            if (spimIllumSettings.IlluminationObjectiveSettings.HasObjectiveRef) // 18-062SPIM
            {
              ObjectReference obRef = spimIllumSettings.IlluminationObjectiveSettings.ObjectiveRef;
              InstrumentObjectiveMetadata illumObj =
                imageDocument.Metadata.Information.Instrument.Objectives.Open(obRef.Id);
              if (illumObj.HasLensNA)
              {
                this.NACondenser = illumObj.LensNA;
              }
            }
          }
        }

        var channelInstrument = channel.GetInstrumentAllowBestGuess();

        // A null best guess leaves any previously stored instrument untouched.
        if (channelInstrument != null)
        {
          this.Instrument = channelInstrument;
        }
      }

      // A non-SPIM instrument, or a missing one, is upgraded to SPIMMicroscope when the instrument
      // lists a light-sheet condenser at this channel's index. This happens only if no light-sheet
      // NA was obtained from the channel itself.
      if (Instrument != Processing.Instrument.SPIMMicroscope)
      {
        InstrumentMetadata instr = imageDocument.Metadata.Information.Instrument;
        if (NALightSheet == null && instr.HasLightsheetCondensers &&
            instr.LightsheetCondensers.Count > index)
        {
          this.NALightSheet = instr.LightsheetCondensers[index].LightsheetNA;
          this.Instrument = Processing.Instrument.SPIMMicroscope;
        }
      }

      // Set name of the attached PSF ent.
      this.AttachedPsfName = GetPsfAttachmentName(imageDocument, index);
      // If an attached PSF exists we are using space variant PSF by default.
      this.Source = this.HasAttachedPsfName ? (PsfSource?) PsfSource.External : null;

      // set ICFi
      InformationMetadata info = imageDocument.Metadata.Information;
      // Structured-illumination data is read only for multi-phase images. The older
      // "StructuredIllumination" value takes precedence over the typed StructuredIllumination
      // metadata.
      if (info.HasImage && imageDocument.Bounds.IsMultiPhase)
      {
        if (info.HasProcessing)
        {
          if (info.Processing.HasValue("StructuredIllumination"))
          {
            // 17-037b restore old versions of this code to keep GL3D viewers in the field alive
            IXStorage storage = info.Processing.GetData("StructuredIllumination") as IXStorage;
            IXStorage[] stChannelData = storage.GetElement("Channels").GetElements();

            if (stChannelData != null && index < stChannelData.Length)
            {
              IXStorage t = stChannelData[index];

              var simSr = this.SimSrParameters;

              // The stored grating period is multiplied by 1e6 to give nm. A missing element
              // yields NaN, and NaN stays NaN after scaling.
              simSr.PhysicalGratingPeriod = t.GetElementValue("GratingPeriod", double.NaN) * 1e6; // µm to nm, no item means current microscope not default
              simSr.GratingPeriod = t.GetElementValue("GratingPixels", double.NaN);
              simSr.DiffractionEfficiency1 = t.GetElementValue("DiffractionEfficiency1", double.NaN);
              simSr.DiffractionEfficiency2 = t.GetElementValue("DiffractionEfficiency2", double.NaN);
              simSr.DiffractionEfficiency3 = t.GetElementValue("DiffractionEfficiency3", double.NaN);

              this.Instrument = Processing.Instrument.SimSrMicroscope;

              // This writes back into the image's own dimension metadata, not just into this
              // object, so calling the method changes the acquisition mode of the document's
              // channel.
              info.Image.Dimensions.Channels[index].AcquisitionMode = DimensionChannelMetadata.AcquisitionModes.StructuredIlluminationSr;
            }
          }// 20-001SR upgrade path
          else if (info.Processing.HasStructuredIllumination)
          {
            Imaging.Metadata.ProcessingStructuredIlluminationMetadata structIlluminationMetadata = info.Processing.StructuredIllumination;
            var channels = structIlluminationMetadata.Channels;
            if (channels != null && index < channels.Count)
            {
              var currentChannel = channels[index];
              var simSr = this.SimSrParameters;
              // A null channel entry gives NaN for every grating and efficiency value, yet the
              // instrument is still set to SimSrMicroscope.
              simSr.PhysicalGratingPeriod = (currentChannel?.GratingPeriod ?? double.NaN) * 1e6;
              simSr.GratingPeriod = currentChannel?.GratingPixels ?? double.NaN;
              simSr.DiffractionEfficiency1 = currentChannel?.DiffractionEfficiency1 ?? double.NaN;
              simSr.DiffractionEfficiency2 = currentChannel?.DiffractionEfficiency2 ?? double.NaN;
              simSr.DiffractionEfficiency3 = currentChannel?.DiffractionEfficiency3 ?? double.NaN;
              this.Instrument = Processing.Instrument.SimSrMicroscope;

              info.Image.Dimensions.Channels[index].AcquisitionMode = DimensionChannelMetadata.AcquisitionModes.StructuredIlluminationSr;
            }
          }
        }
      }
    }

    private static string GetPsfAttachmentName(Imaging.ImageDocument thisImage, int channelIndex)
    {
      // Only indices 0 to 8 are searched, because the attachment name holds a single one-based
      // digit from 1 to 9. Any other index returns null without looking at the attachments.
      if (channelIndex >= 0 && channelIndex < 9)
      {
        foreach (BinaryData attachment in thisImage.Attachments)
        {
          if (attachment.Name.StartsWith("PSF"))
          {
            int currentIndex = -1;
            // Only the single character at position 4 is read as the channel number, and that
            // number is one-based. For an attachment named "PSF_3_Beads", the character is '3', so
            // it matches channel index 2, and the method returns "Beads". If that character is not
            // a digit, TryParse leaves currentIndex at 0, so the attachment never matches.
            int.TryParse(attachment.Name[4].ToString(), out currentIndex);
            if (currentIndex == channelIndex + 1)
            {
              // The first six characters are dropped, which covers the "PSF" prefix, the position
              // before the digit, the digit, and one separator. The first matching attachment
              // wins.
              return attachment.Name.Remove(0, 6);
            }
          }
        }
      }

      return null;
    }

    public void AssignIdForIndex(int index)
    {
      // The invariant culture keeps the digits in the "Channel:N" form that
      // InitializeFromAcquisitionData parses back.
      this.id = string.Format(System.Globalization.CultureInfo.InvariantCulture, "Channel:{0}", index);
    }

    /// <summary>
    /// Merges this instance with the entries contained in another <see cref="ProcessingPSFChannelMetadata"/>.
    /// </summary>
    /// <remarks>
    /// If the same entry is present in both source and target, the entry in the target is overwritten.
    /// </remarks>
    /// <param name="other">The other instance to merge with.</param>
    public void Merge(ProcessingPSFChannelMetadata other)
    {
      if (other.HasSource)
      {
        this.Source = other.Source;
      }

      if (other.HasInstrument)
      {
        this.Instrument = other.Instrument;
      }

      if (other.HasImageFormation)
      {
        this.ImageFormation = other.ImageFormation;
      }

      if (other.HasIllumination)
      {
        this.Illumination = other.Illumination;
      }

      if (other.HasNACondenser)
      {
        this.NACondenser = other.NACondenser;
      }

      if (other.HasNALightSheet)
      {
        this.NALightSheet = other.NALightSheet;
      }

      if (other.HasLightsheetType)
      {
        this.LightsheetType = other.LightsheetType;
      }

      if (other.HasPinholeSize)
      {
        this.PinholeSize = other.PinholeSize;
      }

      if (other.HasIlluminationWavelength)
      {
        this.IlluminationWavelength = other.IlluminationWavelength;
      }

      if (other.HasDetectionWavelength)
      {
        this.DetectionWavelength = other.DetectionWavelength;
      }

      if (other.HasTransverseResolution)
      {
        this.TransverseResolution = other.TransverseResolution;
      }

      if (other.HasAxialResolution)
      {
        this.AxialResolution = other.AxialResolution;
      }

      if (other.HasNativeTransverseResolution)
      {
        this.NativeTransverseResolution = other.NativeTransverseResolution;
      }

      if (other.HasNativeAxialResolution)
      {
        this.NativeAxialResolution = other.NativeAxialResolution;
      }

      if (other.HasTransverseResolutionFittedValueX)
      {
        this.TransverseResolutionFittedValueX = other.TransverseResolutionFittedValueX;
      }

      if (other.HasTransverseResolutionFittedValueY)
      {
        this.TransverseResolutionFittedValueY = other.TransverseResolutionFittedValueY;
      }

      if (other.HasTransverseResolutionFittedValueXy)
      {
        this.TransverseResolutionFittedValueXy = other.TransverseResolutionFittedValueXy;
      }

      if (other.HasAxialResolutionFittedValue)
      {
        this.AxialResolutionFittedValue = other.AxialResolutionFittedValue;
      }

      if (other.HasMultiviewParameter)
      {
        // Merge copies only the elements listed here, including the fitted resolution values.
        this.MultiviewParameter = other.MultiviewParameter;
      }

      if (other.HasAttachedPsfName)
      {
        this.AttachedPsfName = other.AttachedPsfName;
      }

      if (other.HasSimSrParameters)
      {
        // This assigns the reference, so both instances share the same structured-illumination
        // parameters object after the merge.
        this.SimSrParameters = other.SimSrParameters;
      }
    }

    /// <summary>
    /// Creates a clone of this instance.
    /// </summary>
    /// <returns>The cloned instance.</returns>
    public ProcessingPSFChannelMetadata Clone()
    {
      // A new instance is filled through AddClonedItems, and the clone's id is copied here.
      ProcessingPSFChannelMetadata cln = new ProcessingPSFChannelMetadata();
      this.AddClonedItems(cln);
      cln.id = this.id;

      return cln;
    }

    protected override void AddClonedItems(MetadataStore store)
    {
      base.AddClonedItems(store);

      ProcessingPSFChannelMetadata pc = store as ProcessingPSFChannelMetadata;

      if (pc != null)
      {
        // Merging into the fresh clone copies every stored element that Merge handles. The
        // sub-objects below are then replaced by deep clones, so the clone does not share them
        // with this instance.
        pc.Merge(this);

        // Do cloning on demand
        if (svPsf != null)
        {
          pc.svPsf = this.svPsf.Clone();
        }

        if (simSr != null)
        {
          pc.simSr = this.simSr.Clone();
        }
      }
    }

    /// <summary>
    /// Loads a single element form storage.
    /// </summary>
    /// <param name="st1">The <see cref="IXStorage"/>.</param>
    protected override bool LoadSingleElement(IXStorage st1)
    {
      if (base.LoadSingleElement(st1))
      {
        return true;
      }

      bool loaded = true;

      switch (st1.Name)
      {
        case "SpaceVariantPSF":
          // The property getter creates the target object on demand, so loading this element also
          // makes HasSpaceVariantPSF true.
          st1.LoadElementData(SpaceVariantPSF);
          break;
        case "SimSrParameters":
          st1.LoadElementData(this.SimSrParameters);
          break;
        default:
          loaded = false;
          break;
      }

      return loaded;
    }

    protected override void LoadFromXmlCore(IXStorage st)
    {
      base.LoadFromXmlCore(st);

      // A missing attribute gives an empty id, and InitializeFromAcquisitionData then returns
      // early for it.
      id = st.GetAttributeValue("Id", string.Empty);
    }

    protected override void SaveToXmlCore(IXStorage st)
    {
      base.SaveToXmlCore(st);
      st.SetAttributeValue("Id", this.Id);

      // Only sub-objects that have actually been created are written. Reading SpaceVariantPSF or
      // SimSrParameters creates an empty object, which would then be saved.
      st.SaveElementDataOrRemoveElement("SpaceVariantPSF", svPsf);
      st.SaveElementDataOrRemoveElement("SimSrParameters", simSr);
    }

    protected override string[] GetSchemaPath()
    {
      return schemaPath;
    }

    /// <summary>
    /// BeamType Sinc3 is used by light sheet propagator to set flag to generate
    /// Sinc3 beam and continue to analyze its parameters since latest light sheet propagator 
    /// writes OAM Configuration and lenses xml nodes to specify parameters of Sinc3 data.
    /// </summary>
    private const string CBeamType_Sinc3 = "Sinc3";
    /// <summary>
    /// These beam-type names are compared exactly, except Sinc3, which is also matched as a prefix.
    /// </summary>
    private const string CBeamType_Gauss = "Gauss";
    private const string CBeamType_Mathieu = "Mathieu";
    private const string CBeamType_CoherentBessel = "CoherentBessel";

    /// <summary>
    /// Path to schema within gzml file.
    /// </summary>
    private static string[] schemaPath =
      new string[] { "PSFProcessingChannel" };
  }
}
