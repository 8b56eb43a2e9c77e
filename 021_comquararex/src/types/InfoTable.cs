using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Newtonsoft.Json.Linq;
using com.quararex.common.utils;
using com.quararex.metadata;
using com.quararex.relationships;
using com.quararex.types.collections;
using com.quararex.types.data.filters;
using com.quararex.types.data.sorters;
using com.quararex.types.data.util;
using com.quararex.types.primitives;

namespace com.quararex.types
{
    /// <summary>
    /// Rows of typed values plus the data shape that describes their fields. The row list also
    /// keeps a cursor, which is used by currentRow, nextRow and getRowValue.
    /// </summary>
    public class InfoTable : ICloneable
    {
        public static readonly string ROWS_ELEMENT_NAME = "Rows";

        protected ValueCollectionList _rows = new ValueCollectionList();
        protected DataShapeDefinition _dataShape = new DataShapeDefinition();

        public InfoTable() { }

        public InfoTable(DataShapeDefinition fields)
        {
            // The definition passed in is stored as it is, not copied.
            _dataShape = fields;
        }

        /**
         * Gets the dataShape definition for this info table.
         *
         * @return
         */
        public DataShapeDefinition getDataShape()
        {
            return _dataShape;
        }

        /**
         * Sets the dataShape definition for this info table.
         */
        public void setDataShape(DataShapeDefinition fields)
        {
            _dataShape = fields;
        }

        public int getFieldCount()
        {
            return _dataShape.getFields().Count;
        }

        /**
         * Gets the collection of values that reside in this info table instance
         */
        public ValueCollectionList getRows()
        {
            return _rows;
        }

        public void setRows(ValueCollectionList rows)
        {
            _rows = rows;
            // The cursor is reset so that iteration starts at the head of the new list.
            moveToFirst();
        }

        public void setRow(int index, ValueCollection row)
        {
            // An index outside 0 to Count-1 is ignored without any error, whereas removeRow lets
            // the list throw.
            if (index < _rows.Count && index >= 0)
            {
                _rows[index] = row;
            }
        }

        public bool isEmpty()
        {
            // Emptiness is judged by the number of fields, not the number of rows; a shaped table
            // with no rows is not empty.
            return _dataShape.getFields().Count == 0;
        }

        public int addField(FieldDefinition field)
        {
            _dataShape.addFieldDefinition(field);
            return _dataShape.getFields().Count;
        }

        public int addRow(ValueCollection row)
        {
            _rows.Add(row);
            return _rows.Count;
        }

        /// <summary>
        /// With clone set to false, both tables share the same row objects, so an edit made through
        /// one table is visible in the other.
        /// </summary>
        public int addRowsFrom(InfoTable table, bool clone)
        {
            foreach (var row in table.getRows())
            {
                if (clone)
                    _rows.Add(row.clone());
                else
                    _rows.Add(row);
            }

            return _rows.Count;
        }

        public void AddField(JObject jsonObject)
        {
            FieldDefinition fd = new FieldDefinition();
            try
            {
                fd = FieldDefinition.fromJSON(jsonObject);
            }
            catch (Exception e)
            {
                throw new Exception("Unable To Convert To Field Definition: " + e.Message);
            }

            _dataShape.addFieldDefinition(fd);
        }

        public void AddRow(JObject jsonObject)
        {
            ValueCollection row = new ValueCollection();
            try
            {
                // Fields missing from the JSON are left unset rather than filled with their
                // defaults.
                row = ValueCollection.fromJSONTypedWithoutDefaults(jsonObject, getDataShape());
            }
            catch (Exception e)
            {
                throw new Exception("Unable To Convert To Value Collection: " + e.Message);
            }

            _rows.Add(row);
        }

        /**
         * Removes a row from the info table
         *
         * @param row the row to remove
         */
        public void removeRow(int row)
        {
            _rows.RemoveAt(row);
        }

        /**
         * Removes a row from the info table
         *
         * @param row the row to remove
         */
        public void RemoveRow(int row)
        {
            removeRow(row);
        }

        public void RemoveAllRows()
        {
            removeAllRows();
        }

        /**
         * Remove all the rows from this table
         */
        public void removeAllRows()
        {
            _rows.Clear();
        }

