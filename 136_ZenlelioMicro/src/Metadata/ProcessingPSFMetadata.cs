/*
 * Holds point-spread-function processing settings for an image as named elements in the inherited
 * Storage. Each scalar setting is a nullable property: its Has flag tests whether the element
 * exists, the getter returns null when it is absent, and assigning null removes the element. The
 * per-channel collection and the original scaling live in fields instead; LoadSingleElement reads
 * them and SaveToXmlCore writes them. InitializeFromAcquisitionData fills the settings from an
 * image document's acquisition metadata and reconciles the apertures and immersion indices. Merge
 * overlays another instance's present values and channels, and Clone copies the stored elements
 * plus both fields.
 */
using Zenlelio.Micro.Document;
using Zenlelio.Micro.Imaging;
using Zenlelio.Micro.Processing;
using Zenlelio.Micro.SharedPatterns;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Zenlelio.Micro.Metadata;

public class ProcessingPSFMetadata : MetadataStore
{
	/// <summary>
	/// Fallbacks handed to the element readers. Getters use them only after the Has check has found
	/// the element, so an absent element reads as null and never as one of these values.
	/// </summary>
	private const PsfSource DefaultSource = PsfSource.Other;
	private const PsfTypes DefaultType = PsfTypes.Other;
	private const PsfDimension DefaultDimension = PsfDimension.Other;
	private const Zenlelio.Micro.Processing.PupilGeometry DefaultPupilGeometry = Zenlelio.Micro.Processing.PupilGeometry.Other;
	private const ZStackOrientation DefaultZStackDirection = ZStackOrientation.Unknown;
	private const Zenlelio.Micro.Processing.PinholeGeometry DefaultPinholeGeometry = Zenlelio.Micro.Processing.PinholeGeometry.Other;
	private const double DefaultNAObjective = double.NaN;
	private const double DefaultEffectiveNA = double.NaN;
	private const double DefaultLateralMagnification = double.NaN;
	private const double DefaultOptovarMagnification = double.NaN;
	private const double DefaultUsedCoverglassIndex = double.NaN;
	private const double DefaultUsedCoverglassThickness = double.NaN;
	private const double DefaultUsedImmersionIndex = double.NaN;
	private const double DefaultDesignImmersionIndex = double.NaN;
	private const double DefaultDesignCoverglassIndex = double.NaN;
	private const double DefaultDesignCoverglassThickness = double.NaN;
	private const double DefaultWorkingDistance = double.NaN;
	private const double DefaultEmbeddingIndex = double.NaN;
	private const double DefaultEmbeddingThickness = double.NaN;
	private const int DefaultAnticipatedPolarWidth = 0;
	private const int DefaultAnticipatedPolarHeight = 0;

	/// <summary>
	/// GetSchemaPath returns this array as it is, so every instance shares the same array.
	/// </summary>
	private static string[] schemaPath = new string[] { "PSFProcessing" };

	/// <summary>
	/// Filled lazily by the Channels getter. While it is null or empty, each read of Channels
	/// rebuilds it from the "Channels" storage element.
	/// </summary>
	private ProcessingPSFChannelMetadataCollection? psfChannels;
	private Scaling? originalScaling;

	/// <summary>
	/// Counts only a scaling that has items, so the empty Scaling created by reading
	/// OriginalScaling does not make this true.
	/// </summary>
	public bool HasOriginalScaling => originalScaling != null && originalScaling.Items.Count > 0;

	public Scaling OriginalScaling
	{
		// Creates an empty Scaling on first read, so this getter never returns null.
		// FreezeEventsCore and LoadSingleElement depend on that.
		get
		{
			if (originalScaling == null)
			{
				originalScaling = new Scaling();
			}
			return originalScaling;
		}

		// Only InitializeFromAcquisitionData assigns through this setter, and it passes a clone of
		// the document's scaling.
		private set { originalScaling = value; }
	}

