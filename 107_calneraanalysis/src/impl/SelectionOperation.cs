/*
 * Supplies the starting region of an analysis, holding a settings object with document path, image
 * set, 4D bounds, channels and zoom factor. Configure opens the image set read-only, checks the
 * selection against it and sets extents on three output ports: the processed image, the original
 * image and objects. CreateOutputStorages relies on those extents, and Run fills the zoomed image
 * only when scaling is below 1. Changing the document or image set clears the port outputs and
 * notifies the pipeline; most other setters only raise PropertyChanged. SelectionBounds stores
 * inclusive start and end coordinates per axis.
 */
using calnera.analysis.core;
using calnera.analysis.design;
using calnera.analysis.intern;
using calnera.analysis.utils;
using calnera.ImageAbstraction;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Linq.Expressions;
using System.Xml;

namespace calnera.analysis.impl
{
    [Operation("calnera.analysis.selection",
       Name = "Input ROI",
       Description = "Provides the initial extent for the analysis",
       IsRequired = true,
       IsCategorySingleton = true,
       AllowMultiple = false,
       IsUserOperation = false,
       CategoryId = "operation.category.selection",
       HelpId = 1021)]
    public class SelectionOperation : Operation, IDeprecatedOperation
    {
        /// <summary>
        /// Every property reads and writes this one object; the Settings setter and
        /// LoadJsonSettings replace it wholesale, so a reference taken earlier no longer reflects
        /// this operation.
        /// </summary>
        private SelectionOperationSettings m_settings;

        /// <summary>
        /// Port order is relied on by index elsewhere: 0 is Image, 1 is Original-Image, 2 is
        /// Objects, as Configure, CreateOutputStorages and Run read OutputPorts[0..2].
        /// </summary>
        public SelectionOperation(OperationDescriptor descriptor) : base(descriptor) {
            m_settings = SelectionOperationSettings.CreateDefault();
            CreateOutputPort("Image", StorageType.Voxel);
            CreateOutputPort("Original-Image", StorageType.Voxel);
            CreateOutputPort("Objects", StorageType.Object);
        }

        /// <summary>
        /// Converts the inclusive X2/Y2 to the exclusive Right/Bottom of a Rectangle: X1 = 10, X2 =
        /// 19 gives Left 10, Right 20, Width 10; the setter subtracts 1 again and keeps the Z and T
        /// ranges.
        /// </summary>
        public Rectangle Bounds2D
        {
            get { return Rectangle.FromLTRB(m_settings.Bounds.X1, m_settings.Bounds.Y1, m_settings.Bounds.X2 + 1, m_settings.Bounds.Y2 + 1); }
            set { Bounds = new SelectionBounds() { X1 = value.Left, X2 = value.Right - 1, Y1 = value.Top, Y2 = value.Bottom - 1, Z1 = Bounds.Z1, Z2 = Bounds.Z2, T1 = Bounds.T1, T2 = Bounds.T2 }; }
        }

        [Scriptable]
        public SelectionBounds Bounds
        {
            get { return m_settings.Bounds; }
            // Record struct equality compares all eight coordinates, so the event fires only on a
            // real change; unlike FilePath, a bounds change does not clear outputs.
            set { if (m_settings.Bounds != value) { m_settings.Bounds = value; OnPropertyChanged(nameof(Bounds)); } }
        }

        public SelectionBounds FullBounds { 
            get { return m_settings.FullBounds; }
        }

        [Scriptable("Channels")]
        public string ChannelsAsString
        {
            // Scripting form of Channels, converted by ChannelRangeConverter both ways; the setter
            // goes through Channels so its change check still applies.
            get { return ChannelRangeConverter.ToOneBasedString(m_settings.Channels); }
            set { Channels = ChannelRangeConverter.FromOneBasedString(value); }
        }

        public int[] Channels { 
            get { return m_settings.Channels; }
            // SetChannels reports whether anything changed, and PropertyChanged is raised only
            // then.
            set { if (m_settings.SetChannels(value)) OnPropertyChanged(nameof(Channels)); }
        }

