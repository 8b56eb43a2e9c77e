using System;
using System.Diagnostics;
using System.Threading;

namespace calnera.eveviewer
{
    /// <summary>
    /// Waits for a 4D viewer's background loading (keeping the UI's messages flowing) before its scene is taken,
    /// for at most five minutes.
    /// </summary>
    internal static class WaitFor
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromMinutes(5);

        /// <summary>Until the objects and their meshes of the current time point are loaded.</summary>
        public static void ObjectJobs(EveViewerModel viewModel)
        {
            Until(() => viewModel.ViewerStatus.IsObjectLoadingCurrentTimepointFinished && !viewModel.ViewerStatus.IsLoadingObjects
                && !viewModel.ViewerStatus.MeshLoadingStatus.IsLoading);
        }

        /// <summary>Until the volume data of the current time point is loaded.</summary>
        public static void DataLoading(EveViewerModel viewModel)
        {
            Until(() => !viewModel.ViewerStatus.IsLoadingCurrentTimepoint);
        }

        private static void Until(Func<bool> done)
        {
            var watch = Stopwatch.StartNew();
            while (!done() && watch.Elapsed < Timeout)
            {
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(20);
            }
        }
    }
}