	public bool HasType => Storage.HasElement("Type");
	/// <summary>
	/// Every nullable property below follows the same pattern: the getter returns null when the
	/// element is absent, assigning null removes the element, and any other value is written with
	/// SetValue.
	/// </summary>
	public PsfTypes? Type
	{
		// Enum-valued settings are read through GetConvertedElementValue, while numeric and
		// boolean ones go through GetValue.
		get { return HasType ? Storage.GetConvertedElementValue("Type", DefaultType) : null; }
		set
		{
			if (value == null)
			{
				Storage.RemoveElement("Type");
			}
			else
			{
				SetValue("Type", value);
			}
		}
	}

	public bool HasSource => Storage.HasElement("Source");

	public PsfSource? Source
	{
		get { return HasSource ? Storage.GetConvertedElementValue("Source", DefaultSource) : null; }
		set
		{
			if (value == null)
			{
				Storage.RemoveElement("Source");
			}
			else
			{
				SetValue("Source", value);
			}
		}
	}

	public bool HasNAObjective => Storage.HasElement("NAObjective");
	public bool HasEffectiveNA => Storage.HasElement("EffectiveNA");

	public double? NAObjective
	{
		get { return HasNAObjective ? GetValue("NAObjective", DefaultNAObjective) : null; }
		set
		{
			if (value == null)
			{
				Storage.RemoveElement("NAObjective");
			}
			else
			{
				SetValue("NAObjective", value);
			}
		}
	}

	public double? EffectiveNA
	{
		get { return HasEffectiveNA ? GetValue("EffectiveNA", DefaultEffectiveNA) : null; }
		set
		{
			if (value == null)
			{
				Storage.RemoveElement("EffectiveNA");
			}
			else
			{
				SetValue("EffectiveNA", value);
			}
		}
	}

	public bool HasDimension => Storage.HasElement("Dimension");

	public PsfDimension? Dimension
	{
		get { return HasDimension ? Storage.GetConvertedElementValue("Dimension", DefaultDimension) : null; }
		set
		{
			if (value == null)
			{
				Storage.RemoveElement("Dimension");
			}
			else
			{
				SetValue("Dimension", value);
			}
		}
	}

	public bool HasPupilGeometry => Storage.HasElement("PupilGeometry");

	public PupilGeometry? PupilGeometry
	{
		get { return HasPupilGeometry ? Storage.GetConvertedElementValue("PupilGeometry", DefaultPupilGeometry) : null; }
		set
		{
			if (value == null)
			{
				Storage.RemoveElement("PupilGeometry");
			}
			else
			{
				SetValue("PupilGeometry", value);
			}
		}
	}

	public bool HasPinholeGeometry => Storage.HasElement("PinholeGeometry");

	public PinholeGeometry? PinholeGeometry
	{
		get { return HasPinholeGeometry ? Storage.GetConvertedElementValue("PinholeGeometry", DefaultPinholeGeometry) : null; }
		set
		{
			if (value == null)
			{
				Storage.RemoveElement("PinholeGeometry");
			}
			else
			{
				SetValue("PinholeGeometry", value);
			}
		}
	}

	public bool HasLateralMagnification => Storage.HasElement("LateralMagnification");

	public double? LateralMagnification
	{
		get { return HasLateralMagnification ? GetValue("LateralMagnification", DefaultLateralMagnification) : null; }
		set
		{
			if (value == null)
			{
				Storage.RemoveElement("LateralMagnification");
			}
			else
			{
				SetValue("LateralMagnification", value);
			}
		}
	}

	public bool HasOptovarMagnification => Storage.HasElement("OptovarMagnification");

	public double? OptovarMagnification
	{
		get { return HasOptovarMagnification ? GetValue("OptovarMagnification", DefaultOptovarMagnification) : null; }
		set
		{
			if (value == null)
			{
				Storage.RemoveElement("OptovarMagnification");
			}
			else
			{
				SetValue("OptovarMagnification", value);
			}
		}
	}

