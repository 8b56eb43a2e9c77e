using System.Globalization;
using Zenlelio.Micro;

namespace Zenlelio.Micro.Metadata
{
    /// <summary>Represents a store for metadata for a channel laser scan info.</summary>
    public class ChannelLaserScanInfoMetadata : MetadataStore
    {
        private const string keyPixelTime = "PixelTime";
        private const string keyLineTime = "LineTime";
        private const string keyFrameTime = "FrameTime";
        private const string keyAveraging = "Averaging";
        private const string keyScanningMode = "ScanningMode";
        private const string keyZoomX = "ZoomX";
        private const string keyZoomY = "ZoomY";
        private const string keyZoomZ = "ZoomZ";
        private const string keySampleRotation = "SampleRotation";
        private const string keySampleOffsetX = "SampleOffsetX";
        private const string keySampleOffsetY = "SampleOffsetY";
        private const string keyScanDirection = "ScanDirection";
        private const string keyCropOffset = "CropOffset";
        private const string keyLaserAttenuatorMeas = "LaserAttenuatorMeas";
        private const string keyLaserBlanking = "LaserBlanking";
        private const string keyMainBeamSplitterVis = "MainBeamSplitterVis";
        private const string keyMainBeamSplitterInVis = "MainBeamSplitterInVis";
        private const string keySecondaryBeamSplitter = "SecondaryBeamSplitter";
        private const string keyLaserAttenuatorBleach = "LaserAttenuatorBleach";
        private const string keyLineStep = "LineStep";
        private const string keyScanSpeed = "ScanSpeed";
        private const string keyAveragingMethod = "AveragingMethod";
        private const string keyAveragingMode = "AveragingMode";
        private const string keyLaserAttenuatorState = "LaserAttenuatorState";

        /// <summary>PixelTime: Describes what is actually represented by the PixelTime property: pixel time or pixel cycle time", </summary>
        public double PixelTime
        {
            get { return GetValue(keyPixelTime, double.NaN); }
            set { SetValue(keyPixelTime, value); }
        }

        /// <summary>LineTime:Describes what is actually represented by the LineTime property: line time or line cycle time, </summary>
        public double LineTime
        {
            get { return GetValue(keyLineTime, double.NaN); }
            set { SetValue(keyLineTime, value); }
        }

        /// <summary>FrameTime: Describes what is actually represented by the FrameTime property: frame time or frame cycle time", </summary>
        public double FrameTime
        {
            get { return GetValue(keyFrameTime, double.NaN); }
            set { SetValue(keyFrameTime, value); }
        }

        /// <summary>Averaging of a scan. "Averaging" in ZenBlack 2.3 and earlier! </summary>
        public int Averaging
        {
            get { return GetValue(keyAveraging, 1); }
            set { SetValue(keyAveraging, value); }
        }

        /// <summary>Determines whether Averaging value is available.</summary>
        /// <returns>True if Averaging is valid, false otherwise.</returns>
        public bool HasAveraging
        {
            // Presence is checked directly on the storage element, so a stored value equal to the
            // fallback 1 still counts as present.
            get { return Storage.HasElement(keyAveraging); }
        }

        /// <summary>      Describes the scanning system used to acquire the image.  VLSM is LaserScanInfo.ScanningMode = "VariableLaserScanMicroscopy" </summary>
        public string ScanningMode
        {
            get { return GetValue(keyScanningMode, "Other"); }
            set { SetValue(keyScanningMode, value); }
        }

        /// <summary>Determines whether ScanningMode is available.</summary>
        /// <returns>True if ScanningMode is valid, false otherwise.</returns>
        public bool HasScanningMode
        {
            get { return Storage.HasElement(keyScanningMode); }
        }

        /// <summary>ZoomX: Zoom effect in x-direction</summary>
        public double ZoomX
        {
            // 1.0 is the fallback for a missing zoom. HasZoomX tells whether a zoom was really
            // stored.
            get { return GetValue(keyZoomX, 1.0); }
            set { SetValue(keyZoomX, value); }
        }

        /// <summary>Determines whether ZoomX value is available.</summary>
        /// <returns>True if ZoomX is valid, false otherwise.</returns>
        public bool HasZoomX
        {
            get { return Storage.HasElement(keyZoomX); }
        }

        /// <summary>ZoomY: Zoom effect in y-direction</summary>
        public double ZoomY
        {
            get { return GetValue(keyZoomY, 1.0); }
            set { SetValue(keyZoomY, value); }
        }

