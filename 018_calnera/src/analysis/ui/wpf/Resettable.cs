using System;

namespace calnera.analysis.ui.wpf
{
    /// <summary>
    /// Implementation of <see cref="IResettable"/>.
    /// </summary>
    public class Resettable : IResettable
    {
        /// <summary>
        /// Event raised when <see cref="IsDefault"/> or <see cref="ResetAction"/> changes.
        /// </summary>
        public event EventHandler ResetStateChanged;

        /// <summary>
        /// Gets or sets an action that resets the value.
        /// </summary>
        public Action ResetAction { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the value is the default value.
        /// The backing field should return true initially.
        /// </summary>
        public bool IsDefault
        {
            get { return m_isDefault; }
            set
            {
                // The event fires only on a real change, so setting the same value twice notifies
                // once.
                if (m_isDefault != value)
                {
                    m_isDefault = value;
                    ResetStateChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Starts true, so a new value counts as default until something marks it changed.
        /// </summary>
        bool m_isDefault = true;
    }
}
