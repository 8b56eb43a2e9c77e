using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Zenlelio.Micro.Utilities
{
    /// <summary>
    /// Converts property values to and from the invariant texts of the XML exchange format. A text that does
    /// not convert gives the default passed in.
    /// </summary>
    public static class PropertyConverter
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static bool GetBooleanFromString(this string value, bool defaultValue)
        {
            return XStorage.FromString(value, defaultValue);
        }

        public static string GetInvariantStringFromBoolean(this bool value) => value ? "true" : "false";

        public static double GetDoubleFromInvariantString(this string value, double defaultValue)
        {
            return double.TryParse(value, NumberStyles.Float, Inv, out var result) ? result : defaultValue;
        }

        /// <summary>The number of an invariant text; 0 when it does not parse.</summary>
        public static double GetDoubleFromInvariantString(this string value)
        {
            return GetDoubleFromInvariantString(value, 0.0);
        }

        public static string GetInvariantStringFromInt32(this int value) => value.ToString(Inv);

        public static int GetInt32FromString(this string value, int defaultValue)
        {
            return int.TryParse(value, NumberStyles.Integer, Inv, out var result) ? result : defaultValue;
        }

        public static long GetInt64FromString(this string value, long defaultValue)
        {
            return long.TryParse(value, NumberStyles.Integer, Inv, out var result) ? result : defaultValue;
        }

        /// <summary>The integers of a text separated by spaces, commas or semicolons; an empty array for none.</summary>
        public static int[] GetInt32ArrayFromInvariantString(this string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return new int[0];
            }

            return value.Split(new[] { ' ', ',', ';', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(v => int.Parse(v, NumberStyles.Integer, Inv)).ToArray();
        }

        public static string GetInvariantStringFromDouble(this double value) => value.ToString("R", Inv);

        /// <summary>The numbers of a text separated by spaces, commas or semicolons; an empty array for none.</summary>
        public static double[] GetDoubleArrayFromInvariantString(this string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return new double[0];
            }

            return value.Split(new[] { ' ', ',', ';', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(v => double.Parse(v, NumberStyles.Float, Inv)).ToArray();
        }

        public static T GetEnumFromString<T>(this string value, T defaultValue) where T : struct
        {
            return Enum.TryParse(value, true, out T result) && Enum.IsDefined(typeof(T), result) ? result : defaultValue;
        }

        public static string GetInvariantStringFromEnum<T>(this T value) where T : struct => value.ToString();

        public static Color GetColorFromInvariantString(this string value, Color defaultValue)
        {
            if (string.IsNullOrEmpty(value))
            {
                return defaultValue;
            }

            try
            {
                return (Color)ColorConverter.ConvertFromString(value);
            }
            catch (FormatException)
            {
                return defaultValue;
            }
            catch (NotSupportedException)
            {
                return defaultValue;
            }
        }

        public static Color GetColorFromString(this string value, Color defaultValue) => GetColorFromInvariantString(value, defaultValue);

        /// <summary>The colour as #AARRGGBB.</summary>
        public static string GetInvariantStringFromColor(this Color value) => value.ToString(Inv);

        /// <summary>A solid brush from a colour text; the default for an empty or unknown text.</summary>
        public static Brush GetBrushFromInvariantString(this string value, Brush defaultValue)
        {
            if (string.IsNullOrEmpty(value))
            {
                return defaultValue;
            }

            var color = GetColorFromInvariantString(value, Colors.Transparent);
            if (color == Colors.Transparent && !string.Equals(value, Colors.Transparent.ToString(Inv), StringComparison.OrdinalIgnoreCase) && !string.Equals(value, "Transparent", StringComparison.OrdinalIgnoreCase))
            {
                return defaultValue;
            }

            var brush = new SolidColorBrush(color);
            brush.Freeze();
            return brush;
        }

        /// <summary>The colour of a solid brush; an empty text for other brushes.</summary>
        public static string GetInvariantStringFromBrush(this Brush value)
        {
            return value is SolidColorBrush solid ? GetInvariantStringFromColor(solid.Color) : string.Empty;
        }

        public static Point GetPointFromString(this string value, Point defaultValue)
        {
            try
            {
                return string.IsNullOrEmpty(value) ? defaultValue : Point.Parse(value);
            }
            catch (FormatException)
            {
                return defaultValue;
            }
            catch (InvalidOperationException)
            {
                return defaultValue;
            }
        }

        public static string GetInvariantStringFromPoint(this Point value) => value.ToString(Inv);

        public static Size GetSizeFromString(this string value, Size defaultValue)
        {
            try
            {
                return string.IsNullOrEmpty(value) ? defaultValue : Size.Parse(value);
            }
            catch (FormatException)
            {
                return defaultValue;
            }
            catch (InvalidOperationException)
            {
                return defaultValue;
            }
            catch (ArgumentException)
            {
                return defaultValue;
            }
        }

        public static string GetInvariantStringFromSize(this Size value) => value.ToString(Inv);

        public static Rect GetRectFromString(this string value, Rect defaultValue)
        {
            try
            {
                return string.IsNullOrEmpty(value) ? defaultValue : Rect.Parse(value);
            }
            catch (FormatException)
            {
                return defaultValue;
            }
            catch (InvalidOperationException)
            {
                return defaultValue;
            }
            catch (ArgumentException)
            {
                return defaultValue;
            }
        }

        public static string GetInvariantStringFromRect(this Rect value) => value.ToString(Inv);

        /// <summary>Replaces the points of the collection by the points of the text ("x,y x,y ...") and returns the collection; a text that does not convert leaves it as it is.</summary>
        public static TCollection GetPointCollectionFromInvariantString<TCollection>(this string value, TCollection points) where TCollection : ICollection<Point>
        {
            if (string.IsNullOrEmpty(value) || points == null)
            {
                return points;
            }

            PointCollection parsed;
            try
            {
                parsed = PointCollection.Parse(value);
            }
            catch (FormatException)
            {
                return points;
            }
            catch (InvalidOperationException)
            {
                return points;
            }

            points.Clear();
            foreach (var point in parsed)
            {
                points.Add(point);
            }

            return points;
        }

        /// <summary>The points as "x,y x,y ...".</summary>
        public static string GetInvariantStringFromPointCollection(this IEnumerable<Point> points)
        {
            return points == null ? string.Empty : string.Join(" ", points.Select(p => p.ToString(Inv)));
        }

        /// <summary>The points as "x,y x,y ..." with the coordinates rounded to the given decimals.</summary>
        public static string GetInvariantStringFromPointCollection(this IEnumerable<Point> points, int decimals)
        {
            return points == null ? string.Empty : string.Join(" ", points.Select(p => new Point(Math.Round(p.X, decimals), Math.Round(p.Y, decimals)).ToString(Inv)));
        }

        public static Visibility GetVisibilityFromString(this string value, Visibility defaultValue) => GetEnumFromString(value, defaultValue);

        public static DateTime GetDateTimeFromRoundTripFormatString(this string value, DateTime defaultValue)
        {
            return DateTime.TryParse(value, Inv, DateTimeStyles.RoundtripKind, out var result) ? result : defaultValue;
        }

        public static string GetRoundTripFormatStringFromDateTime(this DateTime value) => value.ToString("o", Inv);
    }
}
