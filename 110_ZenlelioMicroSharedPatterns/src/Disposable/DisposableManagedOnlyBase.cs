namespace Zenlelio.Micro.SharedPatterns.Disposable;

/// <summary>
/// Implementation of disposable pattern for a class which only contains managed members.
/// </summary>
public abstract class DisposableManagedOnlyBase : IDisposable {
    /// <summary>
    /// Implement to release managed objects.
    /// </summary>
    protected abstract void DisposeManaged();

    /// <summary>
    /// True if the object is disposed
    /// </summary>
    protected bool IsDisposed { get; private set; }

    /// <inheritdoc cref="Dispose()"/>
    public void Dispose() {
        // DisposeManaged runs at most once. The flag is set afterwards, so if it throws, a later
        // Dispose runs it again.
        if (IsDisposed == false) {
            this.DisposeManaged();
            this.IsDisposed = true;
        }

        GC.SuppressFinalize(this);
    }
}