        [Scriptable]
        public InputId[]? OutputChannels
        {
            get
            {
                var port = GetPrimaryOutputPort();
                // Null when the primary port, its extent or its channel list is missing; otherwise
                // each channel identifier is cast to InputId.
                return port?.Extent?.Channels?.Select(ch => (InputId)ch).ToArray();
            }
        }

        public string? FilePath { 
            get { return m_settings.FilePath; }
            set {
                if (m_settings.FilePath != value)
                {
                    m_settings.FilePath = value;
                    // Existing outputs belong to the old document, so they are cleared before the
                    // change event; Pipeline is null-checked because the operation may not be
                    // attached to one.
                    foreach (var port in OutputPorts) port.ClearOutputs(false);
                    OnPropertyChanged(nameof(FilePath));
                    Pipeline?.NotifyOperationOutputsChanged(Adapter);
                }
            }
        }

        /// <summary>
        /// Inclusive time-point range (T1, T2); the setter rebuilds the whole Bounds so the Bounds
        /// setter's equality check and event apply.
        /// </summary>
        public (int, int) Frames { 
            get { return (m_settings.Bounds.T1, m_settings.Bounds.T2); }
            set { Bounds = new SelectionBounds() { X1 = Bounds.X1, X2 = Bounds.X2, Y1 = Bounds.Y1, Y2 = Bounds.Y2, Z1 = Bounds.Z1, Z2 = Bounds.Z2, T1 = value.Item1, T2 = value.Item2 }; }
        }

        /// <summary>
        /// Inclusive plane range (Z1, Z2), rebuilt through Bounds in the same way as Frames.
        /// </summary>
        public (int, int) Planes { 
            get { return (m_settings.Bounds.Z1, m_settings.Bounds.Z2); }
            set { Bounds = new SelectionBounds() { X1 = Bounds.X1, X2 = Bounds.X2, Y1 = Bounds.Y1, Y2 = Bounds.Y2, Z1 = value.Item1, Z2 = value.Item2, T1 = Bounds.T1, T2 = Bounds.T2 }; }
        }

        [Scriptable("ImageSetId")]
        public string? ImageSetId 
        { 
            get { return m_settings.ImageSetId; }
            set {
                if (m_settings.ImageSetId != value)
                {
                    m_settings.ImageSetId = value;
                    // Same sequence as FilePath: outputs tied to the old image set are dropped,
                    // then listeners and the pipeline are told.
                    foreach (var port in OutputPorts) port.ClearOutputs(false);
                    OnPropertyChanged(nameof(ImageSetId));
                    Pipeline?.NotifyOperationOutputsChanged(Adapter);
                }
            }
        }
        
        [Scriptable]
        public SelectionHint SelectionHint { 
            get { return m_settings.SelectionHint; }
            set { if (m_settings.SelectionHint != value) { m_settings.SelectionHint = value; OnPropertyChanged(nameof(SelectionHint)); } }
        }

        /// <summary>
        /// Outputs are cleared and the pipeline is notified only when the document or image set
        /// differs. Other setting changes just raise PropertyChanged.
        /// </summary>
        public SelectionOperationSettings Settings
        {
            get { return m_settings; }
            set {
                if (m_settings != value)
                {
                    // Must be computed before m_settings is replaced, since it compares the old
                    // object's document and image set with the new one's.
                    bool imageSetChanged = m_settings.FilePath != value.FilePath || m_settings.ImageSetId != value.ImageSetId;
                    m_settings = value;
                    if (imageSetChanged) foreach (var port in OutputPorts) port.ClearOutputs(false);
                    OnPropertyChanged(nameof(Settings));
                    if (imageSetChanged) Pipeline?.NotifyOperationOutputsChanged(Adapter);
                }
            }
        }