	public bool HasUsedCoverglassIndex => Storage.HasElement("UsedCoverglassIndex");

	public double? UsedCoverglassIndex
	{
		get { return HasUsedCoverglassIndex ? GetValue("UsedCoverglassIndex", DefaultUsedCoverglassIndex) : null; }
		set
		{
			if (value == null)
			{
				Storage.RemoveElement("UsedCoverglassIndex");
			}
			else
			{
				SetValue("UsedCoverglassIndex", value);
			}
		}
	}

	public bool HasUsedCoverglassThickness => Storage.HasElement("UsedCoverglassThickness");

	public double? UsedCoverglassThickness
	{
		get { return HasUsedCoverglassThickness ? GetValue("UsedCoverglassThickness", DefaultUsedCoverglassThickness) : null; }
		set
		{
			if (value == null)
			{
				Storage.RemoveElement("UsedCoverglassThickness");
			}
			else
			{
				SetValue("UsedCoverglassThickness", value);
			}
		}
	}

	public bool HasUsedImmersionIndex => Storage.HasElement("UsedImmersionIndex");

	public double? UsedImmersionIndex
	{
		get { return HasUsedImmersionIndex ? GetValue("UsedImmersionIndex", DefaultUsedImmersionIndex) : null; }
		set
		{
			if (value == null)
			{
				Storage.RemoveElement("UsedImmersionIndex");
			}
			else
			{
				SetValue("UsedImmersionIndex", value);
			}
		}
	}

	public bool HasDesignImmersionIndex => Storage.HasElement("DesignImmersionIndex");

	public double? DesignImmersionIndex
	{
		get { return HasDesignImmersionIndex ? GetValue("DesignImmersionIndex", DefaultDesignImmersionIndex) : null; }
		set
		{
			if (value == null)
			{
				Storage.RemoveElement("DesignImmersionIndex");
			}
			else
			{
				SetValue("DesignImmersionIndex", value);
			}
		}
	}

	public bool HasCollarImmersionIndex => Storage.HasElement("CollarImmersionIndex");

	public double? CollarImmersionIndex
	{
		// Uses the used-immersion fallback. Both fallbacks are NaN, so the result is the same.
		get { return HasCollarImmersionIndex ? GetValue("CollarImmersionIndex", DefaultUsedImmersionIndex) : null; }
		set
		{
			if (value == null)
			{
				Storage.RemoveElement("CollarImmersionIndex");
			}
			else
			{
				SetValue("CollarImmersionIndex", value);
			}
		}
	}

	public bool HasDesignCoverglassIndex => Storage.HasElement("DesignCoverglassIndex");

	public double? DesignCoverglassIndex
	{
		get { return HasDesignCoverglassIndex ? GetValue("DesignCoverglassIndex", DefaultDesignCoverglassIndex) : null; }
		set
		{
			if (value == null)
			{
				Storage.RemoveElement("DesignCoverglassIndex");
			}
			else
			{
				SetValue("DesignCoverglassIndex", value);
			}
		}
	}

	public bool HasDesignCoverglassThickness => Storage.HasElement("DesignCoverglassThickness");

	public double? DesignCoverglassThickness
	{
		get { return HasDesignCoverglassThickness ? GetValue("DesignCoverglassThickness", DefaultDesignCoverglassThickness) : null; }
		set
		{
			if (value == null)
			{
				Storage.RemoveElement("DesignCoverglassThickness");
			}
			else
			{
				SetValue("DesignCoverglassThickness", value);
			}
		}
	}

	public bool HasWorkingDistance => Storage.HasElement("WorkingDistance");

	public double? WorkingDistance
	{
		get { return HasWorkingDistance ? GetValue("WorkingDistance", DefaultWorkingDistance) : null; }
		set
		{
			if (value == null)
			{
				Storage.RemoveElement("WorkingDistance");
			}
			else
			{
				SetValue("WorkingDistance", value);
			}
		}
	}

