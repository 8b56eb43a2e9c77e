/*
 * Pushes a pixel size from the input port's extent into one or more kernel view models. The size
 * is recalculated on every state change of the operation's adapter and once at construction.
 * Plane-wise operations that do not execute in 3D use only the X and Y sizes. Disposal detaches
 * the handler and clears the operation.
 */
using System;

using calnera.analysis.core;


namespace calnera.analysis.ui.wpf.adapters
{
    public class KernelAdapter : IDisposable
    {

        #region Construction and disposal

        public KernelAdapter(Operation operation, InputPort port, params KernelPropertyModelBase[] viewModels)
        {
            m_operation = operation;
            m_port = port;
            m_viewModels = viewModels;
            m_operation?.Adapter?.Let(adapter => {

                adapter.StateChanged += Adapter_StateChanged;
            });

            // The direct call fills the view models immediately. It returns without change while
            // the port or its extent is null.
            Adapter_StateChanged(this, EventArgs.Empty);
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        protected void Dispose(bool disposing)
        {
            if (!m_isDisposed)
            {
                if (disposing)
                {
                    m_operation?.Adapter?.Let(adapter => {

                        adapter.StateChanged -= Adapter_StateChanged;
                        m_operation = null;
                    });
                }

                m_isDisposed = true;
            }
        }


        #endregion

        #region protected mambers

        private Operation m_operation;

        private InputPort m_port;

        private KernelPropertyModelBase[] m_viewModels;

        private bool m_isDisposed;

        #endregion


        #region Adapter_StateChanged

        private void Adapter_StateChanged(object sender, EventArgs e)
        {
            var extent = m_port?.Extent;
            if (extent == null)
                return;

            double pixelSize = extent.PixelSize.Minimum;

            if (m_operation is IPlaneWiseOperation op_planeWise
                && !op_planeWise.ExecutesIn3D(extent)) {

                // planewise op --> use x/y kernel only
                pixelSize = Math.Min(extent.PixelSize.X, extent.PixelSize.Y);
            }

            foreach (KernelPropertyModelBase viewModel in m_viewModels)
            {
                viewModel.PixelSize = pixelSize;
            }
        }

        #endregion
    }
}
