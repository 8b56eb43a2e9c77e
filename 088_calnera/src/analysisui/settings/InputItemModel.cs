namespace calnera.analysisui.settings
{
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
	using System.Runtime.CompilerServices;

    using calnera.analysis.core;

    public class InputItemModel : INotifyPropertyChanged
    {
        private bool m_isValid;
        private bool m_isLatest;
        private int m_indent;
        private string m_tooltip;
        private RemovableState m_removableState;
        private InputIdentifier m_input;
        private Image m_image;

        /// <summary>
        /// A new model starts valid, with indent zero, no image, no tooltip and the default
        /// RemovableState.
        /// </summary>
        public InputItemModel(InputIdentifier input, bool isLatest)
        {
            m_input = input;
            m_isLatest = isLatest;
            m_isValid = true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raising Input without changing it makes listeners recompute the displayed name after the
        /// extended selection preference changes.
        /// </summary>
        internal void OnExtendedSelectionChanged()
        {
            OnPropertyChanged(nameof(Input));
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "") =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        public Image Image
        {
            get { return m_image; }
            set
            {
                // Every setter notifies only on an actual change, so assigning the same value
                // raises no PropertyChanged.
                if (m_image != value)
                {
                    m_image = value;
                    OnPropertyChanged();
                }
            }
        }

        public int Indent
        {
            get { return m_indent; }
            set
            {
                if (m_indent != value)
                {
                    m_indent = value;
                    OnPropertyChanged();
                }
            }
        }

        public InputIdentifier Input
        {
            get { return m_input; }
            set
            {
                if (m_input != value)
                {
                    m_input = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool IsLatest
        {
            get { return m_isLatest; }
            set
            {
                if (m_isLatest != value)
                {
                    m_isLatest = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool IsValid
        {
            get { return m_isValid; }
            set
            {
                if (m_isValid != value)
                {
                    m_isValid = value;
                    OnPropertyChanged();
                }
            }
        }

        public string ToolTip
        {
            get { return m_tooltip; }
            set
            {
                if (m_tooltip != value)
                {
                    m_tooltip = value;
                    OnPropertyChanged();
                }
            }
        }

        public RemovableState RemovableState
        {
            get { return m_removableState; }
            set
            {
                if (m_removableState != value)
                {
                    m_removableState = value;
                    OnPropertyChanged();
                }
            }
        }
    }

    public static class InputItemModelExtensions
    {
        /// <summary>
        /// Compares the given <paramref name="first"/> <see cref="InputItemModel"/>
        /// and the given <paramref name="second"/> <see cref="InputItemModel"/>
        /// for equality according to their data.
        /// </summary>
        /// <param name="first">
        /// The first <see cref="InputItemModel"/>.
        /// </param>
        /// <param name="second">
        /// The second <see cref="InputItemModel"/>.
        /// </param>
        /// <returns>
        /// <c>true</c> if the given <paramref name="first"/> <see cref="InputItemModel"/>
        /// and the given <paramref name="second"/> <see cref="InputItemModel"/>
        /// are equal according to their data, otherwise <c>false</c>.
        /// </returns>
        public static bool EqualsAccordingToData(this InputItemModel first, InputItemModel second)
        {
            // Two null models are treated as equal, while one null and one non-null model are
            // unequal.
            if ((first == null) && (second == null))
            {
                return true;
            }

            if ((first == null) || (second == null))
            {
                return false;
            }

            // Image and Input are compared with the == operator, so two distinct but equal-looking
            // images count as different unless the type overloads the operator.
            if (first.Image != second.Image)
            {
                return false;
            }

            if (first.Indent != second.Indent)
            {
                return false;
            }

            if (first.Input != second.Input)
            {
                return false;
            }

            if (first.IsLatest != second.IsLatest)
            {
                return false;
            }

            if (first.IsValid != second.IsValid)
            {
                return false;
            }

            if (first.RemovableState != second.RemovableState)
            {
                return false;
            }

            // Strings are compared by value here, so equal tooltip texts from different instances
            // count as equal.
            if (first.ToolTip != second.ToolTip)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Determines whether the sequences given <paramref name="first"/>
        /// and <paramref name="second"/> of <see cref="InputItemModel"/> are equal
        /// according to their members data.
        /// </summary>
        /// <param name="first">
        /// The first sequence of <see cref="InputItemModel"/>.
        /// </param>
        /// <param name="second">
        /// The second sequence of <see cref="InputItemModel"/>.
        /// </param>
        /// <returns>
        /// <c>true</c> if the sequences given <paramref name="first"/>
        /// and <paramref name="second"/> of <see cref="InputItemModel"/>
        /// are equal according to their members data, otherwise <c>false</c>.
        /// </returns>
        public static bool SequenceEqualsAccordingToData(
            this System.Collections.Generic.IEnumerable<InputItemModel> first,
            System.Collections.Generic.IEnumerable<InputItemModel> second)
        {
            if ((first == null) && (second == null))
            {
                return true;
            }

            if ((first == null) || (second == null))
            {
                return false;
            }

            // Both sequences are materialised once so that counting and indexing do not enumerate
            // a lazy source several times.
            System.Collections.Generic.List<InputItemModel> list1 = first.ToList();
            System.Collections.Generic.List<InputItemModel> list2 = second.ToList();
            // Order matters: the same models in a different order are reported unequal.
            if (list1.Count != list2.Count) 
            {
                return false;
            }

            for (int i = 0; i < list1.Count; i++)
            {
                // A null element is handled by EqualsAccordingToData, so matching null positions
                // in both lists compare equal.
                if (!list1[i].EqualsAccordingToData(list2[i])) 
                {
                    return false;
                }
            }

            return true;
        }
    }
}