	public bool HasEmbeddingIndex => Storage.HasElement("EmbeddingIndex");

	public double? EmbeddingIndex
	{
		get { return HasEmbeddingIndex ? GetValue("EmbeddingIndex", DefaultEmbeddingIndex) : null; }
		set
		{
			if (value == null)
			{
				Storage.RemoveElement("EmbeddingIndex");
			}
			else
			{
				SetValue("EmbeddingIndex", value);
			}
		}
	}

	public bool HasEmbeddingThickness => Storage.HasElement("EmbeddingThickness");

	public double? EmbeddingThickness
	{
		get { return HasEmbeddingThickness ? GetValue("EmbeddingThickness", DefaultEmbeddingThickness) : null; }
		set
		{
			if (value == null)
			{
				Storage.RemoveElement("EmbeddingThickness");
			}
			else
			{
				SetValue("EmbeddingThickness", value);
			}
		}
	}

	public bool HasAnticipatedPolarWidth => Storage.HasElement("AnticipatedPolarWidth");

	public int? AnticipatedPolarWidth
	{
		// Integer settings fall back to 0 instead of NaN.
		get { return HasAnticipatedPolarWidth ? GetValue("AnticipatedPolarWidth", DefaultAnticipatedPolarWidth) : null; }
		set
		{
			if (value == null)
			{
				Storage.RemoveElement("AnticipatedPolarWidth");
			}
			else
			{
				SetValue("AnticipatedPolarWidth", value);
			}
		}
	}

	public bool HasAnticipatedPolarHeight => Storage.HasElement("AnticipatedPolarHeight");

	public int? AnticipatedPolarHeight
	{
		get { return HasAnticipatedPolarHeight ? GetValue("AnticipatedPolarHeight", DefaultAnticipatedPolarHeight) : null; }
		set
		{
			if (value == null)
			{
				Storage.RemoveElement("AnticipatedPolarHeight");
			}
			else
			{
				SetValue("AnticipatedPolarHeight", value);
			}
		}
	}

	public bool HasZStackDirection => Storage.HasElement("ZStackDirection");

	public ZStackOrientation? ZStackDirection
	{
		get { return HasZStackDirection ? Storage.GetConvertedElementValue("ZStackDirection", DefaultZStackDirection) : null; }
		set
		{
			if (value == null)
			{
				Storage.RemoveElement("ZStackDirection");
			}
			else
			{
				SetValue("ZStackDirection", value);
			}
		}
	}

	public bool HasComplexExpansion => Storage.HasElement("ComplexExpansion");

	public bool? ComplexExpansion
	{
		// The stored flag falls back to false when read.
		get { return HasComplexExpansion ? GetValue("ComplexExpansion", false) : null; }
		set
		{
			if (value == null)
			{
				Storage.RemoveElement("ComplexExpansion");
			}
			else
			{
				SetValue("ComplexExpansion", value);
			}
		}
	}

	public bool HasReferenceSphereSize => Storage.HasElement("ReferenceSphereSize");

	public double? ReferenceSphereSize
	{
		// Falls back to 0.0 rather than NaN, as LorenzianSigma does.
		get { return HasReferenceSphereSize ? GetValue("ReferenceSphereSize", 0.0) : null; }
		set
		{
			if (value == null)
			{
				Storage.RemoveElement("ReferenceSphereSize");
			}
			else
			{
				SetValue("ReferenceSphereSize", value);
			}
		}
	}

	/// <summary>
	/// Reflects only the loaded field and does not consult Storage. It stays false until Channels
	/// has been read and holds at least one entry.
	/// </summary>
	public bool HasChannels => psfChannels != null && psfChannels.Count > 0;

