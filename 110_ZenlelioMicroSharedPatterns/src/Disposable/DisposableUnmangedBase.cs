namespace Zenlelio.Micro.SharedPatterns.Disposable;

/// <summary>
/// Implementation of disposable pattern for a class which can contain managed and unmanaged members.
/// </summary>
public abstract class DisposableUnmangedBase : IDisposable {
    /// <summary>
    /// Destructor to release the unmanaged memory.
    /// </summary>
    ~DisposableUnmangedBase() {
        // The finalizer passes false because managed members may already have been finalized and
        // must not be touched.
        this.Dispose(false);
    }

    /// <summary>
    /// Implement to release managed objects.
    /// </summary>
    protected abstract void DisposeManaged();

    /// <summary>
    /// Implement to release unmanaged objects.
    /// </summary>
    protected abstract void DisposeUnmanaged();

    /// <summary>
    /// True if the object is disposed
    /// </summary>
    protected bool IsDisposed { get; private set; }

    /// <inheritdoc cref="Dispose()"/>
    public void Dispose() {
        this.Dispose(true);

        // After an explicit dispose the finalizer would have nothing left to release.
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// DisposeUnmanaged runs on both paths; DisposeManaged runs only from Dispose().
    /// </summary>
    private void Dispose(bool disposing) {
        if (IsDisposed == false) {
            if (disposing) {
                this.DisposeManaged();
            }

            this.DisposeUnmanaged();
            // The flag is set last, so a throwing release leaves the object not disposed.
            this.IsDisposed = true;
        }
    }
}