        /// <summary>
        /// Only the definition is removed; values under that name stay in the existing rows.
        /// </summary>
        public void RemoveField(String field)
        {
            getDataShape().getFields().Remove(field);
        }

        /**
         * Finds the first row that matches the specified value collection
         *
         * @param valueCollection
         * @return
         */
        public ValueCollection Find(JObject jsonObject)
        {
            ValueCollection row = new ValueCollection();
            try
            {
                row = ValueCollection.fromJSONTypedWithoutDefaults(jsonObject, getDataShape());
                return find(row);
            }
            catch (Exception e)
            {
                throw new Exception("Unable To Convert To Value Collection: " + e.Message);
            }
        }

        public ValueCollection find(ValueCollection values, string[] columns)
        {
            return _rows.find(values, columns);
        }

        public InfoTable FilterToNewTable(JObject jsonObject)
        {
            ValueCollection row = new ValueCollection();
            try
            {
                row = ValueCollection.fromJSONTypedWithoutDefaults(jsonObject, getDataShape());
                AndFilterCollection andFilter = new AndFilterCollection();
                foreach (FieldDefinition fd in _dataShape.getFields().Values)
                {
                    // Only fields that have a value in the JSON become criteria, and they are
                    // combined with AND. An object with no matching fields gives an empty filter.
                    if (row.getPrimitive(fd.getName()) != null)
                        andFilter.addFilter(new RangeFilter(fd.getName(), 0, row.getValue(fd.getName())));
                }

                return filterRowsToNewTable(andFilter);
            }
            catch (Exception e)
            {
                throw new Exception("Unable To Convert To Value Collection: " + e.Message);
            }
        }

        public void Filter(JObject jsonObject)
        {
            ValueCollection row = new ValueCollection();
            try
            {
                row = ValueCollection.fromJSONTypedWithoutDefaults(jsonObject, getDataShape());
                filter(row);
            }
            catch (Exception e)
            {
                throw new Exception("Unable To Convert To Value Collection: " + e.Message);
            }
        }

        /// <summary>
        /// Returns the count as a double, unlike the int that delete returns.
        /// </summary>
        public double Delete(JObject jsonObject)
        {
            ValueCollection row = new ValueCollection();
            try
            {
                row = ValueCollection.fromJSONTypedWithoutDefaults(jsonObject, getDataShape());
                return delete(row);
            }
            catch (Exception e)
            {
                throw new Exception("Unable To Convert To Value Collection: " + e.Message);
            }
        }

        public void Sort(JObject jsonObject)
        {
            SortCollection sortCollection = new SortCollection();
            String name = (string)jsonObject["name"];
            bool ascending = true;
            JToken ascendingToken;

            // "ascending" is optional and defaults to true. Its value goes through
            // Convert.ChangeType, so a string such as "false" is accepted as well as a JSON
            // boolean.
            if (jsonObject.TryGetValue("ascending", out ascendingToken)) ascending = (bool)Convert.ChangeType(((JValue)ascendingToken).Value, typeof(bool));
            sortCollection.addSort(new GenericSorter(name, ascending));
            sortRows(sortCollection);
        }

        public double RowCount()
        {
            return (double)_rows.getRowCount();
        }

        /**
         * gets the number of rows in the table
         *
         * @return the number of rows in the table
         */
        public int getRowCount()
        {
            return _rows.getRowCount();
        }

        /**
         * returns the number of bytes conatined in the infotable
         *
         * @return length of the infotable in nunber of bytes
         */
        public int getLength()
        {
            return _rows.getLength();
        }

        /**
         * Checks to see if a field exists in the data shape
         *
         * @param name
         * @return
         */
        public Boolean hasField(String name)
        {
            return _dataShape.hasField(name);
        }

        /**
         * Gets the definition for a field in the data shape
         *
         * @param name the field name
         * @return the matching field definition object
         */
        public FieldDefinition getField(String name)
        {
            return _dataShape.getFieldDefinition(name);
        }

        /**
         * Gets the current row from the row list
         *
         * @return
         */
        public ValueCollection currentRow()
        {
            return _rows.currentRow();
        }

        /**
         * Gets the next row from the row list. This increments the cursor so that
         * the next call to <i>next</i> will return a different row.
         *
         * @return
         */
        public ValueCollection nextRow()
        {
            return _rows.nextRow();
        }