        /// <summary>Determines whether ZoomY value is available.</summary>
        /// <returns>True if ZoomY is valid, false otherwise.</returns>
        public bool HasZoomY
        {
            get { return Storage.HasElement(keyZoomY); }
        }

        /// <summary>ZoomZ. Zoom effect in z-direction</summary>
        public double ZoomZ
        {
            get { return GetValue(keyZoomZ, 1.0); }
            set { SetValue(keyZoomZ, value); }
        }

        /// <summary>Determines whether ZoomZ value is available.</summary>
        /// <returns>True if ZoomZ is valid, false otherwise.</returns>
        public bool HasZoomZ
        {
            get { return Storage.HasElement(keyZoomZ); }
        }

        /// <summary>SampleRotation: Rotation of the whole scanning area: All positions relative to the TopLeft point around the specified center by the given phi.    </summary>
        public double SampleRotation
        {
            get { return GetValue(keySampleRotation, double.NaN); }
            set { SetValue(keySampleRotation, value); }
        }

        /// <summary>SampleOffsetX. Absolute x-axis offset in µm </summary>
        public double SampleOffsetX
        {
            get { return GetValue(keySampleOffsetX, double.NaN); }
            set { SetValue(keySampleOffsetX, value); }
        }

        /// <summary>SampleOffsetY. Absolute y-axis offset in µm </summary>
        public double SampleOffsetY
        {
            get { return GetValue(keySampleOffsetY, double.NaN); }
            set { SetValue(keySampleOffsetY, value); }
        }

        /// <summary> The scan direction when doing XZ or XYZ scans.</summary>
        public string ScanDirection
        {
            get { return GetValue(keyScanDirection, "Unidirectional"); }
            set { SetValue(keyScanDirection, value); }
        }

        /// <summary>Determines whether ScanDirection is available.</summary>
        /// <returns>True if ScanDirection is valid, false otherwise.</returns>
        public bool HasScanDirection
        {
            get { return Storage.HasElement(keyScanDirection); }
        }

        /// <summary>CropOffset -Max. crop offset (only since LibZen 3.9 for 1D line scanning or later , but not for smartSettings and L2L XZ scanning) </summary>
        public double CropOffset
        {
            get { return GetValue(keyCropOffset, double.NaN); }
            set { SetValue(keyCropOffset, value); }
        }

        /// <summary> The laser power measured at the laser power sensor at sequence start. It is in percent of a full scale, ranging from  0.0 - 100.0.</summary>
        public double LaserAttenuatorMeas
        {
            get { return GetValue(keyLaserAttenuatorMeas, double.NaN); }
            set { SetValue(keyLaserAttenuatorMeas, value); }
        }

        /// <summary> The LaserBlanking value</summary>
        public bool LaserBlanking
        {
            get { return GetValue(keyLaserBlanking, false); }
            set { SetValue(keyLaserBlanking, value); }
        }

        /// <summary>Determines whether MainBeamSplitterVis is available.</summary>
        /// <returns>True if MainBeamSplitterVis is valid, false otherwise.</returns>
        public bool HasMainBeamSplitterVis
        {
            get { return Storage.HasElement(keyMainBeamSplitterVis); }
        }

        /// <summary>Determines whether MainBeamSplitterInVis is available.</summary>
        /// <returns>True if MainBeamSplitterInVis is valid, false otherwise.</returns>
        public bool HasMainBeamSplitterInVis
        {
            get { return Storage.HasElement(keyMainBeamSplitterInVis); }
        }

        /// <summary>Determines whether SecondaryBeamSplitter is available.</summary>
        /// <returns>True if SecondaryBeamSplitter is valid, false otherwise.</returns>
        public bool HasSecondaryBeamSplitterInVis
        {
            // Despite its name, this checks the SecondaryBeamSplitter key.
            get { return Storage.HasElement(keySecondaryBeamSplitter); }
        }

        /// <summary>
        /// MainBeamSplitterVis "Main beam splitter VIS" for SmartControl workflow
        /// </summary>
        /// <value>The main beamsplitter VIS.</value>
        public string MainBeamSplitterVis
        {
            get { return GetValue(keyMainBeamSplitterVis, string.Empty); }
            set { SetValue(keyMainBeamSplitterVis, value); }
        }

