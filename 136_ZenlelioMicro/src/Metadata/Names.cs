namespace Zenlelio.Micro.Metadata
{
    /// <summary>The XML element and attribute names of the instrument metadata; each name is the text of its constant.</summary>
    public static class Names
    {
        public const string Brightness = "Brightness";

        public const string CutIn = "CutIn";

        public const string CutInTolerance = "CutInTolerance";

        public const string CutOut = "CutOut";

        public const string CutOutTolerance = "CutOutTolerance";

        public const string FrequencyMultiplication = "FrequencyMultiplication";

        public const string Id = "Id";

        public const string Incubation = "Incubation";

        public const string InnerNA = "InnerNA";

        public const string IntensityMatrix = "IntensityMatrix";

        public const string LEDPitch = "LEDPitch";

        public const string LEDSampleDistance = "LEDSampleDistance";

        public const string LaserMedium = "LaserMedium";

        public const string LightSource = "LightSource";

        public const string LightSourceAim = "LightSourceAim";

        public const string LightSourceArc = "LightSourceArc";

        public const string LightSourceFilament = "LightSourceFilament";

        public const string LightSourceLaser = "LightSourceLaser";

        public const string LightSourceLightEmittingDiode = "LightSourceLightEmittingDiode";

        public const string LightSourceTIRF = "LightSourceTIRF";

        public const string LightsheetCondenser = "LightsheetCondenser";

        public const string LotNumber = "LotNumber";

        public const string Manufacturer = "Manufacturer";

        public const string MaxAngle = "MaxAngle";

        public const string Microscope = "Microscope";

        public const string MinAngle = "MinAngle";

        public const string Model = "Model";

        public const string NumericalAperture = "NumericalAperture";

        public const string OTF = "OTF";

        public const string Objective = "Objective";

        public const string Pattern = "Pattern";

        public const string PatternAngle = "PatternAngle";

        public const string PockelCell = "PockelCell";

        public const string Pulse = "Pulse";

        public const string RepetitionRate = "RepetitionRate";

        public const string SIMDevice = "SIMDevice";

        public const string SLMDevice = "SLMDevice";

        public const string SerialNumber = "SerialNumber";

        public const string Transmittance = "Transmittance";

        public const string TransmittanceRange = "TransmittanceRange";

        public const string TubeLens = "TubeLens";

        public const string Tuneable = "Tuneable";

        public const string Type = "Type";

        public const string Wavelength = "Wavelength";
    }
}
