/*
 * Holds an ordered list of ValueCollection rows, with a cursor for stepping through them, lookup
 * helpers, and typed conversion to and from XML, JSON and InfoTable driven by a
 * DataShapeDefinition. The cursor starts at -1, so moveToFirst must run before nextRow can advance
 * anything. Row accessors return null instead of throwing when the list is empty. XML rows are
 * read and written as child elements named by ROW_ELEMENT_NAME, so fromXMLTyped and toXMLTyped
 * share one row layout.
 */
using System;
using System.Collections.Generic;

using System.Xml;

using com.quararex.common.utils;
using com.quararex.common.exceptions;
using com.quararex.types.primitives;

using com.quararex.types;
using com.quararex.types.collections;
using com.quararex.metadata;
using com.quararex.metadata.collections;

using Newtonsoft.Json.Linq;

namespace com.quararex.types.collections
{
    public class ValueCollectionList : List<ValueCollection>
    {
        /********************************************************************
     * Fields                                                   
     ********************************************************************/
        public static readonly String ROW_ELEMENT_NAME  = "Row";
        /// <summary>
        /// Cursor index, where -1 means no current row; the Add and Remove calls inherited from
        /// List do not move it.
        /// </summary>
        protected int _currentRow = -1;

        public int getLength()
        {
            return this.Count;
        }
        public int getRowCount()
        {
            return this.Count;
        }

        /// <summary>
        /// Returns null whenever the cursor is outside 0..Count-1, including before moveToFirst.
        /// </summary>
        public ValueCollection currentRow()
        {
            if (_currentRow >= 0 && _currentRow < Count)
            {
                return base[_currentRow];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Advances first and then returns the new row, so it never yields row 0; with 3 rows and
        /// the cursor at 0, calls return rows 1 and 2, then null with the cursor left at 2.
        /// </summary>
        public ValueCollection nextRow()
        {
            if(_currentRow >= 0 && _currentRow < Count)
            {
                if(_currentRow + 1 < Count)
                {
                    _currentRow++;
                    return base[_currentRow];
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        public ValueCollection getRow(int index)
        {
            // An index at or past Count yields null instead of throwing.
            if(index < Count)
            {
                return base[index];
            }
            return null;
        }

        public ValueCollection getLastRow()
        {
            if(Count > 0)
            {
                return base[Count - 1];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Reads the named column from the first row only, ignoring the cursor; null when the list
        /// is empty.
        /// </summary>
        public IPrimitiveType getRowValue(String name)
        {
            ValueCollection vc = getFirstRow();            
            if( vc != null)
            {
                return vc[name];
            }
            return null;
        }

        public ValueCollection getFirstRow()
        {
            if(Count > 0)
            {
                return base[0];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// On an empty list the cursor goes back to -1, so currentRow and nextRow then return null.
        /// </summary>
        public void moveToFirst()
        {
            if (Count > 0)
            {
                _currentRow = 0;
            }
            else
            {
                _currentRow = -1;
            }
        }

        /// <summary>
        /// Returns the first row, in list order, for which values.matches accepts it; null if none
        /// does.
        /// </summary>
        public ValueCollection find(ValueCollection values)
        {
            foreach (ValueCollection vc in this)
            {
                if (values.matches(vc))
                    return vc;
            }
            return null;
        }

        /// <summary>
        /// Compares only the listed columns; an empty columns array matches the first row, and an
        /// empty list gives null.
        /// </summary>
        public ValueCollection find(ValueCollection values, string[] columns)
        {
            foreach (ValueCollection vc in this)
            {
                bool found = true;
                foreach (string col in columns)
                {
                    IPrimitiveType p1 = vc.getPrimitive(col);
                    IPrimitiveType p2 = values.getPrimitive(col);

                    // A column missing or null on both sides counts as equal; on one side only it
                    // is a mismatch.
                    if (p1 == null)
                    {
                        if (p2 == null)
                        {
                            continue;
                        }
                        else
                        {
                            found = false;
                            break;
                        }
                    }

                    if (p2 == null)
                    {
                        found = false;
                        break;
                    }

                    // Values must compare as 0; for example, row a=5 against values a=5 keeps the
                    // row a candidate, while a=6 rejects it.
                    if (p1.CompareTo(p2) != 0)
                    {
                        found = false;
                        break;
                    }
                }
                if (found)
                {
                    return vc;
                }
            }
            return null;
        }

        public static ValueCollectionList fromXMLTyped(XmlElement element, DataShapeDefinition td)
        {
            ValueCollectionList result = new ValueCollectionList();

            // Collects the Row children in the order the utility returns them, and each becomes
            // one typed row.
            List<XmlElement> rows = XMLUtilities.getChildElementsByTagName(element, ROW_ELEMENT_NAME);
            int max = rows.Count;

            for(int i = 0 ; i < max ; i++)
            {
                ValueCollection rowVC = ValueCollection.fromXMLTyped(rows[i], td);
                result.Add(rowVC);
            }

            return result;
        }

        public static ValueCollectionList fromJSONTyped(JArray jsonArray, DataShapeDefinition td)
        {
            ValueCollectionList result = new ValueCollectionList();
            int max = jsonArray.Count;
            for(int i = 0 ; i < max ; i++)
            {
               // Each array entry is cast to JObject, so an entry of any other JSON kind throws
               // InvalidCastException.
               ValueCollection rowVC = ValueCollection.fromJSONTyped((JObject)jsonArray[i], td);
               result.Add(rowVC);
            }
            return result;
        }

        public InfoTable convertToTypedInfoTable(DataShapeDefinition td)
        {
            // The InfoTable takes the same shape definition used to type the rows.
            InfoTable it = new InfoTable(td);
            it.setRows(this);
            return it;
        }

        public XmlElement toXMLTyped(XmlDocument doc, DataShapeDefinition td, String name)
        {
            // The wrapper element takes the caller's name, while each row is written as a Row
            // child so fromXMLTyped can read it back.
            XmlElement result = doc.CreateElement(name);

            foreach(ValueCollection vc in this)
            {
                XmlElement rowEl = vc.toXMLTyped(doc, td, ValueCollectionList.ROW_ELEMENT_NAME);
                result.AppendChild(rowEl);
            }
            return result;
        }

        public JArray toJSONTyped(DataShapeDefinition td)
        {
            // Rows are appended in list order, one JSON object per row.
            JArray rowArray = JSONUtilities.createJSONArray();
            foreach(ValueCollection vc in this)
            {
                JObject rowJSON = vc.toJSONTyped(td);
                rowArray.Add(rowJSON);
            }
            return rowArray;
        }
    }
}