        /// <summary>
        /// MainBeamSplitterInVis "Main beam splitter VIS IN" for SmartControl workflow
        /// </summary>
        /// <value>The main beamsplitter in VIS.</value>
        public string MainBeamSplitterInVis
        {
            get { return GetValue(keyMainBeamSplitterInVis, string.Empty); }
            set { SetValue(keyMainBeamSplitterInVis, value); }
        }

        /// <summary>
        /// SecondaryBeamSplitter "Secondary beam splitter" for SmartControl workflow
        /// </summary>
        /// <value>The secondary beam splitter.</value>
        public string SecondaryBeamSplitter
        {
            get { return GetValue(keySecondaryBeamSplitter, string.Empty); }
            set { SetValue(keySecondaryBeamSplitter, value); }
        }

        /// <summary>Determines whether LaserBlanking value is available.</summary>
        /// <returns>True if LaserBlanking is valid, false otherwise.</returns>
        public bool HasLaserBlanking
        {
            get { return Storage.HasElement(keyLaserBlanking); }
        }

        /// <summary>The laser power defined by the slider at sequence start. It is in percent of a full scale, ranging from 0.0 - 100.0.  Data came from executor "LaserAttenuator1", "LaserPowerbySliderPosition (LaserPowerbySliderPosition/Laser.LaserLine.Attenuator  / LaserAttenuator1 ** For LaserPowerbySliderPosition/ Laser.LaserLine.Attenuator  (to be renamed to LaserPowerBySlider), Dimension Title = LaserLine .**  In addition an  encoded Power = true flag (as in ScanInfo and fluorescence file segment can also be added. (true unit is %)  Ordering:  object that holds the Channels  metadata  Wanted:  This info to be found in each channel metadata. (Additional tag).   Optional would be:  This info in the errorless DOM as well. In addition to ImageFactory and FileManager "**The laser power defined by the slider at sequence start. It is in percent (0.0 to 100.0) of a full scale. "    </summary>
        public double LaserAttenuatorBleach
        {
            get { return GetValue(keyLaserAttenuatorBleach, double.NaN); }
            set { SetValue(keyLaserAttenuatorBleach, value); }
        }

        /// <summary>Determines whether LineStep value is available.</summary>
        /// <returns>True if LineStep is valid, false otherwise.</returns>
        public bool HasLineStep
        {
            get { return Storage.HasElement(keyLineStep); }
        }

        /// <summary>LineStep of a scan.</summary>
        public int LineStep
        {
            get { return GetValue(keyLineStep, 1); }
            set { SetValue(keyLineStep, value); }
        }

        /// <summary>Determines whether ScanSpeed value is available.</summary>
        /// <returns>True if HasScanSpeed is valid, false otherwise.</returns>
        public bool HasScanSpeed
        {
            get { return Storage.HasElement(keyScanSpeed); }
        }

        /// <summary> The speed of the resonant scanner.</summary>
        public int ScanSpeed
        {
            get { return GetValue(keyScanSpeed, 1); }
            set { SetValue(keyScanSpeed, value); }
        }

        /// <summary>Determines whether AveragingMethod value is available.</summary>
        /// <returns>True if HasAveragingMethod is valid, false otherwise.</returns>
        public bool HasAveragingMethod
        {
            get { return Storage.HasElement(keyAveragingMethod); }
        }

        /// <summary>Describes the method by which collected pixel value are  averaged to one value.   Both LsmScanMode.Averaging.Method and this new LsmScanMode.Averaging.Mode (can) exist at the same time. The reason for this, is: In LibZen 3.5 and 3.7 LsmAveragingMode is set since LibZen doesn’t only know averaging, it also knows FrameAccumulation, LineAccumulation, PixelAccumulation  (and they have a kind of averaging, too). However, the old client, which only knows averaging (the terminus Averaging was used for all kinds of accumulation, in the meantime we know averaging is only one special kind of accumlation), should still take that information -> that’s  why LsmScanModeAveragingMethod can also be set.  The meaning of LsmScanModeAveragingMethod has  been changed now. It always  contains either "  :Averaging" or  “Accumulation”.    Removal of Averaging.Method -> to be determined -> because of backward compatibility, this will happen after ZEN 2.5, probably. ** In a future version the relation between AveragingMode and AveragingMethod should be:  * If AveragingMode is one of >Averaging, PixelAccumulation, LineAccumulation, FrameAccumulation then   AveragingMethod = >Averaging.  * Otherwise AveragingMethod = >Accumulation. ** Here it's necessary to decide about Averaging.Method -> to be determined (see above) ** Warning: During the accumulating process axioScan saves the *                 accumulated data temporarily * to disk if the data volume doesn't fit the main *                  memory.  (not just localy in LibZen but also in case of remote access) * "      </summary>
        public string AveragingMethod
        {
            get { return GetValue(keyAveragingMethod, "Other"); }
            set { SetValue(keyAveragingMethod, value); }
        }

