using calnera.browser;
using calnera.ImageAbstraction;
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Colocalization.data
{
    /// <summary>
    /// Contains the values set by a user (aka the <c>AnalyzeDialog</c>) and provides a couple frequently used shortcuts as extension or utility methods.
    /// </summary>
    internal record SourceRegion
    {
        public SourceRegion( Document? document, IImage5D? image )
        {
            Document = document;
            // A null image is allowed. The derived sizes then fall back to 0 or to -1 ranges.
            Scope = image;

            var sizeC = image != null ? image.Bounds.SizeC : 0;
            // Default channels: with 0 channels X=0 and Y=1, with 1 channel X=0 and Y=1, with 3
            // channels X=1 and Y=2.
            ChannelX = Math.Max( 0, sizeC - 2 );
            ChannelY = Math.Max( 1, sizeC - 1 );

            // Called with the image even when it is null.
            Channels = ChannelLabelProvider.GetChannelDescriptors( image );
        }

        public Document? Document { get; }

        public IImage5D? Scope { get; }

        /// <summary>
        /// A simple list of the scope's channels that simplifies the use of channels.
        /// </summary>
        public ChannelDescriptor[] Channels { get; }

        /// <summary>
        /// The first Z-plane of the inclusive Z-range to analsyse or -1 to analyse all planes ("Current Plane" or "All Planes").
        /// </summary>
        public int Z1 { get; init; }

        /// <summary>
        /// The last Z-plane of the inclusive Z-range to analsyse or -1 to analyse all planes ("Current Plane" or "All Planes").
        /// </summary>
        public int Z2 { get; init; }

        /// <summary>
        /// The first frame of the inclusive time (T) range to analsyse or -1 to analyse all frames ("Current Plane" or "All Planes").
        /// </summary>
        public int T1 { get; init; }

        /// <summary>
        /// The last frame of the inclusive time (T) range to analsyse or -1 to analyse all frames ("Current Plane" or "All Planes").
        /// </summary>
        public int T2 { get; init; }

        // derived properties

        public int MaxZ { get { return Scope != null ? Scope.Bounds.SizeZ -1: 0; } } // used to init spin controls
        public int MaxT { get { return Scope != null ? Scope.Bounds.SizeT -1: 0; } } // used to init spin controls

        /// <summary>
        /// Size of the range of the Z planes the user selected.
        /// </summary>
        public int SizeZ
        {
            get
            {
                // A Z2 of -1 marks invalid data and gives size 0. Example: Z1=2, Z2=4 gives 3
                // planes.
                if (Z2 == -1 )
                {
                    return 0;
                }
                else
                {
                    return Z2 - Z1 + 1;
                }
            }
        }

        /// <summary>
        /// Size of the range of the time frames the user selected.
        /// </summary>
        public int SizeT
        {
            get
            {
                // Same rule as SizeZ. Example: T1=0, T2=0 gives 1 frame.
                if (T2 == -1)
                {
                    return 0;
                }
                else
                {
                    return T2 - T1 +1;
                }
            }
        }

        /// <summary>
        /// An optional 2D bounding rectangle to limit analsyis to a rectangular region of interest (<c>analyze ROI</c>).
        /// </summary>
        public Rectangle Bounds { get; init; }

        /// <summary>
        /// Selected channel for X-channel, 1st channel in data scattergram
        /// </summary>
        public int ChannelX { get; init; }

        /// <summary>
        /// Selected channel for Y-channel, 2nd channel in data scattergram
        /// </summary>
        public int ChannelY { get; init; }


        public SourceRegion WithScopeRange()
        {
            if (Scope == null) // if data is invalid, -1.. -1
            {
                // The -1 ranges make SizeZ and SizeT return 0.
                return this with { Z1 = -1, Z2 = -1, T1 = -1, T2 = -1 };
            }

            return this with { Z1 = 0, Z2 = Scope.Bounds.SizeZ - 1, T1 = 0, T2 = Scope.Bounds.SizeT - 1 };
        }

        public SourceRegion WithFrameRange(int t)
        {
            if (Scope == null) // if data is invalid, -1.. -1
            {
                return this with { Z1 = -1, Z2 = -1, T1 = -1, T2 = -1 };
            }

            // The Z range uses the plane count of frame t, which can differ between frames.
            return this with { T1 = t, T2 = t, Z1 = 0, Z2 = Scope.GetSizeZ( t ) - 1 };
        }

        public SourceRegion WithPlaneFrame(int z, int t)
        {
            // No Scope check: z and t are taken as given.
            return this with { T1 = t, T2 = t, Z1 = z, Z2 = z };
        }

        public SourceRegion WithScopeBounds()
        {
            if (Scope == null) // if data is invalid, -1.. -1
            {
                return this with { Bounds = Rectangle.Empty };
            }

            // The analysis area falls back to the full 2D extent of the image.
            return this with { Bounds = Scope.Bounds.Bounds2D };
        }
    }
}
