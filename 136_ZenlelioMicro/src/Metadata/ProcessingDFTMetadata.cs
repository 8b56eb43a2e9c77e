/*
 * Stores eight optional DFT processing settings directly as elements of the underlying storage and
 * keeps no backing fields. Every setting follows the same pattern. Its Has property tests whether
 * the element exists. The getter returns null when the element is absent and a converted value
 * otherwise. Assigning null removes the element. Merge overlays only the settings present in
 * another instance, and Clone copies the stored items into a new instance through AddClonedItems.
 */
using Zenlelio.Micro.Imaging;
using Zenlelio.Micro.Processing;

namespace Zenlelio.Micro.Metadata
{
    public class ProcessingDFTMetadata : MetadataStore
    {
        private const Zenlelio.Micro.Processing.ProcessingDimensions DefaultIPProcessingDimension = Zenlelio.Micro.Processing.ProcessingDimensions.XY;

        private const Zenlelio.Micro.Processing.ThirdProcessingDimension DefaultThirdProcessingDimension = Zenlelio.Micro.Processing.ThirdProcessingDimension.None;

        private const Zenlelio.Micro.Processing.DftWindowMode DefaultDFTWindowMode = Zenlelio.Micro.Processing.DftWindowMode.Rectangular;

        private const Zenlelio.Micro.Imaging.PixelType DefaultRefPixelType = Zenlelio.Micro.Imaging.PixelType.Gray8;

        private const Zenlelio.Micro.Imaging.ImageSubsetSplitMode DefaultRefSubsetSplitMode = Zenlelio.Micro.Imaging.ImageSubsetSplitMode.ByDimensionality;

        private const bool DefaultBlockShift = false;

        private const int DefaultRefWidth = 0;

        private const string DefaultRefImageType = null;

        /// <summary>
        /// One shared array is returned by GetSchemaPath on every call, instead of building a new
        /// one each time.
        /// </summary>
        private static string[] schemaPath = new string[1] { "DFTProcessing" };

        /// <summary>
        /// Presence depends only on whether the element exists in storage.
        /// </summary>
        public bool HasProcessingDimension => base.Storage.HasElement("ProcessingDimension");

        public Zenlelio.Micro.Processing.ProcessingDimensions? ProcessingDimension
        {
            get
            {
                if (!HasProcessingDimension)
                {
                    return null;
                }
                // XY is passed as the conversion fallback. Absence has already been handled above,
                // so the fallback only comes into play once the element exists.
                return base.Storage.GetConvertedElementValue<Zenlelio.Micro.Processing.ProcessingDimensions>("ProcessingDimension", Zenlelio.Micro.Processing.ProcessingDimensions.XY);
            }
            set
            {
                // A null assignment removes the element instead of storing an empty one, which
                // turns HasProcessingDimension false again. The other seven setters behave the
                // same way.
                if (!value.HasValue)
                {
                    base.Storage.RemoveElement("ProcessingDimension");
                }
                else
                {
                    // The nullable is passed to SetValue as it is; on this branch it always holds
                    // a value.
                    SetValue("ProcessingDimension", value);
                }
            }
        }

        public bool HasThirdDimension => base.Storage.HasElement("ThirdDimension");

        public Zenlelio.Micro.Processing.ThirdProcessingDimension? ThirdDimension
        {
            get
            {
                if (!HasThirdDimension)
                {
                    return null;
                }
                return base.Storage.GetConvertedElementValue<Zenlelio.Micro.Processing.ThirdProcessingDimension>("ThirdDimension", Zenlelio.Micro.Processing.ThirdProcessingDimension.None);
            }
            set
            {
                if (!value.HasValue)
                {
                    base.Storage.RemoveElement("ThirdDimension");
                }
                else
                {
                    SetValue("ThirdDimension", value);
                }
            }
        }

        public bool HasRefPixelType => base.Storage.HasElement("RefPixelType");

        public Zenlelio.Micro.Imaging.PixelType? RefPixelType
        {
            get
            {
                if (!HasRefPixelType)
                {
                    return null;
                }
                return base.Storage.GetConvertedElementValue<Zenlelio.Micro.Imaging.PixelType>("RefPixelType", Zenlelio.Micro.Imaging.PixelType.Gray8);
            }
            set
            {
                if (!value.HasValue)
                {
                    base.Storage.RemoveElement("RefPixelType");
                }
                else
                {
                    SetValue("RefPixelType", value);
                }
            }
        }

        public bool HasRefSplitMode => base.Storage.HasElement("RefSplitMode");

