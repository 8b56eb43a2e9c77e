/*
 * Holds the smoothing sigma and probability threshold that turn per-class probability maps into
 * mask or label images, and stores both as XML attributes in invariant culture. Each operation
 * takes a probability buffer covering a region larger than the result, plus the result's offset
 * inside that region. The device path hands smoothing, cropping and the decision to the
 * image-processing device, with options that carry that offset and the result size. The legacy
 * path smooths on the CPU with vigra, copies the result window out and decides there.
 * GetBorderSize tells callers how much extra region the smoothing needs.
 */
using calnera.analysis.classifier.operation;
// using calnera.analysis.classifier.util;
using calnera.ImageAbstraction;
// using calnera.ImageAbstraction.Info;
using calnera.ipl;
using calnera.processing.settings;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Xml;
using vigraInterop;
using PixelType = calnera.ImageAbstraction.PixelType;

namespace calnera.analysis.classifier.classifier.model
{
    public class VigraThresholder
    {
        private const string SmoothingSigmaAttribute = "smoothing";
        private const string SegmentationThresholdAttribute = "threshold";

        public double SmoothingSigma { get; internal set; }

        public double SegmentationThreshold { get; internal set; }

        public VigraThresholder() : this(0, 0)
        {

        }

        /// <summary>
        /// Negative arguments are clamped to 0.
        /// </summary>
        public VigraThresholder(double smoothing, double threshold)
        {
            SmoothingSigma = smoothing < 0 ? 0 : smoothing;
            SegmentationThreshold = threshold < 0 ? 0 : threshold;
        }

        /// <summary>
        /// Three sigmas, rounded up. A sigma of 1.2 gives ceil(3.6) = 4 pixels, and a sigma of 0
        /// gives no border.
        /// </summary>
        public int GetBorderSize()
        {
            return (int)Math.Ceiling(3 * SmoothingSigma);
        }

        public void LoadSettings(XmlElement element)
        {
            var smoothing = element.GetAttribute(SmoothingSigmaAttribute);
            if (smoothing != null)
            {
                // A comma is accepted as the decimal separator, so "1,5" is read as 1.5 under the
                // invariant culture.
                smoothing = smoothing.Replace(",", ".");

                // Text that fails to parse sets the value to 0 rather than keeping the previous
                // one. XmlElement.GetAttribute returns an empty string for a missing attribute, so
                // a missing attribute also resets the value to 0.
                if (double.TryParse(smoothing, NumberStyles.Any, CultureInfo.InvariantCulture, out double sigma))
                {
                    SmoothingSigma = sigma;
                }
                else
                {
                    SmoothingSigma = 0;
                }
            }

            var threshold = element.GetAttribute(SegmentationThresholdAttribute);
            if (threshold != null)
            {
                threshold = threshold.Replace(",", ".");

                if (double.TryParse(threshold, NumberStyles.Any, CultureInfo.InvariantCulture, out double segThreshold))
                {
                    SegmentationThreshold = segThreshold;
                }
                else
                {
                    SegmentationThreshold = 0;
                }
            }
        }

