/*
 * Provides the shared run and preview pipeline for operations that transform segments one at a
 * time through a modifier. A full run and a preview each build their own publisher and both go
 * through RunCore, which builds a segment selection, then RunCoreBase, which walks the time range
 * frame by frame. In each frame, one task loads objects from the store into a bounded queue while
 * several tasks take them and hand each one to the modifier. The modifier therefore sees
 * Initialize, then per frame BeginFrame, many Modify calls and FinishFrame, and finally Finish.
 * Derived classes supply the modifier, the port and task names, and the preview flags.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using calnera.analysis.core;
using calnera.analysis.objectmodification.modifiers;
using calnera.analysis.objectmodification.publishers;
using calnera.analysis.preview;
using calnera.analysis.utils;
using calnera.ImageAbstraction;
using calnera.objectstore;

namespace calnera.analysis.objectmodification.operations;

public abstract class ObjectModificationOperation<ModifierType> : ObjectSourceOperationBase, IPreviewAwareOperation where ModifierType : ObjectModifier
{
    /// <summary>
    /// Assigned by each derived constructor; every run and preview path calls into it, so it must
    /// be set before the operation runs.
    /// </summary>
    protected ModifierType Modifier;
    public event EventHandler SupportsPreviewAccuracyChanged;

    /// <summary>
    /// Lets derived classes tell listeners that preview accuracy support changed.
    /// </summary>
    protected void OnIs2DPreviewAccurateChanged()
    {
        SupportsPreviewAccuracyChanged?.Invoke(this, EventArgs.Empty);
    }
    
    protected virtual string OutputPortName { get; } = "Modified";
    protected virtual string TaskDescription { get; } = "Modifying";
    public abstract bool RequiresAdditionalPlanesFor2DPreview { get; }
    public abstract bool SupportsPreviewScaling { get; }
    public bool FiltersParts => false;
    bool IPreviewAwareOperation.SupportsPreviewRecoloring => true;

    public virtual InputPort GetPreviewInputPort() => GetPrimaryInputPort();

    public virtual bool HasCustomPreviewWarnings(PreviewRequest previewRequest, out string[] warnings)
    {
        warnings = null;
        return false;
    }

    private readonly IAnalysisMeshing meshing = AnalysisCore.Meshing;

    protected ObjectModificationOperation(OperationDescriptor descriptor) : base(descriptor)
    {
        // Created before any derived constructor code runs, so this is always InputPorts[0], the
        // primary input the run paths read.
        CreateInputPort("Volumes", StorageType.Objects);
        CreateOutputPort(OutputPortName, StorageType.Objects);
        
        InputPorts[0].SupportedObjectTypes = [(int) ObjectType.Segment];
    }

    protected override OperationResult RunCore(IProgressMonitor monitor)
    {
        var input = GetInputStorage<ObjectStorage>(0);
        var output = GetOutputStorage<ObjectStorage>(0);
        var extent = GetPrimaryInputPort().Extent;
            
        // The input isn't checked here; RunCoreBase reports a missing input after the publisher is
        // set up.
        if (output is null)
        {
            return OperationResult.Error("Invalid storage configuration");
        }
        
        var publisher = new ObjectStoragePublisher(input, output);
        publisher.Initialize(); // reopen ObjectStore as read-write

        try
        {
            // Null bounds means no spatial restriction, because RunCore substitutes empty bounds.
            // The time range covers every cropped frame from T1 to T2 inclusive.
            return RunCore(publisher, null, extent.CroppedBounds.T1, extent.CroppedBounds.T2, false, monitor);
        }
        finally
        {
            // Runs even when the modifier throws, so the publisher is always finished.
            publisher.Finish();
        }
    }

    protected override int[] GetOutputObjectTypes(int index = 0) => [(int)ObjectType.Segment];

    public PreviewLayerDescription[] PreviewLayers() => [
        new PreviewLayerDescription
        {
            Id = "result",
            Name = "Result",
            Description = "shows the segments that are going to be created.",
            Type = PreviewLayerType.Segments
        }
    ];

    public PreviewResult GetPreview(PreviewRequest previewRequest, IProgressMonitor monitor)
    {
        var extent = GetPrimaryInputPort().Extent;

        // The result is created before the input check, so a missing input yields an empty result
        // rather than null.
        var result = new PreviewResult(PreviewLayers(), previewRequest.ObjectBounds, 
            PreviewType.ObjectToObject, !previewRequest.Provide3DPreview);

        var input = GetInputStorage<ObjectStorage>(0);
        if (input is null)
            return result;

        monitor.BeginTask(1);
        // Starts as Canceled and becomes Ok only when RunCore completes.
        OperationResult operationResult = OperationResult.Canceled();

        var outputPort = GetPrimaryOutputPort().Extent;
        
        // Name of the first tag on the output extent, or null when the output has no tags.
        var catalog = outputPort.ObjectTags?.FirstOrDefault()?.Name;
        
        // Results go into the last layer description, which is the "result" layer from
        // PreviewLayers.
        var publisher = new PreviewObjectPublisher(meshing, input, previewRequest.ObjectBounds, 
            result, catalog, result.LayerDescriptions.Last().Id, previewRequest.Provide3DPreview);
        publisher.Initialize();

        try
        {
            operationResult = RunCore(publisher,
                previewRequest.PreviewBounds.ToSelection().Bounds, previewRequest.PreviewBounds.T1,
                previewRequest.PreviewBounds.T2, previewRequest.Provide3DPreview, monitor);
        }
        finally
        {
            publisher.Finish();
        }
        
        // A canceled or failed run returns null instead of a partial preview.
        return operationResult.IsOk ? result : null;
    }

    protected virtual OperationResult RunCore(ObjectPublisher publisher, SelectionBounds bounds, int t1, int t2, bool is3DPreview, IProgressMonitor monitor)
    {
        var input = GetInputStorage<ObjectStorage>(0);
        var selection = new Selection();
        selection.SetParts(ObjectParts.Geometry | ObjectParts.Bounds | ObjectParts.Attributes);
        selection.ObjectTypes = [(int)ObjectType.Segment];
        selection.SetScope(input.ScopeID);
        
        // Restricts loading to the objects tagged on the primary input port.
        selection.SetTags(InputPorts[0].GetObjectTags());

        // No bounds means an unrestricted SelectionBounds; RunCoreBase later overwrites its T1 and
        // T2 for each frame.
        selection.SetBounds(bounds ?? new SelectionBounds());
        
        return RunCoreBase(publisher, selection, t1, t2, is3DPreview, monitor);
    }
        
    protected virtual OperationResult RunCoreBase(ObjectPublisher publisher, Selection selection, int t1, int t2, bool is3DPreview, IProgressMonitor monitor)
    {    
        var input = GetInputStorage<ObjectStorage>(0);
        
        if (input is null)
        {
            return OperationResult.Error("Invalid storage configuration");
        }
        
        var parallelMonitor = new ParallelProgressMonitor(monitor);
        parallelMonitor.BeginTask(TaskDescription, input.Count);

        try
        {
            // One processor is left for the loader task, but at least one is kept for the
            // modifier so the division below stays valid on a single-core machine.
            int processors = Math.Max(1, Memory.AvailableProcessors() - 1); 
            
            // Example: 8 available processors leave 7; with AllowedNumberOfThreads 2 the modifier
            // gets 2 threads, and maxPnC = 7 / 2 = 3.
            int numberOfThreads = Math.Min(processors, Modifier.AllowedNumberOfThreads);
            var maxPnC = processors / numberOfThreads;
            // The third argument is true when the input scope is a single plane deep in Z.
            Modifier.Initialize(input.Extent, is3DPreview, input.Scope.Bounds.SizeZ == 1 , maxPnC, publisher, monitor.Token);

            for (var t = t1; t <= t2; t++)
            {
                // Narrowing the bounds to one time point makes each pass load and modify only
                // frame t.
                selection.Bounds.T1 = t;
                selection.Bounds.T2 = t;
                
                Modifier.BeginFrame(selection.Bounds);

                // A capacity of 1024 makes the loader block once that many objects are waiting,
                // which bounds memory while the modifier tasks catch up.
                using (var outputCollection = new BlockingCollection<StorageObject>(1024))
                {
                    var lookUpTask = Task.Factory.StartNew(() => { LoadObjects(selection, outputCollection, monitor); });
                    
                    // There is one consumer per machine processor when the modifier allows
                    // multithreading, and a single consumer otherwise.
                    var synthTasks = new Task[Math.Max(1,Modifier.CanRunMultiThreaded ? Environment.ProcessorCount : 1)];
                    for (var c = 0; c < synthTasks.Length; c++)
                    {
                        synthTasks[c] = Task.Factory.StartNew(()=> {
                            try
                            {
                                ModifySegments(outputCollection, parallelMonitor);
                            }
                            catch
                            {
                                // Marking the queue complete on failure makes the loader's later
                                // Add calls throw, where they are swallowed, and lets the other
                                // consumers exit, so the waits below don't hang. The rethrown
                                // exception then surfaces from Task.WaitAll.
                                outputCollection.CompleteAdding();
                                throw;
                            }
                        });
                    }
                
                    // The loader is awaited first; consumers finish once the queue is completed
                    // and drained.
                    Task.WaitAll(lookUpTask);
                    Task.WaitAll(synthTasks);
                }
                
                Modifier.FinishFrame(selection.Bounds);
            }

        }
        finally
        {
            // Runs once after all frames, even when a frame throws.
            Modifier.Finish();
        }

        // The outcome comes from the monitor, because canceled tasks leave their loops without
        // throwing.
        return monitor.IsCanceled ? OperationResult.Canceled() : OperationResult.Ok();
    }

    protected virtual void LoadObjects(Selection selection, BlockingCollection<StorageObject> outputCollection, IProgressMonitor monitor)
    {
        var input = GetInputStorage<ObjectStorage>(0);
        
        using var store = AnalysisCore.Site.GetObjectStoreFactory(input.Document, true).CreateStore();
        var token = monitor.Token;
        
        foreach (var osObject in ObjectStoreHelper.LoadObjects(store, selection))
        {
            // On cancellation, loading stops early, but CompleteAdding below still runs so the
            // consumers can leave.
            if (token.IsCancellationRequested)
                break;
                    
            var obj = osObject.ToStorageObject();
            
            try
            {
                outputCollection.Add(obj, token);
            }
            catch (InvalidOperationException)
            {
                //if the process is canceled during Add the BlockingCollection ends up in an
                //exception
            }
            catch (OperationCanceledException)
            {
                //if the process is canceled during Add the BlockingCollection ends up in an
                //exception
            }

        }
        // Without this, consumers blocked in Take would wait indefinitely for more objects.
        outputCollection.CompleteAdding();
    }
    
    private void ModifySegments(BlockingCollection<StorageObject> intputCollection, ParallelProgressMonitor monitor)
    {
        var token = monitor.Token;
        // Take throws InvalidOperationException when the queue becomes complete and empty while
        // waiting; the loop condition then sees IsCompleted and ends.
        while (!token.IsCancellationRequested && !intputCollection.IsCompleted)
        {
            try
            {
                var storageObject = intputCollection.Take(token);
                Modifier.Modify(storageObject);
                monitor.Worked();
            }
            catch (InvalidOperationException)
            {
                //if the process is canceled during TryTake the BlockingCollection ends up in an
                //exception
            }
            catch (OperationCanceledException)
            {
                //if the process is canceled during TryTake the BlockingCollection ends up in an
                //exception
            }
        }
    }
}
