using System.Collections.Generic;

namespace com.quararex.common.utils
{
	/// <summary>
	/// An ArrayList that has had a "length" method added
	/// to it to make it more script-friendly.
	/// 
	/// This was mostly being done for JavaScript,
	/// but I added it for Python too.  It doesn't hurt.
	/// </summary>
	public class ScriptFriendlyArrayList<T> : List<T>
	{
		/// <summary>
		/// Same as Count; the lower-case names suit script callers.
		/// </summary>
		public int getLength() 
		{
			return Count;
		}

        // these are the stack equivalents to make it easier for scripters
        public void push(T value)
        {
            Add(value);
        }

        /// <summary>
        /// Treats the end of the list as the top of the stack, so push and pop work at the same
        /// end.
        /// </summary>
        public T pop()
        {
            // Pop on an empty list throws, because index -1 is out of range.
            T popped = this[Count - 1];
            this.RemoveAt(Count - 1);
            return popped;
        }
    }
}
