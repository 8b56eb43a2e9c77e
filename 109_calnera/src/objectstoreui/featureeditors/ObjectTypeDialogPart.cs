/*
 * Combo box part that maps each list entry to an object type code, with the first entry standing
 * for no restriction.
 */
using System;
using System.Windows.Forms;
using BrowserControls.Dialogs;

namespace calnera.objectstoreui.featureeditors
{
    class ObjectTypeDialogPart : ComboBoxDialogPart
    {
        /// <summary>
        /// Parallel to m_names: combo box index i selects m_types[i], and the null at index 0 pairs
        /// with "All".
        /// </summary>
        private readonly int?[] m_types = { null, 10, 30, 40, 50, 20, 60, 70, 90 };

        private readonly string[] m_names =
        {
            "All",
            calnera.objectstore.ObjectTypes.GetName(10),
            calnera.objectstore.ObjectTypes.GetName(30),
            calnera.objectstore.ObjectTypes.GetName(40),
            calnera.objectstore.ObjectTypes.GetName(50),
            calnera.objectstore.ObjectTypes.GetName(20),
            calnera.objectstore.ObjectTypes.GetName(60),
            calnera.objectstore.ObjectTypes.GetName(70),
            calnera.objectstore.ObjectTypes.GetName(90)
        };

        public ObjectTypeDialogPart()
        {
            ComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            ComboBox.Items.AddRange(m_names);
            ComboBox.SelectedIndex = 0;
        }

        public int? ObjectType
        {
            get
            {
                var index = ComboBox.SelectedIndex;
                // SelectedIndex is -1 when nothing is selected, which returns null just as "All"
                // does.
                if (index >= 0)
                {
                    return m_types[index];
                }
                return null;
            }
            set
            {
                // Array.IndexOf returns 0 for null, selecting "All", and -1 for a code not in the
                // list, which clears the selection.
                ComboBox.SelectedIndex = Array.IndexOf(m_types, value);
            }
        }
    }
}
