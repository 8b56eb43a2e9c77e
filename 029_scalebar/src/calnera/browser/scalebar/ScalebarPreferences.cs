/*
 * Saves a ScalebarDesign into the root node of one shared preferences object and rebuilds a design
 * from it, with a default for each key not yet stored. Both methods must use the same keys and
 * encodings. Enums are stored as their integer ordinals and color as a packed ARGB integer. The
 * font is stored as name, size and style, and the fixed length as a number plus a unit symbol.
 */
using System;
using static calnera.Browser;
using calnera.browser.preferences;
using calnera.units;
using System.Drawing;
using System.Drawing.Text;

namespace calnera.browser.scalebar
{
    /// <summary>
    /// Manages loading and storing of the scalebar's preferences
    /// </summary>
    internal static class ScalebarPreferences
    {
        /// <summary>
        /// Fetched once when the class is first used and shared by both methods.
        /// </summary>
        private static IPreferences preferences = PreferencesService.getPreferences("com.calnera.browser.plugin.scalebar");

        // keys for all scalebar preference items
        private const String KEY_DESIGN = "Design";
        /// <summary>
        /// These strings are the stored key names, so renaming one leaves values saved earlier
        /// under the old name.
        /// </summary>
        private const String KEY_POSITION = "Position";
        private const String KEY_HEIGHT = "Height";
        private const String KEY_COLOR = "Color";
        private const String KEY_SHOWBORDER = "ShowBorder";
        private const String KEY_SHOWENDPOINTS = "ShowEndpoints";
        private const String KEY_SHOWCAPTION = "ShowCaption";
        private const String KEY_CAPTIONPOS = "CaptionPosition";
        private const String KEY_FONT = "Font";
        private const String KEY_FONTSIZE = "FontSize";
        private const String KEY_FONTSTYLE = "FontStyle";
        private const String KEY_ZOOMBEHAVIOUR = "ZoomBehaviour";
        private const String KEY_FIXEDVALUE = "FixedValue";
        private const String KEY_FIXEDSYMBOL = "FixedSymbol";

        /// <summary>
        /// Sets the scalebar configuration 
        /// </summary>
        /// <param name="design">the new scalebar configuration</param>
        public static void SetPreferences(ScalebarDesign design)
        {
            IPreferencesNode node = preferences.getRootNode();

            node.setString(KEY_DESIGN, design.Name);
            node.setInt32(KEY_POSITION, (int)design.Position);
            node.setInt32(KEY_HEIGHT, (int)design.Height);
            // ToArgb packs alpha, red, green and blue into one integer, and FromArgb unpacks it on
            // load, so transparency survives the round trip.
            node.setInt32(KEY_COLOR, design.Color.ToArgb());
            node.setBoolean(KEY_SHOWBORDER, design.ShowBorder);
            node.setBoolean(KEY_SHOWENDPOINTS, design.ShowEndpoints);

            node.setBoolean(KEY_SHOWCAPTION, design.ShowCaption);
            node.setInt32(KEY_CAPTIONPOS, (int)design.CaptionPosition);
            // Only name, size and style are kept, and the Font is rebuilt from them with the
            // constructor's default unit, points.
            node.setString(KEY_FONT, design.Font.Name);
            node.setFloat(KEY_FONTSIZE, design.Font.Size);
            node.setInt32(KEY_FONTSTYLE, (int)design.Font.Style);

            node.setInt32(KEY_ZOOMBEHAVIOUR, (int)design.ZoomBehaviour);
            node.setDouble(KEY_FIXEDVALUE, design.FixedUnitValue.NumericValue);
            node.setString(KEY_FIXEDSYMBOL, design.FixedUnitValue.Symbol);
        }

        /// <summary>
        /// Gets the scalebar configuration
        /// </summary>
        /// <returns>a ScalebarDesign containing all setting according to preferences or defaults if not defined yet</returns>
        public static ScalebarDesign GetPreferences()
        {
            ScalebarDesign result = new ScalebarDesign();
            IPreferencesNode node = preferences.getRootNode();

            // With nothing stored, the defaults are name "Custom", bottom right, height 1, white,
            // border shown and endpoints hidden.
            result.Name = node.getString(KEY_DESIGN, "Custom");
            // Casting an integer to an enum does no range check, so a stored number outside the
            // members yields an undefined value rather than an error.
            result.Position = (ScalebarPosition)node.getInt32(KEY_POSITION, (int)ScalebarPosition.BOTTOM_RIGHT);
            result.Height = node.getInt32(KEY_HEIGHT, 1);
            result.Color = Color.FromArgb(node.getInt32(KEY_COLOR, Color.White.ToArgb()));
            result.ShowBorder = node.getBoolean(KEY_SHOWBORDER, true);
            result.ShowEndpoints = node.getBoolean(KEY_SHOWENDPOINTS, false);

            result.ShowCaption = node.getBoolean(KEY_SHOWCAPTION, true);
            result.CaptionPosition = (CaptionPosition)node.getInt32(KEY_CAPTIONPOS, (int)CaptionPosition.TOP);
            string fontName = node.getString(KEY_FONT, "Arial");
            float fontSize = node.getFloat(KEY_FONTSIZE, 12.5f);
            int fontStyle = node.getInt32(KEY_FONTSTYLE, (int)FontStyle.Regular);
            // The Font constructor throws for a size of zero or less, so the stored size must be
            // positive.
            result.Font = new System.Drawing.Font(fontName, fontSize, (FontStyle)fontStyle);

            result.ZoomBehaviour = (ZoomBehaviour)node.getInt32(KEY_ZOOMBEHAVIOUR, (int)ZoomBehaviour.DYNAMIC);
            double fixedValue = node.getDouble(KEY_FIXEDVALUE, 1.0);
            string fixedSymbol = node.getString(KEY_FIXEDSYMBOL, "mm");
            // Rebuilt as a Length measure; with nothing stored, 1.0 and "mm" apply.
            result.FixedUnitValue = new UnitValue(fixedValue, fixedSymbol, KnownMeasureInfos.Length, null);

            return result;
        }
    }
}
