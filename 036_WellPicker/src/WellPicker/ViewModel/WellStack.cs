/*
 * Holds the fields of one plate cell, one slot per field index, together with a position whose
 * field part names the field currently shown. The controller fills the slots with AddField, and
 * SetField switches the current field. Label and HasData follow from the slots.
 */
using System.Linq;
using Vision.Wpf.Controls;
using calnera.ImageAbstraction;

namespace WellPicker.ViewModel
{
    class WellStack : PropertyChangedModel
    {
        /// <summary>
        /// Slot i holds the field with index i, or null if the plate has no image for it.
        /// </summary>
        readonly WellField[] m_fields;

        WellPos m_pos;

        bool m_isVisible;
        bool m_hasData;
        bool m_isSelected;

        public WellStack(int fieldCount, int row, int column)
        {
            // Starts on field 0.
            m_pos = new WellPos(row, column, 0);
            m_fields = new WellField[fieldCount];

            m_isVisible = true;
            m_hasData = false;
            m_isSelected = false;
        }

        public void AddField(WellField field)
        {
            // Fields from another row or column are ignored.
            if (m_pos.Column != field.Position.Column || m_pos.Row != field.Position.Row)
                return; 
            m_fields[field.Position.Field] = field;

            UpdateState();

            OnPropertyChanged(nameof(Label));
        }

        public WellField GetWellField(int field)
        {
            if (field < 0 || field >= m_fields.Length)
                return null;

            return m_fields[field];
        }

        public WellField GetFirstWellField()
        {
            return m_fields.FirstOrDefault(x => x != null);
        }

        public WellPos Position => m_pos;

        /// <summary>
        /// Out-of-range indexes are ignored; otherwise the position is copied, given the new field
        /// and written back, HasData is recomputed, and Position and Label are announced. Example:
        /// with four slots, SetField(2) makes Label the label in slot 2, or null if that slot is
        /// empty.
        /// </summary>
        public void SetField(int field)
        {
            if (field < 0 || field >= m_fields.Length)
                return;

            var newPos = m_pos;
            newPos.Field = field;
            m_pos = newPos;
            UpdateState();
            OnPropertyChanged(nameof(Position));
            OnPropertyChanged(nameof(Label));
        }

        public string Label => GetWellField(Position.Field)?.Label;

        public bool HasData 
        {
            get => m_hasData;
            private set
            {
                if (m_hasData != value)
                {
                    m_hasData = value;
                    OnPropertyChanged(nameof(HasData));
                }
            }
        }

        public bool IsSelected
        {
            get => m_isSelected;
            set
            {
                if (m_isSelected != value)
                {
                    m_isSelected = value;
                    OnPropertyChanged(nameof(IsSelected));
                }
            }
        }

        public bool IsVisible 
        {
            get => m_isVisible;
            set
            {
                if (m_isVisible != value)
                {
                    m_isVisible = value;
                    OnPropertyChanged(nameof(IsVisible));
                }
            }
        }

        void UpdateState()
        {
            WellField field = GetFirstWellField();
            // True as soon as any slot is filled, whichever field is current.
            HasData = field != null;
        }
    }
}