        /**
         * Gets the row at a specified location from the row list. This does NOT
         * increment the cursor so that the next call to <i>next</i> will return
         * the row in a previous location.
         *
         * @return
         */
        public ValueCollection getRow(int index)
        {
            return _rows.getRow(index);
        }

        public ValueCollection getLastRow()
        {
            return _rows.getLastRow();
        }

        /**
         * Gets the value of a particular row
         *
         * @param name - the name of a field
         * @return object - the value at the cursor
         */
        public IPrimitiveType getRowValue(String name)
        {
            return _rows.getRowValue(name);
        }

        /**
         * Gets the first row value, regardless of the field type
         *
         * @return
         */
        public Object getReturnValue()
        {
            // Returns null when there are no rows or the first row is empty. Otherwise it returns
            // the value of the first key, in whatever order the row enumerates its keys.
            Object result = (Object)null;
            ValueCollection row = getFirstRow();
            if ((row != null) && !row.isEmpty())
            {
                foreach (String key in row.Keys)
                {
                    result = row.getPrimitive(key).getValue();
                    break;
                }
            }
            return result;
        }

        /**
         * Gets the first row in the row list.  If no rows exist, this method
         * returns null.
         *
         * @return the first row or null if no rows exist
         */
        public ValueCollection getFirstRow()
        {
            return _rows.getFirstRow();
        }

        /**
         * Moves the collection cursor's to the first item in the value list.
         */
        public void moveToFirst()
        {
            _rows.moveToFirst();
        }

        public ValueCollection find(ValueCollection values)
        {
            return _rows.find(values);
        }

        /**
         * Finds the first row in that matches the specified filter collection
         *
         * @param valueCollection
         * @return
         */
        public ValueCollection find(IFilter filter)
        {
            // The fields are resolved against the shape before evaluation, so that the filter can
            // find each column's type.
            filter.resolveFields(getDataShape());
            foreach (ValueCollection row in _rows)
            {
                if (filter.evaluateFilter(row))
                    return row;
            }
            return null;
        }

        /**
         * Filters this info table by comparing the value collection to the table's
         * data shape and adding all matching value collections to the and filter
         * collection to use to filter rows in this info table
         *
         * @param valueCollection to use to create the and filter collection
         */
        public void filter(ValueCollection values)
        {
            AndFilterCollection andFilter = new AndFilterCollection();
            foreach (FieldDefinition fd in _dataShape.getFields().Values)
            {
                if (values.getPrimitive(fd.getName()) != null)
                    andFilter.addFilter(new RangeFilter(fd.getName(), 0, values.getValue(fd.getName())));
            }
            filterRows(andFilter);
        }

        /**
         * Deletes rows from this info table by comparing the value collection to
         * the table's data shape and adding all matching value collections to the
         * and filter collection to use to filter rows in this info table
         *
         * @param valueCollection to use to create the and filter collection
         */
        public int delete(ValueCollection values)
        {
            AndFilterCollection andFilter = new AndFilterCollection();
            foreach (FieldDefinition fd in _dataShape.getFields().Values)
            {
                if (values.getPrimitive(fd.getName()) != null)
                    andFilter.addFilter(new RangeFilter(fd.getName(), 0, values.getValue(fd.getName())));
            }
            return delete(andFilter);
        }

        /**
         * Deletes rows from this info table that match the and filter collection
         *
         * @param and filter collection to use to filter rows in this info table
         */
        public int delete(IFilter filter)
        {
            // Matches are collected first and removed afterwards, because removing items from
            // _rows while the foreach is still enumerating it would throw.
            System.Collections.Generic.List<ValueCollection> rowsDeleted = new System.Collections.Generic.List<ValueCollection>();
            filter.resolveFields(getDataShape());
            foreach (ValueCollection row in _rows)
            {
                if (filter.evaluateFilter(row))
                    rowsDeleted.Add(row);
            }

            foreach (ValueCollection row in rowsDeleted)
            {
                // Remove drops the first equal entry it finds. If the list holds duplicates, that
                // may not be the same instance that matched.
                _rows.Remove(row);
            }
            return rowsDeleted.Count;
        }

