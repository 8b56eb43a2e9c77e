using System;
using System.Collections.Concurrent;
using System.Xml;

using calnera.analysis.core;
using calnera.analysis.design;
// using calnera.analysis.management; // a namespace this code base lacks; nothing of it is used
using calnera.analysis.objectmodification.operations;
using calnera.analysis.objectmodification.publishers;
// using calnera.analysis.utility.extensions; // a namespace this code base lacks; nothing of it is used
using calnera.ImageAbstraction;
using calnera.objectstore;
// using calnera.objectstore.edit.tracing; // a namespace this code base lacks; nothing of it is used
using calnera.objectstore.features;
using calnera.objectstore.featureprovider;
// using calnera.objectstore.featureprovider.tracing; // a namespace this code base lacks; nothing of it is used
using calnera.objectstore.regionmask;

using Newtonsoft.Json;

namespace calnera.analysis.tracing.traceToSegment;

/// <summary>
/// Represents an object modification operation that performs the conversion of traces into segment objects.
/// </summary>
[Operation("calnera.analysis.volume.TraceToSegmentOperation",
            Name = "Convert Traces to Segments",
            CategoryId = "operation.category.volume",
            HelpId = 1075)]
public class TraceToSegmentOperation : ObjectModificationOperation<TraceToSegmentModifier>
{
    #region properties

    private const string ID = "calnera.analysis.volume.TraceToSegmentOperation";

    /// <summary> Gets or sets a value indicating whether to create groups. </summary>
    [Scriptable]
    public bool CreateGroups
    {
        get => Modifier.Settings.CreateGroups;
        set
        {
            if (CreateGroups != value)
            {
                Modifier.Settings.CreateGroups = value;
                OnPropertyChanged();
            }
        }
    }

    [Scriptable]
    public ConversionModes ConversionMode
    {
        get => Modifier.Settings.ConversionMode;
        set
        {
            if (ConversionMode != value)
            {
                Modifier.Settings.ConversionMode = value;
                OnPropertyChanged();
            }
        }
    }

    /// <summary> Gets or sets a value indicating whether to keep only the largest connected component for each branch. Other disjoint components will be discarded. </summary>
    public bool KeepLargestConnectedComponentOnly
    {
        get => Modifier.Settings.KeepLargestConnectedComponentOnly;
        set
        {
            if (KeepLargestConnectedComponentOnly != value)
            {
                Modifier.Settings.KeepLargestConnectedComponentOnly = value;
                OnPropertyChanged();
            }
        }
    }

    #endregion properties

    #region methods

    protected override ObjectOperationType OperationType => ObjectOperationType.Modify;

    protected override string TaskDescription => "Converting";

    protected override string OutputPortName => "Converted";

    public override bool RequiresAdditionalPlanesFor2DPreview => false;

    public override bool SupportsPreviewScaling => false;

    /// <summary>
    /// Initializes a new instance of the <see cref="TraceToSegmentOperation"/> class.
    /// </summary>
    public TraceToSegmentOperation(OperationDescriptor descriptor) : base(descriptor)
    {
        InputPorts[0].SupportedObjectTypes = [ObjectTypes.Trace];
        Modifier = new TraceToSegmentModifier();
        ObjectNamePattern = Modifier.Settings.ObjectNamePattern;
    }

    /// <summary>
    /// Loads settings from JSON string and updates operation properties
    /// </summary>
    public override void LoadJsonSettings(string json, ISettingsErrorHandler errorHandler)
    {
        Modifier.Settings = LoadJsonSettings(json, errorHandler, TraceToSegmentSettings.CreateDefault);
        ObjectNamePattern = Modifier.Settings.ObjectNamePattern;
    }

    public override void SaveSettings(XmlElement element, SerializationContext context)
    {
        Modifier.Settings.ObjectNamePattern = ObjectNamePattern;
        element.InnerText = JsonConvert.SerializeObject(Modifier.Settings);
    }

