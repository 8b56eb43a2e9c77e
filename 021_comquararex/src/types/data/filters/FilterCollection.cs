/*
 * Groups child filters into one IFilter that passes a value or a row only when every child passes.
 * Children are checked in the order they were added, and checking stops at the first failure.
 * Calls to resolveFields are passed on to each child and should come before evaluateFilter, since
 * children such as RangeFilter reject every row until their field is resolved. The field-name and
 * expression setters have no effect here, and the expression is built from the children instead.
 */
using System.Collections.Generic;
using com.quararex.metadata;
using com.quararex.types.collections;
using com.quararex.types.primitives;

namespace com.quararex.types.data.filters
{
	/// <summary> This is a class which wraps a set of filter objects in a collection.
	/// 
	/// </summary>
	public class FilterCollection : IFilter
	{
		/// <summary>
		/// Indexes the list directly, so an index outside 0 to getFilterCount()-1 throws.
		/// </summary>
		public IFilter getFilter(int i)
		{
            return filters[i];
		}
		
        public void addFilter(IFilter filter)
        {
            this.filters.Add(filter);
        }

        public void clearFilters()
        {
            this.filters.Clear();
        }

        public int getFilterCount()
        {
            return this.filters.Count;
        }

        public string getFieldName()
        {
            return null;
        }

        public void setFieldName(string value)
        {
            
        }

        public void setFilterExpression(string expression)
        {
          
        }

        /// <param name="value">- the value we need to evaluate as a filter against
        /// </param>
        /// <returns> - Is the value true?
        /// </returns>
        public bool evaluateValue(IPrimitiveType value)
        {
            // An empty collection passes every value, since the loop never runs and true is
            // returned.
            foreach(IFilter filter in this.filters)
            {
                if (!filter.evaluateValue(value))
                    return false;
            }
            return true;
        }

        public bool evaluateFilter(ValueCollection row)
        {
            foreach (IFilter filter in this.filters)
            {
                if (!filter.evaluateFilter(row))
                    return false;
            }
            return true;
        }
        public string getFilterExpression()
        {
            string expr = "";
            foreach (IFilter filter in this.filters)
            {
                // Child expressions are joined with no separator between them, and an empty
                // collection yields the empty string.
                expr += filter.getFilterExpression();
            }
            return expr;
        }


        public void resolveFields(DataShapeDefinition fields)
        {

            foreach (IFilter filter in this.filters)
            {
                filter.resolveFields(fields);
            }
        }
        /// <summary>
        /// Protected so that subclasses such as AndFilterCollection share this list and this
        /// evaluation.
        /// </summary>
        protected List<IFilter> filters = new List<IFilter>();

        public FilterCollection()
        {

        }
    }
}