        [Scriptable]
        public double Scaling { 
            get { return m_settings.Scaling; }
            // Zero or negative input is turned into 1.0 (no zoom), so -0.5 ends up as 1; a
            // non-positive value can reach Configure's check only through Settings or loaded JSON.
            set { if (value <= 0) value = 1.0;  if (value != m_settings.Scaling) { m_settings.Scaling = value; OnPropertyChanged(nameof(Scaling)); } }
        }
        
        [Scriptable]
        public bool ScalingIncludeZ
        {
            get => m_settings.ScalingIncludeZ;
            set { if (value != m_settings.ScalingIncludeZ) { m_settings.ScalingIncludeZ = value; OnPropertyChanged(nameof(ScalingIncludeZ)); } }
        }

        [Scriptable]
        public bool CropToBounds
        {
            get => m_settings.CropInputData;
            set { if (value != m_settings.CropInputData) { m_settings.CropInputData = value; OnPropertyChanged(nameof(CropToBounds)); } }
        }

        public PixelType PixelType { get { return m_settings.PixelType; } }
        public int ChannelCount { get { return m_settings.ChannelCount; } }

        /// <summary>
        /// Maps old channel indices to new ones and returns which old channel identifier now
        /// corresponds to which new one. Channels without an entry in channelMapping are dropped,
        /// and the rest are rewritten and sorted. Example: channels [0, 2] with mapping {0→1, 2→0}
        /// become [0, 1]; the identifier for 0 pairs with the new identifier for 1, and 2 pairs
        /// with 0.
        /// </summary>
        internal IDictionary<InputId, InputId> RemapChannels(IDictionary<int, int> channelMapping)
        {
            var oldChannels = m_settings.Channels ?? Array.Empty<int>();

            var inputChannels = new List<ChannelIdentifier>();
            ChannelIdentifierBuilder builder = new ChannelIdentifierBuilder(GetPrimaryOutputPort(), false);
            foreach (int channel in oldChannels)
            {
                inputChannels.Add(builder.AddSource(string.Empty, default(PixelType), null, channel));
            }
            m_settings.Channels = oldChannels.Where(channelMapping.ContainsKey).Select(channel => channelMapping[channel]).Order().ToArray();

            var outputChannels = new List<ChannelIdentifier>();
            builder = new ChannelIdentifierBuilder(GetPrimaryOutputPort(), false);
            foreach (int channel in m_settings.Channels)
            {
                outputChannels.Add(builder.AddSource(string.Empty, default(PixelType), null, channel));
            }

            var mapping = new Dictionary<InputId, InputId>();
            foreach (var input in inputChannels)
            {
                // Pairing goes by SourceChannelIndex; the first output identifier with the mapped
                // index is taken, and inputs whose target is missing get no entry.
                if (channelMapping.TryGetValue(input.SourceChannelIndex, out var mapped))
                {
                    var output = outputChannels.FirstOrDefault(output => output.SourceChannelIndex == mapped);
                    if (output != null)
                        mapping[input] = output;
                }
            }

            OnPropertyChanged(nameof(Settings));
            Pipeline.NotifyOperationOutputsChanged(Adapter);
            return mapping;
        }

