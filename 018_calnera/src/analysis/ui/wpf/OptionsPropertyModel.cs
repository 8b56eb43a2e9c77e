/*
 * Property models for choosing one option from a list: the abstract base exposes the options
 * untyped for generic views, and the generic subclass stores typed OptionItem<T> values behind it.
 * Every change of the option array or the selection reruns ValidateValue. ValidateValue records an
 * error under SelectedTypedOption when nothing is selected or the selection is not in the current
 * array, and clears it otherwise. The untyped SelectedOption and the string ValueAsString both
 * route into SelectedTypedOption, whose setter is where this class changes the selection and
 * raises its notifications.
 */
using calnera.analysis.utils;
// using calnera.analysis.utils.xml.model; (not in this code base; nothing of it is used here)

namespace calnera.analysis.ui.wpf
{
    public abstract class OptionsPropertyModel : PropertyModelBase
    {
        public abstract IEnumerable<OptionItem> AvailableOptions { get; }

        public abstract bool GroupOptions { get; set; }

        public abstract OptionItem? SelectedOption { get; set; }
    }

    /// <summary>
    /// Provides a property model for selection of options.
    /// </summary>
    /// <typeparam name="T">Value type.</typeparam>
    public class OptionsPropertyModel<T> : OptionsPropertyModel
    {
        protected OptionItem<T>[] m_availableOptions = [];
        protected OptionItem<T>? m_selectedOption;

        protected bool m_groupOptions = false;

        public OptionsPropertyModel()
        {
            // The selection starts as null, so a new model immediately carries the "An option must
            // be selected." error.
            ValidateValue();
        }

        public override IEnumerable<OptionItem> AvailableOptions => m_availableOptions;

        public OptionItem<T>[] AvailableTypedOptions
        {
            get
            {
                return m_availableOptions;
            }
            set
            {
                if (value == null)
                {
                    value = [];
                }

                // Compared by reference: assigning the same array instance is ignored even if its
                // contents were changed in place.
                if (value == m_availableOptions)
                {
                    return;
                }

                m_availableOptions = value;
                // Revalidated because the current selection may not be in the new array.
                ValidateValue();
                OnPropertyChanged(nameof(AvailableTypedOptions));
                OnPropertyChanged(nameof(AvailableOptions));
            }
        }

        public override OptionItem? SelectedOption
        {
            get
            {
                return m_selectedOption;
            }
            set
            {
                // Any value that is not an OptionItem<T>, including null, clears the selection.
                if (value is OptionItem<T> item)
                {
                    SelectedTypedOption = item;
                }
                else
                {
                    SelectedTypedOption = null;
                }
            }
        }

        public OptionItem<T>? SelectedTypedOption
        {
            get
            {
                return m_selectedOption;
            }
            set
            {
                if (value == m_selectedOption)
                {
                    return;
                }

                m_selectedOption = value;
                ValidateValue();
                OnPropertyChanged(nameof(SelectedTypedOption));
                OnPropertyChanged(nameof(SelectedOption));
                OnPropertyChanged(nameof(ValueAsString));
            }
        }

        public override bool GroupOptions
        {
            get
            {
                return m_groupOptions;
            }
            set
            {
                if (value == m_groupOptions)
                {
                    return;
                }

                m_groupOptions = value;
                OnPropertyChanged(nameof(GroupOptions));
            }
        }

        public override string ValueAsString
        {
            get
            {
                return m_selectedOption?.Name ?? string.Empty;
            }
            set
            {
                // Picks the first option whose Name equals the string exactly; an unknown name
                // clears the selection, which ValidateValue then flags.
                SelectedTypedOption = AvailableTypedOptions.FirstOrDefault(item => item.Name == value);
            }
        }

        private void ValidateValue()
        {
            if (SelectedTypedOption == null)
            {
                SetError(nameof(SelectedTypedOption), "An option must be selected.");
            }
            else if (!AvailableTypedOptions.Contains(SelectedTypedOption))
            {
                SetError(nameof(SelectedTypedOption), "The selected option is not available.");
            }
            else
            {
                ClearErrors(nameof(SelectedTypedOption));
            }
        }
    }
}
