/*
 * Job that releases whatever PathTracer hands it, skipping nulls: the data manager, the device
 * image, the finders of the given buffers and, last, the device wrapper on whose device the image
 * and finders were created.
 */
using calnera.browser.jobs;
using calnera.cudaManagement;
using calnera.ImageAbstraction;
using calnera.ipl;
using calnera.objectstore.edit.utils;

namespace calnera.objectstoreui.traces
{
    class PathTracerDisposeJob : Job, ISystemJob
    {
        private IDataManager m_dataManager;
        private IplDeviceWrapper m_deviceWrapper;
        private Image m_image;

        private PathTracerBuffer[] m_buffers;

        public PathTracerDisposeJob(params PathTracerBuffer[] buffers)
        {
            // With no image, this rule conflicts only with rules that share one of these buffers.
            Rule = new PathTracerJobSchedulingRule(null, buffers);

            Name = "Cleaning up traces";

            m_buffers = buffers;
        }

        public PathTracerDisposeJob(IDataManager dataManager, IplDeviceWrapper deviceWrapper, Image image, params PathTracerBuffer[] buffers)
        {
            Rule = new PathTracerJobSchedulingRule(image, buffers);

            Name = "Cleaning up traces";

            m_dataManager = dataManager;
            m_deviceWrapper = deviceWrapper;
            m_image = image;

            m_buffers = buffers;
        }

        public override JobResult run(IProgressMonitor monitor)
        {
            var dataManager = m_dataManager;

            if (dataManager != null)
            {
                dataManager.Dispose();
            }

            var image = m_image;

            if (image != null)
            {
                image.Dispose();
            }

            var buffers = m_buffers;

            foreach (var buffer in buffers)
            {
                if (buffer != null && buffer.Finder != null)
                {
                    buffer.Finder.Dispose();
                }
            }

            var deviceWrapper = m_deviceWrapper;

            if (deviceWrapper != null)
            {
                deviceWrapper.Dispose();
            }

            return JobResult.Ok;
        }
    }
}
