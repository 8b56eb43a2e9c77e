/*
 * Measures distances between the objects of a source input and a target input, one time point at a
 * time, and copies the source objects that pass a distance filter into the output object storage.
 * RunCore turns the filter mode and the min/max settings into a distance window, builds a
 * DistanceMatrixCalculator, and for each frame calls LoadObjects, Calculate,
 * StoreSubjectsWithinDistance, StoreFeatureValues and, when exporting, Compact. The calculator is
 * released after every frame. All properties read and write one shared DistancesSettings instance,
 * which is saved as JSON and also keeps the feature ids resolved by GetDistanceFeature and
 * GetStatisticsFeatures. The ids of objects that received feature values are gathered in
 * m_distanceIds so that Reset can remove those values again. All writes to the output happen
 * between BeginObjectUpdate and EndObjectUpdate.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using calnera.analysis;
using calnera.analysis.core;
using calnera.analysis.design;
using calnera.analysis.impl;
using calnera.analysis.utils;
using calnera.analysisoperations.distance.details;
using calnera.analysisoperations.filter;
using ExcelExport;
using ExcelExport.Exporter;
using calnera.ImageAbstraction;
using calnera.objectstore;
using calnera.objectstore.featureprovider.coloc;
using calnera.objectstore.features;
using calnera.objectstore.math;
using calnera.units;
using Newtonsoft.Json;
using static calnera.analysis.AnalysisCore;

#pragma warning disable 108

namespace calnera.analysisoperations.distance
{
    /// <summary>
    /// The registration id given here is the same string as the Id constant below.
    /// </summary>
    [calnera.analysis.design.OperationAttribute("calnera.analysis.volume.Distances",
        Name = "Distances",
        CategoryId = "operation.category.volume",
        HelpId = 1058)]
    public class DistancesOperation
        : ObjectSourceOperationBase, IFeatureProviderOperation, IFeatureOperation
    {
        public const string Id = "calnera.analysis.volume.Distances";

        /// <summary>
        /// Backing store for every scriptable property. LoadJsonSettings replaces the whole
        /// instance, so no other object should keep a reference to it.
        /// </summary>
        private DistancesSettings m_settings;

        /// <summary>
        /// Set by GetDistanceFeature only when StoreDistances is on. A null value means no
        /// minimum-distance values are written. RunCore and Reset both clear it.
        /// </summary>
        private IFeatureDescriptor<IFeature> m_distanceFeature;
        /// <summary>
        /// Set by GetStatisticsFeatures only when StoreStatistics is on. A null value means no
        /// statistics values are written.
        /// </summary>
        private IFeatureDescriptor<IFeature> m_statisticsFeature;

        /// <summary>
        /// Joined to the operation name to form the default statistics feature name, followed by
        /// NClosestTargets or "all".
        /// </summary>
        private string m_statisticsFeatExt;
        /// <summary>
        /// Joined to the operation name to form the default minimum-distance feature name.
        /// </summary>
        private string m_distancesFeatExt;

        /// <summary>
        /// Ids of subject objects that received feature values during the last run, collected over
        /// all frames. InternalReset removes exactly these values. It is null after Reset.
        /// </summary>
        private List<long> m_distanceIds;

        #region Properties

        /// <summary>
        /// Picks the branch of the switch in RunCore that builds the distance window. Like the
        /// other setters, it raises a change notification only when the value actually differs.
        /// </summary>
        [ScriptableAttribute(Name = "FilterMode")]
        public ComparisonMode DistanceFilterMode
        {
            get { return m_settings.FilterMode; }
            set
            {
                if (m_settings.FilterMode != value)
                {
                    m_settings.FilterMode = value;
                    OnPropertyChanged("DistanceFilterMode");
                }
            }
        }

        /// <summary>
        /// Passed to the calculator inverted, as FilterTargets, in RunCore.
        /// </summary>
        [ScriptableAttribute]
        public bool FilterSources
        {
            get { return m_settings.FilterSources; }
            set
            {
                if (m_settings.FilterSources != value)
                {
                    m_settings.FilterSources = value;
                    OnPropertyChanged("FilterSources");
                }
            }
        }

        /// <summary>
        /// Scripting view of MinDistance. The setter takes the unit value's NumericBaseValue and
        /// builds the length from it as meters.
        /// </summary>
        [ScriptableAttribute("MinDistance")]
        public UnitValue MinDistanceUnitValue
        {
            get { return MinDistance.AsUnitValue(); }
            set { MinDistance = Length.Meters(value.NumericBaseValue); }
        }

        public Length MinDistance
        {
            // The setting holds a plain number, which the getter reads back as meters.
            get { return Length.Meters(m_settings.MinDistance); }
            set
            {
                var metersvalue = value.Value;

                if (metersvalue != m_settings.MinDistance)
                {
                    m_settings.MinDistance = metersvalue;
                    OnPropertyChanged("MinDistance");
                }
                
            }
        }

        [ScriptableAttribute("MaxDistance")]
        public UnitValue MaxDistanceUnitValue
        {
            get { return MaxDistance.AsUnitValue(); }
            set { MaxDistance = Length.Meters(value.NumericBaseValue); }
        }

        public Length MaxDistance
        {
            get { return Length.Meters(m_settings.MaxDistance); }
            set
            {
                var metersvalue = value.Value;
                if (metersvalue != m_settings.MaxDistance)
                {
                    m_settings.MaxDistance = metersvalue;
                    OnPropertyChanged("MaxDistance");
                }
                
            }
        }

        /// <summary>
        /// Writes both bounds before raising either notification. A handler that reacts to
        /// "MinDistance" therefore already sees the new maximum as well, so the pair is never
        /// observed half-updated.
        /// </summary>
        public void SetMinMaxDistance(Length minDistance, Length maxDistance)
        {
            var minChanged = !(m_settings.MinDistance == minDistance.Value);
            m_settings.MinDistance = minDistance.Value;

            var maxChanged = !(m_settings.MaxDistance == maxDistance.Value);
            m_settings.MaxDistance = maxDistance.Value;

            if (minChanged)
                OnPropertyChanged("MinDistance");
            if(maxChanged)
                OnPropertyChanged("MaxDistance");

        }

        /// <summary>
        /// Name of the minimum-distance feature. When empty, GetDistanceFeature falls back to
        /// GetDefaulMinDistanceName. OnNameChanged rewrites it only while it still equals the
        /// default built from the old name.
        /// </summary>
        [ScriptableAttribute]
        public string DistancesFeatureName
        {
            get { return m_settings.DistancesFeatureName; }
            set
            {
                if (DistancesFeatureName != value)
                {
                    m_settings.DistancesFeatureName = value;
                    OnPropertyChanged("DistancesFeatureName");
                }
            }
        }

        /// <summary>
        /// Name of the statistics feature. When empty, GetStatisticsFeatures uses
        /// GetDefaultStatisticsName.
        /// </summary>
        [ScriptableAttribute]
        public string DistancesStatisticsFeatureName
        {
            get { return m_settings.StatisticsFeatureName; }
            set
            {
                if (DistancesStatisticsFeatureName != value)
                {
                    m_settings.StatisticsFeatureName = value;
                    OnPropertyChanged("DistancesStatisticsFeatureName");
                }
            }
        }

        /// <summary>
        /// Changes the default statistics name suffix from "all" to the value of NClosestTargets
        /// and caps the number of targets counted per subject in StoreFeatureValues. The calculator
        /// receives it only when statistics are stored or the matrix is exported.
        /// </summary>
        [ScriptableAttribute]
        public bool SetLimitForTargets
        {
            get { return m_settings.SetLimitForTargets; }
            set
            {
                if (SetLimitForTargets != value)
                {
                    m_settings.SetLimitForTargets = value;

                    OnPropertyChanged("SetLimitForTargets");
                }
            }
        }

        /// <summary>
        /// Has an effect only when neither statistics nor matrix export are enabled; see the
        /// LimitToClosestTarget assignment in RunCore.
        /// </summary>
        [ScriptableAttribute]
        public bool OnlyClosestTarget
        {
            get { return m_settings.OnlyClosestTarget; }
            set
            {
                if (OnlyClosestTarget != value)
                {
                    m_settings.OnlyClosestTarget = value;
                    OnPropertyChanged("OnlyClosestTarget");
                }
            }
        }

        /// <summary>
        /// Public name for the StoreDistances setting, which controls whether the minimum-distance
        /// feature is resolved and filled.
        /// </summary>
        [ScriptableAttribute]
        public bool StoreMinDistance
        {
            get { return m_settings.StoreDistances; }
            set
            {
                if (StoreMinDistance != value)
                {
                    m_settings.StoreDistances = value;
                    OnPropertyChanged("StoreMinDistance");
                }
            }
        }

        [ScriptableAttribute]
        public bool StoreStatistics
        {
            get { return m_settings.StoreStatistics; }
            set
            {
                if (StoreStatistics != value)
                {
                    m_settings.StoreStatistics = value;
                    OnPropertyChanged("StoreStatistics");
                }
            }
        }

        /// <summary>
        /// Passed to the calculator constructor and used as the cap on counted targets when
        /// SetLimitForTargets is on. It also appears in the default statistics name.
        /// </summary>
        [ScriptableAttribute]
        public int NClosestTargets
        {
            get { return m_settings.NClosestTargets; }
            set
            {
                if (NClosestTargets != value)
                {
                    m_settings.NClosestTargets = value;
                    OnPropertyChanged("NClosestTargets");
                }
            }
        }

        /// <summary>
        /// Shape passed to the source geometry loader. A source shape that differs from the target
        /// shape forces RunCore to load the sources separately even when both ports point at the
        /// same data.
        /// </summary>
        [ScriptableAttribute(Name = "SourceShape")]
        public string SubjectShape
        {
            get { return m_settings.SourceShape; }
            set
            {
                if (m_settings.SourceShape != value)
                {
                    m_settings.SourceShape = value;
                    OnPropertyChanged("SubjectShape");
                }
            }
        }

        /// <summary>
        /// Shape passed to the target geometry loader.
        /// </summary>
        [ScriptableAttribute(Name = "TargetShape")]
        public string ReferenceShape
        {
            get { return m_settings.TargetShape; }
            set
            {
                if (m_settings.TargetShape != value)
                {
                    m_settings.TargetShape = value;
                    OnPropertyChanged("ReferenceShape");
                }
            }
        }

        /// <summary>
        /// The first object tag on input port 0, or null when the port has no tags. The setter
        /// reconnects the port only when the value differs.
        /// </summary>
        [ScriptableAttribute(Name = "Source")]
        public InputId Subjects
        {
            get 
            {
                var ids = InputPorts[0].ObjectTags;

                return ids?.FirstOrDefault();
            }
            set
            {
                if (value == Subjects)
                    return;

                InputPorts[0].SetConnection(value, true);
            }
        }

        /// <summary>
        /// The first object tag on input port 1, handled the same way as Subjects.
        /// </summary>
        [ScriptableAttribute(Name = "Target")]
        public InputId References
        {
            get
            {
                var ids = InputPorts[1].ObjectTags;

                return ids?.FirstOrDefault();
            }
            set
            {
                if (value == References)
                    return;

                InputPorts[1].SetConnection(value, true);
            }
        }

        /// <summary>
        /// Export runs only when this is on and FilePath is not empty. Configure checks the path
        /// extension only while this is on.
        /// </summary>
        [ScriptableAttribute]
        public bool ExportMatrix
        {
            get { return m_settings.ExportMatrix; }
            set
            {
                if (value != m_settings.ExportMatrix)
                {
                    m_settings.ExportMatrix = value;
                    OnPropertyChanged("ExportMatrix");
                }
            }
        }
        
        /// <summary>
        /// The export format is derived from this path's extension just before the export runs.
        /// </summary>
        [ScriptableAttribute]
        [BatchAnalysis]
        public string FilePath
        {
            get { return m_settings.FilePath; }
            set
            {
                if (value != m_settings.FilePath)
                {
                    m_settings.FilePath = value;
                    OnPropertyChanged("FilePath");
                }
            }
        }

        /// <summary>
        /// With Sibling, LoadObjects keeps only references that have at least one parent, and
        /// stores their parent ids on each ReferenceObject.
        /// </summary>
        [ScriptableAttribute]
        public SubjectReferenceRelation Relation
        {
            get { return m_settings.Relation; }
            set
            {
                if (m_settings.Relation != value)
                {
                    m_settings.Relation = value;
                    OnPropertyChanged("Relation");
                }
            }
        }
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="descriptor"></param>
        public DistancesOperation(OperationDescriptor descriptor)
            : base(descriptor)
        {
            //define input Ports with supported input Types
            CreateInputPort("Source", StorageType.Object);
            // Ports are addressed by index everywhere: the source port is created first and is
            // index 0, the target is index 1. Subjects, References and RunCore rely on this order.
            CreateInputPort("Target", StorageType.Object);
            
            // The single output port that receives the source objects passing the filter.
            CreateOutputPort("Result", StorageType.Object);

            // Both inputs accept the same set of object type codes.
            InputPorts[0].SupportedObjectTypes = new[] { 30, 10, 20 };
            InputPorts[1].SupportedObjectTypes = new[] { 30, 10, 20 };

            m_objectNamePattern = "$n";
            // The suffixes must be set before the default names are built below, because both
            // defaults concatenate them.
            m_statisticsFeatExt = "-Statistics-";
            m_distancesFeatExt = "-Min";

            m_settings = new DistancesSettings();

            // Defaults come from the current Name. For an operation named "Distances" this gives
            // "Distances-Min", and "Distances-Statistics-all" when SetLimitForTargets is false.
            m_settings.DistancesFeatureName = GetDefaulMinDistanceName();
            m_settings.StatisticsFeatureName = GetDefaultStatisticsName();
        }

        /// <summary>
        /// Builds fresh settings with default feature names from the current Name. It is passed to
        /// LoadJsonSettings as the factory for default settings.
        /// </summary>
        private DistancesSettings CreateDefault()
        {
            return new DistancesSettings()
            {
                DistancesFeatureName = GetDefaulMinDistanceName (),
                StatisticsFeatureName = GetDefaultStatisticsName (),
            };
        }

        #region IFeatureOperation

        /// <summary>
        /// Returns only feature ids already assigned. Those ids are set in GetDistanceFeature and
        /// GetStatisticsFeatures during a run, so before the first run with a store option the set
        /// can be empty. The HashSet drops an id that appears for both features.
        /// </summary>
        IEnumerable<string> IFeatureOperation.GetFeatureIds()
        {
            var result = new HashSet<string>();

            if (!String.IsNullOrEmpty(m_settings.DistanceFeatureId))
                result.Add(m_settings.DistanceFeatureId);
            if (!String.IsNullOrEmpty(m_settings.StatisticsFeatureId))
                result.Add(m_settings.StatisticsFeatureId);

            return result;
        }

        /// <summary>
        /// The body is empty, so the mapping leaves the stored feature ids unchanged.
        /// </summary>
        void IFeatureOperation.UpdateFeatures(Dictionary<string, string> featureMapping)
        {
            
        }
        #endregion

        public override bool SupportsObjectNamePattern()
        {
            return false;
        }

        /// <summary>
        /// The output receives existing source objects, added through storage.Update in
        /// AddToOutput, rather than newly created objects.
        /// </summary>
        protected override ObjectOperationType OperationType
        {
            get { return ObjectOperationType.ObjectModification; }
        }

        public override void CreateOutputStorages()
        {
            base.CreateOutputStorages();
        }

        public override void LoadJsonSettings(string json, ISettingsErrorHandler errorHandler)
        {
            // Replaces the whole settings object without raising property change notifications.
            m_settings = LoadJsonSettings(json, errorHandler, CreateDefault);
        }

        public override void SaveSettings(XmlElement element, SerializationContext context)
        {
            // Serializes the complete settings as JSON into the element text, including the
            // assigned feature ids, so the same features are reused after loading.
            element.InnerText = JsonConvert.SerializeObject(m_settings);
        }

        /// <summary>
        /// Connects input port 0 to input1 and input port 1 to input2 through the property setters.
        /// </summary>
        public void UpdateDefaultSettings(InputId input1, InputId input2)
        {
            Subjects = input1;
            References = input2;
        }

        /// <summary>
        /// Keeps default feature names in step with the operation name, while names the user chose
        /// stay as they are. For example, renaming "A" to "B" turns "A-Min" into "B-Min", and, with
        /// the limit on and NClosestTargets 5, turns "A-Statistics-5" into "B-Statistics-5". A
        /// statistics name built with an earlier NClosestTargets no longer matches and is left as
        /// is.
        /// </summary>
        protected override void OnNameChanged(string oldValue, string newValue)
        {
            base.OnNameChanged(oldValue, newValue);

            var defaultMinName = oldValue + m_distancesFeatExt;
            if (DistancesFeatureName == defaultMinName)
                DistancesFeatureName = newValue + m_distancesFeatExt;

            var defaultStatisticsName = SetLimitForTargets ?
                oldValue + m_statisticsFeatExt + NClosestTargets.ToString() : oldValue + m_statisticsFeatExt + "all";
            if (DistancesStatisticsFeatureName == defaultStatisticsName)
                DistancesStatisticsFeatureName = SetLimitForTargets ?
                    newValue + m_statisticsFeatExt + NClosestTargets.ToString() : newValue + m_statisticsFeatExt + "all";
        }

        public override OperationResult Configure()
        {
            // Any warning or error from the base configuration is returned before the checks of
            // this operation run.
            var result = base.Configure();

            if(result.Severity >= OperationResultSeverity.Warning)
            {
                return result;
            }

            // Only the two range modes use MinDistance, so the ordering check is limited to them.
            if (DistanceFilterMode == ComparisonMode.InRange || DistanceFilterMode == ComparisonMode.NotInRange)
            {
                if (MaxDistance < MinDistance)
                    return OperationResult.Warning("Minimum distance has to be less than maximum distance");
            }

            // Validate FilePath
            if (m_settings.ExportMatrix)
            {
                // Extensions accepted for the exported matrix file.
                var extList = new[]
                {
                    ExcelXmlExporter.Extension,
                    ".csv",
                    ".txt"
                };

                // The += combines the path validation result with the base result.
                result += FilePathValidator.ValidatePath(FilePath, extList);
            }

            return result;
        }

        protected override OperationResult RunCore(IProgressMonitor monitor)
        {
            // Port 0 holds the sources and port 1 the targets. The output is the first output
            // storage.
            var inputSubjects = GetInputStorage<ObjectStorage>(0);
            var inputReferences = GetInputStorage<ObjectStorage>(1);
            var output = GetOutputStorage<ObjectStorage>(0);
            
            if (inputSubjects == null)
                return OperationResult.Error("Source is invalid");

            if (inputReferences == null)
                return OperationResult.Error("Target is invalid");

            if (output == null)
                return OperationResult.Error("Invalid output configuration");

            // get associated image sources with the object storages
            var subjectObjTags = InputPorts[0].GetObjectTags();
            var referenceObjTags = InputPorts[1].GetObjectTags();

            // check if both input storages are different or have different object tags
            // only then it is necessary to load both stores
            var loadSubjects = (inputSubjects != inputReferences ||
                                !ObjectTagIdentifier.AreEqualIgnoreOrder(subjectObjTags, referenceObjTags) ||
                                m_settings.SourceShape != m_settings.TargetShape);

            // The primary port's extent supplies the frame range and the selection used to load
            // objects.
            var extent = GetPrimaryInputPort().Extent;

            var scopePixelSize = inputSubjects.Scope.PixelSize;
            var secondPixelSize = inputReferences.Scope.PixelSize;

            // Tolerance of half the smallest component of the source pixel size, read as
            // micrometers. For example, a minimum of 0.2 gives 0.1 µm, which widens or narrows the
            // bounds below.
            Length minPixelSize = Length.Micrometers(0.5 * scopePixelSize.Minimum);

            // Each side gets its own loader with its own shape and pixel size.
            var loader = new DistanceGeometryLoader(m_settings.SourceShape, inputSubjects.Scope.PixelSize);
            var secondLoader = new DistanceGeometryLoader(m_settings.TargetShape, inputReferences.Scope.PixelSize);

            // The window starts unbounded on both sides, and withinRange defaults to keeping
            // distances inside the window. A mode not listed in the switch therefore keeps every
            // distance.
            Length minDistance = Length.NegativeInfinity, maxDistance = Length.Infinity;
            bool withinRange = true;
            // The one-sided modes use only MaxDistance. With MaxDistance 5 µm and a tolerance of
            // 0.1 µm: LessThan gives an upper bound of 4.9, LessEqualThan 5.1, EqualTo the window
            // [4.9, 5.1], GreaterEqualThan a lower bound of 4.9, and GreatherThan 5.1. InRange and
            // NotInRange both use [Min−0.1, Max+0.1], and NotInRange sets withinRange false.
            switch (DistanceFilterMode)
            {
                case ComparisonMode.LessThan:
                    maxDistance = MaxDistance - minPixelSize;
                    break;
                case ComparisonMode.LessEqualThan:
                    maxDistance = MaxDistance + minPixelSize;
                    break;
                case ComparisonMode.EqualTo:
                    minDistance = MaxDistance - minPixelSize;
                    maxDistance = MaxDistance + minPixelSize;
                    break;
                case ComparisonMode.GreaterEqualThan:
                    minDistance = MaxDistance - minPixelSize;
                    break;
                case ComparisonMode.GreatherThan:
                    minDistance = MaxDistance + minPixelSize;
                    break;
                case ComparisonMode.InRange:
                    minDistance = MinDistance - minPixelSize;
                    maxDistance = MaxDistance + minPixelSize;
                    break;
                case ComparisonMode.NotInRange:
                    minDistance = MinDistance - minPixelSize;
                    maxDistance = MaxDistance + minPixelSize;
                    withinRange = false;
                    break;
            }

            var filter = new MinimumHausdorffDistanceMeasure(minDistance, maxDistance, withinRange);

            // Exporting needs both the flag and a non-empty path; without a path the export is
            // skipped silently.
            var exportMatrix = m_settings.ExportMatrix && !String.IsNullOrEmpty(m_settings.FilePath);

            // Per-run state is cleared so that the feature fields reflect only this run's settings
            // and m_distanceIds collects only this run's ids.
            m_distanceFeature = null;
            m_statisticsFeature = null;
            m_distanceIds = new List<long>();

            // Features are resolved before any object update starts, so a conflicting feature id
            // ends the run without touching the output.
            if (m_settings.StoreDistances)
            {
                var result = GetDistanceFeature();
                if (result.IsError)
                    return result;
            }

            if (m_settings.StoreStatistics)
            {
                var result = GetStatisticsFeatures();
                if (result.IsError)
                    return result;
            }

            // The target loader is passed before the source loader.
            var calculator = new DistanceMatrixCalculator(
                filter,
                secondLoader,
                loader,
                m_settings.Relation,
                NClosestTargets
                );
            // The target limit matters only for results that use several targets per subject, that
            // is statistics or export. Closest-target-only mode would cut those results down, so
            // it is enabled only when neither is requested.
            calculator.SetLimitForTargets = SetLimitForTargets && (StoreStatistics || exportMatrix);
            calculator.LimitToClosestTarget = OnlyClosestTarget && !StoreStatistics && !exportMatrix;
            calculator.FilterTargets = !FilterSources;

            DataSource dataSource = null;
            if (exportMatrix)
            {
                dataSource = new DataSource();
            }

            // Paired with EndObjectUpdate in the outer finally, so the update is closed on normal
            // return, cancel, error return and exception alike.
            Site.BeginObjectUpdate(output.Document, true);

            var factory = Site.GetObjectStoreFactory(inputReferences.Document, true);
            var subjectFactory = Site.GetObjectStoreFactory(inputSubjects.Document, true);

            // Progress uses one unit per frame for the calculation, plus one unit per frame for
            // the export when it is enabled. For example, 10 frames with export give 20 units. The
            // sub-monitors below use 0.1 + 0.6 + 0.3 = 1 unit per frame.
            var frames = exportMatrix ? extent.CroppedBounds.SizeT : 0;

            monitor.BeginTask("Colocalize object sets", extent.CroppedBounds.SizeT + frames);
            try
            {
                // T2 is inclusive, so T1 = 0 and T2 = 3 process four frames.
                for (var t = extent.CroppedBounds.T1; t <= extent.CroppedBounds.T2; t++)
                {
                    // Breaking here leads to the cancel check after the loop, so no export runs.
                    if (monitor.IsCanceled)
                        break;

                    try
                    {
                        // Object names are loaded only when exporting, because Compact labels the
                        // matrix rows and columns with them.
                        LoadObjects(calculator, inputReferences, referenceObjTags, inputSubjects, subjectObjTags,
                            loadSubjects, extent, t, exportMatrix, new SubProgressMonitor(monitor, 0.1));

                        if (monitor.IsCanceled)
                            return OperationResult.Canceled();

                        // The source factory comes before the target factory here.
                        var matrix = calculator.Calculate(new SubProgressMonitor(monitor, 0.6), subjectFactory, factory);

                        if (monitor.IsCanceled)
                            return OperationResult.Canceled();

                        // Runs before the feature values are written, so the matching sources are
                        // in the output even when no feature is stored.
                        StoreSubjectsWithinDistance(matrix, output, new SubProgressMonitor(monitor, 0.3));

                        if (monitor.IsCanceled)
                            return OperationResult.Canceled();

                        // Ids from every frame accumulate so that InternalReset can later remove
                        // all values written by this run.
                        if (m_distanceFeature != null || m_statisticsFeature != null)
                        {
                            var ids = StoreFeatureValues(matrix, output.Document, true);
                            m_distanceIds.AddRange(ids);
                        }

                        if (monitor.IsCanceled)
                            return OperationResult.Canceled();

                        if (exportMatrix)
                        {
                            // Each frame becomes one export page keyed by its time index.
                            dataSource.Items.Add(new CompactDistanceDataPage(t, Compact(matrix)));
                        }

                    }
                    finally
                    {
                        // Runs on every exit from the frame body, including the early cancel
                        // returns, so calculator state never carries over to the next frame.
                        calculator.Release();
                    }
                }

                if (monitor.IsCanceled)
                    return OperationResult.Canceled();

                if (exportMatrix)
                {
                    var exportSettings = new ExportSettings()
                    {
                        DataSource = dataSource,
                        Filename = m_settings.FilePath
                    };

                    // A file ending in ".csv", for example, selects that format.
                    exportSettings.Format = ExportSettings.GetFormatFromFilename(exportSettings.Filename);

                    var exporter = new ExportRunner(exportSettings);
                    try
                    {
                        // The export gets the remaining per-frame units reserved in BeginTask.
                        exporter.Run(new SubProgressMonitor(monitor, frames));
                    }
                    catch (Exception ex)
                    {
                        return OperationResult.Error("Export failed.", ex);
                    }
                }

                return monitor.IsCanceled ? OperationResult.Canceled() : OperationResult.Ok();
            }
            catch (DirectoryNotFoundException)
            {
                return OperationResult.Error("The export directory does not exist.");
            }
            catch (Exception ex)
            {
                return OperationResult.Error("An unexpected error occurred during distance calculation.", ex);
            }
            finally
            {
                Site.EndObjectUpdate(output.Document, true);
            }
        }

        /// <summary>
        /// Always derived from the current Name, for example "Distances-Min".
        /// </summary>
        public string GetDefaulMinDistanceName()
        {
            return Name + m_distancesFeatExt;
        }

        /// <summary>
        /// For example "Distances-Statistics-3" with the limit on and NClosestTargets 3, otherwise
        /// "Distances-Statistics-all".
        /// </summary>
        public string GetDefaultStatisticsName()
        {
            return SetLimitForTargets ?
                Name + m_statisticsFeatExt + NClosestTargets.ToString() :
                Name + m_statisticsFeatExt + "all";
        }

        /// <summary>
        /// Resolves the feature in this order: the id already saved in the settings; otherwise the
        /// id of the first registry feature with the wanted name; otherwise a new GUID. The id is
        /// written into the settings, so it is saved and reused on later runs. A descriptor missing
        /// from the registry is created; an existing one of another kind stops the run with an
        /// error.
        /// </summary>
        private OperationResult GetDistanceFeature()
        {
            var featName = String.IsNullOrEmpty(DistancesFeatureName) ?
                GetDefaulMinDistanceName() : DistancesFeatureName;

            if (String.IsNullOrEmpty(m_settings.DistanceFeatureId))
            {
                // When several features share the name, the first one wins. A match of the wrong
                // kind is caught by the type check below.
                var featureDesc = FeatureRegistry.Instance.Features.FirstOrDefault(x => x.Name == featName);
                m_settings.DistanceFeatureId = featureDesc?.Id ?? Guid.NewGuid().ToString();
            }
            var newfeat = FeatureRegistry.Instance.GetFeatureDescriptor(m_settings.DistanceFeatureId);
            if (newfeat == null)
                newfeat = DistanceFeature.CreateFeature(m_settings.DistanceFeatureId, featName);
            else if (!DistanceFeature.IsDistanceFeature(newfeat))
            {
                return OperationResult.Error(
                    $"A Feature with the id '{m_settings.DistanceFeatureId}' exists but is not a distance feature."
                );
            }
            // Brings the registry name of the feature into line with the configured name.
            if (newfeat.Name != DistancesFeatureName)
                FeatureRegistry.Instance.RenameCustomFeature(newfeat as ICustomFeatureDescriptor<IFeature>, featName);

            m_distanceFeature = newfeat;
            return OperationResult.Ok();
        }

        /// <summary>
        /// Follows the same id resolution as GetDistanceFeature, but creates and checks a
        /// statistics feature instead.
        /// </summary>
        private OperationResult GetStatisticsFeatures()
        {
            var featName = String.IsNullOrEmpty(DistancesStatisticsFeatureName) ?
                GetDefaultStatisticsName() : DistancesStatisticsFeatureName;

            if(String.IsNullOrEmpty(m_settings.StatisticsFeatureId))
            {
                var featureDesc = FeatureRegistry.Instance.Features.FirstOrDefault(x => x.Name == featName);
                m_settings.StatisticsFeatureId = featureDesc?.Id ?? Guid.NewGuid().ToString();
            }
            var newfeat = FeatureRegistry.Instance.GetFeatureDescriptor(m_settings.StatisticsFeatureId);
            if (newfeat == null)
                newfeat = DistanceStatisticsFeature.CreateFeature(m_settings.StatisticsFeatureId, featName);
            else if (!DistanceStatisticsFeature.IsDistanceFeature(newfeat))
            {
                return OperationResult.Error(
                    $"A Feature with the id '{m_settings.StatisticsFeatureId}' exists but is not a statistics feature."
                );
            }
            // Renames the registry feature when its name differs from the resolved name.
            if (newfeat.Name != featName)
                FeatureRegistry.Instance.RenameCustomFeature(newfeat as ICustomFeatureDescriptor<IFeature>, featName);

            m_statisticsFeature = newfeat;
            return OperationResult.Ok();
        }

        /// <summary>
        /// InternalReset has to run before the fields are cleared, because it reads m_distanceIds
        /// and both feature fields to know which values to remove.
        /// </summary>
        public override void Reset(bool revertChanges, bool saveChanges, IProgressMonitor monitor)
        {
            if(revertChanges)
            {
                InternalReset();
            }

            // Forget everything
            m_distanceIds = null;
            m_distanceFeature = null;
            m_statisticsFeature = null;

            base.Reset(revertChanges, saveChanges, monitor);
        }

        /// <summary>
        /// Removes only the feature values for objects recorded in m_distanceIds, and only for the
        /// features used in the last run. It does nothing when there is no output storage or no
        /// recorded ids.
        /// </summary>
        private void InternalReset()
        {
            var storage = GetOutputStorage<ObjectStorage>(0);
            if(storage == null)
            {
                return;
            }

            if (m_distanceFeature != null || m_statisticsFeature != null)
            {
                if (m_distanceIds != null && m_distanceIds.Count > 0)
                {
                    // The commands object is disposed once all removals are issued.
                    using (var commands = Site.GetObjectStoreFactory(storage.Document, true).CreateCommands())
                    {
                        if (m_distanceFeature != null)
                        {
                            // Clears both columns of the minimum-distance feature: the nearest
                            // neighbour id and the minimal distance.
                            var helper = new StoredFeatureHelper(commands, m_distanceFeature.Id);
                            helper.RemoveFeatureValue((int)DistanceValueIndex.NearestNeighbourId, m_distanceIds);
                            helper.RemoveFeatureValue((int)DistanceValueIndex.MinimalDistance, m_distanceIds);
                        }

                        if (m_statisticsFeature != null)
                        {
                            // Clears the six statistics columns written by StoreFeatureValues.
                            var helper = new StoredFeatureHelper(commands, m_statisticsFeature.Id);
                            helper.RemoveFeatureValue((int)StatisticsValueIndex.NumberOfNeighbours, m_distanceIds);
                            helper.RemoveFeatureValue((int)StatisticsValueIndex.MinimalDistance, m_distanceIds);
                            helper.RemoveFeatureValue((int)StatisticsValueIndex.MaximalDistance, m_distanceIds);
                            helper.RemoveFeatureValue((int)StatisticsValueIndex.MeanDistance, m_distanceIds);
                            helper.RemoveFeatureValue((int)StatisticsValueIndex.Sum, m_distanceIds);
                            helper.RemoveFeatureValue((int)StatisticsValueIndex.Variance, m_distanceIds);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Loads the reference and subject objects for one frame and hands both lists to the
        /// calculator. When loadSubjects is false, the subjects are the reference objects
        /// themselves.
        /// </summary>
        private void LoadObjects(
            DistanceMatrixCalculator calculator,
            ObjectStorage referenceStorage, string[] referenceTags,
            ObjectStorage subjectStorage, string[] subjectTags,
            bool loadSubjects,
            Extent extent, int frame, bool withNames, IProgressMonitor monitor)
        {

            // Two progress units are reserved for this step.
            monitor.BeginTask("Prepare distance calculation", 2);

            var query = extent.ToSelection();
            var outBounds = query.Bounds;
            var inBound = query.Bounds;
            outBounds.T1 = inBound.T2 = frame;

            var factory = Site.GetObjectStoreFactory(referenceStorage.Document, true);

            List<ReferenceObject> references;
            List<DistanceObject> subjects;

            using (var commands = factory.CreateCommands())
            {
                //we load sibling ids only if sibling relationship is selected.
                var requiredRefParts = calculator.ReferenceGeometryLoader.RequiredObjectParts;
                // Names are added only when the export needs them as matrix labels.
                if (withNames)
                {
                    requiredRefParts |= ObjectParts.Name;
                }
                // When the subjects reuse the reference objects, the reference query must also
                // fetch every part the subject loader needs.
                if (!loadSubjects)
                {
                    requiredRefParts |= calculator.SubjectGeometryLoader.RequiredObjectParts;
                }
                query.SetParts(requiredRefParts | ObjectParts.None);
                query.SetScope(referenceStorage.ScopeID);
                query.SetTags(referenceTags);

                // The loaded objects are enumerated below while the commands object is still open.
                var referenceObjects = commands.Store.LoadObjects(query);
                // For Sibling, each reference's parent ids are read, and references without
                // parents are dropped. The index is assigned after filtering, so kept references
                // are numbered 0..n−1 without gaps.
                if (m_settings.Relation == SubjectReferenceRelation.Sibling)
                {
                    // filter out if no parents -> only siblings
                    references = referenceObjects
                        .Select(info => new
                        {
                            Info = info,
                            ParentIds = commands.GetParentIds(info.Id).ToArray()
                        })
                        .Where(tmp => tmp.ParentIds.Length > 0)
                        .Select((item, index) => new ReferenceObject(item.Info, index) { ParentIds = item.ParentIds })
                        .ToList();
                }
                else
                {
                    // Each reference's index is its position in load order.
                    references = referenceObjects.Select((objectInfo, index) => new ReferenceObject(objectInfo, index)).ToList();
                }

            }

            if (loadSubjects)
            {
                var subjectFactory = Site.GetObjectStoreFactory(subjectStorage.Document, true);

                // Subject names are added only when exporting.
                var optionalSubjectParts = withNames ? ObjectParts.Name | calculator.SubjectGeometryLoader.RequiredObjectParts : calculator.SubjectGeometryLoader.RequiredObjectParts;
                query.SetParts(optionalSubjectParts | ObjectParts.None);
                query.SetScope(subjectStorage.ScopeID);
                query.SetTags(subjectTags);

                using (var commands = subjectFactory.CreateCommands())
                {
                    subjects = commands.Store.LoadObjects(query).Select(objectInfo => new DistanceObject(objectInfo)).ToList();
                }

            }
            else
            {
                // The subject list is a new list holding the same ReferenceObject instances. In
                // Sibling mode the subjects are therefore also limited to objects with parents.
                subjects = new List<DistanceObject>(references);
            }
            calculator.Initialize(references, subjects);
        }

        /// <summary>
        /// A subject with at least one entry in the matrix has passed the filter against some
        /// target. Those subjects are collected and their storage objects added to the output. On
        /// cancel, the subjects found so far are still stored.
        /// </summary>
        private void StoreSubjectsWithinDistance(ISparseMatrix<ReferenceObject, DistanceObject, DistanceInRange> colocMatrix, ObjectStorage output, IProgressMonitor monitor)
        {
            var maxSourceIdx = colocMatrix.SubjectCount;

            monitor.BeginTask("Store filtered entities", maxSourceIdx);

            var data = new List<DistanceObject>(); // remaining subjects

            for (var idx = 0; idx < maxSourceIdx; idx++)
            {
                if (monitor.IsCanceled)
                    break;

                if (colocMatrix.HasValuesForSubject(idx))
                    data.Add(colocMatrix.GetSubject(idx));

                monitor.Worked();
            }

            AddToOutput(output, data.Select(x => x.StorageObject));
        }

        /// <summary>
        /// Objects already in the storage are skipped, so an id is added at most once. Each paged
        /// helper buffers objects, and Finish must be called to flush the rest. Updates go through
        /// storage.Update and additions through storage.Add, both under the output extent's first
        /// object tag.
        /// </summary>
        private void AddToOutput(ObjectStorage storage, IEnumerable<StorageObject> objectsToUpdate, ICollection<StorageObject> objectsToAdd = null)
        {
            if (objectsToUpdate != null && objectsToUpdate.Any())
            {
                var pagedOutputUpdates = new ObjectStoragePagedHelper(storage.Update, storage.Extent.ObjectTags.First());

                foreach (var obj in objectsToUpdate)
                {
                    if (storage.Contains(obj.Id))
                        continue;

                    pagedOutputUpdates.Add(obj);
                }

                pagedOutputUpdates.Finish();
            }

            if (objectsToAdd != null && objectsToAdd.Count > 0)
            {
                var pagedOutputStore = new ObjectStoragePagedHelper(storage.Add, storage.Extent.ObjectTags.First());

                foreach (var obj in objectsToAdd)
                {
                    if (storage.Contains(obj.Id))
                        continue;
                    pagedOutputStore.Add(obj);
                }

                pagedOutputStore.Finish();
            }
        }

        /// <summary>
        /// For each subject with matches, the matches are sorted by distance. The nearest one gives
        /// the minimum distance and the neighbour id, and statistics use the nearest countedDist
        /// matches. Returns the ids of subjects that received values.
        /// </summary>
        private IEnumerable<long> StoreFeatureValues(ISparseMatrix<ReferenceObject, DistanceObject, DistanceInRange> colocMatrix, IDocument document, bool useAnalysisStore)
        {

            var factory = Site.GetObjectStoreFactory(document, useAnalysisStore);
            // Without a factory nothing is written and no ids are returned.
            if (factory == null)
                return Enumerable.Empty<long>();

            using (var commands = factory.CreateCommands())
            {
                StoredFeatureHelper distanceHelper = null;
                if (m_distanceFeature != null)
                {
                    // A descriptor is rebuilt from the resolved id and name and registered with
                    // the document on every call, that is once per frame.
                    var newFeat = DistanceFeature.CreateFeature(m_distanceFeature.Id, m_distanceFeature.Name);
                    Site.AddStoredFeature(document, newFeat, true);

                    distanceHelper = new StoredFeatureHelper(commands, newFeat.Id);
                }

                StoredFeatureHelper statHelper = null;
                if (m_statisticsFeature != null)
                {
                    var newFeat = DistanceStatisticsFeature.CreateFeature(m_statisticsFeature.Id, m_statisticsFeature.Name);
                    Site.AddStoredFeature(document, newFeat, true);

                    statHelper = new StoredFeatureHelper(commands, newFeat.Id);
                }

                var result = new List<long>();

                var xCount = colocMatrix.SubjectCount;
                for (var indexOfSub = 0; indexOfSub < xCount; indexOfSub++)
                {
                    // Stays −1 when the subject has no matches, which skips all writes for it.
                    var indexOfRef = -1;
                    var values = colocMatrix.GetSubjectValues(indexOfSub);
                    if (values.Any()) // just account for a-b, not b-a (a/b = subject/target)
                    {
                        // Ascending order, so the first element is the nearest target.
                        var sortedList = values.OrderBy(el => el.Value.Distance).ToList();
                        var minDistance = sortedList.First().Value.Distance.Value;
                        indexOfRef = sortedList.First().Key; //  neighbor Index (0 based)

                        if (indexOfRef != -1)
                        {
                            var subject = colocMatrix.GetSubject(indexOfSub);
                            var reference = colocMatrix.GetReference(indexOfRef);

                            if (m_distanceFeature != null)
                            {
                                distanceHelper.SetFeatureValueDouble((int)DistanceValueIndex.MinimalDistance, subject.Id, minDistance);
                                distanceHelper.SetFeatureValueInt64((int)DistanceValueIndex.NearestNeighbourId, subject.Id, reference.Id);
                            }

                            if (m_statisticsFeature != null)
                            {
                                // For example, with 7 matches, the limit on and NClosestTargets 3,
                                // countedDist is 3. The maximum is then the third smallest
                                // distance, and mean and sum cover those three.
                                var countedDist = SetLimitForTargets ? Math.Min(values.Count(), NClosestTargets) : values.Count();
                                var maxDist = sortedList.ElementAt(countedDist - 1).Value.Distance.Value;
                                var meanDis = sortedList.Take(countedDist).Average(el => el.Value.Distance.Value);

                                var sum = sortedList.Take(countedDist).Sum(el => el.Value.Distance.Value);
                                // Stores the square root of the mean squared deviation over the
                                // counted distances. For distances 1, 2 and 3: the mean is 2, the
                                // squared deviations sum to 2, 2/3 ≈ 0.667, and the root is ≈
                                // 0.816.
                                var variance = Math.Sqrt(sortedList.Take(countedDist).Sum(el => Math.Pow(el.Value.Distance.Value - meanDis, 2)) / countedDist);

                                statHelper.SetFeatureValueInt64((int)StatisticsValueIndex.NumberOfNeighbours, subject.Id, countedDist);
                                statHelper.SetFeatureValueDouble((int)StatisticsValueIndex.MinimalDistance, subject.Id, minDistance);
                                statHelper.SetFeatureValueDouble((int)StatisticsValueIndex.MaximalDistance, subject.Id, maxDist);
                                statHelper.SetFeatureValueDouble((int)StatisticsValueIndex.MeanDistance, subject.Id, meanDis);
                                statHelper.SetFeatureValueDouble((int)StatisticsValueIndex.Sum, subject.Id, sum);
                                statHelper.SetFeatureValueDouble((int)StatisticsValueIndex.Variance, subject.Id, variance);
                            }

                            // Recorded for InternalReset only when at least one value was written.
                            result.Add(subject.Id);
                        }
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Builds a name-labelled matrix that keeps only references and subjects with at least one
        /// match. Rows are references and columns are subjects, both in their original order. For
        /// references 0, 1 and 2 where only 0 and 2 have matches, the rows are 0 and 1.
        /// </summary>
        private ISparseMatrix<string, string, Length> Compact(ISparseMatrix<ReferenceObject, DistanceObject, DistanceInRange> colocMatrix)
        {
            var xCount = colocMatrix.ReferenceCount;
            var yCount = colocMatrix.SubjectCount;

            var referenceNames = Enumerable.Range(0, colocMatrix.ReferenceCount).Where(index => colocMatrix.HasValuesForReference(index))
                .Select(index => colocMatrix.GetReference(index).Name).ToArray();
            var subjectNames = new List<String>();

            // Maps each original subject index to its column in the compact matrix.
            var subjectIndexMapping = new Dictionary<int, int>();

            var rowIndex = 0;
            for (var i = 0; i < yCount; i++)
            {
                if(colocMatrix.HasValuesForSubject(i))
                {
                    subjectNames.Add(colocMatrix.GetSubject(i).Name);
                    subjectIndexMapping[i] = rowIndex;
                    ++rowIndex;
                }
            }

            // Allows many entries per row and per column, since one target can match several
            // sources and one source several targets.
            const SparseMatrixCreationProperties properties = SparseMatrixCreationProperties.ManyReferencesToOneSubject
                                                              | SparseMatrixCreationProperties.OneReferenceToManySubjects;
            var newMatrix = SparseMatrixCreator.CreateMatrix<string, string, Length>(referenceNames, subjectNames, properties);
            
            // Row numbering advances only for references with values, which matches the order of
            // referenceNames above.
            rowIndex = 0;
            for (var x = 0; x < xCount; x++)
            {
                var subjects = colocMatrix.GetReferenceValues(x);

                if (subjects.Any())
                {
                    foreach (var colocData in subjects)
                    {
                        newMatrix.SetValue(rowIndex, subjectIndexMapping[colocData.Key], colocData.Value.Distance);
                    }

                    ++rowIndex;
                }
            }

            return newMatrix;
        }

        /// <summary>
        /// With no object tags on the port, every object type is reported. Otherwise it returns the
        /// distinct object types of the port's tag identifiers, skipping identifiers that resolve
        /// to null.
        /// </summary>
        protected override int[] GetOutputObjectTypes(int index = 0)
        {
            //no ids? return all
            if (InputPorts[index].ObjectTags == null || InputPorts[index].ObjectTags.Length == 0)
            {
                return ObjectTypes.GetAll();
            }

            return StorageFactory.GetObjectTagIdentifiers(InputPorts[index], InputPorts[index].ObjectTags)
                .Where(objTag => objTag != null)
                .SelectMany(objTag => objTag.ObjectTypes)
                .Distinct().ToArray();
        }
    }
}
#pragma warning restore
