/*
 * Runs a 2D filter, chosen from one filter category, over every plane and frame of the selected
 * input channels and writes the result into voxel output storage. Configure validates the
 * channels, the filter parameters and deprecation. Run checks extents and storage, then the
 * private Run points the filter at one input region and one output region for each plane. The
 * selected FilterAdapter's property array holds the live parameter values: SaveSettings serializes
 * them to JSON, LoadJsonSettings restores them by index, and scripting reads and writes them
 * through GetProperties.
 */
using calnera.analysis;
using calnera.analysis.core;
using calnera.analysis.design;
using calnera.ImageAbstraction;
using calnera.analysis.runner;
using calnera.browser.filter;
using calnera.browser;

using imagecore.interop;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;

namespace analysisoperations.filter2d
{
    /// <summary>
    /// Persisted form of a FilterOperation: SaveSettings writes one instance as JSON and
    /// LoadJsonSettings reads it back, so these member names are the JSON keys and renaming them
    /// stops older saved text from loading.
    /// </summary>
    [Obfuscation(Feature = "renaming", Exclude = true)]
    class FilterSettings
    {
        public string FilterId
        {
            get;
            set;
        }

        /// <summary>
        /// Parameter values as invariant strings, kept in the order of the adapter's property
        /// array; loading matches them back by that position alone.
        /// </summary>
        public string[] Properties
        {
            get;
            set;
        }

        /// <summary>
        /// Written as the enum member name rather than its number.
        /// </summary>
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public VoxelOperationOutputMode OutputMode;
        public string OutputFilePath;
        public bool CreateNewChannels;

        /// <summary>
        /// A null array leaves Properties as it was, which on a fresh instance means null in the
        /// JSON; otherwise each value is converted with ToInvariantString, keeping the array order.
        /// </summary>
        public void SetProperties(Property[] properties)
        {
            if (properties != null)
            {
                Properties = new string[properties.Length];
                for (int i = 0; i < properties.Length; ++i)
                {
                    Properties[i] = properties[i].ToInvariantString();
                }
            }
        }
    }

    /// <summary>
    /// Reports itself as deprecated through IDeprecatedOperation for every category except
    /// Enhancement.
    /// </summary>
    public class FilterOperation : VoxelOperationBase, IDeprecatedOperation
    {
        #region fields

        /// <summary>
        /// The selected filter; Run, Configure, SaveSettings and scripting all work on this
        /// adapter's property array.
        /// </summary>
        private FilterAdapter m_filterAdapter;
        /// <summary>
        /// Built lazily by CompatibleAdapters from the descriptor's filter list, then reused.
        /// </summary>
        private List<FilterAdapter> m_compatibleAdapters;
        private VoxelOperationOutputMode m_outputMode = VoxelOperationOutputMode.NewDocument;
        private string m_outputFilePath;
        private bool m_createNewChannels = false;

        #endregion fields

        #region constructors / destructors

        public FilterOperation(OperationDescriptor descriptor)
            : base(descriptor)
        {
            m_filterAdapter = null;
        }

        #endregion constructors / destructors

        #region properties

        public string FilterID
        {
            get
            {
                if (m_filterAdapter == null)
                    return string.Empty;
                return m_filterAdapter.Id;
            }
        }

        [Scriptable("Method")]
        public string Filter
        {
            get
            {
                if (m_filterAdapter == null)
                    return string.Empty;
                return m_filterAdapter.Name;
            }
            // Selects by display name, not by id: the first compatible adapter whose Name equals
            // value wins. An unknown name throws ArgumentException and leaves the selection
            // unchanged. Setting the current name again does nothing, so the existing parameter
            // values are kept.
            set
            {
                if (m_filterAdapter == null || m_filterAdapter.Name != value)
                {
                    foreach (FilterAdapter adapter in this.CompatibleAdapters)
                    {
                        if (adapter.Name == value)
                        {
                            this.FilterAdapter = adapter;
                            return;
                        }
                    }
                    throw new ArgumentException("Invalid Filter");
                }
            }
        }

        [Scriptable]
        public InputId[] Channels
        {
            get
            {
                return this.GetPrimaryInputPort().Channels;
            }
            set
            {
                // Reconnects the primary input only when the channel set actually differs.
                if (!InputId.AreEqual(Channels, value))
                    this.GetPrimaryInputPort().SetConnection(value, true);
            }
        }

