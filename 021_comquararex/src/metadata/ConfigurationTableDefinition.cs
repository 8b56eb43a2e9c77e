/*
 * Holds the metadata of one configuration table: a name, description and category, the data shape
 * that defines its columns, whether it holds one row or several, and an ordinal. Plain getters and
 * setters read and replace each value independently, and toInfoTable turns the shape into an empty
 * table.
 */
using com.quararex.common.utils;
using com.quararex.metadata.collections;
using com.quararex.relationships;
using com.quararex.types;
using Newtonsoft.Json.Linq;


namespace com.quararex.metadata {
    public class ConfigurationTableDefinition
    {
        private string _name;
        private string _description;
        private string _category;


        private DataShapeDefinition _dataShape;

        private bool _isMultiRow;

        private int _ordinal;

        public ConfigurationTableDefinition() {}

        /// <summary>
        /// Stores every argument exactly as given, with no checks, so null values are kept.
        /// </summary>
        public ConfigurationTableDefinition(string name, string description, string category, DataShapeDefinition dataShape, bool isMultiRow, int  ordinal) {
            _name = name;
            _description = description;
            _category = category;

            _dataShape = dataShape;

            _isMultiRow = isMultiRow;

            _ordinal = ordinal;
        }

        public string getName()
        {
            return _name;
        }

        public void setName(string value)
        {
            _name = value;
        }

        public string getDescription()
        {
            return _description;
        }

        public void setDescription(string value)
        {
            _description = value;
        }


        public  string getCategory()
        {
            return _category;
        }

        public  void setCategory(string value)
        {
            _category = value;
        }


        public DataShapeDefinition getDataShape()
        {
            return _dataShape;
        }


        public void setDataShape(DataShapeDefinition value)
        {
            _dataShape = value;
        }



        public bool isMultiRow()
        {
            return _isMultiRow;
        }


        public void setMultiRow(bool value)
        {
            _isMultiRow = value;
        }

        public int getOrdinal()
        {
            return _ordinal;
        }


        public void setOrdinal(int value)
        {
            _ordinal = value;
        }

        /// <summary>
        /// Produces a table with the configured columns but no rows. The multi-row flag, ordinal
        /// and names play no part, so single-row and multi-row definitions yield the same empty
        /// table.
        /// </summary>
        public InfoTable toInfoTable() {
            InfoTable table = new InfoTable();
            table.setDataShape(getDataShape());
            return table;
        }

    }
}