        /// <summary>
        /// Collects every problem instead of stopping at the first, so extents are still built when
        /// the document is missing. The result is the first error, else the first non-error
        /// message, else Ok.
        /// </summary>
        public override OperationResult Configure()
        {
            List<OperationResult> results = new List<OperationResult>();

            if (string.IsNullOrWhiteSpace(m_settings.FilePath))
                results.Add(OperationResult.Error("No document available"));

            if (m_settings.ImageSetId == null)
                results.Add(OperationResult.Error("No image set available"));

            if (m_settings.PixelType == PixelType.Unknown)
                results.Add(OperationResult.Error("Invalid pixel type"));

            var outPort = OutputPorts[0];
            var orgPort = OutputPorts[1];
            var objPort = OutputPorts[2];

            // TryCreateExtent receives the results list so it can add its own messages; the clones
            // give the other two ports independent copies.
            orgPort.Extent = m_settings.TryCreateExtent(results);
            outPort.Extent = orgPort.Extent.Clone();
            objPort.Extent = orgPort.Extent.Clone();

            Bounds4D actualBounds;

            // With a document, the image set is opened only to read its pixel size, channel
            // identifiers and full bounds, which replace the values derived from settings.
            if (FilePath != null)
            {
                var parameters = new VoxelStorageCreateParams();
                parameters.DocumentName = FilePath;
                parameters.SourceScopeID = ImageSetId;
                parameters.Mode = VoxelStorageCreateMode.OpenReadonly;

                VoxelStorage? storage = null;
                try
                {
                    storage = StorageFactory.InternalCreateVoxelStorage(parameters, orgPort.Extent, Adapter.Metric);
                    var pixelSize = storage.Scope.PixelSize;
                    orgPort.Extent.PixelSize = pixelSize;

                    var channelIds = orgPort.Extent.Channels.Select(x => x.SourceChannelIndex).ToArray();
                    orgPort.Extent.Channels = ChannelIdentifierBuilder.FromImageSet(outPort,
                                                                                    storage.Scope,
                                                                                    channelIds,
                                                                                    true);

                    var bounds = storage.Scope.Bounds;
                    orgPort.Extent.CompleteBounds = new Bounds4D(bounds.Bounds2D,
                                                                  bounds.Z, bounds.MaxZ,
                                                                  bounds.T, bounds.MaxT);

                    foreach (var channel in orgPort.Extent.Channels)
                    {
                        // A channel is invalid if AnalysisValidation rejects it or its index is
                        // not below the set's channel count, e.g. index 3 when SizeC is 3; one
                        // error is added and the loop stops.
                        if (!AnalysisValidation.CheckChannel(storage, channel) || bounds.SizeC <= channel.SourceChannelIndex)
                        {
                            results.Add(OperationResult.Error("The selection refers to an invalid channel in the image set."));
                            break;
                        }
                    }
                }
                finally
                {
                    // The finally block runs even if reading the image set throws, so the storage
                    // is closed; outPort's extent is emptied because it is rebuilt from orgPort
                    // further down.
                    storage?.Close(new NullErrorHandler(), true, false, new NullProgressMonitor());
                    outPort.Extent = new Extent();
                }
            }
            else
            {
                // Without a document, identifiers come from the stored channel list and pixel
                // type; a null list gives no channels.
                IEnumerable<int> channels = Channels ?? Enumerable.Empty<int>();
                orgPort.Extent.Channels = ChannelIdentifierBuilder.FromChannels(outPort, channels, PixelType);
                outPort.Extent.Channels = ChannelIdentifierBuilder.FromChannels(outPort, channels, PixelType);
                objPort.Extent.Channels = ChannelIdentifierBuilder.FromChannels(objPort, channels, PixelType);
            }

            // Check validity of bounds
            if (!Bounds4D.Intersects(orgPort.Extent.CompleteBounds, orgPort.Extent.CroppedBounds, out actualBounds) || actualBounds != orgPort.Extent.CroppedBounds)
            {
                // Reached when the selection is not wholly inside the image. Z or T overhang is an
                // error, while x-y overhang alone is only a warning. Example: image X 0..99 with
                // selection X 90..109 intersects as 90..99, so only the warning is added.
                if (actualBounds.SizeX < 0 || actualBounds.SizeY < 0)
                    results.Add(OperationResult.Error("The selection refers to an empty region (x-y extent)."));

                if (actualBounds.SizeZ != orgPort.Extent.CroppedBounds.SizeZ)
                    results.Add(OperationResult.Error("The selection refers to an invalid plane in the image set."));

                if (actualBounds.SizeT != orgPort.Extent.CroppedBounds.SizeT)
                    results.Add(OperationResult.Error("The selection refers to an invalid time point in the image set."));

                if (actualBounds != orgPort.Extent.CroppedBounds)
                    results.Add(OperationResult.Warning("The specified region exceeds the image bounds (x-y extent)."));
            }

            // Check scaling
            if (Scaling <= 0)
                results.Add(OperationResult.Error("The zoom value must be greater than 0%!"));
            // Zoom can only shrink the image, so any factor above 1 is rejected; exactly 1 means
            // no resampling.
            if (Scaling > 1)
                results.Add(OperationResult.Error("The zoom value cannot be greater than 100%!"));

            if (0 < Scaling && Scaling < 1)
            {
                // The zoomed extent has its offset removed, and each channel is renumbered by
                // position with this operation's Name as source, so output channels read 0, 1, 2
                // from the resampled storage.
                outPort.Extent = orgPort.Extent.Zoom(Scaling, !ScalingIncludeZ);
                outPort.Extent.RemoveOffset();
                outPort.Extent.Channels = outPort.Extent.Channels.Select((c, i) => new ChannelIdentifier(c.Id, c.Name, Name, c.PixelType, c.Gradient, i, c.OriginalId, c.ParentId, c.ReplacesParent)).ToArray();
            }
            else
            {
                // Scaling of 1, or an invalid factor already reported above, leaves the output
                // extent equal to the original.
                outPort.Extent = orgPort.Extent.Clone();
            }

            // Checked after zooming, so a 100-pixel-wide region at scaling 0.1 ends up about 10
            // pixels wide and fails; exactly 16 is also rejected.
            if (outPort.Extent.CroppedBounds.SizeX <= 16 || outPort.Extent.CroppedBounds.SizeY <= 16)
                results.Add(OperationResult.Error("The selected analysis region is too small!"));
            
            // Objects use the unscaled original extent, not the zoomed one.
            objPort.Extent = orgPort.Extent.Clone();

            return results.FirstOrDefault(x => x.IsError)
                ?? results.FirstOrDefault()
                ?? OperationResult.Ok();
        }

