using System;
using System.ComponentModel;

namespace calnera.analysisui.settings
{
    public partial class InputSelectionModelAdapter
    {
        /// <summary>
        /// Operations added, removed or moved change what the port can be connected to, so the
        /// available inputs are rebuilt and the selection remapped (on the UI thread, as the model
        /// is bound to controls).
        /// </summary>
        private void OnPipelineChanged(object sender, ListChangedEventArgs e)
        {
            BrowserUI.RunUI(() =>
            {
                m_model.UpdateAvailableInputsFromPort(m_inputPort);
                UpdateInputsInModel();
            });
        }

        /// <summary>
        /// A renamed operation renames the inputs it provides.
        /// </summary>
        private void OnOperationRenamed(object sender, EventArgs e)
        {
            OnPipelineChanged(sender, null);
        }
    }
}