    /// <summary>
    /// Performs the core operation execution,
    /// validates the output storage and runs the base operation core logic.
    /// </summary>
    protected override OperationResult RunCore(IProgressMonitor monitor)
    {
        var outputStorage = GetOutputStorage<ObjectStorage>(0);
        if (outputStorage == null)
            return OperationResult.Error("Invalid storage configuration");

        // The segment-to-trace map is kept only when each trace yields one segment; in
        // per-component modes no trace id is recorded, so the feature is not written.
        if (Modifier.Settings.ConversionMode == ConversionModes.OneSegmentPerTrace)
            Modifier.SegmentToTraceIdMap = [];
        else
            Modifier.SegmentToTraceIdMap = null;

        try
        {
            // The base run drives the modifier over all traces, filling the map; it must finish
            // before the map is read below.
            var result = base.RunCore(monitor);
            if (!result.IsOk)
                return result;

            if (Modifier.SegmentToTraceIdMap != null)
            {
                // A new stored feature is added to the output document before values are written,
                // so each segment id has a column to hold its trace id.
                var segmentToTraceFeature = OriginalTraceFeature.CreateFeature();
                AnalysisCore.Site.AddStoredFeature(outputStorage.Document, segmentToTraceFeature, true);

                using var cmd = outputStorage.Factory.CreateCommands();
                var helper = new StoredFeatureHelper(cmd, segmentToTraceFeature.Id);
                foreach (var (segment, traceId) in Modifier.SegmentToTraceIdMap)
                {
                    // Each row holds a segment id and the id of the trace it was built from.
                    helper.SetFeatureValueInt64(0, segment.Id, traceId);
                }
            }

            return result;
        }
        finally
        {
            //clean up
            Modifier.SegmentToTraceIdMap = null;
        }
    }

    /// <summary>
    /// Executes the trace-to-segment conversion for the specified selection range.
    /// </summary>
    protected override OperationResult RunCore(ObjectPublisher publisher, SelectionBounds bounds, int t1, int t2, bool is3DPreview, IProgressMonitor monitor)
    {
        // While trace ids are being collected, the publisher is told to drop geometries once
        // published, because the map keeps every segment object alive until the run ends.
        if (Modifier.SegmentToTraceIdMap != null && publisher is ObjectStoragePublisher storagePublisher)
        {
            storagePublisher.CleanupGeometriesWhenPublished = true;
        }

        var inputStorage = GetInputStorage<ObjectStorage>(0);

        var selection = new Selection();
        // Only geometries, statistics and tag ids are loaded; the trace layout is fetched
        // separately for each object in LoadObjects.
        selection.SetParts(ObjectParts.Geometries | ObjectParts.Statistics | ObjectParts.TagIds);
        selection.ObjectTypes =
        [
            ObjectTypes.Trace
        ];
        selection.SetScope(inputStorage.ScopeID);
        selection.SetTags(InputPorts[0].GetObjectTags());
        // A null bounds means no spatial restriction, so an empty SelectionBounds is used.
        selection.SetBounds(bounds ?? new SelectionBounds());

        return RunCoreBase(publisher, selection, t1, t2, is3DPreview, monitor);
    }

    /// <summary>
    /// Loads all objects from input tracing storage that match the given selection
    /// and adds them to the provided output.
    /// </summary>
    protected override void LoadObjects(Selection selection, BlockingCollection<StorageObject> outputCollection, IProgressMonitor monitor)
    {
        var inputStorage = GetInputStorage<ObjectStorage>(0);
        var storageFactory = AnalysisCore.Site.GetObjectStoreFactory(inputStorage.Document, true);

        using var commands = storageFactory.CreateCommands();
        using var store = storageFactory.CreateStore();

        var token = monitor.Token;
        foreach (var objectInfo in store.LoadObjects(selection))
        {
            if (token.IsCancellationRequested)
                break;

            // Objects that do not convert to a TraceObject are skipped; the modifier needs the
            // layout set here.
            if (objectInfo.ToStorageObject() is TraceObject traceObj)
            {
                traceObj.Layout = commands.GetTraceLayout(traceObj.Id);
                try
                {
                    // Add throws when the consumer has already completed the collection or the
                    // token is cancelled; both end the feed quietly and the loop keeps going until
                    // the cancellation check.
                    outputCollection.Add(traceObj, token);
                }
                catch (InvalidOperationException)
                {
                    // CompleteAdding was called
                }
                catch (OperationCanceledException)
                {
                    // Operation was cancelled
                }
            }
        }

        // CompleteAdding is always reached, including after a cancel, so consumers waiting on the
        // collection are released.
        outputCollection.CompleteAdding();
    }

    #endregion methods
}
