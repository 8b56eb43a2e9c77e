/*
 * Lets a caller read or replace the array of selected input ids, and read a multiple-options
 * property model that goes with them.
 */
using calnera.analysis.core;

namespace calnera.analysis.ui.wpf.adapters
{
    public interface IInputAdapter
    {
        InputId[] SelectedInputs { get; set; }

        MultipleOptionsPropertyModel ViewModel { get; }
    }
}
