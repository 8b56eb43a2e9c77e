using System;

namespace calnera.ipl
{
    /// <summary>
    /// Represents options for image smoothing.
    /// </summary>
    public class IplMLSmoothingOptions
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="IplMLSmoothingOptions"/> class with the specified parameters.
        /// </summary>
        /// <param name="smoothingSigma">The sigma value for Gaussian smoothing. Must be greater than 0.</param>
        /// <param name="width">The width of the filter. Must be greater than 0.</param>
        /// <param name="height">The height of the filter. Must be greater than 0.</param>
        /// <param name="offsetX">The X coordinate of the filter center.</param>
        /// <param name="offsetY">The Y coordinate of the filter center.</param>
        /// <exception cref="ArgumentException">Thrown when width or height is not greater than 0.</exception>
        public IplMLSmoothingOptions(float smoothingSigma, int width, int height, int offsetX, int offsetY)
        {
            // Width and height are checked here and nowhere else, because the properties have no
            // setters and cannot change after construction. SmoothingSigma is stored without any
            // check. A sigma of zero or less still builds an instance.
            if (width <= 0 || height <= 0)
                throw new ArgumentException("smoothingOptions Width and Height must be greater than 0.");

            // Each argument is copied into a get-only property, so an instance keeps the values it
            // was given for its whole life.
            SmoothingSigma = smoothingSigma;
            Width = width;
            Height = height;
            OffsetX = offsetX;
            OffsetY = offsetY;
        }

        // \brief The sigma for the smoothing Gaussian, must be greater than 0
        public float SmoothingSigma { get; }
        // \brief The X coordinates of the filter center
        public int OffsetX { get; }
        // \brief The Y cooreinates of the filter center
        public int OffsetY { get; }
        // \brief The width of the filter. Must be greater than 0
        public int Width { get; }
        // \brief The height of the filter. Must be greater than 0
        public int Height { get; }
    }
}
