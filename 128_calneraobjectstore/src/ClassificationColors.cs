/*
 * Maps an integer to one of fifteen fixed opaque ARGB colors by wrapping it into a static palette,
 * and converts the four feature value type codes to their names. The static constructor builds the
 * palette once, so GetColor and ColorCount need no setup.
 */
using System.Runtime.CompilerServices;

namespace calnera.objectstore
{
    public static class ClassificationColors
    {
        private const int ALPHA_MASK = unchecked((int)0xff000000);

        private static int[] s_classificationColor;

        public static int GetColor(int value)
        {
            // Negative values use their magnitude, so -3 and 3 both pick index 3, while 17 wraps
            // to 17 % 15 = 2. For int.MinValue, Math.Abs throws OverflowException.
            int index = System.Math.Abs(value) % s_classificationColor.Length;
            return s_classificationColor[index];
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static int ToColor(int r, int g, int b)
        {
            // Packs the channels as 0xAARRGGBB with alpha forced to 255; ToColor(70, 111, 255)
            // gives 0xFF466FFF.
            return (r << 16) | (g << 8) | (b & 0xff) | ALPHA_MASK;
        }

        static ClassificationColors()
        {
            s_classificationColor = new[]
            {
                ToColor(70,  111, 255),
                ToColor(229, 87,  29),
                ToColor(137, 175, 17),
                ToColor(192, 111, 255),
                ToColor(226, 0,   127),
                ToColor(111, 6,   123),
                ToColor(0,   225, 225),
                ToColor(223, 0,   50),
                ToColor(39,  123, 17),
                ToColor(241, 137, 175),
                ToColor(243, 194, 0),
                ToColor(0,   177, 172),
                ToColor(179, 0,   124),
                ToColor(31,  117, 129),
                ToColor(0,   225, 0),
            };
        }

        public static int ColorCount => s_classificationColor.Length;
    }

    public static class DbFeatureValueTypes
    {
        public static string ToString(int value)
        {
            switch (value)
            {
                case Int32: return nameof(Int32);
                case Int64: return nameof(Int64);
                case Double: return nameof(Double);
                case String: return nameof(String);
                // Any code outside 1 to 4 falls through to this name.
                default: return "Unknown";
            }
        }

        public const int Int32 = 1;
        public const int Int64 = 2;
        public const int Double = 3;
        public const int String = 4;
    }
}
