using System.Windows.Forms;

namespace calnera.browser.util
{
    /// <summary>The modifier keys that change what a viewer's tools do (2D draw tools, 4D selection), and whether they are held now.</summary>
    public static class ModifierKeys
    {
        /// <summary>Held while the mouse wheel turns: the brush grows or shrinks instead of the view zooming.</summary>
        public const Keys BrushSize = Keys.Control;

        /// <summary>True while all the given modifiers are held.</summary>
        public static bool IsKeyPressed(Keys modifiers)
        {
            return (Control.ModifierKeys & modifiers) == modifiers;
        }
    }
}
