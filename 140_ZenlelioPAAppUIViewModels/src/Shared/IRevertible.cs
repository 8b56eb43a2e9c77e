/*
 * Declares an asynchronous revert and a stream that yields the reverted object.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace Zenlelio.PA.App.UI.ViewModels.Shared
{
    public interface IRevertible
    {
        Task RevertAsync();

        IObservable<IRevertible> WhenReverted { get; }
    }
}
