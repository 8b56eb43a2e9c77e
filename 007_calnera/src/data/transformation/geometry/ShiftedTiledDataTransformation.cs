/*
 * Base for tiled transformations that move each source frame, plane and channel by an integer
 * shift before copying it. Subclasses supply the shift for one target position and the minimum and
 * maximum shifts over all positions. From these the class sizes the output, either expanded to
 * cover every shifted copy or shrunk to the region all copies share, and maps a requested output
 * box back to the source box it needs. copyRegion reads the shifted source tile and writes it to
 * the target. m_zOffset is set by createFullScopeDescription and inverseTransform and read by
 * copyRegion.
 */
using calnera.ImageAbstraction;
using calnera.data.transformation.general;
using System;
using System.Drawing;
using System.Linq;
using System.Text;

namespace calnera.data.transformation.geometry
{
    abstract class ShiftedTiledDataTransformation : TiledDataTransformation
    {
        internal int m_zOffset;
        internal int m_tOffset;

        public ShiftBoundaryHandling BoundaryHandling { get; set; }

        internal abstract void determineShifts(out int minXShift, out int minYShift, out int minZShift, out int maxXShift, out int maxYShift, out int maxZShift);
        internal abstract TripletInt determineShift(int frame, int plane, int channel);

        public override bool validateSources(StringBuilder error)
        {
            bool initialValidation = base.validateSources(error);

            // n.b. this transformation only supports analysing a range in the form "min - max"
            //      The exception is the whole plane range, which is fine.
            bool planesValid = true;
            // Starting one below the first plane lets the first iteration pass. After that, each
            // plane must be exactly one more than the one before, so 3,4,5 passes while 3,5,6 or
            // 5,4 fails.
            int previous = m_sourceRange.Planes.First - 1;
            foreach (int plane in m_sourceRange.Planes)
            {
                if (previous + 1 != plane)
                {
                    planesValid = false;
                    break;
                }
                else
                {
                    previous = plane;
                }
            }
            if (planesValid)
            {
                // A contiguous range still returns the base result, so errors from the base
                // validation still fail.
                return initialValidation;
            }

            error.AppendLine("This transformation only supports a plane range in the form \"min - max\".");
            return false;
        }

        public override bool validateParameters(StringBuilder error)
        {
            bool valid = true;
            // Only INTERSECTION is checked; every other mode passes no matter what the shifts are.
            if(BoundaryHandling == ShiftBoundaryHandling.INTERSECTION)
            {
                int minXShift;
                int minYShift;
                int minZShift;
                int maxXShift;
                int maxYShift;
                int maxZShift;
                determineShifts(out minXShift, out minYShift, out minZShift, out maxXShift, out maxYShift, out maxZShift);
                // The intersection keeps only pixels that every shifted copy covers: the lower
                // edge moves by the largest shift and the upper edge by the smallest. Left 0 and
                // Right 100 with x shifts from -5 to 10 leave 10 to 95. maxZ adds 1 because
                // Planes.Max is the last included plane, which makes it an exclusive bound like
                // Right and Bottom.
                int minX = m_sourceRange.Bounds.Left + maxXShift;
                int minY = m_sourceRange.Bounds.Top + maxYShift;
                int minZ = m_sourceRange.Planes.Min() + maxZShift;
                int maxX = m_sourceRange.Bounds.Right + minXShift;
                int maxY = m_sourceRange.Bounds.Bottom + minYShift;
                int maxZ = m_sourceRange.Planes.Max() + 1 + minZShift;
                if(maxX <= minX)
                {
                    error.AppendLine("No intersection along x-axis.");
                    valid = false;
                }
                if (maxY <= minY)
                {
                    error.AppendLine("No intersection along y-axis.");
                    valid = false;
                }
                if (maxZ <= minZ)
                {
                    error.AppendLine("No intersection along plane axis.");
                    valid = false;
                }
            }
            return valid;
        }

        internal override ScopeDescription createFullScopeDescription()
        {
            int minX = m_sourceRange.Bounds.Left;
            int minY = m_sourceRange.Bounds.Top;
            int minZ = m_sourceRange.Planes.Min();
            int maxX = m_sourceRange.Bounds.Right;
            int maxY = m_sourceRange.Bounds.Bottom;
            int maxZ = m_sourceRange.Planes.Max() + 1;
            int minXShift;
            int minYShift;
            int minZShift;
            int maxXShift;
            int maxYShift;
            int maxZShift;
            determineShifts(out minXShift, out minYShift, out minZShift, out maxXShift, out maxYShift, out maxZShift);
            // Any other boundary handling keeps the source extent unshifted.
            switch (BoundaryHandling)
            {
                // EXPAND covers the union: the lower edge moves by the smallest shift and the
                // upper edge by the largest. Left 0 and Right 100 with shifts -5 to 10 give -5 to
                // 110, a width of 115.
                case ShiftBoundaryHandling.EXPAND:
                    minX += minXShift;
                    minY += minYShift;
                    minZ += minZShift;
                    maxX += maxXShift;
                    maxY += maxYShift;
                    maxZ += maxZShift;
                    break;
                case ShiftBoundaryHandling.INTERSECTION:
                    minX += maxXShift;
                    minY += maxYShift;
                    minZ += maxZShift;
                    maxX += minXShift;
                    maxY += minYShift;
                    maxZ += minZShift;
                    break;
            }
            // Records the output's first plane in source plane numbering; copyRegion adds it to
            // every target plane.
            m_zOffset = minZ;
            Rectangle bounds = new Rectangle(minX, minY, maxX - minX, maxY - minY);
            int planes = (maxZ - minZ);
            // An empty scope yields null; for INTERSECTION this is the same case that
            // validateParameters reports.
            if (bounds.Width <= 0 || bounds.Height <= 0 || planes <= 0)
            {
                return null;
            }

            // Channel count, frame count, pixel type and pixel size come from the source
            // unchanged; only the bounds and the plane count differ.
            return new ScopeDescription("temporary", m_sourceRange.Channels.Count, m_sourceRange.Image.PixelType, m_sourceRange.Frames.Count, planes, bounds) { PixelSize = m_sourceRange.Image.PixelSize };
        }