        /**
         * Filters rows from this info table that match the and filter collection
         *
         * @param and filter collection to use to filter rows in this info table
         */
        public void filterRows(IFilter filters)
        {
            filters.resolveFields(_dataShape);
            ValueCollectionList newRows = new ValueCollectionList();
            foreach (ValueCollection row in _rows)
            {
                if (filters.evaluateFilter(row))
                    newRows.Add(row);
            }
            // Replaces the list rather than editing it, so the cursor state is lost and anyone
            // holding the old list from getRows no longer sees this table's rows.
            _rows = newRows;
        }

        public void quickSort(String fieldName, bool isAscending)
        {
            ISort sorter = new GenericSorter(fieldName, isAscending);
            sorter.resolveFields(_dataShape);
            _rows.Sort(sorter as IComparer<ValueCollection>);
        }

        /**
         * Calls quickSort(fieldName, true) and sets isAescending to true
         *
         * @param fieldName
         */
        public void quickSort(String fieldName)
        {
            quickSort(fieldName, true);
        }

        /**
         * Sorts rows according to the specified sorters
         *
         * @param sorters  List of ISort containing the sorters to use
         */
        public void sortRows(ISort sorters)
        {
            sorters.resolveFields(_dataShape);
            // The cast gives null when the sorter does not implement IComparer<ValueCollection>,
            // and List.Sort then uses the default comparer.
            _rows.Sort(sorters as IComparer<ValueCollection>);
        }

        /**
         * Removes instances of any rows beyond the specificed max
         *
         * @param maxItems
         */
        public void topN(int maxItems)
        {
            // Trims only when maxItems is at most the row count; a larger value leaves the table
            // as it is. A negative value makes GetRange throw.
            if (maxItems <= getRowCount())
            {
                ValueCollectionList newRows = new ValueCollectionList();
                newRows.AddRange(_rows.GetRange(0, maxItems));

                _rows = newRows;
            }
        }

        /**
         * Clonable Interface implementation
         */
        public Object Clone()
        {
            // Uses the shape-only copy from this base class, so even for a ConfigurationTable the
            // copy is a plain InfoTable.
            InfoTable clone = cloneStructure();
            foreach (ValueCollection row in _rows)
            {
                clone.addRow((ValueCollection)row.Clone());
            }
            return clone;
        }

        /** Creates a new table from this one with a copy of its data shape and no rows */
        public InfoTable CloneStructure()
        {
            return cloneStructure();
        }

        /** Creates a new table from the row in this one with a copy of the data shape */
        public InfoTable CopyValues(int rowNumber)
        {
            InfoTable clone = cloneStructure();
            // An out-of-range row number gives a copy that has the shape but no rows.
            if (rowNumber >= 0 && rowNumber < getRowCount())
            {
                clone.addRow(getRow(rowNumber).clone());
            }
            return clone;
        }

        /*
        * Returns a copy of the infotable with just the shape; no rows will be in the table.
        *
        * @return a copy of the infotable with just the shape
        */
        public InfoTable cloneStructure()
        {
            InfoTable clone = new InfoTable();
            clone.setDataShape(getDataShape().clone());
            return clone;
        }

        /**
         * Creates a new table from this table after running the specified filters through this
         * table
         *
         * @param filters
         * @return new copy of table contention filtered rows
         */
        public InfoTable filterRowsToNewTable(IFilter filters)
        {
            InfoTable newTable = cloneStructure();

            filters.resolveFields(newTable.getDataShape());
            foreach (ValueCollection row in _rows)
            {
                if (filters.evaluateFilter(row))
                {
                    newTable.addRow(row.clone());
                }
            }
            return newTable;
        }

        /**
         * Creates a new sorted table from this table after running the specified sorters through
         * this table
         *
         * @param sorters
         * @return new copy of table contention sorter and sorted rows
         */
        public InfoTable sortRowsToNewTable(ISort sorters)
        {
            // First add all the rows from this table into newTable so we don't modify 'this'!
            InfoTable newTable = cloneStructure();
            foreach (ValueCollection vc in _rows)
            {
                newTable.addRow(vc.clone());
            }
            sorters.resolveFields(newTable.getDataShape());
            newTable.sortRows(sorters);
            return newTable;
        }

