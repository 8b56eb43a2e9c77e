using System;

namespace calnera.analysis.ui.wpf
{
    /// <summary>
    /// A value that can be reset to its default.
    /// </summary>
    public interface IResettable
    {
        event EventHandler ResetStateChanged;

        Action ResetAction { get; set; }

        bool IsDefault { get; set; }
    }
}
