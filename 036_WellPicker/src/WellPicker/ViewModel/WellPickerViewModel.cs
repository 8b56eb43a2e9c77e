/*
 * Holds the bindable state of the well picker: plate size, the grid of wells, the field and
 * image-type lists with their selections, and the empty-well hiding flag. Each setter raises
 * PropertyChanged only when the value really changes, and the controller listens to these
 * notifications to act on user selections. The field and image-type lists compare contents rather
 * than references. The stored preference supplies the initial HideEmptyWells value, and the crop
 * command toggles it.
 */
using Vision.Wpf.Controls;
using System;
using System.Runtime.CompilerServices;
using System.Linq;
using System.Collections.Generic;
using calnera.ImageAbstraction;
using System.Windows;
using calnera.browser.util;

namespace WellPicker.ViewModel
{
    class WellPickerViewModel : PropertyChangedModel
    {
        WellStack m_selectedWell;
        WellFieldItem m_selectedField;
        WellImageType m_selectedWellImageType;
        bool m_showImageTypeSelection;

        public WellPickerViewModel()
        {
            // The command toggles HideEmptyWells, which the controller copies to WellPreferences.
            CropEmptyWells = Vision.Wpf.Controls.RelayCommand.Create(ChangeCropState);
            // Starts from the stored preference, so the panel opens with that setting.
            HideEmptyWells = WellPreferences.HideEmptyWells;
        }

        List<WellStack> m_wellCollection = new List<WellStack>();
        DimensionSize m_wellPlateSize;
        public DimensionSize WellPlateSize 
        { 
            get { return m_wellPlateSize; }
            internal set
            {
                if (m_wellPlateSize != value)
                {
                    m_wellPlateSize = value;
                    OnPropertyChanged(nameof(WellPlateSize));
                }
            }
        }

        private bool m_isWellDataSet;
        public bool IsWellDataSet 
        { 
            get
            {
                return m_isWellDataSet;
            }
            set
            {
                SetProperty(ref m_isWellDataSet, value);
            }
        }

        public System.Windows.Input.ICommand CropEmptyWells { get; set; }

       
        /// <summary>
        /// Setting a non-null item moves each stack in m_wellCollection to that field; null leaves
        /// them unchanged. The notification reaches the controller, which maps the pick to a scope
        /// unless updates are suspended.
        /// </summary>
        public WellFieldItem SelectedFieldItem
        {
            get => m_selectedField;
            set
            {
                if (m_selectedField != value)
                {
                    if (value != null)
                    {
                        foreach (var stack in m_wellCollection)
                            stack.SetField(value.Field);
                    }
                    if (m_selectedWell != null && !m_selectedWell.HasData)
                        SelectedWell = null;
                    m_selectedField = value;
                    OnPropertyChanged(nameof(SelectedFieldItem));
                }
            }
        }


        List<WellItem> m_wells;
        public List<WellItem> Wells
        {
            // Never returns null: with no list set, a new empty list is returned, so items added
            // to it are not kept.
            get => m_wells ?? new List<WellItem>();
            set
            {
                if (m_wells != value)
                {
                    m_wells = value;
                    OnPropertyChanged(nameof(Wells));
                }
            }
        }

        NamedItem m_selectedWellItem;
        /// <summary>
        /// Compared by reference; the controller finds the matching grid cell by the same
        /// reference.
        /// </summary>
        public NamedItem SelectedWell
        {
            get => m_selectedWellItem;
            set
            {
                if (m_selectedWellItem != value)
                {
                    m_selectedWellItem = value;
                    OnPropertyChanged(nameof(SelectedWell));
                }
            }
        }

        List<WellFieldItem> m_fieldItems = new List<WellFieldItem>();
        public List<WellFieldItem> FieldItems
        {
            get => m_fieldItems;
            set
            {
                // WellFieldItem is a record, so items compare by Field and Name; a new list with
                // equal items keeps the old list and raises nothing.
                if (!m_fieldItems.SequenceEqual(value))
                {
                    m_fieldItems = value ?? new List<WellFieldItem>();
                    OnPropertyChanged(nameof(FieldItems));
                }
            }
        }

        bool m_hasFields = false;
        public bool HasFields
        {
            get
            {
                return m_hasFields;
            }
            set
            {
                if (m_hasFields != value)
                {
                    m_hasFields = value;
                    OnPropertyChanged(nameof(HasFields));
                }
            }
        }

        public bool ShowImageTypeSelection
        { 
            get
            {
                return m_showImageTypeSelection;
            }
            private set
            {
                if (m_showImageTypeSelection != value)
                {
                    m_showImageTypeSelection = value;
                    OnPropertyChanged(nameof(ShowImageTypeSelection));
                }
            }
        }

        private WellImageType[] m_wellImageTypes = Array.Empty<WellImageType>();
        public WellImageType[] WellImageTypes
        { 
            get => m_wellImageTypes;
            set
            {
                // Compared by contents, so ShowImageTypeSelection is recomputed only when the set
                // of types changes.
                if (!m_wellImageTypes.SequenceEqual(value))
                {
                    m_wellImageTypes = value;
                    OnPropertyChanged(nameof(WellImageTypes));
                    // The image-type selector is offered only with two or more types.
                    ShowImageTypeSelection = m_wellImageTypes.Length > 1;
                }
            }
        }


        /// <summary>
        /// The controller reacts to this by rebuilding the grid for the new type and switching the
        /// scope.
        /// </summary>
        public WellImageType SelectedWellImageType
        {
            get => m_selectedWellImageType;
            set
            {
                if (m_selectedWellImageType != value)
                {
                    m_selectedWellImageType = value;
                    OnPropertyChanged(nameof(SelectedWellImageType));
                }
            }
        }

        private bool m_canHideEmptyWells;
        /// <summary>
        /// Set by the controller when some row or column has no well of the current type.
        /// </summary>
        public bool CanHideEmptyWells
        {
            get => m_canHideEmptyWells;
            set
            {
                if (m_canHideEmptyWells != value)
                {
                    m_canHideEmptyWells = value;
                    OnPropertyChanged(nameof(CanHideEmptyWells));
                }
            }
        }

        private bool m_hideEmptyWells;
        public bool HideEmptyWells
        {
            get => m_hideEmptyWells;
            set
            {
                if (m_hideEmptyWells != value)
                {
                    m_hideEmptyWells = value;
                    OnPropertyChanged(nameof(HideEmptyWells));
                }
            }
        }

        /// <summary>
        /// Backs the CropEmptyWells command.
        /// </summary>
        private void ChangeCropState()
        {
            HideEmptyWells = !HideEmptyWells;
        }
    }

}
