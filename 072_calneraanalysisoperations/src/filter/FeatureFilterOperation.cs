/*
 * Filters stored objects by feature values: each object from the single object input is tested
 * against an ordered list of filter parts and handed to a paged helper for the result tag or for
 * the optional negated tag. The operation owns the part array, gives scripting and editors cloned
 * copies, addresses part operands through feature indexes (two per part) and saves the parts as
 * JSON. Configure reads part 0's CompareValue1 as the selected object type. RunCore builds a
 * FeatureFilterRunner and a producer-consumer pipeline: one source loads objects with the data
 * their features need, worker steps evaluate them with helpers from CreateFeatureHelper, and one
 * sink publishes the results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using ProducerConsumer;
using Newtonsoft.Json;

using calnera.analysis.core;
using calnera.analysis.design;
using calnera.analysis.impl;
using calnera.analysis.preferences;
using calnera.objectstore;
using calnera.objectstore.features;
using calnera.ImageAbstraction;
using calnera.units;
using System.Collections.Immutable;
using calnera.analysisoperations.util;
using System.Threading.Tasks;

namespace calnera.analysisoperations.filter
{
    [Operation("calnera.analysis.volume.FeatureFilter",
        Name = "Object Feature Filter", ShortName = "Feature Filter",
        CategoryId = "operation.category.volume",
        HelpId = 1060)]
    public class FeatureFilterOperation : FilterOperationBase, IFeatureValueReferenceOperation, IFeatureOperation, IFeatureFilterOperation
    {
        /// <summary>
        /// Ordered filter parts. The FilterParts getter hands out clones, but the setter,
        /// SetPartCount and SetFilterPart store the instances they are given. Feature indexes 2n
        /// and 2n+1 address Feature1 and Feature2 of part n.
        /// </summary>
        private FeatureFilterPart[] m_filterParts;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="descriptor"></param>
        public FeatureFilterOperation(OperationDescriptor descriptor)
            : base(descriptor)
        {
            CreateInputPort("Objects", StorageType.Object);
            CreateOutputPort("Objects", StorageType.Object);

            // Only these object types are declared as accepted on the input.
            InputPorts[0].SupportedObjectTypes = new int[] { ObjectTypes.Marker, ObjectTypes.Region, ObjectTypes.Track, ObjectTypes.Segment, ObjectTypes.Object };

            // Default layout: part 0 is a Type part comparing the type feature with 0
            // (AllObjectsType, no type restriction), and part 1 is a default SingleFeature part.
            // Initialize relies on this layout: it edits part 0 and either removes or fills part
            // 1.
            m_filterParts = new FeatureFilterPart[]
            {
                new FeatureFilterPart
                {
                    Mode = FeatureFilterMode.Type,
                    Feature1 = new FeatureFilterOperand(FeatureRegistry.Instance.GetFeatureDescriptor("calnera.analysis.features.type"), 0),
                    CompareValue1 = 0
                },
                new FeatureFilterPart()
            };
        }

        #region Properties

        /// <summary>
        /// The number of filter parts
        /// </summary>
        [Scriptable(Name = "FilterCount")]
        public int FilterPartCount
        {
            get
            {
                if (m_filterParts != null)
                {
                    return m_filterParts.Length;
                }
                return 0;
            }
        }

        /// <summary>
        /// Copies of all filter parts
        /// </summary>
        [Scriptable(Name = "Filters")]
        public FeatureFilterPart[] FilterParts
        {
            get { return m_filterParts.Select(part => part.Clone()).ToArray(); }
            set
            {
                // Uses null-propagated lengths, so replacing null with an empty array counts as a
                // change (null versus 0). FilterPartCount is announced only when the length
                // differs, for example when 2 parts are replaced by 3.
                bool countChanged = m_filterParts?.Length != value?.Length;
                m_filterParts = value;
                OnPropertyChanged(nameof(FilterParts));
                if (countChanged)
                {
                    OnPropertyChanged(nameof(FilterPartCount));
                }
            }
        }

        #endregion

        #region Filter parts

        /// <summary>
        /// Resizes the part array, keeping existing part instances at their indexes and filling new
        /// slots with default parts. A count of 0 gives an empty array.
        /// </summary>
        internal void SetPartCount(int count)
        {
            var parts = new FeatureFilterPart[count];
            int oldCount = FilterPartCount;
            if (oldCount > 0)
            {
                Array.Copy(m_filterParts, 0, parts, 0, Math.Min(count, oldCount));
            }
            // Starts at the old count because m_filterParts isn't replaced until the assignment
            // below. Growing from 2 to 4 copies parts 0 and 1 and creates parts 2 and 3. Shrinking
            // from 3 to 1 copies only part 0 and skips the loop.
            for (int i = FilterPartCount; i < count; i++)
            {
                parts[i] = new FeatureFilterPart();
            }
            FilterParts = parts;
        }

        /// <summary>
        /// Add a filter part with the given mode
        /// </summary>
        /// <param name="mode"></param>
        public void AddPart(FeatureFilterMode mode)
        {
            // The new part goes at the old count, which is the last index after SetPartCount.
            // SetPartCount has already raised FilterParts; the notification at the end reports the
            // mode and operand set here.
            int index = FilterPartCount;
            SetPartCount(index + 1);
            m_filterParts[index].Mode = mode;
            // A Tag part gets the tags feature as Feature1 and an InRange comparison.
            if (mode == FeatureFilterMode.Tag)
            {
                m_filterParts[index].Feature1 = new FeatureFilterOperand(FeatureRegistry.Instance.GetFeatureDescriptor("calnera.analysis.features.tags"), 0);
                m_filterParts[index].Comparison = ComparisonMode.InRange;
            }
            OnPropertyChanged(nameof(FilterParts));
        }

        /// <summary>
        /// Remove the filter part at the given index
        /// </summary>
        /// <param name="index"></param>
        public void RemovePart(int index)
        {
            int count = FilterPartCount;
            if (count == 0)
            {
                return;
            }
            // Out-of-range indexes are ignored without an error.
            if (index < 0 || count <= index)
            {
                return;
            }
            var parts = new FeatureFilterPart[count - 1];
            // Example: removing index 1 of 3 parts copies part 0, then copies part 2 into slot 1.
            Array.Copy(m_filterParts, 0, parts, 0, index);
            Array.Copy(m_filterParts, index + 1, parts, index, count - index - 1);
            FilterParts = parts;
        }

        /// <summary>
        /// The object type selected in the first filter part
        /// </summary>
        /// <returns></returns>
        public byte GetSelectedObjectType()
        {
            if (FilterParts == null || FilterParts.Length == 0)
            {
                return 0;
            }
            // Part 0's CompareValue1 truncated to byte. With the default Type part this is 0, the
            // AllObjectsType value.
            return (byte)FilterParts[0].CompareValue1;
        }

        /// <summary>
        /// Returns a copy, so edits to it take effect only through SetFilterPart.
        /// </summary>
        public FeatureFilterPart GetFilterPart(int index)
        {
            return m_filterParts[index].Clone();
        }

        /// <summary>
        /// Stores the given instance itself, so later changes the caller makes to it also change
        /// this operation.
        /// </summary>
        public void SetFilterPart(int index, FeatureFilterPart part)
        {
            m_filterParts[index] = part;
            OnPropertyChanged(nameof(FilterParts));
        }

        #endregion

        #region Features

        /// <summary>
        /// Yields only operands that have a descriptor, in part order with Feature1 before
        /// Feature2, so empty slots never reach the feature queries below.
        /// </summary>
        private IEnumerable<FeatureFilterOperand> EnumerateOperands()
        {
            foreach (var part in m_filterParts)
            {
                if (part.Feature1?.Descriptor != null)
                {
                    yield return part.Feature1;
                }
                if (part.Feature2?.Descriptor != null)
                {
                    yield return part.Feature2;
                }
            }
        }

        public IEnumerable<string> GetFeatureIds()
        {
            return EnumerateOperands().Select(f => f.Descriptor.Id).Distinct();
        }

        public IEnumerable<FeatureValueReference> GetFeatureReferences()
        {
            // Duplicates are removed using FeatureValueReference's own equality.
            return EnumerateOperands().Select(f => new FeatureValueReference(f.Descriptor.Id, f.ValueIndex)).Distinct();
        }

        /// <summary>
        /// Maps old feature ids to new ones through featureMapping, keeping each operand's value
        /// index. Ids missing from the map are left unchanged. New operands are written directly
        /// into m_filterParts.
        /// </summary>
        void IFeatureOperation.UpdateFeatures(Dictionary<string, string> featureMapping)
        {
            foreach (var part in m_filterParts)
            {
                if (part.Feature1 != null && part.Feature1.Descriptor != null && featureMapping.TryGetValue(part.Feature1.Descriptor.Id, out string newId1))
                {
                    part.Feature1 = new FeatureFilterOperand(FeatureRegistry.Instance.GetFeatureDescriptor(newId1), part.Feature1.ValueIndex);
                }
                if (part.Feature2 != null && part.Feature2.Descriptor != null && featureMapping.TryGetValue(part.Feature2.Descriptor.Id, out string newId2))
                {
                    part.Feature2 = new FeatureFilterOperand(FeatureRegistry.Instance.GetFeatureDescriptor(newId2), part.Feature2.ValueIndex);
                }
            }
            OnPropertyChanged(nameof(FilterParts));
        }

        /// <summary>
        /// Unlike GetFeatureIds, this keeps duplicates: a feature used by two parts is returned
        /// twice.
        /// </summary>
        public IEnumerable<IFeatureDescriptor<IFeature>> GetFeatures()
        {
            return EnumerateOperands().Select(f => f.Descriptor);
        }

        public int GetFeatureCount()
        {
            // Counts two slots per part, whether or not operands are set; for example, 3 parts
            // give 6.
            return FilterPartCount * 2;
        }

        public void GetFeature(int featureIndex, ref IFeatureDescriptor<IFeature> featureDescriptor, ref int valueIndex)
        {
            // Example: featureIndex 5 gives part 2 and, because it is odd, that part's Feature2.
            int partIndex = featureIndex / 2;
            var operand = featureIndex % 2 == 0 ? m_filterParts[partIndex].Feature1 : m_filterParts[partIndex].Feature2;
            if (operand != null)
            {
                featureDescriptor = operand.Descriptor;
                valueIndex = operand.ValueIndex;
                return;
            }
            // An empty slot reports a null descriptor and value index -1.
            featureDescriptor = null;
            valueIndex = -1;
        }

        /// <summary>
        /// Checks only Feature1 of the part, so both indexes of a part give the same answer. Tag
        /// parts keep their tag text in CompareString.
        /// </summary>
        public string GetFeatureTagValue(int featureIndex)
        {
            int partIndex = featureIndex / 2;
            // A part without Feature1 or its descriptor gives null.
            if (m_filterParts[partIndex].Feature1?.Descriptor?.Id == "calnera.analysis.features.tags")
            {
                return m_filterParts[partIndex].CompareString;
            }
            return null;
        }

        /// <summary>
        /// Uses the same index mapping as GetFeature, and raises no FilterParts notification.
        /// </summary>
        public void SetFeature(int featureIndex, IFeatureDescriptor<IFeature> featureDescriptor, int valueIndex)
        {
            int partIndex = featureIndex / 2;
            if (featureIndex % 2 == 0)
            {
                m_filterParts[partIndex].Feature1 = new FeatureFilterOperand(featureDescriptor, valueIndex);
                return;
            }
            m_filterParts[partIndex].Feature2 = new FeatureFilterOperand(featureDescriptor, valueIndex);
        }

        public void SetFeatureValue(int featureIndex, UnitValue unitValue)
        {
            ArgumentNullException.ThrowIfNull(unitValue);
            int partIndex = featureIndex / 2;
            // Compares references: the value must carry the same MeasureInfo instance as the part.
            // That is Feature1's measure for SingleFeature parts and Unitless for all other modes.
            if ((object)m_filterParts[partIndex].MeasureInfo != (object)unitValue.MeasureInfo)
            {
                throw new ArgumentException("Invalid unit value.");
            }
            // Only CompareValue1 is written, for both indexes of a part.
            m_filterParts[partIndex].CompareValue1 = unitValue.NumericBaseValue;
        }

        /// <summary>
        /// Initialize the filter from a feature and a value
        /// </summary>
        /// <param name="feature"></param>
        /// <param name="valueIndex"></param>
        /// <param name="value"></param>
        public void Initialize(IFeatureDescriptor<IFeature> feature, int valueIndex, object value)
        {
            // Tag branch: drops default part 1 and appends one Tag part per comma-separated entry.
            // An empty value still yields one Tag part with empty text, which Configure rejects
            // with "No tag specified.".
            if (feature.Id == "calnera.analysis.features.tags")
            {
                RemovePart(1);
                foreach (string tag in ParseStringValue(value))
                {
                    AddPart(FeatureFilterMode.Tag);
                    m_filterParts[m_filterParts.Length - 1].CompareString = tag;
                }
            }
            else if (feature.Id == "calnera.analysis.features.type")
            {
                // The type in part 0 changes only when the value is an ObjectTypeFeature; part 1
                // is removed either way.
                var typeFeature = value as ObjectTypeFeature;
                if (typeFeature != null)
                {
                    m_filterParts[0].CompareValue1 = typeFeature.TypeValue;
                }
                RemovePart(1);
            }
            else
            {
                // A non-numeric value type can't be filtered, so only the type part is kept.
                if (!ValueDataTypeUtil.IsNumeric(feature.GetValueType(valueIndex)))
                {
                    RemovePart(1);
                    return;
                }
                // Index 2 is Feature1 of part 1. The value then goes into that part's
                // CompareValue1 with the feature's measure, or Unitless if the feature has none. A
                // value that isn't a usable number leaves CompareValue1 unchanged.
                SetFeature(2, feature, valueIndex);
                double? numericValue = ParseNumericValue(value);
                if (numericValue.HasValue)
                {
                    MeasureInfo measure = feature.GetValueMeasure(valueIndex) ?? KnownMeasureInfos.Unitless;
                    SetFeatureValue(2, new UnitValue(numericValue.Value, measure));
                }
            }
            NotifyPropertiesChanged();
        }

        /// <summary>
        /// Splits on commas without trimming and keeps empty entries, so "a,,b" gives three entries
        /// with an empty middle one. Null, non-string or whitespace-only input gives one empty
        /// string.
        /// </summary>
        protected static string[] ParseStringValue(object value)
        {
            string text = value as string;
            if (string.IsNullOrWhiteSpace(text))
            {
                return new string[] { string.Empty };
            }
            return text.Split(',', StringSplitOptions.None);
        }

        /// <summary>
        /// Accepts only double, int and long. Infinite or NaN doubles, and every other type
        /// including float and string, give null.
        /// </summary>
        protected static double? ParseNumericValue(object value)
        {
            if (value is double d)
            {
                if (double.IsInfinity(d) || double.IsNaN(d))
                {
                    return null;
                }
                return d;
            }
            if (value is int i)
            {
                return i;
            }
            if (value is long l)
            {
                return l;
            }
            return null;
        }

        public override bool SupportsObjectNamePattern()
        {
            return false;
        }

        #endregion

        #region Save settings

        /// <summary>
        /// load settings from JSON
        /// </summary>
        /// <param name="json"></param>
        /// <param name="errorHandler"></param>
        public override void LoadJsonSettings(string json, ISettingsErrorHandler errorHandler)
        {
            // Both an empty string and unreadable JSON report through errorHandler and leave the
            // current parts as they are.
            if (string.IsNullOrEmpty(json))
            {
                errorHandler.Error("No settings found, using default.");
                return;
            }

            FeatureFilterSettings settings = null;
            try
            {
                settings = JsonConvert.DeserializeObject<FeatureFilterSettings>(json);
            }
            catch (Exception)
            {
                errorHandler.Error("Failed to load settings, using default.");
                return;
            }

            // Resizing keeps existing parts at the first indexes, and their fields are then
            // overwritten from the settings. An operand is replaced only when the saved operand is
            // present.
            SetPartCount(settings.FilterParts.Length);
            for (int i = 0; i < FilterPartCount; i++)
            {
                var partSettings = settings.FilterParts[i];
                m_filterParts[i].Mode = partSettings.Mode;
                if (partSettings.Feature1 != null)
                {
                    // Feature ids are looked up in the registry at load time and combined with the
                    // saved value index.
                    var descriptor = FeatureRegistry.Instance.GetFeatureDescriptor(partSettings.Feature1.FeatureId);
                    m_filterParts[i].Feature1 = new FeatureFilterOperand(descriptor, partSettings.Feature1.ValueIndex);
                }
                if (partSettings.Feature2 != null)
                {
                    var descriptor = FeatureRegistry.Instance.GetFeatureDescriptor(partSettings.Feature2.FeatureId);
                    m_filterParts[i].Feature2 = new FeatureFilterOperand(descriptor, partSettings.Feature2.ValueIndex);
                }
                m_filterParts[i].Comparison = partSettings.Comparison;
                m_filterParts[i].CompareValue1 = partSettings.CompareValue1;
                m_filterParts[i].CompareValue2 = partSettings.CompareValue2;
                m_filterParts[i].CompareString = partSettings.CompareString;
            }
        }

        /// <summary>
        /// Serialize settings
        /// </summary>
        /// <param name="element"></param>
        /// <param name="context"></param>
        public override void SaveSettings(XmlElement element, SerializationContext context)
        {
            // Writes the shape LoadJsonSettings reads: for each part the mode, each operand as id
            // plus value index, the comparison, both values and the string. An operand without a
            // descriptor is saved with a null id.
            FeatureFilterSettings settings = new FeatureFilterSettings();
            settings.FilterParts = new FeatureFilterSettingsPart[FilterPartCount];
            for (int i = 0; i < FilterPartCount; i++)
            {
                var part = m_filterParts[i];
                var partSettings = new FeatureFilterSettingsPart();
                partSettings.Mode = part.Mode;
                if (part.Feature1 != null)
                {
                    partSettings.Feature1 = new FeatureValueReference(part.Feature1.Descriptor?.Id, part.Feature1.ValueIndex);
                }
                if (part.Feature2 != null)
                {
                    partSettings.Feature2 = new FeatureValueReference(part.Feature2.Descriptor?.Id, part.Feature2.ValueIndex);
                }
                partSettings.Comparison = part.Comparison;
                partSettings.CompareValue1 = part.CompareValue1;
                partSettings.CompareValue2 = part.CompareValue2;
                partSettings.CompareString = part.CompareString;
                settings.FilterParts[i] = partSettings;
            }

            element.InnerText = JsonConvert.SerializeObject(settings);
        }

        #endregion

        #region Configure

        /// <summary>
        /// Check if the operand can be used for the given filter mode
        /// </summary>
        /// <param name="operand"></param>
        /// <param name="mode"></param>
        /// <returns></returns>
        public bool IsValidFeature(FeatureFilterOperand operand, FeatureFilterMode mode)
        {
            // Checks in order: an operand is present, it has a descriptor, and its value index is
            // within ValueCount (ValueCount 3 allows 0 to 2). The mode then decides what else is
            // required.
            if (operand == null)
            {
                return false;
            }
            if (operand.Descriptor is null || operand.ValueIndex < 0 || operand.ValueIndex >= operand.Descriptor.ValueCount)
            {
                return false;
            }
            // Tag and Type modes each require one specific feature id. Every other mode, for
            // example Ratio, requires a numeric value type.
            if (mode == FeatureFilterMode.Tag)
            {
                return operand.Descriptor.Id == "calnera.analysis.features.tags";
            }
            if (mode == FeatureFilterMode.Type)
            {
                return operand.Descriptor.Id == "calnera.analysis.features.type";
            }
            return ValueDataTypeUtil.IsNumeric(operand.Descriptor.GetValueType(operand.ValueIndex));
        }

        /// <summary>
        /// configure the operation, check if operation is valid
        /// </summary>
        /// <returns></returns>
        public override OperationResult Configure()
        {
            OperationResult baseResult = base.Configure();

            // Errors from the base class take precedence over the part checks.
            if (baseResult.IsError)
            {
                return baseResult;
            }

            // An empty part list is rejected here, before part 0 is read as the type selection
            // below.
            if (FilterPartCount == 0)
            {
                return OperationResult.Error("No features specified.");
            }

            int[] inputTypes = GetPrimaryInputPort().GetInputObjectTypes();

            foreach (var part in m_filterParts)
            {
                if (part.Feature1 == null)
                {
                    return OperationResult.Error("No feature specified.");
                }
                // Feature1's id must still resolve in the registry.
                if (FeatureRegistry.Instance.GetFeatureDescriptor(part.Feature1?.Descriptor?.Id) is null)
                {
                    return OperationResult.Error("Feature missing.");
                }

                // Read from part 0 whatever its mode. AllObjectsType (0) expands to every type,
                // and any other value to that single type; for example, 3 gives [3].
                int[] selectedTypes = m_filterParts[0].CompareValue1 == FeatureFilterPart.AllObjectsType
                    ? ObjectTypes.GetAll()
                    : new int[] { (int)m_filterParts[0].CompareValue1 };

                // At least one selected type must also be among the input's object types.
                if (inputTypes.Intersect(selectedTypes).Count() == 0)
                {
                    return OperationResult.Error("Selected object type isn't compatible with input selection");
                }
                // Feature1 must support at least one selected type and, checked separately, at
                // least one input type.
                if (!selectedTypes.Any(type => part.Feature1.Descriptor.IsObjectSupported((byte)type)))
                {
                    return OperationResult.Error("Selected feature isn't supported by the selected object type");
                }
                if (!inputTypes.Any(type => part.Feature1.Descriptor.IsObjectSupported((byte)type)))
                {
                    return OperationResult.Error("Selected feature isn't supported by the input selection");
                }
                if (!IsValidFeature(part.Feature1, part.Mode))
                {
                    return OperationResult.Error("Feature cannot be filtered.");
                }
                if (part.Mode == FeatureFilterMode.Tag && string.IsNullOrEmpty(part.CompareString))
                {
                    return OperationResult.Error("No tag specified.");
                }
                // Ratio parts also need a valid, resolvable Feature2 that supports a selected
                // type. The denominator is not checked against the input types.
                if (part.Mode == FeatureFilterMode.Ratio)
                {
                    if (part.Feature2 == null)
                    {
                        return OperationResult.Error("No denominator specified.");
                    }
                    if (FeatureRegistry.Instance.GetFeatureDescriptor(part.Feature2?.Descriptor?.Id) is null)
                    {
                        return OperationResult.Error("Denominator feature missing.");
                    }
                    if (!IsValidFeature(part.Feature2, part.Mode))
                    {
                        return OperationResult.Error("Feature cannot be filtered.");
                    }
                    if (!selectedTypes.Any(type => part.Feature2.Descriptor.IsObjectSupported((byte)type)))
                    {
                        return OperationResult.Error("Selected feature isn't supported by the selected object type");
                    }
                }
                // Range comparisons need strictly ascending bounds: 0 and 1 pass, but 5 and 5
                // fail.
                if (part.Comparison == ComparisonMode.InRange || part.Comparison == ComparisonMode.NotInRange)
                {
                    if (part.CompareValue1 >= part.CompareValue2)
                    {
                        return OperationResult.Error("Minimum value has to be smaller than maximum value.");
                    }
                }
            }

            return baseResult;
        }

        #endregion

        #region overriden functions

        /// <summary>
        /// filters the input objects into the valid and invalid output
        /// </summary>
        /// <param name="monitor">the progress monitor</param>
        /// <returns>the operation result</returns>
        protected override OperationResult RunCore(IProgressMonitor monitor)
        {
            var inputStorage = GetInputStorage<ObjectStorage>(0);
            var outputStorage = GetOutputStorage<ObjectStorage>(0);

            // Checked before the try, so EndObjectUpdate in the finally only runs after
            // BeginObjectUpdate and only with an existing output storage.
            if (inputStorage == null || outputStorage == null)
            {
                return OperationResult.Error("Invalid storage configuration");
            }

            // The thread preference is capped at the processor count minus 3 and never goes below
            // 1. With 8 processors and a preference of 16 this gives 5; with 2 processors it gives
            // 1.
            var maxThreads = Math.Max(1, Math.Min(AnalysisPreferences.Get().MaximumThreadsForFiltering, Environment.ProcessorCount - 3));

            try
            {
                // Total work equals the input count, which PublishObject reports in steps of
                // m_workedCount.
                monitor.BeginTask("Filtering", inputStorage.Count);

                calnera.analysis.AnalysisCore.Site.BeginObjectUpdate(outputStorage.Document, true);

                // m_resultTag and m_notResultTag come from the base class; either may be null,
                // which disables that output side.
                var runner = new FeatureFilterRunner(this, m_resultTag, m_notResultTag, monitor);

                // Source: LoadObjects with a count of 1. Step: maxThreads workers running
                // FilterObject on helpers from CreateFeatureHelper, each disposed through
                // f.Dispose(). Sink: PublishObject with a count of 1. The value maxThreads * 3 is
                // passed to the source and to the step.
                var rough = ProducerConsumerFactory
                    .UseChannel<StorageObject, (StorageObject, bool)>()
                    .WithSource((writer, state) => runner.LoadObjects(writer, state), 1, maxThreads * 3)
                    .WithStep(() => runner.CreateFeatureHelper(),
                        (input, filter) => FeatureFilterRunner.FilterObject(input, filter),
                        f => f.Dispose(), maxThreads, maxThreads * 3)
                    .WithSink((input, state) => runner.PublishObject(input, state), 1);

                // Blocks until the pipeline finishes; the monitor's token is passed for
                // cancellation.
                rough.RunAsync(monitor.Token).Wait();

                // The paged helpers are finished only after every object has passed the sink, and
                // before EndObjectUpdate in the finally.
                runner.ValidPagedHelper?.Finish();
                runner.InvalidPagedHelper?.Finish();
            }
            catch (Exception ex)
            {
                // A failure while the monitor is canceled is reported as Canceled, not as an
                // error.
                return monitor.IsCanceled ? OperationResult.Canceled() : OperationResult.Error("Object feature filter operation failed.", ex);
            }
            finally
            {
                calnera.analysis.AnalysisCore.Site.EndObjectUpdate(outputStorage.Document, true);
            }

            return !monitor.IsCanceled ? OperationResult.Ok() : OperationResult.Canceled();
        }

        #endregion
    }

    /// <summary>
    /// One filter condition: a mode, up to two feature operands, a comparison with two bound
    /// values, and the tag text used by Tag parts.
    /// </summary>
    public class FeatureFilterPart
    {
        /// <summary>
        /// Type value meaning no type restriction. Configure expands it to all types, and the
        /// runner leaves such Type parts out of filtering.
        /// </summary>
        public const int AllObjectsType = 0;
        public FeatureFilterMode Mode;
        public FeatureFilterOperand Feature1;
        public FeatureFilterOperand Feature2;
        public ComparisonMode Comparison;
        public double CompareValue1;
        public double CompareValue2;
        public string CompareString;

        /// <summary>
        /// The defaults compare Feature1 with 0 using GreatherThan. The bounds 0 and 1 are already
        /// ascending, as range comparisons require.
        /// </summary>
        public FeatureFilterPart()
        {
            Mode = FeatureFilterMode.SingleFeature;
            Comparison = ComparisonMode.GreatherThan;
            CompareValue1 = 0;
            CompareValue2 = 1;
            CompareString = string.Empty;
        }

        /// <summary>
        /// New operand objects are created, but they hold the same descriptor and value index; the
        /// descriptors themselves are shared.
        /// </summary>
        public FeatureFilterPart Clone()
        {
            return new FeatureFilterPart
            {
                Mode = Mode,
                Feature1 = (Feature1 == null) ? null : new FeatureFilterOperand(Feature1.Descriptor, Feature1.ValueIndex),
                Feature2 = (Feature2 == null) ? null : new FeatureFilterOperand(Feature2.Descriptor, Feature2.ValueIndex),
                Comparison = Comparison,
                CompareValue1 = CompareValue1,
                CompareValue2 = CompareValue2,
                CompareString = CompareString
            };
        }

        /// <summary>
        /// Used as scripting names; "No Feature" stands in for a missing operand.
        /// </summary>
        public string FeatureName1 => Feature1?.ToScriptingName() ?? "No Feature";
        public string FeatureName2 => Feature2?.ToScriptingName() ?? "No Feature";

        /// <summary>
        /// Compare values wrapped in the part's MeasureInfo; SetFeatureValue requires a value with
        /// that same measure.
        /// </summary>
        public UnitValue UnitValue1 => new UnitValue(CompareValue1, MeasureInfo);
        public UnitValue UnitValue2 => new UnitValue(CompareValue2, MeasureInfo);

        public MeasureInfo MeasureInfo
        {
            get
            {
                // Only SingleFeature parts use Feature1's measure; every other mode is unitless.
                if ((Mode != FeatureFilterMode.SingleFeature) || (Feature1 == null))
                    return KnownMeasureInfos.Unitless;

                return Feature1.MeasureInfo;
            }
        }

        public FeatureFilterPart PrepareForFiltering()
        {
            // Non-tag parts are returned as the same instance, so every helper created from this
            // part refers to it.
            if (Mode != FeatureFilterMode.Tag)
                return this;

            // modify copy to keep original part's search string untouched
            return new FeatureFilterPart
            {
                Mode = Mode,
                Feature1 = (Feature1 == null) ? null : new FeatureFilterOperand(Feature1.Descriptor, Feature1.ValueIndex),
                Feature2 = (Feature2 == null) ? null : new FeatureFilterOperand(Feature2.Descriptor, Feature2.ValueIndex),
                Comparison = Comparison,
                CompareValue1 = CompareValue1,
                CompareValue2 = CompareValue2,
                CompareString = ObjectStoreRegexHelper.TransformToRegexPattern(CompareString),
            };
        }
    }

    internal partial class FeatureFilterRunner
    {
        private readonly FeatureFilterOperation m_operation;
        private readonly ObjectStorage m_inputStorage;
        private readonly ObjectStorage m_outputStorage;

        /// <summary>
        /// Union of the object parts needed by all features in use; LoadObjects adds Children and
        /// Tags to it.
        /// </summary>
        private readonly ObjectParts m_requiredParts;
        /// <summary>
        /// The same immutable array is put into every helper from CreateFeatureHelper.
        /// </summary>
        private readonly ImmutableArray<FeatureComparator> m_comparators;

        private readonly IProgressMonitor m_monitor;
        /// <summary>
        /// Given to the paged helpers, while progress on m_monitor is advanced only by
        /// PublishObject.
        /// </summary>
        private readonly IProgressMonitor m_nullProgressMonitor;

        private readonly int m_workedCount;
        /// <summary>
        /// Objects published since the last progress report. It is updated without locking; RunCore
        /// creates the sink with a count of 1.
        /// </summary>
        private int m_count;
        public ObjectStoragePagedHelper ValidPagedHelper { get; }
        public ObjectStoragePagedHelper InvalidPagedHelper { get; }

        public FeatureFilterRunner(FeatureFilterOperation operation, ObjectTagIdentifier resultTag, ObjectTagIdentifier notResultTag, IProgressMonitor monitor)
        {
            m_operation = operation;
            m_inputStorage = operation.GetInputStorage<ObjectStorage>(0);
            m_outputStorage = operation.GetOutputStorage<ObjectStorage>(0);
            m_monitor = monitor;
            m_nullProgressMonitor = new NullProgressMonitor(monitor);

            // One comparator per part that CreateFeatureHelper keeps, in the same order.
            m_comparators = operation.FilterParts
                .Where(part => part.Mode != FeatureFilterMode.Type || (int)part.CompareValue1 != FeatureFilterPart.AllObjectsType)
                .Select(part => FeatureComparator.GetComparator(part.CompareValue1, part.CompareValue2, part.Comparison))
                .ToImmutableArray();
            // Descriptors are OR-ed together, starting from ObjectParts.None; null descriptors are
            // skipped.
            m_requiredParts = operation.GetFeatures().Where(descriptor => descriptor != null)
                .Aggregate(ObjectParts.None, (parts, descriptor) => parts | descriptor.GetRequiredParts());
            // Example: 250 input objects report progress every 2 published objects; 50 objects
            // give 0, raised to 1.
            m_workedCount = Math.Max(1, m_inputStorage.Count / 100);

            // Passing objects get the result tag, the others the optional "not" tag.
            ValidPagedHelper = resultTag == null ? null : new ObjectStoragePagedHelper(m_outputStorage.Update, resultTag) { Monitor = m_nullProgressMonitor };
            InvalidPagedHelper = notResultTag == null ? null : new ObjectStoragePagedHelper(m_outputStorage.Update, notResultTag) { Monitor = m_nullProgressMonitor };
        }

        /// <summary>
        /// Pipeline source: loads every object matching the primary input's tags and scope with the
        /// needed parts, adds geometry where required, and writes each object to the channel.
        /// </summary>
        public async Task LoadObjects(System.Threading.Channels.ChannelWriter<StorageObject> writer, ProducerConsumerState state)
        {
            //prepare input objects
            Selection inputObjects = new Selection();
            inputObjects.SetParts(m_requiredParts | ObjectParts.Children | ObjectParts.Tags);
            inputObjects.SetTags(m_operation.GetPrimaryInputPort().GetObjectTags());
            inputObjects.SetScope(m_inputStorage.ScopeID);

            // Geometry is fetched per object through the command set only when some feature
            // requires the Geometry part.
            var loadGeometry = inputObjects.Parts.HasFlag(ObjectParts.Geometry);

            using (var cmds = m_inputStorage.Factory.CreateCommands())
            {
                var objects = ObjectStoreHelper.LoadObjects(cmds.Store, inputObjects);

                foreach (var item in objects)
                {
                    // Cancellation is checked before and after the geometry fetch, so a canceled
                    // run stops without writing further objects.
                    if (state.CancellationToken.IsCancellationRequested)
                        return;

                    // convert to Storage Object
                    StorageObject obj = item.ToStorageObject();

                    // check for required parts and load required data
                    if (loadGeometry)
                    {
                        // load geometry
                        switch (obj.NumericTypeId)
                        {
                            // Only Object and Segment objects that arrived without geometries are
                            // completed here; other types pass as loaded.
                            case ObjectTypes.Object:
                            case ObjectTypes.Segment:
                                if (obj.Geometries == null)
                                {
                                    var geos = cmds.GetGeometry(obj.Id);

                                    if (geos != null)
                                        obj.Geometries = geos.ToList();
                                }
                                break;
                        }
                    }

                    if (state.CancellationToken.IsCancellationRequested)
                        return;

                    // The write can wait for room in the channel, and the state's cancellation
                    // token ends that wait.
                    await writer.WriteAsync(obj, state.CancellationToken);
                }
            }
        }

        /// <summary>
        /// Passed to WithStep as the helper factory. Each call builds a new feature context for the
        /// used features and its own part array, with AllObjectsType Type parts left out and tag
        /// text turned into regex patterns.
        /// </summary>
        public FeatureFilterActionHelper CreateFeatureHelper()
        {
            var fctx = calnera.objectstore.features.FeatureContextFactory.ForDocument(m_inputStorage.Document, true, m_operation.GetFeatures());

            // This must keep the same Where predicate as m_comparators, so that index i of
            // FilterParts matches comparator i.
            var filter = m_operation.FilterParts
                .Where(part => part.Mode != FeatureFilterMode.Type || (int)part.CompareValue1 != FeatureFilterPart.AllObjectsType)
                .Select(part => part.PrepareForFiltering())
                .ToImmutableArray();

            return new FeatureFilterActionHelper
            {
                FilterParts = filter,
                CancelToken = m_monitor.Token,
                Comparators = m_comparators,
                FeatureContext = fctx
            };
        }

        /// <summary>
        /// Called by the worker steps. Geometry is needed only for evaluation and is dropped here,
        /// so it isn't carried on to the sink.
        /// </summary>
        public static (StorageObject, bool) FilterObject(StorageObject input, FeatureFilterActionHelper filter)
        {
            var isValid = filter.IsValid(input);

            input.Geometries = null; // remove geometries

            return (input, isValid);
        }

        /// <summary>
        /// Pipeline sink: objects that pass go to the result-tag helper and the rest to the
        /// not-result helper. When the matching helper is null, the object is not added anywhere.
        /// </summary>
        public void PublishObject((StorageObject, bool) item, ProducerConsumerState state)
        {
            if (item.Item2)
                ValidPagedHelper?.Add(item.Item1);
            else
                InvalidPagedHelper?.Add(item.Item1);

            m_count++;

            // Progress is reported in blocks of m_workedCount, after which the counter starts
            // again from 0.
            if (m_count >= m_workedCount)
            {
                m_count = 0;
                m_monitor.Worked(m_workedCount);
            }
        }
    }
}
