/*
 * Computes an equivalent ellipse for segment objects. CreateInstance accepts only a SegmentObject
 * with at least one geometry, projects its region mask along Z and passes it to CalculateFeature.
 * CalculateFeature sums pixel counts, coordinates and their products over every scan line. From
 * those sums it derives the centroid and second central moments, and from the moments the centre,
 * orientation and axis lengths.
 */
using System;
using System.Threading;

using calnera.objectstore.features;
using calnera.objectstore.regionmask;
using calnera.ImageAbstraction;

namespace calnera.objectstore.featureprovider
{
    public class EquivalentEllipsePixelFeatureDescriptor : FeatureDescriptor<EquivalentEllipsePixelFeature>
    {
        public const string ID = "calnera.analysis.features.equivalent-ellipse-pixel";

        public EquivalentEllipsePixelFeatureDescriptor()
            : base(ID, "Equivalent Ellipse (Pixel)")
        {
            Categories = [ "Advanced" ];
        }

        public override string Group => "Segments";

        public override ObjectParts GetRequiredParts()
        {
            return ObjectParts.Geometry; // Segments only;
        }

        /// <summary>
        /// Only object type ID 30 is accepted; every other byte value returns false.
        /// </summary>
        public override bool IsObjectSupported(Byte objectTypeID)
        {
            if (objectTypeID == 30)
                return true;

            return false;
        }

        public override EquivalentEllipsePixelFeature? CreateInstance(IFeatureContext context, long objectId, CancellationToken token)
        {
            // A missing object, an object of another type, or a segment with no geometries yields
            // null instead of an exception, so callers must handle a feature that is absent.
            if (context.GetObject(objectId) is not SegmentObject segment)
            {
                return null;
            }

            if (segment.Geometries == null || segment.Geometries.Count == 0)
            {
                return null;
            }

            RegionMask mask = RegionMaskOperations3D.ZProjection(segment.GetRegionMask());
            PixelSize pixelSize = PixelSize.Default;

            return CalculateFeature(mask, pixelSize, token);
        }

        /// <summary>
        /// Rows Bounds.Y1 through Bounds.Y2 are scanned inclusively; each pixel index on a row is
        /// scaled by pixelSize.X and the row index by pixelSize.Y. An empty mask, or a token
        /// cancelled by the time the scan ends, gives null, because the token is checked only after
        /// the whole scan.
        /// </summary>
        internal static EquivalentEllipsePixelFeature? CalculateFeature(RegionMask mask, PixelSize pixelSize, CancellationToken token)
        {
            double nPixels = 0;

            double sumX = 0;
            double sumY = 0;

            double sumXY = 0;
            double sumXX = 0;
            double sumYY = 0;

            for (Int32 iLine = mask.Bounds.Y1; iLine <= mask.Bounds.Y2; iLine++)
            {
                Double yCurrent = iLine * pixelSize.Y;

                foreach (Int32 iPixel in mask.GetScanLineAt(iLine))
                {
                    Double xCurrent = iPixel * pixelSize.X;

                    nPixels += 1;

                    sumX += xCurrent;
                    sumY += yCurrent;

                    sumXX += (xCurrent * xCurrent);
                    sumXY += (xCurrent * yCurrent);
                    sumYY += (yCurrent * yCurrent);
                }
            }

            if (nPixels == 0 || token.IsCancellationRequested)
                return null;

            double x = sumX / nPixels;
            double y = sumY / nPixels;

            // These are population moments: mean of squares minus squared mean. covXY is stored
            // doubled, so bc below is twice the covariance.
            double covXX = (sumXX / nPixels) - x * x;
            double covXY = 2 * ((sumXY / nPixels) - x * y);
            double covYY = (sumYY / nPixels) - y * y;

            // Rotation angle
            double ad = covXX - covYY;
            double bc = covXY;

            // Example with unit pixel size and pixels at (0,0) and (1,0): x=0.5, covXX=0.25,
            // covYY=0, covXY=0, so phi=0, r=0.25, majorAxis=sqrt(2*0.5)=1 and minorAxis=0.
            double phi = 0.5 * Math.Atan2(bc, ad);
            double r = Math.Sqrt(bc * bc + ad * ad);

            // Ellipse axes length (equivalent to covariance matrix eigenvalues)
            double majorAxis = Math.Sqrt(2 * (covXX + covYY + r));
            // The covariance eigenvalues are (covXX+covYY±r)/2, so each axis is twice the square
            // root of one eigenvalue. A one-pixel-thick line gives a minor axis of zero.
            double minorAxis = Math.Sqrt(2 * (covXX + covYY - r));

            return new EquivalentEllipsePixelFeature()
            {
                X = x,
                Y = y,
                Angle = calnera.units.Angle.RadiansHalfAngle(phi).Value,
                MajorAxis = majorAxis,
                MinorAxis = minorAxis
            };
        }
    }
}
