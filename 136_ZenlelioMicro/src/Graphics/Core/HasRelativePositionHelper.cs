using System;
using System.Windows;
using Zenlelio.Micro.Imaging;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>The handle names of elements with a rectangular outline.</summary>
    public enum GeometryHandleName
    {
        Move,
        Center,
        TopLeft,
        Top,
        TopRight,
        Right,
        BottomRight,
        Bottom,
        BottomLeft,
        Left,
    }

    /// <summary>
    /// Keeps an element at the same place relative to the image subset it is shown on: a relative
    /// position is the fraction (0 to 1) of the subset's width and height.
    /// </summary>
    public static class HasRelativePositionHelper
    {
        /// <summary>The position in the subset for the relative position; (0,0) when there is no subset.</summary>
        public static Point CalculateAbsolutePosition(SubsetBounds bounds, Point relativePosition)
        {
            if (bounds == null)
            {
                return new Point();
            }

            return new Point(bounds.StartX + (relativePosition.X * bounds.SizeX), bounds.StartY + (relativePosition.Y * bounds.SizeY));
        }

        /// <summary>The relative position of the point in the subset.</summary>
        public static Point CalculateRelativePosition(SubsetBounds bounds, Point absolutePosition)
        {
            if (bounds == null || bounds.SizeX == 0 || bounds.SizeY == 0)
            {
                return new Point();
            }

            return new Point((absolutePosition.X - bounds.StartX) / bounds.SizeX, (absolutePosition.Y - bounds.StartY) / bounds.SizeY);
        }

        /// <summary>
        /// After the subset changed: the position the element had in the old subset is taken as
        /// relative position (when there was an old subset) and handed to the element to place it in the new one.
        /// </summary>
        public static void HandleActualSubsetBoundsChanged(SubsetBounds oldBounds, Point absolutePosition, Point relativePosition, Action<Point> setWithRelativePosition)
        {
            if (oldBounds != null && oldBounds.SizeX != 0 && oldBounds.SizeY != 0)
            {
                relativePosition = CalculateRelativePosition(oldBounds, absolutePosition);
            }

            setWithRelativePosition(relativePosition);
        }
    }
}

namespace Zenlelio.Micro.Graphics
{
    /// <summary>What dragging a handle of a two-point element does: move it all or one of its ends.</summary>
    public enum HandleFlags
    {
        TRANSLATE,
        TRANSLATE_X1Y1,
        TRANSLATE_X2Y2,
    }
}
