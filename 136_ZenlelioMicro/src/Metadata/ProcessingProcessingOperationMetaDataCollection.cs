using System.Collections;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// The processing operations of a detector, in the order of its child elements. The elements
    /// stay in the store; the list reads them as operations, an "Hdr" element as
    /// <see cref="ProcessingOperationHdr"/>.
    /// </summary>
    public class ProcessingProcessingOperationMetaDataCollection : MetadataStore, IReadOnlyList<ProcessingOperationBase>
    {
        public int Count => Storage.GetElements(null).Length;

        public ProcessingOperationBase this[int index] => ProcessingOperationBase.FromStorage(Storage.GetElements(null)[index]);

        public IEnumerator<ProcessingOperationBase> GetEnumerator()
        {
            return Storage.GetElements(null).Select(ProcessingOperationBase.FromStorage).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        protected override string[] GetSchemaPath()
        {
            return new[] { "Processing" };
        }
    }

    /// <summary>One processing operation of a detector, read from its element.</summary>
    public class ProcessingOperationBase : MetadataStore
    {
        /// <summary>The operation the element stands for, loaded from it.</summary>
        public static ProcessingOperationBase FromStorage(IXStorage storage)
        {
            ProcessingOperationBase operation = storage.Name == ProcessingOperationHdr.ElementName ? new ProcessingOperationHdr() : new ProcessingOperationBase();
            operation.LoadFromXml(storage);
            return operation;
        }
    }

    /// <summary>A high dynamic range operation: its parameters and the relative brightness of its exposures.</summary>
    public class ProcessingOperationHdr : ProcessingOperationBase
    {
        public const string ElementName = "Hdr";

        private ProcessingHdrParametersBaseMetadata hdrParameters;

        /// <summary>The relative brightness of the exposures (blue, green, red order as stored); empty when none is stored.</summary>
        public double[] RelativeBrightness => PropertyConverter.GetDoubleArrayFromInvariantString(GetValue(nameof(RelativeBrightness), string.Empty));

        /// <summary>The parameters; null when none are stored.</summary>
        public ProcessingHdrParametersBaseMetadata HdrParameters => hdrParameters;

        protected override bool LoadSingleElement(IXStorage st1)
        {
            if (st1.Name == ProcessingHdrParametersLsmMetadata.ElementName)
            {
                hdrParameters = new ProcessingHdrParametersLsmMetadata();
                hdrParameters.LoadFromXml(st1);
            }

            // The element also stays in the store, so saving writes it back unchanged.
            return false;
        }

        protected override string[] GetSchemaPath()
        {
            return new[] { ElementName };
        }
    }

    /// <summary>The HDR parameters of a laser scanning acquisition.</summary>
    public class ProcessingHdrParametersLsmMetadata : ProcessingHdrParametersBaseMetadata
    {
        public const string ElementName = "HdrParametersLsm";

        /// <summary>The HDR mode, such as "Sampling" or "Illumination".</summary>
        public string Mode => GetValue(nameof(Mode), string.Empty);

        public int Number => GetValue(nameof(Number), 0);

        public double Intensity => GetValue(nameof(Intensity), double.NaN);

        protected override string[] GetSchemaPath()
        {
            return new[] { ElementName };
        }
    }
}
