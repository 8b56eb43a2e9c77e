using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Utilities;

namespace Zenlelio.Micro.Imaging
{
    /// <summary>
    /// Strategy for determining which exact subblocks to include in a read or init operation and how to calculate coverage status
    /// </summary>
    public abstract class ScaleSelectionStrategy
    {
        /// <summary>
        /// Implementations choose which inputSubBlocks at the given scale go into
        /// filteredSubBlocks, with lowerScaleSubBlocks holding the coarser levels.
        /// </summary>
        public abstract void IncludeFilteredSubBlocksMatchingScale(ImageSubBlockCollection inputSubBlocks,
                                                          ImageSubBlockCollection filteredSubBlocks,
                                                          ImageSubBlockCollection lowerScaleSubBlocks,
                                                          double scale,
                                                          double actualScale);
        /// <summary>
        /// Implementations return the subblocks that cover bounds at the given scale, restricted to
        /// those accepted by match.
        /// </summary>
        public abstract ImageSubBlockCollection InternalGetSubsetCoveringBounds(ImageSubBlockCollection filteredSubBlocks,
                                                          ImageSubBlockCollection lowerScaleSubBlocks,
                                                          SubsetBounds bounds,
                                                          double scale,
                                                          Predicate<ImageSubBlock> match);

        /// <summary>
        /// Fills outputSubBlocks from inputSubBlocks with the subblocks that add coverage of the bounds, leaving out
        /// subblocks that are already covered by subblocks of lower scales (as happens when tiling scenes
        /// were created with different scales and hold several subblocks for the same tile).
        /// </summary>
        /// <param name="inputSubBlocks"></param>
        protected static void IgnoreSubBlocksCoveredByLowerScales(ImageSubBlockCollection inputSubBlocks,
            ImageSubBlockCollection outputSubBlocks,
            SubsetBounds bounds,
            CoverageCalculatorRectangle coverage,
            bool addHighestScalesToCoverage)
        {
            // Timing is created only when subset tracing is on. It stays null otherwise and is
            // checked before Stop.
            TimingSection timingSection = TraceSettings.GetSubset ? new TimingSection(typeof(ImageSubBlockCollection), 3, nameof(IgnoreSubBlocksCoveredByLowerScales), "Imaging") : null;

            Rectangle boundsRect = new Rectangle(bounds.StartX, bounds.StartY, bounds.SizeX, bounds.SizeY);

            // The loop below relies on inputSubBlocks being grouped by scale, lowest scale first,
            // since each pass consumes one run of equal scales. An empty input skips the loop and
            // adds nothing.
            int subBlocksCount = inputSubBlocks.Count;
            int startIndex = 0;
            // AddSubBlocksForOneScaleLevel returns -1 once the last run reaches the end of the
            // list, which ends the loop.
            while (startIndex != -1 && startIndex < subBlocksCount)
            {
                startIndex = AddSubBlocksForOneScaleLevel(coverage, inputSubBlocks, outputSubBlocks, boundsRect, startIndex, subBlocksCount, addHighestScalesToCoverage);
            }

            if (timingSection != null)
            {
                timingSection.Stop($"IgnoreSubBlocksCoveredByLowerScales {outputSubBlocks.Count} of {inputSubBlocks.Count}");
            }
        }

