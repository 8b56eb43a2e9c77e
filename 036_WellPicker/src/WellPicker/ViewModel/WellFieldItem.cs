using BrowserControls;

namespace WellPicker.ViewModel
{
    /// <summary>
    /// Represents an item in the well field list box
    /// </summary>
    record WellFieldItem(int Field, string Name)
    {
        /// <summary>
        /// The list box shows the field name text.
        /// </summary>
        public override string ToString() => Name;
    }
}
