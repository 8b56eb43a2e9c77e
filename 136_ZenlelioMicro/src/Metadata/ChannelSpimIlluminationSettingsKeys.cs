namespace Zenlelio.Micro.Metadata
{
    /// <summary>The XML element names of the light-sheet (SPIM) illumination settings of a channel; each key is the text of its constant.</summary>
    public static class ChannelSpimIlluminationSettingsKeys
    {
        public const string BeamType = "BeamType";

        public const string GalvoScannerSettings = "GalvoScannerSettings";

        public const string IlluminationObjectiveSettings = "IlluminationObjectiveSettings";

        public const string NALightSheet = "NALightSheet";

        public const string ResonanceScannerSettings = "ResonanceScannerSettings";
    }
}
