using System;
using System.IO;

using calnera.ImageAbstraction;
using calnera.browser.jobs;

namespace DeepLearningTrainer.data
{
    /// <summary>
    /// Copies a file (e.g. an ONNX model the training already wrote) to a target path, overwriting
    /// it; a failure is kept in <see cref="Error"/>.
    /// </summary>
    internal class CopyFileJob : Job
    {
        private readonly string m_source;
        private readonly string m_target;

        public CopyFileJob(string source, string target)
        {
            m_source = source;
            m_target = target;
        }

        public string Error { get; private set; }

        public override JobResult run(IProgressMonitor monitor)
        {
            monitor.BeginTask(Name ?? string.Empty, 1);
            try
            {
                File.Copy(m_source, m_target, true);
                return JobResult.Successful;
            }
            catch (Exception e)
            {
                Error = e.Message;
                return JobResult.Failed;
            }
            finally
            {
                monitor.Done();
            }
        }
    }
}
