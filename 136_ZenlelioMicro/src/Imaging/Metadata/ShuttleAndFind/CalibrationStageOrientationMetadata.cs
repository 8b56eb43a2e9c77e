/*
 * Records the orientation of the stage axes as two integers under
 * ShuttleAndFindCalibration/StageOrientation, where only 1 and -1 count as valid. Both values are
 * fields, so loading, saving and cloning handle them explicitly. A missing attribute loads as 0,
 * which is invalid, and an invalid value is not written. A value such as 2 is therefore dropped on
 * save and reads back as 0.
 */
using Zenlelio.Micro.Metadata;
namespace Zenlelio.Micro.Imaging.Metadata.ShuttleAndFind;

public class CalibrationStageOrientationMetadata : MetadataStore
{
    private int x;
    private int y;

    /// <summary>
    /// Only the two direction signs are valid; 0, the field default, means no orientation is known.
    /// </summary>
    public bool HasValidX
    {
        get
        {
            return x == 1 || x == -1;
        }
    }

    public bool HasValidY
    {
        get
        {
            return y == 1 || y == -1;
        }
    }

    public int X
    {
        get
        {
            return x;
        }
        set
        {
            x = value;
        }
    }

    public int Y
    {
        get
        {
            return y;
        }
        set
        {
            y = value;
        }
    }

    public CalibrationStageOrientationMetadata Clone()
    {
        var clonedStore = new CalibrationStageOrientationMetadata();
        AddClonedItems(clonedStore);
        return clonedStore;
    }

    protected override void AddClonedItems(MetadataStore store)
    {
        base.AddClonedItems(store);
        if (store is CalibrationStageOrientationMetadata calibrationStageOrientationMetadata)
        {
            calibrationStageOrientationMetadata.x = x;
            calibrationStageOrientationMetadata.y = y;
        }
    }

    protected override string[] GetSchemaPath()
    {
        return new string[]
        {
            "ShuttleAndFindCalibration",
            "StageOrientation"
        };
    }

    protected override void LoadFromXmlCore(IXStorage st)
    {
        base.LoadFromXmlCore(st);
        x = st.GetAttributeValue("X", 0);
        y = st.GetAttributeValue("Y", 0);
    }

    protected override void SaveToXmlCore(IXStorage st)
    {
        base.SaveToXmlCore(st);
        // Each axis is written on its own, so one valid axis can be saved while the other is
        // omitted.
        if (HasValidX)
        {
            st.SetAttributeValue("X", X);
        }
        if (HasValidY)
        {
            st.SetAttributeValue("Y", Y);
        }
    }
}