        /// <summary>Determines whether AveragingMode value is available.</summary>
        /// <returns>True if HasAveragingMode is valid, false otherwise.</returns>
        public bool HasAveragingMode
        {
            get { return Storage.HasElement(keyAveragingMode); }
        }

        /// <summary>Describes the averaging or accumulation state of a frame (or image).  Both LsmScanMode.Averaging.Method and this new LsmScanMode.Averaging.Mode (can) exist at the same time. The reason for this, is: In LibZen 3.5 and 3.7 LsmAveragingMode is set since LibZen doesn’t only know averaging, it also knows FrameAccumulation, LineAccumulation, PixelAccumulation  (and they have a kind of averaging, too). However, the old client, which only knows averaging (the terminus Averaging was used for all kinds of accumulation, in the meantime we know averaging is only one special kind of accumlation), should still take that information -> that’s  why LsmScanModeAveragingMethod can also be set.  The meaning of LsmScanModeAveragingMethod has  been changed now. It always  contains either "  :Averaging" or  “Accumulation”.    Removal of Averaging.Method -> to be determined -> because of backward compatibility, this will happen after ZEN 2.5, probably.   In a future version the relation between AveragingMode and AveragingMethod should be:  * If AveragingMode is one of >Averaging, PixelAccumulation, LineAccumulation, FrameAccumulation then   AveragingMethod = >Averaging.  * Otherwise AveragingMethod = >Accumulation. * Here it's necessary to decide about Averaging.Method -> to be determined (see above) ** Warning: During the accumulating process axioScan saves the  * accumulated data temporarily * to disk if the data volume doesn't fit the main  * memory.  (not just localy in LibZen but also in case of remote access) "      </summary>
        public string AveragingMode
        {
            get { return GetValue(keyAveragingMode, "Other"); }
            set { SetValue(keyAveragingMode, value); }
        }

        /// <summary>Determines whether LaserAttenuatorState value is available.</summary>
        /// <returns>True if LaserAttenuatorState is valid, false otherwise.</returns>
        public bool HasLaserAttenuatorState
        {
            get { return Storage.HasElement(keyLaserAttenuatorState); }
        }

        /// <summary>  The LaserAttenuatorState</summary>
        public string LaserAttenuatorState
        {
            // "Off" is only the fallback. HasLaserAttenuatorState tells whether a state was
            // stored.
            get { return GetValue(keyLaserAttenuatorState, "Off"); }
            set { SetValue(keyLaserAttenuatorState, value); }
        }

        /// <summary>Gets the resulting zoom as used in calculations</summary>
        /// <returns>Zoom as string</returns>
        public string GetZoomString()
        {
            // Starts at infinity so that any stored zoom becomes the minimum. Each of ZoomX, ZoomY
            // and ZoomZ is considered on its own.
            var zm = double.PositiveInfinity;
            if (HasZoomX)
                zm = ZoomX;

            if (HasZoomY)
                zm = zm < ZoomY ? zm : ZoomY;

            if (HasZoomZ)
                zm = zm < ZoomZ ? zm : ZoomZ;

            // With no zoom stored, the 1.0 fallback of ZoomX is used.
            if (double.IsPositiveInfinity(zm))
                zm = ZoomX;

            // Uses one decimal from 1 up and two below, for example 2.5 gives "2.5" and 0.75 gives
            // "0.75". The current culture sets the decimal separator.
            return string.Format(CultureInfo.CurrentCulture, zm >= 1 ? "{0:N1}" : "{0:N2}", zm);
        }

        /// <summary>
        /// The clone holds only the keyed values, because this class keeps no extra fields.
        /// </summary>
        public ChannelLaserScanInfoMetadata Clone()
        {
            var clone = new ChannelLaserScanInfoMetadata();
            AddClonedItems(clone);
            return clone;
        }

        /// <summary>Create an array of schema paths. The array is given as xxx.ResolveXmlSchemaPath(out path)". Returns NULL if the path is not valid. </summary>
        protected override string[] GetSchemaPath()
        {
            return new string[] { "ChannelLaserScanInfo" };
        }
    }
}
