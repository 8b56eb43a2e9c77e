using System.Windows.Controls;

namespace Vision.Wpf.Controls
{
    /// <summary>
    /// Text box for a filter text; views read its Text to filter their lists.
    /// </summary>
    public class SearchTextBox : TextBox
    {
    }
}