        // This method is expected to be called after Configure()
        public override void CreateOutputStorages()
        {
            var outPort = OutputPorts[0];
            var orgPort = OutputPorts[1];
            var objPort = OutputPorts[2];

            var orgStorageParams = new VoxelStorageCreateParams()
            {
                DocumentName = m_settings.FilePath,
                SourceScopeID = m_settings.ImageSetId,
                Mode = VoxelStorageCreateMode.OpenReadonly
            };
            // Opens the image set read-only with the extent set by Configure. For a
            // SelectionVoxelStorage, reads outside the cropped bounds are allowed unless
            // CropToBounds is set.
            orgPort.Storage = StorageFactory.InternalCreateVoxelStorage(orgStorageParams, orgPort.Extent, Adapter.Metric);
            if (orgPort.Storage is SelectionVoxelStorage org)
            {
                org.AllowsAccessToExtendedBounds = !CropToBounds;
            }

            // Without zoom the Image port reuses the same read-only parameters and reads the
            // document directly. Below 1 it gets a temporary storage with a unique name based on
            // the original document, which Run fills.
            var outStorageParams = orgStorageParams;
            if (Scaling < 1)
            {
                outStorageParams = new VoxelStorageCreateParams()
                {
                    DocumentName = StorageFactory.CreateUniqueVoxelStorageFilename(Adapter, outPort.Extent, orgPort.Storage.Document),
                    Mode = VoxelStorageCreateMode.Temporary
                };
            }
            outPort.Storage = StorageFactory.InternalCreateVoxelStorage(outStorageParams, outPort.Extent, Adapter.Metric);
            if (outPort.Storage is SelectionVoxelStorage out_)
            {
                out_.AllowsAccessToExtendedBounds = !CropToBounds;
            }

            // Object storage is built on the original storage and unscaled extent, matching
            // objPort's extent from Configure.
            objPort.Storage = StorageFactory.CreateObjectStorage(Adapter, orgPort.Storage as VoxelStorage, objPort.Extent);
        }

