/*
 * Chains several sorters into one comparer. Rows are ordered by the first sorter, and each later
 * sorter only breaks the ties left by the ones before it. resolveFields must reach every child
 * before Compare is used, because a GenericSorter with an unresolved field treats all rows as
 * equal. The single-field accessors required by ISort are stubs.
 */
using System.Collections.Generic;
using com.quararex.metadata;
using com.quararex.types.collections;

namespace com.quararex.types.data.sorters
{
	/// <summary> This object resolves its fields from its metadata
	/// 
	/// </summary>
	public class SortCollection:ISort, IComparer<ValueCollection>
	{
		public void addSort(ISort sort)
		{
			this.sorters.Add(sort);
		}
		public void clearSorts()
		{
			this.sorters.Clear();
		}
		/// <summary>
		/// Returns the live list, so changes the caller makes to it alter this collection's
		/// sorting.
		/// </summary>
		public List<ISort> getSorters()
		{
			return this.sorters;
		}

		public void resolveFields(DataShapeDefinition fields)
		{
			foreach (ISort filter in this.sorters)
            {
				filter.resolveFields(fields);
            }
		}
        private List<ISort> sorters = new List<ISort>();

        public SortCollection()
        {
        }

        public int Compare(ValueCollection row1, ValueCollection row2)
        {
            // With no sorters the result stays 0, so every pair compares as equal.
            int compareResult = 0;

            foreach (ISort srt in this.sorters)
            {
                // Example: when sorting by name and then by age, rows tied on name return 0 here,
                // and the age sorter decides their order.
                compareResult = srt.Compare(row1, row2);
                if (compareResult != 0)
                    break;
            }
            return compareResult;
        }


        public string getFieldName()
        {
            return null;
        }

        public bool isAscending()
        {
            return false;
        }

        public void setAscending(bool value)
        {
            
        }

        public void setFieldName(string value)
        {
           
        }
    }
}
