/*
 * Stores one calibration marker, an Id plus stage X, stage Y and focus positions, as attributes of
 * a Marker element under ShuttleAndFindCalibration/Markers. The values live in fields rather than
 * the base store, so LoadFromXmlCore, SaveToXmlCore and AddClonedItems each handle all four
 * explicitly. NaN stands for an absent position. A missing attribute loads as NaN and a NaN
 * position is left out on save, so absence survives a round trip.
 */
using Zenlelio.Micro.Metadata;

namespace Zenlelio.Micro.Imaging.Metadata.ShuttleAndFind;

public class CalibrationMarkerMetadata : MetadataStore
{
    private const string AttributeNameFocusPosition = "FocusPosition";
    private const string AttributeNameId = "Id";

    private const string ElementNameMarker = "Marker";
    private const string ElementNameMarkers = "Markers";
    private const string ElementNameShuttleAndFindCalibration = "ShuttleAndFindCalibration";

    private const string AttributeNameStageXPosition = "StageXPosition";
    private const string AttributeNameStageYPosition = "StageYPosition";

    /// <summary>
    /// Default Id for new markers; a loaded marker without an Id attribute gets an empty string
    /// instead.
    /// </summary>
    private string id = "1";
    /// <summary>
    /// Positions start at 0, not NaN, so a freshly created marker writes all three positions on
    /// save.
    /// </summary>
    private double focusPosition;
    private double stageXPosition;
    private double stageYPosition;

    public double FocusPosition
    {
        get
        {
            return focusPosition;
        }
        set
        {
            focusPosition = value;
        }
    }

    public string Id
    {
        get
        {
            return id;
        }
        set
        {
            id = value;
        }
    }

    public double StageXPosition
    {
        get
        {
            return stageXPosition;
        }
        set
        {
            stageXPosition = value;
        }
    }

    public double StageYPosition
    {
        get
        {
            return stageYPosition;
        }
        set
        {
            stageYPosition = value;
        }
    }

    /// <summary>
    /// Creates a new marker and relies on AddClonedItems to copy the fields, since they sit outside
    /// the base store.
    /// </summary>
    public CalibrationMarkerMetadata Clone()
    {
        var clonedStore = new CalibrationMarkerMetadata();
        AddClonedItems(clonedStore);
        return clonedStore;
    }

    public override string ToString()
    {
        // Formats each value with two decimals in the current culture, so X 1.5, Y -2 and focus 10
        // give (1.50, -2.00, 10.00) where the decimal separator is a period.
        return $"({StageXPosition:N2}, {StageYPosition:N2}, {FocusPosition:N2})";
    }

    protected override void AddClonedItems(MetadataStore store)
    {
        base.AddClonedItems(store);
        if (store is CalibrationMarkerMetadata calibrationMarkerMetadata)
        {
            // All four fields must be copied here; any field added to the class later would
            // otherwise be lost on clone.
            calibrationMarkerMetadata.id = id;
            calibrationMarkerMetadata.stageXPosition = stageXPosition;
            calibrationMarkerMetadata.stageYPosition = stageYPosition;
            calibrationMarkerMetadata.focusPosition = focusPosition;
        }
    }

    protected override string[] GetSchemaPath()
    {
        return new string[]
        {
            ElementNameShuttleAndFindCalibration,
            ElementNameMarkers,
            ElementNameMarker
        };
    }

    protected override void LoadFromXmlCore(IXStorage st)
    {
        base.LoadFromXmlCore(st);
        id = st.GetAttributeValue(AttributeNameId, string.Empty);
        stageXPosition = st.GetAttributeValue(AttributeNameStageXPosition, double.NaN);
        stageYPosition = st.GetAttributeValue(AttributeNameStageYPosition, double.NaN);
        focusPosition = st.GetAttributeValue(AttributeNameFocusPosition, double.NaN);
    }

    protected override void SaveToXmlCore(IXStorage st)
    {
        base.SaveToXmlCore(st);
        // Id is written unconditionally, even when empty; only the positions are conditional.
        st.SetAttributeValue(AttributeNameId, Id);
        if (!double.IsNaN(stageXPosition))
        {
            st.SetAttributeValue(AttributeNameStageXPosition, StageXPosition);
        }
        if (!double.IsNaN(stageYPosition))
        {
            st.SetAttributeValue(AttributeNameStageYPosition, StageYPosition);
        }
        if (!double.IsNaN(focusPosition))
        {
            st.SetAttributeValue(AttributeNameFocusPosition, FocusPosition);
        }
    }
}