        public override void LoadJsonSettings(string json, ISettingsErrorHandler errorHandler)
        {
            // Replaces the settings wholesale and raises no PropertyChanged and clears no outputs;
            // CreateDefault is passed as the factory for default settings.
            m_settings = this.LoadJsonSettings(json, errorHandler, SelectionOperationSettings.CreateDefault);
        }

        /// <summary>
        /// At Scaling 1 the Image storage already reads the document, so nothing needs copying.
        /// Otherwise a second read-only view of the image set is opened as the resampling source.
        /// </summary>
        public override OperationResult Run(IProgressMonitor monitor)
        {
            // Check if there is anything to do
            if (Scaling == 1)
                return OperationResult.Ok();

            var orgExtent = OutputPorts[1].Extent;
            var orgChannels = orgExtent.Channels;
            
            var outExtent = orgExtent.Clone();
            // Widening the cropped bounds to the complete bounds lets the source view be read over
            // the whole image set, as the note below explains.
            outExtent.CroppedBounds = outExtent.CompleteBounds;
            var orgStorage = StorageFactory.InternalCreateVoxelStorage(new VoxelStorageCreateParams
            {
                DocumentName = m_settings.FilePath,
                SourceScopeID = m_settings.ImageSetId,
                Mode = VoxelStorageCreateMode.OpenReadonly
            }, outExtent, Adapter.Metric);

            try
            {
                var outStorage = GetOutputStorage<VoxelStorage>(0);
                var outChannels = outStorage.Extent.Channels;

                AnalysisValidation.CheckOutputStorage(outStorage);

                var outExtent_ = outStorage.Extent;
                var orgBounds = orgExtent.CroppedBounds;
                var outBounds = outExtent_.CroppedBounds;

                // One progress unit per output plane and time point, matching the
                // SubProgressMonitor of 1 created in the inner loop.
                monitor.BeginTask("Resample voxel data", (long)outBounds.SizeT * outBounds.SizeZ);

                // NOTE: The entire dataset needs to be resampled because we do not know which regions the user has selected.
                var orgCompleteBounds2d = outStorage.Extent.CompleteBounds.Bounds2D;
                var orgCroppedBounds2d = outStorage.Extent.CroppedBounds.Bounds2D;
                var outCroppedBounds2d = orgCroppedBounds2d;
                // Legacy mode derives the source rectangles from the Original extent, flooring the
                // scaled X1/Y1: X1 = 25 at scaling 0.5 gives 12. The other path scales the
                // complete and cropped bounds by Bounds4D.Scale in X and Y only.
                if (m_settings.LegacyMode)
                {
                    orgCompleteBounds2d = outStorage.Extent.Original.CompleteBounds.Bounds2D;
                    orgCompleteBounds2d.Zoom(Scaling);

                    orgCroppedBounds2d.X = (int)Math.Floor(outStorage.Extent.Original.CroppedBounds.X1 * Scaling);
                    orgCroppedBounds2d.Y = (int)Math.Floor(outStorage.Extent.Original.CroppedBounds.Y1 * Scaling);
                }
                else
                {
                    orgCompleteBounds2d = Bounds4D.Scale(orgExtent.CompleteBounds, Scaling, Scaling, 1.0).Bounds2D;
                    orgCroppedBounds2d = Bounds4D.Scale(orgExtent.CroppedBounds, Scaling, Scaling, 1.0).Bounds2D;
                }
                // Ratio of original to output plane counts: 20 planes resampled to 10 give 2, so
                // output plane 3 reads source plane 6 plus the original Z1.
                var zRatio = (double)outStorage.Extent.Original.CompleteBounds.SizeZ / outStorage.Extent.CompleteBounds.SizeZ;

                var filter = new CopyImageFilter(orgStorage, orgChannels, // Input
                                                 orgCompleteBounds2d, orgCroppedBounds2d,  // Input
                                                 outStorage, outChannels, outCroppedBounds2d, // Output
                                                 Adapter.Metric);

                // Copies channel settings from the source channels to the output channels before
                // any pixels are written.
                VoxelStorageUtil.CopySettings(outStorage, outChannels, orgStorage, orgChannels);

                // Source and output time indices advance together from their own starts, and the
                // loop ends when either range runs out.
                for (int t = orgBounds.T1, t2 = outBounds.T1; t <= orgBounds.T2 && t2 <= outBounds.T2; t++, t2++)
                {
                    for (int z = outBounds.Z1; z <= outBounds.Z2; z++)
                    {
                        // Cancellation is checked once per plane; the finally block still closes
                        // the source view.
                        if (monitor.IsCanceled)
                            return OperationResult.Canceled();

                        int z_ = (int)(z * zRatio + outStorage.Extent.Original.CroppedBounds.Z1);
                        // Keeps the rounded source plane inside the original cropped Z range, e.g.
                        // Z1 = 2, Z2 = 11 and a computed 12 gives 11.
                        z_ = Math.Max(outStorage.Extent.Original.CroppedBounds.Z1, Math.Min(outStorage.Extent.Original.CroppedBounds.Z2, z_)); // Clamp at bounds

                        var subMonitor = new SubProgressMonitor(monitor, 1);
                        filter.Run(t, z_, t2, z, subMonitor);
                        subMonitor.Done();
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure during resampling becomes an Error result carrying the exception
                // rather than propagating.
                return OperationResult.Error("Failed to zoom input data", e);
            }
            finally
            {
                orgStorage.Close(new NullErrorHandler(), false, false, new NullProgressMonitor());
            }

            return OperationResult.Ok();
        }

        /// <summary>
        /// The whole settings object is stored as JSON in the element's text.
        /// </summary>
        public override void SaveSettings(XmlElement element, SerializationContext context)
        {
            // Save settings as JSON
            element.InnerText = JsonConvert.SerializeObject(m_settings);
        }

        /// <summary>
        /// Deprecated exactly when the settings are in legacy mode, the same flag that picks the
        /// legacy path in Run; IsUnsupported is always false.
        /// </summary>
        bool IDeprecatedOperation.IsDeprecated
        {
            get { return m_settings.LegacyMode; }
        }

        bool IDeprecatedOperation.IsUnsupported
        {
            get { return false; }
        }
    }

    /// <summary>
    /// Inclusive minimum and maximum per axis X, Y, Z, T; value equality from the record struct
    /// drives the Bounds setter's change check.
    /// </summary>
    public record struct SelectionBounds: IEquatable<SelectionBounds>
    {
        public int X1 { readonly get; set; }
        public int X2 { readonly get; set; }
        public int Y1 { readonly get; set; }
        public int Y2 { readonly get; set; }
        public int Z1 { readonly get; set; }
        public int Z2 { readonly get; set; }
        public int T1 { readonly get; set; }
        public int T2 { readonly get; set; }

        /// <summary>
        /// Rectangle edges are exclusive, so 1 is subtracted: a rectangle at X 5 with width 10 has
        /// Right 15 and gives X2 = 14.
        /// </summary>
        public SelectionBounds(Rectangle bounds, int z1, int z2, int t1, int t2)
        {
            X1 = bounds.Left;
            X2 = bounds.Right - 1;
            Y1 = bounds.Top;
            Y2 = bounds.Bottom - 1;
            Z1 = z1;
            Z2 = z2;
            T1 = t1;
            T2 = t2;
        }

        /// <summary>
        /// PixelBounds already carries inclusive Max values, so they are copied as they are.
        /// </summary>
        public SelectionBounds(PixelBounds imageBounds)
        {
            X1 = imageBounds.X;
            X2 = imageBounds.MaxX;
            Y1 = imageBounds.Y;
            Y2 = imageBounds.MaxY;
            Z1 = imageBounds.Z;
            Z2 = imageBounds.MaxZ;
            T1 = imageBounds.T;
            T2 = imageBounds.MaxT;
        }
    }
    
}
