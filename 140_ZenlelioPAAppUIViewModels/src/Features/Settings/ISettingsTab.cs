/*
 * Combines the tab, validation and revert contracts with committing changes, an order for commits,
 * and a has-changes flag with its change stream.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Zenlelio.PA.App.UI.ViewModels.Shared;

namespace Zenlelio.PA.App.UI.ViewModels.Features.Settings
{
    public interface ISettingsTab : ITabItem, IVerifiableModel, IRevertible
    {
        /// <summary>
        /// NOTE: This method will get called asynchronously!
        /// </summary>
        Task<bool> TryCommitChangesAsync(bool forceCommit = false);

        /// <summary>
        /// Kept apart from ITabItem's display Order, so tabs can be committed in a different
        /// sequence from the one in which they are shown.
        /// </summary>
        int CommitOrder { get; }

        bool HasChanges { get; }

        IObservable<bool> WhenHasChangesChanged { get; }
    }
}