        public FilterAdapter FilterAdapter
        {
            get { return m_filterAdapter; }
            // Moves the FilterSettingsChanged subscription from the old adapter to the new one, so
            // only the selected filter's edits reach HandleFilterSettingsChanged; assigning the
            // same instance returns early and raises nothing.
            set
            {
                if (m_filterAdapter == value)
                    return;
                if (m_filterAdapter != null)
                {
                    m_filterAdapter.FilterSettingsChanged -= HandleFilterSettingsChanged;
                }
                m_filterAdapter = value;
                if (m_filterAdapter != null)
                {
                    m_filterAdapter.FilterSettingsChanged += HandleFilterSettingsChanged;
                }
                OnPropertyChanged("FilterAdapter");
            }
        }

        public override VoxelOperationOutputMode OutputMode
        {
            get { return m_outputMode; }
            set
            {
                if (this.OutputMode != value)
                {
                    m_outputMode = value;
                    OnPropertyChanged("OutputMode");
                }
            }
        }

        public override string OutputFilePath
        {
            get { return m_outputFilePath; }
            set
            {
                if (this.OutputFilePath != value)
                {
                    m_outputFilePath = value;
                    OnPropertyChanged("OutputFilePath");
                }
            }
        }

        public override bool CreateNewChannels
        {
            get { return m_createNewChannels; }
            set
            {
                if (this.CreateNewChannels != value)
                {
                    m_createNewChannels = value;
                    OnPropertyChanged("CreateNewChannels");
                }
            }
        }

        /// <summary>
        /// Created once on first access and then cached. These are new adapters, separate from the
        /// one CreateInstance assigns, so selecting by name or by id switches to one of these
        /// instances, each with its own property values.
        /// </summary>
        public ReadOnlyCollection<FilterAdapter> CompatibleAdapters
        {
            get
            {
                if (m_compatibleAdapters == null)
                {
                    FilterOperationDescriptor descriptor = this.Descriptor as FilterOperationDescriptor;
                    if (descriptor != null)
                    {
                        m_compatibleAdapters = descriptor.CreateAdapterList();
                    }
                }
                return m_compatibleAdapters.AsReadOnly();
            }
        }
        #endregion properties

        #region methods
        public virtual bool IsDeprecated
        {
            get
            {
                // Every category except Enhancement counts as deprecated; Configure turns this
                // into a warning.
                if (this.Descriptor.Identifier != "calnera.analysis.filter.Enhancement")
                {
                    return true;
                }
                return false;
            }
        }

        public virtual bool IsUnsupported
        {
            get
            {
                // Only these three pairs of category and filter id are unsupported; they get the
                // stronger removal warning in Configure, while other deprecated filters get the
                // generic warning.
                if (this.Descriptor.Identifier == "calnera.analysis.filter.Edge Detection" && this.FilterID == "calnera.itkbridge.filters.AutomaticCannyFilter")
                {
                    return true;
                }
                if (this.Descriptor.Identifier == "calnera.analysis.filter.Morphology" && this.FilterID == "calnera.itkbridge.filters.GrayscaleFillHoleFilter")
                {
                    return true;
                }
                if (this.Descriptor.Identifier == "calnera.analysis.filter.Other" && this.FilterID == "matlabFilterId")
                {
                    return true;
                }
                return false;
            }
        }
        public override IEnumerable<ChannelIdentifier> GetInputChannelsForOutput()
        {
            return StorageFactory.GetChannelIdentifiers(InputPorts[0], Channels);
        }

        /// <summary>
        /// The checks run in this order and stop at the first error: filter, input extent, channel
        /// selection, compound pixel types, output storage. Only after all of them pass is the
        /// input storage opened for the resolved channels and the plane loop started. A null result
        /// from the loop is reported as an error instead of being returned.
        /// </summary>
        public override OperationResult Run(IProgressMonitor monitor)
        {
            Filter filter = this.FilterAdapter.CreateFilter();
            if (filter == null)
                return OperationResult.Error("No Filter specified");

            InputPort input = InputPorts[0];

            OperationResult inputExtentResult = AnalysisValidation.CheckExtent(input.Extent);
            if (inputExtentResult.IsError)
            {
                return inputExtentResult;
            }

            // no operator support compound pixel types at this momoent
            ChannelIdentifier[] inputChannels = StorageFactory.GetChannelIdentifiers(InputPorts[0], Channels).ToArray();
            if (inputChannels == null || inputChannels.Length == 0)
            {
                return OperationResult.Error("No channels to filter selected.");
            }
            // A single selected channel with a compound pixel type rejects the whole run.
            if (inputChannels.Any(c => c.PixelType.Info().IsCompound))
            {
                return OperationResult.Error("Compound pixel types are not supported.");
            }

            VoxelStorage voxelStorage = GetOutputStorage<VoxelStorage>(0);
            OperationResult outputStorageResult = AnalysisValidation.CheckOutputStorage(voxelStorage);
            if (outputStorageResult.IsError)
            {
                return outputStorageResult;
            }

            VoxelStorage inputStorage = StorageFactory.GetInputVoxelStorage(input, inputChannels, false);
            monitor.BeginTask("analysis filter", inputStorage.Extent.Channels.Length);
            OperationResult result = Run(filter, inputStorage, voxelStorage, monitor);
            monitor.Done();
            if (result == null)
            {
                result = OperationResult.Error("No Result");
            }
            return result;
        }

