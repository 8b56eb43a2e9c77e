/*
 * Holds shuttle-and-find data for an image, an optional calibration and an image rotation angle,
 * under the ShuttleAndFindData schema element. The calibration getter creates the calibration on
 * first use, while HasCalibration looks only at the backing field. As a result HasCalibration
 * stays false until the calibration is read, assigned or loaded. Saving passes the possibly null
 * field to SaveElementDataOrRemoveElement, and cloning copies the calibration only when one
 * exists.
 */
using Zenlelio.Micro.Metadata;

namespace Zenlelio.Micro.Imaging.Metadata.ShuttleAndFind;

public class AppliancesShuttleAndFindMetadata : MetadataStore
{
    public AppliancesShuttleAndFindMetadata()
    {
        // NaN marks that no rotation has been set.
        ImageRotation = double.NaN;
    }

    private const string ElementNameCalibration = "Calibration";
    private const string ElementNameShuttleAndFindData = "ShuttleAndFindData";

    private ShuttleAndFindCalibrationMetadata? calibration;

    public ShuttleAndFindCalibrationMetadata Calibration
    {
        get
        {
            if (calibration == null)
            {
                calibration = new ShuttleAndFindCalibrationMetadata();
            }
            return calibration;
        }

        set
        {
            calibration = value;
        }
    }

    /// <summary>
    /// Reading Calibration even once makes this true, because the getter creates an empty
    /// calibration.
    /// </summary>
    public bool HasCalibration
    {
        get
        {
            return calibration != null;
        }
    }

    public double ImageRotation { get; set; }

    public AppliancesShuttleAndFindMetadata Clone()
    {
        var clonedStore = new AppliancesShuttleAndFindMetadata();
        AddClonedItems(clonedStore);
        return clonedStore;
    }

    protected override void AddClonedItems(MetadataStore store)
    {
        base.AddClonedItems(store);
        // Without a calibration the clone keeps a null field, so its HasCalibration matches the
        // source.
        if (store is AppliancesShuttleAndFindMetadata appliancesShuttleAndFindMetadata && calibration != null)
        {
            appliancesShuttleAndFindMetadata.calibration = calibration.Clone();
        }
    }

    protected override string[] GetSchemaPath()
    {
        return new string[] { ElementNameShuttleAndFindData };
    }

    protected override bool LoadSingleElement(IXStorage st1)
    {
        if (base.LoadSingleElement(st1))
        {
            return true;
        }
        bool result = true;
        switch (st1.Name)
        {
            case ElementNameCalibration:
                // Goes through the getter, which creates a calibration if needed before data is
                // loaded into it.
                st1.LoadElementData(Calibration);
                break;
            default:
                result = false;
                break;
        }
        return result;
    }

    protected override void SaveToXmlCore(IXStorage st)
    {
        base.SaveToXmlCore(st);
        st.SaveElementDataOrRemoveElement(ElementNameCalibration, calibration);
    }
}
