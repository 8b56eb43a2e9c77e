/*
 * Sets up a segmentation whose labeler takes objects from label numbers already in the pixel data,
 * runs it with a multithreaded strategy, and by default puts an intersection-ratio overlap
 * calculator on the object merger. The public properties store nothing of their own: they read and
 * write the labeler and merger, and raise a change event only when the value really changes.
 * LoadJsonSettings copies a settings object into the labeler, strategy, object creator and merger.
 * SaveSettings collects the same values back into JSON inside an XML element.
 */
using calnera.analysis.design;
using System.Xml;
using calnera.analysis.preferences;
using calnera.analysis.segmentation.labelers;
using calnera.analysis.segmentation.strategies;
using calnera.analysis.segmentation.mergers.overlapcalculators;
using calnera.analysis.core;
using Newtonsoft.Json;

namespace calnera.analysis.segmentation.operations
{
    /// <summary>
    /// Operation that performs a segmentation by using only the objects that
    /// are stored in the primary channel (channel 0) of the underlying image.
    /// The objects must be encoded in the pixel data with labelnumbers.
    /// </summary>
    [Operation(ID, Name = "Labeled Image Segmenter", ShortName = "Labeled Image", CategoryId = "operation.category.segmentation", HelpId = 1034)]
    public class LabelImageSegmentationOperation : SegmentationOperation
    {
        /// <summary>
        /// ID
        /// </summary>
        public new const string ID = "calnera.analysis.segmentation.LabelImage";

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="descriptor"></param>
        public LabelImageSegmentationOperation(OperationDescriptor descriptor) : base(descriptor)
        {
            Labeler = new LabelImageLabeler();
            Strategy = new MultiThreadedStrategy();

            // Set here so that new operations start with ratio-based merging on; the setter builds
            // the calculator because the getter reports false until the merger has one.
            UseIntersectionRatioBasedMergingForPlaneWise = true;
        }

        /// <summary>
        /// Use Advanced Merging
        /// </summary>
        [Scriptable("UseAdvancedMerging")]
        public bool UseIntersectionRatioBasedMergingForPlaneWise
        {
            get
            {
                // There is no backing field: the flag is true exactly when the merger has a
                // touching calculator, so a calculator assigned anywhere else also reads as true.
                return ObjectMerger?.TouchingCalculator != null;
            }
            set
            {
                if (UseIntersectionRatioBasedMergingForPlaneWise != value)
                {
                    if (value)
                    {
                        // Each time the flag is turned on, a fresh calculator is created with
                        // ratio 0.35 for the larger object and 0.95 for the smaller one, replacing
                        // any calculator already set.
                        ObjectMerger.TouchingCalculator = new OneWaySplitMajorityIntersectionBasedOverlapCalculator()
                        {
                            RatioForLargerObject = 0.35,
                            RatioForSmallerObject = 0.95
                        };
                    }
                    else
                    {
                        // Removing the calculator is the only thing that makes the getter return
                        // false.
                        ObjectMerger.TouchingCalculator = null;
                    }
                    OnPropertyChanged(nameof(UseIntersectionRatioBasedMergingForPlaneWise));
                }
            }
        }

        /// <summary>
        /// Split connected components.
        /// </summary>
        [Scriptable]
        public bool SplitComponents
        {
            get
            {
                // Relies on Labeler still being the LabelImageLabeler from the constructor; with
                // any other labeler the cast gives null and this access throws.
                return (Labeler as LabelImageLabeler).SplitComponents;
            }
            set
            {
                if (SplitComponents != value)
                {
                    (Labeler as LabelImageLabeler).SplitComponents = value;

                    OnPropertyChanged(nameof(SplitComponents));
                }
            }
        }

        /// <inheritdoc />
        public override void LoadJsonSettings(string json, ISettingsErrorHandler errorHandler)
        {
            // The base overload receives CreateDefault as the factory for the settings object it
            // fills from the JSON.
            var settings = LoadJsonSettings(json, errorHandler, LabelImageSegmentationOperationSettings.CreateDefault);

            ObjectNamePattern = settings.ObjectNamePattern;

            Labeler.Connectivity = settings.Connectivity;

            Strategy.PerformPlaneWise = settings.PerformPlaneWise;
            ObjectCreator.AllowHoles = settings.AllowHoles;

            (Labeler as LabelImageLabeler).SplitComponents = settings.SplitComponents;

            // Assigned through the property rather than stored directly, so the touching
            // calculator is actually created or removed.
            UseIntersectionRatioBasedMergingForPlaneWise = settings.UseIntersectionRatioBasedMergingForPlaneWise;
            
            // An empty property name tells listeners that every property may have changed.
            OnPropertyChanged(string.Empty);
        }

        /// <inheritdoc />
        public override void SaveSettings(XmlElement element, SerializationContext context)
        {
            var settings = LabelImageSegmentationOperationSettings.CreateDefault();

            settings.ObjectNamePattern = ObjectNamePattern;

            settings.Connectivity = Labeler.Connectivity;

            settings.PerformPlaneWise = Strategy.PerformPlaneWise;
            settings.AllowHoles = ObjectCreator.AllowHoles;

            var lbl = Labeler as LabelImageLabeler;
            settings.SplitComponents = lbl.SplitComponents;

            settings.UseIntersectionRatioBasedMergingForPlaneWise = UseIntersectionRatioBasedMergingForPlaneWise;

            // The settings go into the element as JSON text, the same form that LoadJsonSettings
            // reads.
            element.InnerText = JsonConvert.SerializeObject(settings);
        }

        /// <summary>
        /// Returns false whether or not the segmentation is plane-wise.
        /// </summary>
        public override bool RequiresAdditionalPlanesFor2DPreview => false;
    }
}
