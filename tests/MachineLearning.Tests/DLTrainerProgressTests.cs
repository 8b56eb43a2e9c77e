using System.Linq;
using calnera.ImageAbstraction;
using DeepLearningTrainer.data;
using Xunit;

namespace MachineLearning.Tests
{
    public class DLTrainerProgressTests
    {
        /// <summary>
        /// The trainer's progress chart: the best epoch is the one with the highest validation IoU
        /// (the first on a tie) and the chart's smoothed copy averages each epoch with up to two
        /// neighbours on either side.
        /// </summary>
        [Fact]
        public void EpochIoUsKeepTheBestEpochAndSmoothForTheChart()
        {
            var list = new EpochMeanIoUList();
            double[] ious = { 0.2, 0.6, 0.4, 0.6, 0.5 };
            for (int i = 0; i < ious.Length; i++)
                list.Add(i + 1, ious[i]);

            Assert.Equal((1, 2, 0.6), (list.BestIndex, list.BestEpoch, list.BestMeanIoU));
            Assert.Equal((5, 0.5), (list.LastEpoch, list.LastMeanIoU));

            EpochMeanIoUList smooth = list.CreateSmoothData().Result;
            double[] expected = { (0.2 + 0.6 + 0.4) / 3, (0.2 + 0.6 + 0.4 + 0.6) / 4, 2.3 / 5, (0.6 + 0.4 + 0.6 + 0.5) / 4, (0.4 + 0.6 + 0.5) / 3 };
            Assert.Equal(expected, smooth.Values.ToArray(), new ToleranceComparer());
            Assert.Equal(4, smooth.BestEpoch);
            Assert.Equal(5, smooth.LastEpoch);
        }

        /// <summary>
        /// Cellpose's histogram stage runs on an auto-done sub monitor: once the stage reports all
        /// its work the sub monitor is done without a Done call, and the parent has its share.
        /// </summary>
        [Fact]
        public void AutoDoneSubMonitorEndsWhenItsWorkIsDone()
        {
            var parent = new ProgressMonitor(System.Threading.CancellationToken.None);
            parent.BeginTask(4);
            var sub = new SubProgressMonitor(parent, 2, SubProgressMonitorStyles.AutoDone);
            bool done = false;
            sub.ProgressChanged += (s, e) => done |= (e.Change & ProgressMonitorChanges.Done) != 0;

            sub.BeginTask("Calculating Histogram", 3);
            sub.Worked();
            sub.Worked();
            Assert.False(done);
            sub.Worked();

            Assert.True(done);
            Assert.Equal(2.0, parent.WorkDone, 6);
        }

        private sealed class ToleranceComparer : System.Collections.Generic.IEqualityComparer<double>
        {
            public bool Equals(double a, double b) => System.Math.Abs(a - b) < 1e-9;
            public int GetHashCode(double d) => 0;
        }
    }
}
