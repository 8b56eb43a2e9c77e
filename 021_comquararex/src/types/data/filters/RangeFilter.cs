using System;
using com.quararex.metadata;
using com.quararex.types.collections;
using com.quararex.types.primitives;

namespace com.quararex.types.data.filters
{
	/// <summary> The filter object we use to perform queries and actual evaluation of values are to be
	/// filtered in.
	/// 
	/// </summary>
	public class RangeFilter:IFilter
	{
		
		/// <summary>
		/// Mode codes follow the sign of the comparison: positive codes accept values below the
		/// match value, negative codes accept values above it, and NOTEQUALS is -3.
		/// </summary>
		public const int LESSTHANOREQUALS = 2;
		public const int LESSTHAN = 1;
		public const int EQUALS = 0;
		public const int GREATERTHAN = - 1;
		public const int GREATERTHANOREQUALS = - 2;
		public const int NOTEQUALS = - 3;

		public static readonly string FILTER_NAME = "range";
		public static readonly string FILTER_GT = "GT";
		public static readonly string FILTER_LT = "LT";
		public static readonly string FILTER_GE = "GE";
		public static readonly string FILTER_LE = "LE";
		public static readonly string FILTER_NOT_EQUAL = "NE";
		public static readonly string FILTER_EQUAL = "EQ";
		
		
		private object _matchItem;
		private int _matchType;
		private bool _isValidField;
		private string _fieldName = "";
		private string _expression = "";
		
		/// <summary> Create a new range filter</summary>
		/// <param name="fieldName">Field to evaluate</param>
		/// <param name="matchType">How to evaluate the values</param>
		/// <param name="value">Value to compare the field values against</param>
		public RangeFilter(string fieldName, int matchType, object value)
		{
			_fieldName = fieldName;
			_matchType = matchType;
            this._matchItem = value;
		}
		
		/// <summary> set the filter's match value</summary>
		/// <param name="value">Value to compare the filter field against
		/// </param>
		public void setMatchValue(object value)
		{
            this._matchItem = value;
        }



        public string getFieldName()
        {
            return _fieldName;
        }

        public void setFieldName(string value)
        {
            _fieldName = value;
        }

        public void setFilterExpression(string expression)
        {
            this._expression = expression;
        }

        public string getFilterExpression()
        {
            return _expression;
        }

        public void resolveFields(DataShapeDefinition metadata)
        {
            _isValidField = metadata.getFields().containsEntity(_fieldName);
        }

        /// <param name="value">- the value we need to evaluate as a filter against
        /// </param>
        /// <returns> - Is the value true?
        /// </returns>
        public bool evaluateValue(IPrimitiveType value)
        {
            // A missing value never passes, not even a NOTEQUALS filter.
            if (value == null)
                return false;

            // The sign of compareTest says where the value lies relative to the match value; for
            // example, LESSTHAN passes only when it is below zero.
            int compareTest = value.CompareTo(_matchItem);
            switch (_matchType)
            {
                case LESSTHANOREQUALS: // LESSTHANOREQUALS 
                    if (compareTest <= 0)
                        return true;
                    
                    break;
                case LESSTHAN: // LESSTHAN
                    if (compareTest < 0)
                        return true;
                    
                    break;
                case EQUALS: // EQUALS
                    if (compareTest == 0)
                        return true;

                    break;
                case NOTEQUALS: // NOTEQUALS
                    if (compareTest != 0)
                        return true;

                    break;
                case GREATERTHAN: // GREATERTHAN
                    if (compareTest > 0)
                        return true;

                    break;
                case GREATERTHANOREQUALS: // GREATERTHANOREQUALS
                    if (compareTest >= 0)
                        return true;

                    break;
            }

            // An unknown match type rejects every value.
            return false;
        }

        public bool evaluateFilter(ValueCollection row)
        {
            // Until resolveFields finds the field in the shape, every row is rejected.
            if (!_isValidField)
                return false;

            return evaluateValue(row.getPrimitive(_fieldName));
        }

        /// <param name="filterType">- a String value of the filter type
        /// </param>
        /// <returns> - an integer value of the filter type
        /// </returns>
        public static int getMode(string filterType)
        {

            // Names are matched ignoring case, so "gt" and "GT" both give GREATERTHAN.
            if (string.Compare(filterType, FILTER_EQUAL, true) == 0)
            {
                return EQUALS;
            }
            else if (string.Compare(filterType, FILTER_GT, true) == 0)
            {
                return GREATERTHAN;
            }
            else if (string.Compare(filterType, FILTER_GE, true) == 0)
            {
                return GREATERTHANOREQUALS;
            }
            else if (string.Compare(filterType, FILTER_LT, true) == 0)
            {
                return LESSTHAN;
            }
            else if (string.Compare(filterType, FILTER_LE, true) == 0)
            {
                return LESSTHANOREQUALS;
            }
            else if (string.Compare(filterType, FILTER_NOT_EQUAL, true) == 0)
            {
                return NOTEQUALS;
            }
            // Unrecognised or null names fall back to EQUALS rather than failing.
            return EQUALS;
        }

	}
}
