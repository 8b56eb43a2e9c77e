using System.Windows;

namespace Zenlelio.Micro.Graphics
{
    /// <summary>Splits a <see cref="RelativePosition"/> into its parts and finds it on a rectangle.</summary>
    public static class RelativePositionHelper
    {
        /// <summary>Left, Right or Center.</summary>
        public static RelativePosition HorizontalPart(this RelativePosition position)
        {
            if ((position & RelativePosition.Left) != 0)
            {
                return RelativePosition.Left;
            }

            if ((position & RelativePosition.Right) != 0)
            {
                return RelativePosition.Right;
            }

            return RelativePosition.Center;
        }

        /// <summary>Top, Bottom or Center.</summary>
        public static RelativePosition VerticalPart(this RelativePosition position)
        {
            if ((position & RelativePosition.Top) != 0)
            {
                return RelativePosition.Top;
            }

            if ((position & RelativePosition.Bottom) != 0)
            {
                return RelativePosition.Bottom;
            }

            return RelativePosition.Center;
        }

        /// <summary>The point of the rectangle the position names (a corner, the middle of a side or the centre).</summary>
        public static Point GetFromRect(RelativePosition position, Rect rect)
        {
            if (rect.IsEmpty)
            {
                return new Point();
            }

            double x;
            switch (position.HorizontalPart())
            {
                case RelativePosition.Left:
                    x = rect.Left;
                    break;
                case RelativePosition.Right:
                    x = rect.Right;
                    break;
                default:
                    x = rect.Left + (rect.Width / 2.0);
                    break;
            }

            double y;
            switch (position.VerticalPart())
            {
                case RelativePosition.Top:
                    y = rect.Top;
                    break;
                case RelativePosition.Bottom:
                    y = rect.Bottom;
                    break;
                default:
                    y = rect.Top + (rect.Height / 2.0);
                    break;
            }

            return new Point(x, y);
        }
    }
}
