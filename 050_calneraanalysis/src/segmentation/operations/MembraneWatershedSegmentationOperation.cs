/*
 * Sets up a watershed segmentation that combines a labeler with a binarization threshold and split
 * level, a multithreaded strategy, a size filter, and a merger with a plane-wise strategy, a
 * size-based validator and a touching calculator. The maximum object size lives in the size filter
 * and is copied into the validator, the touching calculator and the labeler's minimum closing
 * size. The MaximumObjectSize setter and UpdateDefaultSettings keep these copies in step. Split
 * sensitivity is converted to and from the labeler's level, Configure checks the size and turns on
 * closing only when the run is not plane-wise, and the settings round-trip through JSON.
 */
using calnera.analysis.core;
using calnera.analysis.design;
using calnera.analysis.segmentation.filters;
using calnera.analysis.segmentation.labelers;
using calnera.analysis.segmentation.mergers.overlapcalculators;
using calnera.analysis.segmentation.mergers.strategies;
using calnera.analysis.segmentation.mergers.validators;
using calnera.analysis.segmentation.strategies;
using calnera.analysis.utils;
using calnera.analysis.preferences;
using calnera.units;
using Newtonsoft.Json;
using System.Xml;

namespace calnera.analysis.segmentation.operations
{
    /// <summary>
    /// Operation that performs a segmentation based on an intensity threshold for
    /// the underlying image.
    /// </summary>
    [Operation(ID, Name = "Membrane-based Segmenter", ShortName = "Membrane-based", CategoryId = "operation.category.segmentation", HelpId = 1037)]
    public class MembraneWatershedSegmentationOperation : SegmentationOperation
    {
        /// <summary>
        /// ID
        /// </summary>
        public new const string ID = "calnera.analysis.segmentation.MembraneWatershed";

        /// <summary>
        /// Kept as typed fields so that size changes can reach the validator and calculator without
        /// casting the merger's members.
        /// </summary>
        protected SizeBasedMergingValidator m_mergingValidator = new SizeBasedMergingValidator();

        protected SplitMajoritySizeIntersectionBasedOverlapCalculator m_touchingCalculator = new SplitMajoritySizeIntersectionBasedOverlapCalculator();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="descriptor"></param>
        public MembraneWatershedSegmentationOperation(OperationDescriptor descriptor) : base(descriptor)
        {
            Labeler = new MembraneWatershedLabeler();
            Strategy = new MultiThreadedStrategy();
            ObjectFilter = new SizeFilter();

            // Plane-wise merging, size validation and the touching calculator are wired up
            // together; the two fields are the very instances the merger uses.
            ObjectMerger.PlaneWiseStrategy = new PlaneWiseMergingStrategy();
            ObjectMerger.Validator = m_mergingValidator;
            ObjectMerger.TouchingCalculator = m_touchingCalculator;

            // Copies the filter's starting maximum size into the calculator and validator; the
            // labeler's minimum closing size is set only by the MaximumObjectSize setter and
            // UpdateDefaultSettings.
            m_touchingCalculator.MaximumObjectSize = (ObjectFilter as SizeFilter).MaximumObjectSize;
            m_mergingValidator.MaximumObjectSize = (ObjectFilter as SizeFilter).MaximumObjectSize;
        }

        /// <inheritdoc/>
        public override bool FiltersParts => true;

        /// <summary>
        /// Binarization Threshold
        /// </summary>
        [Scriptable]
        public double Threshold
        {
            get
            {
                return (Labeler as MembraneWatershedLabeler).Threshold;
            }
            set
            {
                if (Threshold != value)
                {
                    (Labeler as MembraneWatershedLabeler).Threshold = value;

                    OnPropertyChanged(nameof(Threshold));
                }
            }
        }

        /// <summary>
        /// Split Level for Watershed in percent.
        /// </summary>
        [Scriptable(Name = "SplitSensitivity")]
        public double SplitSensitivityAsPercentage
        {
            get
            {
                // Percent view of the 0..1 value: a sensitivity of 0.4 reads as 40, and setting 40
                // stores 0.4 through the SplitSensitivity setter.
                return SplitSensitivity * 100;
            }
            set
            {
                SplitSensitivity = value / 100;
            }
        }

        /// <summary>
        /// Split Level for Watershed in range [0..1].
        /// </summary>
        public double SplitSensitivity
        {
            get
            {
                // Both directions pass the same resolution of 100 to the converter, so a value
                // converted to a level and back uses one scale.
                var sliderResolution = 100.0;
                
                var level = (Labeler as MembraneWatershedLabeler).Level;
                double splitSensitivity = SplitSensitivityConverter.ToSplitSensitivity(level, sliderResolution);

                return splitSensitivity;
            }
            set
            {
                // Compared with the value re-derived from the current level, so a value that
                // converts back to the present sensitivity changes nothing.
                if (SplitSensitivity != value)
                {
                    var sliderResolution = 100.0;
                    double level = SplitSensitivityConverter.ToLevel(value, sliderResolution);
                    (Labeler as MembraneWatershedLabeler).Level = level;

                    OnPropertyChanged(nameof(SplitSensitivity));
                }
            }
        }