	public ProcessingPSFChannelMetadataCollection Channels
	{
		get
		{
			// A cached collection is reused only while it is non-empty. An empty one is replaced
			// by a fresh instance on every read.
			if (psfChannels != null && psfChannels.Count > 0)
			{
				return psfChannels;
			}
			psfChannels = new ProcessingPSFChannelMetadataCollection();
			var channelsStorage = Storage.GetElement("Channels");
			if (channelsStorage != null)
			{
				// Each element returned by GetElements(null) becomes one channel entry, loaded by
				// its own LoadFromXml and added in the order returned.
				var elements = channelsStorage.GetElements(null);
				foreach (IXStorage ele in elements)
				{
					ProcessingPSFChannelMetadata processingPSFChannelMetadata = new();
					processingPSFChannelMetadata.LoadFromXml(ele);
					psfChannels.Add(processingPSFChannelMetadata);
				}
			}
			return psfChannels;
		}
	}

	public bool HasLorenzianSigma => Storage.HasElement("LorenzianSigma");

	public double? LorenzianSigma
	{
		get { return HasLorenzianSigma ? GetValue("LorenzianSigma", 0.0) : null; }
		set
		{
			if (value == null)
			{
				Storage.RemoveElement("LorenzianSigma");
			}
			else
			{
				SetValue("LorenzianSigma", value);
			}
		}
	}

