/*
 * Holds SEM acquisition parameters as plain strings in the base key/value store, each keyed by its
 * property name and read as an empty string when unset, plus an optional System child object. Only
 * the scan rotation is interpreted: GetScanRotationAsDegrees strips whitespace, splits the text
 * into a number and a trailing unit with a right-to-left regex, and returns the number only when
 * the unit is the degree sign. The System child is created lazily, copied deeply on Clone, loaded
 * from an element named System and saved from its backing field so saving does not create it.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace Zenlelio.Micro.Metadata;

public partial class SEMParametersMetadata : MetadataStore
{
    public const string StageTiltCorrection_NotActivated = "not_activated";
    
    private SEMSystemParametersMetadata? system;

    public bool HasSystem => system != null;

    /// <summary>
    /// Reading System creates an empty child on first access; use HasSystem to check for one
    /// without creating it.
    /// </summary>
    public SEMSystemParametersMetadata System
    {
        get
        {
            system ??= new SEMSystemParametersMetadata();

            return system;
        }
        set => system = value;
    }

    /// <summary>
    /// Values are kept as text exactly as stored; apart from ScanRotation nothing in this class
    /// parses them.
    /// </summary>
    public string ColumnType
    {
        get => GetValue(nameof(ColumnType), "");
        set => SetValue(nameof(ColumnType), value);
    }

    public string Detector
    {
        get => GetValue(nameof(Detector), "");
        set => SetValue(nameof(Detector), value);
    }

    public string AcceleratingVoltage
    {
        get => GetValue(nameof(AcceleratingVoltage), "");
        set => SetValue(nameof(AcceleratingVoltage), value);
    }

    public string ElectronDose
    {
        get => GetValue(nameof(ElectronDose), "");
        set => SetValue(nameof(ElectronDose), value);
    }

    public string Magnification
    {
        get => GetValue(nameof(Magnification), "");
        set => SetValue(nameof(Magnification), value);
    }

    public string StageXPosition
    {
        get => GetValue(nameof(StageXPosition), "");
        set => SetValue(nameof(StageXPosition), value);
    }

    public string StageYPosition
    {
        get => GetValue(nameof(StageYPosition), "");
        set => SetValue(nameof(StageYPosition), value);
    }

    public string StageZPosition
    {
        get => GetValue(nameof(StageZPosition), "");
        set => SetValue(nameof(StageZPosition), value);
    }

    public string StageTilt
    {
        get => GetValue(nameof(StageTilt), "");
        set => SetValue(nameof(StageTilt), value);
    }

    public string StageRotation
    {
        get => GetValue(nameof(StageRotation), "");
        set => SetValue(nameof(StageRotation), value);
    }

    public string StageTiltCorrection
    {
        get => GetValue(nameof(StageTiltCorrection), "");
        set => SetValue(nameof(StageTiltCorrection), value);
    }

    public string Brightness
    {
        get => GetValue(nameof(Brightness), "");
        set => SetValue(nameof(Brightness), value);
    }

    public string Contrast
    {
        get => GetValue(nameof(Contrast), "");
        set => SetValue(nameof(Contrast), value);
    }

    public string DwellTime
    {
        get => GetValue(nameof(DwellTime), "");
        set => SetValue(nameof(DwellTime), value);
    }

    public string CollectorBias
    {
        get => GetValue(nameof(CollectorBias), "");
        set => SetValue(nameof(CollectorBias), value);
    }

    public string SampleId
    {
        get => GetValue(nameof(SampleId), "");
        set => SetValue(nameof(SampleId), value);
    }

    public string PhotoNumber
    {
        get => GetValue(nameof(PhotoNumber), "");
        set => SetValue(nameof(PhotoNumber), value);
    }

    public string ChamberPressure
    {
        get => GetValue(nameof(ChamberPressure), "");
        set => SetValue(nameof(ChamberPressure), value);
    }

    public string SystemVacuum
    {
        get => GetValue(nameof(SystemVacuum), "");
        set => SetValue(nameof(SystemVacuum), value);
    }

    public string SpecimenCurrent
    {
        get => GetValue(nameof(SpecimenCurrent), "");
        set => SetValue(nameof(SpecimenCurrent), value);
    }

    public string ScanSpeed
    {
        get => GetValue(nameof(ScanSpeed), "");
        set => SetValue(nameof(ScanSpeed), value);
    }

    public string NoiseReductionMode
    {
        get => GetValue(nameof(NoiseReductionMode), "");
        set => SetValue(nameof(NoiseReductionMode), value);
    }

    public string NoiseReduction
    {
        get => GetValue(nameof(NoiseReduction), "");
        set => SetValue(nameof(NoiseReduction), value);
    }

    public string StigmationX
    {
        get => GetValue(nameof(StigmationX), "");
        set => SetValue(nameof(StigmationX), value);
    }

    public string StigmationY
    {
        get => GetValue(nameof(StigmationY), "");
        set => SetValue(nameof(StigmationY), value);
    }

    public string ApertureSize
    {
        get => GetValue(nameof(ApertureSize), "");
        set => SetValue(nameof(ApertureSize), value);
    }

    public string FrameStoreResolution
    {
        get => GetValue(nameof(FrameStoreResolution), "");
        set => SetValue(nameof(FrameStoreResolution), value);
    }

    public string ImageStorage
    {
        get => GetValue(nameof(ImageStorage), "");
        set => SetValue(nameof(ImageStorage), value);
    }

    public string StageCenterX
    {
        get => GetValue(nameof(StageCenterX), "");
        set => SetValue(nameof(StageCenterX), value);
    }

    public string StageCenterY
    {
        get => GetValue(nameof(StageCenterY), "");
        set => SetValue(nameof(StageCenterY), value);
    }

    public string StageMPosition
    {
        get => GetValue(nameof(StageMPosition), "");
        set => SetValue(nameof(StageMPosition), value);
    }

    public string BeamOffsetX
    {
        get => GetValue(nameof(BeamOffsetX), "");
        set => SetValue(nameof(BeamOffsetX), value);
    }

    public string BeamOffsetY
    {
        get => GetValue(nameof(BeamOffsetY), "");
        set => SetValue(nameof(BeamOffsetY), value);
    }

    public string ScanRotation
    {
        get => GetValue(nameof(ScanRotation), "");
        set => SetValue(nameof(ScanRotation), value);
    }

    /// <summary>
    /// With RightToLeft the engine matches from the end of the input, so the second group greedily
    /// takes the trailing run of characters that are not digits, '^' or '.', and the first group
    /// takes everything before it; both groups may be empty.
    /// </summary>
    [GeneratedRegex(@"(.*)([^0-9^.]*)", RegexOptions.RightToLeft)]
    private static partial Regex ScanRotationRegex();

    /// <summary>
    /// Gets the scan rotation as degrees (or NaN if not available)
    /// </summary>
    /// <returns>The scan rotation value or NaN</returns>
    public double GetScanRotationAsDegrees()
    {
        // Reads the stored text once into a local, which is then normalised and split.
        var scanRotation = ScanRotation;

        // Null, empty or whitespace-only text means no rotation is stored, reported as NaN rather
        // than 0.
        if (string.IsNullOrWhiteSpace(scanRotation))
        {
            return double.NaN;
        }

        // Removing all whitespace lets input such as "12.5 °" yield the unit "°" instead of a unit
        // that starts with a space, which would fail the unit check.
        scanRotation = new string(scanRotation.Where(c => !char.IsWhiteSpace(c)).ToArray());

        var match = ScanRotationRegex().Match(scanRotation);

        if (!match.Success)
        {
            return double.NaN;
        }

        // For example "-12.5°" splits into "-12.5" and "°" and returns -12.5, while "12.5deg"
        // gives the unit "deg" and "12.5" gives an empty unit, both returning NaN.
        var numberText = match.Groups[1].Value;
        var unit = match.Groups[2].Value;

        // Only the exact degree sign is accepted; any other unit, or none, gives NaN rather than a
        // converted value.
        if (unit != "°")
        {
            return double.NaN;
        }

        // TryParse here uses the invariant culture, so a point is always the decimal separator,
        // whatever the machine settings.
        if (string.IsNullOrWhiteSpace(numberText) ||
            !double.TryParse(numberText, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var number))
        {
            // A unit with no number, e.g. "°" alone, or text that is not a float such as "1.2.3°"
            // lands here.
            return double.NaN;
        }

        // Because AllowThousands is set, group commas are accepted, so "1,234.5°" returns 1234.5.
        return number;
    }

    public string SampleHolderOffset
    {
        get => GetValue(nameof(SampleHolderOffset), "");
        set => SetValue(nameof(SampleHolderOffset), value);
    }

    public string SampleHolder
    {
        get => GetValue(nameof(SampleHolder), "");
        set => SetValue(nameof(SampleHolder), value);
    }

    public string LensToFlat
    {
        get => GetValue(nameof(LensToFlat), "");
        set => SetValue(nameof(LensToFlat), value);
    }

    public string LensClearance
    {
        get => GetValue(nameof(LensClearance), "");
        set => SetValue(nameof(LensClearance), value);
    }

    public string SpacerThickness
    {
        get => GetValue(nameof(SpacerThickness), "");
        set => SetValue(nameof(SpacerThickness), value);
    }

    public string SpecimenHeight
    {
        get => GetValue(nameof(SpecimenHeight), "");
        set => SetValue(nameof(SpecimenHeight), value);
    }

    public string SpecimenDiameter
    {
        get => GetValue(nameof(SpecimenDiameter), "");
        set => SetValue(nameof(SpecimenDiameter), value);
    }

    public SEMParametersMetadata Clone()
    {
        // Clone builds a fresh instance and lets AddClonedItems fill it, so base entries and the
        // System child are copied in one pass.
        var result = new SEMParametersMetadata();

        AddClonedItems(result);

        return result;
    }

    /// <summary>
    /// The typed check means System is copied only when the target is this type; a null System
    /// stays null in the copy instead of becoming an empty object.
    /// </summary>
    protected override void AddClonedItems(MetadataStore store)
    {
        base.AddClonedItems(store);

        if (store is SEMParametersMetadata storeTyped)
        {
            if (system != null)
            {
                storeTyped.system = system.Clone();
            }
        }
    }

    protected override bool LoadSingleElement(IXStorage st1)
    {
        // Elements the base class handles never reach the switch; any name other than System
        // returns false.
        if (base.LoadSingleElement(st1))
        {
            return true;
        }

        var res = true;

        switch (st1.Name)
        {
            case nameof(System):
                // Going through the property creates the child before the element's data is loaded
                // into it.
                st1.LoadElementData(System);
                break;

            default:
                res = false;
                break;
        }

        return res;
    }

    protected override void SaveToXmlCore(IXStorage st)
    {
        // The field is passed instead of the property so that saving never creates an empty
        // System.
        st.SaveElementDataOrRemoveElement(nameof(System), system);
    }
}