        /// <summary>
        /// Max. object size.
        /// </summary>
        [Scriptable(Name = "MaximumObjectSize")]
        public UnitValue MaximumObjectSizeAsUnitValue
        {
            get
            {
                return UnitConverter.AsUnitValue((ObjectFilter as SizeFilter).MaximumObjectSize);
            }
            set
            {
                // Goes through the MaximumObjectSize setter so that every copy of the size is
                // updated and the change is announced.
                MaximumObjectSize = UnitConverter.AsUnitSetting(value);
            }
        }

        /// <summary>
        /// Maximum Object Size Setting that is connected to a client code UnitContext object.
        /// </summary>
        public UnitSetting MaximumObjectSize
        {
            get
            {
                return (ObjectFilter as SizeFilter).MaximumObjectSize;
            }
            set
            {
                // Only a differing value is passed on to the filter, calculator, validator and
                // labeler; if any of these is skipped, the copies stop matching.
                if (MaximumObjectSize != value)
                {
                    (ObjectFilter as SizeFilter).MaximumObjectSize = value;

                    m_touchingCalculator.MaximumObjectSize = value;
                    m_mergingValidator.MaximumObjectSize = value;
                    (Labeler as MembraneWatershedLabeler).MinimumClosingObjectSize = value;

                    OnPropertyChanged(nameof(MaximumObjectSize));
                }
            }
        }

        /// <summary>
        /// Updates the default segmentation settings for membrane-based segmentation.
        /// </summary>
        /// <param name="threshold"></param>
        /// <param name="maximumAreaInMicroMeter"></param>
        public void UpdateDefaultSettings(double threshold, double maximumAreaInMicroMeter)
        {
            // Writes the labeler and filter directly instead of using the property setters, so no
            // change events are raised; unlike the setter, it also resets the minimum size to an
            // area of 0.
            var min = new UnitSetting { Type = UnitType.Area, Value = 0.0};
            var max = new UnitSetting { Type = UnitType.Area, Value = maximumAreaInMicroMeter  };

            (Labeler as MembraneWatershedLabeler).Threshold = threshold;

            var filter = ObjectFilter as SizeFilter;
            filter.MinimumObjectSize = min;
            filter.MaximumObjectSize = max;

            m_touchingCalculator.MaximumObjectSize = max;
            m_mergingValidator.MaximumObjectSize = max;
            (Labeler as MembraneWatershedLabeler).MinimumClosingObjectSize = max;
        }

        /// <inheritdoc/>
        public override OperationResult Configure()
        {
            var ret = base.Configure();

            if (ret.IsError)
            {
                return ret;
            }

            // Rejects only negative sizes such as -1; a size of 0 passes this check.
            if (MaximumObjectSize.Value < 0)
            {
                return OperationResult.Error("Maximum object size must be greater than 0.");
            }

            (Labeler as MembraneWatershedLabeler).ClosingActive = !PerformPlaneWise;

            // At this point closing has been turned on exactly when the segmentation is not
            // plane-wise.
            return ret;
        }

        /// <inheritdoc />
        public override void LoadJsonSettings(string json, ISettingsErrorHandler errorHandler)
        {
            var settings = LoadJsonSettings(json, errorHandler, MembraneWatershedOperationSettings.CreateDefault);

            ObjectNamePattern = settings.ObjectNamePattern;

            Labeler.Connectivity = settings.Connectivity;

            Strategy.PerformPlaneWise = settings.PerformPlaneWise;
            ObjectCreator.AllowHoles = settings.AllowHoles;

            var lbl = Labeler as MembraneWatershedLabeler;

            // Level and threshold are written straight to the labeler, without per-property
            // events; the event at the end of the method covers them.
            lbl.Level = settings.Level;
            lbl.Threshold = settings.Threshold;

            // Assigned through the property so the loaded size reaches the filter, calculator,
            // validator and labeler together.
            MaximumObjectSize = settings.MaximumObjectSize;
            
            OnPropertyChanged(string.Empty);
        }

        /// <inheritdoc />
        public override void SaveSettings(XmlElement element, SerializationContext context)
        {
            var settings = MembraneWatershedOperationSettings.CreateDefault();

            settings.ObjectNamePattern = ObjectNamePattern;

            settings.Connectivity = Labeler.Connectivity;

            settings.PerformPlaneWise = Strategy.PerformPlaneWise;
            settings.AllowHoles = ObjectCreator.AllowHoles;

            var lbl = Labeler as MembraneWatershedLabeler;

            // Saves the raw watershed level, not the split sensitivity, so loading restores the
            // level unchanged.
            settings.Level = lbl.Level;
            settings.Threshold = lbl.Threshold;

            settings.MaximumObjectSize = MaximumObjectSize;

            element.InnerText = JsonConvert.SerializeObject(settings);
        }

        /// <summary>
        /// True whenever the segmentation is not plane-wise, the same case in which Configure turns
        /// closing on.
        /// </summary>
        public override bool RequiresAdditionalPlanesFor2DPreview => PerformPlaneWise == false;
    }
}
