namespace Zenlelio.Micro.Metadata
{
    /// <summary>
    /// Part of the electron microscope channel settings (element <c>EmChannelEmInsituMicrotome</c>). The settings are kept as
    /// the XML elements they were loaded from and written back unchanged.
    /// </summary>
    public class EmChannelEmInsituMicrotomeMetadata : MetadataStore
    {
        /// <summary>The cut thickness in nm.</summary>
        public double CutThickness
        {
            get => GetValue(nameof(CutThickness), double.NaN);
            set => SetValue(nameof(CutThickness), value);
        }

        public bool HasCutThickness => HasValue(nameof(CutThickness));

        /// <summary>The cutting speed in mm/s.</summary>
        public double CuttingSpeed
        {
            get => GetValue(nameof(CuttingSpeed), double.NaN);
            set => SetValue(nameof(CuttingSpeed), value);
        }

        public bool HasCuttingSpeed => HasValue(nameof(CuttingSpeed));

        /// <summary>Whether the knife oscillates.</summary>
        public bool KnifeOscillation
        {
            get => GetValue(nameof(KnifeOscillation), false);
            set => SetValue(nameof(KnifeOscillation), value);
        }

        public bool HasKnifeOscillation => HasValue(nameof(KnifeOscillation));

        /// <summary>Whether focal charge compensation is in use.</summary>
        public bool FocalCcInUse
        {
            get => GetValue(nameof(FocalCcInUse), false);
            set => SetValue(nameof(FocalCcInUse), value);
        }

        public bool HasFocalCcInUse => HasValue(nameof(FocalCcInUse));

        /// <summary>The focal charge compensation pressure in %.</summary>
        public double FocalCcPressure
        {
            get => GetValue(nameof(FocalCcPressure), double.NaN);
            set => SetValue(nameof(FocalCcPressure), value);
        }

        public bool HasFocalCcPressure => HasValue(nameof(FocalCcPressure));

        public new EmChannelEmInsituMicrotomeMetadata Clone()
        {
            var clone = new EmChannelEmInsituMicrotomeMetadata();
            AddClonedItems(clone);
            return clone;
        }

        protected override string[] GetSchemaPath()
        {
            return new[] { "EmChannelEmInsituMicrotome" };
        }
    }
}