        /// <summary>
        /// Starting at scaleLevelStartIndex, this method goes through the subblock list and finds where the subblock.Scale is no longer the same.
        /// It then calculates coverage and if none of the subblocks add new coverage than all of the subblocks
        /// are not added to the outputSubBlocks.
        /// If there is coverage then all of the subblocks that added coverage are added.
        /// For subblocks for more than one scale level, it determines if there is new coverage after each scale level is processed.
        /// </summary>
        /// <param name="coverage">check coverage status</param>
        /// <param name="inputSubBlocks"> input list of subblocks</param>
        /// <param name="outputSubBlocks">output list for subblocks that add cover and are at the same scale level</param>
        /// <param name="boundsRect">bounds of subset operation that also includes a possible IndexRange</param>
        /// <param name="scaleLevelStartIndex">start index</param>
        /// <param name="subBlocksCount">cached count of subblocks</param>
        /// <param name="addHighestScalesToCoverage">whether or not add highest scale to coverage when new subblock added (sometimes we only want to add the
        /// the highest level of detail sub blocks to the cover for a particular tile)</param>
        /// <returns></returns>
        protected static int AddSubBlocksForOneScaleLevel(CoverageCalculatorRectangle coverage, ImageSubBlockCollection inputSubBlocks,
            ImageSubBlockCollection outputSubBlocks, Rectangle boundsRect, int scaleLevelStartIndex, int subBlocksCount, bool addHighestScalesToCoverage)
        {
            // Stays -1 when the run reaches the end of the list, which tells the caller there are
            // no more levels.
            int newStartIndex = -1;
            double oneScaleLevel = inputSubBlocks[scaleLevelStartIndex].Scale;

            List<Tuple<ImageSubBlock, Rectangle>> scaleLevelTuples = new List<Tuple<ImageSubBlock, Rectangle>>();

            for (int i = scaleLevelStartIndex; i < subBlocksCount; i++)
            {
                ImageSubBlock subBlock = inputSubBlocks[i];
                // Scales are compared with a 1e-8 tolerance so that floating-point noise does not
                // split one level into two runs.
                if (Math.Abs(subBlock.Scale - oneScaleLevel) < 1e-8)
                {
                    SubsetBounds bounds = subBlock.Bounds;
                    Rectangle rectangle = new Rectangle(bounds.StartX, bounds.StartY, bounds.SizeX, bounds.SizeY);
                    // Only the part of the subblock inside the requested bounds counts toward
                    // coverage. If they do not overlap, the rectangle becomes empty.
                    rectangle.Intersect(boundsRect);

                    // The first run is taken whole without consulting coverage, so every subblock
                    // of the lowest scale is output.
                    if (scaleLevelStartIndex == 0)
                    {
                        // everything is new at lowest magnification
                        scaleLevelTuples.Add(new Tuple<ImageSubBlock, Rectangle>(subBlock, rectangle));
                    }
                    else
                    {
                        double ratioAlreadyCovered = coverage.CalcRatioOfAreaCovered(rectangle);
                        // A subblock is kept when less than 90% of its clipped area is already
                        // covered. For example, a tile 85% covered by coarser levels is still
                        // read.
                        if (ratioAlreadyCovered < 0.9)
                        {
                            scaleLevelTuples.Add(new Tuple<ImageSubBlock, Rectangle>(subBlock, rectangle));
                        }
                    }
                }
                else
                {
                    // The index of the first subblock at a different scale becomes the start of
                    // the next pass.
                    newStartIndex = i;
                    break;
                }
            }

            if (scaleLevelTuples.Count > 0)
            {
                // add to coverage if the subblock rectangles didn't already have coverage
                if (addHighestScalesToCoverage || (newStartIndex != -1 && newStartIndex < subBlocksCount))
                {
                    for (int i = 0; i < scaleLevelTuples.Count; i++)
                    {
                        var scaleLevelTuple = scaleLevelTuples[i];
                        outputSubBlocks.Add(scaleLevelTuple.Item1);
                        coverage.AddRectangle(scaleLevelTuple.Item2);
                    }
                }
                else
                {
                    for (int i = 0; i < scaleLevelTuples.Count; i++)
                    {
                        var scaleLevelTuple = scaleLevelTuples[i];
                        outputSubBlocks.Add(scaleLevelTuple.Item1);
                    }
                }
            }

            return newStartIndex;
        }

        /// <summary>
        /// Returns a new collection with the subblocks of inputSubBlocks that are not covered by lower scales.
        /// </summary>
        /// <param name="inputSubBlocks"></param>
        /// <returns></returns>
        protected static ImageSubBlockCollection IgnoreSubBlocksCoveredByLowerScales(ImageSubBlockCollection inputSubBlocks,
            SubsetBounds bounds,
            CoverageCalculatorRectangle coverage, bool addHighestScalesToCoverage)
        {
            // Wraps the filling overload and returns a new collection that holds only the kept
            // subblocks.
            ImageSubBlockCollection filteredSubBlocks = new ImageSubBlockCollection();

            IgnoreSubBlocksCoveredByLowerScales(inputSubBlocks, filteredSubBlocks, bounds, coverage, addHighestScalesToCoverage);

            return filteredSubBlocks;
        }
    }
}
