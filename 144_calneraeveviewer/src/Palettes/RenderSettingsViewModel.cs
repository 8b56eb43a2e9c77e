/*
 * Holds the render settings panel's state for binding. Each public setter stores the value and
 * raises PropertyChanged only when the value changes. RenderSettingsController listens to these
 * notifications and writes the values to the viewer. Two properties differ: the combined smoothing
 * level stays silent while its slider is dragged and is announced once the drag ends, and
 * InteractiveUpdate notifies on every assignment, so each drag start and end reaches the
 * controller.
 */
using Vision.Wpf.Controls;
using System.Windows.Media;

namespace calnera.eveviewer.Palettes
{
    class RenderSettingsViewModel : PropertyChangedModel
    {
        #region Public Interface
        /// <summary>
        /// Live surface smoothing value, which the controller writes straight to
        /// MeshingPreferences.
        /// </summary>
        public int Smoothing
        {
            get { return smoothing; }
            set
            {
                if (smoothing != value)
                {
                    smoothing = value;
                    OnPropertyChanged("Smoothing");
                }
            }
        }

        /// <summary>
        /// Centroid size as a percentage, kept within 1 to 200 when loaded from the model.
        /// </summary>
        public int CentroidSize
        {
            get { return centroidSize; }
            set
            {
                if (centroidSize != value)
                {
                    centroidSize = value;
                    OnPropertyChanged("CentroidSize");
                }
            }
        }

        /// <summary>
        /// Shine-through as a percentage of the model's factor.
        /// </summary>
        public int ShineThrough
        {
            get { return shineThrough; }
            set
            {
                if (shineThrough != value)
                {
                    shineThrough = value;
                    OnPropertyChanged("ShineThrough");
                }
            }
        }

        private bool combinedSmoothingLevelIsDragging;
        /// <summary>
        /// While this is true, the level setter stops notifying. Setting it back to false raises a
        /// notification for the level reached, so the controller applies a drag once, at its end.
        /// There is no equality check here, so setting false twice notifies twice.
        /// </summary>
        public bool IsCombinedSmoothingSliderDragging
        {
            get { return combinedSmoothingLevelIsDragging; }
            set
            {
                combinedSmoothingLevelIsDragging = value;

                if (!value)
                {
                    // reset value to start value after dragging is done
                    OnPropertyChanged(nameof(CombinedSmoothingLevel));
                }
            }
        }

        /// <summary>
        /// Slider stops in order: off, then 20 to 100 in steps of 20; a new collection is built on
        /// every read. The controller uses positions 0 to 5 in this list, so adding, removing or
        /// reordering entries changes its mapping.
        /// </summary>
        public DoubleCollection AvailableCombinedSmoothingLevels
        {
            get
            {
                var combinedSmoothingLevels = new DoubleCollection();
                combinedSmoothingLevels.Add(0); // Off
                combinedSmoothingLevels.Add(20); // Very Low
                combinedSmoothingLevels.Add(40); // Low
                combinedSmoothingLevels.Add(60); // Medium
                combinedSmoothingLevels.Add(80); // High
                combinedSmoothingLevels.Add(100); // High + Interpolate Boost
                return combinedSmoothingLevels;
            }
        }

        private int combinedSmoothingLevel;
        /// <summary>
        /// The controller looks this value up in AvailableCombinedSmoothingLevels; a value not in
        /// the list decomposes as off.
        /// </summary>
        public int CombinedSmoothingLevel
        {
            get { return combinedSmoothingLevel; }
            set
            {
                if (combinedSmoothingLevel != value)
                {
                    combinedSmoothingLevel = value;
                    if (!IsCombinedSmoothingSliderDragging) OnPropertyChanged(nameof(CombinedSmoothingLevel));
                }
            }
        }

        /// <summary>
        /// Measure box style: 0 is full, 1 is without scale info, 2 is outline only.
        /// </summary>
        public int MeasureBoxStyleIndex
        {
            get { return measureBoxStyleIndex; }
            set
            {
                if (measureBoxStyleIndex != value)
                {
                    measureBoxStyleIndex = value;
                    OnPropertyChanged("MeasureBoxStyleIndex");
                }
            }
        }

        /// <summary>
        /// Index into the orientation cross positions; the controller adds one before casting it to
        /// OrientationCrossPosition.
        /// </summary>
        public int OrientationCrossPositionIndex
        {
            get { return orientationCrossPositionIndex; }
            set
            {
                if (orientationCrossPositionIndex != value)
                {
                    orientationCrossPositionIndex = value;
                    OnPropertyChanged("OrientationCrossPositionIndex");
                }
            }
        }

