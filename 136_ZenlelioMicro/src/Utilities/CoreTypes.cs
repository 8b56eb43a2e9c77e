using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Zenlelio.Micro.Interfaces;

namespace Zenlelio.Micro
{
    /// <summary>
    /// The progress of a long operation.
    /// </summary>
    public sealed class ProgressInfo
    {
        public static readonly ProgressInfo Zero = new ProgressInfo(0, string.Empty, DateTime.MinValue, null, null);

        public ProgressInfo(double percentComplete, string message, DateTime startTime, TimeSpan? remainingTime, object state)
        {
            PercentComplete = percentComplete;
            Message = message;
            StartTime = startTime;
            RemainingTime = remainingTime;
            State = state;
        }

        public double PercentComplete { get; }

        public string Message { get; }

        public DateTime StartTime { get; }

        public TimeSpan? RemainingTime { get; }

        public object State { get; }
    }

    /// <summary>
    /// A source of progress information.
    /// </summary>
    public interface IGetProgressInfo
    {
        ProgressInfo GetProgressInfo();
    }

    /// <summary>
    /// Named values kept with an object while it lives; they are not saved.
    /// </summary>
    public interface IReadOnlyPropertyBag
    {
        bool TryGetProperty(string name, out object value);

        IEnumerable<string> PropertyNames { get; }
    }

    public interface IPropertyBag : IReadOnlyPropertyBag
    {
        void SetProperty(string name, object value);

        bool RemoveProperty(string name);
    }

    public class PropertyStore : IPropertyBag
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public IEnumerable<string> PropertyNames
        {
            get
            {
                lock (properties)
                {
                    return properties.Keys.ToArray();
                }
            }
        }

        public void SetProperty(string name, object value)
        {
            lock (properties)
            {
                properties[name] = value;
            }
        }

        public bool TryGetProperty(string name, out object value)
        {
            lock (properties)
            {
                return properties.TryGetValue(name, out value);
            }
        }

        public bool RemoveProperty(string name)
        {
            lock (properties)
            {
                return properties.Remove(name);
            }
        }
    }
}

namespace Zenlelio.Micro.Utilities
{
    /// <summary>
    /// A query on an outer object (such as the application service provider) whose result is
    /// kept until the outer object changes.
    /// </summary>
    public sealed class CachedNestedQuery<TOuter, TResult>
        where TOuter : class
    {
        private readonly Func<TOuter> outerSource;
        private readonly Func<TOuter, TResult> query;
        private readonly object sync = new object();
        private TOuter cachedOuter;
        private TResult cachedResult;
        private bool hasResult;

        /// <summary>The outer object is the application service provider.</summary>
        public CachedNestedQuery(Func<TOuter, TResult> query)
            : this(() => ApplicationServiceProvider.Instance as TOuter, query)
        {
        }

        public CachedNestedQuery(Func<TOuter> outerSource, Func<TOuter, TResult> query)
        {
            this.outerSource = outerSource;
            this.query = query;
        }

        public TResult GetResult()
        {
            TOuter outer = outerSource();
            lock (sync)
            {
                if (!hasResult || !ReferenceEquals(outer, cachedOuter))
                {
                    cachedResult = query(outer);
                    cachedOuter = outer;
                    hasResult = true;
                }

                return cachedResult;
            }
        }
    }

    public static class ApplicationServiceProviderExtensions
    {
        /// <summary>
        /// The service registered for <typeparamref name="T"/>, or default when there is no
        /// provider, no such service, or the lookup fails.
        /// </summary>
        public static T GetServiceOrIgnoreAndDefault<T>(this IApplicationServiceProvider provider)
            where T : class
        {
            try
            {
                return (provider as IServiceProvider)?.GetService(typeof(T)) as T;
            }
            catch (Exception)
            {
                return default;
            }
        }
    }
}

namespace Zenlelio.Micro.Imaging
{
    /// <summary>
    /// Flags of an image's state, such as "AcquisitionRunning".
    /// </summary>
    public class ImageState
    {
        private readonly HashSet<string> flags = new HashSet<string>(StringComparer.Ordinal);

        public bool HasFlag(string flag)
        {
            lock (flags)
            {
                return flags.Contains(flag);
            }
        }

        public void SetFlag(string flag, bool value)
        {
            lock (flags)
            {
                if (value)
                {
                    flags.Add(flag);
                }
                else
                {
                    flags.Remove(flag);
                }
            }
        }
    }