        public override OperationResult Configure()
        {
            // Base checks run first, and their error wins. The channel checks then mirror Run, and
            // a temporary filter is created only to validate its parameters and is disposed right
            // afterwards.
            OperationResult result = base.Configure();
            if (result.IsError)
            {
                return result;
            }
            ChannelIdentifier[] inputChannels = StorageFactory.GetChannelIdentifiers(InputPorts[0], Channels).ToArray();
            if (inputChannels == null || inputChannels.Length == 0)
            {
                return OperationResult.Error("No channels to filter selected.");
            }
            if (inputChannels.Any(c => c.PixelType.Info().IsCompound))
            {
                return OperationResult.Error("Compound pixel types are not supported.");
            }


            Filter filter = m_filterAdapter == null ? null : m_filterAdapter.CreateFilter(); 
            if (filter == null)
                return OperationResult.Error("No Filter specified");

            StringBuilder sb = new StringBuilder();
            // On failure the result becomes an error carrying the text the filter wrote into sb.
            if (!filter.validateParameters(sb))
                result = OperationResult.Error(sb.ToString());
            (filter as IDisposable)?.Dispose();

            // Deprecation only downgrades an otherwise OK result to a warning; errors are kept.
            // For example, Morphology with GrayscaleFillHoleFilter is both deprecated and
            // unsupported and gets the removal message, while Morphology with any other filter
            // gets DeprecatedWarning.
            if (result.IsOk && IsDeprecated)
            {
                if (IsUnsupported)
                {
                    result = OperationResult.Warning("This operation is deprecated and will be removed in future versions. Please look into the help for alternatives.");
                }
                else
                {
                    result = OperationResult.Warning(Operation.DeprecatedWarning);
                }
            }

            return result;
        }

        /// <summary>
        /// Restores what SaveSettings wrote. Empty input, or JSON that fails to parse, is reported
        /// to errorHandler and the method returns without changing the current configuration.
        /// </summary>
        public override void LoadJsonSettings(string json, ISettingsErrorHandler errorHandler)
        {
            if (string.IsNullOrEmpty(json))
            {
                errorHandler.Error("No settings found, using default.");
                return;
            }

            FilterSettings settings = null;
            try
            {
                settings = JsonConvert.DeserializeObject<FilterSettings>(json);
            }
            catch (Exception)
            {
                errorHandler.Error("Failed to load settings.");
            }
            if (settings == null) return;

            // The output options are applied before the filter is looked up, so they take effect
            // even when the saved filter id no longer exists.
            this.CreateNewChannels = settings.CreateNewChannels;
            this.OutputMode = settings.OutputMode;
            this.OutputFilePath = settings.OutputFilePath;
            // Matches by Id, not by display name. The loop does not stop at a match, so if two
            // adapters shared an id, the last one would stay selected.
            foreach (FilterAdapter adapter in this.CompatibleAdapters)
            {
                if (adapter.Id == settings.FilterId)
                {
                    this.FilterAdapter = adapter;
                    // Values are applied by index into the live property array. Extra saved values
                    // are ignored, and properties without a saved value keep their current value.
                    if (settings.Properties != null && settings.Properties.Length > 0)
                    {
                        Property[] properties = this.m_filterAdapter.CreateProperties();
                        for (int i = 0; i < properties.Length && i < settings.Properties.Length; ++i)
                        {
                            properties[i].FromInvariantString(settings.Properties[i]);
                        }
                    }
                    
                }
            }
            // If no id matched, the previously selected adapter stays. Only when there was none is
            // the first compatible adapter picked, read from the field that the loop's
            // CompatibleAdapters access has already filled.
            if (this.FilterAdapter == null)
            {
                // still null so selected the first filter.
                this.FilterAdapter = m_compatibleAdapters[0];
            }
        }

        /// <summary>
        /// Stores the settings as a JSON string in the element's text. With no filter selected,
        /// FilterId and Properties stay null, and loading such text keeps the current filter or
        /// falls back as LoadJsonSettings describes.
        /// </summary>
        public override void SaveSettings(XmlElement element, SerializationContext context)
        {
            FilterSettings settings = new FilterSettings();
            if (m_filterAdapter != null)
            {
                settings.FilterId = m_filterAdapter.Id;
                settings.SetProperties(m_filterAdapter.CreateProperties());
            }
            settings.CreateNewChannels = this.CreateNewChannels;
            settings.OutputMode = this.OutputMode;
            settings.OutputFilePath = this.OutputFilePath;
            element.InnerText = JsonConvert.SerializeObject(settings);
        }

