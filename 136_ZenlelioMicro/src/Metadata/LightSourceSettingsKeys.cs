namespace Zenlelio.Micro.Metadata
{
    /// <summary>The XML element names of the light source settings of a channel; each key is the text of its constant.</summary>
    public static class LightSourceSettingsKeys
    {
        public const string Attenuation = "Attenuation";

        public const string FlashDuration = "FlashDuration";

        public const string Intensity = "Intensity";

        public const string IsNlo = "IsNlo";

        public const string IsTIRFCalibrated = "IsTIRFCalibrated";

        public const string LightSource = "LightSource";

        public const string StokesParameter1 = "StokesParameter1";

        public const string StokesParameter2 = "StokesParameter2";

        public const string StokesParameter3 = "StokesParameter3";

        public const string StokesParameter4 = "StokesParameter4";

        public const string TIRFAngle = "TIRFAngle";

        public const string TIRFDepthOfPenetration = "TIRFDepthOfPenetration";

        public const string Transmission = "Transmission";

        public const string Wavelength = "Wavelength";
    }
}
