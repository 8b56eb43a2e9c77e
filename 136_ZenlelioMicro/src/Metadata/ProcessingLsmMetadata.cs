/*
 * Holds LSM processing settings, of which only the sampling factor has a typed property, and moves
 * them into and out of the Lsm section of a ProcessingMetadata. Read loads a fresh instance from
 * that section's storage. Write saves back into it, and saving hands this instance's storage to
 * MergeXmlContent on the target.
 */
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Metadata;

public class ProcessingLsmMetadata : MetadataStore
{
    private static readonly string[] schemaPath = new[] { "Lsm" };

    private const double DefaultSamplingFactor = 1;

    public bool HasSamplingFactor => Storage.HasElement("SamplingFactor");

    public double? SamplingFactor
    {
        get
        {
            if (!HasSamplingFactor)
            {
                return null;
            }

            // The element is read as text and parsed on each access, so a value that does not
            // parse reads as null even while HasSamplingFactor is true.
            var valueAsString = GetValue("SamplingFactor", string.Empty);
            return TryParseSamplingFactor(valueAsString);
        }
        set
        {
            if (value == null)
            {
                Storage.RemoveElement("SamplingFactor");
            }
            else
            {
                SetValue("SamplingFactor", value);
            }
        }
    }

    /// <summary>
    ///     Create an instance of <see cref="ProcessingLsmMetadata" /> from other <see cref="ProcessingMetadata" />
    /// </summary>
    /// <param name="processingMetadata"></param>
    /// <returns></returns>
    public static ProcessingLsmMetadata Read(ProcessingMetadata processingMetadata)
    {
        var lsmProcessingMetadata = new ProcessingLsmMetadata();
        // Reading the Lsm property creates an empty section on the source if it had none, so the
        // source's HasLsm is true afterwards.
        lsmProcessingMetadata.LoadFromXml(processingMetadata.Lsm.Storage);

        return lsmProcessingMetadata;
    }

    /// <summary>
    ///     Write current instance to <see cref="ProcessingMetadata" />
    /// </summary>
    /// <param name="processingMetadata"></param>
    public void Write(ProcessingMetadata processingMetadata)
    {
        SaveToXml(processingMetadata.Lsm.Storage);
    }

    public ProcessingLsmMetadata Clone()
    {
        var metadata = new ProcessingLsmMetadata();
        AddClonedItems(metadata);
        return metadata;
    }

    protected override void SaveToXmlCore(IXStorage st)
    {
        base.SaveToXmlCore(st);
        st.MergeXmlContent(Storage);
    }

    protected override void LoadFromXmlCore(IXStorage st)
    {
        base.LoadFromXmlCore(st);
        // After the base load, the sampling factor is parsed again from the source. A missing or
        // unparsable value assigns null, which removes the element.
        var valueAsString = st.GetElementValue("SamplingFactor", string.Empty);
        SamplingFactor = TryParseSamplingFactor(valueAsString);
    }

    protected override string[] GetSchemaPath()
    {
        return schemaPath;
    }

    private double? TryParseSamplingFactor(string valueAsString)
    {
        // NaN is both the fallback and the failure marker, so any NaN result, whether parsed or
        // defaulted, comes back as null.
        var v = PropertyConverter.GetDoubleFromInvariantString(valueAsString, double.NaN);
        if (!double.IsNaN(v))
        {
            return v;
        }

        return null;
    }
}
