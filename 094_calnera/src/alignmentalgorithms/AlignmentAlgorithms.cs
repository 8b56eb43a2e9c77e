using System;
using System.Drawing;
using calnera.ImageAbstraction;

namespace calnera.alignment
{
    public partial class PhaseCorrelationAlignmentAlgorithm
    {
        /// <summary>The highest peaks of the phase correlation (Kuglin and Hines) that lie in the search window.</summary>
        protected override AlignmentCorrection[] CalculateAlignmentCorrectionForImages(ImageBuffer fixedImage, ImageBuffer movingImage, Rectangle correctionRegion)
        {
            return CorrelationMetrics.FourierCandidates(fixedImage, movingImage, correctionRegion, NominalPosition(correctionRegion), true, 5);
        }
    }

    public sealed partial class FFTNormalizedCrossCorrelationAlignmentAlgorithm
    {
        /// <summary>The highest peaks of the cross correlation computed by FFT; the rescoring normalises them.</summary>
        protected override AlignmentCorrection[] CalculateAlignmentCorrectionForImages(ImageBuffer fixedImage, ImageBuffer movingImage, Rectangle correctionRegion)
        {
            return CorrelationMetrics.FourierCandidates(fixedImage, movingImage, correctionRegion, NominalPosition(correctionRegion), false, 5);
        }
    }

    internal partial class TemplateMatchingAlignmentAlgorithm
    {
        /// <summary>The moving tile as template, tried at every position of the search window.</summary>
        protected override AlignmentCorrection CalculateAlignmentCorrectionForImages(ImageBuffer fixedImage, Rectangle fixedBounds, ImageBuffer movingImage, Rectangle movingBounds)
        {
            Rectangle window = CorrelationMetrics.SearchWindow(fixedBounds, movingBounds, AlignmentProblem?.MaxCorrection ?? SizeF.Empty, out Point nominal);
            return CorrelationMetrics.BestInWindow(fixedImage, movingImage, window, nominal);
        }
    }

    public partial class MultiPassPhaseCorrelationAlignmentAlgorithm
    {
        /// <summary>
        /// First pass: the phase correlation's candidates, the best by correlation coefficient;
        /// second pass: the best position within two pixels of it.
        /// </summary>
        protected override AlignmentCorrection CalculateAlignmentCorrectionForImages(ImageBuffer fixedImage, Rectangle fixedBounds, ImageBuffer movingImage, Rectangle movingBounds)
        {
            Rectangle window = CorrelationMetrics.SearchWindow(fixedBounds, movingBounds, AlignmentProblem?.MaxCorrection ?? SizeF.Empty, out Point nominal);
            Point best = nominal;
            double bestScore = CorrelationMetrics.CrossCorrelationCoefficient(fixedImage, movingImage, new Rectangle(nominal, Size.Empty));
            foreach (AlignmentCorrection candidate in CorrelationMetrics.FourierCandidates(fixedImage, movingImage, window, nominal, true, 5))
            {
                var position = new Point(nominal.X + (int)candidate.DeltaX, nominal.Y + (int)candidate.DeltaY);
                double score = CorrelationMetrics.CrossCorrelationCoefficient(fixedImage, movingImage, new Rectangle(position, Size.Empty));
                if (score > bestScore)
                {
                    best = position;
                    bestScore = score;
                }
            }
            Rectangle refinement = Rectangle.Intersect(window, new Rectangle(best.X - 2, best.Y - 2, 4, 4));
            AlignmentCorrection refined = CorrelationMetrics.BestInWindow(fixedImage, movingImage, refinement, nominal);
            return refined.Weight >= bestScore ? refined : new AlignmentCorrection(best.X - nominal.X, best.Y - nominal.Y, (float)bestScore);
        }
    }

    public partial class ECCAlignmentAlgorithm
    {
        /// <summary>
        /// Maximises the enhanced correlation coefficient (for a shift, the zero-mean normalised
        /// correlation) from the tiles' own place: steps to the better neighbouring position
        /// until none is better or the window's edge is reached.
        /// </summary>
        protected override AlignmentCorrection CalculateAlignmentCorrectionForImages(ImageBuffer fixedImage, Rectangle fixedBounds, ImageBuffer movingImage, Rectangle movingBounds)
        {
            Rectangle window = CorrelationMetrics.SearchWindow(fixedBounds, movingBounds, AlignmentProblem?.MaxCorrection ?? SizeF.Empty, out Point nominal);
            Point current = nominal;
            double score = CorrelationMetrics.CrossCorrelationCoefficient(fixedImage, movingImage, new Rectangle(current, Size.Empty));
            bool improved = true;
            while (improved)
            {
                improved = false;
                foreach (var step in new[] { new Size(1, 0), new Size(-1, 0), new Size(0, 1), new Size(0, -1) })
                {
                    Point next = current + step;
                    if (next.X < window.Left || next.X > window.Right || next.Y < window.Top || next.Y > window.Bottom)
                        continue;
                    double nextScore = CorrelationMetrics.CrossCorrelationCoefficient(fixedImage, movingImage, new Rectangle(next, Size.Empty));
                    if (nextScore > score)
                    {
                        current = next;
                        score = nextScore;
                        improved = true;
                    }
                }
            }
            return new AlignmentCorrection(current.X - nominal.X, current.Y - nominal.Y, (float)score);
        }
    }

    public partial class ManualAlignmentAlgorithm
    {
        /// <summary>
        /// The shift the description file gives for the two tiles' grid positions (negated when
        /// the file names them the other way round); none when the file has no such relation.
        /// </summary>
        protected override unsafe AlignmentCorrection CalculateAlignmentCorrectionForImages(ImageBuffer fixedImage, Rectangle fixedBounds, ImageBuffer movingImage, Rectangle movingBounds)
        {
            int tileX, tileY, neighborX, neighborY;
            getTileIndex(movingBounds, fixedBounds, &tileX, &tileY, &neighborX, &neighborY);
            foreach (ManualAlignmentLine line in m_lines)
            {
                if (line.tileIndexX == tileX && line.tileIndexY == tileY && line.neighborIndexX == neighborX && line.neighborIndexY == neighborY)
                    return new AlignmentCorrection(line.dx, line.dy, line.quality);
                if (line.tileIndexX == neighborX && line.tileIndexY == neighborY && line.neighborIndexX == tileX && line.neighborIndexY == tileY)
                    return new AlignmentCorrection(-line.dx, -line.dy, line.quality);
            }
            return AlignmentCorrection.Empty;
        }
    }
}
