/*
 * Assigns display colors to objects: a stored nonzero color wins, and otherwise the object id is
 * wrapped into a process-wide color table. The static constructor fills a default table of opaque
 * colors and activates it, so GetColor works before any other call. SetColorTable later swaps the
 * active table for all callers, and GetColorTable exposes that same array, which
 * ExperimentObjectColors reads for its dialog colors. Instances only carry an object's id, color
 * and optional parent data as public fields.
 */
namespace calnera.objectstore
{
    /// <summary>
    /// Provides access for the object color of an object.
    /// </summary>
    public class ObjectColor
    {
        public const int InvalidColor = unchecked((int)~0x555555);

        /// <summary>
        /// Plain data holder; none of the static methods below read these fields.
        /// </summary>
        public long Id;
        public int Color;

        /// <summary>
        /// The parent values are nullable, so an object without a parent can leave them unset.
        /// </summary>
        public long? ParentId;
        public int? ParentType;
        public int? ParentColor;

        /// <summary>
        /// 0xFF000000 does not fit an int, so unchecked reinterprets it. Every color built with it
        /// has alpha 255 and is therefore a negative int.
        /// </summary>
        private const int ALPHA_MASK = unchecked((int)0xff000000);

        /// <summary>
        /// Built once by the static constructor and used as the fallback when SetColorTable
        /// receives null.
        /// </summary>
        private static int[] s_defaultColorTable;
        /// <summary>
        /// Shared by every GetColor call in the process; this class replaces it as a whole and
        /// never edits it in place.
        /// </summary>
        private static int[] s_activeColorTable;

        /// <summary>
        /// With no stored color, the table choice alone decides the result.
        /// </summary>
        public static int GetColor(long objectId) => GetColor(objectId, 0);

        public static int GetColor(long objectId, int dbColor)
        {
            // Zero means no stored color; any other value, even one without alpha, is returned
            // unchanged.
            if (dbColor != 0)
                return dbColor;

            // Ids map to the table starting at one: id 1 gives index 0, id 2 gives index 1, and id
            // 0 gives Abs(-1) = 1. The long is truncated to int before Abs, so ids beyond the int
            // range wrap, and a truncated value of int.MinValue makes Math.Abs throw
            // OverflowException.
            var index = System.Math.Abs((int)(objectId - 1)); 
            // Reading the field once keeps the length and the indexed array the same even if
            // SetColorTable swaps tables in between. An empty table would make the modulo throw
            // DivideByZeroException.
            var colors = s_activeColorTable;
            return colors[index % colors.Length];
        }

        /// <summary>
        /// Null arguments become zero, so a null color falls back to the table, and a null id picks
        /// the same entry as id 0, which is index 1.
        /// </summary>
        public static int GetColor(long? objectId, int? dbColor) =>
            GetColor(objectId.GetValueOrDefault(), dbColor.GetValueOrDefault());

        /// <summary>
        /// Keeps the low byte of alpha and the low 24 RGB bits of color. SetAlpha(128, 0xFF112233)
        /// gives 0x80112233, and an alpha of 300 contributes only 300 &amp; 0xFF = 44.
        /// </summary>
        public static int SetAlpha(int alpha, int color)
        {
            var a = (uint)(alpha & 0x000000ff);
            var c = (uint)(color & 0x00ffffff);
            // The alpha byte is shifted as a uint and then reinterpreted, so alpha values of 128
            // or more produce a negative int without overflow.
            return (int)(a << 24) | (int)c;
        }

        /// <summary>
        /// Passing null restores the default table. The given array is kept by reference, so later
        /// changes the caller makes to it show up in GetColor.
        /// </summary>
        public static void SetColorTable(int[] table)
        {
            s_activeColorTable = table ?? s_defaultColorTable;
        }

        /// <summary>
        /// Returns the active array itself, not a copy, so writes to it change the colors every
        /// caller gets.
        /// </summary>
        public static int[] GetColorTable() => s_activeColorTable;

        /// <summary>
        /// Uses the same packing as in ClassificationColors: red in bits 16 to 23, green in bits 8
        /// to 15, blue in the low byte, and alpha 255. Red and green are not masked, so only inputs
        /// from 0 to 255 keep the channels apart; ToColor(255, 25, 255) gives 0xFF19FFFF.
        /// </summary>
        private static int ToColor(int r, int g, int b)
        {
            return (r << 16) | (g << 8) | (b & 0xff) | ALPHA_MASK;
        }

