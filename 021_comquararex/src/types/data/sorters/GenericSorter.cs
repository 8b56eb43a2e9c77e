using System;
using System.Collections.Generic;
using com.quararex.metadata;
using com.quararex.types.collections;
using com.quararex.types.primitives;
using log4net;

namespace com.quararex.types.data.sorters
{
	/// <summary> GenericSorter - this is a sort object that can be used inside of a sorter collection or directly
	/// to sort in for a query.
	/// 
	/// </summary>
	public class GenericSorter:ISort, IComparer<ValueCollection>
	{
		
		public static readonly string ASCENDING_TOKEN = "ASC";
		public static readonly string DESCENDING_TOKEN = "DESC";
		
		public static readonly bool ASCENDING = true;
		public static readonly bool DESCENDING = false;
		
		protected bool _isValidField = false;
		protected string _fieldName = "";
		protected bool _isAscending = ASCENDING;
		protected bool _isCaseSensitive = true;
		protected BaseTypes _baseType = BaseTypes.NOTHING;
		
		

		/// <summary> Create a sorter for a specific field
		///
		/// </summary>
		/// <param name="fieldName">- The field that will be compared
		/// </param>
		/// <param name="isAscending">- passing true will sort the list in ascending order, otherwise
		/// descending order.
		/// </param>
		public GenericSorter(string fieldName, bool isAscending)
		{
			_fieldName = fieldName;
			_isAscending = isAscending;
		}
		
		public GenericSorter(string fieldName, bool isAscending, bool isCaseSensitive)
		{
			_fieldName = fieldName;
			_isAscending = isAscending;
			_isCaseSensitive = isCaseSensitive;
		}
		
		/// <summary> Basic default one that can be set up without arguments.  Make sure to call
		/// the appropriate setter methods.
		/// </summary>
		public GenericSorter()
		 {
		}
		
        public string getFieldName()
        {
            return _fieldName;
        }
		
        public void setFieldName(string value)
        {
            _fieldName = value;
        }

        public bool isAscending()
        {
            return _isAscending;
        }

        public void setAscending(bool value)
        {
            _isAscending = value;
        }

        public void resolveFields(DataShapeDefinition metadata)
        {
            FieldDefinition fd = metadata.getFieldDefinition(_fieldName);
            _isValidField = fd != null;
            if (fd != null)
                _baseType = fd.getBaseType();
        }

        /// <summary> 
        /// Compare - Sorting utility method.  Returns -1 if r1 < r2, 0 if r1 == r2
        /// and 1 if r1 > r2
        /// </summary>
        /// <param name="r1">RowValue
        /// </param>
        /// <param name="r2">RowValue
        /// </param>
        /// <returns> -1 if r1 < r2, 0 r1= r2, 1 if r1 > r2
        /// </returns>
        public int Compare(ValueCollection r1, ValueCollection r2)
        {
            // Until resolveFields finds the field in the shape, every pair compares equal and
            // sorting leaves the order to the sort algorithm.
            if (!_isValidField)
                return 0;
            IPrimitiveType left = r1.getPrimitive(_fieldName);
            IPrimitiveType right = r2.getPrimitive(_fieldName);

            if (left == null && right == null) return 0;
            // A missing value sorts first when ascending and last when descending.
            if (left == null) return _isAscending ? -1 : 1;
            if (right == null) return _isAscending ? 1 : -1;

            // If it's a string, then we need to handle case sensitivity
            if (BaseTypes.isStringBaseType(_baseType))
            {
                // Case-insensitive mode compares lower-cased string values, so "abc" and "ABC"
                // sort as equal.
                return _isCaseSensitive ? (_isAscending ? 1 : -1) * left.CompareTo(right.getValue()) : (_isAscending ? 1 : -1) * left.getStringValue().ToLower().CompareTo(right.getStringValue().ToLower());
            }
            // The sign flip reverses the order for descending; for example, a comparison result of
            // -1 becomes 1.
            return (_isAscending ? 1 : -1) * left.CompareTo(right.getValue());
        }
    }
}
