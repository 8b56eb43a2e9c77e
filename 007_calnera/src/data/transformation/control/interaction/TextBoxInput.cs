/*
 * Key press handlers meant to be attached to a TextBox's KeyPress event, so only numeric bound or
 * range text can be typed. Each handler lets control characters through and tests any other typed
 * character against a one-character class; a character outside it is swallowed by marking the
 * event handled. Bounds input allows digits, comma, minus and whitespace, range input a semicolon
 * instead of the comma.
 */
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace calnera.data.transformation.control.interaction
{
    /// <summary>
    /// Key press filters that restrict the characters typed into TextBoxes holding bounds or ranges.
    /// </summary>
    class TextBoxInput
    {
        #region Fields
        public static Regex BoundsRegex = new Regex("[0-9,\\-\\s\\b]");
        public static Regex RangeRegex = new Regex("[0-9;\\-\\s\\b]");

        #endregion
        #region Methods
        public static void OnBoundsKeyPressed(object sender, KeyPressEventArgs e)
        {
            // Control characters such as Backspace or Ctrl+V skip the regex test entirely, so they
            // always reach the TextBox.
            if(!char.IsControl(e.KeyChar))
            {
                if(!BoundsRegex.IsMatch(e.KeyChar.ToString()))
                {
                    e.Handled = true;
                }
            }
        }

        public static void OnRangeKeyPress(object sender, KeyPressEventArgs e)
        {
            if(!char.IsControl(e.KeyChar))
            {
                if(!RangeRegex.IsMatch(e.KeyChar.ToString()))
                {
                    e.Handled = true;
                }
            }
        }
        #endregion
    }
}
