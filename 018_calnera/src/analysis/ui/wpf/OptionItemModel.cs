using System;
using System.Collections.Generic;
using System.Linq;
using calnera.analysis.utils;
using Vision.Wpf.Controls;

namespace calnera.analysis.ui.wpf
{
    /// <summary>
    /// Describes an option and provides additional infos for display.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class OptionItemModel<T> : PropertyChangedModel, IOptionItemModel
    {
        private int m_indent;
        private OptionItem<T>? m_item;

        /// <summary>
        /// Gets or sets the indent level.
        /// </summary>
        public int Indent
        {
            get
            {
                return m_indent;
            }
            set
            {
                if (m_indent != value)
                {
                    m_indent = value;
                    OnPropertyChanged(nameof(Indent));
                }
            }
        }

        /// <summary>
        /// Gets or sets the option item.
        /// </summary>
        public OptionItem<T>? Item
        {
            get
            {
                return m_item;
            }
            set
            {
                if (m_item != value)
                {
                    m_item = value;
                    OnPropertyChanged(nameof(Item));
                }
            }
        }

        /// <summary>
        /// Explicit interface implementation so non-generic callers see the typed item as the base
        /// OptionItem.
        /// </summary>
        OptionItem? IOptionItemModel.Item => Item;

        /// <summary>
        /// Gets or sets a value indicating if the view model can be removed from the list of options.
        /// </summary>
        /// <remarks>
        /// E.g. in the toolbar itens such as separators can only be removed if the user has previously added some.
        /// </remarks>
        public bool CanBeRemoved
        {
            get
            {
                return m_canBeRemoved;
            }
            set
            {
                if (m_canBeRemoved != value)
                {
                    m_canBeRemoved = value;
                    OnPropertyChanged(nameof(CanBeRemoved));
                }
            }
        }

        /// <summary>
        /// New models start removable until a caller sets this to false.
        /// </summary>
        private bool m_canBeRemoved = true;
    }

    /// <summary>
    /// Provides extension methods for comparing option item models.
    /// </summary>
    public static class OptionItemModelExtensions
    {
        /// <summary>
        /// Determines whether the specified model has the same data as this model.
        /// </summary>
        /// <param name="first">First item.</param>
        /// <param name="second">Second item to compare with.</param>
        /// <typeparam name="T">Value type.</typeparam>
        /// <returns><c>true</c> if both models have the same data; otherwise, <c>false</c>.</returns>
        public static bool EqualsAccordingToData<T>(this OptionItemModel<T>? first, OptionItemModel<T>? second)
        {
            // Two nulls are equal; exactly one null is unequal.
            if (first == null && second == null)
            {
                return true;
            }

            if (first == null || second == null)
            {
                return false;
            }

            if (first.Indent != second.Indent)
            {
                return false;
            }

            // The item is compared with the != operator, so equality follows whatever that
            // operator means for OptionItem<T>.
            if (first.Item != second.Item)
            {
                return false;
            }

            if (first.CanBeRemoved != second.CanBeRemoved)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Determines whether the specified sequence of models has the same data as this sequence.
        /// </summary>
        /// <param name="first">First item.</param>
        /// <param name="second">Second item to compare with.</param>
        /// <typeparam name="T">Value type.</typeparam>
        /// <returns><c>true</c> if both sequences have the same data; otherwise, <c>false</c>.</returns>
        public static bool SequenceEqualsAccordingToData<T>(this IEnumerable<OptionItemModel<T>>? first, IEnumerable<OptionItemModel<T>>? second)
        {
            if (first == null && second == null)
            {
                return true;
            }

            if (first == null || second == null)
            {
                return false;
            }

            // Materialise both sequences once so each is enumerated once and can be indexed.
            var first_list = first.ToList();
            var second_list = second.ToList();
            if (first_list.Count != second_list.Count)
            {
                return false;
            }

            // Order matters: the same models in a different order compare unequal.
            for (int i = 0; i < first_list.Count; i++)
            {
                if (!first_list[i].EqualsAccordingToData(second_list[i]))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