        /// <summary>
        /// Returns the selected adapter's live array, so scripting writes through it change the
        /// parameters that Run and SaveSettings use.
        /// </summary>
        public Property[] GetProperties()
        {
            return this.FilterAdapter.CreateProperties();
        }



        /// <summary>
        /// Only the sizes must match: input and output cropped bounds may start at different
        /// positions, because the loops below step through both in lockstep, each from its own
        /// first frame and plane.
        /// </summary>
        private OperationResult Run(Filter filter, VoxelStorage inputStorage, VoxelStorage outputStorage, IProgressMonitor monitor)
        {
            var inCropBounds = inputStorage.Extent.CroppedBounds;
            var outCropBounds = outputStorage.Extent.CroppedBounds;
            if (!Bounds4D.EqualSize(inCropBounds, outCropBounds))
            {
                return OperationResult.Error("Input and output region differ in size!");
            }

            ChannelIdentifier[] inputChannels = inputStorage.Extent.Channels;
            // Output channel i is the one paired with input channel i, which lets both regions
            // share the same channel range.
            ChannelIdentifier[] outputChannels = inputChannels.Select(chIn => GetOutputChannelForInput(outputStorage, chIn)).ToArray();
            var result = AnalysisValidation.CheckChannels(inputStorage, inputChannels);
            if (result.IsError)
                return result;

            result = AnalysisValidation.CheckChannels(outputStorage, outputChannels);
            if (result.IsError)
                return result;

            // Get channel info copies from input.
            VoxelStorageUtil.CopySettings(outputStorage, inputStorage);

            StringBuilder sb = new StringBuilder();
            // The range 0 to n-1 covers every selected channel, so each filter call handles all of
            // them; with 3 channels the range is 0 to 2.
            calnera.browser.filter.Range channels = new calnera.browser.filter.Range(0, inputChannels.Length - 1);
            // faking monolayer images in output/result.
            FilterRegion sourceRegion = new FilterRegion(
                new VoxelStorageFilterRegionSource(inputStorage, inputChannels),
                0, 0,
                inCropBounds.Bounds2D,
                channels);
            // The 0, 0 plane and frame given to both regions are overwritten in the loop before
            // the filter runs.
            FilterRegion outputRegion = new FilterRegion(
                new VoxelStorageFilterRegionSource(outputStorage, outputChannels),
                0, 0,
                outCropBounds.Bounds2D,
                channels);

            // One unit of progress per plane and frame: 3 frames of 5 planes give 15 units, each
            // advanced by a SubProgressMonitor of weight 1.
            int tasks = inCropBounds.SizeT * inCropBounds.SizeZ;
            monitor.BeginTask("analysis filter", tasks);

            // will work for a few frames and slices.
            var inFrame = inCropBounds.T1;

            // The output frame and plane drive the loops; inFrame and inPlane advance beside them
            // from the input's first indices, and the equal sizes checked above keep them inside
            // the input bounds.
            for (int outFrame = outCropBounds.T1; outFrame <= outCropBounds.T2; ++outFrame)
            {
                var inPlane = inCropBounds.Z1;

                for (int outPlane = outCropBounds.Z1; outPlane <= outCropBounds.Z2; ++outPlane)
                {
                    sourceRegion.Plane = inPlane;
                    sourceRegion.Frame = inFrame;
                    outputRegion.Plane = outPlane;
                    outputRegion.Frame = outFrame;
                    // The same filter instance is reused, with its source and output set again for
                    // each plane before validation.
                    filter.setSource(sourceRegion);
                    filter.setOutput(outputRegion);

                    sb.Clear();
                    // Validated for each plane, after the regions are set; a failure aborts the
                    // run and leaves the planes already processed written to the output.
                    if (!filter.validateArguments(sb))
                    {
                        return OperationResult.Error(sb.ToString());
                    }

                    var pm = new SubProgressMonitor(monitor, 1.0);
                    filter.run(pm);

                    // On cancellation the method returns at once, without calling Done on the
                    // sub-monitor, and the remaining planes are not processed.
                    if (pm.IsCanceled)
                    {
                        return OperationResult.Canceled();
                    }
                    pm.Done();

                    ++inPlane;
                }
                ++inFrame;
            }

            return OperationResult.Ok();
        }

        #endregion methods

        #region event handlers

        private void HandleFilterSettingsChanged(object sender, EventArgs e)
        {
            // Any filter parameter may have changed, so an empty property name is raised instead
            // of a specific one.
            OnPropertyChanged(string.Empty);
        }
        #endregion event handlers
    }
}
