/*
 * Declares a contract for modifiers of storage objects. Initialize receives the extent, preview
 * and 2D flags, an internal thread count, a publisher and a cancellation token.
 */
using calnera.analysis.core;
using calnera.analysis.objectmodification.publishers;
using calnera.objectstore;
using System.Threading;

namespace calnera.analysis.objectmodification.modifiers;

public interface ObjectModifier
{
    bool CanRunMultiThreaded { get; }
    int AllowedNumberOfThreads { get; }

    void Initialize(Extent extent, bool is3DPreview,
                    bool runsIn2D,
                    int internalThreadCount,
                    ObjectPublisher publisher, CancellationToken token);
    void BeginFrame(SelectionBounds frameBounds); 
    /// <summary>
    /// Takes one StorageObject per call; frame bounds reach only BeginFrame and FinishFrame.
    /// </summary>
    void Modify(StorageObject segment);
    void FinishFrame(SelectionBounds frameBounds);
    void Finish();
}