        static ObjectColor()
        {
            // The order of this table fixes which color each object id receives, so inserting or
            // reordering entries recolors existing objects that have no stored color.
            s_defaultColorTable = new[]
            {
                ToColor(255,  25, 255),
                ToColor(  0, 147, 147),
                ToColor( 88,   0, 199),
                ToColor( 20,  75,   0),
                ToColor(  0, 188,   1),
                ToColor(255, 159,  98),
                ToColor(145, 144, 255),
                ToColor( 93,   0,  63),
                ToColor(  0, 255, 214),
                ToColor(255,   0,  95),
                ToColor(156,  64,   0),
                ToColor(  0,  73,  96),
                ToColor(140, 136,  74),
                ToColor( 82, 207, 255),
                ToColor(207, 152, 186),
                ToColor(157,   0, 177),
                ToColor(191, 211, 152),
                ToColor(  0, 107, 210),
                ToColor(163,  51,  91),
                ToColor( 88,  70,  43),
                ToColor(107, 255, 102),
                ToColor(  0, 132,  65),
                ToColor( 92,  16,   0),
                ToColor(  0,   0, 143),
                ToColor(240,  81,   0),
                ToColor(182, 114, 100),
                ToColor( 76, 190, 141),
                ToColor(148,  60, 255),
                ToColor( 82,  54, 100),
                ToColor(110, 132, 165),
                ToColor(175, 105, 192),
                ToColor(208, 184, 255),
                ToColor(255, 211, 190),
                ToColor(212, 255, 237),
                ToColor(255, 123, 137),
                ToColor( 96,  98,   0),
                ToColor(222,   0, 157),
                ToColor(  0, 159, 249),
                ToColor(197, 120,   1),
                ToColor(  0,   1, 255),
                ToColor(197,   1,  29),
                ToColor(190, 163, 136),
                ToColor( 98,  90, 157),
                ToColor(255, 144, 255),
                ToColor(160, 205,   0),
                ToColor(107,  59,  73),
                ToColor(101, 144,   0),
                ToColor(149, 215, 214),
                ToColor( 18, 112, 141),
                ToColor(255, 195, 239),
                ToColor(195, 102, 146),
                ToColor(140,   0,  30),
                ToColor(138, 177,  93),
                ToColor(135,  98,  59),
                ToColor(183, 209, 245),
                ToColor(163, 153, 193),
                ToColor( 16, 189, 193),
                ToColor(255, 102, 194),
                ToColor( 48,  57, 118),
                ToColor( 94,  63, 255),
                ToColor(197, 135, 255),
                ToColor(195,   0, 255),
                ToColor(  0,  80,  57),
                ToColor(139,   3, 110),
                ToColor(127, 229, 159),
                ToColor(151,  78, 136),
                ToColor(110,   0, 159),
                ToColor(130, 170, 209),
                ToColor(100, 150, 109),
                ToColor(204,  76,  87),
                ToColor( 66,   0, 124),
                ToColor(255, 172, 180),
                ToColor(136, 119, 190),
                ToColor(144,  86,  89),
                ToColor(109,  52,   0),
                ToColor( 93, 116,  74),
                ToColor(  0, 246, 255),
                ToColor( 96, 116, 255),
                ToColor( 84,   0,  98),
                ToColor(  0, 169,  83),
                ToColor(137,  79, 175),
                ToColor(219, 182, 107),
                ToColor( 16, 144, 184),
                ToColor(230, 121,  85),
                ToColor( 42, 106,   0),
                ToColor(255, 165,   4),
                ToColor(  2, 220,  95),
                ToColor(147, 109,   0),
                ToColor(247,   0,  29),
                ToColor(195,  50, 190),
                ToColor(  2,  85, 148),
                ToColor(192,  93,  39),
                ToColor(  0, 125, 102),
                ToColor(156, 149,   0),
                ToColor(248, 125,   0),
                ToColor(105, 165, 154),
                ToColor(184, 245,   0),
                ToColor(132,  56,  45),
                ToColor(214, 144, 141),
                ToColor(209,   0,  98),
                ToColor(197, 241, 255),
                ToColor(163, 180, 255),
                ToColor( 90, 124, 130),
                ToColor(105,  26,  42),
                ToColor(186, 150,  73),
                ToColor(114,  79,   0),
                ToColor(  0, 216, 189),
                ToColor(120,  53, 126),
                ToColor(157, 133, 109),
                ToColor(215, 124, 206),
                ToColor(254,  85,  81),
                ToColor(  0,  96, 100),
                ToColor(238,  85, 137),
                ToColor( 23, 176, 218),
                ToColor(187, 255, 192),
                ToColor(126,   0, 220),
                ToColor(255, 150, 208),
                ToColor( 73,  65,   0),
                ToColor(216,  90, 255),
                ToColor(176,  33, 135),
                ToColor(163, 110, 255),
                ToColor( 64,  71, 177),
                ToColor( 49,   0, 186),
                ToColor( 14, 103,  55),
                ToColor(137,   0,  68),
                ToColor(  0, 158, 125),
                ToColor(125, 174,   0),
                ToColor(158, 224, 110),
                ToColor(154, 255, 245),
                ToColor(171,  62,  51),
                ToColor(103, 153, 169),
                ToColor(146, 116, 156),
                ToColor(106,  80, 124),
                ToColor( 77, 131, 204),
                ToColor(160,  25,   0),
                ToColor(170, 117,  64),
                ToColor( 91,  59, 145),
                ToColor( 91, 227,   0),
                ToColor(205, 156, 223),
                ToColor(235, 177, 149),
                ToColor(  0, 140,   1),
                ToColor(204,  57,   2),
                ToColor(175, 176, 117),
                ToColor(156, 104, 129),
                ToColor( 97,  42,  85),
                ToColor(167, 229, 200),
                ToColor(129, 186, 199),
                ToColor(254, 219, 232),
                ToColor(120, 123,  19),
                ToColor(101,  94,  51),
                ToColor(217,  85, 183),
                ToColor(200, 139,  98),
                ToColor(115,  97, 214),
                ToColor(227, 126, 166),
                ToColor(222, 203, 238),
                ToColor(132,  57, 100),
                ToColor(213, 110, 121),
                ToColor(158,   3, 224),
                ToColor(175,   0,  58),
                ToColor(117,  76,  61),
                ToColor( 89, 127, 109),
                ToColor(139, 229, 255),
                ToColor(125,  33,   0),
                ToColor(133, 147, 204),
                ToColor(179, 134, 184),
                ToColor(116, 164, 254),
                ToColor(126, 193, 175),
                ToColor(162,  91,   3),
                ToColor( 26,  70, 255),
                ToColor(255,   0, 202),
                ToColor(215, 236, 199),
                ToColor(115, 108, 145),
                ToColor(  0, 255, 150),
                ToColor(114, 201, 120),
                ToColor( 80, 124,  40),
                ToColor(160,  88,  60),
                ToColor( 68,  81, 128),
                ToColor(194,  65, 126),
                ToColor(225, 149,  58),
                ToColor(240, 178, 255),
                ToColor(176, 158, 238),
                ToColor(255,   0, 148),
                ToColor(116, 151,  74),
                ToColor(214, 171, 175),
                ToColor(101,  43,  29),
                ToColor(253, 150, 133),
                ToColor(  0, 215, 232),
                ToColor(243, 190,   0),
                ToColor(164,  87, 221),
                ToColor(  9, 120, 123),
                ToColor( 54,  91, 112),
                ToColor(176,  88, 108),
                ToColor(102, 114, 176),
                ToColor(191, 129, 149),
                ToColor(127, 190, 255),
                ToColor(115,   0, 117),
                ToColor(  0,  60, 158),
                ToColor(100,  67, 195),
                ToColor(113, 200,  65),
                ToColor( 74,   0, 250),
                ToColor(  0, 220, 157),
                ToColor(170, 177,   2),
                ToColor(199, 174, 206),
                ToColor(131,  74,  29),
                ToColor(255, 104, 237),
                ToColor(  0, 181, 158),
                ToColor(116,  77, 103),
                ToColor(171, 131,   6),
                ToColor(218,  90,  65),
                ToColor(173, 197, 203),
                ToColor(64,   85,   0),
                ToColor(255, 194, 132),
                ToColor(220,  27,  68),
                ToColor(168, 131, 209),
                ToColor( 17, 101,  82),
            };

            // Activating the default here means s_activeColorTable is never null after type
            // initialization.
            SetColorTable(s_defaultColorTable);
        }
    }
}