	/// <summary>
	/// The order matters in this method. Scaling and the scalar settings come first, the aperture
	/// values are reconciled next, SIM dimensions are then written into the document, and finally
	/// one channel entry is built per acquisition channel. skipMVPInit is forwarded to each
	/// channel's own initialization.
	/// </summary>
	public void InitializeFromAcquisitionData(ImageDocument imageDocument, bool skipMVPInit = false)
	{
		PSFAcquisitionMetadataAccessor acquistionDataAccessor = new PSFAcquisitionMetadataAccessor(imageDocument.Metadata);
		if (imageDocument.Metadata.HasScaling)
		{
			OriginalScaling = imageDocument.Metadata.Scaling.Clone();
		}
		// Reading Channels guarantees psfChannels is non-null, which the psfChannels! append at
		// the end relies on. Clear then drops any entries loaded from storage.
		Channels.Clear();
		// Stays NaN when no immersion index is known, even as a best guess. The collar decision
		// further down reuses this value.
		double num = acquistionDataAccessor.GetImmersionRefractiveIndexAllowBestGuess();
		if (!double.IsNaN(num))
		{
			DesignImmersionIndex = num;
		}
		if (acquistionDataAccessor.HasZStackOrientation)
		{
			ZStackDirection = acquistionDataAccessor.ZStackOrientation;
		}
		if (acquistionDataAccessor.HasLateralMagnification)
		{
			LateralMagnification = acquistionDataAccessor.LateralMagnification;
		}
		double spimNaDetection = acquistionDataAccessor.GetSpimNaDetection();
		double effectiveNA = acquistionDataAccessor.EffectiveNA;
		// The SPIM detection aperture takes priority over the effective aperture. Either one seeds
		// both EffectiveNA and NAObjective, and an explicit objective aperture then overwrites
		// NAObjective.
		if (!double.IsNaN(spimNaDetection))
		{
			EffectiveNA = spimNaDetection;
			NAObjective = spimNaDetection;
		}
		else if (!double.IsNaN(effectiveNA))
		{
			EffectiveNA = effectiveNA;
			NAObjective = effectiveNA;
		}
		if (acquistionDataAccessor.HasNAObjective)
		{
			NAObjective = acquistionDataAccessor.NAObjective;
		}
		// Drops EffectiveNA when its ratio to NAObjective falls outside 0.1 to 1.0. For example,
		// 1.2/1.4 ≈ 0.857 is kept, 0.1/1.4 ≈ 0.071 is removed, and 1.4/1.2 ≈ 1.17 is removed. A
		// NaN ratio fails both comparisons, so the value stays.
		if (HasEffectiveNA && HasNAObjective)
		{
			double? effectiveNA2 = EffectiveNA;
			double? nAObjective = NAObjective;
			// Both Has flags are true here, so both getters return values and naRatio.Value cannot
			// be null.
			double? naRatio = ((!effectiveNA2.HasValue || !nAObjective.HasValue) ? ((double?)null) : new double?(effectiveNA2.GetValueOrDefault() / nAObjective.GetValueOrDefault()));
			double valueOrDefault = naRatio.Value;
			if (valueOrDefault < 0.1 || valueOrDefault > 1.0)
			{
				EffectiveNA = null;
			}
		}
		// If the objective aperture is known and either no immersion index was found or the
		// aperture exceeds it, the collar index becomes max(1.0, aperture) and
		// DesignImmersionIndex is removed. For example, aperture 1.4 with index 1.33 gives a
		// collar of 1.4, aperture 0.8 with NaN gives 1.0, and aperture 1.2 with index 1.518
		// changes nothing.
		double? nAObjective2 = NAObjective;
		if (nAObjective2.HasValue)
		{
			nAObjective2 = NAObjective;
			double objectiveNA = nAObjective2.Value;
			if (!double.IsNaN(objectiveNA))
			{
				if (double.IsNaN(num))
				{
					CollarImmersionIndex = Math.Max(1.0, objectiveNA);
					// Assigning the null value removes the DesignImmersionIndex element that may
					// have been set above.
					nAObjective2 = null;
					DesignImmersionIndex = nAObjective2;
				}
				else if (objectiveNA > num)
				{
					CollarImmersionIndex = Math.Max(1.0, objectiveNA);
					nAObjective2 = null;
					DesignImmersionIndex = nAObjective2;
				}
			}
		}
		// A NaN value means the optovar magnification is unknown, so the element is left
		// untouched.
		double optovarMagnification = acquistionDataAccessor.OptovarMagnification;
		if (!double.IsNaN(optovarMagnification))
		{
			OptovarMagnification = optovarMagnification;
		}
		if (acquistionDataAccessor.HasPupilGeometry)
		{
			PupilGeometry = acquistionDataAccessor.PupilGeometry;
		}
		if (acquistionDataAccessor.HasWorkingDistance)
		{
			WorkingDistance = acquistionDataAccessor.WorkingDistance;
		}
		// Writes into the image document's dimensions, not into this store.
		InitializeSimSrAcquisitionParameters(imageDocument);
		
		// Each new entry takes its id from its index and is appended to the collection cleared
		// above. For example, three acquisition channels yield entries for indices 0, 1 and 2.
		int count = acquistionDataAccessor.Channels.Count;
		for (int i = 0; i < count; i++)
		{
			ProcessingPSFChannelMetadata processingPSFChannelMetadata = new ProcessingPSFChannelMetadata();
			processingPSFChannelMetadata.AssignIdForIndex(i);
			processingPSFChannelMetadata.InitializeFromAcquisitionData(imageDocument, skipMVPInit);
			psfChannels!.Add(processingPSFChannelMetadata);
		}
	}

	/// <summary>
	/// Pairs channel i with a MultiviewParameter built for the same index. The first read of
	/// Channels may load the entries from storage.
	/// </summary>
	public void SetMultiviewParameters(ImageDocument image)
	{
		for (int i = 0; i < Channels.Count; i++)
		{
			MultiviewParameter multiviewParameter = new MultiviewParameter(image, i);
			Channels[i].SetMultiviewParameter(multiviewParameter.Parameter);
		}
	}

