/*
 * Disposes every non-null item of a sequence and does nothing for a null sequence.
 */
using Zenlelio.Micro.SharedPatterns.Collections;

namespace Zenlelio.Micro.SharedPatterns.Disposable;

public static class EnumerableDisposableExtensions {
    [DebuggerStepThrough]
    public static void DisposeAll([MaybeNull]this IEnumerable<IDisposable> disposables) {
        if(disposables is not null) {
            foreach (var disposable in disposables.WhereNotNull()) {
                disposable.Dispose();
            }
        }
    }
}
