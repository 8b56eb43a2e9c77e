using calnera.ImageAbstraction;

namespace calnera.browser.util
{
    public static partial class WellUtils
    {
        /// <summary>The zero-based row and column of a well name ("B3": row 1, column 2, see <see cref="WellPos.WellName"/>).</summary>
        public static bool WellNameToRowCol(string wellName, out int row, out int column)
        {
            WellPos position = WellPos.Parse(wellName);
            row = position.Row;
            column = position.Column;
            return !position.IsUndefined();
        }
    }
}
