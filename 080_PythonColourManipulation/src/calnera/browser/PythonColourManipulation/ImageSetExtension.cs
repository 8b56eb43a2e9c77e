/*
 * Adds colour and histogram methods to the scripting type calnera_core.ImageSet, and each method
 * takes the image set as its first argument. The deprecated accessors read through
 * IImage5D.GetChannelSettings and treat a null result as an out-of-range channel. Channel setters
 * other than set_color_settings build a ColorCommand for the document found from the image set's
 * container, then run it with Browser.ExecuteCommand. Both auto-range methods read tolerances from
 * preferences and share internalAutoColor, which runs an AutoColorRange job over all channels.
 * get_histogram sizes a ScalableHistogramJob from the bounds and pixel type, runs it, and wraps
 * the filled HistogramData in a PyHistogram.
 */
using calnera.browser.commands;
using calnera.browser.jobs;
using calnera.ImageAbstraction;
using calnera.shareui.controls.histogram;
using TeltaTec.Scripting;
using static calnera.Browser;
using System;
using System.Drawing;
using System.Linq;

namespace calnera.browser.PythonColourManipulation
{
    [ScriptingType("calnera_core.ImageSet")]
    class ImageSetExtension
    {

        [ScriptingDoc(@"Gets the color setting for a channel.

:param channel: Channel (0-based index)
:return: Color settings for the requested channel.")]
        public static PyColorSettings get_color_settings(IImage5D imageSet, int channel)
        {
            // The channel is not checked here; the wrapper only keeps imageSet and channel, so a
            // bad index shows up on the first read or write made through it.
            return new PyColorSettings(imageSet, channel);
        }

        [ScriptingDoc(@"Sets the color settings for a channel.

:param channel: Channel (0-based index)
:param color_settings: New color settings for the specifed channel.")]
        public static void set_color_settings(IImage5D imageSet, int channel, PyColorSettings color_settings)
        {
            // Reads every field from whatever image set and channel color_settings is bound to,
            // which may differ from this one. It writes them straight into imageSet with
            // SetChannelSettings instead of through a ColorCommand.
            imageSet.SetChannelSettings(channel, color_settings.GetChannelSettings());
        }

        [ScriptingName("set_gradient")]
        [ScriptingDoc(@"Sets the gradient for a channel.

:param channel: Channel (0-based index)
:param gradient: New gradient for the channel.")]
        [ScriptingDeprecated("This method is deprecated and will be removed in up-coming versions. Use calnera_core.ImageSet.set_color_settings instead!")]
        public static void SetGradientForChannel(IImage5D imageSet, int channel, PyColorGradient gradient)
        {
            // A null result is the only range check; the ArgumentOutOfRangeException below is
            // reached only when the lookup returns null.
            var channelSettings = imageSet.GetChannelSettings(channel);
            if (channelSettings != null)
            {
                var document = calnera.Browser.DocumentHandler.FindDocument(imageSet.Container);

                // Only Gradient is set in the initializer; this is the same command path that
                // PyColorSettings.SetGradient uses.
                var command = new ColorCommand(document, imageSet, channel)
                {
                    Gradient = gradient.Gradient
                };
                Browser.ExecuteCommand(command);
 
                return;
            }
            throw new ArgumentOutOfRangeException("channelIndex",
                                                  @"Channel index was out of range. Channel indexing starts at 0.");

        }

        [ScriptingName("get_gradient")]
        [ScriptingDoc(@"Gets the color gradient for a channel.

:param channel: Channel (0-based index)
:return: Gradient of the channel.")]
        [ScriptingDeprecated("This method is deprecated and will be removed in up-coming versions. Use calnera_core.ImageSet.get_color_settings instead!")]
        public static PyColorGradient GetGradientForChannel(IImage5D imageSet, int channel)
        {
            var channelSetting = imageSet.GetChannelSettings(channel);
            if (channelSetting != null)
            {
                // Wraps the ColorGradient instance that the channel settings hold, as it is.
                return new PyColorGradient(channelSetting.Gradient);
            }
            throw new ArgumentOutOfRangeException("channelIndex",
                                                  @"Channel index was out of range. Channel indexing starts at 0.");
        }

        [ScriptingName("set_gamma")]
        [ScriptingDoc(@"Sets the gamma value for a channel. Also changes the curve modifier mode to gamma.

:param channel: Channel (0-based index)
:param gamma: New gamma value for the channel.")]
        [ScriptingDeprecated("This method is deprecated and will be removed in up-coming versions. Use calnera_core.ImageSet.set_color_settings instead!")]
        public static void SetGammaForChannel(IImage5D imageSet, int channel, float gamma)
        {
            // Only the nullness of the lookup is used here, as the channel range check before the
            // command is built.
            if (imageSet.GetChannelSettings(channel) != null)
            {
                var document = calnera.Browser.DocumentHandler.FindDocument(imageSet.Container);

                var command = new ColorCommand(document, imageSet, channel)
                {
                    Gamma = gamma
                };
                Browser.ExecuteCommand(command);

                return;
            }
            throw new ArgumentOutOfRangeException("channelIndex",
                                                  @"Channel index was out of range. Channel indexing starts at 0.");

        }

        [ScriptingName("get_gamma")]
        [ScriptingDoc(@"Gets a channel's gamma value.

:param channel: Channel (0-based index)
:return: Gamma value of the channel.")]
        [ScriptingDeprecated("This method is deprecated and will be removed in up-coming versions. Use calnera_core.ImageSet.get_color_settings instead!")]
        public static float GetGammaForChannel(IImage5D imageSet, int channel)
        {
            var channelSetting = imageSet.GetChannelSettings(channel);
            if (channelSetting != null)
            {
                return channelSetting.Gamma;
            }
            throw new ArgumentOutOfRangeException("channelIndex",
                @"Channel index was out of range. Channel indexing starts at 0.");
        }

        [ScriptingName("set_color_range")]
        [ScriptingDoc(@"Sets the color range for the given channel.

:param channel: Channel (0-based index)
:param min: New minimum color range value.
:param max: New maximum color range value.")]
        [ScriptingDeprecated("This method is deprecated and will be removed in up-coming versions. Use calnera_core.ImageSet.set_color_settings instead!")]
        public static void SetColorRangeForChannel(IImage5D imageSet, int channel, double min, double max)
        {
            if (imageSet.GetChannelSettings(channel) != null)
            {
                var document = calnera.Browser.DocumentHandler.FindDocument(imageSet.Container);

                // Min and max go into one command, so both ends of the range change together;
                // their order is not compared here.
                var command = new ColorCommand(document, imageSet, channel)
                {
                    RangeMin = min,
                    RangeMax = max            
                };

                Browser.ExecuteCommand(command);

                return;
            }
            throw new ArgumentOutOfRangeException("channelIndex",
                @"Channel index was out of range. Channel indexing starts at 0.");
        }

        [ScriptingName("get_color_range")]
        [ScriptingDoc(@"Gets the color range of the given channel.

:param channel: Channel (0-based index)
:return: Color range as a list with [0] = min and [1] = max.")]
        [ScriptingDeprecated("This method is deprecated and will be removed in up-coming versions. Use calnera_core.ImageSet.get_color_settings instead!")]
        public static double[] GetColorRangeForChannel(IImage5D imageSet, int channel)
        {
            var channelSetting = imageSet.GetChannelSettings(channel);
            if (channelSetting != null)
            {
                double channelMin = channelSetting.RangeMin;
                double channelMax = channelSetting.RangeMax;

                return new[] { channelMin, channelMax };
            }
            throw new ArgumentOutOfRangeException("channelIndex",
                                                  @"Channel index was out of range. Channel indexing starts at 0.");

        }

        [ScriptingName("calculate_color_ranges")]
        [ScriptingDoc(@"Calculates the minimum and maximum intensities for one plane in this image set and sets the color range accordingly.

:param timepoint: Time point (0-based index)
:param plane: Plane (0-based index)")]
        public static void AutoCalculateColorRange(IImage5D imageSet, int timepoint, int plane)
        {
            // Only indices above MaxT and MaxZ are rejected. These checks run before any
            // preferences are read or any job is started.
            if (timepoint > imageSet.Bounds.MaxT)
            {
                throw new ArgumentOutOfRangeException("time_point");
            }
            if (plane > imageSet.Bounds.MaxZ)
            {
                throw new ArgumentOutOfRangeException("plane");
            }
           
            float minValue;
            float maxValue;
            // The lower and upper tolerances come from preferences, the same source the global
            // variant below uses.
            AutoColorRange.GetBestFitValuesFromPreferences(out minValue, out maxValue);
            // The Roi limits the calculation to the plane at (timepoint, plane), and
            // internalAutoColor applies it to every channel.
            internalAutoColor(imageSet, minValue, maxValue, new Roi(imageSet, timepoint, plane));
        }

        [ScriptingName("calculate_global_color_ranges")]
        [ScriptingDoc(@"Calculates the minimum and maximum intensities for the whole image set and sets the color range accordingly.")]
        public static void GlobalAutoCalculateColorRange(IImage5D imageSet)
        {
            float minValue;
            float maxValue;
            AutoColorRange.GetBestFitValuesFromPreferences(out minValue, out maxValue);
            // Same steps as AutoCalculateColorRange, but with no bounds checks and a Roi built
            // from the image set alone.
            internalAutoColor(imageSet, minValue, maxValue, new Roi(imageSet));
        }

        /// <summary>
        /// Shared by both auto-range entry points and hidden from scripts. It configures an
        /// AutoColorRange job for all channels and hands its Run method to BrowserUI.RunUI.
        /// </summary>
        [ScriptingIgnore]
        static void internalAutoColor(IImage5D imageSet, float min, float max, Roi roi)
        {
            var document = calnera.Browser.DocumentHandler.FindDocument(imageSet.Container);
            // Covers channels 0 to SizeC-1; for example, SizeC = 3 gives 0, 1 and 2.
            var channelNumberList = Enumerable.Range(0, imageSet.Bounds.SizeC);

            AutoColorRange autoColorRange = new AutoColorRange(document, imageSet, roi, channelNumberList);
            // The scheduling flag and both tolerances are set before Run is passed to the UI, so
            // the job starts fully configured.
            autoColorRange.SchedulingFlags = browser.jobs.JobSchedulingFlags.ExclusivelyStorage;
            autoColorRange.LowerTolerance = min;
            autoColorRange.UpperTolerance = max;
            calnera.BrowserUI.RunUI(autoColorRange.Run);
        }

        [ScriptingName("get_histogram")]
        [ScriptingDoc(@"Calculates and returns the histogram for a specified range.

:param bounds4D: Bounds describing the area to be analyzed.
:param zoom_percentage: A percentile value representing the resolution to analyze the image set in, e.g. 100 for '100%' (full resolution) and 25 for '25%' (reduced resolution).
:param channels: A list of the channels to process. Please provide the list of channel indices (0-based).
:return: Calculated histogram in case of success, or None otherwise.")]
        public static PyHistogram GetHistogram(IImage5D imageSet, Bounds4D bounds4D, int zoom_percentage, int[] channels)
        {
            // The document found here is handed to the histogram job.
            var document = DocumentHandler.FindDocument(imageSet.Container);

            // determine bytes per pixel and histogram resolution
            int bytesPerElement = 0;
            // 65536 bins is the default; only Int8 lowers it to 256.
            int histogramResolution = 65536;
            // Pixel types not listed keep bytesPerElement at 0, which makes the size estimate, and
            // therefore MaxMbToAnalyze, 0.
            switch (imageSet.PixelType)
            {
                case PixelType.Int8:
                    bytesPerElement = 1;
                    histogramResolution = 256;
                    break;
                case PixelType.Int16:
                    bytesPerElement = 2;
                    break;
                case PixelType.Float32:
                // Float64 is counted at 4 bytes, the same as Float32.
                case PixelType.Float64:
                    bytesPerElement = 4;
                    break;
            }

            // create roi and intial values
            var rectangle = new Rectangle(bounds4D.X1, bounds4D.Y1, bounds4D.X2 - bounds4D.X1, bounds4D.Y2 - bounds4D.Y1);
            // The time and Z spans count both ends, while the rectangle's width is X2-X1 and its
            // height is Y2-Y1. For example, Z1 = 0 and Z2 = 9 give depth 10, and T1 = T2 gives one
            // time point.
            int timeCount = bounds4D.T2 - bounds4D.T1 + 1;
            int depth = bounds4D.Z2 - bounds4D.Z1 + 1;
            var roi = new Roi(imageSet, rectangle, bounds4D.T1, timeCount, bounds4D.Z1, depth);
            // Estimated data size divided by 1024 in integer arithmetic. For example, a 512x512
            // rectangle with depth 10, one time point and 2 channels of Int16 gives
            // 512*512*10*1*2*2/1024 = 10240.
            int intialPixelValue = rectangle.Width * rectangle.Height * depth * timeCount * channels.Count() * bytesPerElement / 1024;

            // run histogram job
            var kvpList = channels.Select(c => new ValueTuple<int, int>(c, 0));
            // PyHistogram later looks up a channel's data by that channel's position in this same
            // channels array.
            var data = new HistogramData(histogramResolution, kvpList);
            ScalableHistogramJob histogramJob = new ScalableHistogramJob(document);
            histogramJob.Init(data, roi, channels);
            // Zoom scales the estimate linearly, multiplying before the integer division; for
            // example, 10240 at zoom 25 gives 10240*25/100 = 2560.
            histogramJob.MaxMbToAnalyze = intialPixelValue * zoom_percentage / 100; // apply zoom ratio
            JobRunner.RunSafe(histogramJob);

            // return instance if successfull
            if (histogramJob.Result == browser.jobs.JobResult.Success)
            {
                // The wrapper keeps references to data and channels, not copies of them.
                return new PyHistogram(data, channels);
            }
            // Any job result other than Success ends here, and scripts receive None.
            return null;
        }
    }
}