        internal override void restrictTransformationRange()
        {
            // The clone keeps the source bounds and planes; only channels and frames are narrowed
            // to the requested result subset.
            DataTransformationRange frameRange = m_sourceRange.clone();
            frameRange.Channels = ExtractRange(m_sourceRange.Channels, m_resultSubSet.Channels);
            frameRange.Frames = ExtractRange(m_sourceRange.Frames, m_resultSubSet.Frames);

            setTransformationRange(frameRange);
        }

        internal override BoxInt inverseTransform(BoxInt volume)
        {
            int minX = volume.Lower.X;
            int minY = volume.Lower.Y;
            int minZ = volume.Lower.Z;
            int maxX = volume.Upper.X;
            int maxY = volume.Upper.Y;
            int maxZ = volume.Upper.Z;

            int minXShift;
            int minYShift;
            int minZShift;
            int maxXShift;
            int maxYShift;
            int maxZShift;
            determineShifts(out minXShift, out minYShift, out minZShift, out maxXShift, out maxYShift, out maxZShift);
            // minExtend is the z shift that moved the scope's first plane in
            // createFullScopeDescription: minZShift for EXPAND, maxZShift for INTERSECTION, and 0
            // otherwise.
            int minExtend = 0;
            switch (BoundaryHandling)
            {
                case ShiftBoundaryHandling.EXPAND:
                    minExtend += minZShift;
                    break;
                case ShiftBoundaryHandling.INTERSECTION:
                    minExtend += maxZShift;
                    break;
            }
            // The box is widened by the full spread of shifts so it holds the source data for any
            // shift. For example, x from 10 to 20 with shifts -5 to 10 needs source x 0 to 25.
            minX -= maxXShift;
            maxX -= minXShift;
            minY -= maxYShift;
            maxY -= minYShift;
            // Adding minExtend converts z to source plane numbering, then z is widened like x and
            // y. With EXPAND, z shifts -2 to 3 and a request of 0 to 4, minZ = 0 - 2 - 3 = -5 and
            // maxZ = 4 - 2 + 2 = 4.
            minZ += minExtend - maxZShift;
            maxZ += minExtend - minZShift;
            // Overwrites the offset from createFullScopeDescription, so copyRegion counts planes
            // from the requested box's lower z.
            m_zOffset = minExtend + volume.Lower.Z;

            return new BoxInt(minX, minY, minZ, maxX, maxY, maxZ);
        }

        protected override void copyRegion(IProgressMonitor monitor, Rectangle targetBounds, int targetFrame, int targetPlane, int targetChannel)
        {
            TripletInt shift = determineShift(targetFrame, targetPlane, targetChannel);
            // Shifts are scaled and then rounded with Math.Round, which rounds halves to even: a
            // shift of 5 with ScaleX 0.5 gives 2.5, which becomes 2.
            int xShift = (int)Math.Round(ScaleX * shift.X);
            int yShift = (int)Math.Round(ScaleY * shift.Y);
            int zShift = (int)Math.Round(ScaleZ * shift.Z);
            // The source tile has the same size as the target tile, moved back by the shift, so
            // target pixel x reads source x - xShift.
            Rectangle sourceBounds = new Rectangle(targetBounds.X - xShift, targetBounds.Y - yShift, targetBounds.Width, targetBounds.Height);
            // Target plane 0, m_zOffset 4, zShift 1 and ScaleZ 1 read source plane 3.
            int sourcePlane = targetPlane + (int)Math.Round(ScaleZ * m_zOffset) - zShift;
            // Target frame and channel indices are positions in m_input's Frames and Channels
            // lists, not image indices.
            int sourceFrame = m_input.Frames[targetFrame];
            int sourceChannel = m_input.Channels[targetChannel];
            // Front is inclusive and Back is exclusive; a plane outside that range writes nothing
            // for this tile.
            if (sourcePlane < m_input.Front || sourcePlane >= m_input.Back)
            {
                // target region stems from areas which are not available in the input.
                return;
            }
            // One buffer, sized to a single tile of the source pixel type, carries the data from
            // the read to the write.
            Array data = m_sourceRange.Image.PixelType.Info().CreateArray(targetBounds.Width * targetBounds.Height);
            m_input.ReadChannelData(sourceBounds, data, sourcePlane, sourceFrame, sourceChannel);
            m_output.WriteChannelData(data, targetBounds, targetPlane, targetFrame, targetChannel);
        }
    }
}
