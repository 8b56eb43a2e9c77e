using System.Drawing;
using calnera.ImageAbstraction;

namespace calnera.alignment
{
    public abstract partial class CorrelationBasedAlignmentAlgorithm
    {
        /// <summary>
        /// The candidate corrections of the algorithm, rescored by the correlation coefficient of
        /// the tiles at each; the best one (or none, when the tiles' own place scores best) wins.
        /// </summary>
        protected override AlignmentCorrection CalculateAlignmentCorrectionForImages(ImageBuffer fixedImage, Rectangle fixedBounds, ImageBuffer movingImage, Rectangle movingBounds)
        {
            Rectangle window = CorrelationMetrics.SearchWindow(fixedBounds, movingBounds, AlignmentProblem?.MaxCorrection ?? SizeF.Empty, out Point nominal);
            AlignmentCorrection[] corrections = CalculateAlignmentCorrectionForImages(fixedImage, movingImage, window);
            return selectBestCorrectionCCC(fixedImage, fixedBounds, movingImage, movingBounds, corrections);
        }

        private double calculateCrossCorrelationCoefficient(ImageBuffer fixedImage, ImageBuffer movingImage, Rectangle movingRoi)
        {
            return CorrelationMetrics.CrossCorrelationCoefficient(fixedImage, movingImage, movingRoi);
        }

        private double calculateSumOfSquaredDifferencesLeastSquaresFitGain(ImageBuffer fixedImage, ImageBuffer movingImage, Rectangle movingRoi)
        {
            return CorrelationMetrics.SumOfSquaredDifferencesLeastSquaresFitGain(fixedImage, movingImage, movingRoi);
        }

        private double calculateSumOfSquaredDifferencesGain(ImageBuffer fixedImage, ImageBuffer movingImage, Rectangle movingRoi)
        {
            return CorrelationMetrics.SumOfSquaredDifferencesGain(fixedImage, movingImage, movingRoi);
        }

        private double calculateNormalizedMutualInformation(ImageBuffer fixedImage, ImageBuffer movingImage, Rectangle movingRoi)
        {
            return CorrelationMetrics.NormalizedMutualInformation(fixedImage, movingImage, movingRoi);
        }

        /// <summary>The middle of the search window: the moving tile's place by the tiles' bounds.</summary>
        protected static Point NominalPosition(Rectangle correctionRegion)
        {
            return new Point(correctionRegion.X + correctionRegion.Width / 2, correctionRegion.Y + correctionRegion.Height / 2);
        }
    }
}
