/*
 * Computes an automatic display range for chosen image channels within a region and applies it to
 * a document as a color-range command. Run validates the two tolerance fractions and then picks
 * one of two background jobs: an exact min/max search when both tolerances are zero, or a
 * histogram whose tails are trimmed by the tolerances. The job runs asynchronously; its
 * JobFinished handler builds the per-channel ranges and executes a MultiChannelColorRangeCommand
 * only if the job succeeded. Static helpers read and write the default tolerances and an info flag
 * in a preferences node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using calnera.browser;
using calnera.browser.jobs;
using calnera.browser.preferences;
using calnera.ImageAbstraction;
using Microsoft.Extensions.Logging;

namespace calnera.shareui.controls.histogram
{
    public class AutoColorRange
    {
        public static readonly string AUTO_COLOR_RANGE_NODE = "AutoColorRange";
        public static readonly string UPPER_TOLERANCE_VALUE = "UpperTolerance";
        public static readonly string LOWER_TOLERANCE_VALUE = "LowerTolerance";
        public static readonly string SHOW_TRIMRANGEINFO_VALUE = "ShowTrimRangeInfo";

        private calnera.browser.Document m_document;

        private IImage5D m_scope;

        private int[] m_channels;

        private Roi m_roi;

        /// <summary>
        /// Every argument is required; channels is copied into an array, so later changes to the
        /// caller's sequence do not affect the job.
        /// </summary>
        public AutoColorRange(Document document, IImage5D scope, Roi roi, IEnumerable<int> channels)
        {
            m_document = document ?? throw new ArgumentNullException("document");
            m_scope = scope ?? throw new ArgumentNullException("scope");
            m_roi = roi ?? throw new ArgumentNullException("roi");

            if (channels == null)
            {
                throw new ArgumentNullException("channels");
            }

            m_channels = channels.ToArray();

            SchedulingFlags = JobSchedulingFlags.InternalQueue;
        }

        /// <summary>
        /// Reads the default tolerances, 0.02 lower and 0.0001 upper. If the two together reach 1,
        /// lower is capped at 0.98 and upper is then reduced to 0.98 minus lower. Example: lower
        /// 0.5, upper 0.6 gives a sum of 1.1, lower stays 0.5 and upper becomes 0.48.
        /// </summary>
        public static void GetBestFitValuesFromPreferences(out float min, out float max)
        {
            IPreferencesNode preferences = Browser.PreferencesService.getPreferencesRootNode(AUTO_COLOR_RANGE_NODE);

            min = preferences.getFloat(LOWER_TOLERANCE_VALUE, 0.02f);
            max = preferences.getFloat(UPPER_TOLERANCE_VALUE, 0.0001f);

            // validate values from preferences
            if (max + min >= 1)
            {
                min = Math.Min(0.98f, min);
                if (max + min >= 1)
                {
                    max = 0.98f - min;
                }
            }

        }

        public static void StoreBestFitValuesInPreferences(float min, float max)
        {
            IPreferencesNode preferences = Browser.PreferencesService.getPreferencesRootNode(AUTO_COLOR_RANGE_NODE);

            preferences.setFloat(LOWER_TOLERANCE_VALUE, min);
            preferences.setFloat(UPPER_TOLERANCE_VALUE, max);
        }

        /// <summary>
        /// Read from and written to preferences on every access, with true as the default when
        /// nothing is stored.
        /// </summary>
        public static bool ShowTrimRangeInfoPreference
        {
            get
            {
                IPreferencesNode preferences = Browser.PreferencesService.getPreferencesRootNode(AUTO_COLOR_RANGE_NODE);
                return preferences.getBoolean(SHOW_TRIMRANGEINFO_VALUE, true);
            }
            set
            {
                IPreferencesNode preferences = Browser.PreferencesService.getPreferencesRootNode(AUTO_COLOR_RANGE_NODE);
                preferences.setBoolean(SHOW_TRIMRANGEINFO_VALUE, value);
            }
        }

        public JobSchedulingFlags SchedulingFlags { get; set; }

        public float LowerTolerance { get; set; }

        public float UpperTolerance { get; set; }

        /// <summary>
        /// Upper is checked first, so a reset upper of 0 is already in place when lower is tested
        /// against their sum. Out-of-range values fall back to 0 rather than aborting, which can
        /// switch the run to the exact min/max job.
        /// </summary>
        public void Run()
        {
            if (UpperTolerance < 0 || UpperTolerance > 1)
            {
                UpperTolerance = 0;
                LogManager.GetLogger(typeof(AutoColorRange)).Warn("Ignoring upper tolerance value because it is out of range.");
            }

            if (LowerTolerance < 0 || LowerTolerance + UpperTolerance > 1)
            {
                LowerTolerance = 0;
                LogManager.GetLogger(typeof(AutoColorRange)).Warn("Ignoring lower tolerance value because it is out of range.");
            }

            Job calculateMinMaxJob;

            if (UpperTolerance == 0 && LowerTolerance == 0)
            {
                calculateMinMaxJob = CreateSimpleJob();
            }
            else
            {
                calculateMinMaxJob = CreateJobWithTolerances(LowerTolerance, UpperTolerance);
            }

            calculateMinMaxJob.Name = "Auto color range";
            Browser.JobManager.schedule(calculateMinMaxJob, SchedulingFlags);
        }

        private Job CreateSimpleJob()
        {
            var rangeJob = new FindMinMaxJob(m_document, m_roi, m_channels);

            rangeJob.JobFinished += delegate (Job job)
            {
                if (job.Result == JobResult.Success)
                {
                    Browser.ExecuteCommand(new MultiChannelColorRangeCommand(m_document, m_scope) { MinMaxValues = rangeJob.MinMaxValues });
                }
            };

            return rangeJob;
        }

        /// <summary>
        /// The first histogram row's total count serves as the pixel count for all channels. With a
        /// total of 10000, lower 0.02 and upper 0.0001, 200 low and 1 high values are ignored. Row
        /// i is paired with the i-th requested channel, and the Select is deferred, so the rows are
        /// computed only when MinMaxValues is enumerated.
        /// </summary>
        private Job CreateJobWithTolerances(float lowerTolerance, float upperTolerance)
        {
            var histogramJob = new ScalableHistogramJob(m_document);
            histogramJob.Init(null, m_roi, m_channels);
            histogramJob.JobFinished += delegate (Job job)
            {
                if (job.Result != JobResult.Success)
                {
                    return;
                }

                try
                {
                    var data = histogramJob.Data.DataRows;
                    long sum = data.First().Values.Sum(x => (long)x);
                    ulong lowValuesToIgnore = (ulong)(sum * lowerTolerance);
                    ulong highValuesToIgnore = (ulong)(sum * upperTolerance);
                    var minMaxValues = data.Select((row, index) => CalculateRowMinMax(row, m_channels[index], lowValuesToIgnore, highValuesToIgnore));
                    Browser.ExecuteCommand(new MultiChannelColorRangeCommand(m_document, m_scope){ MinMaxValues = minMaxValues });
                }
                catch (Exception e)
                {
                    LogManager.GetLogger(typeof(AutoColorRange)).Error("Unable to handle histogram job result", e);
                }
            };
            return histogramJob;
        }

        /// <summary>
        /// Walks bins from the bottom until the running count exceeds the low threshold. With
        /// counts 100, 150 and a threshold of 200, the walk stops at bin 1, whose lower edge
        /// becomes the minimum. The top walk mirrors this. A zero threshold still skips empty end
        /// bins. For non-float pixels the maximum is the lower edge of the bin where the walk
        /// stopped, and for float pixels it is the upper edge.
        /// </summary>
        private ChannelColorRange CalculateRowMinMax(HistogramDataRow row, int index, ulong lowValuesToIgnore, ulong highValuesToIgnore)
        {
            // determine result from values
            double binSize = (row.RangeMax - row.RangeMin) / row.BinCount;

            ulong acc = 0;
            int j = -1;
            while (acc <= lowValuesToIgnore)
            {
                acc += row.Values[j + 1];
                j++;
            }

            double newUser = row.RangeMin + j * binSize;
            acc = 0;
            j = -1;
            int i = row.BinCount - 1;
            while (acc <= highValuesToIgnore)
            {
                acc += row.Values[i];
                --i;
                j++;
            }

            int tmp = m_scope.PixelType == PixelType.Float ? 0 : 1;
            double newMaxAdjusted = row.RangeMin + (row.BinCount - j - tmp) * binSize;
            return new ChannelColorRange(index, newUser, newMaxAdjusted);
        }
    }
}
