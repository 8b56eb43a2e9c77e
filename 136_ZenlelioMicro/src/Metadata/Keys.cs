namespace Zenlelio.Micro.Metadata
{
    /// <summary>The XML element and attribute names of the instrument and channel metadata; each key is the text of its constant.</summary>
    public static class Keys
    {
        public const string AmplificationGain = "AmplificationGain";

        public const string DetectorTechnology = "DetectorTechnology";

        public const string DichroicRef = "DichroicRef";

        public const string DwellTime = "DwellTime";

        public const string ElectronSensitivity = "ElectronSensitivity";

        public const string EmissionFilterRef = "EmissionFilterRef";

        public const string EmissionFilters = "EmissionFilters";

        public const string EstimatedFrameTime = "EstimatedFrameTime";

        public const string ExcitationFilterRef = "ExcitationFilterRef";

        public const string ExcitationFilters = "ExcitationFilters";

        public const string EyepieceSettings = "EyepieceSettings";

        public const string FilterWheel = "FilterWheel";

        public const string FocalLength = "FocalLength";

        public const string FrameRepeats = "FrameRepeats";

        public const string Gain = "Gain";

        public const string GammaDefault = "GammaDefault";

        public const string Interlacing = "Interlacing";

        public const string IonSensitivity = "IonSensitivity";

        public const string LightsheetNA = "LightsheetNA";

        public const string LineAverages = "LineAverages";

        public const string Name = "Name";

        public const string Offset = "Offset";

        public const string PhotonConversionCoeff = "PhotonConversionCoeff";

        public const string PhotonFactorOffset = "PhotonFactorOffset";

        public const string PositionM = "PositionM";

        public const string PositionR = "PositionR";

        public const string PositionT = "PositionT";

        public const string PositionX = "PositionX";

        public const string PositionY = "PositionY";

        public const string PositionZ = "PositionZ";

        public const string ScanComponentRef = "ScanComponentRef";

        public const string ScanType = "ScanType";

        public const string StageRef = "StageRef";

        public const string StageTiltCorrectionAngle = "StageTiltCorrectionAngle";

        public const string StageType = "StageType";

        public const string StandardTubeLensSettings = "StandardTubeLensSettings";

        public const string TemperatureControlMode = "TemperatureControlMode";

        public const string TemperatureControlParameterSet = "TemperatureControlParameterSet";

        public const string TiltCorrectionOn = "TiltCorrectionOn";

        public const string Type = "Type";

        public const string UserDefinedName = "UserDefinedName";

        public const string Voltage = "Voltage";

        public const string Wavelength = "Wavelength";

        public const string Wavelengths = "Wavelengths";

        public const string Zoom = "Zoom";

        public const string ZoomSettings = "ZoomSettings";

        public const string Brightness = "Brightness";

        public const string InnerNA = "InnerNA";

        public const string Magnification = "Magnification";

        public const string Mode = "Mode";

        public const string NumericalAperture = "NumericalAperture";

        public const string Pattern = "Pattern";

        public const string PatternAngle = "PatternAngle";

        public const string TransformationXX = "TransformationXX";

        public const string TransformationXY = "TransformationXY";

        public const string TransformationYX = "TransformationYX";

        public const string TransformationYY = "TransformationYY";

        public const string VirtualPinholeSize = "VirtualPinholeSize";
    }
}
