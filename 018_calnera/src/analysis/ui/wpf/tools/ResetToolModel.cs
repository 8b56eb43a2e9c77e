/*
 * Tool model that acts as a reset push button. It is enabled only while the resettable is not at
 * its default. Activating it runs the reset action and immediately deactivates. It subscribes to
 * reset-state changes in the constructor and unsubscribes on Dispose.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;


namespace calnera.analysis.ui.wpf.tools {

    public class ResetToolModel : ToolModelBase, IDisposable
    {
        public IResettable Resettable { get; init; }

        private bool m_isDisposed;

        public ResetToolModel(IResettable resettable)
        {
            Resettable = resettable ?? throw new ArgumentNullException(nameof(resettable));

            UseFlatDesign = true;
            Image = "/TeltaTec.Resources;component/Images16/Reset.png";
            Description = "Reset to default";

            // Sets the starting state; later changes arrive through ResetStateChanged.
            IsEnabled = !Resettable.IsDefault;
            Resettable.ResetStateChanged += OnResetStateChanged;
        }

        protected override void Activate() {
            Resettable.ResetAction?.Invoke();
            // Clearing IsActive inside Activate makes the tool return to inactive right after each
            // reset.
            IsActive = false;
        }

        private void OnResetStateChanged(object sender, EventArgs e) {
            IsEnabled = !Resettable.IsDefault;
        }

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The flag makes repeated Dispose calls unsubscribe only once.
        /// </summary>
        private void Dispose(Boolean disposing)
        {
            if (!m_isDisposed)
            {
                if (disposing)
                {
                    Resettable.ResetStateChanged -= OnResetStateChanged;
                }

                m_isDisposed = true;
            }
        }
        #endregion IDisposable
    }
}
