using System.Threading;
using System.Windows.Forms;
using calnera.eveviewer.preferences;
using Xunit;

// WinForms under Mono keeps one UI thread: the dialog test runs with no other test beside it.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Eve.Tests
{
    public class PerformanceTestTests
    {
        [Fact]
        public void GpuPerformanceTestStopsAtTheLicenceRefusal()
        {
            using (var dialog = new PerformanceDialog())
            {
                dialog.Show();
                for (int i = 0; i < 20; i++)
                {
                    Application.DoEvents();
                    Thread.Sleep(25);
                }

                // No session key for the engine: the test never runs and the dialog stays open.
                Assert.Null(dialog.TestResult);
                Assert.Null(dialog.Exception);
                Assert.True(dialog.Visible);
                dialog.Close();
            }
        }
    }
}