    /// <summary>Extensions of <see cref="Rectangle"/>.</summary>
    public static class RectangleExtensions
    {
        /// <summary>The area in pixels.</summary>
        public static long Area(this Rectangle rectangle)
        {
            return (long)rectangle.Width * rectangle.Height;
        }

        /// <summary>The smallest rectangle that holds both; an empty one adds nothing.</summary>
        public static System.Windows.Int32Rect Union(this System.Windows.Int32Rect rect, System.Windows.Int32Rect other)
        {
            if (!other.HasArea)
            {
                return rect;
            }
            if (!rect.HasArea)
            {
                return other;
            }
            int x = Math.Min(rect.X, other.X);
            int y = Math.Min(rect.Y, other.Y);
            return new System.Windows.Int32Rect(x, y,
                Math.Max(rect.X + rect.Width, other.X + other.Width) - x,
                Math.Max(rect.Y + rect.Height, other.Y + other.Height) - y);
        }
    }

    /// <summary>
    /// The area of a union of rectangles, used to find how much of a tile the tiles taken so
    /// far already cover. The union is kept as disjoint rectangles.
    /// </summary>
    public class CoverageCalculatorRectangle
    {
        private readonly List<Rectangle> pieces = new List<Rectangle>();

        public void AddRectangle(Rectangle rectangle)
        {
            if (rectangle.Width <= 0 || rectangle.Height <= 0)
            {
                return;
            }

            List<Rectangle> newPieces = new List<Rectangle> { rectangle };
            foreach (Rectangle existing in pieces)
            {
                List<Rectangle> next = new List<Rectangle>();
                foreach (Rectangle piece in newPieces)
                {
                    Subtract(piece, existing, next);
                }

                newPieces = next;
                if (newPieces.Count == 0)
                {
                    return;
                }
            }

            pieces.AddRange(newPieces);
        }

        /// <summary>Adds a rectangle that is expected to overlap much of the covered area.</summary>
        public void AddRectangleWhichIsKnownToCoverALotOfExistingSplitters(Rectangle rectangle)
        {
            AddRectangle(rectangle);
        }

        /// <summary>The covered area in pixels.</summary>
        public long CalcArea()
        {
            long area = 0;
            foreach (Rectangle piece in pieces)
            {
                area += (long)piece.Width * piece.Height;
            }

            return area;
        }

        /// <summary>The fraction (0..1) of the rectangle that is covered.</summary>
        public double CalcRatioOfAreaCovered(Rectangle rectangle)
        {
            return CalcRatioOfAreaCoveredAndIntersectionArea(rectangle).Item1;
        }

        /// <summary>The covered fraction of the rectangle and the covered area in pixels.</summary>
        public Tuple<double, long> CalcRatioOfAreaCoveredAndIntersectionArea(Rectangle rectangle)
        {
            long area = (long)rectangle.Width * rectangle.Height;
            if (area <= 0)
            {
                return Tuple.Create(0.0, 0L);
            }

            long covered = 0;
            foreach (Rectangle piece in pieces)
            {
                Rectangle intersection = Rectangle.Intersect(piece, rectangle);
                covered += (long)intersection.Width * intersection.Height;
            }

            return Tuple.Create((double)covered / area, covered);
        }

        private static void Subtract(Rectangle piece, Rectangle cut, List<Rectangle> result)
        {
            Rectangle overlap = Rectangle.Intersect(piece, cut);
            if (overlap.Width <= 0 || overlap.Height <= 0)
            {
                result.Add(piece);
                return;
            }

            if (overlap.Top > piece.Top)
            {
                result.Add(new Rectangle(piece.Left, piece.Top, piece.Width, overlap.Top - piece.Top));
            }

            if (overlap.Bottom < piece.Bottom)
            {
                result.Add(new Rectangle(piece.Left, overlap.Bottom, piece.Width, piece.Bottom - overlap.Bottom));
            }

            if (overlap.Left > piece.Left)
            {
                result.Add(new Rectangle(piece.Left, overlap.Top, overlap.Left - piece.Left, overlap.Height));
            }

            if (overlap.Right < piece.Right)
            {
                result.Add(new Rectangle(overlap.Right, overlap.Top, piece.Right - overlap.Right, overlap.Height));
            }
        }
    }
}
