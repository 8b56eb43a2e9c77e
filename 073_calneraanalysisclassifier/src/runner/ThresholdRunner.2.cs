using calnera.ImageAbstraction;
using calnera.ipl;
using calnera.processing.settings;

using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace calnera.analysis.classifier.runner
{
    public static class ThresholdRunner
    {

        /// <summary>
        /// A Gaussian support of 3σ, rounded up. For example, σ=0.7 gives ceil(2.1) = 3. σ=0 gives
        /// 0.
        /// </summary>
        public static int GetSmoothingBorderSize(float sigma)
        {
            return (int)Math.Ceiling(3 * sigma);
        }

        public static void ComputeUncertainties(ImageBuffer probabilityBuffer, ImageBuffer resultBuffer, float sigma, Point offset, calnera.ipl.Device iplDevice)
        {
            using (Image probability = IplUtil.ImageBufferlToIpl(iplDevice, probabilityBuffer))
            using (Image result = iplDevice.MLComputeUncertainties(probability, new IplMLSmoothingOptions(sigma, resultBuffer.Width, resultBuffer.Height, offset.X, offset.Y)))
            {
                IplUtil.IplImageToImageBuffer(result, resultBuffer);
            }
        }

        public static void ThresholdProbabilityMap(ImageBuffer probabilityBuffer, ImageBuffer resultBuffer, float sigma, float threshold, Point offset, int classToThreshold, Device iplDevice)
        {
            int startTime = Environment.TickCount;
            using (Image probability = IplUtil.ImageBufferlToIpl(iplDevice, probabilityBuffer))
            using (Image result = iplDevice.MLThresholdProbability(probability, new IplMLSmoothingOptions(sigma, resultBuffer.Width, resultBuffer.Height, offset.X, offset.Y), threshold, classToThreshold))
            {
                IplUtil.IplImageToImageBuffer(result, resultBuffer);
                Trace.WriteLine($"\tThreshold probabilities: {Environment.TickCount - startTime} ms");
            }
        }

        /// <summary>
        /// Treats every class as active.
        /// </summary>
        public static void MaximumResponse(ImageBuffer probabilityBuffer, ImageBuffer resultBuffer, float sigma, float threshold, Point offset, Device iplDevice)
        {
            var activation = new List<bool>();

            for (int i = 0; i < probabilityBuffer.Channels; i++)
            {
                activation.Add(true);
            }

            MaximumResponse(probabilityBuffer, resultBuffer, sigma, threshold, offset, activation, iplDevice);
        }

        /// <summary>
        /// Reduces the probabilities to the most probable class
        /// </summary>
        /// <param name="probabilityBuffer">probability buffer with probabilities for each class</param>
        /// <param name="resultBuffer">the result: for each pixel the index of the most probable class</param>
        /// <param name="sigma">smoothing parameter - meaningful range [0,2]</param>
        /// <param name="threshold">probability below the threshold are set to 0</param>
        /// <param name="offset">offset of the smoothing border for x and y direction. This should be between (0,0) and (smoothing-border, smoothing-border).</param>
        public static void MaximumResponse(ImageBuffer probabilityBuffer, ImageBuffer resultBuffer, float sigma, float threshold, Point offset, List<bool> classActivation, Device iplDevice)
        {
            using (Image probability = IplUtil.ImageBufferlToIpl(iplDevice, probabilityBuffer))
            using (Image result = iplDevice.MLComputeMaximumResponse(probability, threshold, new IplMLSmoothingOptions(sigma, resultBuffer.Width, resultBuffer.Height, offset.X, offset.Y), classActivation))
            {
                IplUtil.IplImageToImageBuffer(result, resultBuffer);
            }
        }
    }
}
