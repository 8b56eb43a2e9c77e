/*
 * Builds InfoTable instances: one wraps a single primitive as a one-row, one-column table, and the
 * other creates an empty table from a given data shape.
 */
using com.quararex.metadata;
using com.quararex.types;
using com.quararex.types.collections;
using com.quararex.types.primitives;

namespace com.quararex.common.utils {
    /// <summary>
    /// Collection of utility functions for creating and converting InfoTables
    /// </summary>
    public class InfoTableUtilities {

        /// <summary>
        /// Create an InfoTable with a single column named fieldName and a single Primitive value
        /// </summary> 
        /// 
        /// <param name="fieldName"> The name of field to create </param>
        /// <param name="value"> The value of the first row/column in the table </param>
        /// <returns> An InfoTable </returns>
        public static InfoTable createInfoTableFromPrimitive(string fieldName, IPrimitiveType value) {
            // A value whose base type is already INFOTABLE is returned as its own table. fieldName
            // is not used in that case, and no wrapping table is built.
            if (value.getBaseType() == BaseTypes.INFOTABLE) {
                // This is already an InfoTable, just cast and return it
                return (InfoTable)value.getValue();
            }
            // Construct a simple data shape, infotable and set the value
            DataShapeDefinition dataShape = new DataShapeDefinition();
            // The single column takes its base type from the value. For example, a primitive named
            // count gives a table with one count column of that type and one row holding the
            // value.
            dataShape.addFieldDefinition(new FieldDefinition(fieldName, value.getBaseType()));
            InfoTable table = new InfoTable();
            table.setDataShape(dataShape);
            ValueCollection row = new ValueCollection();
            row.Add(fieldName, value);
            table.addRow(row);
            return table;
        }

        /// <summary>
        /// Create an empty infotable using the given datashape definition 
        /// </summary>
        /// 
        /// <param name="dataShape"> The datashape to use </param>
        /// <returns> An InfoTable with zero rows and the given datashape/columns </returns>
        public static InfoTable createInfoTableFromDataShape(DataShapeDefinition dataShape) {
            InfoTable table = new InfoTable();
            // The table gets the given definition as its columns and has no rows.
            table.setDataShape(dataShape);
            return table;
        }
    }
}
