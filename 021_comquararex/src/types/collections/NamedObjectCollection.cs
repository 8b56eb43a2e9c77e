using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using com.quararex.common;
using com.quararex.metadata;
using com.quararex.types.data.sorters;
using com.quararex.types.primitives;

namespace com.quararex.types.collections
{
    /// <summary>
    /// This class implements a name : Object collection
    /// </summary>
    /// <typeparam name="T">The type this name : value pair collection is associated with</typeparam>
    public class NamedObjectCollection<T> : Dictionary<String, T>
	{
        /// <summary>
        /// name of this collection, as identified in the a String
        /// </summary>
        protected String _name;

        /// <summary>
        /// Description of this collection, as identified as a String
        /// </summary>
        protected String _description;

        /// <summary>
        /// Method to create a named Object Collection with name and description being empty ("");
        /// </summary>
        public NamedObjectCollection()
        {
            _name = "";
            _description = "";
        }

        /// <summary>
        /// Method to create a Named Object Collection with the passed in Name and Description
        /// </summary>
        /// <param name="name">Name of the collection</param>
        /// <param name="description">Description of the collection</param>
        public NamedObjectCollection(String name, String description)
        {
            _name = name;
            _description = description;
        }

        /// <summary>
        /// Method to get the name of this collection
        /// </summary>
        /// <returns>Name of the collection</returns>
        public String getName()
        {
            return _name;
        }

        /// <summary>
        /// Method to set the name of this collection
        /// </summary>
        /// <param name="value">Name of the collection</param>
        public void setName(String value)
        {
            _name = value;
        }

        /// <summary>
        /// Method to retrieve the description of this collection
        /// </summary>
        /// <returns>Description of this collection</returns>
        public String getDescription()
        {
            return _description;
        }

        /// <summary>
        /// Method to set the description of this collection
        /// </summary>
        /// <param name="value">Description of the collection</param>
        public void setDescription(String value)
        {
            _description = value;
        }

        /// <summary>
        /// Method to determine if an object exists with the associated name in this collection
        /// </summary>
        /// <param name="name">Name of the object to check for</param>
        /// <returns>True, if object exists with the associated name, false otherwise</returns>
        public bool containsEntity(String name)
        {
            return ContainsKey(name);
        }

        /// <summary>
        /// Method to remove an object associated with the name
        /// </summary>
        /// <param name="name">Name of the object to remove</param>
        public void removeEntity(String name)
        {
            if (ContainsKey(name))
            {
                Remove(name);
            }
        }

        /// <summary>
        /// Method to get the Names in this collection
        /// </summary>
        /// <returns>Sorted List of Names for objects cached in this collection</returns>
        public List<String> getNames()
        {
            List<String> names = new List<String>();
            foreach (String key in this.Keys)
            {
                names.Add(key);
            }
            names.Sort();
            return names;
        }

        /// <summary>
        /// Method to create an Info Table with the objects in this collection
        /// </summary>
        /// <returns>Info Table with the objects contained in this table</returns>
        public InfoTable getNamesAsInfoTable()
        {
            return getNamesAsInfoTable(Int32.MaxValue);
        }

        /// <summary>
        /// Method to create an Info Table with the objects in this collection
        /// </summary>
        /// <param name="maxItems">maximum number of items to include in the info table</param>
        /// <returns>Info Table with the objects contained in this table</returns>
        public InfoTable getNamesAsInfoTable(int maxItems)
        {
            InfoTable table = new InfoTable();
            table.getDataShape().addFieldDefinition(new FieldDefinition("name", BaseTypes.STRING));
            table.getDataShape().addFieldDefinition(new FieldDefinition("description", BaseTypes.STRING));

            int idx = 0;
            foreach (T value in this.Values)
            {
                com.quararex.types.collections.ValueCollection ic = new com.quararex.types.collections.ValueCollection();
                // Every stored value must implement INamedObject, or this cast throws.
                ic.Add("name", new StringPrimitive(((INamedObject)value).getName()));
                ic.Add("description", new StringPrimitive(((INamedObject)value).getDescription()));
                table.addRow(ic);
                if (++idx >= maxItems)
                {
                    break;
                }
            }

            ISort sorter = new GenericSorter("name", GenericSorter.ASCENDING, false);
            table.sortRows(sorter);

            return table;
        }

        /// <summary>
        /// Method to create an ordered list of the entities
        /// </summary>
        /// <returns>List of the contents of this collection</returns>
        public List<T> getOrderedList()
        {
            List<T> list = new List<T>(Count);

            foreach (T entity in this.Values)
            {
                list.Add(entity);
            }

            OrderedListComparer<T> comparer = new OrderedListComparer<T>();
            list.Sort(comparer);

            return list;
        }

        class OrderedListComparer<J> : Comparer<J>
        {
            /// <summary>
            /// Names are compared in lower case, so "Pump" and "pump" sort as equal; a null name
            /// throws.
            /// </summary>
            public override int Compare(J entry1, J entry2)
            {
                return ((INamedObject)entry1).getName().ToLower().CompareTo(((INamedObject)entry2).getName().ToLower());
            }
        }
	}
}
