using System;

using calnera.browser;
using calnera.browser.preferences;

namespace calnera.itkbridge
{
    /// <summary>
    /// A browser property that holds a ConvolutionKernel. It uses a custom UI editor and persists
    /// each cell under its own key.
    /// </summary>
    public class ConvolutionKernelProperty : Property
    {
        private itkbridge.core.ConvolutionKernel m_value;

        /// <summary>
        /// Creates an instance of the property
        /// </summary>
        /// <param name="propertyId">Unique id for the property for identification within the filter class</param>
        /// <param name="name">The display name of the property</param>
        /// <param name="initialValue">If id is 0, the initial value is used, otherwise the value is loaded from the preferences. For details see <see cref="ISavableValue"/></param>
        public ConvolutionKernelProperty(int propertyId, string name, itkbridge.core.ConvolutionKernel initialValue)
            : base(propertyId, name)
        {
            m_value = initialValue;
            // Both constructors set the same editor, so the kernel can be edited in the browser
            // grid.
            EditorType = typeof(itkbridge.ui.ConvolutionKernelUITypeEditor);
        }

        /// <summary>
        /// Creates an instance of the property
        /// </summary>
        /// <param name="propertyId">Unique id for the property for identification within the filter class</param>
        /// <param name="name">The display name of the property</param>
        /// <param name="initialValue">If id is 0, the initial value is used, otherwise the value is loaded from the preferences. For details see <see cref="ISavableValue"/></param>
        public ConvolutionKernelProperty(int propertyId, IPropertyProvider provider, string name, itkbridge.core.ConvolutionKernel initialValue)
            : base(propertyId, provider, name)
        {
            m_value = initialValue;
            // Keep this in step with the other constructor's editor type.
            EditorType = typeof(itkbridge.ui.ConvolutionKernelUITypeEditor);
        }

        public override object Value
        {
            get
            {
                return m_value;
            }
            set
            {
                // The untyped setter casts without a null substitute, unlike
                // ConvolutionKernelValue.
                m_value = (core.ConvolutionKernel)value;
                notifyProvider();
            }
        }

        public core.ConvolutionKernel ConvolutionKernelValue
        {
            get
            {
                return m_value;
            }
            set
            {
                m_value = value;
                // A null value is replaced by an empty kernel.
                if (value == null) m_value = new core.ConvolutionKernel();
                notifyProvider();
            }
        }

        public override void Load(IPreferencesNode node)
        {
            // Load fills the existing kernel in place rather than replacing it. Clearing first
            // prevents old cells from leaking into the loaded kernel.
            m_value.Clear();
            // Normalize defaults to true when the key is missing.
            m_value.Normalize           = node.getBoolean(Name + ".Normalize", true);

            int colCount                = node.getInt32(Name + ".ColumnCount", 0);
            int rowCount                = node.getInt32(Name + ".RowCount", 0);
            // If either count is zero or missing, the kernel is left cleared and no cells are
            // read.
            if (colCount != 0 && rowCount != 0)
            {
                m_value.Create(colCount, rowCount);
                for (int row = 0; row < m_value.RowCount; ++row)
                {
                    for (int col = 0; col < m_value.ColumnCount; ++col)
                    {
                        // Keys have the form Name.Value[row,col], row first, while SetValue takes
                        // the column first. A missing cell reads as 0.0.
                        m_value.SetValue(col, row, node.getDouble(Name + ".Value["  + row + "," + col + "]", 0.0));
                    }
                }
            }
        }

        public override void Save(IPreferencesNode node)
        {
            node.setBoolean(Name + ".Normalize", m_value.Normalize);
            // The column and row counts are written before the cells, which matches what Load
            // reads.
            node.setInt32(Name + ".ColumnCount", m_value.ColumnCount);
            node.setInt32(Name + ".RowCount", m_value.RowCount);
            for (int row = 0; row < m_value.RowCount; ++row)
            {
                for (int col = 0; col < m_value.ColumnCount; ++col)
                {
                    // The key order must match Load exactly: row then column.
                    node.setDouble(Name + ".Value[" + row + "," + col + "]", m_value.GetValue(col, row));
                }
            }
        }

        public override void FromInvariantString(string invariantString)
        {
            // Replaces the kernel with a new deserialized instance. No change notification is
            // raised.
            m_value = FromJsonConvert< itkbridge.core.ConvolutionKernel >(invariantString);
        }

        public override string ToInvariantString()
        {
            return JsonConvert(m_value);
        }
    };
};
