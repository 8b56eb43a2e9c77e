/*
 * Holds the metadata of one image channel, reads and writes it as XML, and turns parts of it into
 * display strings. Simple values live in two places: a few typed fields, and keyed entries in the
 * base MetadataStore reached through GetValue and SetValue. Nested settings are child objects that
 * are created only when first read. LoadSingleElement routes each XML element name to the child
 * that parses it, and SaveToXmlCore writes a child only when its Has flag is true. ClearCore and
 * AddClonedItems must each cover every child field. The laser and light-source strings join this
 * channel's light-source settings with lookups in the instrument metadata and an optional
 * recalculator service.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using Zenlelio.Micro.Imaging;
using Zenlelio.Micro.Imaging.Resources;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Metadata
{
	/// <summary>
	/// Keeps two kinds of state side by side. Keyed values such as ChannelType or PinholeSize are
	/// stored by the base class under their property names. Typed fields hold identity, pixel
	/// format and child objects, and the ClearCore, AddClonedItems, load and save overrides below
	/// handle those fields.
	/// </summary>
	[System.Diagnostics.DebuggerDisplay("DimensionChannelMetadata Id={Id}")]
	public class DimensionChannelMetadata : MetadataStore
	{
		#region Constant Types/Fields/Properties/Methods

		// Sheppardsum
		// While the acquisition modes let us know if these channels are airyscan combined or current/old airyscan raw
		// this is equally required for Lsm900 FastAirysacn channels and thus must have separate constants
		public class ChannelTypes
		{
			#region Constant Types/Fields/Properties/Methods
			#endregion

			/// <summary>
			/// These constants are the values the ChannelType property is compared against, for
			/// example in IsRawAiryscanChannel. Changing a string here changes which stored
			/// channels match.
			/// </summary>
			public static readonly string Heightmap = "Heightmap";
			public static readonly string AiryScan = "AiryScanRawSr";
			public static readonly string AiryScanSumChannel = "AiryScanSum";
			// Legacy value from before the user started seeing how the central images are made
			public static readonly string AiryScanOld = "SuperResolution";
			// Legacy value from before the user started seeing how the central images are made
			public static readonly string AiryScanSumChannelOld = "SuperResolutionSumChannel";
			public static readonly string AiryScanResolutionVersusSensitivity = "AiryScanRawRvs";
			public static readonly string AiryScanRingSheppardSum = "AiryScanRingSheppardSum";
			public static readonly string FastAiryScanRaw = "FastAiryScanRaw";
			public static readonly string FastAiryScanSheppardSum = "FastAiryScanSheppardSum";
			public static readonly string FastAiryScanSumChannel = "FastAiryScanSum";
			public static readonly string OnlineUnmixing = "OnlineUnmixing";

			public static readonly string AiryScanFcs = "AiryscanFcs";
			public static readonly string Lf4d = "Lf4d";
		}

		public class ChannelUnits
		{
			#region Constant Types/Fields/Properties/Methods
			#endregion

			/// <summary>
			/// Unit string meant to be compared with or stored in ChannelUnit.
			/// </summary>
			public static readonly string Micrometers = "Micrometers";
		}

		/// <summary>
		/// Specifies the method used for image acquisition. Values derive from CZI attribute AcquisitionMode
		/// </summary>
		public enum AcquisitionModes
		{
			/// <summary>
			/// None is the default value of the acquisitionMode field and means the mode is unset.
			/// HasAcquisitionMode returns false for it, and SaveToXmlCore then writes no
			/// AcquisitionMode element. Any other member, Other included, counts as set.
			/// </summary>
			None = 0,
			Other = 1,
			WideField = 2,
			LaserScanningConfocalMicroscopy = 3,
			SpinningDiskConfocal = 4,
			SlitScanConfocal = 5,
			MultiPhotonMicroscopy = 6,
			StructuredIllumination = 7,
			SingleMoleculeImaging = 8,
			TotalInternalReflection = 9, //Important: DonŽt keep the legacy language separate "TIRF" here!
			FluorescenceLifetime = 10,
			SpectralImaging = 11,
			FluorescenceCorrelationSpectroscopy = 12,
			NearFieldScanningOpticalMicroscopy = 13,
			SecondHarmonicGenerationImaging = 14,
			PALM = 15,
			STORM = 16,
			STED = 17,
			TIRF = 18,
			FSM = 19,
			LCM = 20,
			SPIM = 21,
			SEM = 22,
			FIB = 23,
			FIBSEM = 24,
			LSM = 25,
			ApertureCorrelation = 26,
			AngularIllumination = 27,
			LatticeLightsheet = 28,
			StructuredIlluminationSr = 29,
			LightField = 30,
			Readback = 31,
			SingleMoleculeLocalisation = 32,
			LatticeLightsheetSmlm = 33,
			TransmittedBrightField = 34,
		}

		public class Keys
		{
			public const string LookupTableRef = "LookupTableRef";
		}

		#endregion

		#region Member Fields

		/// <summary>
		/// Written directly by LoadFromXmlCore from the Id attribute, or by AssignIdForIndex.
		/// </summary>
		private string id;
		/// <summary>
		/// A value of 0 means no explicit bit count. The ComponentBitCount getter then derives one
		/// from pixelType, and nothing is saved.
		/// </summary>
		private int componentBitCount;
		private string name;
		private PixelType pixelType;
		private AcquisitionModes acquisitionMode;
		/// <summary>
		/// Every child-object field below stays null until its property getter or the loader
		/// creates it. For several of them, null is the only thing the matching Has property
		/// checks.
		/// </summary>
		private EmChannelMetadata emChannel;
		private SpectrumCharacteristic illuminationWavelength;
		private SpectrumCharacteristic detectionWavelength;
		private ChannelDetectorSettingsMetadata detectorSettings;
		private LightSourcesSettingsMetadata lightSourcesSettings;
		private ChannelLightPathMetadata lightPath;
		private ChannelLaserScanInfoMetadata laserScanInfo;
		private ObjectReference filterSetRef;
		private ChannelSpimIlluminationSettingsMetadata spimIlluminationSettings;
		private ChannelSpimDetectionSettingsMetadata spimDetectionSettings;
		private ChannelSIMSettingsMetadata simSettings;
		private ChannelLatticeSimSettingsMetadata latticeSimSettings;
		private ChannelAiryScanSettingsMetadata airyScanSettings;
		private InstrumentObjectiveSettingsMetadata objectiveSettings;
		private DimensionsChannelHMetadata phaseMetadata;
		private ChannelPolarizingSettingsMetadata polarizingSettings;
		private ChannelTIESettingsMetadata tieSettings;
		private ObjectReference lookupTableRef;
		/// <summary>
		/// Persisted only when pixelType is Gray32Float, so for other pixel types this flag does
		/// not survive a save and reload.
		/// </summary>
		private bool mayContainNaNValues;
		#endregion

		#region Properties

		public string Id
		{
			get { return this.id; }
			set { this.id = value; }
		}

		public string Name
		{
			get { return this.name; }
			set { this.name = value; }
		}

		public PixelType PixelType
		{
			get { return this.pixelType; }
			set { this.pixelType = value; }
		}

		/// <summary>
		/// Only SaveToXmlCore gives this flag meaning, by writing it for Gray32Float pixels alone.
		/// Other pixel types lose a set value when saved.
		/// </summary>
		public bool MayContainNaNValues
		{
			get { return this.mayContainNaNValues; }
			set { this.mayContainNaNValues = value; }
		}

		/// <summary>
		/// To configurate the display of Voxel values
		/// </summary>
		public bool HasComponentBitCount { get { return componentBitCount > 0; } }
		/// <summary>
		/// Reports an explicit count when one was loaded or set, and otherwise derives one with a
		/// floor of 8. For example, if the helper returns 12 for the pixel type, the result is 12.
		/// If it returns 1, the result is 8. HasComponentBitCount stays false in the derived case
		/// even though this getter returns a positive number.
		/// </summary>
		public int ComponentBitCount
		{
			get
			{
				var componentBitCount = this.componentBitCount;
				if (componentBitCount == 0)
				{
					return Math.Max(PixelHelper.GetComponentBitCount(pixelType), 8);
				}
				else
				{
					return componentBitCount;
				}
			}
			set { this.componentBitCount = value; }
		}
		/// <summary>
		/// Depends only on pixelType and ignores any explicit ComponentBitCount.
		/// </summary>
		public double ComponentHighValue { get { return PixelHelper.GetMaxValue(this.pixelType); } }

		public bool HasAcquisitionMode { get { return this.acquisitionMode != AcquisitionModes.None; } }
		public DimensionChannelMetadata.AcquisitionModes AcquisitionMode { get { return acquisitionMode; } set { acquisitionMode = value; } }

		/// <summary>
		/// Checks whether a stored entry exists. This lets callers tell an explicit "Other" apart
		/// from the default that IlluminationType returns when nothing is stored.
		/// </summary>
		public bool HasIlluminationType { get { return HasValue("IlluminationType"); } }

		public string IlluminationType
		{
			get { return GetValue("IlluminationType", "Other"); }
			set { SetValue("IlluminationType", value); }
		}

		/// <summary>
		/// Same idea as HasIlluminationType. ContrastMethod returns "Other" both when that value is
		/// stored and when nothing is stored.
		/// </summary>
		public bool HasContrastMethod { get { return HasValue("ContrastMethod"); } }

		public string ContrastMethod
		{
			get { return GetValue("ContrastMethod", "Other"); }
			set { SetValue("ContrastMethod", value); }
		}

		/// <summary>
		/// Gets the spectrum characteristics of the Illumination Wavelength.
		/// </summary>
		/// <value>The spectrum characteristics.</value>
		public SpectrumCharacteristic IlluminationWavelength
		{
			// Creates an empty instance on first read, so any read leaves the field non-null.
			// SaveToXmlCore passes this field to the save helper without a Has flag.
			get
			{
				if (illuminationWavelength == null)
				{
					illuminationWavelength = new SpectrumCharacteristic();
				}
				return illuminationWavelength;
			}
			set { illuminationWavelength = value; }
		}

		/// <summary>
		/// Gets the spectrum characteristics of the Detection Wavelength.
		/// </summary>
		/// <value>The spectrum characteristics.</value>
		public SpectrumCharacteristic DetectionWavelength
		{
			// Created on first read, just like IlluminationWavelength.
			get
			{
				if (detectionWavelength == null)
				{
					detectionWavelength = new SpectrumCharacteristic();
				}
				return detectionWavelength;
			}
			set { detectionWavelength = value; }
		}
		/// <summary>
		/// Double-valued entries in this block return NaN when nothing is stored, and callers test
		/// for "unset" with double.IsNaN. String entries return an empty string instead.
		/// </summary>
		public double ExcitationWavelength { get { return GetValue("ExcitationWavelength", double.NaN); } set { SetValue("ExcitationWavelength", value); } }
		public double EmissionWavelength { get { return GetValue("EmissionWavelength", double.NaN); } set { SetValue("EmissionWavelength", value); } }
		public double EffectiveNA { get { return GetValue("EffectiveNA", double.NaN); } set { SetValue("EffectiveNA", value); } }
		public string ChannelType { get { return GetValue("ChannelType", string.Empty); } set { SetValue("ChannelType", value); } }
		public string ChannelUnit { get { return GetValue("ChannelUnit", string.Empty); } set { SetValue("ChannelUnit", value); } }
		public string DyeId { get { return GetValue("DyeId", string.Empty); } set { SetValue("DyeId", value); } }
		public string GroupId1 { get { return GetValue("GroupId1", string.Empty); } set { SetValue("GroupId1", value); } }
		public string GroupId2 { get { return GetValue("GroupId2", string.Empty); } set { SetValue("GroupId2", value); } }
		public string GroupId3 { get { return GetValue("GroupId3", string.Empty); } set { SetValue("GroupId3", value); } }
		public string DyeDatabaseId { get { return GetValue("DyeDatabaseId", string.Empty); } set { SetValue("DyeDatabaseId", value); } }
		public double PinholeSize { get { return GetValue("PinholeSize", double.NaN); } set { SetValue("PinholeSize", value); } }
		public double PinholeSizeAiry { get { return GetValue("PinholeSizeAiry", double.NaN); } set { SetValue("PinholeSizeAiry", value); } }
		public string Fluor { get { return GetValue("Fluor", string.Empty); } set { SetValue("Fluor", value); } }
		public double NDFilter { get { return GetValue("NDFilter", double.NaN); } set { SetValue("NDFilter", value); } }
		/// <summary>
		/// Unlike the double entries, this returns 0 when unset, so an unset value cannot be told
		/// apart from a stored 0 here.
		/// </summary>
		public int PockelCellSetting { get { return GetValue("PockelCellSetting", 0); } set { SetValue("PockelCellSetting", value); } }
		public bool HasColor { get { return HasValue("Color"); } }

		/// <summary>
		/// The colour is stored as an invariant string. A missing entry reads as the "#FFFFFF"
		/// string, and Colors.White is passed as the converter's fallback. The setter converts back
		/// to the same invariant form, so values survive across cultures.
		/// </summary>
		public Color Color
		{
			get { return PropertyConverter.GetColorFromInvariantString(GetValue("Color", "#FFFFFF"), Colors.White); }
			set { SetValue("Color", PropertyConverter.GetInvariantStringFromColor(value)); }
		}
		/// <summary>
		/// Kept as the raw stored string and never parsed here.
		/// </summary>
		public string ExposureTimeString { get { return GetValue("ExposureTime", string.Empty); } set { SetValue("ExposureTime", value); } }
		public double SectionThickness { get { return GetValue("SectionThickness", double.NaN); } set { SetValue("SectionThickness", value); } }
		public double DepthOfFocus { get { return GetValue("DepthOfFocus", double.NaN); } set { SetValue("DepthOfFocus", value); } }

		/// <summary>
		/// Reading this property creates an empty child when none exists. Because
		/// HasDetectorSettings checks only for null, a mere read makes the channel report detector
		/// settings and makes SaveToXmlCore write them. The same holds for EmChannel,
		/// ObjectiveSettings, LightPath, LaserScanInfo, the two Spim settings, AiryScanSettings,
		/// SIMSettings, LatticeSimSettings and Phase.
		/// </summary>
		public ChannelDetectorSettingsMetadata DetectorSettings { get { if (detectorSettings == null) { detectorSettings = new ChannelDetectorSettingsMetadata(); } return detectorSettings; } set { detectorSettings = value; } }
		public bool HasDetectorSettings { get { return detectorSettings != null; } }

		public LightSourcesSettingsMetadata LightSourcesSettings { get { if (lightSourcesSettings == null) { lightSourcesSettings = new LightSourcesSettingsMetadata(); } return lightSourcesSettings; } set { lightSourcesSettings = value; } }
		/// <summary>
		/// Requires at least one entry, so an empty collection made by the getter or loaded from an
		/// empty element counts as absent and is not saved.
		/// </summary>
		public bool HasLightSourcesSettings { get { return lightSourcesSettings != null && lightSourcesSettings.Count > 0; } }

		public EmChannelMetadata EmChannel { get { return emChannel ?? (emChannel = new EmChannelMetadata()); } set { emChannel = value; } }
		public bool HasEmChannelSetting { get { return emChannel != null; } }

		public InstrumentObjectiveSettingsMetadata ObjectiveSettings { get { if (objectiveSettings == null) { objectiveSettings = new InstrumentObjectiveSettingsMetadata(); } return objectiveSettings; } set { objectiveSettings = value; } }
		public bool HasObjectiveSettings { get { return objectiveSettings != null; } }

		public ChannelLightPathMetadata LightPath { get { if (lightPath == null) { lightPath = new ChannelLightPathMetadata(); } return lightPath; } set { lightPath = value; } }
		public bool HasLightPath { get { return lightPath != null; } }

		public ObjectReference FilterSetRef { get { if (filterSetRef == null) { filterSetRef = new ObjectReference(); } return filterSetRef; } set { filterSetRef = value; } }
		/// <summary>
		/// Requires a non-empty Id, so the empty reference the getter creates does not count as
		/// present. GetFilterSet relies on the same check.
		/// </summary>
		public bool HasFilterSetRef { get { return filterSetRef != null && !string.IsNullOrEmpty(filterSetRef.Id); } }
		public string CondenserContrast { get { return GetValue("CondenserContrast", string.Empty); } set { SetValue("CondenserContrast", value); } }
		public double NACondenser { get { return GetValue("NACondenser", double.NaN); } set { SetValue("NACondenser", value); } }
		public string Reflector { get { return GetValue("Reflector", string.Empty); } set { SetValue("Reflector", value); } }

		public ChannelLaserScanInfoMetadata LaserScanInfo { get { if (laserScanInfo == null) { laserScanInfo = new ChannelLaserScanInfoMetadata(); } return laserScanInfo; } set { laserScanInfo = value; } }
		public bool HasLaserScanInfo { get { return laserScanInfo != null; } }

		public ChannelSpimIlluminationSettingsMetadata SpimIlluminationSettings { get { if (spimIlluminationSettings == null) { spimIlluminationSettings = new ChannelSpimIlluminationSettingsMetadata(); } return spimIlluminationSettings; } set { spimIlluminationSettings = value; } }
		public ChannelSpimDetectionSettingsMetadata SpimDetectionSettings { get { if (spimDetectionSettings == null) { spimDetectionSettings = new ChannelSpimDetectionSettingsMetadata(); } return spimDetectionSettings; } set { spimDetectionSettings = value; } }
		public ChannelAiryScanSettingsMetadata AiryScanSettings { get { if (airyScanSettings == null) { airyScanSettings = new ChannelAiryScanSettingsMetadata(); } return airyScanSettings; } set { airyScanSettings = value; } }
		public bool HasSpimDetectionSettings { get { return spimDetectionSettings != null; } }
		public bool HasAiryScanSettings { get { return airyScanSettings != null; } }
		/// <summary>
		/// True only when AiryScanSettings already exists and ChannelType equals one of the six
		/// listed constants, the legacy AiryScanOld value included. The sum-channel constants are
		/// not in this list.
		/// </summary>
		public bool IsRawAiryscanChannel
		{
			get
			{
				return HasAiryScanSettings && !string.IsNullOrEmpty(ChannelType)
					&& (ChannelType == ChannelTypes.AiryScanRingSheppardSum ||
						ChannelType == ChannelTypes.FastAiryScanSheppardSum ||
						ChannelType == ChannelTypes.AiryScan ||
						ChannelType == ChannelTypes.AiryScanOld ||
						ChannelType == ChannelTypes.AiryScanResolutionVersusSensitivity ||
						ChannelType == ChannelTypes.FastAiryScanRaw);
			}
		}
		/// <summary>
		/// Adds AiryScanFcs channels. That branch does not require AiryScanSettings to exist.
		/// </summary>
		public bool IsAiryscanChannel {
			get
			{
				return IsRawAiryscanChannel || ChannelType == ChannelTypes.AiryScanFcs;
			}
		}
		public bool HasSpimIlluminationSettings { get { return spimIlluminationSettings != null; } }

		public ChannelSIMSettingsMetadata SIMSettings { get { if (simSettings == null) { simSettings = new ChannelSIMSettingsMetadata(); } return simSettings; } set { simSettings = value; } }
		public ChannelLatticeSimSettingsMetadata LatticeSimSettings { get { return latticeSimSettings ?? (latticeSimSettings = new ChannelLatticeSimSettingsMetadata()); } set { latticeSimSettings = value; } }
		public DimensionsChannelHMetadata Phase { get { if (phaseMetadata == null) { phaseMetadata = new DimensionsChannelHMetadata(); } return phaseMetadata; } set { phaseMetadata = value; } }
		public bool HasPhase { get { return phaseMetadata != null; } }
		public ChannelPolarizingSettingsMetadata PolarizingSettings { get { if (polarizingSettings == null) { polarizingSettings = new ChannelPolarizingSettingsMetadata(); } return polarizingSettings; } set { polarizingSettings = value; } }
		/// <summary>
		/// Counts as present only if at least one value is set: a non-empty polarization type, or a
		/// non-NaN analyzer or polarizer angle. A polarizing object that has only been created
		/// therefore is not saved.
		/// </summary>
		public bool HasPolarizingSettings { get { return polarizingSettings != null && 
                (polarizingSettings.PolarizationType != string.Empty 
                || !double.IsNaN(polarizingSettings.AnalyzerAngle) 
                || !double.IsNaN(polarizingSettings.PolarizerAngle)); } }
        public ChannelTIESettingsMetadata TIESettings { get { if (tieSettings == null) { tieSettings = new ChannelTIESettingsMetadata(); } return tieSettings; } set { tieSettings = value; } }
		/// <summary>
		/// Same rule as HasPolarizingSettings: a non-empty ContrastType or a non-NaN SliceDistance.
		/// </summary>
		public bool HasTIESettings { get { return tieSettings != null && (tieSettings.ContrastType != string.Empty || !double.IsNaN(tieSettings.SliceDistance)); } }
		public bool HasSIMSettings { get { return simSettings != null; } }
		public bool HasLatticeSimSettings { get { return latticeSimSettings != null; } }

		/// <summary>
		/// Joins the intensity strings of all light sources with ", " and writes "n/a" for empty
		/// entries or entries that already say n/a in any case. It returns an empty string unless
		/// at least one real value was seen. For example, "10", "" and "N/A" give "10, n/a, n/a",
		/// while "" and "n/a" give "".
		/// </summary>
		public string LightSourceIntensity
		{
			get
			{
				var sb = new System.Text.StringBuilder();
				var result = false;
				if (HasLightSourcesSettings)
				{
					foreach (var currentLightSource in LightSourcesSettings)
					{
						// The separator goes before every item except the first, including "n/a"
						// items, so placeholders keep the positions of the sources.
						if (sb.Length > 0)
						{
							sb.Append(", ");
						}

						var intensity = currentLightSource.Intensity;
						// See PRM2-35541
						if (string.IsNullOrEmpty(intensity) || intensity.Equals("n/a", StringComparison.InvariantCultureIgnoreCase))
						{
							sb.Append("n/a");
						}
						else
						{
							result = true;
							sb.Append(intensity);
						}
					}
				}
				return result ? sb.ToString() : string.Empty;
			}
		}

		/// <summary>
		/// Returns the flash duration of the first light source that has a non-NaN value, and NaN
		/// when there is none or there are no light sources.
		/// </summary>
		public double FlashDuration
		{
			get
			{
				if (HasLightSourcesSettings)
				{
					foreach (var currentLightSource in LightSourcesSettings)
					{
						var flashDuration = currentLightSource.FlashDuration;
						if (!double.IsNaN(flashDuration))
						{
							return flashDuration;
						}
					}
				}
				return double.NaN;
			}
		}

		/// <summary>
		/// Rounds to whole micrometres, with midpoint values rounded away from zero, and formats
		/// the number with the current culture's group separators. For example, 12.5 gives "13 µm",
		/// and 1234.4 gives "1,234 µm" under an English culture. NaN gives an empty string.
		/// </summary>
		public string PinholeSizeString
		{
			get
			{
				var pinholeSize = PinholeSize;
				if (!double.IsNaN(pinholeSize))
				{
					return Math.Round(pinholeSize, 0, MidpointRounding.AwayFromZero).ToString("N0", System.Globalization.CultureInfo.CurrentCulture) + " µm";
				}
				else
				{
					return string.Empty;
				}
			}
		}

		/// <summary>
		/// Formats with two decimals in the current culture, so 0.8 gives "0.80 AU". NaN gives an
		/// empty string.
		/// </summary>
		public string PinholeSizeAiryString
		{
			get
			{
				var pinholeSize = PinholeSizeAiry;
				if (!double.IsNaN(pinholeSize))
				{
					return pinholeSize.ToString("N2", System.Globalization.CultureInfo.CurrentCulture) + " AU";
				}
				else
				{
					return string.Empty;
				}
			}
		}

		/// <summary>
		/// Created on first read like the other children. HasLookupTableRef, however, needs a
		/// non-empty Id and also works while the field is still null.
		/// </summary>
		public ObjectReference LookupTableRef { get { return lookupTableRef ?? (lookupTableRef = new ObjectReference()); } set { lookupTableRef = value; } }
		public bool HasLookupTableRef { get { return !string.IsNullOrEmpty(lookupTableRef?.Id); } }
		#endregion

		#region Methods

		/// <summary>
		/// Resolves each light-source setting to its instrument light source by reference Id and
		/// joins the names with ", ". Settings with no reference, a failed lookup, an empty name or
		/// an "n/a" name give "n/a". The result is empty when the instrument argument is null, when
		/// either side has no light sources, or when no real name was found.
		/// </summary>
		public string GetLightSourcesNames(InstrumentMetadata instrumentMetadata)
		{
			if ((instrumentMetadata != null) && instrumentMetadata.HasLightSources && HasLightSourcesSettings)
            {
                var sb = new System.Text.StringBuilder();
                var result = false;
                foreach (var currentSettingSource in LightSourcesSettings)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(", ");
                    }
                    var name = string.Empty;
                    if (currentSettingSource.HasLightSourceRef)
                    {
                        var lightSource = instrumentMetadata.LightSources.Find(currentSettingSource.LightSourceRef.Id);
						if (lightSource != null)
						{
							name = lightSource.Name;
						}
                    }

					// See PRM2-35541
					if (string.IsNullOrEmpty(name) || name.Equals("n/a", StringComparison.InvariantCultureIgnoreCase))
					{
						sb.Append("n/a");
					}
					else
					{
						result = true;
						sb.Append(name);
					}
                }
                return result ? sb.ToString() : string.Empty;
            }
            else
            {
				return string.Empty;
			}
		}

		/// <summary>
		/// Returns null when there is no usable reference or the instrument has no filter sets.
		/// Otherwise it returns whatever Find gives for the Id, which may also be null. The three
		/// wrappers below turn each of these null cases into an empty string.
		/// </summary>
		public InstrumentFilterSetMetadata GetFilterSet(InstrumentMetadata instrumentMetadata)
		{
			if (HasFilterSetRef && (instrumentMetadata != null) && instrumentMetadata.HasFilterSets)
			{
				return instrumentMetadata.FilterSets.Find(filterSetRef.Id);
			}
			return null;
		}

		public string GetFilterSetBeamSplitterWavelengths(InstrumentMetadata instrumentMetadata)
		{
			var filterSet = GetFilterSet(instrumentMetadata);
			return filterSet?.GetDichroicWavelengthsString(instrumentMetadata) ?? string.Empty;
		}

		public string GetFilterSetEmissionWavelengths(InstrumentMetadata instrumentMetadata)
		{
			var filterSet = GetFilterSet(instrumentMetadata);
			return filterSet?.GetEmissionWavelengthsString(instrumentMetadata) ?? string.Empty;
		}

		public string GetFilterSetExcitationWavelengths(InstrumentMetadata instrumentMetadata)
		{
			var filterSet = GetFilterSet(instrumentMetadata);
			return filterSet?.GetExcitationWavelengthsString(instrumentMetadata) ?? string.Empty;
		}

		/// <summary>
		/// When this channel has light sources and the information has an instrument, it lists the
		/// laser intensity of each laser source as a percentage with one decimal. For example,
		/// 0.125 gives "12.5 %", and entries are joined with ", ". Non-laser sources and NaN
		/// intensities are left out. In this branch the result can be empty without falling back to
		/// LaserScanInfo.
		/// </summary>
		public string GetLaserIntensity(InformationMetadata information)
		{
			// The information argument is dereferenced here without a null check, so callers must
			// pass a non-null object.
			if (HasLightSourcesSettings && information.HasInstrument)
			{
				// See PRM2-58167
				var sb = new System.Text.StringBuilder();
				foreach (var currentLightSource in LightSourcesSettings)
				{
					var lightSource = currentLightSource.GetLightSource(information.Instrument);
					if (lightSource?.HasLightSourceType == true && lightSource.LightSourceType.HasLaser)
					{
						var intensity = currentLightSource.LaserIntensity;
						if (!double.IsNaN(intensity))
						{
							if (sb.Length > 0)
							{
								sb.Append(", ");
							}
							sb.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, "{0:N1} %", intensity * 100);
						}
					}
				}
				return sb.ToString();
			}
			else if (HasLaserScanInfo)
			{
				var intensity = LaserScanInfo.LaserAttenuatorMeas;
				if (!double.IsNaN(intensity))
				{
					return string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0:N1} %", intensity * 100);
				}
			}

			return string.Empty;
		}

		/// <summary>
		/// This is an iterator, so nothing runs, not even the flag assignment below, until the
		/// caller starts enumerating. Each enumeration sets the flags again on this channel's
		/// light-source settings. For every laser source it yields the wavelength rounded to whole
		/// nanometres and the intensity in percent, as corrected by the recalculator. The third
		/// value is true when the recalculator could not correct the intensity.
		/// </summary>
		public IEnumerable<LaserMetadataProperties> GetCorrectedLaserWavelengthsWithIntensity(InformationMetadata information, Zenlelio.Micro.IXStorage experimentStorage)
		{
			// Bugfix for RT3-4218: Blue laser intensities have sometimes wrong values.
			// RT3-4218 affects Blue application speciifc only and to make the fix as safe
			// as possible, it will be applied here. Instead of adding more Blue specific
			// code to ApplyBandpass first (where the string check with "methodName" is failing)
			// carry out the check here first and set a flag in all LightSourceSettings. This
			// flag then will be used to decide what is calculated.
			if (HasLightSourcesSettings && information.HasInstrument)
			{
				// This flag is computed once for the whole channel and stored on every setting
				// before any intensity is read. The intensity values read in the second loop can
				// depend on it.
				var wrongAttenuationValue = HasWrongAttenuationValue(information);
				foreach (var currentLightSource in LightSourcesSettings)
				{
					currentLightSource.HasWrongAttenuationValue = wrongAttenuationValue;
				}

				foreach (var currentLightSource in LightSourcesSettings)
				{
					var lightSource = currentLightSource.GetLightSource(information.Instrument);
					if (lightSource?.HasLightSourceType == true && lightSource.LightSourceType.HasLaser)
					{
						// The wavelength stored on the setting wins, and the laser's own
						// wavelength is used only when the setting has NaN. When both are NaN the
						// source is skipped.
						var wavelength = currentLightSource.Wavelength;
						if (double.IsNaN(wavelength))
						{
							wavelength = lightSource.LightSourceType.Laser.Wavelength;
						}
						if (!double.IsNaN(wavelength))
						{
							// Rounds half up for positive values: 488.4 becomes 488 and 487.5
							// becomes 488.
							wavelength = (int)(wavelength + 0.5);
							// The registered recalculator service corrects the laser intensity based on the
							// laser attenuation values and the ND filter influence in this channel, if
							// the channel has any ND filter on/n with known attenuation. If no such service
							// is present the intensity remains unchanged.
							var intensity = currentLightSource.LaserIntensity;
							if (!double.IsNaN(intensity))
							{
								// The stored intensity is a fraction, so 0.125 becomes 12.5. The
								// recalculator receives and returns this percentage form.
								intensity *= 100;
								var success = TryRecalculateLaserIntensity(information, experimentStorage, wavelength, ref intensity);
								yield return new LaserMetadataProperties(wavelength, intensity, !success);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Formats the corrected laser list one laser per line, for example "488 nm: 12.50 %".
		/// Lines the recalculator could not correct get a trailing " *", and a single footnote with
		/// the localized warning text is added at the end. The result is empty when there are no
		/// light sources or no instrument.
		/// </summary>
		public string GetLaserWavelengthsWithIntensity(InformationMetadata information, Zenlelio.Micro.IXStorage experimentStorage)
		{
			if (HasLightSourcesSettings && information.HasInstrument)
			{
				var sb = new System.Text.StringBuilder();

				var hasInaccurateLaserIntensities = false;

				// CurrentCulture's NumberFormat can be read-only. Cloning gives a copy whose
				// NumberDecimalDigits can be changed for each line without touching the culture.
				var numberFormatInfo = System.Globalization.CultureInfo.CurrentCulture.NumberFormat.Clone() as System.Globalization.NumberFormatInfo;
				foreach (var laserItem in GetCorrectedLaserWavelengthsWithIntensity(information, experimentStorage))
				{
					if (sb.Length > 0)
					{
						sb.Append('\n');
					}
					sb.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, "{0}", laserItem.Wavelength);
					sb.Append(" nm: ");
					// Values of 1 or more, and zero, get two decimals. Smaller values use the
					// digit count DoubleUtility returns for that value, so the digit setting
					// changes from line to line.
					numberFormatInfo.NumberDecimalDigits = (laserItem.Intensity >= 1 || DoubleUtility.IsZero(laserItem.Intensity)) 
						? 2 
						: DoubleUtility.GetFirstSignificantDigitIndexAfterDecimalSign(laserItem.Intensity);
					sb.AppendFormat(laserItem.Intensity.ToString("N", numberFormatInfo));
					sb.Append(" %");
					if (laserItem.IsPossiblyInaccurate)
					{
						hasInaccurateLaserIntensities = true;
						sb.Append(" *");
					}
				}

				if (hasInaccurateLaserIntensities)
				{
					// The intensities could not be corrected for wrong attenuation values stored in the file.
					// Give a hint:
					var warningText = ResourceStrings.DimensionChannelMetadata_InaccurateLaserIntensityWarning;
					sb.Append("\n* " + warningText);
				}

				return sb.ToString();
			}
			else
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Prefers an accuracy stored in the detector settings. Otherwise it guesses one step of
		/// the pixel type's value range. For example, a component value count of 256 gives 1/256.
		/// HasDetectorSettings is checked first so that a missing child is not created as a side
		/// effect.
		/// </summary>
		public double GetOrGuessPixelAccuracy()
		{
			if (HasDetectorSettings && detectorSettings.HasPixelAccuracy)
			{
				return detectorSettings.PixelAccuracy;
			}

			return 1.0 / PixelHelper.GetComponentValueCount(this.PixelType);
		}

		/// <summary>
		/// Uses a stored scale factor when there is one, and otherwise derives it as 1/accuracy −
		/// 1. For example, an accuracy of 1/256 gives 255, and an accuracy of 0.5 gives 1. NaN or
		/// zero accuracy gives NaN.
		/// </summary>
		public double GetOrGuessPixelScaleFactor()
		{
			if (HasDetectorSettings && detectorSettings.HasPixelScaleFactor)
			{
				return detectorSettings.PixelScaleFactor;
			}

			// Calculate scale factor from pixel accuracy, if possible.
			var pixelAccuracy = GetOrGuessPixelAccuracy();
			if (!double.IsNaN(pixelAccuracy) && pixelAccuracy != 0)
			{
				return 1 / pixelAccuracy - 1;
			}

			// Unable to calculate or guess scale factor.
			return double.NaN;
		}

		/// <summary>
		/// Overwrites the id with an invariant-culture string, so index 3 always becomes
		/// "Channel:3" whatever the current culture.
		/// </summary>
		public void AssignIdForIndex(int index)
		{
			this.id = string.Format(System.Globalization.CultureInfo.InvariantCulture, "Channel:{0}", index);
		}

		/// <summary>
		/// The base store entries and all fields are copied through AddClonedItems, so the clone
		/// shares no child objects with this instance.
		/// </summary>
		public DimensionChannelMetadata Clone()
		{
			var result = new DimensionChannelMetadata();
			AddClonedItems(result);
			return result;
		}

		#endregion

		#region MetadataStore Overrides

		/// <summary>
		/// Drops every child object, so the lazy getters start again from empty instances and the
		/// null-based Has flags turn false. The id, name, pixel type, bit count, acquisition mode
		/// and NaN flag are left as they are.
		/// </summary>
		protected override void ClearCore()
		{
			base.ClearCore();

			this.illuminationWavelength = null;
			this.detectionWavelength = null;
			this.detectorSettings = null;
			this.lightSourcesSettings = null;
			this.lightPath = null;
			// PRM2-64858 - Confocal.NET2: Invalid LookupTableRef in Czi causes crash
			// LookupTableRef is getting released only during clear,
			// For the invalid scenario, Dimenstion.Clear() method gets called,but the Dimension pointing object is a new object and and so clear is done on the new object(the orginal objects lute reference remains invalid)
			// so make the lookuptableRef null so that, during reading dimensions the invalid reference gets cleared.
			this.lookupTableRef = null;
			this.laserScanInfo = null;
			this.filterSetRef = null;
			this.spimIlluminationSettings = null;
			this.spimDetectionSettings = null;
			this.airyScanSettings = null;
			this.simSettings = null;
			this.latticeSimSettings = null;
			this.polarizingSettings = null;
			this.tieSettings = null;
			this.emChannel = null;
			this.objectiveSettings = null;
			this.phaseMetadata = null;
		}

		/// <summary>
		/// Copies the plain fields and deep-clones only the children that exist. Null children stay
		/// null on the copy, so every Has flag keeps its value. Any new child field has to be added
		/// here, to ClearCore, and to the load and save overrides.
		/// </summary>
		protected override void AddClonedItems(MetadataStore store)
		{
			base.AddClonedItems(store);

			if (store is DimensionChannelMetadata result)
			{
				result.id = this.id;
				result.name = this.name;
				result.pixelType = this.pixelType;
				result.mayContainNaNValues = this.mayContainNaNValues;
				result.componentBitCount = this.componentBitCount;
				result.AcquisitionMode = this.acquisitionMode;

				if (illuminationWavelength != null)
				{
					result.illuminationWavelength = illuminationWavelength.Clone();
				}

				if (detectionWavelength != null)
				{
					result.detectionWavelength = detectionWavelength.Clone();
				}

				if (detectorSettings != null)
				{
					result.detectorSettings = detectorSettings.Clone();
				}

				if (lightSourcesSettings != null)
				{
					result.lightSourcesSettings = lightSourcesSettings.Clone();
				}

				if (lightPath != null)
				{
					result.lightPath = (ChannelLightPathMetadata)lightPath.Clone();
				}

				if (emChannel != null)
				{
					result.emChannel = (EmChannelMetadata)emChannel.Clone();
				}

				if (laserScanInfo != null)
				{
					result.laserScanInfo = laserScanInfo.Clone();
				}

				if (filterSetRef != null)
				{
					result.filterSetRef = filterSetRef.Clone();
				}

				if (spimIlluminationSettings != null)
				{
					result.spimIlluminationSettings = spimIlluminationSettings.Clone();
				}

				if (spimDetectionSettings != null)
				{
					result.spimDetectionSettings = spimDetectionSettings.Clone();
				}

				if (airyScanSettings != null)
				{
					result.airyScanSettings = airyScanSettings.Clone();
				}

				if (simSettings != null)
				{
					result.simSettings = simSettings.Clone();
				}

				if (latticeSimSettings != null)
				{
					result.latticeSimSettings = latticeSimSettings.Clone();
				}

				if (polarizingSettings != null)
				{
					// Goes through the property setters rather than the fields. The setters only
					// assign, so the effect is the same as the field assignments above.
					result.PolarizingSettings = polarizingSettings.Clone();
				}

				if (tieSettings != null)
				{
					result.TIESettings = tieSettings.Clone();
				}

				if (objectiveSettings != null)
				{
					result.objectiveSettings = (InstrumentObjectiveSettingsMetadata)objectiveSettings.Clone();
				}

				if (phaseMetadata != null)
				{
					result.phaseMetadata = (DimensionsChannelHMetadata)phaseMetadata.Clone();
				}

				if (lookupTableRef != null)
				{
					result.lookupTableRef = lookupTableRef.Clone();
				}
			}
		}

		/// <summary>
		/// A missing Id or Name attribute leaves an empty string rather than null.
		/// </summary>
		protected override void LoadFromXmlCore(Zenlelio.Micro.IXStorage st)
		{
			base.LoadFromXmlCore(st);

			this.id = st.GetAttributeValue("Id", string.Empty);
			this.name = st.GetAttributeValue("Name", string.Empty);
		}

		/// <summary>
		/// The base class gets the first chance at each element, and a true result means the
		/// element was consumed. Element names are matched exactly and with case sensitivity.
		/// Unknown names return false so that the caller can handle them.
		/// </summary>
		protected override bool LoadSingleElement(Zenlelio.Micro.IXStorage st1)
		{
			if (base.LoadSingleElement(st1))
			{
				return true;
			}

			var result = true;
			switch (st1.Name)
			{
				case "PixelType":
					// Gray8 is passed to the conversion as its fallback value.
					this.pixelType = st1.GetConvertedValue(PixelType.Gray8);
					break;

				case "MayContainNaNValues":
					this.mayContainNaNValues = st1.GetValue(false);
					break;

				case "ComponentBitCount":
					this.componentBitCount = st1.GetValue(0);
					break;

				case "AcquisitionMode":
					// The fallback here is Other, not None. If an AcquisitionMode element is
					// present but the conversion falls back, HasAcquisitionMode still reports
					// true.
					this.acquisitionMode = st1.GetConvertedValue(AcquisitionModes.Other);
					break;

				case "IlluminationWavelength":
					// Each child is loaded through its property getter, so the child is created
					// first. For children whose Has flag checks only for null, loading even an
					// empty element marks them present.
					st1.LoadElementData(this.IlluminationWavelength);
					break;
				case "DetectionWavelength":
					st1.LoadElementData(this.DetectionWavelength);
					break;
				case "DetectorSettings":
					st1.LoadElementData(this.DetectorSettings);
					break;
				case "LightSourcesSettings":
					st1.LoadElementData(this.LightSourcesSettings);
					break;
				case "LightPath":
					st1.LoadElementData(this.LightPath);
					break;
				case "EmChannelSettings":
					st1.LoadElementData(this.EmChannel);
					break;
				case "LaserScanInfo":
					st1.LoadElementData(this.LaserScanInfo);
					break;
				case "FilterSetRef":
					st1.LoadElementData(this.FilterSetRef);
					break;
				case "SPIMIlluminationSettings":
					st1.LoadElementData(this.SpimIlluminationSettings);
					break;
				case "SPIMDetectionSettings":
					st1.LoadElementData(this.SpimDetectionSettings);
					break;
				case "AiryScanSettings":
				// Both spellings are accepted when reading. SaveToXmlCore writes only the
				// lower-case "AiryscanSettings" form.
				case "AiryscanSettings":
					st1.LoadElementData(this.AiryScanSettings);
					break;

				case "SIMSettings":
					st1.LoadElementData(this.SIMSettings);
					break;
				case "LatticeSIMSettings":
					st1.LoadElementData(this.LatticeSimSettings);
					break;
				case "Phase":
					st1.LoadElementData(this.Phase);
					break;
				case "ObjectiveSettings":
					st1.LoadElementData(this.ObjectiveSettings);
					break;
				case "PolarizingSettings":
					st1.LoadElementData(this.PolarizingSettings);
					break;
				case "TIESettings":
					st1.LoadElementData(this.TIESettings);
					break;
				case "LookupTableRef":
					st1.LoadElementData(this.LookupTableRef);
					break;

				default:
					result = false;
					break;
			}

			return result;
		}

		/// <summary>
		/// Writes Id always, Name only when it is non-empty, and the optional scalars only when
		/// they differ from their unset values. Each child is written, or its element removed,
		/// according to its Has flag. As a result, a derived ComponentBitCount, a None acquisition
		/// mode and empty light-source or polarizing data are not saved.
		/// </summary>
		protected override void SaveToXmlCore(Zenlelio.Micro.IXStorage st)
		{
			base.SaveToXmlCore(st);

			st.SetAttributeValue("Id", this.Id);
			if (!string.IsNullOrEmpty(this.name))
			{
				st.SetAttributeValue("Name", this.name);
			}
			st.SetConvertedElementValue("PixelType", pixelType);
			if (this.pixelType == PixelType.Gray32Float)
			{
				// The NaN flag is written only for Gray32Float pixels. For other pixel types a
				// loaded value is dropped on the next save.
				st.SetElementValue("MayContainNaNValues", this.mayContainNaNValues);
			}
			if (componentBitCount > 0)
			{
				st.SetElementValue("ComponentBitCount", this.componentBitCount);
			}
			if (this.acquisitionMode != AcquisitionModes.None)
			{
				// Somehow if statement and method with default value are different 
				// get as default stored value, if default values are different 
				st.SetConvertedElementValue("AcquisitionMode", this.acquisitionMode);
			}

			// No Has flag is passed for the two wavelengths. The overload used here receives the
			// field, which stays null unless the getter or the loader created it.
			st.SaveElementDataOrRemoveElement("IlluminationWavelength", illuminationWavelength);
			st.SaveElementDataOrRemoveElement("DetectionWavelength", detectionWavelength);
			st.SaveElementDataOrRemoveElement("DetectorSettings", detectorSettings, this.HasDetectorSettings);
			st.SaveElementDataOrRemoveElement("LightSourcesSettings", lightSourcesSettings, this.HasLightSourcesSettings);
			st.SaveElementDataOrRemoveElement("LightPath", lightPath, this.HasLightPath);
			st.SaveElementDataOrRemoveElement("EmChannelSettings", emChannel, this.HasEmChannelSetting);
			st.SaveElementDataOrRemoveElement("LaserScanInfo", laserScanInfo, this.HasLaserScanInfo);
			st.SaveElementDataOrRemoveElement("FilterSetRef", filterSetRef, this.HasFilterSetRef);
			st.SaveElementDataOrRemoveElement("SPIMIlluminationSettings", spimIlluminationSettings, this.HasSpimIlluminationSettings);
			st.SaveElementDataOrRemoveElement("SPIMDetectionSettings", spimDetectionSettings, this.HasSpimDetectionSettings);
			st.SaveElementDataOrRemoveElement("AiryscanSettings", airyScanSettings, this.HasAiryScanSettings);
			st.SaveElementDataOrRemoveElement("SIMSettings", simSettings, this.HasSIMSettings);
			st.SaveElementDataOrRemoveElement("LatticeSIMSettings", latticeSimSettings, this.HasLatticeSimSettings);
			st.SaveElementDataOrRemoveElement("Phase", phaseMetadata, this.HasPhase);
			st.SaveElementDataOrRemoveElement("ObjectiveSettings", objectiveSettings, this.HasObjectiveSettings);
			st.SaveElementDataOrRemoveElement("PolarizingSettings", polarizingSettings, this.HasPolarizingSettings);
			st.SaveElementDataOrRemoveElement("TIESettings", tieSettings, this.HasTIESettings);
			st.SaveElementDataOrRemoveElement("LookupTableRef", lookupTableRef, this.HasLookupTableRef);
		}

		/// <summary>
		/// Schema lookups for this store use the single path segment "DimensionChannel".
		/// </summary>
		protected override string[] GetSchemaPath()
		{
            return new[] {"DimensionChannel"};
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Returns true only when the application name, lower-cased, contains one of the four
		/// listed version substrings and also the colour word tested inside each branch. Without
		/// application data it returns false. The four branches are independent, so any one match
		/// is enough.
		/// </summary>
		private bool HasWrongAttenuationValue(InformationMetadata information)
		{
			// Special condition for Blue application
			if ((information != null) && information.HasApplication)
			{
				var appName = information.Application.Name.ToLowerInvariant();
				if (appName.Contains("zen 2.1"))
				{
					if (appName.Contains("blue"))
					{
						return true;
					}
				}
				if (appName.Contains("zen 2.2"))
				{
					if (appName.Contains("blue"))
					{
						return true;
					}
				}
				if (appName.Contains("zen 2.3"))
				{
					if (appName.Contains("blue"))
					{
						return true;
					}
				}
				if (appName.Contains("zen 2.5"))
				{
					if (appName.Contains("blue"))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Returns true and leaves the intensity unchanged when there is no experiment storage or
		/// no recalculator service is registered. It returns false only when the service exists but
		/// returns null. A replaced value arrives through the ref parameter in the same percent
		/// units the caller passed in.
		/// </summary>
		private bool TryRecalculateLaserIntensity(InformationMetadata information, Zenlelio.Micro.IXStorage experimentStorage, double wavelength, ref double laserIntensity)
		{
			var successfullyRecalculated = true;
			// Some characterization of experimentStorage:
			// - Used from within CZIFormatter only, so most likely cannot be null
			// - CZIFormatter calls GetExperimentBlock() to extract the XStorage<Experiment>, which 
			//   is filled in ZEN 2.3 OR_9087.czi and ZEN 2.5 OR_16308.czi only.
			if (experimentStorage != null)
			{
				var recalculator = Zenlelio.Micro.ApplicationServiceProvider.Instance.TryGetService<IMetadataLaserIntensityRecalculator>();
				if (recalculator != null)
				{
					// The service gets the application when one is present, all tracks and
					// channels of the image, this channel, the experiment storage, the rounded
					// wavelength and the current intensity. The information argument and its image
					// dimensions must therefore be non-null.
					var recalculatedLaserIntensity = recalculator.TryRecalculate(
											(information.HasApplication) ? information.Application : null,
											information.Image.Dimensions.Tracks,
											information.Image.Dimensions.Channels,
											this,
											experimentStorage,
											wavelength,
											laserIntensity);
					if (recalculatedLaserIntensity != null)
					{
						laserIntensity = (double)recalculatedLaserIntensity;
					} 
					else
					{
						successfullyRecalculated = false;
					}
				}
			}
			return successfullyRecalculated;
		}
		#endregion
	}
}
