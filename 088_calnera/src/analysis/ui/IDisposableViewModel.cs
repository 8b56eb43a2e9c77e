using System;

namespace calnera.analysis.ui
{
    /// <summary>
    /// A view model of an operation editor that is disposed with the editor.
    /// </summary>
    public interface IDisposableViewModel : IDisposable
    {
    }
}