        /// <summary>
        /// Interactive sampling rate as a percentage; the controller divides by 100 to get the
        /// model's factor.
        /// </summary>
        public int SamplingRate
        {
            get { return samplingRate; }
            set
            {
                if (samplingRate != value)
                {
                    samplingRate = value;
                    OnPropertyChanged("SamplingRate");
                }
            }
        }

        /// <summary>
        /// Interactive resolution as a percentage, handled the same way as SamplingRate.
        /// </summary>
        public int Resolution
        {
            get { return resolution; }
            set
            {
                if (resolution != value)
                {
                    resolution = value;
                    OnPropertyChanged("Resolution");
                }
            }
        }

        public bool ShowLegend
        {
            get { return showLegend; }
            set
            {
                if (showLegend != value)
                {
                    showLegend = value;
                    OnPropertyChanged("ShowLegend");
                }
            }
        }

        /// <summary>
        /// Whether the legend toggle is usable; the controller sets it from the model's objects
        /// feature flag.
        /// </summary>
        public bool ShowLegendEnabled
        {
            get { return showLegendEnabled; }
            set
            {
                if (showLegendEnabled != value)
                {
                    showLegendEnabled = value;
                    OnPropertyChanged("ShowLegendEnabled");
                }
            }
        }

        public bool ShowMeasureBox
        {
            get { return showMeasureBox; }
            set
            {
                if (showMeasureBox != value)
                {
                    showMeasureBox = value;
                    OnPropertyChanged("ShowMeasureBox");
                }
            }
        }

        public bool ShowOrientationCross
        {
            get { return showOrientationCross; }
            set
            {
                if (showOrientationCross != value)
                {
                    showOrientationCross = value;
                    OnPropertyChanged("ShowOrientationCross");
                }
            }
        }

        public bool UseGradient
        {
            get { return useGradient; }
            set
            {
                if (useGradient != value)
                {
                    useGradient = value;
                    OnPropertyChanged("UseGradient");
                }
            }
        }

        /// <summary>
        /// Starts visible until the controller applies the licence flags.
        /// </summary>
        private bool showSegmentsTab = true;
        public bool ShowSegmentsTab
        {
            get
            {
                return showSegmentsTab;
            }
            set
            {
                if (showSegmentsTab != value)
                {
                    showSegmentsTab = value;
                    OnPropertyChanged("ShowSegmentsTab");
                }
            }
        }

        /// <summary>
        /// Black until the controller copies the background color from the preferences.
        /// </summary>
        private Color backgroundColor = Colors.Black;
        public Color BackgroundColor
        {
            get
            {
                return backgroundColor;
            }
            set
            {
                if (backgroundColor != value)
                {
                    backgroundColor = value;
                    OnPropertyChanged("BackgroundColor");
                }
            }
        }

        /// <summary>
        /// True only while a viewer model with a document is bound.
        /// </summary>
        public bool IsEnabled
        {
            get
            {
                return isEnabled;
            }
            set
            {
                if (isEnabled != value)
                {
                    isEnabled = value;
                    OnPropertyChanged("IsEnabled");
                }
            }
        }
        #endregion

        #region Private data
        /// <summary>
        /// interactiveUpdate backs the internal InteractiveUpdate property below; the other fields
        /// back the public properties and start at false or zero.
        /// </summary>
        private bool interactiveUpdate;
        private int smoothing;
        private int centroidSize;
        private int shineThrough;
        private int measureBoxStyleIndex;
        private int orientationCrossPositionIndex;
        private int samplingRate;
        private int resolution;
        private bool isEnabled;
        private bool showLegend;
        private bool showLegendEnabled;
        private bool showMeasureBox;
        private bool showOrientationCross;
        private bool useGradient;
        #endregion

        #region internal events
        /// <summary>
        /// This setter has no equality check, so each assignment raises PropertyChanged and the
        /// controller starts or ends an interactive operation every time.
        /// </summary>
        internal bool InteractiveUpdate
        {
            get
            {
                return interactiveUpdate;
            }
            set
            {
                interactiveUpdate = value;
                OnPropertyChanged("InteractiveUpdate");
            }
        }

        /// <summary>
        /// Both methods set InteractiveUpdate: true makes the controller start an interactive
        /// operation, and false makes it end one.
        /// </summary>
        internal void StartDragging()
        {
            InteractiveUpdate = true;
        }

        internal void EndDragging()
        {
            InteractiveUpdate = false;
        }
        #endregion
    }
}