        /**
         * Creates a new table from this one with a maximum number of rows
         *
         * @param maxItems
         * @return
         */
        public InfoTable topNToNewTable(int maxItems)
        {
            InfoTable newTable = cloneStructure();

            // The limit is clamped to the row count, so asking for 10 rows from a table of 4
            // copies all 4.
            if (maxItems > getRowCount())
            {
                maxItems = getRowCount();
            }

            for (int i = 0; i < maxItems; i++)
            {
                ValueCollection row = _rows[i];
                newTable.addRow(row.clone());
            }

            return newTable;
        }

        public byte[] toByteArray()
        {
            MemoryStream dos = new MemoryStream();
            writeToStream(dos);

            return dos.ToArray();
        }

        public static void toBinary(Stream dos, InfoTable table)
        {
            // WRITE THE FIELDS
            System.Collections.Generic.List<FieldDefinition> fields = table.getDataShape().getFields().getOrderedFieldsByOrdinal();
            DataShapeSerializer.toBinaryAsFields(dos, fields);

            // WRITE THE ROWS

            // use 'BinaryWriter' here so we are sure the output is using the same encoding as Web-Server uses (currently UTF8).
            BinaryWriter writer = new NetworkBinaryWriter(dos);

            foreach (ValueCollection row in table.getRows())
            {
                // Each row is preceded by a marker byte of 1, and a final 0 ends the stream. For
                // example, two rows are written as fields, 1, row, 1, row, 0.
                writer.Write((byte)1);       // 1=More, 0=End
                ValueCollectionSerializer.toBinary(dos, row, fields);
            }

            // Write the ending marker
            writer.Write((byte)0);
            writer.Flush();
        }

        public static InfoTable fromBinary(byte[] bytes)
        {
            return fromBinary(new MemoryStream(bytes));
        }

        public static InfoTable fromBinary(Stream dataStream)
        {
            InfoTable table = new InfoTable();

            // READ THE FIELDS			
            System.Collections.Generic.List<FieldDefinition> fields = DataShapeSerializer.fromBinaryAsFields(dataStream);
            table.setDataShape(DataShapeSerializer.fromFields(fields));

            // READ THE ROWS
            NetworkBinaryReader reader = new NetworkBinaryReader(dataStream);
            byte b = reader.ReadByte();
            // Rows are read until the 0 marker is found.
            while (b != (byte)0)   // the only value for 'ValueCollectionSerializer.END' is 0
            {
                ValueCollection row = ValueCollectionSerializer.fromBinary(dataStream, fields);
                table.addRow(row);

                try
                {
                    b = reader.ReadByte();
                }
                catch
                {
                    // A failure while reading the next marker, such as the end of the stream, is
                    // treated as the end of the table, so any rows already read are kept.
                    b = (byte)0;
                }
            }

            return table;
        }

        public bool isType(BaseTypes type)
        {
            // A table counts as a given type only when it has exactly one field and that field's
            // base type matches.
            if (getFieldCount() == 1)
            {
                foreach (FieldDefinition fd in getDataShape().getFields().Values)
                {
                    if (fd.getBaseType() == type)
                        return true;
                }
            }

            return false;
        }

        public bool isXML()
        {
            return isType(BaseTypes.XML);
        }

        public bool isJSON()
        {
            return isType(BaseTypes.JSON);
        }

        public JObject getJSON()
        {
            if (isJSON())
            {
                if (getRowCount() > 0)
                {
                    foreach (FieldDefinition fd in getDataShape().getFields().Values)
                    {
                        // Returns the single field's value from the first row, or null when the
                        // table is not JSON or has no rows.
                        return (JObject)getRow(0).getValue(fd.getName());
                    }
                }
            }

            return null;
        }

        public XmlDocument getXML()
        {
            if (isXML())
            {
                if (getRowCount() > 0)
                {
                    foreach (FieldDefinition fd in getDataShape().getFields().Values)
                    {
                        return (XmlDocument)getRow(0).getValue(fd.getName());
                    }
                }
            }

            return null;
        }

        public static InfoTable readFromStream(Stream dis)
        {
            return fromBinary(dis);
        }

        public void writeToStream(Stream dos)
        {
            toBinary(dos, this);
        }