	/// <summary>
	/// Acts only when the document has image information, multi-phase bounds and processing data
	/// with a "StructuredIllumination" entry. Phases then replace the H dimension positions and
	/// rotations replace the R dimension positions. For example, "0 1.5;3" becomes [0, 1.5, 3].
	/// </summary>
	public void InitializeSimSrAcquisitionParameters(ImageDocument image)
	{
		InformationMetadata information = image.Metadata.Information;
		if (information.HasImage && image.Bounds.IsMultiPhase && information.HasProcessing && information.Processing.HasValue("StructuredIllumination"))
		{
			IXStorage iXStorage = (IXStorage)information.Processing.GetData("StructuredIllumination");
			var phasesValue = iXStorage.GetElementValue("Phases", string.Empty);
			if (!string.IsNullOrEmpty(phasesValue))
			{
				List<double> phaseItems = new List<double>();
				// Values may be separated by ';' or by spaces. An empty piece, such as one left by
				// "0; 1", is skipped. Parsing uses the invariant culture.
				string[] array = phasesValue.Split(new char[] { ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);
				Array.ForEach(array, delegate (string x)
				{
					// double.Parse throws on a piece that is not numeric. That happens before
					// ClearH runs, so the H dimension keeps its old positions.
					phaseItems.Add(double.Parse(x, CultureInfo.InvariantCulture));
				});
				information.Image!.Dimensions.ClearH();
				information.Image!.Dimensions.H!.Positions.List.SetValues(phaseItems);
			}

			// Rotations are handled independently of phases, so either one can be present without
			// the other.
			var rotationsValue = iXStorage.GetElementValue("Rotations", string.Empty);
			if (!string.IsNullOrEmpty(rotationsValue))
			{
				List<double> rotationItems = new List<double>();
				string[] array2 = rotationsValue.Split(new char[] { ';', ' ' }, StringSplitOptions.RemoveEmptyEntries);
				Array.ForEach(array2, delegate (string x)
				{
					rotationItems.Add(double.Parse(x, CultureInfo.InvariantCulture));
				});
				information.Image!.Dimensions.ClearR();
				information.Image!.Dimensions.R!.Positions.List.SetValues(rotationItems);
			}
		}
	}

	/// <summary>
	/// Values present in the other instance overwrite this one's, and values absent there leave
	/// this one unchanged.
	/// </summary>
	public void Merge(ProcessingPSFMetadata other)
	{
		if (other.HasSource)
		{
			Source = other.Source;
		}
		if (other.HasType)
		{
			Type = other.Type;
		}
		if (other.HasNAObjective)
		{
			NAObjective = other.NAObjective;
		}
		if (other.HasEffectiveNA)
		{
			EffectiveNA = other.EffectiveNA;
		}
		if (other.HasDimension)
		{
			Dimension = other.Dimension;
		}
		if (other.HasPupilGeometry)
		{
			PupilGeometry = other.PupilGeometry;
		}
		if (other.HasPinholeGeometry)
		{
			PinholeGeometry = other.PinholeGeometry;
		}
		if (other.HasLateralMagnification)
		{
			LateralMagnification = other.LateralMagnification;
		}
		if (other.HasOptovarMagnification)
		{
			OptovarMagnification = other.OptovarMagnification;
		}
		if (other.HasUsedCoverglassIndex)
		{
			UsedCoverglassIndex = other.UsedCoverglassIndex;
		}
		if (other.HasUsedCoverglassThickness)
		{
			UsedCoverglassThickness = other.UsedCoverglassThickness;
		}
		if (other.HasUsedImmersionIndex)
		{
			UsedImmersionIndex = other.UsedImmersionIndex;
		}
		if (other.HasDesignImmersionIndex)
		{
			DesignImmersionIndex = other.DesignImmersionIndex;
		}
		if (other.HasCollarImmersionIndex)
		{
			CollarImmersionIndex = other.CollarImmersionIndex;
		}
		if (other.HasDesignCoverglassIndex)
		{
			DesignCoverglassIndex = other.DesignCoverglassIndex;
		}
		if (other.HasDesignCoverglassThickness)
		{
			DesignCoverglassThickness = other.DesignCoverglassThickness;
		}
		if (other.HasWorkingDistance)
		{
			WorkingDistance = other.WorkingDistance;
		}
		if (other.HasEmbeddingIndex)
		{
			EmbeddingIndex = other.EmbeddingIndex;
		}
		if (other.HasEmbeddingThickness)
		{
			EmbeddingThickness = other.EmbeddingThickness;
		}
		if (other.HasAnticipatedPolarWidth)
		{
			AnticipatedPolarWidth = other.AnticipatedPolarWidth;
		}
		if (other.HasAnticipatedPolarHeight)
		{
			AnticipatedPolarHeight = other.AnticipatedPolarHeight;
		}
		if (other.HasZStackDirection)
		{
			ZStackDirection = other.ZStackDirection;
		}
		if (other.HasComplexExpansion)
		{
			ComplexExpansion = other.ComplexExpansion;
		}
		if (other.HasReferenceSphereSize)
		{
			ReferenceSphereSize = other.ReferenceSphereSize;
		}
		// Channels are matched by position: shared indices are merged and extra entries are cloned
		// and appended. For example, merging 3 channels into 2 merges two entries and appends a
		// clone of the third.
		for (int i = 0; i < other.Channels.Count; i++)
		{
			if (i < Channels.Count)
			{
				Channels[i].Merge(other.Channels[i]);
			}
			else
			{
				Channels.Add(other.Channels[i].Clone());
			}
		}
	}

	public ProcessingPSFMetadata Clone()
	{
		// The new instance starts empty, and AddClonedItems fills it from this one.
		ProcessingPSFMetadata processingPSFMetadata = new ProcessingPSFMetadata();
		AddClonedItems(processingPSFMetadata);
		return processingPSFMetadata;
	}

	/// <summary>
	/// The base class copies the stored elements first. The two field-held parts are then cloned
	/// separately, because they do not live in Storage.
	/// </summary>
	protected override void AddClonedItems(MetadataStore store)
	{
		base.AddClonedItems(store);
		if (store is ProcessingPSFMetadata processingPSFMetadata)
		{
			// A non-null but empty channel collection is still cloned.
			if (psfChannels != null)
			{
				processingPSFMetadata.psfChannels = psfChannels.Clone();
			}
			// An empty scaling is not copied. The clone's getter creates its own empty Scaling on
			// first read anyway.
			if (HasOriginalScaling)
			{
				processingPSFMetadata.originalScaling = originalScaling!.Clone();
			}
		}
	}

	/// <summary>
	/// Forwards the freeze state to the scaling as well. Reading OriginalScaling creates an empty
	/// Scaling if none exists yet.
	/// </summary>
	protected override void FreezeEventsCore(bool freeze)
	{
		base.FreezeEventsCore(freeze);
		OriginalScaling.FreezeEvents(freeze);
	}

	/// <summary>
	/// The base class handles an element first. Returns true when this class or the base has
	/// consumed it, and false for names that neither recognizes.
	/// </summary>
	protected override bool LoadSingleElement(IXStorage st1)
	{
		if (base.LoadSingleElement(st1))
		{
			return true;
		}
		bool flag = true;
		switch (st1.Name)
		{
			case "OriginalScaling":
				st1.LoadElementData(OriginalScaling);
				break;
			case "Channels":
				// The element's data is loaded into the collection returned by the Channels
				// getter.
				st1.LoadElementData(Channels);
				break;
			default:
				flag = false;
				break;
		}
		return flag;
	}

	/// <summary>
	/// The channel field is passed even when null. The scaling is written only when it has items,
	/// so an empty one produces no element here.
	/// </summary>
	protected override void SaveToXmlCore(IXStorage st)
	{
		base.SaveToXmlCore(st);
		st.SaveElementDataOrRemoveElement("Channels", psfChannels);
		if (HasOriginalScaling)
		{
			st.SaveElementData("OriginalScaling", originalScaling!);
		}
	}

	protected override string[] GetSchemaPath()
	{
		return schemaPath;
	}
}
