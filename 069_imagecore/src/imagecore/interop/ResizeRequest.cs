using System;
using System.Drawing;
using System.Runtime.InteropServices;
using calnera.ImageAbstraction;

namespace imagecore.interop
{
    /// <summary>
    /// Lengths are validated in MultiInterpolator against width times height times
    /// InterleavedComponentCount.
    /// </summary>
    public record ResizeRequest
    {
        /// <summary>
        /// Gets the <see cref="PixelType"/> of <see cref="SourceData"/> and <see cref="TargetData"/>.
        /// </summary>
        public required PixelType PixelType { get; init; }

        /// <summary>
        /// Gets the size of the source image's width or height.
        /// </summary>
        public required Size SourceSize { get; init; }

        /// <summary>
        /// Gets the source data to resize.
        /// </summary>
        /// <remarks>
        /// Needs to be an Array of <see cref="byte"/>, <see cref="ushort"/>, <see cref="uint"/> or <see cref="float"/>.
        /// Please pay attention to the length of the being passed-in arrays.
        /// In multi-component images, e.g. such with two colour channels, the length of this array must accommodate the total uncropped width x height x number of colour channels of the source image.
        /// The data buffer will be modified in case any radome pixels need to be recreated.
        /// </remarks>
        public required Array SourceData { get; init; }

        /// <summary>
        /// The size of the target image's width or height.
        /// </summary>
        public required Size TargetSize { get; init; }

        /// <summary>
        /// The target buffer to append to.
        /// </summary>
        /// <remarks>
        /// Needs to be an Array of <see cref="byte"/>, <see cref="ushort"/>, <see cref="uint"/> or <see cref="float"/>.
        /// Please pay attention to the length of the being passed-in arrays.
        /// In multi-component images, e.g. such with two colour channels, the length of this array must accommodate the total uncropped width x height x number of colour channels of the target image.
        /// </remarks>
        public required Array TargetData { get; init; }

        /// <summary>
        /// Gets the interpolation method to use.
        /// </summary>
        public required Interpolation InterpolationMethod { get; init; }

        /// <summary>
        /// Gets the number of pixels to skip in terms of interleaved components in order to get to the next pixel.
        /// </summary>
        /// <remarks>
        /// Is one in most cases, defines how many colour channels the image has.
        /// </remarks>
        public int InterleavedComponentCount { get; init; } = 1;

        /// <summary>
        /// Gets the left border of the area to resize / of the source image.
        /// </summary>
        public double LeftBorder { get; init; }

        /// <summary>
        /// Gets the top border of the area to resize / of the source image.
        /// </summary>
        public double TopBorder { get; init; }

        /// <summary>
        /// Gets the right border of the area to resize / of the source image.
        /// </summary>
        public double RightBorder { get; init; }

        /// <summary>
        /// Gets the bottom border of the area to resize / of the source image.
        /// </summary>
        public double BottomBorder { get; set; }
    }
}
