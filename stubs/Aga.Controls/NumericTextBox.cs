// Stand-in for Aga.Controls' NumericTextBox: a text box that takes only digits (and, when
// allowed, one decimal separator and a leading minus). Only the members the calnera code calls.
using System;
using System.Globalization;
using System.Windows.Forms;

namespace Aga.Controls
{
    public class NumericTextBox : TextBox
    {
        public bool AllowDecimalSeparator { get; set; } = true;

        public bool AllowNegativeSign { get; set; } = true;

        /// <summary>The number in the box; 0 when it holds none.</summary>
        public decimal DecimalValue
        {
            get
            {
                decimal value;
                return decimal.TryParse(Text, NumberStyles.Number, CultureInfo.CurrentCulture, out value) ? value : 0m;
            }
            set { Text = value.ToString(CultureInfo.CurrentCulture); }
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            NumberFormatInfo format = CultureInfo.CurrentCulture.NumberFormat;
            string key = e.KeyChar.ToString();
            if (char.IsDigit(e.KeyChar) || char.IsControl(e.KeyChar))
                return;
            if (AllowDecimalSeparator && key == format.NumberDecimalSeparator && !Text.Contains(format.NumberDecimalSeparator))
                return;
            if (AllowNegativeSign && key == format.NegativeSign && SelectionStart == 0 && !Text.StartsWith(format.NegativeSign, StringComparison.Ordinal))
                return;
            e.Handled = true;
        }
    }
}