        public static InfoTable fromXML(XmlElement element)
        {
            InfoTable table = new InfoTable();
            XmlElement dataShapeElement = XMLUtilities.getChildElementByTagName(element, RelationshipTypes.QuararexRelationshipTypes.DataShape.name());
            if (dataShapeElement != null)
                table.setDataShape(DataShapeDefinition.fromXML(dataShapeElement));

            XmlElement rowsElement = XMLUtilities.getChildElementByTagName(element, ROWS_ELEMENT_NAME);

            ValueCollectionList rows = new ValueCollectionList();
            if (rowsElement != null)
                rows = ValueCollectionList.fromXMLTyped(rowsElement, table.getDataShape());

            table.setRows(rows);

            return table;
        }

        public XmlElement toXML(XmlDocument doc, String name)
        {
            XmlElement table = doc.CreateElement(name);

            XmlElement shapeElem = getDataShape().toXML(doc, RelationshipTypes.QuararexRelationshipTypes.DataShape.name());
            table.AppendChild(shapeElem);

            // As in ConfigurationTable.toXML, the rows are written against the table's own shape.
            XmlElement rows = getRows().toXMLTyped(doc, getDataShape(), ROWS_ELEMENT_NAME);
            table.AppendChild(rows);

            return table;
        }

        public static InfoTable fromJSON(JObject jsonObject)
        {
            InfoTable table = new InfoTable();

            JObject jod = (JObject)jsonObject.GetValue("dataShape");

            table.setDataShape(DataShapeDefinition.fromJSON(jod));

            JArray rowsJSON = (JArray)jsonObject.GetValue("rows");
            if (rowsJSON != null)
                table.setRows(ValueCollectionList.fromJSONTyped(rowsJSON, table.getDataShape()));

            return table;
        }

        public JObject toJSON()
        {
            JObject jsonObject = JSONUtilities.createJSON();
            jsonObject.Add("dataShape", getDataShape().toJSON());

            if (getRowCount() > 0)
            {
                JArray rowsJSON = getRows().toJSONTyped(getDataShape());
                jsonObject.Add("rows", rowsJSON);
            }
            else
            {
                jsonObject.Add("rows", new JArray());
            }

            return jsonObject;
        }

        public JObject toJSONSubset()
        {
            JObject jsonObject = JSONUtilities.createJSON();
            jsonObject.Add("dataShape", getDataShape().toJSON());

            int rowCount = getRowCount();
            if (rowCount > 0)
            {
                JArray rowsJSON = JSONUtilities.createJSONArray();

                // The subset holds at most six rows: up to three from the start, then up to three
                // from the end in reverse order. For example, with 10 rows the output is rows 0,
                // 1, 2, 9, 8, 7; with 5 rows it is 0, 1, 2, 4, 3.
                int startSize = Math.Min(rowCount, 3);

                for (int i = 0; i < startSize; ++i)
                {
                    JObject rowJSON = getRow(i).toJSONTyped(getDataShape());
                    rowsJSON.Add(rowJSON);
                }

                if (rowCount > 3)
                {
                    int endStart = Math.Min(rowCount - 3, 3);
                    for (int i = rowCount - 1; i >= rowCount - endStart; --i)
                    {
                        JObject rowJSON = getRow(i).toJSONTyped(getDataShape());
                        rowsJSON.Add(rowJSON);
                    }
                }

                jsonObject.Add("rows", rowsJSON);
            }
            else
            {
                jsonObject.Add("rows", new JArray());
            }

            return jsonObject;
        }

        public static InfoTable fromArray(Array array)
        {
            // Returns null when the element type has no base type, and also when a conversion
            // throws, because the exception is swallowed.
            InfoTable result = null;

            try
            {
                DataShapeDefinition dataShape = new DataShapeDefinition();
                BaseTypes baseType = BaseTypes.fromDotNetType(array.GetType().GetElementType());

                if ( baseType.code() != BaseTypes.NOTHING.code() ) {
                    // The table has a single column named "value", and each array element becomes
                    // one row.
                    dataShape.addFieldDefinition(new FieldDefinition("value", "", baseType));

                    result = new InfoTable(dataShape);

                    for (int i = 0; i < array.Length; i++)
                    {
                        var row = new ValueCollection();

                        var prim = BaseTypes.ConvertToPrimitive( array.GetValue(i), baseType );
                        row.Add("value", prim);

                        result.addRow(row);
                    }
                }
            }
            catch
            {
            }

            return result;
        }
    }
}