        /// <summary>
        /// Invariant culture writes a dot as the decimal separator, which LoadSettings parses.
        /// </summary>
        public void SaveSettings(XmlElement element)
        {
            element.SetAttribute(SmoothingSigmaAttribute, SmoothingSigma.ToString(CultureInfo.InvariantCulture));
            element.SetAttribute(SegmentationThresholdAttribute, SegmentationThreshold.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Copies the probabilities to a device image, computes uncertainties there with the same
        /// smoothing and crop options, and copies the device result back into resultBuffer.
        /// </summary>
        public void ComputeUncertainties(ImageBuffer probabilityBuffer, ImageBuffer resultBuffer, Point offset, Device iplDevice)
        {
            using (var iplProb = IplUtil.ImageBufferlToIpl(iplDevice, probabilityBuffer))
            using (var iplUnc = iplDevice.MLComputeUncertainties(iplProb, new IplMLSmoothingOptions((float)SmoothingSigma, resultBuffer.Width, resultBuffer.Height, offset.X, offset.Y)))
            {
                IplUtil.IplImageToImageBuffer(iplUnc, resultBuffer);
            }
        }

        public void ThresholdProbabilityMap(ImageBuffer probabilityBuffer, ImageBuffer resultBuffer, Point offset, int classToThreshold, Device iplDevice, bool legacyMode = false)
        {
            var preThresholdingTime = Environment.TickCount;

            // Legacy path: smooth on the CPU, cut out the result window, then threshold the chosen
            // class against SegmentationThreshold.
            if (legacyMode)
            {
                // The buffer has the result's size but keeps every class channel and plane of the
                // probabilities, because the cut-out window still holds all classes.
                using (var expandableBuffer = ImageBuffer.CreateNative(PixelType.Float32, resultBuffer.Width, resultBuffer.Height, channels: probabilityBuffer.Channels, planes: probabilityBuffer.Planes))
                {
                    expandableBuffer.Allocate();

                    // Smoothing happens in place in probabilityBuffer, so the caller's
                    // probabilities are changed.
                    LegacySmoothProbabilities(probabilityBuffer, expandableBuffer, offset);

                    var channels = probabilityBuffer.Channels;
                    MaximumResponseThresholderUtil.ThresholdProbabilities(expandableBuffer, resultBuffer, classToThreshold, SegmentationThreshold);
                }
            }
            else
            {
                // Device path: smoothing, cropping to the window at offset and thresholding of
                // classToThreshold all happen in one device call.
                using (var iplProb = IplUtil.ImageBufferlToIpl(iplDevice, probabilityBuffer))
                using (var cleanupIplImg = iplDevice.MLThresholdProbability(iplProb, new IplMLSmoothingOptions((float)SmoothingSigma, resultBuffer.Width, resultBuffer.Height, offset.X, offset.Y), (float)SegmentationThreshold, classToThreshold))
                {
                    IplUtil.IplImageToImageBuffer(cleanupIplImg, resultBuffer);
                }
            }

            // Elapsed milliseconds for either path are written to the trace output.
            Trace.WriteLine($"\tThreshold probabilities: {Environment.TickCount - preThresholdingTime} ms");
        }

        /// <summary>
        /// Overload with every class active, one flag per probability channel.
        /// </summary>
        public void MaximumResponse(ImageBuffer probabilityBuffer, ImageBuffer resultBuffer, Point offset, Device iplDevice)
        {
            var classActivation = new List<bool>();
            for (int i = 0; i < probabilityBuffer.Channels; i++)
            {
                classActivation.Add(true);
            }

            MaximumResponse(probabilityBuffer, resultBuffer, offset, classActivation, iplDevice);
        }

        /// <summary>
        /// Labels each pixel with its strongest active class. SegmentationThreshold and the
        /// activation flags go to both paths, and the flags must follow channel order.
        /// </summary>
        public void MaximumResponse(ImageBuffer probabilityBuffer, ImageBuffer resultBuffer, Point offset, List<bool> classActivation, Device iplDevice, bool legacyMode = false)
        {
            if (legacyMode)
            {
                using (var expandableBuffer = ImageBuffer.CreateNative(PixelType.Float32, resultBuffer.Width, resultBuffer.Height, channels: probabilityBuffer.Channels, planes: probabilityBuffer.Planes))
                {
                    expandableBuffer.Allocate();

                    LegacySmoothProbabilities(probabilityBuffer, expandableBuffer, offset);

                    var channels = probabilityBuffer.Channels;

                    MaximumResponseThresholderUtil.MaximumResponse(expandableBuffer, resultBuffer, channels, SegmentationThreshold, classActivation);
                }
            }
            else
            {
                using (var iplProb = IplUtil.ImageBufferlToIpl(iplDevice, probabilityBuffer))
                using (var iplMaxImg = iplDevice.MLComputeMaximumResponse(iplProb, (float)SegmentationThreshold, new IplMLSmoothingOptions((float)SmoothingSigma, resultBuffer.Width, resultBuffer.Height, offset.X, offset.Y), classActivation))
                {
                    IplUtil.IplImageToImageBuffer(iplMaxImg, resultBuffer);
                }
            }
        }

        /// <summary>
        /// Smooths each plane and each channel of expandedBuffer separately and in place, then
        /// copies the window at offset into resultBuffer.
        /// </summary>
        private void LegacySmoothProbabilities(ImageBuffer expandedBuffer, ImageBuffer resultBuffer, Point offset)
        {
            var channels = expandedBuffer.Channels;
            // Sigma is capped by the larger buffer side, using integer division. A side of 106
            // gives 106 / 3 - 1 = 34; any side under 6 gives 0 or less, which is clamped to 0 and
            // turns smoothing off.
            var maximalSigma = Math.Max(Math.Max(expandedBuffer.Height, expandedBuffer.Width) / 3 - 1, 0);
            var usedSigma = SmoothingSigma;
            if (usedSigma > maximalSigma)
            {
                usedSigma = maximalSigma;
            }

            if (usedSigma > 0)
            {
                for (int p = 0; p < expandedBuffer.Planes; p++)
                {
                    for (int c = 0; c < channels; c++)
                    {
                        ImageBuffer smoothingBuffer = ImageBufferUtil.GetStackSubView(ImageBufferUtil.GetChannelView(expandedBuffer, c, 0), p, 1);
                        VigraFeatureCalculation.GaussianSmoothing(smoothingBuffer, smoothingBuffer, new VigraSigma(usedSigma), new VigraStepSize(1));
                    }
                }
            }

            // The copy runs even when no smoothing was done, so the window is always cut out.
            ImageBufferUtil.CopySubBuffer(expandedBuffer, resultBuffer, offset);
        }
    }
}
