using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>
    /// Helper class of profile graphics.
    /// </summary>
    public static class ProfileGraphicsHelper
    {
        // Tolerance used for point within segment checks
        const double Epsilon = 0.000001;
        
        // This method returns subsampled X coordinates based on the specified binning factor.
        // Should you plan to use the output of this method with the GetRenderProfile method below, please
        // ensure that the the same binning factor is also passed to both calls.
        public static Point[] GetBinnedXCoordinates(Point[] samplePoints, int binning, GeneralTransform inverseRotateTransform, Point startPoint, Point endPoint)
        {
            // The result is indexed like the bins of GetRenderProfile, so the caller must pass the
            // same binning to both; entry 0 is always startPoint rather than a transformed sample.
            Point[] binnedXCoordinates;

            if (binning > 1)
            {
                // One entry per bin, rounding up so a partial last bin still gets a coordinate;
                // for example 10 samples with binning 3 give 4 entries, at samples 0, 3, 6 and 9.
                int count = (int)Math.Ceiling((double)samplePoints.Length / binning);
                binnedXCoordinates = new Point[count];

                // An empty samplePoints array throws here, because count is zero.
                binnedXCoordinates[0] = startPoint;

                int j = 1;
                // Every binning-th sample opens a bin, and j stops at count, so the loop never
                // writes past the array.
                for (int index = binning; index < samplePoints.Length; index += binning)
                {
                    // The sample is mapped back through the inverse rotation so that its X runs
                    // along the unrotated measurement line.
                    binnedXCoordinates[j++] = inverseRotateTransform.Transform(samplePoints[index]);
                }
            }
            else
            {
                binnedXCoordinates = new Point[samplePoints.Length];

                binnedXCoordinates[0] = startPoint;

                // The first and last entries are filled with the exact start and end points, so
                // only the interior samples are transformed; a single sample leaves startPoint as
                // the only entry.
                for (int i = 1; i < samplePoints.Length - 1; i++)
                {
                    binnedXCoordinates[i] = inverseRotateTransform.Transform(samplePoints[i]);
                }

                binnedXCoordinates[samplePoints.Length - 1] = endPoint;
            }

            return binnedXCoordinates;
        }

        // This method builds the points to render for the profile between startIndex and endIndex.
        // With a binning factor greater than one, the profile values of each bin are averaged.
        // The Y coordinates are measured from startPoint and scaled with the Y-Scaling factor.
        // startPoint and endPoint are added when the rendered range does not reach the beginning or the end.
        // Should you plan to use the output of this method with the GetBinnedXCoordinates method above, please ensure that the the same binning factor 
        // is also passed to both calls.
        public static List<Point> GetRenderProfile(double[] profile, Point[] binnedXCoordinates,
           int binning, int startIndex, int endIndex, Point startPoint, Point endPoint, double yScalingFactor)
        {
            List<Point> list = new List<Point>();

            // When rendering starts after the first entry, startPoint keeps the curve anchored to
            // the start of the line.
            if (startIndex > 0)
            {
                list.Add(startPoint);
            }

            if (binning > 1)
            {
                // The last bin may be partial, so it is left out of the full-bin loop and handled
                // after it; for example 10 values with binning 3 give 4 bins, and this caps the
                // loop at 3.
                int numOfBins = Math.Min(endIndex, (int)Math.Ceiling((double)profile.Length / binning) - 1);

                int startBinPosition, endBinPosition;
                double meanValue, y;
                for (int i = startIndex; i < numOfBins; i++)
                {
                    startBinPosition = i * binning;
                    endBinPosition = startBinPosition + binning - 1;
                    meanValue = 0;
                    for (int j = startBinPosition; j <= endBinPosition; j++)
                    {
                        meanValue += profile[j];
                    }
                        
                    meanValue /= binning;
                    // Screen Y grows downward, so larger profile values are drawn higher above the
                    // baseline Y of startPoint.
                    y = startPoint.Y - meanValue * yScalingFactor;

                    list.Add(new Point(binnedXCoordinates[i].X, y));
                }

                // The closing bin is always emitted, even when endIndex stops earlier, and it
                // averages only the values that exist; with 10 values and binning 3 it holds index
                // 9 alone and divides by 1.
                startBinPosition = numOfBins * binning;
                endBinPosition = Math.Min(startBinPosition + binning - 1, profile.Length - 1);
                meanValue = 0;
                for (int j = startBinPosition; j <= endBinPosition; j++)
                {
                    meanValue += profile[j];
                }
                    
                meanValue /= endBinPosition - startBinPosition + 1;
                y = startPoint.Y - meanValue * yScalingFactor;
                list.Add(new Point(binnedXCoordinates[numOfBins].X, y));
            }
            else
            {
                // endIndex is clamped to the last profile value, and the bound is inclusive
                // because index i addresses both arrays directly.
                int limit = Math.Min(endIndex, profile.Length - 1);

                for (int i = startIndex; i <= limit; i++)
                {
                    double y = startPoint.Y - profile[i] * yScalingFactor;
                    list.Add(new Point(binnedXCoordinates[i].X, y));
                }
            }

            // When the rendered range stops before the last coordinate, endPoint closes the curve
            // at the end of the line.
            if (endIndex < binnedXCoordinates.Length - 1)
            {
                list.Add(endPoint);
            }

            return list;
        }

        // This method returns the positions of interest over the measurement area that are within the viewport. This include checking
        // for points that intercepted on the viewport, as well as points within the viewport.
        // Using the upper left and right coordinates of the baseline as well as the height, one can represent the measurement area through a
        // rectangle as the measurement area while the baseline is the middle line of the measurement area.
        // Using the following approach in this method, the position where the measurement area falls within the visible rectangle bounds
        // can be determined, returning the start and end positions as Tuple for future processing, or null if nothing is visible.
        public static Tuple<double, double> GetVisibleRange(Rect viewport, Point baselinePt1,
                Point baselinePt2, double height, double rotationDegrees)
        {
            List<Point> result = new List<Point>();
            // The unrotated measurement area spans from the baseline upward by height, and Rect
            // normalises the two corners into a positive size.
            Rect rc = new Rect(new Point(baselinePt1.X, baselinePt1.Y), new Point(baselinePt2.X, baselinePt2.Y - height));
            
            // Rotation is taken about the midpoint of the baseline, so the same center maps points
            // both ways.
            Point center = new Point((baselinePt1.X + baselinePt2.X) / 2, (baselinePt1.Y + baselinePt2.Y) / 2);

            double theta = rotationDegrees * Math.PI / 180;

            double cosTheta = Math.Cos(theta);
            double sinTheta = Math.Sin(theta);

            Point bl = RotatePoint(rc.BottomLeft, center, cosTheta, sinTheta);
            Point br = RotatePoint(rc.BottomRight, center, cosTheta, sinTheta);
            Point tl = RotatePoint(rc.TopLeft, center, cosTheta, sinTheta);
            Point tr = RotatePoint(rc.TopRight, center, cosTheta, sinTheta);


            // Negating sine gives the inverse rotation, which brings the viewport corners into the
            // unrotated frame of rc; the labels swap top and bottom because screen Y points down.
            Point vbl = RotatePoint(viewport.TopLeft, center, cosTheta, -sinTheta);
            Point vbr = RotatePoint(viewport.TopRight, center, cosTheta, -sinTheta);
            Point vtl = RotatePoint(viewport.BottomLeft, center, cosTheta, -sinTheta);
            Point vtr = RotatePoint(viewport.BottomRight, center, cosTheta, -sinTheta);


            if (IsPointInsideRect(viewport, bl))
                result.Add(bl);

            if (IsPointInsideRect(viewport, br))
                result.Add(br);

            if (IsPointInsideRect(viewport, tl))
                result.Add(tl);

            if (IsPointInsideRect(viewport, tr))
                result.Add(tr);

            // The original viewport corner is added, not its rotated copy, so that every entry in
            // result stays in screen coordinates.
            if (IsPointInsideRect(rc, vbl))
                result.Add(viewport.TopLeft);

            if (IsPointInsideRect(rc, vbr))
                result.Add(viewport.TopRight);

            if (IsPointInsideRect(rc, vtl))
                result.Add(viewport.BottomLeft);

            if (IsPointInsideRect(rc, vtr))
                result.Add(viewport.BottomRight);


            // Edge crossings add the points where the rotated area leaves the viewport even when
            // neither shape holds a corner of the other.
            GetIntersectionPoint(viewport, bl, br, result);
            GetIntersectionPoint(viewport, br, tr, result);
            GetIntersectionPoint(viewport, tr, tl, result);
            GetIntersectionPoint(viewport, tl, bl, result);

            int count = result.Count;

            // Two or fewer points cannot enclose any area, so the overlap counts as invisible.
            if (count <= 2)
            {
                return null;
            }

            // Each candidate is rotated back into the baseline frame, where only its X matters as
            // a position along the line.
            double min = RotatePoint(result[0], center, cosTheta, -sinTheta).X;
            double max = min;
            for (int i = 1; i < count; i++)
            {
                double value = RotatePoint(result[i], center, cosTheta, -sinTheta).X;
                if (value < min)
                    min = value;
                else if (value > max)
                    max = value;
            }

            // The range is clipped to the baseline ends, since crossings on the rectangle sides
            // can fall beyond them.
            min = Math.Max(min, baselinePt1.X);
            max = Math.Min(max, baselinePt2.X);

            // A zero-length range has nothing to draw, so it is reported as not visible.
            if (min == max)
                return null;

            return new Tuple<double, double>(min, max);
        }

        // This method does a binary search in the allPoints list and returns the index of the
        // last point whose X lies before the desired position.
        public static int FindPositionIndex(Point[] allPoints, double desiredPosition)
        {
            int totalPoints = allPoints.Length;

            // Positions outside the X range clamp to the first or last index; an empty array
            // throws here.
            if (desiredPosition <= allPoints[0].X)
                return 0;
            else if (desiredPosition > allPoints[totalPoints - 1].X)
                return totalPoints - 1;

            int start = 0;
            int end = allPoints.Length;
            int mid = 0;

            // do a binary search until found the desired position
            while (start < end)
            {
                // This is a lower-bound search: start ends on the first point whose X is not below
                // desiredPosition, and the index before it is returned.
                mid = (int)Math.Floor((start + end) / 2.0);
                if (allPoints[mid].X < desiredPosition)
                    start = mid + 1;
                else
                    end = mid;
            }
            return Math.Max(0, start - 1);
        }
        
        private static bool IsPointInsideRect(Rect rect, Point pt)
        {
            return (pt.X >= rect.Left && pt.X <= rect.Right && pt.Y >= rect.Top && pt.Y <= rect.Bottom);
        }
        private static void GetIntersectionPoint(Rect rect, Point l2p1, Point l2p2, List<Point> intersectionList)
        {
            GetIntersectionPoint(rect.TopLeft, rect.TopRight, l2p1, l2p2, intersectionList);
            GetIntersectionPoint(rect.TopRight, rect.BottomRight, l2p1, l2p2, intersectionList);
            GetIntersectionPoint(rect.BottomRight, rect.BottomLeft, l2p1, l2p2, intersectionList);
            GetIntersectionPoint(rect.BottomLeft, rect.TopLeft, l2p1, l2p2, intersectionList);
        }
        private static void GetIntersectionPoint(Point l1p1, Point l1p2, Point l2p1, Point l2p2, List<Point> intersectionList)
        {
            double A1 = l1p2.Y - l1p1.Y;
            double B1 = l1p1.X - l1p2.X;
            double C1 = A1 * l1p1.X + B1 * l1p1.Y;

            double A2 = l2p2.Y - l2p1.Y;
            double B2 = l2p1.X - l2p2.X;
            double C2 = A2 * l2p1.X + B2 * l2p1.Y;

            // A zero denominator means the two lines are parallel or coincident, and no single
            // crossing point exists.
            double denominator = A1 * B2 - A2 * B1;

            if (denominator == 0)
                return;

            double intersectX = (B2 * C1 - B1 * C2) / denominator;
            double intersectY = (A1 * C2 - A2 * C1) / denominator;

            // The crossing of the infinite lines is kept only when it lies on both segments,
            // checked within Epsilon to absorb rounding.
            if (IsCollinearPointWithinSegment(intersectX, intersectY, l1p1, l1p2) &&
                IsCollinearPointWithinSegment(intersectX, intersectY, l2p1, l2p2))
                intersectionList.Add(new Point(intersectX, intersectY));
        }

        // Check whether the input point is within the min and max value of the two points
        private static bool IsCollinearPointWithinSegment(double x, double y, Point pt1, Point pt2)
        {
             return Math.Min(pt1.X, pt2.X) <= x + Epsilon && 
                    Math.Max(pt1.X, pt2.X) >= x - Epsilon && 
                 ( ( Math.Min(pt1.Y, pt2.Y) <= y + Epsilon ) && ( Math.Max(pt1.Y, pt2.Y) >= y - Epsilon ) );
        }

        // Rotate a point using the formula below:
        // xnew = (x- xcenter)*cos(theta) - (y- ycenter) * sin(theta) + xcenter
        // ynew = (x- xcenter)*sin(theta) + (y- ycenter) * cos(theta) + ycenter
        private static Point RotatePoint(Point desiredPoint, Point centerPoint, double cosTheta, double sinTheta) 
        {
            // A negated sinTheta turns this into the inverse rotation about the same center.
            return new Point( (desiredPoint.X - centerPoint.X) * cosTheta - (desiredPoint.Y - centerPoint.Y) * sinTheta + centerPoint.X,
                              (desiredPoint.X - centerPoint.X) * sinTheta + (desiredPoint.Y - centerPoint.Y) * cosTheta + centerPoint.Y);
        }
    }
}