        public ImageSubsetSplitMode? RefSplitMode
        {
            get
            {
                if (!HasRefSplitMode)
                {
                    return null;
                }
                return base.Storage.GetConvertedElementValue<ImageSubsetSplitMode>("RefSplitMode", ImageSubsetSplitMode.ByDimensionality);
            }
            set
            {
                if (!value.HasValue)
                {
                    base.Storage.RemoveElement("RefSplitMode");
                }
                else
                {
                    SetValue("RefSplitMode", value);
                }
            }
        }

        public bool HasWindowMode => base.Storage.HasElement("WindowMode");

        public DftWindowMode? WindowMode
        {
            get
            {
                if (!HasWindowMode)
                {
                    return null;
                }
                return base.Storage.GetConvertedElementValue<DftWindowMode>("WindowMode", DftWindowMode.Rectangular);
            }
            set
            {
                if (!value.HasValue)
                {
                    base.Storage.RemoveElement("WindowMode");
                }
                else
                {
                    SetValue("WindowMode", value);
                }
            }
        }

        public bool HasBlockShift => base.Storage.HasElement("BlockShift");

        public bool? BlockShift
        {
            get
            {
                if (!HasBlockShift)
                {
                    return null;
                }
                // Unlike the enum settings, BlockShift and RefWidth are read through GetValue with
                // false and 0 as defaults, not through the storage conversion helper.
                return GetValue("BlockShift", false);
            }
            set
            {
                if (!value.HasValue)
                {
                    base.Storage.RemoveElement("BlockShift");
                }
                else
                {
                    SetValue("BlockShift", value);
                }
            }
        }

        public bool HasRefWidth => base.Storage.HasElement("RefWidth");

        public int? RefWidth
        {
            get
            {
                if (!HasRefWidth)
                {
                    return null;
                }
                return GetValue("RefWidth", 0);
            }
            set
            {
                if (!value.HasValue)
                {
                    base.Storage.RemoveElement("RefWidth");
                }
                else
                {
                    SetValue("RefWidth", value);
                }
            }
        }

        public bool HasRefImageType => base.Storage.HasElement("RefImageType");

        /// <summary>
        /// Being a reference type, RefImageType uses null both for absent when read and for removal
        /// when written. An empty string is not null, so it is stored as an element.
        /// </summary>
        public string RefImageType
        {
            get
            {
                if (!HasRefImageType)
                {
                    return null;
                }
                return GetValue("RefImageType", (string)null);
            }
            set
            {
                if (value == null)
                {
                    base.Storage.RemoveElement("RefImageType");
                }
                else
                {
                    SetValue("RefImageType", value);
                }
            }
        }

        /// <summary>
        /// The class keeps no fields of its own, so copying the stored items is the whole clone.
        /// </summary>
        public ProcessingDFTMetadata Clone()
        {
            ProcessingDFTMetadata processingDFTMetadata = new ProcessingDFTMetadata();
            AddClonedItems(processingDFTMetadata);
            return processingDFTMetadata;
        }

        /// <summary>
        /// Overlays other onto this instance. Each setting present in other overwrites the local
        /// one, and settings absent in other leave the local value untouched, so Merge can add or
        /// change settings but never remove them. For example, if this has RefWidth 512 and a
        /// WindowMode, and other has only RefWidth 256, the result has RefWidth 256 and keeps its
        /// WindowMode. A null other throws NullReferenceException at the first Has check.
        /// </summary>
        public void Merge(ProcessingDFTMetadata other)
        {
            if (other.HasBlockShift)
            {
                // other.BlockShift cannot be null here because its Has check just passed, so this
                // assignment always writes and never removes.
                BlockShift = other.BlockShift;
            }
            if (other.HasProcessingDimension)
            {
                ProcessingDimension = other.ProcessingDimension;
            }
            if (other.HasRefImageType)
            {
                RefImageType = other.RefImageType;
            }
            if (other.HasRefPixelType)
            {
                RefPixelType = other.RefPixelType;
            }
            if (other.HasRefSplitMode)
            {
                RefSplitMode = other.RefSplitMode;
            }
            if (other.HasRefWidth)
            {
                RefWidth = other.RefWidth;
            }
            if (other.HasThirdDimension)
            {
                ThirdDimension = other.ThirdDimension;
            }
            if (other.HasWindowMode)
            {
                WindowMode = other.WindowMode;
            }
        }

        protected override string[] GetSchemaPath()
        {
            return schemaPath;
        }
    }
}
