using com.quararex.metadata;
using com.quararex.types.primitives;

namespace com.quararex.types.data.filters
{
	/// <summary> This is a class that evaluates the ANDs in a group of filters. Will not evaluate true
	/// unless all the filters evaluate as true.
	/// 
	/// </summary>
	public class AndFilterCollection:FilterCollection
	{
		/// <summary>
		/// Adds nothing to FilterCollection, whose evaluation already requires every filter to
		/// pass.
		/// </summary>
		public AndFilterCollection():base()
		{
        }
    }
}
